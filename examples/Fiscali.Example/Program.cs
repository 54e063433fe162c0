// Esempio d'uso di Fiscali:
//   leggi <file>                              riconosce la fornitura (CU, 770, CS) e ne elenca i condomini
//   scrivi <CU|770|CS> <sorgente.json> <file> scrive la fornitura 2026 dai dati sorgente in JSON
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Common.Istanza;
using Common.Json;
using Common.Validatori;
using Fiscali;
using Fiscali.Anno2026.CS.SorgenteDati;
using Fiscali.Anno2026.CU.SorgenteDati;
using Fiscali.Anno2026.Modello770.SorgenteDati;
using Fiscali.Forniture;

Globale.App.Inizializza();
Globale.App.InizializzaErrori();
// This is registered before Leggi calls Encoding.GetEncoding(1252). On .NET (Core) that code page
// is only available through CodePagesEncodingProvider, so without it the call throws.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

// A command runs only when both its name and its argument count match. Anything else prints the
// usage text. Exit codes are 0 for done, 1 for failed and 2 for wrong usage.
if (args.Length == 2 && args[0] == "leggi")
{
    return Leggi(args[1]);
}
if (args.Length == 4 && args[0] == "scrivi")
{
    return Scrivi(args[1], args[2], args[3]);
}
Console.Error.WriteLine("Uso: leggi <file> | scrivi <CU|770|CS> <sorgente.json> <file>");
return 2;

static int Leggi(string pFile)
{
    if (!File.Exists(pFile))
    {
        Console.Error.WriteLine($"File {pFile} non trovato");
        return 1;
    }
    // Le forniture ADE sono in Windows-1252.
    string testo = File.ReadAllText(pFile, Encoding.GetEncoding(1252));
    CEsitoBase<CTracciatoADE> esito = CFiscali.CreaTracciatoADE(testo);
    if (esito.IsErrore)
    {
        Console.Error.WriteLine(esito.GetTesto("\n", " "));
        return 1;
    }
    CTracciatoADE tracciato = esito.Dato!;
    Console.WriteLine($"Fornitura: {tracciato.TipoFornitura} {tracciato.AnnoFiscale} (codice {tracciato.CodiceFornitura}), {tracciato.Record.Count} record");
    // Only Dato is used from this outcome. When Dato is null, the loop runs over an empty
    // collection and the command still returns 0.
    CEsitoBase<List<CCondominioFiscali>> condomini = tracciato.GetCondomini();
    foreach (CCondominioFiscali c in condomini.Dato ?? [])
    {
        // The two labelled parts always contain text, so only Denominazione, CodiceCatastale and
        // CognomeNomeAmministratore can drop out. Blank parts are skipped and kept parts are
        // trimmed, so a null name leaves no double space.
        string?[] parti = [$"C.F. {c.CodiceFiscale}", c.Denominazione, c.CodiceCatastale, $"- amministratore C.F. {c.CodiceFiscaleAmministratore}", c.CognomeNomeAmministratore];
        Console.WriteLine("Condominio: " + string.Join(" ", parti.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p!.Trim())));
    }
    return 0;
}

static int Scrivi(string pModello, string pSorgente, string pFile)
{
    // A missing file or malformed JSON throws here instead of returning 1. The model name is
    // compared after ToUpperInvariant, so "cu" selects CU, and an unknown name throws
    // ArgumentException.
    JsonElement json = JsonDocument.Parse(File.ReadAllText(pSorgente)).RootElement;
    (TipoFornituraADE tipo, Common.Entità.CBase sorgente) = pModello.ToUpperInvariant() switch
    {
        "CU" => (TipoFornituraADE.CU, (Common.Entità.CBase)LeggiCU(json)),
        "770" => (TipoFornituraADE.Mod770, Leggi770(json)),
        "CS" => (TipoFornituraADE.CS, LeggiCS(json)),
        _ => throw new ArgumentException($"Modello {pModello} non gestito (CU, 770, CS)"),
    };
    // The year is fixed at 2026, matching the Anno2026 source types that the readers below build.
    CTracciatoADE tracciato = CFiscali.CreaTracciatoADE(2026, tipo).Dato!;
    // The file is saved only after a successful import, so one error check and message covers both
    // steps.
    CEsitoBase esito = tracciato.Importa(sorgente);
    if (!esito.IsErrore)
    {
        esito = tracciato.SalvaFile(pFile);
    }
    if (esito.IsErrore)
    {
        Console.Error.WriteLine(esito.GetTesto("\n", " "));
        return 1;
    }
    Console.WriteLine($"Scritto {pFile}: {tipo} {tracciato.AnnoFiscale}, {tracciato.Record.Count} record");
    return 0;
}

