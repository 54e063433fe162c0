/*
 * Returns the name of the produced zip in NomeFileZip, tagged with the InvioDownloadFatture
 * action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaDownloadFatture : CMessaggioNamedPipesBase
    {
        public string NomeFileZip { get; set; }
        public CMessaggioRispostaDownloadFatture()
        {
            Action = TipoMessaggioEnum.InvioDownloadFatture;
        }

    }
}
