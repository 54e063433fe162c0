/*
 * Tests that CUtilityPagoPA.DescrizioneStatoToEnum turns the status texts shown for PagoPA flows
 * into eFlussoTelematicoStatoDisposizionePagoPA, and that a reply outcome is updated when a
 * per-subject error is added.
 */
using MessaggiTrayObridex;
using SolteDex.Classi;
using Xunit;

namespace SolteDex.Tests
{
    public class MessaggiTrayObridexTests
    {
        /// <summary>
        /// "PUBBLICATO" and "valido" show that the match ignores letter case, and "in attesa", a
        /// text not listed, falls back to Non_Definito.
        /// </summary>
        [Theory]
        [InlineData("Bozza", eFlussoTelematicoStatoDisposizionePagoPA.Draft)]
        [InlineData("PUBBLICATO", eFlussoTelematicoStatoDisposizionePagoPA.Published)]
        [InlineData("valido", eFlussoTelematicoStatoDisposizionePagoPA.Valid)]
        [InlineData("Non valido", eFlussoTelematicoStatoDisposizionePagoPA.Invalid)]
        [InlineData("Pagato", eFlussoTelematicoStatoDisposizionePagoPA.Paid)]
        [InlineData("Notifica pagamento", eFlussoTelematicoStatoDisposizionePagoPA.Reported)]
        [InlineData("Riversato a creditore", eFlussoTelematicoStatoDisposizionePagoPA.ReportedCreditor)]
        [InlineData("Fondi in riversamento", eFlussoTelematicoStatoDisposizionePagoPA.TransferPending)]
        [InlineData("Riversato a BF", eFlussoTelematicoStatoDisposizionePagoPA.ReportedBF)]
        [InlineData("Cancellato", eFlussoTelematicoStatoDisposizionePagoPA.Deleted)]
        [InlineData("in attesa", eFlussoTelematicoStatoDisposizionePagoPA.Non_Definito)]
        public void DescrizioneStatoToEnum_TestiDegliStati(string pTesto, eFlussoTelematicoStatoDisposizionePagoPA pAtteso)
        {
            Assert.Equal(pAtteso, CUtilityPagoPA.DescrizioneStatoToEnum(pTesto));
        }

        /// <summary>
        /// A subject's error raises the reply's overall result; its code and text stay its own.
        /// </summary>
        [Fact]
        public void RispostaInvioFlusso_LErroreDiUnSoggettoAlzaLEsitoGlobale()
        {
            // The reply starts as a warning with its own error code and text.
            var risposta = new CMessaggioRispostaInvioFlussoPA
            {
                Esito = new CEsitoOperazione(EsitoOperazioneEnum.avviso, TipoErroreEnum.erroreNavigazioneSitoAdE, "flusso inviato con avvisi")
            };

            // A subject identified by tax code reports an error of a different type.
            risposta.Esito.AggiungiEsitoSoggetto("80012345678", EsitoOperazioneEnum.errore, TipoErroreEnum.DatiRichiestaNonValidi, "iban non valido");

            Assert.Equal(EsitoOperazioneEnum.errore, risposta.Esito.esito);
            // The overall code stays the reply's own, not the subject's DatiRichiestaNonValidi.
            Assert.Equal(TipoErroreEnum.erroreNavigazioneSitoAdE, risposta.Esito.codiceErrore);
            Assert.Equal("flusso inviato con avvisi", risposta.Esito.descrizione);
        }
    }
}
