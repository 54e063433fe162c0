/*
 * Requests the condominium XML file at PercorsoFile, and the Aggiorna flag defaults to false.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaFileXmlCondomini : CMessaggioNamedPipesBase
    {
        public string PercorsoFile { get; set; }
        public bool Aggiorna { get; set; }
        public CMessaggioRichiestaFileXmlCondomini()
        {
            Action = TipoMessaggioEnum.RichiestaXmlCondomini;
        }

    }
}
