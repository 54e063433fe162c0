/*
 * Defines the request for licence data, tagged with the ChiediDatiLicenza action and carrying no
 * fields.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaDatiLicenza : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaDatiLicenza()
        {
            Action = TipoMessaggioEnum.ChiediDatiLicenza;
        }

    }
}
