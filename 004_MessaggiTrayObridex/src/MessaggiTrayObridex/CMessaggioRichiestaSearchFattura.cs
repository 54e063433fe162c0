/*
 * Asks for an invoice search described by the XML file at PercorsoXmlRicerca, along with cod_sinc.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaSearchFattura : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaSearchFattura()
        {
            Action = TipoMessaggioEnum.RichiestaSearchFattura;
        }
        public string PercorsoXmlRicerca { get; set; }

        public string cod_sinc { get; set; }

    }
}
