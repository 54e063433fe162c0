/*
 * Returns workstation information as one string in DatiPostazioni, tagged with the
 * InvioInfoPostazioni action and left null until a caller fills it.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioInvioPostazioni : CMessaggioNamedPipesBase
    {
        public CMessaggioInvioPostazioni()
        {
            Action = TipoMessaggioEnum.InvioInfoPostazioni;
        }

        public string DatiPostazioni { get; set; }
    }
}
