using System;
using System.Collections.Generic;
using System.Threading;
using SolteDex.Classi;
using Xunit;

namespace SolteDex.Tests
{
    public class FrmEdgeTests
    {
        [Fact]
        public void FrmEdge_SiCreaConIlSuoGestoreBrowser()
        {
            Sta.Esegui(() =>
            {
                using (var form = new FrmEdge())
                {
                    Assert.NotNull(form.GestoreBrowser);
                    Assert.NotNull(form.BrowserControl);
                    Assert.Equal(CodicePerDLL.CGestoreBrowser.ChiaveObridex, form.GestoreBrowser.Opzioni.ChiaveAutorizzazione);
                }
            });
        }

        [Theory]
        [InlineData("", "password", "12345")]
        [InlineData("utente", "", "12345")]
        [InlineData("utente", "password", "")]
        public void OttieniFattureXMLSync_SenzaCredenzialiRifiutaPrimaDelBrowser(string pUtente, string pPassword, string pPin)
        {
            Sta.Esegui(() =>
            {
                using (var form = new FrmEdge())
                {
                    CEsitoOperazione esito = form.OttieniFattureXMLSync(pUtente, pPassword, pPin, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31),
                        new List<string>(), new List<string>(), new List<string>(), new CancellationTokenSource(), "", "", false,
                        pAttivaLogSuFile: false);

                    Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
                    Assert.Equal("Inserire utente,password e codice pin.", esito.descrizione);
                    Assert.Contains("Inserire utente,password e codice pin.", form.GestoreBrowser.Errori);
                    // the refusal releases the operation: a new one may start
                    Assert.True(form.GestoreBrowser.TaskConcluso);
                }
            });
        }
    }
}
