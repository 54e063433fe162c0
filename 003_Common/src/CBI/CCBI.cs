/*
 * Validates Italian bank codes and IBANs, and splits IBANs into parts. Each check builds an OK
 * CEsitoBase titled for its field and adds one sub-result per failed rule; the caller picks the
 * severity of those sub-results through pEsitoSeNonValido. Format checks always run, while the ABI
 * and CAB lookups run only once ListaBanche has entries. IsIbanValido chains the pieces: it cleans
 * the input with GetIbanPulito and stops early on a foreign IBAN or a wrong length. It then splits
 * the value with ScorporaIBAN, runs the ABI, CAB and account checks, and only after those pass
 * verifies the mod-97 check digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Common.Estensioni;
using Common.Validatori;

namespace Common.CBI
{
    public static class CCBI
    {
        public const int LunghezzaABI = 5;
        public const int LunghezzaCAB = 5;
        /// <summary>
        /// 27 = 2 country letters + 2 check digits + 1 CIN + 5 ABI + 5 CAB + 12 account characters,
        /// the layout that ScorporaIBAN slices.
        /// </summary>
        public const int LunghezzaIBAN = 27;
        public const int LunghezzaNumeroContoCorrente = 12;
        public const int LunghezzaSIA = 5;
        public const int LunghezzaCUC = 8;

        /// <summary>
        /// Shared static lookup table. While it is empty, the ABI and CAB checks test only format;
        /// once it has entries, any code that does not appear in it fails.
        /// </summary>
        public static List<CBancaFiliale> ListaBanche { get; } = new List<CBancaFiliale>();

        /// <summary>
        /// The format and lookup rules run independently, so a malformed code that is also missing
        /// from a non-empty list gets two sub-results. A null code fails format and, with a filled
        /// list, also fails the lookup, because Equals(null) is false.
        /// </summary>
        public static CEsitoBase IsABIValido(string? pABI, GestioneErrori.EsitoOperazione pEsitoSeNonValido = GestioneErrori.EsitoOperazione.Errore)
        {
            CEsitoBase esito = new(GestioneErrori.EsitoOperazione.OK) { Titolo = "Validazione ABI" };
            esito.RiferimentoValoreElaborato = $"Valore: {pABI}";

            if (pABI is null || !pABI.IsOnlyDigit() || pABI.Length != LunghezzaABI)
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Il valore 'codice ABI' deve essere formato solo da numeri e deve essere lungo {LunghezzaABI} caratteri" };
                esito.AggiungiEsito(esitoSottoCampo);
            }

            if (ListaBanche.Any() && !ListaBanche.Any(b => b.ABI.Equals(pABI, StringComparison.InvariantCultureIgnoreCase)))
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Codice ABI {pABI} non trovato nella lista delle banche valide." };
                esito.AggiungiEsito(esitoSottoCampo);
            }

            return esito;
        }

        /// <summary>
        /// pABI only widens the reference text and, when it is non-empty, adds a pairing check. An
        /// empty string is still appended to the reference text but skips the pairing.
        /// </summary>
        public static CEsitoBase IsCABValido(string? pCAB, string? pABI = null, GestioneErrori.EsitoOperazione pEsitoSeNonValido = GestioneErrori.EsitoOperazione.Errore)
        {
            CEsitoBase esito = new(GestioneErrori.EsitoOperazione.OK) { Titolo = "Validazione CAB" };
            esito.RiferimentoValoreElaborato = $"Valore: {pCAB}";
            if (pABI != null)
            {
                esito.RiferimentoValoreElaborato += $" (ABI associato: {pABI})";
            }

            if (pCAB is null || !pCAB.IsOnlyDigit() || pCAB.Length != LunghezzaCAB)
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Il valore 'codice CAB' deve essere formato solo da numeri e deve essere lungo {LunghezzaCAB} caratteri" };
                esito.AggiungiEsito(esitoSottoCampo);
            }

            // With no bank list, the lookup and pairing checks are skipped and only the format
            // result stands.
            if (!ListaBanche.Any())
            {
                return esito;
            }

            List<CBancaFiliale> listaFiltratiPerCab = ListaBanche.Where(b => b.CAB.Equals(pCAB, StringComparison.InvariantCultureIgnoreCase)).ToList();
            // The pairing rule runs only when the CAB is listed somewhere. For example, CAB 11111
            // listed only under ABI 22222 and checked with ABI 33333 gives the 'non esiste il CAB'
            // result; with no ABI, any listing passes.
            if (!listaFiltratiPerCab.Any())
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Codice CAB {pCAB} non trovato nella lista delle banche valide." };
                esito.AggiungiEsito(esitoSottoCampo);
            }
            else if (!string.IsNullOrEmpty(pABI) && !listaFiltratiPerCab.Any(b => b.ABI.Equals(pABI, StringComparison.InvariantCultureIgnoreCase)))
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Nell'istituto con ABI {pABI} non esiste il CAB {pCAB}." };
                esito.AggiungiEsito(esitoSottoCampo);
            }

            return esito;
        }

        /// <summary>
        /// Only the length of 8 is checked, so any characters are accepted; null fails.
        /// </summary>
        public static CEsitoBase IsCUCValido(string? pCUC, GestioneErrori.EsitoOperazione pEsitoSeNonValido = GestioneErrori.EsitoOperazione.Errore)
        {
            CEsitoBase esito = new(GestioneErrori.EsitoOperazione.OK) { Titolo = "Validazione CUC" };
            esito.RiferimentoValoreElaborato = $"Valore: {pCUC}";

            if (pCUC is null || pCUC.Length != LunghezzaCUC)
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Il valore 'Codice CUC' deve essere lungo {LunghezzaCUC} caratteri" };
                esito.AggiungiEsito(esitoSottoCampo);
            }

            return esito;
        }

        /// <summary>
        /// Only the length of 5 is checked, so any characters are accepted; null fails.
        /// </summary>
        public static CEsitoBase IsSIAValido(string? pSIA, GestioneErrori.EsitoOperazione pEsitoSeNonValido = GestioneErrori.EsitoOperazione.Errore)
        {
            CEsitoBase esito = new(GestioneErrori.EsitoOperazione.OK) { Titolo = "Validazione SIA" };
            esito.RiferimentoValoreElaborato = $"Valore: {pSIA}";

            if (pSIA is null || pSIA.Length != LunghezzaSIA)
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Il valore 'Codice SIA' deve essere lungo {LunghezzaSIA} caratteri" };
                esito.AggiungiEsito(esitoSottoCampo);
            }

            return esito;
        }

        /// <summary>
        /// Convenience overload that reports failures as Errore and reduces the result to IsOK.
        /// </summary>
        public static bool IsNumeroContoCorrenteValido(string? pNumeroCC) => IsNumeroContoCorrenteValido(pNumeroCC, GestioneErrori.EsitoOperazione.Errore).IsOK;

        public static CEsitoBase IsNumeroContoCorrenteValido(string? pNumeroCC, GestioneErrori.EsitoOperazione pEsitoSeNonValido)
        {
            CEsitoBase esito = new(GestioneErrori.EsitoOperazione.OK) { Titolo = "Validazione Numero Conto Corrente" };
            // null is treated as empty, so it fails the length rule. The length and character
            // rules report separately, so one value can collect both sub-results.
            string numeroCC = pNumeroCC ?? "";
            esito.RiferimentoValoreElaborato = $"Valore: {numeroCC}";
            if (numeroCC.Length != LunghezzaNumeroContoCorrente)
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Il numero di conto corrente deve essere lungo {LunghezzaNumeroContoCorrente} caratteri" };
                esito.AggiungiEsito(esitoSottoCampo);
            }

            if (!numeroCC.AllEx(c => char.IsLetterOrDigit(c)))
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Il numero di conto corrente deve contenere solo lettere e numeri" };
                esito.AggiungiEsito(esitoSottoCampo);
            }

            return esito;
        }

        /// <summary>
        /// Uppercases the input, then keeps only characters that char.IsLetterOrDigit accepts, so
        /// 'it60 x054-28' becomes 'IT60X05428'. null or empty input gives ''. Unlike
        /// CIBAN.GetPulito, non-ASCII letters and digits are kept.
        /// </summary>
        public static string GetIbanPulito(string? pIBAN)
        {
            string ret = "";
            if (!string.IsNullOrEmpty(pIBAN))
            {
                string IBANDaDepurare = pIBAN.ToUpper();

                // Accettiamo solo numeri e lettere maiuscole
                foreach (char c in IBANDaDepurare)
                {
                    if (char.IsLetterOrDigit(c))
                    {
                        ret += c;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Joins IT, the check digits, CIN, ABI, CAB and account in IBAN order. With parts of
        /// lengths 2, 1, 5, 5 and 12, the result has the 27 characters IsIbanValido expects; no
        /// padding or checks are applied.
        /// </summary>
        public static string ComponiIban(
            string pCodicePaese,
            string pCin,
            string pCheckDigit,
            string pAbi,
            string pCab,
            string pConto
        )
        {
            return $"IT{pCheckDigit}{pCin}{pAbi}{pCab}{pConto}";
        }

        /// <summary>
        /// Blank input returns true, so an empty IBAN goes on to the length rule instead of being
        /// reported as foreign. Otherwise only the first two characters, after trimming and
        /// uppercasing, decide.
        /// </summary>
        public static bool IsIbanItaliano(string? pIBAN)
        {
            if (string.IsNullOrWhiteSpace(pIBAN))
            {
                return true; // vuoto non lo consideriamo straniero
            }
            return pIBAN.ToUpper().Trim().StartsWith("IT");
        }

        /// <summary>
        /// Convenience overload that reports failures as Errore and returns IsOK.
        /// </summary>
        public static bool IsIbanValido(string? pIBAN) => IsIbanValido(pIBAN, GestioneErrori.EsitoOperazione.Errore).IsOK;

        public static CEsitoBase IsIbanValido(string? pIBAN, GestioneErrori.EsitoOperazione pEsitoSeNonValido)
        {
            CEsitoBase esito = new(GestioneErrori.EsitoOperazione.OK) { Titolo = "Validazione IBAN" };

            // A null input cleans to '', counts as Italian, and then fails the length rule with
            // '(0 caratteri invece di 27)'.
            string ibanPulito = GetIbanPulito(pIBAN);
            esito.RiferimentoValoreElaborato = $"Valore: {ibanPulito}";

            // Evita IBAN non italiani
            if (!IsIbanItaliano(ibanPulito))
            {
                // This sub-result uses WarningRed whatever pEsitoSeNonValido says, and returning
                // here skips every other check.
                CEsitoBase esitoSottoCampo = new(GestioneErrori.EsitoOperazione.WarningRed) { Descrizione = "La validazione di un iban straniero non è supportata" };
                esito.AggiungiEsito(esitoSottoCampo);
                return esito;
            }

            if (ibanPulito.Length != LunghezzaIBAN)
            {
                CEsitoBase esitoLunghezza = new(pEsitoSeNonValido) { Descrizione = $"Lunghezza non corretta ({ibanPulito.Length} caratteri invece di {LunghezzaIBAN})" };
                esito.AggiungiEsito(esitoLunghezza);
                // Returning here is required, because ScorporaIBAN slices fixed positions up to
                // the 27th character.
                return esito;
            }

            // The code checks run before the checksum, and any failure among them returns before
            // the mod-97 step.
            CIBAN_Scorporato ibanScorporato = ScorporaIBAN(ibanPulito);
            esito.AggiungiEsito(IsABIValido(ibanScorporato.ABI, pEsitoSeNonValido));
            esito.AggiungiEsito(IsCABValido(ibanScorporato.CAB, ibanScorporato.ABI, pEsitoSeNonValido));
            esito.AggiungiEsito(IsNumeroContoCorrenteValido(ibanScorporato.NumeroCC, pEsitoSeNonValido));
            if (!esito.IsOK)
            {
                return esito;
            }

            // Sposta paese + check all’inizio
            string spostato = ibanPulito.Substring(4) + ibanPulito.Substring(0, 4);

            // Sostituisci lettere con numeri (A=10 ... Z=35)
            string ibanNumerico = "";
            foreach (char c in spostato)
            {
                if (char.IsLetter(c))
                {
                    ibanNumerico += (c - 'A' + 10).ToString();
                }
                else
                {
                    ibanNumerico += c;
                }
            }

            // Calcola mod97 (attenzione: numero grande → calcolo manuale)
            int remainder = 0;
            // The previous remainder is prefixed to each 7-digit block, so each parsed number has
            // at most 2 + 7 = 9 digits and fits an int. Example: remainder 45 and block '1234567'
            // parse as 451234567, which leaves 73 when divided by 97. The last block may be
            // shorter.
            for (int i = 0; i < ibanNumerico.Length; i += 7) // blocchi da 7
            {
                if (int.TryParse(remainder + ibanNumerico.Substring(i, Math.Min(7, ibanNumerico.Length - i)), out int pezzo))
                {
                    remainder = pezzo % 97;
                }
                else
                {
                    // Errore di conversione, IBAN non valido
                    CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"Errore nel parsing dell'IBAN durante il calcolo del check digit" };
                    esito.AggiungiEsito(esitoSottoCampo);
                    return esito;
                }
            }

            // A correct IBAN leaves remainder 1 under the mod-97 rule; any other value means the
            // check digits do not match the rest.
            if (remainder != 1)
            {
                CEsitoBase esitoSottoCampo = new(pEsitoSeNonValido) { Descrizione = $"IBAN non valido (Check digit errato)" };
                esito.AggiungiEsito(esitoSottoCampo);
            }
            return esito;
        }

        /// <summary>
        /// Slices the cleaned IBAN at fixed positions: 0–2 country, 2–4 check digits, 4 CIN, 5–10
        /// ABI, 10–15 CAB, 15–27 account. The cleaned text needs at least 27 characters, since span
        /// slicing past the end throws; extra characters are ignored, and no validation is done.
        /// </summary>
        public static CIBAN_Scorporato ScorporaIBAN(string? pIBAN)
        {
            CIBAN_Scorporato ret = new CIBAN_Scorporato();

            ReadOnlySpan<char> ibanSpan = GetIbanPulito(pIBAN ?? "").AsSpan();

            ret.CodicePaese = ibanSpan[0..2].ToString();
            ret.CheckIBAN = ibanSpan[2..4].ToString();
            ret.CIN = ibanSpan[4..5].ToString();
            ret.ABI = ibanSpan[5..10].ToString();
            ret.CAB = ibanSpan[10..15].ToString();
            ret.NumeroCC = ibanSpan[15..(15 + LunghezzaNumeroContoCorrente)].ToString();

            return ret;
        }

        public static bool IsPosteItalianeABI(string? pABI)
        {
            // null or whitespace-only input gives false; otherwise the trimmed value must equal
            // the literal ABI code exactly.
            if (string.IsNullOrWhiteSpace(pABI)) return false;
            return pABI.Trim() == "07601";
        }
    }
}
