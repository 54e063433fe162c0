/*
 * Returns a DURC answer as a CRispostaDurcAPI object, tagged with the InvioDurc action and null
 * until set.
 */
using MessaggiTrayObridex.ClassiDati;
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaDurc : CMessaggioNamedPipesBase
    {
        public CMessaggioRispostaDurc()
        {
            Action = TipoMessaggioEnum.InvioDurc;
        }

        public CRispostaDurcAPI RispostaDurc { get; set; }

    }
}
