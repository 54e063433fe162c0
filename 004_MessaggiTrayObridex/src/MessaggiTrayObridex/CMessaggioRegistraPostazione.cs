/*
 * Defines the request to register a workstation, tagged with RichiestaRegistrazionePostazione and
 * carrying no extra fields.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRegistraPostazione : CMessaggioNamedPipesBase
    {
        public CMessaggioRegistraPostazione()
        {
            Action = TipoMessaggioEnum.RichiestaRegistrazionePostazione;
        }
    }
}
