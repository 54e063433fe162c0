// Esempio d'uso di Common:
//   cf <codice fiscale>                                   validità e, per un codice personale, luogo e data di nascita e sesso
//   calcola <cognome> <nome> <gg/mm/aaaa> <M|F> <comune>  calcola il codice fiscale personale
//   iban <iban>                                           validità e parti dell'IBAN
using Common.ADE;
using Common.CBI;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Istat;
using Common.Validatori;
using Common.Varie;

Globale.App.Inizializza();
Globale.App.InizializzaErrori();

if (args.Length == 2 && args[0] == "cf")
{
    return Cf(args[1]);
}
// La data si legge con la cultura it-IT che Inizializza() imposta.
if (args.Length == 6 && args[0] == "calcola" && CDateTimeBase.TryParse(args[3]) is DateOnly dataNascita)
{
    return Calcola(args[1], args[2], dataNascita, args[4], args[5]);
}
if (args.Length == 2 && args[0] == "iban")
{
    return Iban(args[1]);
}
Console.Error.WriteLine("Uso: cf <codice fiscale> | calcola <cognome> <nome> <gg/mm/aaaa> <M|F> <comune> | iban <iban>");
return 2;

static int Cf(string pCF)
{
    CEsitoBase esito = CADE_CF.IsValido(pCF);
    if (esito.IsErrore)
    {
        Console.Error.WriteLine(esito.GetTesto("\n", " "));
        return 1;
    }
    Console.WriteLine($"C.F. {pCF}: valido");
    // Come in IsValido, un codice numerico è una partita IVA e non ha dati di nascita.
    if (!pCF.IsNumeric())
    {
        CEsitoBase<CADE_CF_Scorporato> scorporo = CADE_CF.ScorporaCF_Personale(pCF);
        if (scorporo.IsErrore)
        {
            Console.Error.WriteLine(scorporo.GetTesto("\n", " "));
            return 1;
        }
        Console.WriteLine(scorporo.Dato.GetDescrizione());
    }
    return 0;
}

static int Calcola(string pCognome, string pNome, DateOnly pDataNascita, string pSesso, string pComune)
{
    CEsitoBase esito = Globale.App.Istat.TrovaComune(pComune, "", "", true);
    if (!esito.IsErrore)
    {
        esito = CADE_CF.CalcolaCF_Personale(pCognome, pNome, pDataNascita, pSesso, ((CIstat_Comune)esito.Dato).CodiceCatastale);
    }
    if (esito.IsErrore)
    {
        Console.Error.WriteLine(esito.GetTesto("\n", " "));
        return 1;
    }
    Console.WriteLine($"C.F.: {esito.Dato}");
    return 0;
}

static int Iban(string pIBAN)
{
    // Un IBAN straniero ha un avviso (validazione non supportata) e non si scorpora.
    CEsitoBase esito = CCBI.IsIbanValido(pIBAN, EsitoOperazione.Errore);
    if (!esito.IsOK)
    {
        Console.Error.WriteLine(esito.GetTesto("\n", " "));
        return 1;
    }
    CIBAN_Scorporato parti = CCBI.ScorporaIBAN(pIBAN);
    Console.WriteLine($"IBAN {pIBAN}: valido");
    Console.WriteLine($"Paese {parti.CodicePaese}, check {parti.CheckIBAN}, CIN {parti.CIN}, ABI {parti.ABI}, CAB {parti.CAB}, conto {parti.NumeroCC}");
    return 0;
}
