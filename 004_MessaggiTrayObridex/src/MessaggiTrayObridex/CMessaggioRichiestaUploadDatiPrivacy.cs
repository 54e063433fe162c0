/*
 * Asks to upload the privacy data file named by PercorsoFile, tagged with the
 * RichiestaUploadDatiPrivacy action.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaUploadDatiPrivacy:CMessaggioNamedPipesBase
    {
        public string PercorsoFile { get; set; }

        public CMessaggioRichiestaUploadDatiPrivacy()
        {
            Action = TipoMessaggioEnum.RichiestaUploadDatiPrivacy;
        }
    }
}
