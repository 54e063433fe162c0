/*
 * Format codes kept as string constants. Intero and DueDecimali_NoVirgola are standard .NET
 * numeric formats.
 */
namespace Common.Tracciati
{
    public static class CFormati
    {
        public const string Intero = "N0";
        public const string DueDecimali_NoVirgola = "N2";
        public const string DueDecimali = "NV2";

        /// <summary>
        /// These are .NET custom date patterns, in which / stands for the culture's date separator
        /// rather than a literal slash.
        /// </summary>
        public const string GGMMAAAA = "dd/MM/yyyy";           
        public const string GGMMAAAA_NoSep = "ddMMyyyy";
        public const string GGMMAA = "dd/MM/yy";               
        public const string GGMMAA_NoSep = "ddMMyy";
        public const string AAAAMMGG = "yyyy/MM/dd";           
        public const string AAAAMMGG_NoSep = "yyyyMMdd";

        public const string Bool_10 = "B10";
        public const string Bool_SN = "BSN";
        public const string Bool_VF = "BVF";
        public const string Bool_TF = "BTF";
    } 
}
