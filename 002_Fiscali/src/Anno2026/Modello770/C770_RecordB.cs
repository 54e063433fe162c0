/*
 * Describes record type B as a fixed-width line of 1898 columns, one property per field, with the
 * whole layout held in the Posizionale attributes: ordinal, first column (counting from 1) and
 * width. The class has no methods, so values go in only through the properties, and the attributes
 * alone fix where each value lands. Each field begins where the previous one ends, so start plus
 * width gives the next start: field 2 begins at 2 with width 16, so field 3 begins at 18. Resizing
 * any field therefore means shifting the start of every later field, up to UltimoCarattere in
 * column 1898. Initializers preset the constant parts: "B" in column 1, module 1 and "A" at the
 * end.
 */
using Common;
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi.Fiscali;
using Common.Tracciati.Record;


namespace Fiscali.Anno2026.Modello770;

/// <summary>
/// Properties without an initializer start as null, false, zero or DateOnly.MinValue. Because the
/// number and date properties are not nullable, an unset number or date cannot be told apart here
/// from a real zero or MinValue.
/// </summary>
public class C770_RecordB : CRecord
{
    /// <summary>
    /// Column 1 holds the record type, preset to "B" so a new instance already carries it. This
    /// field, the tax code and the module number are the only ones in this record marked
    /// NotDefaultValue.
    /// </summary>
    [Posizionale(1, 1, 1), NotDefaultValue] 
    public string TipoRecord { get; set; } = "B";
    /// <summary>
    /// Sixteen columns, the width used for every CodiceFiscale field in this record; unlike the
    /// others, it is marked NotDefaultValue.
    /// </summary>
    [Posizionale(2, 2, 16), NotDefaultValue, CodiceFiscale] 
    public string? CodiceFiscaleSostitutoImposta { get; set; }
    /// <summary>
    /// Eight columns, so the module number can go up to 99999999; it starts at 1, not 0.
    /// </summary>
    [Posizionale(3, 18, 8), NotDefaultValue] 
    public int ProgressivoModulo { get; set; } = 1;
    /// <summary>
    /// Fillers are nullable strings left at null unless set. Together with the named fields they
    /// cover every column from 1 to 1898, with no gaps or overlaps.
    /// </summary>
    [Posizionale(4, 26, 3)] // Filler
    public string? Filler1 { get; set; }
    [Posizionale(5, 29, 25)] // Filler
    public string? Filler2 { get; set; }
    [Posizionale(6, 54, 20)] // Spazio a disposizione dell'utente
    public string? SpazioADisposizione { get; set; }
    /// <summary>
    /// Sixteen columns with no CodiceFiscale attribute, unlike the tax-code fields of the same
    /// width.
    /// </summary>
    [Posizionale(7, 74, 16)]
    public string? IdentificativoProduttoreSoftware { get; set; }
    /// <summary>
    /// Each bool takes a single column; the character written for true or false is not decided in
    /// this class.
    /// </summary>
    [Posizionale(8, 90, 1)]
    public bool FlagConferma { get; set; }
    /// <summary>
    /// Seventeen digits, more than an int can hold; the column is padded to 17 characters.
    /// </summary>
    [Posizionale(9, 91, 17)]
    public long IdentificativoProtocolloTelematico { get; set; }
    /// <summary>
    /// Six columns, following the 17-column identifier that ends at column 107.
    /// </summary>
    [Posizionale(10, 108, 6)]
    public int ProgressivoProtocolloTelematico { get; set; }
    /// <summary>
    /// The corrective and integrative flags sit in adjacent single columns, 114 and 115.
    /// </summary>
    [Posizionale(11, 114, 1)]
    public bool DichiarazioneCorrettivaNeiTermini { get; set; }
    [Posizionale(12, 115, 1)]
    public bool DichiarazioneIntegrativa { get; set; }
    /// <summary>
    /// Columns 116 to 219 hold two ways of naming the subject: Cognome (24) plus Nome (20), or the
    /// 60-column Denominazione.
    /// </summary>
    [Posizionale(13, 116, 24)]
    public string? Cognome { get; set; }
    [Posizionale(14, 140, 20)]
    public string? Nome { get; set; }
    [Posizionale(15, 160, 60)]
    public string? Denominazione { get; set; }
    [Posizionale(16, 220, 40)]
    public string? ComuneDiNascita { get; set; }
    [Posizionale(17, 260, 2)]
    public string? ProvinciaNascita { get; set; }
    /// <summary>
    /// The ddMMyyyy format yields 2 + 2 + 4 = 8 characters, matching the declared width; every date
    /// field in this record uses the same pair.
    /// </summary>
    [Posizionale(18, 262, 8, Formato = "ddMMyyyy")]
    public DateOnly DataNascita { get; set; }
    [Posizionale(19, 270, 1)]
    public string? Sesso { get; set; }
    [Posizionale(20, 271, 5)] // Filler
    public string? Filler3 { get; set; }
    /// <summary>
    /// Two columns, so the code must lie between 0 and 99.
    /// </summary>
    [Posizionale(21, 276, 2)]
    public int EventiEccezionali { get; set; }
    [Posizionale(22, 278, 1)]
    public bool CasellaCasiParticolari { get; set; }
    [Posizionale(23, 279, 6)]
    public string? CodiceAttivita { get; set; }
    /// <summary>
    /// At 100 columns, this is the widest named field in the record.
    /// </summary>
    [Posizionale(24, 285, 100)]
    public string? IndirizzoPostaElettronicaPec { get; set; }
    [Posizionale(25, 385, 12)]
    public string? Telefono { get; set; }
    [Posizionale(26, 397, 79)] // Filler
    public string? Filler4 { get; set; }
    [Posizionale(27, 476, 3)]
    public int CodicePaeseEstero { get; set; }
    [Posizionale(28, 479, 24)]
    public string? NumeroIdentificazioneFiscaleEstero { get; set; }
    /// <summary>
    /// Stato, NaturaGiuridica and Situazione are ints in 1, 2 and 1 columns, so their codes must
    /// fit 0–9, 0–99 and 0–9 respectively.
    /// </summary>
    [Posizionale(29, 503, 1)]
    public int Stato { get; set; }
    [Posizionale(30, 504, 2)]
    public int NaturaGiuridica { get; set; }
    [Posizionale(31, 506, 1)]
    public int Situazione { get; set; }
    /// <summary>
    /// Unlike the 16-column tax-code fields, this one is 11 columns wide, carries PartitaIva and
    /// sets CarattereRiempimento to '0'. Fields 53 and 133 repeat the same pattern.
    /// </summary>
    [Posizionale(32, 507, 11, CarattereRiempimento = '0'), PartitaIva]
    public string? CodiceFiscaleDicasteroAppartenenza { get; set; }
    [Posizionale(33, 518, 41)] // Filler
    public string? Filler5 { get; set; }
    [Posizionale(34, 559, 127)] // Filler
    public string? Filler6 { get; set; }
    [Posizionale(35, 686, 111)] // Filler
    public string? Filler7 { get; set; }
    /// <summary>
    /// The representative block runs from column 797 to 1086: tax code, role code, appointment
    /// date, personal data, foreign residence and mobile number.
    /// </summary>
    [Posizionale(36, 797, 16), CodiceFiscale]
    public string? CodiceFiscaleRappresentante { get; set; }
    [Posizionale(37, 813, 2)]
    public int CodiceCaricaRappresentante { get; set; }
    [Posizionale(38, 815, 8, Formato = "ddMMyyyy")]
    public DateOnly DataCaricaRappresentante { get; set; }
    [Posizionale(39, 823, 11)] // Filler
    public string? Filler8 { get; set; }
    [Posizionale(40, 834, 60)] // Filler
    public string? Filler9 { get; set; }
    [Posizionale(41, 894, 24)]
    public string? CognomeRappresentante { get; set; }
    [Posizionale(42, 918, 20)]
    public string? NomeRappresentante { get; set; }
    [Posizionale(43, 938, 1)]
    public string? SessoRappresentante { get; set; }
    [Posizionale(44, 939, 8, Formato = "ddMMyyyy")]
    public DateOnly DataNascitaRappresentante { get; set; }
    [Posizionale(45, 947, 40)]
    public string? ComuneStatoEsteroNascitaRappresentante { get; set; }
    [Posizionale(46, 987, 2)]
    public string? SiglaProvinciaNascitaRappresentante { get; set; }
    [Posizionale(47, 989, 3)]
    public int CodiceStatoEstero { get; set; }
    [Posizionale(48, 992, 24)]
    public string? StatoFederatoProvinciaContea { get; set; }
    [Posizionale(49, 1016, 24)]
    public string? LocalitaResidenza { get; set; }
    [Posizionale(50, 1040, 35)]
    public string? IndirizzoEstero { get; set; }
    [Posizionale(51, 1075, 12)]
    public string? TelefonoCellulareRappresentante { get; set; }
    /// <summary>
    /// Eight columns, like every other ddMMyyyy date here.
    /// </summary>
    [Posizionale(52, 1087, 8, Formato = "ddMMyyyy")]
    public DateOnly DataAperturaFallimento { get; set; }
    /// <summary>
    /// Same 11-column, zero-filled PartitaIva pattern as field 32.
    /// </summary>
    [Posizionale(53, 1095, 11, CarattereRiempimento = '0'), PartitaIva]
    public string? CodiceFiscaleSocietaEnteDichiarante { get; set; }
    [Posizionale(54, 1106, 8)] // Filler
    public string? Filler10 { get; set; }
    [Posizionale(55, 1114, 16)] // Filler
    public string? Filler11 { get; set; }
    [Posizionale(56, 1130, 1)]
    public int TipologiaInvio { get; set; }
    /// <summary>
    /// Sixteen one-column booleans follow, covering columns 1131 to 1146, one per quadro.
    /// </summary>
    [Posizionale(57, 1131, 1)]
    public bool CasellaQuadroSF { get; set; }
    [Posizionale(58, 1132, 1)]
    public bool CasellaQuadroSG { get; set; }
    [Posizionale(59, 1133, 1)]
    public bool CasellaQuadroSH { get; set; }
    [Posizionale(60, 1134, 1)]
    public bool CasellaQuadroSI { get; set; }
    [Posizionale(61, 1135, 1)]
    public bool CasellaQuadroSK { get; set; }
    [Posizionale(62, 1136, 1)]
    public bool CasellaQuadroSL { get; set; }
    [Posizionale(63, 1137, 1)]
    public bool CasellaQuadroSM { get; set; }
    [Posizionale(64, 1138, 1)]
    public bool CasellaQuadroSO { get; set; }
    [Posizionale(65, 1139, 1)]
    public bool CasellaQuadroSP { get; set; }
    [Posizionale(66, 1140, 1)]
    public bool CasellaQuadroSQ { get; set; }
    [Posizionale(67, 1141, 1)]
    public bool CasellaQuadroST { get; set; }
    [Posizionale(68, 1142, 1)]
    public bool CasellaQuadroSV { get; set; }
    [Posizionale(69, 1143, 1)]
    public bool CasellaQuadroSX { get; set; }
    [Posizionale(70, 1144, 1)]
    public bool CasellaQuadroSY { get; set; }
    [Posizionale(71, 1145, 1)]
    public bool CasellaQuadroSS { get; set; }
    [Posizionale(72, 1146, 1)]
    public bool CasellaQuadroDI { get; set; }
    /// <summary>
    /// Three parallel groups follow, suffixed _GestioneOrdinaria (columns 1147–1168),
    /// _GestioneSeparata (1169–1190) and _Incaricato (1191–1196). The first two have the same
    /// shape: five booleans, a 16-column tax code and one more boolean, 22 columns each. The third
    /// has six booleans and no tax code.
    /// </summary>
    [Posizionale(73, 1147, 1)]
    public bool CasellaDipendente_GestioneOrdinaria { get; set; }
    [Posizionale(74, 1148, 1)]
    public bool CasellaAutonomo_GestioneOrdinaria { get; set; }
    [Posizionale(75, 1149, 1)]
    public bool CasellaCapitali_GestioneOrdinaria { get; set; }
    [Posizionale(76, 1150, 1)]
    public bool CasellaLocazioniBrevi_GestioneOrdinaria { get; set; }
    [Posizionale(77, 1151, 1)]
    public bool CasellaAltreRitenute_GestioneOrdinaria { get; set; }
    [Posizionale(78, 1152, 16), CodiceFiscale]
    public string? CodiceFiscaleAltroIncaricato_GestioneOrdinaria { get; set; }
    [Posizionale(79, 1168, 1)]
    public bool CasellaSostitutoInGestioneSeparata_GestioneOrdinaria { get; set; }
    [Posizionale(80, 1169, 1)]
    public bool CasellaDipendente_GestioneSeparata { get; set; }
    [Posizionale(81, 1170, 1)]
    public bool CasellaAutonomo_GestioneSeparata { get; set; }
    [Posizionale(82, 1171, 1)]
    public bool CasellaCapitali_GestioneSeparata { get; set; }
    [Posizionale(83, 1172, 1)]
    public bool CasellaLocazioniBrevi_GestioneSeparata { get; set; }
    [Posizionale(84, 1173, 1)]
    public bool CasellaAltreRitenute_GestioneSeparata { get; set; }
    [Posizionale(85, 1174, 16), CodiceFiscale]
    public string? CodiceFiscaleAltroIncaricato_GestioneSeparata { get; set; }
    [Posizionale(86, 1190, 1)]
    public bool CasellaSostitutoInGestioneSeparata_GestioneSeparata { get; set; }
    [Posizionale(87, 1191, 1)]
    public bool CasellaDipendente_Incaricato { get; set; }
    [Posizionale(88, 1192, 1)]
    public bool CasellaAutonomo_Incaricato { get; set; }
    [Posizionale(89, 1193, 1)]
    public bool CasellaCapitali_Incaricato { get; set; }
    [Posizionale(90, 1194, 1)]
    public bool CasellaLocazioniBrevi_Incaricato { get; set; }
    [Posizionale(91, 1195, 1)]
    public bool CasellaAltreRitenute_Incaricato { get; set; }
    [Posizionale(92, 1196, 1)]
    public bool CasellaIncaricatoInGestioneSeparata { get; set; }
    /// <summary>
    /// A one-column int, so the value must be a single digit.
    /// </summary>
    [Posizionale(93, 1197, 1)]
    public int CasiDiNonTrasmissioneQuadriSTSVemSX { get; set; }
    [Posizionale(94, 1198, 1)]
    public bool FirmaDelDichiarante { get; set; }
    /// <summary>
    /// Five signatory slots of identical shape follow, each a 16-column tax code, a one-column
    /// subject code and a one-column flag, so 18 columns per slot. Slot 1 starts at 1199, slot 2 at
    /// 1217, and slot 5 starts at 1271 and ends at 1288.
    /// </summary>
    [Posizionale(95, 1199, 16), CodiceFiscale]
    public string? CodiceFiscaleFirma_1 { get; set; }
    [Posizionale(96, 1215, 1)]
    public int SoggettoFirma_1 { get; set; }
    [Posizionale(97, 1216, 1)]
    public bool Firma_1 { get; set; }
    [Posizionale(98, 1217, 16), CodiceFiscale]
    public string? CodiceFiscaleFirma_2 { get; set; }
    [Posizionale(99, 1233, 1)]
    public int SoggettoFirma_2 { get; set; }
    [Posizionale(100, 1234, 1)]
    public bool Firma_2 { get; set; }
    [Posizionale(101, 1235, 16), CodiceFiscale]
    public string? CodiceFiscaleFirma_3 { get; set; }
    [Posizionale(102, 1251, 1)]
    public int SoggettoFirma_3 { get; set; }
    [Posizionale(103, 1252, 1)]
    public bool Firma_3 { get; set; }
    [Posizionale(104, 1253, 16), CodiceFiscale]
    public string? CodiceFiscaleFirma_4 { get; set; }
    [Posizionale(105, 1269, 1)]
    public int SoggettoFirma_4 { get; set; }
    [Posizionale(106, 1270, 1)]
    public bool Firma_4 { get; set; }
    [Posizionale(107, 1271, 16), CodiceFiscale]
    public string? CodiceFiscaleFirma_5 { get; set; }
    [Posizionale(108, 1287, 1)]
    public int SoggettoFirma_5 { get; set; }
    [Posizionale(109, 1288, 1)]
    public bool Firma_5 { get; set; }
    [Posizionale(110, 1289, 1)]
    public bool CasellaAttestazione { get; set; }
    [Posizionale(111, 1290, 123)] // Filler
    public string? Filler12 { get; set; }
    [Posizionale(112, 1413, 24)] // Filler
    public string? Filler13 { get; set; }
    [Posizionale(113, 1437, 20)] // Filler
    public string? Filler14 { get; set; }
    [Posizionale(114, 1457, 40)] // Filler
    public string? Filler15 { get; set; }
    /// <summary>
    /// A two-column code, so 0–99, surrounded on both sides by filler.
    /// </summary>
    [Posizionale(115, 1497, 2)]
    public int SituazioniParticolariCodice { get; set; }
    [Posizionale(116, 1499, 4)] // Filler
    public string? Filler16 { get; set; }
    [Posizionale(117, 1503, 5)] // Filler
    public string? Filler17 { get; set; }
    [Posizionale(118, 1508, 15)] // Filler
    public string? Filler18 { get; set; }
    [Posizionale(119, 1523, 35)] // Filler
    public string? Filler19 { get; set; }
    [Posizionale(120, 1558, 10)] // Filler
    public string? Filler20 { get; set; }
    [Posizionale(121, 1568, 35)] // Filler
    public string? Filler21 { get; set; }
    [Posizionale(122, 1603, 24)] // Filler
    public string? Filler22 { get; set; }
    [Posizionale(123, 1627, 3)] // Filler
    public string? Filler23 { get; set; }
    [Posizionale(124, 1630, 83)] // Filler
    public string? Filler24 { get; set; }
    /// <summary>
    /// Stored as char, not bool, so the exact character written is chosen by the caller rather than
    /// produced from a true/false value. Blank when not set (no intermediary).
    /// </summary>
    [Posizionale(125, 1713, 1)]
    public char InvioAvvisoTelematicoAllIntermediario { get; set; } = ' ';
    /// <summary>
    /// Same blank default as the field above, so both columns stay blank unless a caller sets a
    /// character.
    /// </summary>
    [Posizionale(126, 1714, 1)]
    public char RicezioneAvvisoTelematico { get; set; } = ' ';
    [Posizionale(127, 1715, 16), CodiceFiscale]
    public string? CodiceFiscaleDellIncaricato { get; set; }
    [Posizionale(128, 1731, 5)] // Filler
    public string? Filler25 { get; set; }
    /// <summary>
    /// A one-column int, followed by its 8-column date starting at 1737.
    /// </summary>
    [Posizionale(129, 1736, 1)]
    public int ImpegnoATrasmettereInViaTelematica { get; set; }
    [Posizionale(130, 1737, 8, Formato = "ddMMyyyy")]
    public DateOnly DataDellImpegno { get; set; }
    [Posizionale(131, 1745, 1)]
    public bool FirmaDellIncaricato { get; set; }
    [Posizionale(132, 1746, 16), CodiceFiscale]
    public string? CodiceFiscaleResponsabileCAF { get; set; }
    /// <summary>
    /// Same 11-column, zero-filled PartitaIva pattern as fields 32 and 53.
    /// </summary>
    [Posizionale(133, 1762, 11, CarattereRiempimento = '0'), PartitaIva]
    public string? CodiceFiscaleCAF { get; set; }
    [Posizionale(134, 1773, 16), CodiceFiscale]
    public string? CodiceFiscaleProfessionista { get; set; }
    [Posizionale(135, 1789, 1)]
    public bool FirmaVistoConformita { get; set; }
    [Posizionale(136, 1790, 16)] // Filler
    public string? Filler26 { get; set; }
    [Posizionale(137, 1806, 1)] // Filler
    public string? Filler27 { get; set; }
    [Posizionale(138, 1807, 1)] // Filler
    public string? Filler28 { get; set; }
    [Posizionale(139, 1808, 7)] // Filler
    public string? Filler29 { get; set; }
    [Posizionale(140, 1815, 29)] // Filler
    public string? Filler30 { get; set; }
    /// <summary>
    /// From here on the fields set = null explicitly, which is the value an uninitialised string
    /// property already has.
    /// </summary>
    [Posizionale(141, 1844, 20)]
    public string? SpazioRiservatoAlServizioTelematico { get; set; } = null;
    [Posizionale(142, 1864, 7)]
    public string? Filler31 { get; set; } = null;
    [Posizionale(143, 1871, 3)]
    public string? Filler32 { get; set; } = null;
    [Posizionale(144, 1874, 3)]
    public string? Filler33 { get; set; } = null;
    [Posizionale(145, 1877, 1)]
    public string? Filler34 { get; set; } = null;
    [Posizionale(146, 1878, 1)]
    public string? Filler35 { get; set; } = null;
    [Posizionale(147, 1879, 1)]
    public string? Filler36 { get; set; } = null;
    [Posizionale(148, 1880, 1)]
    public string? Filler37 { get; set; } = null;
    [Posizionale(149, 1881, 1)]
    public string? Filler38 { get; set; } = null;
    [Posizionale(150, 1882, 1)]
    public string? Filler39 { get; set; } = null;
    [Posizionale(151, 1883, 15)]
    public string? Filler40 { get; set; } = null;
    /// <summary>
    /// Column 1898 is the last column. Its default "A" ends the record unless it is overwritten.
    /// </summary>
    [Posizionale(152, 1898, 1)]
    public string? UltimoCarattere { get; set; } = "A";
}
