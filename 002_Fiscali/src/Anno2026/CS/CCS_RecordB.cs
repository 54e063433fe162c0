/*
 * Declares the B record, which ElaboraDatiInput fills with the communication type, obligated
 * party, administrator and condominium data, and which DoGetCondomini reads back. Its Posizionale
 * arguments chain like record A's and end at 1898.
 */
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi.Fiscali;
using Common.Tracciati.Record;


namespace Fiscali.Anno2026.CS;

public class CCS_RecordB : CRecord
{
    [Posizionale(1, 1, 1)]
    [NotDefaultValue]
    public string TipoRecord { get; set; } = "B";

    [Posizionale(2, 2, 1)]
    public int TipoComunicazione { get; set; }

    [Posizionale(3, 3, 17)]
    public string ProtocolloTelematico { get; set; }

    [Posizionale(4, 20, 6)]
    public string Filler1 { get; set; }

    /// <summary>
    /// ElaboraDatiInput never sets the reference year, so every B record it builds carries this
    /// default.
    /// </summary>
    [Posizionale(5, 26, 4)]
    public int AnnoRiferimento { get; set; } = 2025;

    [Posizionale(6, 30, 1)]
    [NotDefaultValue]
    public string TipologiaSoggetto { get; set; }

    [Posizionale(7, 31, 16)]
    [NotDefaultValue]
    [CodiceFiscale]
    public string CodiceFiscaleSoggettoObbligato { get; set; }

    /// <summary>
    /// Cognome through ProvinciaNascita are filled only for a physical-person administrator, and
    /// Denominazione through ProvinciaDomicilioFiscale only for a legal person.
    /// </summary>
    [Posizionale(8, 47, 24)]

    public string Cognome { get; set; }

    [Posizionale(9, 71, 20)]
    public string Nome { get; set; }

    [Posizionale(10, 91, 1)]
    public string Sesso { get; set; }

    /// <summary>
    /// The date is written with the ddMMyyyy pattern in an 8-wide field and stays at its default
    /// for a legal-person administrator.
    /// </summary>
    [Posizionale(11, 92, 8, Formato = "ddMMyyyy")]
    public DateOnly DataNascita { get; set; }

    [Posizionale(12, 100, 40)]
    public string ComuneNascita { get; set; }

    [Posizionale(13, 140, 2)]
    public string ProvinciaNascita { get; set; }

    [Posizionale(14, 142, 60)]
    public string Denominazione { get; set; }

    [Posizionale(15, 202, 40)]
    public string ComuneDomicilioFiscale { get; set; }

    [Posizionale(16, 242, 2)]
    public string ProvinciaDomicilioFiscale { get; set; }

    [Posizionale(17, 244, 1)]
    public int FlagCondominioMinimo { get; set; }

    [Posizionale(18, 245, 11)]
    public string CodiceFiscaleCondominio { get; set; }

    [Posizionale(19, 256, 3)]
    public int ProgressivoCondominioMinimo { get; set; }

    [Posizionale(20, 259, 4)]
    [NotDefaultValue]
    public string CodiceCatastaleUbicazione { get; set; }

    [Posizionale(21, 263, 1635)]
    public string Filler2 { get; set; }

    [Posizionale(22, 1898, 1)]
    public string UltimoCarattere { get; set; } = "A";



}
