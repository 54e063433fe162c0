/*
 * Returns the invoice search result as one string in DatiSearch, tagged with the
 * RispostaSearchFattura action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaSearchFattura: CMessaggioNamedPipesBase
    {
        public CMessaggioRispostaSearchFattura()
        {
            Action = TipoMessaggioEnum.RispostaSearchFattura;
        }
        
        public string DatiSearch { get;set; }

    }
}
