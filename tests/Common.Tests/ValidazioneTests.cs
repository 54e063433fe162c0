using System.ComponentModel.DataAnnotations;
using Common.Annotazioni;
using Common.Entità;
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi;
using Common.Entità.Attributi.TipiCampi.CBI;
using Common.Entità.Attributi.TipiCampi.Path;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Istanza.Cache;
using Common.Validatori;

namespace Common.Tests;

public class ValidazioneTests
{
    /// <summary>
    /// Every test needs the shared environment, because validation goes through
    /// Globale.App.GestoreValidazione.
    /// </summary>
    public ValidazioneTests() => CAmbienteTest.Inizializza();

    public class CConto : CBase
    {
        [IBAN] public string Iban { get; set; } = "";
        [CAP] public string Cap { get; set; } = "";
    }

    [Fact]
    public void Validazione_IbanECapErrati_ErroreConEntrambiIMessaggi()
    {
        // The IBAN has 26 characters, one short of the 27 the check expects, and the CAP is one
        // the lookup does not know. Both must be reported.
        var conto = new CConto { Iban = "IT60X054281110100000012345", Cap = "99999" };

        // Validation collects every failing property instead of stopping at the first, so one
        // result carries both messages.
        var esito = Globale.App.GestoreValidazione.Validazione(conto, null!);
        string testo = esito.GetTesto("\n", " ");

        Assert.True(esito.IsErrore, testo);
        Assert.Contains("Lunghezza non corretta (26 caratteri invece di 27)", testo);
        Assert.Contains("CAP non trovato", testo);
    }

    public class CFiliale : CBaseConCampi
    {
        [ABI] public string Abi { get; set; } = "05428";
        [CAB] public string Cab { get; set; } = "11101";
        [SiglaProvincia(NomeProprietàNazione = nameof(Nazione))] public string Provincia { get; set; } = "RM";
        public string Nazione { get; set; } = "IT";
    }

    public class CCliente : CBase
    {
        [Required] public string Nome { get; set; } = "Mario";
        [NotDefaultValue] public int Codice { get; set; } = 1;
        [NotDefaultValue(PermettiValoreNullo = true)] public string? Note { get; set; }
        [File] public string Documento { get; set; } = "";
        public CFiliale Sede { get; set; } = new();
        public List<CFiliale> Filiali { get; set; } = new();
    }

    [Fact]
    public void Validazione_FigliSingoliEInLista()
    {
        // A default customer with one default branch passes, so any error below comes only from
        // the two edits.
        var cliente = new CCliente();
        cliente.Filiali.Add(new CFiliale());
        Assert.True(Globale.App.GestoreValidazione.Validazione(cliente, null!).IsOK);

        // A four-digit ABI in the single child Sede and an unknown province in the child inside
        // the list: one error from each.
        cliente.Sede.Abi = "5428";
        cliente.Filiali[0].Provincia = "XX";
        var esito = Globale.App.GestoreValidazione.Validazione(cliente, null!);
        string testo = esito.GetTesto("\n", " ");

        Assert.True(esito.IsErrore, testo);
        Assert.Contains("codice ABI", testo);
        Assert.Contains("La sigla della provincia non è valida.", testo);
    }

    [Fact]
    public void Validazione_FiglioScartato_NonValidato()
    {
        var cliente = new CCliente();
        // With Provincia "XX" this branch would fail, so Scartato must keep it out of the parent's
        // validation.
        cliente.Filiali.Add(new CFiliale { Provincia = "XX", Scartato = true });

        Assert.True(Globale.App.GestoreValidazione.Validazione(cliente, null!).IsOK);
    }

    [Fact]
    public void Validazione_DataAnnotationsDefaultEPercorso()
    {
        // An empty Nome breaks Required and a zero Codice breaks NotDefaultValue. Note stays null,
        // which its attribute permits.
        var cliente = new CCliente { Nome = "", Codice = 0, Documento = "/non/esiste.txt" };

        var esito = Globale.App.GestoreValidazione.Validazione(cliente, null!);
        string testo = esito.GetTesto("\n", " ");

        Assert.True(esito.IsErrore, testo);
        Assert.Contains("Valore non valido.", testo);
        Assert.Contains("Elemento non presente su disco: /non/esiste.txt", testo);
        // The error must also be tied to the property name, not just appear in the text.
        Assert.Contains(esito.GetEsiti().OfType<CEsitoBase_Validazione>(), e => e.RiferimentoValoreElaborato == "Nome" && e.IsErrore);
    }

    public class CPeriodoConValidatore : CBase
    {
        public int Da { get; set; }
        public int A { get; set; }

        [CAnnotazioneAggiungiValidatori]
        public static void AggiungiValidatori(CCacheEntità pCache)
        {
            // A validator added through the annotated static method runs for every instance. Da
            // equal to A still passes.
            pCache.AggiungiValidatore((e, o, p, i) =>
                ((CPeriodoConValidatore)e).Da <= ((CPeriodoConValidatore)e).A
                    ? new CEsitoBase(EsitoOperazione.OK)
                    : new CEsitoBase(EsitoOperazione.WarningRed, "Da oltre A"));
        }
    }

    [Fact]
    public void Validazione_ValidatoreGlobaleDaAnnotazione()
    {
        Assert.True(Globale.App.GestoreValidazione.Validazione(new CPeriodoConValidatore { Da = 1, A = 2 }, null!).IsOK);

        var esito = Globale.App.GestoreValidazione.Validazione(new CPeriodoConValidatore { Da = 3, A = 2 }, null!);
        // WarningRed comes out as a warning that needs confirmation, not as an error.
        Assert.True(esito.IsWarningConConferma);
        Assert.Contains("Da oltre A", esito.GetTesto("\n"));
    }

    [Fact]
    public void CBaseConCampi_Scartato_NonValido()
    {
        // The "Scartato" outcome is added to the result.
        Assert.True(new CFiliale().IsValido().IsOK);
        Assert.True(new CFiliale { Scartato = true }.IsValido().IsErrore);
    }
}
