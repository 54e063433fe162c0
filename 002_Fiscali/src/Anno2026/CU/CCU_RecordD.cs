/*
 * Declares the positional records D, H and Z of the CU supply, together with the non-positional
 * blocks that records D and H carry. Records D and H share the same positional header grid over
 * columns 1 to 89, and both close with an eight-column filler at 1890 and the 'A' at 1898. The
 * columns in between, 90 to 1889, are declared only through Lista properties. The items of these
 * lists derive from COggettoNonPosizionaleADE and number their fields with NonPosizionaleADE.
 * Record Z is fully positional and carries nine-column counts of the record types. Each record
 * class here spans 1898 columns, the same length as record B.
 */
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi;
using Common.Entità.Attributi.TipiCampi.Fiscali;
using Common.Tracciati.Record;
using Fiscali.Anno2026.CU.SorgenteDati;

namespace Fiscali.Anno2026.CU {
  /// <summary>
  /// Header columns 1 to 89 identify the certification by the sostituto's and the percettore's
  /// fiscal codes, the module number and a progressive; the body between them and the closing
  /// fields is the three block lists.
  /// </summary>
  public class CCU_RecordD : CRecord {
    public CCU_RecordD() {}

    /// <summary>
    /// Record type letter 'D' in column 1, supplied by the initializer.
    /// </summary>
    [Posizionale( 1,  1,  1), NotDefaultValue]                                                                      public string TipoRecord                      { get; set; } = "D";
    [Posizionale( 2,  2, 16), CodiceFiscale]                                                                        public string CodiceFiscaleSostitutoImposta   { get; set; }
    /// <summary>
    /// Defaults to 1, as in record B.
    /// </summary>
    [Posizionale( 3, 18,  8), NotDefaultValue]                                                                      public int    ProgressivoModulo               { get; set; } = 1;
    [Posizionale( 4, 26, 16), CodiceFiscale]                                                                        public string CodiceFiscalePercipiente        { get; set; }
    /// <summary>
    /// Five-column progressive with no initializer, so it is 0 unless assigned.
    /// </summary>
    [Posizionale( 5, 42,  5), NotDefaultValue]                                                                      public int    ProgressivoCertificazione       { get; set; }
    /// <summary>
    /// A 17-column field of up to seventeen digits. The identifier and progressive together name
    /// the earlier certification being cancelled or replaced.
    /// </summary>
    [Posizionale( 6, 47, 17)]                                                                                       public long   ProtocolloTelematico_Identificativo { get; set; }
    /// <summary>
    /// Six-column progressive paired with the identifier above; CCU_SostitutoImposta counts a
    /// percettore as a cancellation or replacement only when either of these two numbers is above
    /// 0.
    /// </summary>
    [Posizionale( 7, 64,  6)]                                                                                       public int    ProtocolloTelematico_Progressivo    { get; set; }
    [Posizionale( 8, 70, 14)]                                                                                       public string SpazioDisposizioneUtente        { get; set; }
    /// <summary>
    /// One-column operation type, kept as text.
    /// </summary>
    [Posizionale( 9, 84,  1)]                                                                                       public string TipoOperazione                  { get; set; }
    [Posizionale(10, 85,  4)]                                                                                       public string Filler1                         { get; set; }
    /// <summary>
    /// One-column confirmation flag, set by default.
    /// </summary>
    [Posizionale(11, 89,  1)]                                                                                       public bool   FlagConferma                    { get; set; } = true;
    /// <summary>
    /// The Lista properties take the place of positional columns. Their first number continues the
    /// field order after 11, and their second runs 1, 2, 3 across the three lists. Each is declared
    /// with NumeroMassimoOccorrenze = 1. Together they occupy the 1800 columns from 90 to 1889
    /// (1890 - 90 = 1800).
    /// </summary>
    [Lista(12, 1, NumeroMassimoOccorrenze = 1)]                                        public List<CCU_RecordD_SostitutoImposta> SostitutoImposta { get; set; } = [];
    [Lista(13, 2, NumeroMassimoOccorrenze = 1)]                                        public List<CCU_RecordD_Percettore>       Percettore       { get; set; } = [];
    [Lista(14, 3, NumeroMassimoOccorrenze = 1)]                                        public List<CCU_RecordD_Firma>            Firma            { get; set; } = [];
    /// <summary>
    /// Positional layout resumes at 1890; 1890 + 8 = 1898 leaves exactly the last column for
    /// UltimoCarattere.
    /// </summary>
    [Posizionale(15,1890,  8)]                                                                                      public string Filler2                         { get; set; }
    [Posizionale(16,1898,  1),  NotDefaultValue]                                                                    public string UltimoCarattere                 { get; set; } = "A";
  }

  /// <summary>
  /// Signature block: a date written as ddMMyyyy and a flag. Like the other two blocks of record D,
  /// it reports Sigla 'DA'.
  /// </summary>
  public class CCU_RecordD_Firma : COggettoNonPosizionaleADE {
    public CCU_RecordD_Firma() {}
    public override string Sigla => "DA";

