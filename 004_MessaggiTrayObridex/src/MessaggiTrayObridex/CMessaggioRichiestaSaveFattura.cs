/*
 * Asks to save the invoice XML at PercorsoXmlFattura, passing cod_sinc and two flags, istest and
 * check_schema, that both default to false.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaSaveFattura : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaSaveFattura()
        {
            Action = TipoMessaggioEnum.RichiestaSaveFattura;
        }

        public string PercorsoXmlFattura { get; set; }

        public string cod_sinc { get; set; }

        public bool istest { get; set; }

        public bool check_schema { get; set; }

    }
}
