/*
 * End-to-end tests of the 2026 ADE supply files CU, Mod770 and CS. Scrivi builds a layout by year
 * and type, imports a sample source, serialises it and checks the row shape. Each test then reads
 * fields at 1-based columns through C. Rileggi must recognise the type from the text alone and
 * rebuild identical text, and UnicoCondominio expects exactly one condominium with the sample
 * code. Further tests feed unsupported input or a missing required field and expect error
 * outcomes.
 */
using Common.Tests;
using Common.Validatori;
using Fiscali.Anno2026.Modello770;
using Fiscali.Forniture;

namespace Fiscali.Tests;

/// <summary>
/// The three 2026 supplies written from their source data (checked at the record columns), read
/// back from text to the same text, and their condominiums listed; plus detection and error paths.
/// </summary>
public class FornitureTests
{
    public FornitureTests() => CAmbienteTest.Inizializza();

    /// <summary>
    /// Turns a 1-based start column into Substring's 0-based index, so C(riga, 16, 5) reads columns
    /// 16 to 20.
    /// </summary>
    private static string C(string riga, int inizio, int lunghezza) => riga.Substring(inizio - 1, lunghezza);

    /// <summary>Builds the file through CreaTracciatoADE / Importa / TrasformaInTesto and splits it on CRLF.</summary>
    private static (string testo, string[] righe) Scrivi(TipoFornituraADE tipo, Common.Entità.CBase sorgente, string tipiRecord)
    {
        CEsitoBase<CTracciatoADE> crea = CFiscali.CreaTracciatoADE(2026, tipo);
        // Only IsErrore is checked, so a warning outcome still passes.
        Assert.False(crea.IsErrore, crea.GetTesto("\n", " "));
        CEsitoBase esito = crea.Dato!.Importa(sorgente);
        Assert.False(esito.IsErrore, esito.GetTesto("\n", " "));
        // S4: the separator is CRLF on every OS (on Linux this threw "lunghezza 1899 invece di 1900").
        string testo = crea.Dato.TrasformaInTesto();
        // Every record is 1898 characters plus CRLF, 1900 in all, and the final record's last
        // character must be A.
        Assert.EndsWith("A\r\n", testo);
        // The trailing CRLF is cut first so Split leaves no empty last element.
        string[] righe = testo[..^2].Split("\r\n");
        Assert.All(righe, r => Assert.Equal(1898, r.Length));
        // The first character of each row is its record type, so ABDHZ for CU means five rows of
        // types A, B, D, H and Z in that order.
        Assert.Equal(tipiRecord, string.Concat(righe.Select(r => r[0])));
        // No NUL character may appear anywhere in the text.
        Assert.DoesNotContain('\0', testo);
        return (testo, righe);
    }

    /// <summary>Recognises the text, imports it and checks it serialises back to the same text.</summary>
    private static CTracciatoADE Rileggi(string testo, TipoFornituraADE tipo)
    {
        // The text-only overload must find the type by itself before importing.
        CEsitoBase<CTracciatoADE> letto = CFiscali.CreaTracciatoADE(testo);
        Assert.False(letto.IsErrore, letto.GetTesto("\n", " "));
        Assert.Equal(tipo, letto.Dato!.TipoFornitura);
        Assert.Equal(testo, letto.Dato.TrasformaInTesto());
        return letto.Dato;
    }

    private static CCondominioFiscali UnicoCondominio(CTracciatoADE tracciato)
    {
        CEsitoBase<List<CCondominioFiscali>> condomini = tracciato.GetCondomini();
        Assert.True(condomini.IsOK, condomini.GetTesto("\n", " "));
        CCondominioFiscali condominio = Assert.Single(condomini.Dato!);
        // Trim is needed because the code field is padded to its width.
        Assert.Equal(CSorgentiEsempio.CfCondominio, condominio.CodiceFiscale?.Trim());
        return condominio;
    }