    /// <summary>
    /// NonPosizionaleADE numbers count from 1 inside each block class, apart from the Posizionale
    /// numbers of the record.
    /// </summary>
    [NonPosizionaleADE(1, Formato = "ddMMyyyy")] public DateOnly Data  { get; set; }
    [NonPosizionaleADE(2)] public bool     Firma { get; set; }
  }

  /// <summary>
  /// Percettore block with eighteen numbered fields: identity, birth data, category, event and
  /// exclusion codes, then a group for percettori abroad.
  /// </summary>
  public class CCU_RecordD_Percettore : COggettoNonPosizionaleADE {
    public CCU_RecordD_Percettore() {}
    public override string Sigla => "DA";

    [NonPosizionaleADE(1,Formato = "ddMMyyyy")] public string  CFPercettore                          { get; set; }
    [NonPosizionaleADE(2)]                      public string  CognomeRagioneSociale                 { get; set; }
    [NonPosizionaleADE(3)]                      public string  Nome                                  { get; set; }
    [NonPosizionaleADE(4)]                      public string  Sesso                                 { get; set; }
    /// <summary>
    /// The birth date uses the same ddMMyyyy text as the signature date.
    /// </summary>
    [NonPosizionaleADE(5, Formato = "ddMMyyyy")]public DateOnly  DataNascita                          { get; set; }
    [NonPosizionaleADE(6)]                      public string  ComuneNascita                         { get; set; }
    [NonPosizionaleADE(7)]                      public string  ProvinciaNascita                      { get; set; }
    [NonPosizionaleADE(8)]                      public string  CategorieParticolari                  { get; set; }
    /// <summary>
    /// Integer codes; any that are not assigned stay 0.
    /// </summary>
    [NonPosizionaleADE(9)]                      public int     EventiEccezionali                     { get; set; }
    [NonPosizionaleADE(10)]                     public int     CasiEsclusione                        { get; set; }
    [NonPosizionaleADE(11)]                     public int     CodiceStatoEstero                     { get; set; }
    /// <summary>
    /// Fields 12 to 18 form the foreign-percettore group; each has a counterpart among the estero
    /// properties of CCU_Percettore (identifier, residence, attinenza, street address, Schumacker
    /// flag, state code, frontier worker).
    /// </summary>
    [NonPosizionaleADE(12)]                     public string  PercipienteEstero_IdentificativoFiscale { get; set; }
    [NonPosizionaleADE(13)]                     public string  PercipienteEstero_Residenza            { get; set; }
    [NonPosizionaleADE(14)]                     public bool    PercipienteEstero_LuogoDiAttinenza     { get; set; }
    [NonPosizionaleADE(15)]                     public string  PercipienteEstero_ViaNumeroCivico     { get; set; }
    [NonPosizionaleADE(16)]                     public bool    PercipienteEstero_NonResidenti         { get; set; }
    [NonPosizionaleADE(17)]                     public int     PercipienteEstero_CodiceStatoEstero    { get; set; }
    [NonPosizionaleADE(18)]                     public bool    PercipienteEstero_Frontaliere          { get; set; }
  }

  /// <summary>
  /// Block for the sostituto d'imposta's identity, address and contacts, with ten fields and again
  /// Sigla 'DA'.
  /// </summary>
  public class CCU_RecordD_SostitutoImposta : COggettoNonPosizionaleADE {
    public CCU_RecordD_SostitutoImposta() {}
    public override string Sigla => "DA";

    /// <summary>
    /// This is the only field of the block tagged NotDefaultValue.
    /// </summary>
    [NonPosizionaleADE(1),      NotDefaultValue]          public string  CodiceFiscale     { get; set; }
    [NonPosizionaleADE(2)]                                public string  CognomeDenominazione { get; set; }
    [NonPosizionaleADE(3)]                                public string  Nome              { get; set; }
    [NonPosizionaleADE(4)]                                public string  Comune            { get; set; }
    /// <summary>
    /// Unlike in CCU_Indirizzo, SiglaProvincia is given no NomeProprietàNazione here, since this
    /// block has no nation field.
    /// </summary>
    [NonPosizionaleADE(5), SiglaProvincia]                public string  Provincia         { get; set; }
    [NonPosizionaleADE(6),CAP]                            public string  CAP               { get; set; }
    [NonPosizionaleADE(7)]                                public string  Indirizzo         { get; set; }
    [NonPosizionaleADE(8)]                                public string  Telefono          { get; set; }
    [NonPosizionaleADE(9)]                                public string  EMail             { get; set; }
    [NonPosizionaleADE(10)]                               public string  CodiceAttività    { get; set; }
  }

