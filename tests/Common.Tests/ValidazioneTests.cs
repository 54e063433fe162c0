using Common.Entità;
using Common.Entità.Attributi.TipiCampi;
using Common.Entità.Attributi.TipiCampi.CBI;
using Common.Istanza;

namespace Common.Tests;

public class ValidazioneTests
{
    public ValidazioneTests() => CAmbienteTest.Inizializza();

    public class CConto : CBase
    {
        [IBAN] public string Iban { get; set; } = "";
        [CAP] public string Cap { get; set; } = "";
    }

    [Fact]
    public void Validazione_IbanECapErrati_ErroreConEntrambiIMessaggi()
    {
        var conto = new CConto { Iban = "IT60X054281110100000012345", Cap = "99999" };

        var esito = Globale.App.GestoreValidazione.Validazione(conto, null!);
        string testo = esito.GetTesto("\n", " ");

        Assert.True(esito.IsErrore, testo);
        Assert.Contains("Lunghezza non corretta (26 caratteri invece di 27)", testo);
        Assert.Contains("CAP non trovato", testo);
    }
}
