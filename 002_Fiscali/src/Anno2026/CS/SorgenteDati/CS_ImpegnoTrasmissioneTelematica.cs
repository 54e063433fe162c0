/*
 * Who prepared the supply for telematic transmission, held in
 * CCS_SorgenteDati.TipoImpegnoTrasmissione. Codes match values ("1" for 1, "2" for 2), and
 * NonApplicabile = 0 carries a blank, for a supplier sending its own declaration.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using Common.Annotazioni;

    /// <summary>
    /// Impegno alla trasmissione telematica.
    /// </summary>
    public enum CS_ImpegnoTrasmissioneTelematica
    {
        [EnumMetadata(" ", "Non Applicabile: il Tipo Fornitore è un Soggetto che invia la propria dichiarazione.")]
        NonApplicabile = 0,

        [EnumMetadata("1", "Fornitura predisposta dal Soggetto Obbligato.")]
        PredispostaSoggettoObbligato = 1,

        [EnumMetadata("2", "Fornitura predisposta dallo stesso soggetto che effettua l'invio.")]
        PredispostaFornitore = 2,
    }
}
