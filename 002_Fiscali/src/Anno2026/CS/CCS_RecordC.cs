/*
 * Declares the C record, one per spending party of each unit of each intervention. The Posizionale
 * arguments place intervention fields first (2 to 30), unit and cadastral fields next (31 to 93),
 * and spending-party fields last (94 to 132), chaining up to 1898 like the other records.
 * ProgressivoIntervento sits before TipoIntervento, unlike the order in ElaboraDatiInput's
 * initializer.
 */
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi.Fiscali;
using Common.Tracciati.Record;


namespace Fiscali.Anno2026.CS;

public class CCS_RecordC : CRecord
{
    [Posizionale(1, 1, 1)]
    [NotDefaultValue]
    public string TipoRecord { get; set; } = "C";

    [Posizionale(2, 2, 3)]
    public string ProgressivoIntervento { get; set; }

    [Posizionale(3, 5, 2)]
    public int TipoIntervento { get; set; }

    [Posizionale(4, 7, 1)]
    public string Filler1 { get; set; }

    [Posizionale(5, 8, 1)]
    public string SuperBonus { get; set; }

    [Posizionale(6, 9, 3)]
    public int ProgressivoEdificio { get; set; }

    [Posizionale(7, 12, 1)]
    [NotDefaultValue]
    public int FlagProsecuzioneIntervento { get; set; }

    [Posizionale(8, 13, 9)]
    public int ImportoInterventoBonifico { get; set; }

    [Posizionale(9, 22, 9)]
    public int ImportoInterventoAltreModalità { get; set; }

    [Posizionale(10, 31, 1)]
    [NotDefaultValue]
    public string FlagUnitàImmobiliare { get; set; }

    [Posizionale(11, 32, 3)]
    [NotDefaultValue]
    public int NumeroUnitàImmobiliari { get; set; }

    /// <summary>
    /// This is true when DatiCatastali was supplied, and then fields 13 to 16 stay at their
    /// defaults; when false, fields 17 to 22 stay at their defaults instead.
    /// </summary>
    [Posizionale(12, 35, 1)]
    public bool DisponibilitàDatiCatastali { get; set; }

    [Posizionale(13, 36, 8, Formato = "ddMMyyyy")]
    public DateOnly DataDomandaAccatastamento { get; set; }

    [Posizionale(14, 44, 20)]
    public string NumeroDomandaAccatastamento { get; set; }

    [Posizionale(15, 64, 2)]
    public string CodiceProvinciaAgenzia { get; set; }

    [Posizionale(16, 66, 5)]
    public int CodiceUnitàImmobiliare { get; set; }

    [Posizionale(17, 71, 1)]
    public string TipoImmobile { get; set; }

    [Posizionale(18, 72, 4)]
    public string ComuneCatastale { get; set; }

    [Posizionale(19, 76, 5)]
    public string Foglio { get; set; }

    [Posizionale(20, 81, 5)]
    public string NumeroParticella { get; set; }

    [Posizionale(21, 86, 4)]
    public string EstensioneParticella { get; set; }

    [Posizionale(22, 90, 4)]
    public string Subalterno { get; set; }

    /// <summary>
    /// The value comes from the spending party's DefinisciSituazioneParticolare. A value of 1 moves
    /// the amount into ImportoSpesaUnitàImmobiliare and leaves CodiceFiscaleSoggettoSpesa and
    /// ImportoSpesaAttribuitaSoggetto unset.
    /// </summary>
    [Posizionale(23, 94, 1)]
    public int SituazioniParticolari { get; set; }

    [Posizionale(24, 95, 9)]
    public int ImportoSpesaUnitàImmobiliare { get; set; }

    [Posizionale(25, 104, 16)]
    [CodiceFiscale]
    public string CodiceFiscaleSoggettoSpesa { get; set; }

    [Posizionale(26, 120, 1)]
    public string TipoSoggettoSpesa { get; set; }

    [Posizionale(27, 121, 9)]
    public int ImportoSpesaAttribuitaSoggetto { get; set; }

    [Posizionale(28, 130, 1)]
    public string FlagPagamento { get; set; }

    [Posizionale(29, 131, 1)]
    public string FlagCredito { get; set; }

    [Posizionale(30, 132, 1)]
    public string FlagAbitazionePrincipale { get; set; }

    [Posizionale(31, 133, 1765)]
    public string Filler2 { get; set; }

    [Posizionale(32, 1898, 1)]
    public string UltimoCarattere { get; set; } = "A";
}
