/*
 * Checks the CADE_CF tax-code helper in both directions. Personal codes are split back into
 * birthplace, birth date and sex, and are computed from personal data. Sixteen-character and
 * eleven-digit codes are validated, codes are compared with personal data, and the fiscal
 * validation attributes are run through the application's validation manager. Each result is an
 * outcome object whose IsOK, IsErrore, Risultato or text is asserted. One test fills static lookup
 * lists and empties them again in a finally block, so the other tests see them empty.
 */
using Common.ADE;
using Common.Entità;
using Common.Entità.Attributi.TipiCampi.Fiscali;
using Common.GestioneErrori;
using Common.Istanza;

namespace Common.Tests;

public class CodiceFiscaleTests
{
    public CodiceFiscaleTests() => CAmbienteTest.Inizializza();

    [Fact]
    public void ScorporaCF_Personale_DaLuogoDataESessoDallIstat()
    {
        // In the standard layout, characters 7-8 give the year (80) and the letter at 9 the month
        // (A is January). Characters 10-11 give the day (01, below 40 so male), and 12-15 give the
        // place code H501, which the assertion expects to resolve to Roma.
        var esito = CADE_CF.ScorporaCF_Personale("RSSMRA80A01H501U");

        Assert.True(esito.IsOK, esito.GetTesto("; ", " "));
        Assert.Equal("Roma", esito.Dato.LuogoNascita!.Denominazione);
        Assert.Equal(new DateOnly(1980, 1, 1), esito.Dato.DataNascita);
        Assert.Equal(Sesso.Maschio, esito.Dato.Sesso);
    }

    [Fact]
    public void ScorporaCF_Personale_GiornoOltre40_Femmina()
    {
        // CalcolaCF_Personale returns its code in Dato as an object, hence the cast. For a female
        // the day is written plus 40, so day 5 becomes 45, and splitting must take the 40 back off
        // and report Femmina.
        var esito = CADE_CF.ScorporaCF_Personale(CADE_CF.CalcolaCF_Personale("Bianchi", "Anna", new DateOnly(1990, 6, 5), "F", "F205").Dato as string);

        Assert.True(esito.IsOK, esito.GetTesto("; ", " "));
        Assert.Equal(Sesso.Femmina, esito.Dato.Sesso);
        Assert.Equal(new DateOnly(1990, 6, 5), esito.Dato.DataNascita);
        Assert.Equal("Milano", esito.Dato.LuogoNascita!.Denominazione);

        // a thread culture in month/day order reads the same date
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
        Assert.Equal(new DateOnly(1990, 6, 5), CADE_CF.ScorporaCF_Personale(esito.Dato.CF).Dato.DataNascita);
    }

    /// <summary>
    /// The first case needs trimming and upper-casing. In the second, digits 1 and 9 of the place
    /// code L219 are replaced by their omocodia letters M and V, and both cases must decode to the
    /// same data.
    /// </summary>
    [Theory]
    [InlineData(" bncgli92l63l219k ")]
    [InlineData("BNCGLI92L63L2MVK")]
    public void ScorporaCF_Personale_CodiceNormalizzatoEOmocodice(string pCF)
    {
        var esito = CADE_CF.ScorporaCF_Personale(pCF);

        Assert.True(esito.IsOK, esito.GetTesto("; ", " "));
        Assert.Equal(("Torino", new DateOnly(1992, 7, 23), Sesso.Femmina), (esito.Dato.LuogoNascita!.Denominazione, esito.Dato.DataNascita, esito.Dato.Sesso));
    }

    [Fact]
    public void CalcolaCF_Personale_DaiDatiAnagrafici()
    {
        // Worked code: Rossi gives RSS and Mario gives MRA. Then come 85 for the year, T for
        // December, 10 for the day of a male, A562 for the place, and S as the computed check
        // character.
        var esito = CADE_CF.CalcolaCF_Personale("Rossi", "Mario", new DateOnly(1985, 12, 10), "M", "A562");

        Assert.True(esito.IsOK, esito.GetTesto("; ", " "));
        Assert.Equal("RSSMRA85T10A562S", esito.Dato);
    }

    [Fact]
    public void CalcolaCF_Personale_DatiMancanti_ErroreSenzaCodice()
    {
        // Both missing fields must be reported in one outcome, and Dato stays null instead of
        // holding a partial code.
        var esito = CADE_CF.CalcolaCF_Personale("Rossi", "", new DateOnly(1985, 12, 10), "M", "");

        Assert.True(esito.IsErrore);
        Assert.Null(esito.Dato);
        Assert.Contains("Il nome non può essere nullo", esito.GetTesto("; "));
        Assert.Contains("Indicare il luogo di nascita", esito.GetTesto("; "));
    }

    [Fact]
    public void IsValido_Testuale_CarattereDiControlloErrato()
    {
        Assert.True(CADE_CF.IsValido_Testuale("RSSMRA85T10A562S").IsOK);
        // The second argument sets the severity of a failed check, so a wrong last character gives
        // Warning instead of an error.
        var esito = CADE_CF.IsValido_Testuale("RSSMRA85T10A562X", EsitoOperazione.Warning);
        Assert.Equal(EsitoOperazione.Warning, esito.Risultato);
        Assert.Equal("Il carattere di controllo non è corretto", esito.Descrizione);
    }

