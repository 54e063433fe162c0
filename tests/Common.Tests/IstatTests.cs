/*
 * Tests the CIstat lookups on the shared Globale.App instance: finding a town or country by
 * cadastral code, searching by name and province, ceased countries, Italy as the nation of Italian
 * towns, province codes, postcodes, and reading the semicolon-separated list of places. The
 * expected values come from the lists the instance loads, so they change with that data.
 */
using Common.ADE;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Istat;

namespace Common.Tests;

public class IstatTests
{
    private static CIstat Istat => Globale.App.Istat;

    public IstatTests() => CAmbienteTest.Inizializza();

    [Fact]
    public void TrovaLuogo_ComuneONazioneDalCodiceCatastale()
    {
        // The lower-case h501 still finds H501.
        var comune = Istat.TrovaLuogo("h501");
        Assert.True(comune.IsOK);
        Assert.Equal("Roma - (H501) - (RM)", Assert.IsType<CIstat_Comune>(comune.Dato).NomeCompleto);

        var nazione = Istat.TrovaLuogo("Z110");
        Assert.Equal("FRA", Assert.IsType<CIstat_Nazione>(nazione.Dato).CodiceISO3);

        Assert.Equal("Comune non trovato", Istat.TrovaLuogo("X999").DescrizioneAggiuntiva);
        Assert.True(Istat.TrovaLuogo("").IsErrore);
    }

    [Fact]
    public void TrovaComune_PerNomeEProvincia()
    {
        // The German name bozen finds A952 in province BZ, and the description repeats the
        // criteria in lower case.
        var esito = Istat.TrovaComune("bozen", "BZ", "", true);
        Assert.Equal("A952", Assert.IsType<CIstat_Comune>(esito.Dato).CodiceCatastale);
        Assert.Equal("Nome = bozen, Prov. = bz, Solo attuali = SI", esito.Descrizione);

        Assert.Equal("Non sono stati impostati i criteri di ricerca", Istat.TrovaComune("", "", "", true).DescrizioneAggiuntiva);
    }

    [Fact]
    public void TrovaNazione_CessataSoloSeRichiesta()
    {
        // With true the ceased country YU is not found, while with false the search by yug finds
        // it.
        Assert.True(Istat.TrovaNazione("YU", "", "", true).IsErrore);
        var cessata = Istat.TrovaNazione("", "yug", "", false);
        Assert.Equal("Jugoslavia (Vedi Serbia)", cessata.DescrizioneAggiuntiva);
    }

    [Fact]
    public void GetNazione_ComuneItaliano_Italia()
    {
        Assert.Equal("IT", Assert.IsType<CIstat_Nazione>(Istat.GetNazione("F205").Dato).CodiceISO2);
        Assert.Equal("Italia", Istat.GetItalia().Denominazione);
        Assert.Equal("Francia", Istat.GetNazione("Z110").Dato!.ToString());
    }

    [Fact]
    public void Province_ESiglaProvincia()
    {
        Assert.Contains("RM", Istat.Province);
        Assert.True(Istat.SiglaProvinciaItaliana_IsValida("mi").IsOK);
        Assert.Equal(2, Istat.SiglaProvinciaItaliana_IsValida("XXX").Esiti.Count);
    }

    [Fact]
    public void CAP_ValidazioneERicerca()
    {
        Assert.True(CIstat.CAP_IsValido("00184").IsOK);
        Assert.Equal("CAP non trovato", CIstat.CAP_IsValido("99999").Esiti.Single().Descrizione);
        // A four-digit CAP, with Warning as the level asked for, comes back as a warning rather
        // than an error.
        Assert.True(CIstat.CAP_IsValido("0018", EsitoOperazione.Warning).IsWarning);
        Assert.Equal("MI", ((IIstatCAP)CIstat.TrovaCAP("20121").Dato).Provincia);
        // The seed 1 keeps the random pick repeatable, and only its province is checked.
        Assert.Equal("MI", CIstat.GetRandomCAP(new Random(1), "mi").Provincia);
    }

    [Fact]
    public void ListeIstat_Complete()
    {
        Assert.Equal("Firenze", CADE_CF.ScorporaCF_Personale("SPSCRL68S23D612Y").Dato.LuogoNascita?.Denominazione);
        Assert.True(CIstat.CAP_IsValido("10138").IsOK);
    }

    [Fact]
    public void CaricaListaLuoghi_RigaCorta_SaltataSenzaPerdereLeAltre()
    {
        // A 6-field row is dropped on its own; the rows after it are still read.
        const string testo = "Roma;RM;Lazio;H501;0;Roma;\nCorto;XX;Regione;Z999;0;Corto\nMilano;MI;Lombardia;F205;1;Milano;Mailand\n";
        var luoghi = new CIstat().CaricaListaLuoghi(testo, null!);

        // Only entries with a cadastral code are compared.
        var comuni = luoghi.OfType<CIstat_Comune>().Where(c => c.CodiceCatastale != "").ToList();
        Assert.Equal(["Roma", "Milano"], comuni.Select(c => c.Denominazione));
        // The Milano row's fifth field, 1, sets Cessato, and its seventh field gives
        // NomeStraniero.
        Assert.True(comuni[1].Cessato);
        Assert.Equal("Mailand", comuni[1].NomeStraniero);
        // Even Roma, whose seventh field is empty, gets a non-null NomeStraniero.
        Assert.All(luoghi.OfType<CIstat_Comune>(), c => Assert.NotNull(c.NomeStraniero));
        // The CSV reader reports the dropped row by its number, 2, with no header line counted.
        Assert.StartsWith("Riga 2: ", new CCSV_Comuni { Intestazione = false }.Leggi(testo).Esiti.Single().Descrizione);
    }
}
