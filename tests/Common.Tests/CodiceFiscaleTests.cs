using Common.ADE;
using Common.Istanza;

namespace Common.Tests;

public class CodiceFiscaleTests
{
    public CodiceFiscaleTests() => CAmbienteTest.Inizializza();

    [Fact]
    public void ScorporaCF_Personale_DaLuogoDataESessoDallIstat()
    {
        var esito = CADE_CF.ScorporaCF_Personale("RSSMRA80A01H501U");

        Assert.True(esito.IsOK, esito.GetTesto("; ", " "));
        Assert.Equal("Roma", esito.Dato.LuogoNascita!.Denominazione);
        Assert.Equal(new DateOnly(1980, 1, 1), esito.Dato.DataNascita);
        Assert.Equal(Sesso.Maschio, esito.Dato.Sesso);
    }
}
