/*
 * Holds a start and an end DateTime, both set by the constructor; nothing checks that Inizio comes
 * before Fine.
 */
using System;

namespace SolteDex.Classi;

public class CDateInterval
{
    public DateTime Inizio { get; set; } // Inizio dell'intervallo
    public DateTime Fine { get; set; } // Fine dell'intervallo

    public CDateInterval(DateTime pInizio, DateTime pFine)
    {
        Inizio = pInizio;
        Fine = pFine;
    }
}
