/*
 * Requests DURC data for the tax codes in cod_fiscale, together with the applicativo string. The
 * list starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaDurc : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaDurc()
        {
            Action = TipoMessaggioEnum.RichiestaDurc;
        }

        public string applicativo { get; set; }

        public List<string> cod_fiscale { get; set; } = new List<string>();

    }
}
