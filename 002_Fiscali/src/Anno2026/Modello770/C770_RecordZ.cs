using Common.Tracciati.Record;

namespace Fiscali.Anno2026.Modello770
{
    public class C770_RecordZ : CRecord
    {
        [Posizionale(1, 1, 1)]
        public string TipoRecord { get; set; } = "Z";
        [Posizionale(2, 2, 14)]
        public string Filler1 { get; set; }
        [Posizionale(3, 16, 9)]
        public int NumeroRecordTipoB { get; set; }
        [Posizionale(4, 25, 9)]
        public int NumeroRecordTipoD { get; set; }
        [Posizionale(5, 34, 9)]
        public int NumeroRecordTipoE { get; set; }
        [Posizionale(6, 43, 9)]
        public int NumeroRecordTipoI { get; set; }
        [Posizionale(7, 52, 9)]
        public int NumeroRecordTipoJ { get; set; }
        [Posizionale(8, 61, 9)]
        public string Filler2 { get; set; }
        [Posizionale(9, 70, 1828)]
        public string Filler3 { get; set; }
        /// <summary>
        /// The closing "A" sits at the same column 1898 as the last character of CCU_RecordA.
        /// </summary>
        [Posizionale(10, 1898, 1)]
        public string UltimoCarattere { get; set; } = "A";
    }
}
