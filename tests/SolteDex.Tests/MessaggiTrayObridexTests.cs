using MessaggiTrayObridex;
using Newtonsoft.Json;
using SolteDex.Classi;
using Xunit;

namespace SolteDex.Tests
{
    public class MessaggiTrayObridexTests
    {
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

        [Fact]
        public void RispostaConEsito_SerializzataERilettaConNewtonsoft()
        {
            var esito = new CEsitoOperazione(EsitoOperazioneEnum.avviso, TipoErroreEnum.erroreNavigazioneSitoAdE, "flusso inviato con avvisi");
            esito.AggiungiEsitoSoggetto("80012345678", EsitoOperazioneEnum.errore, TipoErroreEnum.DatiRichiestaNonValidi, "iban non valido");
            var risposta = new CMessaggioRispostaInvioFlussoPA { Esito = esito, SubmissionID = "SUB-1", IdFlusso = 7 };

            string json = JsonConvert.SerializeObject(risposta);
            var letta = JsonConvert.DeserializeObject<CMessaggioRispostaInvioFlussoPA>(json);

            Assert.Equal(TipoMessaggioEnum.RispostaInvioFlussoPA, letta.Action);
            Assert.Equal(risposta.Id, letta.Id);
            Assert.Equal("SUB-1", letta.SubmissionID);
            Assert.Equal(7, letta.IdFlusso);
            // the subject's error raised the global result
            Assert.Equal(EsitoOperazioneEnum.errore, letta.Esito.esito);
            Assert.True(letta.Esito.IsErrore);
            Assert.Equal(TipoErroreEnum.erroreNavigazioneSitoAdE, letta.Esito.codiceErrore);
            Assert.Equal("flusso inviato con avvisi", letta.Esito.descrizione);
            var soggetto = Assert.Single(letta.Esito.listaEsitiSoggetti);
            Assert.Equal("80012345678", soggetto.identificativoSoggetto);
            Assert.Equal(TipoErroreEnum.DatiRichiestaNonValidi, soggetto.codiceErrore);
            Assert.Contains("\"esito\":3", json);
        }
    }
}