// Le liste in sola lettura (sostituti, interventi, unità, soggetti) si riempiono con i metodi Aggiungi*.
static T Da<T>(JsonElement pJson) => pJson.Deserialize<T>(Opzioni)!;

// A missing property gives an empty sequence. A property that is present but is not an array makes
// EnumerateArray throw InvalidOperationException.
static IEnumerable<JsonElement> Elenco(JsonElement pJson, string pNome) =>
    pJson.TryGetProperty(pNome, out JsonElement lista) ? lista.EnumerateArray() : [];

static CCU_SorgenteDati LeggiCU(JsonElement pJson)
{
    // The whole root is read first. Then each element of SostitutiImposta is read again on its own
    // and added.
    CCU_SorgenteDati sorgente = Da<CCU_SorgenteDati>(pJson);
    foreach (JsonElement s in Elenco(pJson, "SostitutiImposta"))
    {
        sorgente.AggiungiSostitutoImposta(Da<CCU_SostitutoImposta>(s));
    }
    return sorgente;
}

static C770_SorgenteDati Leggi770(JsonElement pJson)
{
    C770_SorgenteDati sorgente = Da<C770_SorgenteDati>(pJson);
    foreach (JsonElement s in Elenco(pJson, "SostitutiImposta"))
    {
        sorgente.AggiungiSostitutoImposta(Da<C770_SostitutoImposta>(s));
    }
    return sorgente;
}

static CCS_SorgenteDati LeggiCS(JsonElement pJson)
{
    CCS_SorgenteDati sorgente = Da<CCS_SorgenteDati>(pJson);
    // ComunicazioneCondominio is required, unlike the lists read through Elenco: GetProperty
    // throws KeyNotFoundException when it is missing.
    JsonElement comunicazione = pJson.GetProperty("ComunicazioneCondominio");
    foreach (JsonElement i in Elenco(comunicazione, "Interventi"))
    {
        CCS_Intervento intervento = Da<CCS_Intervento>(i);
        // The data is built bottom up. Each unit receives its subjects before it is added to its
        // intervention, and each intervention receives its units before it is added.
        foreach (JsonElement u in Elenco(i, "UnitàImmobiliari"))
        {
            CCS_UnitàImmobiliare unità = Da<CCS_UnitàImmobiliare>(u);
            foreach (JsonElement s in Elenco(u, "SoggettiSpesa"))
            {
                unità.AggiungiSoggettoSpesa(Da<CCS_SoggettiSpesa>(s));
            }
            intervento.AggiungiUnitàImmobiliare(unità);
        }
        sorgente.ComunicazioneCondominio.AggiungiIntervento(intervento);
    }
    return sorgente;
}

partial class Program
{
    /// <summary>Opzioni JSON di Common, con gli enum scritti per nome (es. "Maschio").</summary>
    static readonly JsonSerializerOptions Opzioni = CreaOpzioni();

    static JsonSerializerOptions CreaOpzioni()
    {
        JsonSerializerOptions opzioni = JsonManager.GetDefaultOptions();
        // This converter lets enum values in the source JSON be given by name as well as by
        // number.
        opzioni.Converters.Add(new JsonStringEnumConverter());
        return opzioni;
    }
}
