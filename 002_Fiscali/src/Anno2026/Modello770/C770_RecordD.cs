/*
 * Describes record type D, which splits columns 1 to 89 the same way as record B (type, tax code,
 * module number, user and producer fields) and, like B, ends with "A" in column 1898. In between,
 * it holds lists of COggettoNonPosizionaleADE items rather than fixed columns: up to 12 ST entries
 * and at most one of each of three SX variants. Each item declares its Sigla and its numbered
 * entries through NonPosizionaleADE attributes. Every list starts empty.
 */
using System.Collections.Generic;
using Common;
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi.Fiscali;
using Common.Tracciati;
using Common.Tracciati.Record;


namespace Fiscali.Anno2026.Modello770;

public class C770_RecordD : CRecord
{
    [Posizionale(1, 1, 1), NotDefaultValue] 
    public string? TipoRecord { get; set; } = "D";
    [Posizionale(2, 2, 16), CodiceFiscale]
    public string? CodiceFiscaleSostitutoImposta { get; set; }
    [Posizionale(3, 18, 8), NotDefaultValue] 
    public int ProgressivoModulo { get; set; } = 1;
    [Posizionale(4, 26, 3)]
    public string? CampoADisposizione { get; set; }
    [Posizionale(5, 29, 25)]
    public string? Filler1 { get; set; }
    [Posizionale(6, 54, 20)]
    public string? SpazioADisposizioneUtentePerIdentificazioneDellaDichiarazione { get; set; }
    [Posizionale(7, 74, 16), CodiceFiscale]
    public string? ItendificativoProduttoreSoftware { get; set; }
    /// <summary>
    /// The second Lista argument differs per list: 2 for ST, and 1, 4 and 33 for the SX lists,
    /// matching the numeric suffix of each SX class name.
    /// </summary>
    [Lista(8, 2, NumeroMassimoOccorrenze = 12)]
    public List<C770_RecordD_ST>? QuadroST { get; set; } = [];
    [Lista(9, 1, NumeroMassimoOccorrenze = 1)]
    public List<C770_RecordD_SX_001>? QuadroSX001 { get; set; } = [];
    [Lista(10, 4, NumeroMassimoOccorrenze = 1)]
    public List<C770_RecordD_SX_004>? QuadroSX004 { get; set; } = [];
    [Lista(11, 33, NumeroMassimoOccorrenze = 1)]
    public List<C770_RecordD_SX_033>? QuadroSX033 { get; set; } = [];
    /// <summary>
    /// Column 1898 with default "A", the same end column and character as record B.
    /// </summary>
    [Posizionale(16, 1898, 1), NotDefaultValue]
    public string? UltimoCarattere { get; set; } = "A";
}

/// <summary>
/// Only entries 1, 2, 7 to 11 and 14 are declared; the other entry numbers have no property here.
/// PeriodoRiferimento is right-aligned, the amounts use Formato "NV2" and the payment date uses
/// ddMMyyyy.
/// </summary>
public class C770_RecordD_ST : COggettoNonPosizionaleADE
{
    public override string Sigla => "ST";
    [NonPosizionaleADE(1, Allineamento = Allineamento.Destra)]
    public string? PeriodoRiferimento { get; set; }
    [NonPosizionaleADE(2, Formato = "NV2")]
    public decimal RitenuteOperate { get; set; }
    [NonPosizionaleADE(7, Formato = "NV2")]
    public decimal ImportoVersato { get; set; }
    [NonPosizionaleADE(8, Formato = "NV2")]
    public decimal Interessi { get; set; }
    [NonPosizionaleADE(9)]
    public bool Ravvedimento { get; set; }
    [NonPosizionaleADE(10)]
    public string? Note { get; set; }
    [NonPosizionaleADE(11)]
    public string? CodiceTributo { get; set; }
    [NonPosizionaleADE(14, Formato = "ddMMyyyy")]
    public DateOnly DataVersamento { get; set; }
}
/// <summary>
/// The three SX classes share the Sigla "SX", so they differ only in their entries and in the Lista
/// attribute that holds them. CreditoUtilizzatoInF24 is entry 7 here but entry 2 in
/// C770_RecordD_SX_004.
/// </summary>
public class C770_RecordD_SX_001 : COggettoNonPosizionaleADE
{
    public override string Sigla => "SX";
    [NonPosizionaleADE(2, Formato = "NV2")]
    public decimal VersamentiInEccesso { get; set; }
    [NonPosizionaleADE(7, Formato = "NV2")]
    public decimal CreditoUtilizzatoInF24 { get; set; }
}
public class C770_RecordD_SX_004 : COggettoNonPosizionaleADE
{
    public override string Sigla => "SX";
    [NonPosizionaleADE(1, Formato = "NV2")]
    public decimal CreditoRisultanteDallaDichiarazionePrecedente { get; set; }
    [NonPosizionaleADE(2, Formato = "NV2")]
    public decimal CreditoUtilizzatoInF24 { get; set; }
    [NonPosizionaleADE(4, Formato = "NV2")]
    public decimal CreditoRisultanteDallaPresenteDichiarazione { get; set; }
    [NonPosizionaleADE(5, Formato = "NV2")]
    public decimal CreditoDaUtilizzareInCompensazione { get; set; }
    [NonPosizionaleADE(6, Formato = "NV2")]
    public decimal CreditoDiCuiSiChiedeIlRimborso { get; set; }
}

public class C770_RecordD_SX_033 : COggettoNonPosizionaleADE
{
    public override string Sigla => "SX";
    [NonPosizionaleADE(2, Formato = "NV2")]
    public decimal CreditoScaturitoDaRitenuteDiLavoroAutonomo { get; set; }
}
