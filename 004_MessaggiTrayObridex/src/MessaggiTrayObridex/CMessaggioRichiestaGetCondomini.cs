/*
 * Requests condominiums for the licence code in codice_licenza, tagged with the
 * RichiestaGetCondomini action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaGetCondomini : CMessaggioNamedPipesBase
    {
        public string codice_licenza { get; set; }
        public CMessaggioRichiestaGetCondomini()
        {
            Action = TipoMessaggioEnum.RichiestaGetCondomini;
        }
    }
}