    [Fact]
    public void IsValido_Testuale_LunghezzaECarattereNonValido()
    {
        Assert.StartsWith("Il codice fiscale è lungo 15", CADE_CF.IsValido_Testuale("RSSMRA85T10A562").Descrizione);
        // Position 9 holds the month letter, and Z is not one of the month letters.
        Assert.StartsWith("Carattere non valido alla posizione 9", CADE_CF.IsValido_Testuale("RSSMRA85Z10A562S").Descrizione);
    }

    [Fact]
    public void IsValido_Testuale_Omocodice_OK()
    {
        // The omocodia letters L..V stand for digits in the numeric positions.
        var esito = CADE_CF.IsValido_Testuale("RSSMRA85T10A56NH");

        Assert.True(esito.IsOK, esito.GetTesto("; "));
        // N is the omocodia letter for 2 and passes, with the check character recomputed as H. A
        // is not an omocodia letter and fails.
        Assert.True(CADE_CF.IsValido_Testuale("RSSMRA85T10A56AH").IsErrore);
    }

    [Fact]
    public void IsValido_ListeCFErratiEOmocodici()
    {
        try
        {
            // Each list gets a header line, one semicolon-separated data line and a closing line.
            // The wrong-code entry pairs the correct code with its wrong variant.
            CADE_CF.CaricaCF_Errati(["intestazione", "RSSMRA85T10A562S;RSSMRA85T10A562X", "fine"]);
            CADE_CF.CaricaCF_Omocodici(["intestazione", "x;AAAAAA00A00A000A", "fine"]);

            var errato = CADE_CF.IsValido_Testuale("rssmra85t10a562x");
            Assert.True(errato.IsErrore);
            Assert.EndsWith("correzione suggerita: RSSMRA85T10A562S", errato.GetTesto("; "));
            Assert.True(CADE_CF.IsValido_Testuale("AAAAAA00A00A000A").IsOK);
        }
        finally
        {
            CADE_CF.CFErrati.Clear();
            CADE_CF.CFOmocodici.Clear();
        }
    }

    [Fact]
    public void IsValido_Numerico_PartitaIva()
    {
        // Worked check digit: of the first ten digits, those in odd positions sum to 20. Those in
        // even positions are doubled, reduced by 9 when above 9, and sum to 23. 43 leaves
        // remainder 3, and 10 - 3 gives the final 7.
        Assert.True(CADE_CF.IsValido("01234567897").IsOK);
        Assert.Equal("Il carattere di controllo non è corretto", CADE_CF.IsValido_Numerico("01234567890").Descrizione);
        Assert.Contains("lungo 10", CADE_CF.IsValido_Numerico("0123456789").Descrizione);
        // All zeros would pass the check-digit arithmetic, so this case needs its own rule.
        Assert.Contains("solo \"0\"", CADE_CF.IsValido_Numerico("00000000000").Descrizione);
        Assert.Contains("caratteri non validi", CADE_CF.IsValido_Numerico("0123456789A").Descrizione);
        Assert.Contains("Codice fiscale / P.IVA non indicato", CADE_CF.IsValido_Numerico("").GetTesto("; "));
    }

    [Fact]
    public void IsCoerente_ConfrontaConIlCodiceCalcolato()
    {
        Assert.Equal(EsitoOperazione.OK, CADE_CF.IsCoerente("RSSMRA85T10A562S", "Rossi", "Mario", new DateOnly(1985, 12, 10), "M", "A562").Risultato);
        Assert.Equal(EsitoOperazione.WarningRed, CADE_CF.IsCoerente("RSSMRA85T10A562S", "Rossi", "Maria", new DateOnly(1985, 12, 10), "F", "A562").Risultato);
        Assert.Equal(EsitoOperazione.Warning, CADE_CF.IsCoerente("RSSMRA85T10A562S", "Rossi", "Mario", null, "M", "A562").Risultato);
        Assert.Equal(EsitoOperazione.Warning, CADE_CF.IsCoerente("", "Rossi", "Mario", new DateOnly(1985, 12, 10), "M", "A562").Risultato);
    }

    public class CSoggetto : CBase
    {
        [CodiceFiscale] public string CF { get; set; } = "";
        [PartitaIva] public string PIva { get; set; } = "";
        [CodiceFiscalePersonaFisica] public string CFPersona { get; set; } = "";
    }

    [Fact]
    public void Validazione_AttributiFiscali()
    {
        var ok = Globale.App.GestoreValidazione.Validazione(new CSoggetto { CF = "01234567897", PIva = "00000000000", CFPersona = "" }, null!);
        Assert.True(ok.IsOK, ok.GetTesto("\n", " "));

        var ko = Globale.App.GestoreValidazione.Validazione(new CSoggetto { CF = "RSSMRA85T10A562X", PIva = "01234567890", CFPersona = "12345" }, null!);
        string testo = ko.GetTesto("\n", " ");
        Assert.True(ko.IsErrore, testo);
        // The wrong check character on CF and on PIva yields the same message twice, and the
        // number of split pieces minus one counts those occurrences.
        Assert.Equal(2, testo.Split("Il carattere di controllo non è corretto").Length - 1);
        Assert.Contains("Il codice fiscale è lungo 5", testo);
    }
}