  /// <summary>
  /// Record H uses the same column grid as record D for its header and closing fields, with a
  /// single list of self-employment blocks in between.
  /// </summary>
  public class CCU_RecordH : CRecord {
    public CCU_RecordH() {}

    [Posizionale( 1,  1,  1), NotDefaultValue]               public string TipoRecord                   { get; set; } = "H";
    [Posizionale( 2,  2, 16), CodiceFiscale]                 public string CodiceFiscaleSostitutoImposta { get; set; }
    /// <summary>
    /// There is no initializer here, unlike in records B and D, so the module number starts at 0
    /// and has to be assigned.
    /// </summary>
    [Posizionale( 3, 18,  8), NotDefaultValue]               public int    ProgressivoModulo            { get; set; }
    [Posizionale( 4, 26, 16), CodiceFiscale]                 public string CodiceFiscalePercipiente     { get; set; }
    [Posizionale( 5, 42,  5), NotDefaultValue]               public int    ProgressivoCertificazione    { get; set; }
    [Posizionale( 6, 47, 17)]                                public string Filler1                      { get; set; }
    [Posizionale( 7, 64,  6)]                                public string SpazioDisposizioneUtente     { get; set; }
    [Posizionale( 8, 70, 14)]                                public string Filler2                      { get; set; }
    [Posizionale( 9, 84,  1)]                                public string Filler3                      { get; set; }
    [Posizionale(10, 85,  4)]                                public string Filler4                      { get; set; }
    [Posizionale(11, 89,  1)]                                public string Filler5                      { get; set; }
    /// <summary>
    /// The only Lista, field 12, holds the self-employment blocks in columns 90 to 1889.
    /// </summary>
    [Lista(12, 1, NumeroMassimoOccorrenze = 1)]                                       public List<CCU_RecordH_LavoroAutonomo> LavoroAutonomo { get; set; } = [];
    [Posizionale(13,1890,  8)]                               public string Filler6                      { get; set; }
    [Posizionale(14,1898,  1),  NotDefaultValue]             public string UltimoCarattere              { get; set; } = "A";
  }

  /// <summary>
  /// Self-employment block with Sigla 'AU'. Amounts are decimals written with Formato 'NV2', the
  /// causale is text and Codice is an integer.
  /// </summary>
  public class CCU_RecordH_LavoroAutonomo : COggettoNonPosizionaleADE {
    public override string Sigla => "AU";

    [NonPosizionaleADE(1)]                                  public string   Causale                                    { get; set; }
    [NonPosizionaleADE(4,   Formato = "NV2")]               public decimal  AmmontareLordoCorrisposto                  { get; set; }
    [NonPosizionaleADE(5,   Formato = "NV2")]               public decimal  SommeNonSoggetteRitenuraPerRegimeConvenzionale { get; set; }
    [NonPosizionaleADE(6)]                                  public int      Codice                                     { get; set; }
    [NonPosizionaleADE(7,   Formato = "NV2")]               public decimal  AltreSommeNonSoggetteARitenuta             { get; set; }
    [NonPosizionaleADE(8,   Formato = "NV2")]               public decimal  Imponibile                                 { get; set; }
    [NonPosizionaleADE(9,   Formato = "NV2")]               public decimal  RitenuteATitoloDiAcconto                   { get; set; }
  }

  /// <summary>
  /// Trailer record: nine-column counts of B, C, D, G, H and L records from column 16, then fillers
  /// up to 1897 and 'A' at 1898.
  /// </summary>
  public class CCU_RecordZ : CRecord {
    [Posizionale( 1,  1,  1), NotDefaultValue]               public string TipoRecord              { get; set; } = "Z";
    [Posizionale( 2,  2, 14)]                                public string Filler1                 { get; set; }
    /// <summary>
    /// The counts start at 0 and are plain properties; nothing in the class computes them, so they
    /// have to be set from the records actually written.
    /// </summary>
    [Posizionale( 3, 16,  9)]                                public int    NumeroRecordB           { get; set; }
    [Posizionale( 4, 25,  9)]                                public int    NumeroRecordC           { get; set; }
    [Posizionale( 5, 34,  9)]                                public int    NumeroRecordD           { get; set; }
    [Posizionale( 6, 43,  9)]                                public int    NumeroRecordG           { get; set; }
    [Posizionale( 7, 52,  9)]                                public int    NumeroRecordH           { get; set; }
    [Posizionale( 8, 61,  9)]                                public int    NumeroRecordL           { get; set; }
    [Posizionale( 9, 70,  9)]                                public string Filler2                 { get; set; }
    [Posizionale(10, 79,  9)]                                public string Filler3                 { get; set; }
    /// <summary>
    /// 88 + 1810 = 1898, so this filler reaches the final column.
    /// </summary>
    [Posizionale(11, 88,1810)]                               public string Filler4                 { get; set; }
    [Posizionale(12,1898,  1),  NotDefaultValue]             public string UltimoCarattere         { get; set; } = "A";
  }
}