    [Fact]
    public void CU_ScrittaAlleColonneAttese_RilettaUguale_Condomini()
    {
        var sorgente = CSorgentiEsempio.CU();
        // a company's eleven-digit code with a leading zero, and a seventeen-digit protocol
        sorgente.SostitutiImposta[0].Firmatario_CodiceFiscaleSocietàOEnteDichiarante = "01234567897";
        sorgente.SostitutiImposta[0].Percettori[0].ProtocolloTelematico_Identificativo = 26012345678901234;
        var (testo, r) = Scrivi(TipoFornituraADE.CU, sorgente, "ABDHZ");

        // The header holds the supply code at 16-20, a two-digit field at 21-22 and the sender
        // code padded to 16 at 23-38.
        Assert.Equal(("CUR26", "01", "80012345676     "), (C(r[0], 16, 5), C(r[0], 21, 2), C(r[0], 23, 16)));
        Assert.Equal("80012345676     00000001", C(r[1], 2, 24));
        Assert.Equal("CONDOMINIO VIA ROMA 1".PadRight(60), C(r[1], 137, 60));
        Assert.Equal("RSSMRA80A01H501U13ROSSI", C(r[1], 311, 23));
        Assert.Equal(("00000001", "01"), (C(r[1], 402, 8), C(r[1], 410, 2)));
        Assert.Equal("01234567897", C(r[1], 373, 11));
        Assert.Equal("26012345678901234", C(r[2], 47, 17));
        Assert.Equal("BNCLCU85M01F205P00001", C(r[2], 26, 21));
        Assert.Equal("1", C(r[2], 89, 1));
        // Non-positional fields are an 8-character code and a 16-character value. The 21-character
        // name is split after CONDOMINIO VIA R and continues in a repeated field marked with +.
        Assert.Contains("DA001002CONDOMINIO VIA RDA001002+OMA 1", r[2]);
        Assert.Contains("DA002001BNCLCU85M01F205PDA002002BIANCHI", r[2]);
        Assert.Contains("DA002004M               DA002005        01081985DA002006F205            DA002007MI", r[2]);
        Assert.Equal("BNCLCU85M01F205P00001", C(r[3], 26, 21));
        // Amounts are right-aligned in the 16-character value, with a comma before two decimals.
        Assert.Contains("AU001001A               AU001004         1000,00", r[3]);
        // S1: the code of "redditi esenti / somme che non costituiscono reddito" (FormatException before).
        Assert.Contains("AU001006               2AU001008         1000,00AU001009          200,00", r[3]);
        Assert.Equal("000000001000000000000000001000000000000000001", C(r[4], 16, 45));

        CCondominioFiscali condominio = UnicoCondominio(Rileggi(testo, TipoFornituraADE.CU));
        Assert.Equal("CONDOMINIO VIA ROMA 1", condominio.Denominazione?.Trim());
        Assert.Equal(CSorgentiEsempio.CfAmministratore, condominio.CodiceFiscaleAmministratore?.Trim());
    }

    [Fact]
    public void Mod770_ScrittoAlleColonneAttese_RilettoUguale_Condomini()
    {
        var sorgente = CSorgentiEsempio.Mod770();
        sorgente.SostitutiImposta[0].ProtocolloDichiarazione_Identificativo = 26012345678901234;
        var (testo, r) = Scrivi(TipoFornituraADE.Mod770, sorgente, "ABDZ");

        Assert.Equal("7702601RSSMRA80A01H501U", C(r[0], 16, 23));
        Assert.Equal("80012345676     00000001", C(r[1], 2, 24));
        Assert.Equal("26012345678901234", C(r[1], 91, 17));
        Assert.Equal("1516", C(r[1], 503, 4));
        // S2: DataCarica in ddMMyyyy (was "15/03/20").
        Assert.Equal("RSSMRA80A01H501U1315032020", C(r[1], 797, 26));
        // Surname is padded to 24 and first name to 20, followed by sex, birth date as ddMMyyyy
        // and place.
        Assert.Equal("ROSSI".PadRight(24) + "MARIO".PadRight(20) + "M01011980ROMA", C(r[1], 894, 57));
        Assert.Equal(("1", "1"), (C(r[1], 1130, 1), C(r[1], 1141, 1)));
        // S3: no intermediary, the two avviso boxes are blank (were two NUL characters).
        Assert.Equal("  ", C(r[1], 1713, 2));
        Assert.Equal("80012345676     00000001", C(r[2], 2, 24));
        Assert.Contains("ST002001          032025ST002002          200,00ST002007          200,00ST0020111040            ST002014        16042025", r[2]);
        Assert.Equal("000000001000000001", C(r[3], 16, 18));

        CTracciatoADE letto = Rileggi(testo, TipoFornituraADE.Mod770);
        // Reading back parses the same ddMMyyyy text into the date held by the source.
        Assert.Equal(new DateOnly(2020, 3, 15), letto.Record.OfType<C770_RecordB>().Single().DataCaricaRappresentante);
        CCondominioFiscali condominio = UnicoCondominio(letto);
        Assert.Equal("CONDOMINIO VIA ROMA 1", condominio.Denominazione?.Trim());
        Assert.Equal("ROSSI MARIO", condominio.CognomeNomeAmministratore?.Trim());
    }

