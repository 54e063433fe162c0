/*
 * Tests the IBAN and bank-code checks of CCBI and CIBAN: IBAN validation and its error texts,
 * splitting an IBAN into its parts and rebuilding it, the format of ABI, CAB, CUC and SIA codes,
 * and the lookup against the bank list. Several tests match the wording of the returned messages,
 * so changing a message text breaks them.
 */
using Common.CBI;
using Common.GestioneErrori;

namespace Common.Tests;

public class CBITests
{
    /// <summary>
    /// 27 characters: IT, check digits 60, CIN X, ABI 05428, CAB 11101 and a 12-digit account
    /// number, which the tests below split and rebuild.
    /// </summary>
    private const string IbanValido = "IT60X0542811101000000123456";

    public CBITests() => CAmbienteTest.Inizializza();

    [Fact]
    public void IsIbanValido_ControllaLunghezzaPartiECheckDigit()
    {
        Assert.True(CCBI.IsIbanValido("it60 x054 2811 1010 0000 0123 456"));
        Assert.Contains("Check digit errato", CCBI.IsIbanValido("IT61X0542811101000000123456", EsitoOperazione.Errore).GetTesto("; "));
        // The account number is one digit short, so the IBAN has 26 characters in place of 27.
        Assert.Contains("Lunghezza non corretta (26", CCBI.IsIbanValido("IT60X054281110100000012345", EsitoOperazione.Errore).GetTesto("; "));
        Assert.Contains("codice ABI", CCBI.IsIbanValido("IT60X05A2811101000000123456", EsitoOperazione.Errore).GetTesto("; "));
    }

    [Fact]
    public void IsIbanValido_Straniero_WarningRed()
    {
        var esito = CCBI.IsIbanValido("DE89370400440532013000", EsitoOperazione.Errore);
        // Even when Errore is the level asked for, a non-Italian IBAN comes back as WarningRed,
        // not as an error.
        Assert.Equal(EsitoOperazione.WarningRed, esito.Risultato);
    }

    [Fact]
    public void ScorporaIBAN_EComponiIban()
    {
        var parti = CCBI.ScorporaIBAN("IT60 X054 2811 1010 0000 0123 456");

        Assert.Equal(("IT", "60", "X", "05428", "11101", "000000123456"), (parti.CodicePaese, parti.CheckIBAN, parti.CIN, parti.ABI, parti.CAB, parti.NumeroCC));
        // ComponiIban takes the CIN before the check digits, the reverse of the order in the tuple
        // above.
        Assert.Equal(IbanValido, CCBI.ComponiIban(parti.CodicePaese, parti.CIN, parti.CheckIBAN, parti.ABI, parti.CAB, parti.NumeroCC));
        Assert.True(parti.IsValido());
    }

    [Fact]
    public void CodiciBancari_Formato()
    {
        Assert.True(CCBI.IsABIValido("05428").IsOK);
        Assert.True(CCBI.IsABIValido("5428").IsErrore);
        Assert.True(CCBI.IsCABValido("11101").IsOK);
        Assert.True(CCBI.IsCABValido("1110A").IsErrore);
        Assert.True(CCBI.IsCUCValido("1234567X").IsOK);
        Assert.True(CCBI.IsCUCValido("1234567").IsErrore);
        Assert.True(CCBI.IsSIAValido("A1234").IsOK);
        Assert.True(CCBI.IsSIAValido(null).IsErrore);
        Assert.True(CCBI.IsNumeroContoCorrenteValido("000000123456"));
        Assert.False(CCBI.IsNumeroContoCorrenteValido("00000012345-"));
    }

    [Fact]
    public void CodiciBancari_ListaBanche()
    {
        try
        {
            // ListaBanche is static and shared, so the finally block clears it whatever the
            // asserts do.
            CCBI.ListaBanche.Add(new CBancaFiliale { ABI = "05428", CAB = "11101" });

            Assert.True(CCBI.IsCABValido("11101", "05428").IsOK);
            // The CAB exists, but under a different ABI, so the pair is rejected.
            Assert.Contains("non esiste il CAB", CCBI.IsCABValido("11101", "03069").GetTesto("; "));
            Assert.Contains("non trovato", CCBI.IsABIValido("03069").GetTesto("; "));
            Assert.Contains("non trovato", CCBI.IsCABValido("01600").GetTesto("; "));
        }
        finally
        {
            CCBI.ListaBanche.Clear();
        }
    }

    [Fact]
    public void CIBAN_IsValido()
    {
        Assert.True(CIBAN.IsValido(IbanValido).IsOK);
        Assert.Equal("IBAN non valido", CIBAN.IsValido("IT61X0542811101000000123456").Descrizione);
        Assert.StartsWith("Lunghezza non corretta", CIBAN.IsValido("IT60").Descrizione);
    }

#pragma warning disable CS0618 // Scorpora(string) is marked obsolete
    [Fact]
    public void CIBAN_Scorpora_SuIbanConSpazi()
    {
        // The parts are sliced from the cleaned IBAN, and CodicePaese is set.
        var parti = CIBAN.Scorpora("IT60 X054 2811 1010 0000 0123 456");

        Assert.Equal(("IT", "60", "X", "05428", "11101", "000000123456"), (parti.CodicePaese, parti.CheckIBAN, parti.CIN, parti.ABI, parti.CAB, parti.NumeroCC));
        // A wrong check digit leaves the parts unset, so ABI is null.
        Assert.Null(CIBAN.Scorpora("IT61X0542811101000000123456").ABI);
    }
#pragma warning restore CS0618
}
