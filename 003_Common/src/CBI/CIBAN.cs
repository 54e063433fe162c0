/*
 * IBAN helpers that each return a single result. GetPulito cleans the input to ASCII letters and
 * digits, IsValido checks the length and the mod-97 checksum, and Scorpora slices an IBAN only
 * after it validates. CIBAN_Scorporato.IsValido rebuilds a string from its parts through CCBI and
 * validates it there.
 */
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Validatori;
using System.ComponentModel;

namespace Common.CBI;

public static class CIBAN
{
    public static string GetPulito(string? pIBAN)
    {
        string ret = "";
        if (!string.IsNullOrEmpty(pIBAN))
        {
            string IBANDaDepurare = pIBAN.ToUpper();

            // Accettiamo solo numeri e lettere maiuscole
            foreach (char c in IBANDaDepurare)
            {
                // Keeps only characters whose ToAscii code falls in 0–9 or A–Z after uppercasing,
                // so, unlike CCBI.GetIbanPulito, non-ASCII letters are dropped.
                byte codASCII = c.ToAscii();
                if ((codASCII >= '0'.ToAscii() && codASCII <= '9'.ToAscii() || (codASCII >= 'A'.ToAscii() && codASCII <= 'Z'.ToAscii())))
                {
                    ret += c;
                }
            }
        }
        return ret;
    }

    public static CEsitoBase IsValido(string? pIBAN, EsitoOperazione pEsitoSeNonValito = EsitoOperazione.Errore)
    {
        // Unlike CCBI.IsIbanValido, this sets Risultato and Descrizione on one result instead of
        // adding sub-results. It checks no country, ABI, CAB or account rules, so any 27-character
        // string with a valid checksum passes.
        CEsitoBase esito = new(EsitoOperazione.OK) { Titolo = "Validazione IBAN" };

        string ibanPulito = GetPulito(pIBAN);
        int LunghezzaAttesa = CCBI.LunghezzaIBAN; // IBAN italiano
        if (ibanPulito.Length != LunghezzaAttesa)
        {
            esito.Risultato = pEsitoSeNonValito;
            esito.Descrizione = $"Lunghezza non corretta ({ibanPulito.Length} caratteri invece di {LunghezzaAttesa})";
            return esito;
        }

        // Sposta paese + check all’inizio
        string spostato = ibanPulito.Substring(4) + ibanPulito.Substring(0, 4);

        // Sostituisci lettere con numeri (A=10 ... Z=35)
        string ibanNumerico = "";
        foreach (char c in spostato)
        {
            if (char.IsLetter(c))
                ibanNumerico += (c - 'A' + 10).ToString();
            else
                ibanNumerico += c;
        }

        // Calcola mod97 (attenzione: numero grande → calcolo manuale)
        int remainder = 0;
        for (int i = 0; i < ibanNumerico.Length; i += 7) // blocchi da 7
        {
            // Same 7-digit blocks as in CCBI: prefixing the remainder keeps each parsed number at
            // 9 digits or fewer.
            remainder = int.Parse(remainder.ToString() + ibanNumerico.Substring(i, Math.Min(7, ibanNumerico.Length - i))) % 97;
        }

        if (remainder != 1)
        {
            esito.Risultato = pEsitoSeNonValito;
            esito.Descrizione = "IBAN non valido";
        }
        
        return esito;
    }

    /// <summary>
    /// Hidden from editor completion lists and marked obsolete, so callers get a compiler warning.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Usare Scorpora(string pIBAN, eEsitoOperazione pEsitoSeNonValito) al suo posto")]
    public static CIBAN_Scorporato Scorpora(string? pIBAN)
    {
        CIBAN_Scorporato ret = new();

        // The fields are filled only when the IBAN passes validation. Otherwise an empty object is
        // returned. All the parts, CodicePaese included, are sliced from the cleaned IBAN that was
        // validated.
        if (IsValido(pIBAN).IsOK)
        {
            string ibanPulito = GetPulito(pIBAN);
            ret.CodicePaese = ibanPulito.Substring(0, 2);
            ret.CheckIBAN = ibanPulito.Substring(2, 2);
            ret.CIN = ibanPulito.Substring(4, 1);
            ret.ABI = ibanPulito.Substring(5, 5);
            ret.CAB = ibanPulito.Substring(10, 5);
            ret.NumeroCC = ibanPulito.Substring(15, 12);
        }

        return ret;
    }
}

public class CIBAN_Scorporato
{
    public string CodicePaese { get; set; }
    public string CheckIBAN { get; set; }
    public string CIN { get; set; }
    public string ABI { get; set; }
    public string CAB { get; set; }
    public string NumeroCC { get; set; }

    /// <summary>
    /// Recomposes the parts with CCBI.ComponiIban and runs the full CCBI check. On a new object
    /// every part is null and interpolates as empty, so the string is just 'IT' and fails the
    /// length rule.
    /// </summary>
    public bool IsValido() => CCBI.IsIbanValido(CCBI.ComponiIban(CodicePaese, CIN, CheckIBAN, ABI, CAB, NumeroCC));
}
