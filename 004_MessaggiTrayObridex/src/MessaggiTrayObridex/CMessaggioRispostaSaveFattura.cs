/*
 * Returns the result of saving an invoice as one string in DatiSaveFattura, tagged with
 * RispostaSaveFattura.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaSaveFattura : CMessaggioNamedPipesBase
    {
        public string DatiSaveFattura { get; set; }

        public CMessaggioRispostaSaveFattura()
        {
            Action = TipoMessaggioEnum.RispostaSaveFattura;
        }

    }
}
