/*
 * Holds three byte counts as public fields and exposes each one as a human-readable string through
 * CUtility.BytesToReadableSize, recomputed on every read.
 */
namespace SolteDex.Classi;

/// <summary>
/// Oggetto che contiene l'output della funzione Windows GetDiskFreeSpaceEx  
/// </summary>
public class CSpazioLiberoResult
{
    public ulong lpSpazioTotale;
    public ulong lpSpazioLiberoUtente;
    public ulong lpSpazioLibero;

    public string SpazioLiberoUtente { get { return CUtility.BytesToReadableSize(lpSpazioLiberoUtente); } }
    public string SpazioLibero { get { return CUtility.BytesToReadableSize(lpSpazioLibero); } }
    public string SpazioTotale { get { return CUtility.BytesToReadableSize(lpSpazioTotale); } }
}
