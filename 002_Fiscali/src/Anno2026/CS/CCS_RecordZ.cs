/*
 * Declares the closing Z record, added last with only its defaults: type "Z", an unset filler and
 * the final "A".
 */
using Common.Entità.Attributi;
using Common.Tracciati.Record;



namespace Fiscali.Anno2026.CS;

public class CCS_RecordZ : CRecord
{
    [Posizionale(1, 1, 1)]
    [NotDefaultValue]
    public string TipoRecord { get; set; } = "Z";

    [Posizionale(2, 2, 1896)]
    public string Filler { get; set; }

    [Posizionale(3, 1898, 1)]
    public string UltimoCarattere { get; set; } = "A";
}
