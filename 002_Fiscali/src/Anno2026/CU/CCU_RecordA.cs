/*
 * Defines the A header record of the CU supply as fixed-width fields. Each attribute's numbers
 * read as order, start column and width, and each start is the previous start plus its width, so
 * the fields tile columns 1 to 1898 with no gaps.
 */
using Common.Entità.Attributi;
using Common.Tracciati.Record;

namespace Fiscali.Anno2026.CU
{
    public class CCU_RecordA : CRecord
    {
        [Posizionale(1, 1, 1), NotDefaultValue]
        public string TipoRecord { get; set; } = "A";

        [Posizionale(2, 2, 14)]
        public string Filler1 { get; set; }

        [Posizionale(3, 16, 5), NotDefaultValue]
        public string CodiceFornitura { get; set; } = "CUR26";

        /// <summary>
        /// This numeric field is two columns wide; CCU_Fornitura fills it from the parsed
        /// supplier-type code.
        /// </summary>
        [Posizionale(4, 21, 2), NotDefaultValue]
        public int TipoFornitore { get; set; }

        [Posizionale(5, 23, 16), NotDefaultValue, TipiCampi.Fiscali.CodiceFiscale]
        public string CodiceFiscaleFornitore { get; set; }

        [Posizionale(6, 39, 483)]
        public string Filler2 { get; set; }

        [Posizionale(7, 522, 4)]
        public string Filler3 { get; set; }

        [Posizionale(8, 526, 4)]
        public string Filler4 { get; set; }

        [Posizionale(9, 530, 100)]
        public string CampoUtente { get; set; }

        [Posizionale(10, 630, 1068)]
        public string Filler5 { get; set; }

        [Posizionale(11, 1698, 200)]
        public string SpazioRiservato { get; set; }

        [Posizionale(12, 1898, 1), NotDefaultValue]
        public string UltimoCarattere { get; set; } = "A";
    }
}
