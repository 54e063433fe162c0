/*
 * Declares the Y record, whose NumeroRecordC ElaboraDatiInput sets to the number of C records in
 * the supply.
 */
using Common.Entità.Attributi;
using Common.Tracciati.Record;



namespace Fiscali.Anno2026.CS;

public class CCS_RecordY : CRecord
{
    [Posizionale(1, 1, 1)]
    [NotDefaultValue]
    public string TipoRecord { get; set; } = "Y";

    [Posizionale(2, 2, 9)]
    public int NumeroRecordC { get; set; }

    [Posizionale(3, 11, 1887)]
    public string Filler { get; set; }

    [Posizionale(4, 1898, 1)]
    public string UltimoCarattere { get; set; } = "A";




}
