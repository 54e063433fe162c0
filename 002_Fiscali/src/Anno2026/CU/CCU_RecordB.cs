/*
 * Declares the fixed-width B record of the CU supply as properties placed by Posizionale
 * attributes, whose three numbers line up as field order, start column and width. Each start
 * equals the previous start plus the previous width, so 2 + 16 gives 18 and 1883 + 15 gives 1898,
 * and the record spans 1898 columns. Initializers supply the fixed markers and defaults: type 'B'
 * in column 1, module 1, the signature flag set, and 'A' in the last column. The class has no
 * methods of its own; the attributes carry all of the layout.
 */
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi.Fiscali;
using Common.Tracciati.Record;
using Fiscali.Anno2026.CU.SorgenteDati;

namespace Fiscali.Anno2026.CU {
  /// <summary>
  /// Properties must keep their Posizionale order and contiguous columns; inserting or resizing one
  /// means shifting the start of every later field.
  /// </summary>
  public class CCU_RecordB : CRecord {
    public CCU_RecordB() {}

    /// <summary>
    /// Column 1 carries the record type letter; the initializer supplies 'B', so callers need not
    /// set it.
    /// </summary>
    [Posizionale( 1,  1,  1), NotDefaultValue]                                      public string TipoRecord                      { get; set; } = "B";
    [Posizionale( 2,  2, 16), NotDefaultValue]                                      public string CodiceFiscaleSostitutoImposta   { get; set; }
    /// <summary>
    /// Eight-column numeric field; it starts at 1, so a supply with a single module needs no
    /// assignment.
    /// </summary>
    [Posizionale( 3, 18,  8), NotDefaultValue]                                      public int    ProgressivoModulo               { get; set; } = 1;
    /// <summary>
    /// Filler and reserved properties have no initializer and stay null unless set; they only hold
    /// their columns so that later fields keep their starts.
    /// </summary>
    [Posizionale( 4, 26,  1)]                                                       public string Filler1                         { get; set; }
    [Posizionale( 5, 27,  8)]                                                       public string Filler2                         { get; set; }
    [Posizionale( 6, 35, 25)]                                                       public string Filler3                         { get; set; }
    [Posizionale( 7, 60, 14)]                                                       public string SpazioADisposizione             { get; set; }
    /// <summary>
    /// Sixteen columns; CCU_SorgenteDati has a property of the same name tagged CodiceFiscale.
    /// </summary>
    [Posizionale( 8, 74, 16)]                                                       public string IdentificativoProduttoreSoftware { get; set; }
    [Posizionale( 9, 90,  1)]                                                       public string Filler4                         { get; set; }
    /// <summary>
    /// Two one-column flags for supplies that cancel or replace earlier certifications;
    /// CCU_SostitutoImposta.ContieneAnnullamenti and ContieneSostituzioni test its percettori for
    /// these two cases.
    /// </summary>
    [Posizionale(10, 91,  1)]                                                       public bool   FornituraRelativaAllInvioDiCerficazioniDaAnnullare    { get; set; }
    [Posizionale(11, 92,  1)]                                                       public bool   FornituraRelativaAllInvioDiCerficazioniDaSostituire   { get; set; }
    /// <summary>
    /// Cognome (24 columns) and Nome (20) come before the 60-column Denominazione;
    /// CCU_SostitutoImposta keeps both a Cognome/Nome pair and a RagioneSociale.
    /// </summary>
    [Posizionale(12, 93, 24)]                                                       public string Cognome                         { get; set; }
    [Posizionale(13,117, 20)]                                                       public string Nome                            { get; set; }
    [Posizionale(14,137, 60)]                                                       public string Denominazione                   { get; set; }
    [Posizionale(15,197,100)]                                                       public string IndirizzoPostaElettronica       { get; set; }
    [Posizionale(16,297, 12)]                                                       public string TelefonoFax                     { get; set; }
    /// <summary>
    /// Two-column integer code, 0 when not assigned.
    /// </summary>
    [Posizionale(17,309,  2)]                                                       public int    EventiEccezionali               { get; set; }
    /// <summary>
    /// The signatory block runs from column 311 to 372: fiscal code (16), a two-digit role code,
    /// surname (24) and name (20), all tagged NotDefaultValue; CCU_SostitutoImposta has a
    /// Firmatario_ property for each.
    /// </summary>
    [Posizionale(18,311, 16), NotDefaultValue]                                      public string CodiceFiscaleFirmatario         { get; set; }
    [Posizionale(19,327,  2), NotDefaultValue]                                      public int    CodiceCaricaRappresentante      { get; set; }
    [Posizionale(20,329, 24), NotDefaultValue]                                      public string CognomeRappresentante           { get; set; }
    [Posizionale(21,353, 20), NotDefaultValue]                                      public string NomeRappresentante              { get; set; }
    /// <summary>
    /// The eleven digits are kept as text, leading zeros included.
    /// </summary>
    [Posizionale(22,373, 11), PartitaIva]                                           public string CodiceFiscaleSocietàDichiarante { get; set; }
    [Posizionale(23,384, 18)]                                                       public string Filler5                         { get; set; }
    /// <summary>
    /// Eight-column count, placed right after the 18-column filler at 384 (384 + 18 = 402).
    /// </summary>
    [Posizionale(24,402,  8)]                                                       public int    NumeroComunicazioni             { get; set; }
    [Posizionale(25,410,  1)]                                                       public bool   CasellaQuadroCT                 { get; set; }
    /// <summary>
    /// One-column signature flag, set by default.
    /// </summary>
    [Posizionale(26,411,  1)]                                                       public bool   Firma                           { get; set; } = true;
    /// <summary>
    /// The intermediary block starts here: fiscal code, a one-digit commitment code, the commitment
    /// date and the intermediary's signature flag, ending at column 437.
    /// </summary>
    [Posizionale(27,412, 16), CodiceFiscale]                                        public string CodiceFiscaleIntermediario      { get; set; }
    [Posizionale(28,428,  1)]                                                       public int    ImpegnoTrasmissione             { get; set; }
    /// <summary>
    /// Formato ddMMyyyy writes day, month and four-digit year with no separators, which exactly
    /// fills the eight columns.
    /// </summary>
    [Posizionale(29,429,  8, Formato = "ddMMyyyy")]                                 public DateOnly  DataImpegno                  { get; set; }
    [Posizionale(30,437,  1)]                                                       public bool   FirmaIntermediario              { get; set; }
    [Posizionale(31,438,  1)]                                                       public string Filler6                         { get; set; }
    [Posizionale(32,439, 40)]                                                       public string Filler7                         { get; set; }
    [Posizionale(33,479,  2)]                                                       public string Filler8                         { get; set; }
    [Posizionale(34,481,  5)]                                                       public string Filler9                         { get; set; }
    [Posizionale(35,486, 35)]                                                       public string Filler10                        { get; set; }
    [Posizionale(36,521,  6)]                                                       public string Filler11                        { get; set; }
    /// <summary>
    /// One-column box flag between two filler runs.
    /// </summary>
    [Posizionale(37,527,  1)]                                                       public bool CasellaCasiParticolari            { get; set; }
    [Posizionale(38,528, 11)]                                                       public string Filler12                        { get; set; }
    [Posizionale(39,539, 16)]                                                       public string Filler13                        { get; set; }
    /// <summary>
    /// The widest filler, 1289 columns, runs from 555 to 1843, so the next field starts at 555 +
    /// 1289 = 1844.
    /// </summary>
    [Posizionale(40,555,1289)]                                                      public string Filler14                        { get; set; }
    [Posizionale(41,1844,20)]                                                       public string SpazioRiservato                 { get; set; }
    [Posizionale(42,1864, 7)]                                                       public string Filler15                        { get; set; }
    [Posizionale(43,1871, 3)]                                                       public string Filler16                        { get; set; }
    [Posizionale(44,1874, 3)]                                                       public string Filler17                        { get; set; }
    [Posizionale(45,1877, 1)]                                                       public string Filler18                        { get; set; }
    [Posizionale(46,1878, 1)]                                                       public string Filler19                        { get; set; }
    [Posizionale(47,1879, 1)]                                                       public string Filler20                        { get; set; }
    [Posizionale(48,1880, 1)]                                                       public string Filler21                        { get; set; }
    [Posizionale(49,1881, 1)]                                                       public string Filler22                        { get; set; }
    [Posizionale(50,1882, 1)]                                                       public string Filler23                        { get; set; }
    [Posizionale(51,1883,15)]                                                       public string Filler24                        { get; set; }
    /// <summary>
    /// Column 1898 holds the closing 'A' set by the initializer; with it the record ends exactly at
    /// its declared length.
    /// </summary>
    [Posizionale(52,1898, 1), NotDefaultValue]                                      public string UltimoCarattere                 { get; set; } = "A";
  }
}
