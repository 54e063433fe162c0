/*
 * Holds the header data of the Superbonus communication: the obliged party's, supplier's and
 * intermediary's tax codes, the supplier type, the transmission commitment, the email and the
 * condominium communication.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using System;
    using Common.Annotazioni;
    using Common.Entità;
    using Common.Entità.Attributi.TipiCampi.Fiscali;

    public class CCS_SorgenteDati : CBase
    {
        [CodiceFiscale]
        public string CodiceFiscaleSoggettoObbligato { get; set; }

        public CS_TipoFornitore TipoFornitore { get; set; }

        [CodiceFiscale]
        public string CodiceFiscaleFornitore { get; set; }

        [CodiceFiscale]
        public string CodiceFiscaleIntermediario { get; set; }

        public CS_ImpegnoTrasmissioneTelematica TipoImpegnoTrasmissione { get; set; }

        public string IndirizzoEmail { get; set; }

        public CCS_ComunicazioneCondominio ComunicazioneCondominio { get; set; }

        /// <summary>
        /// Takes the local date when the object is created and keeps it unless assigned.
        /// </summary>
        public DateOnly DataCreazione { get; set; } = DateOnly.FromDateTime(DateTime.Now);

        /// <inheritdoc/>
        public override string ToStringNoDebug => "Compilazione CS";
    }
}
