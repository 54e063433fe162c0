/*
 * Requests a list of notices from DataDal onward, with a text filter and an evidence flag. The
 * filter defaults to an empty string and the flag defaults to false.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaElencoSw : CMessaggioNamedPipesBase
    {
        public DateTime DataDal { get; set; }

        public string FiltroTestoContenuto { get; set; } = "";
        public bool SoloInEvidenza { get; set; } = false;
        public CMessaggioRichiestaElencoSw()
        {
            Action = TipoMessaggioEnum.RichiestaAvvisiElencoSw;
        }

    }
}