    [Fact]
    public void CS_ScrittaAlleColonneAttese_RilettaUguale_Condomini()
    {
        var (testo, r) = Scrivi(TipoFornituraADE.CS, CSorgentiEsempio.CS(), "ABCYZ");

        Assert.Equal("SAC2501RSSMRA80A01H501URSSMRA80A01H501U", C(r[0], 16, 39));
        Assert.Equal("RSSMRA80A01H501U AMM@ESEMPIO.IT", C(r[0], 152, 31));
        Assert.Equal("0", C(r[1], 2, 1));
        Assert.Equal("2025ARSSMRA80A01H501UROSSI", C(r[1], 26, 26));
        Assert.Equal("M01011980ROMA", C(r[1], 91, 13));
        Assert.Equal("RM", C(r[1], 140, 2));
        Assert.Equal("080012345676000H501", C(r[1], 244, 19));
        Assert.Equal("00131  0001000010000000000000B0011", C(r[2], 2, 34));
        Assert.Equal("FH501123  45   ", C(r[2], 71, 15));
        Assert.Equal("2000000000VRDGNN75B41H501P0000005000111", C(r[2], 94, 39));
        Assert.Equal("000000001", C(r[3], 2, 9));

        CCondominioFiscali condominio = UnicoCondominio(Rileggi(testo, TipoFornituraADE.CS));
        Assert.Equal(("H501", false), (condominio.CodiceCatastale, condominio.IsCondominioMinimo));
        Assert.Equal(CSorgentiEsempio.CfAmministratore, condominio.CodiceFiscaleAmministratore?.Trim());
    }

    [Fact]
    public void CreaTracciatoADE_AnnoTipoOTestoNonGestiti_Errore()
    {
        // Creating by year and type returns an error outcome with a fixed message for a year or
        // type it does not handle.
        CEsitoBase<CTracciatoADE> anno = CFiscali.CreaTracciatoADE(2025, TipoFornituraADE.CU);
        Assert.True(anno.IsErrore);
        Assert.Equal("Anno fiscale 2025 non supportato.", anno.Descrizione);

        CEsitoBase<CTracciatoADE> tipo = CFiscali.CreaTracciatoADE(2026, TipoFornituraADE.F24);
        Assert.True(tipo.IsErrore);
        Assert.Contains("Tipo fornitura F24 non supportato.", tipo.Descrizione);

        // S7: detection tries only the handled types (it stopped on F24 before).
        CEsitoBase<CTracciatoADE> testo = CFiscali.CreaTracciatoADE("x".PadRight(40));
        Assert.True(testo.IsErrore);
        Assert.Equal("Nessun tracciato ADE corrispondente trovato.", testo.Descrizione);
        Assert.Null(testo.Dato);
    }

    [Fact]
    public void CreaTracciatoADE_TestoCorrottoDopoRiconoscimento_Errore()
    {
        var (testo, r) = Scrivi(TipoFornituraADE.CU, CSorgentiEsempio.CU(), "ABDHZ");
        // The first row is untouched, but the third is cut to 100 characters, and the outcome must
        // still be an error.
        r[2] = r[2][..100];

        // S6: the failed import is reported (detection said OK before).
        CEsitoBase<CTracciatoADE> letto = CFiscali.CreaTracciatoADE(string.Join("\r\n", r) + "\r\n");
        Assert.True(letto.IsErrore, letto.GetTesto("\n", " "));
    }

    [Fact]
    public void Importa_CampoObbligatorioMancante_EsitoDiErroreSenzaEccezione()
    {
        var sorgente = CSorgentiEsempio.CU();
        // null! gets past nullable checks to feed a null required code.
        sorgente.SostitutiImposta[0].Percettori[0].CodiceFiscale = null!;

        CTracciatoADE tracciato = CFiscali.CreaTracciatoADE(2026, TipoFornituraADE.CU).Dato!;
        CEsitoBase esito = tracciato.Importa(sorgente);

        Assert.True(esito.IsErrore);
        Assert.Contains("Codice fiscale / P.IVA non indicato", esito.GetTesto("\n", " "));
        // Record stays empty, so a failed import keeps no partial records.
        Assert.Empty(tracciato.Record);
    }
}
