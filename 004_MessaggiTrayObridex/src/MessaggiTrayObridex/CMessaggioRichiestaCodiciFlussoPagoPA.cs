/*
 * Asks for PagoPA flow codes for the integer flow ids in ListaIdFlussi. That list starts empty,
 * never null, so ids can be added directly.
 */
using System;
using System.Collections.Generic;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaCodiciFlussoPagoPA : CMessaggioNamedPipesBase
    {
        public List<int> ListaIdFlussi { get; set; } = new List<int>();

        public CMessaggioRichiestaCodiciFlussoPagoPA()
        {
            Action = TipoMessaggioEnum.RichiestaCodiciFlussoPagoPA;
        }


    }

}
