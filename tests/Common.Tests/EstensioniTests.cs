/*
 * Covers small helpers: string concatenation with a separator, reading and writing properties by
 * dotted path, the replacement annotation's DoParse, and short years and times in CDateTimeBase.
 */
using Common.Annotazioni;
using Common.Estensioni;
using Common.Varie;

namespace Common.Tests;

public class EstensioniTests
{
    public EstensioniTests() => CAmbienteTest.Inizializza();

    [Fact]
    public void Concatena_DueArgomenti_SeparaConVirgola()
    {
        // The two-argument overload uses the ", " default.
        Assert.Equal("a, b", "a".Concatena("b"));
        // Appending a blank string returns the receiver with no separator added.
        Assert.Equal("a", "a".Concatena(" "));
    }

    public class CNodo
    {
        public string Nome { get; set; } = "";
        public CNodo? Figlio { get; set; }
    }

    [Fact]
    public void ProprietàPerPercorso_ConPunti()
    {
        var nodo = new CNodo { Nome = "padre", Figlio = new CNodo { Nome = "figlio" } };

        Assert.Equal("figlio", nodo.GetPropertyValue("Figlio.Nome"));
        // The lower-case path still reaches both properties, so the setter's lookup ignores case.
        nodo.SetPropertyValue("figlio.nome", "nuovo");
        Assert.Equal("nuovo", nodo.Figlio.Nome);
        // GetPropertyEx follows the path on the type and returns the last property in it, here
        // Nome.
        Assert.Equal(typeof(string), typeof(CNodo).GetPropertyEx("Figlio.Nome").PropertyType);
    }

    [Fact]
    public void ProprietàPerPercorso_NomeSconosciuto_Null()
    {
        // An unknown name gives null instead of throwing.
        var nodo = new CNodo { Figlio = new CNodo() };

        Assert.Null(typeof(CNodo).GetPropertyEx("NonEsiste"));
        Assert.Null(nodo.GetPropertyValue("NonEsiste"));
        Assert.Null(nodo.GetPropertyValue("Figlio.NonEsiste"));
    }

    public class CSostituisciX : CAnnotazioneSostituisci
    {
        public override dynamic? ValoreDaSostituire() => "X";
        public override dynamic? ValoreDaAssegnare() => "Y";
    }

    [Fact]
    public void CAnnotazioneSostituisci_DoParse_RestituisceIlValoreDaSalvare()
    {
        // The replacement reaches the caller.
        var annotazione = new CSostituisciX();

        Assert.Equal("Y", annotazione.DoParse("X"));
        // A value other than ValoreDaSostituire comes back as given.
        Assert.Equal("Z", annotazione.DoParse("Z"));
    }

    [Fact]
    public void CDateTimeBase_AnnoIncompletoEOra()
    {
        // A two-digit year is widened; an impossible day comes back unchanged.
        Assert.Equal("01/10/2021", CDateTimeBase.SostituisciAnnoIncompleto("01/10/21"));
        // Day 31 in February is no date, so the short year is left as written.
        Assert.Equal("31/02/21", CDateTimeBase.SostituisciAnnoIncompleto("31/02/21"));
        // Hour and minute alone are a time.
        Assert.True(CDateTimeBase.StringIsTime("10:30", out TimeOnly? ora));
        Assert.Equal(new TimeOnly(10, 30), ora);
    }
}
