/*
 * Asks to send a file named by PercorsoFile, tagged with the RichiestaAvvisiInviaFile action and
 * left null until set.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaAvvisiInviaFile : CMessaggioNamedPipesBase
    {
        public string PercorsoFile { get; set; }
        public CMessaggioRichiestaAvvisiInviaFile()
        {
            Action = TipoMessaggioEnum.RichiestaAvvisiInviaFile;
        }
    }
}
