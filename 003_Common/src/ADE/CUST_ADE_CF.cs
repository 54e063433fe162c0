/*
 * Checks Italian fiscal codes, the 16-character personal code and the 11-digit numeric one also
 * used as a VAT number. It also builds a personal code from surname, name, birth date, sex and
 * cadastral code, and splits a personal code back into birth place, sex and date. Two static lists
 * shared by all callers steer the checks: CaricaCF_Errati and CaricaCF_Omocodici fill them from
 * semicolon-separated lines, VerificaBase rejects codes found in the first, and IsValido_Testuale
 * accepts codes found in the second without further tests. IsValido sends a code to the numeric or
 * the textual check. Every public method returns a CEsitoBase holding the outcome, a message and a
 * Dato value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Istat;
using Common.Validatori;
using Common.Varie;

namespace Common.ADE {


    /// <summary>
    /// One entry of the list of codes known to be wrong: CF is the rejected code and
    /// ValoreSuggerito its replacement, left empty when the source line gives none.
    /// </summary>
    public class CADE_CF_Errato {
        public string CF { get; set; }
        public string ValoreSuggerito { get; set; } = "";

        /// <summary>
        /// Returns CF alone when no suggestion is set; otherwise CF followed, through Concatena
        /// with a space as separator, by "(valore corretto" and the suggestion.
        /// </summary>
        public string GetDescrizione() {
            string stValore = CF;
            if (!String.IsNullOrEmpty(ValoreSuggerito)) {
                stValore = stValore.Concatena("(valore corretto " + ValoreSuggerito, " ");
            }
            return stValore;
        }
    }



    /// <summary>
    /// One entry of the omocodia list; IsValido_Testuale accepts a code found here without checking
    /// its characters or its check letter.
    /// </summary>
    public class CADE_CF_Omocodice {
        public string CF { get; set; }
    }


    public static class CADE_CF {

        public const string SIGLA_NATO_ESTERO = "EE";
        // Omocodia letters: in a digit position, L stands for 0, M for 1 ... V for 9.
        private const string LettereOmocodia = "LMNPQRSTUV";

        //-------------------------------------------------------------------------
        public static List<CADE_CF_Errato> CFErrati { get; set; } = new List<CADE_CF_Errato>();
        /// <summary>
        /// Like CFErrati, this list is static and shared by every caller. Both lists start empty,
        /// so until CaricaCF_Errati and CaricaCF_Omocodici have run, no code is rejected as known
        /// wrong and none is exempted as omocodice.
        /// </summary>
        public static List<CADE_CF_Omocodice> CFOmocodici { get; set; } = new List<CADE_CF_Omocodice>();
        /// <summary>
        /// These lengths are settable and the IsValido_ methods compare against them, while
        /// CalcolaCifraControlloPIVA always reads the first ten digits and IsValido_Testuale always
        /// scans 15 characters plus a check letter at index 15.
        /// </summary>
        public static int LunghezzaPIVA { get; set; } = 11;
        public static int LunghezzaCF { get; set; } = 16;


        //-------------------------------------------------------------------------
        public static void CaricaCF_Errati(string[] pSorgenteDati) {
            // Clearing first makes each call replace the shared list rather than extend it.
            CFErrati.Clear();
            // The loop runs from index 1 to Length-2, so the first and the last array entries are
            // never read: with five lines only entries 1, 2 and 3 load, and with two or fewer
            // nothing loads.
            for (int n = 1; n <= pSorgenteDati.Length - 2; n++) {
                var dati = pSorgenteDati[n].Split(";");
                // Each line needs at least two ;-separated fields, field 1 being the code and
                // field 0 the suggestion, or dati[1] throws IndexOutOfRangeException. Both are
                // uppercased and trimmed, and duplicates are all kept, with lookups taking the
                // first match.
                var CF = CreaCFErrato(dati[1].ToUpper().Trim(), dati[0].ToUpper().Trim());
                CFErrati.Add(CF);
            }
        }


        //-------------------------------------------------------------------------
        private static CADE_CF_Errato CreaCFErrato(string pCF, string pValoreSuggerito) {
            return new CADE_CF_Errato() { CF = pCF, ValoreSuggerito = pValoreSuggerito };
        }


        //-------------------------------------------------------------------------
        public static void CaricaCF_Omocodici(string[] pSorgenteDati) {
            CFOmocodici.Clear();
            // Same line layout and skipped first and last entries as CaricaCF_Errati, but only
            // field 1, the code, is kept.
            for (int n = 1; n <= pSorgenteDati.Length - 2; n++) {
                var dati = pSorgenteDati[n].Split(";");
                var CF = CreaCFOmocodice(dati[1].ToUpper().Trim());
                CFOmocodici.Add(CF);
            }
        }


        //-------------------------------------------------------------------------
        private static CADE_CF_Omocodice CreaCFOmocodice(string pCF) {
            return new CADE_CF_Omocodice() { CF = pCF };
        }



        //-------------------------------------------------------------------------
        private static CEsitoBase VerificaBase(string pCF) {
            // Shared first step of both IsValido_ methods: it fails with Errore, never with the
            // caller's chosen level, for a null or empty code or for one found in CFErrati.
            CEsitoBase oEC = new(EsitoOperazione.OK, "");
            oEC.Titolo = "Validazione C.F. / P.IVA";
            oEC.DescrizioneAggiuntiva = pCF;
            if (string.IsNullOrEmpty(pCF)) {
                oEC.Risultato = EsitoOperazione.Errore;
                oEC.Descrizione = "Codice fiscale / P.IVA non indicato";
                return oEC;
            }

            // Exact, case-sensitive match: loaded entries are uppercased and trimmed, so a code
            // only matches when passed in that same form, as IsValido_Testuale does.
            var stErrato = CFErrati.Where(cf => cf.CF == pCF).FirstOrDefault();
            if (stErrato != null) {
                oEC.Risultato = EsitoOperazione.Errore;
                oEC.Descrizione = "Codice fiscale / P.IVA già segnalato come NON presente in anagrafe tributaria";
                if (stErrato.ValoreSuggerito != "") {
                    oEC.Descrizione += " - correzione suggerita: " + stErrato.ValoreSuggerito;
                    oEC.Dato = stErrato.ValoreSuggerito;
                }
            }
            return oEC;
        }



        //-------------------------------------------------------------------------
        public static CEsitoBase IsCoerente(string pCF, string pCognome, string pNome, DateOnly? pDataNascita, string pSesso, string pCodiceCatastale) {
            // Builds the expected code from the person's data with CalcolaCF_Personale and
            // compares it with pCF. The result is OK on a match, Warning when no comparison is
            // possible, and WarningRed on a mismatch.
            CEsitoBase oEC = new(EsitoOperazione.OK, "");
            oEC.Titolo = "Validazione coerenza C.F. con i dati della persona fisica";
            oEC.DescrizioneAggiuntiva = pCF;

            // A missing code gives only a Warning, not an Errore, and the comparison below is
            // skipped.
            if (string.IsNullOrEmpty(pCF)) {
                oEC.Risultato = EsitoOperazione.Warning;
                oEC.Descrizione = "Codice fiscale non presente";
            }

            if (oEC.IsOK) {
                // Without a birth date nothing is computed, so a null ecCF and any non-OK
                // calculation, such as a missing name or sex, end in the same Warning.
                var ecCF = pDataNascita.HasValue ? CalcolaCF_Personale(pCognome, pNome, pDataNascita.Value, pSesso, pCodiceCatastale) : null;

                if (ecCF == null || !ecCF.IsOK) {
                    oEC.Risultato = EsitoOperazione.Warning;
                    oEC.Descrizione = "Impossibile verificare la coerenza del C.F. se non sono presenti nome, cognome, sesso, luogo e data nascita.";
                } else {
                    // Both sides are uppercased before comparing. A code written with omocodia
                    // letters never matches, because the calculation always puts digits in the
                    // year and day positions.
                    var stCF_Calcolato = (ecCF.Dato as string).ToUpper();
                    var stCFRidotto = pCF.ToUpper();
                    if (stCF_Calcolato != stCFRidotto) {
                        oEC.Descrizione = $"Il C.F. da verificare ({stCFRidotto}) non corrisponde a quello calcolato partendo dai dati della persona ({stCF_Calcolato})";
                        oEC.Risultato = EsitoOperazione.WarningRed;
                    }
                }
            }
            return oEC;
        }



        //-------------------------------------------------------------------------
        public static CEsitoBase IsValido_Testuale(string? pCF, EsitoOperazione pEsitoSeNonValito = EsitoOperazione.Errore) {
            // A null pCF stays null here; VerificaBase then reports it as missing, and the steps
            // after it run only while oEC is still OK.
            string stCF = pCF?.Trim().ToUpper();
            CEsitoBase oEC = new(EsitoOperazione.OK, "");
            oEC.Titolo = "Validazione C.F. persona fisica";
            oEC.DescrizioneAggiuntiva = stCF;

            var ecBase = VerificaBase(stCF);
            oEC.AggiungiEsito(ecBase);
            if (oEC.IsOK) {
                // regola: è omocodice, vincola ogni altro valore
                var stOmocodice = CFOmocodici.Where(cf => cf.CF == stCF).FirstOrDefault();
                if (stOmocodice != null) {
                    oEC.Descrizione = "Valido in quanto presente nella lista dei C.F. omocodici";
                } else {
                    byte nTipo;
                    // Values for characters at odd positions (1st, 3rd, ... 15th), indexed by the
                    // character's 0–25 value; characters at even positions count with that value
                    // itself.
                    int[] nValore = { 1, 0, 5, 7, 9, 13, 15, 17, 19, 21, 2, 4, 18, 20, 11, 3, 6, 8, 12, 14, 16, 10, 22, 25, 24, 23 };
                    const string cCaratteri = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    // Letters allowed at position 9, the same twelve month letters that
                    // CalcolaCF_Personale writes and ScorporaCF_Personale reads.
                    const string cCampoCarNum = "ABCDEHLMPRST";

                    // lunghezza valida ?
                    if (stCF.Length != LunghezzaCF) {
                        // pEsitoSeNonValito sets the level for format failures only; for example,
                        // Warning lets a caller go on with a malformed code while still being
                        // told.
                        oEC.Risultato = pEsitoSeNonValito;
                        oEC.Descrizione = "Il codice fiscale è lungo " + stCF.Length + " caratteri invece di " + LunghezzaCF + ")";
                    } else {
                        // verifiche caratteri
                        byte[] nCampo = { 1, 1, 1, 1, 1, 1, 0, 0, 2, 0, 0, 1, 0, 0, 0 };
                        int nSomma = 0;
                        // Starts true for index 0, so nValore applies to indices 0, 2, ..., 14,
                        // which are the odd positions counted from 1.
                        bool lPari = true;
                        for (int i = 0; i < 15; i++) {
                            char chCar = stCF[i];
                            nTipo = nCampo[i];
                            int nCar = -1;
                            if (nTipo == 0) {
                                // A digit gives 0–9 directly. An omocodia letter (L M N P Q R S
                                // T U V in place of a digit) counts with its own letter value,
                                // as the check character is computed; any other letter stays -1.
                                nCar = "0123456789".IndexOf(chCar);
                                if (nCar == -1 && LettereOmocodia.Contains(chCar)) {
                                    nCar = cCaratteri.IndexOf(chCar);
                                }
                            } else if (nTipo == 1) {
                                nCar = cCaratteri.IndexOf(chCar);
                            } else if (nTipo == 2 && cCampoCarNum.Contains(chCar)) {
                                nCar = cCaratteri.IndexOf(chCar);
                            }

                            // The scan stops at the first bad character, and the message marks it:
                            // a bad 4th character shows the first three, then that character
                            // between < and >, then the rest.
                            if (nCar == -1) {
                                oEC.Risultato = pEsitoSeNonValito;
                                oEC.Descrizione = "Carattere non valido alla posizione " + (i + 1) + ": " + stCF.Substring(0, i) + " <" + stCF[i] + "> " + stCF[(i + 1)..];
                                break;
                            } else {
                                nSomma += lPari ? nValore[nCar] : nCar;
                                lPari = !lPari;
                            }
                        }

                        //I caratteri sono corretti, verifico il codice di controllo
                        if (oEC.IsOK) {
                            // Same as nSomma % 26: a sum of 131 gives 131 - 5*26 = 1, so the 16th
                            // character must be B.
                            nSomma -= (nSomma / 26) * 26;
                            if (cCaratteri[nSomma].ToString() != stCF.Substring(15, 1)) {
                                oEC.Risultato = pEsitoSeNonValito;
                                oEC.Descrizione = "Il carattere di controllo non è corretto";
                            }
                        }
                    }
                }
            }

            return oEC;
        }



        //-------------------------------------------------------------------------
        private static int CalcolaCifraControlloPIVA(string pPartitaIVA) {
            // Computes the eleventh digit from digits 1–10. Digits at even indices 0–8 count as
            // they are, and digits at odd indices 1–9 are doubled, with 9 taken off any result of
            // 10 or more. The check digit brings the total up to the next multiple of ten: for
            // first digits 1234567890 the sums are 25 and 22, total 47, check digit 3. A non-digit
            // makes Convert.ToInt32 throw FormatException, which IsValido_Numerico avoids by
            // testing the digits first.
            int nCarControllo, nBuff;

            int nSomma = 0;
            for (int n = 0; n <= 8; n += 2) {
                nSomma += Convert.ToInt32((pPartitaIVA[n]).ToString());
            }

            for (int n = 1; n <= 9; n += 2) {
                nBuff = Convert.ToInt32((pPartitaIVA[n]).ToString()) * 2;
                if (nBuff >= 10) {
                    nBuff -= 9;
                }
                nSomma += nBuff;
            }

            // A total already divisible by ten gives 0, not 10.
            if ((nSomma % 10) == 0) {
                nCarControllo = 0;
            } else {
                nCarControllo = 10 - (nSomma % 10);
            }

            return nCarControllo;
        }



        public static CEsitoBase IsValido_Numerico(string? pCF, EsitoOperazione pEsitoSeNonValito = EsitoOperazione.Errore) {
            CEsitoBase oEC = new(EsitoOperazione.OK, "");
            oEC.Titolo = "Validazione C.F. numerico / P.IVA";
            oEC.DescrizioneAggiuntiva = pCF;
            var ecBase = VerificaBase(pCF);
            oEC.AggiungiEsito(ecBase);
            // VerificaBase has already turned a null or empty pCF into Errore. The tests then run
            // in order (digits, length, all zeros, check digit), and the first failure decides the
            // message.
            if (oEC.IsOK) {
                if (!pCF.IsOnlyDigit()) {
                    oEC.Risultato = pEsitoSeNonValito;
                    oEC.Descrizione = "Codice fiscale numerico / P.IVA Contiene caratteri non validi.";
                } else if (pCF.Length != LunghezzaPIVA) {
                    oEC.Risultato = pEsitoSeNonValito;
                    oEC.Descrizione = "Codice fiscale numerico / P.IVA lungo " + pCF.Length + " caratteri invece di " + LunghezzaPIVA + ")";
                } else if (pCF == (new string(char.Parse("0"), LunghezzaPIVA))) {
                    oEC.Risultato = pEsitoSeNonValito;
                    oEC.Descrizione = "Il codice fiscale numerico non può essere composto da solo \"0\"";
                } else {
                    int nControlloCalcolato = CalcolaCifraControlloPIVA(pCF);
                    // Compares the last digit, at index LunghezzaPIVA-1, with the computed one.
                    if (Convert.ToInt32((pCF[LunghezzaPIVA - 1]).ToString()) != nControlloCalcolato) {
                        oEC.Risultato = pEsitoSeNonValito;
                        oEC.Descrizione = "Il carattere di controllo non è corretto";
                    }
                }
            }

            return oEC;
        }


        //-------------------------------------------------------------------------
        public static CEsitoBase CalcolaCF_Personale(string pCognome, string pNome, DateOnly pDataNascita, string pSesso, string pCodiceCatastale) {
            const string stVocali = "AEIOU";
            const string stConsonanti = "BCDFGHJKLMNPQRSTVWXYZ";

            // Lookup strings for the check character: a character is worth its first index divided
            // by 2 (see the loop below). stNumeri2 serves odd positions 1, 3, ..., 15 and
            // stNumeri1 serves even ones.
            const string stNumeri2 = "B1A0KKPPLLC2QQD3RRE4VVOOSSF5TTG6UUH7MMI8NNJ9WWZZYYXX";
            const string stNumeri1 = "A0B1C2D3E4F5G6H7I8J9KKLLMMNNOOPPQQRRSSTTUUVVWWXXYYZZ";
            const string cCaratteri = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            // Gennaio    Febbraio   Marzo      Aprile     Maggio     Giugno     Luglio     Agosto     Settembre  Ottobre    Novembre   Dicembre
            const string cCampoMesi = "ABCDEHLMPRST";
            string stCarattereCalcolato = "";
            string stParteIniziale = "";
            string stParteFinale = "";

            CEsitoBase oEC;
            CEsitoBase ecErrore;

            // Names pass through SostituisciAccenti before uppercasing. Any character left that is
            // neither in stVocali nor in stConsonanti, such as a space or an apostrophe, is
            // skipped by the loops below.
            string stNome = pNome.SostituisciAccenti(false)?.ToUpper().Trim();
            string stCognome = pCognome.SostituisciAccenti(false)?.ToUpper().Trim();
            string stSesso = pSesso?.ToUpper().Trim();

            oEC = new(EsitoOperazione.OK, "");
            oEC.Titolo = "Calcolo C.F. personale";

            // Checks do not stop at the first failure; each one adds its own Errore result, and
            // the code is built only when no Errore was recorded.
            if (string.IsNullOrEmpty(stCognome)) {
                ecErrore = new(EsitoOperazione.Errore, "");
                ecErrore.Descrizione = oEC.Descrizione.Concatena("Il cognome non può essere nullo", " - ");
                oEC.AggiungiEsito(ecErrore);
            }

            if (string.IsNullOrEmpty(stNome)) {
                ecErrore = new(EsitoOperazione.Errore, "");
                ecErrore.Descrizione = "Il nome non può essere nullo";
                oEC.AggiungiEsito(ecErrore);
            }

            if (string.IsNullOrEmpty(stSesso)) {
                ecErrore = new(EsitoOperazione.Errore, "");
                ecErrore.Descrizione = "Il sesso non è stato indicato";
                oEC.AggiungiEsito(ecErrore);
            }

            if (string.IsNullOrEmpty(pCodiceCatastale)) {
                ecErrore = new(EsitoOperazione.Errore, "");
                ecErrore.Descrizione = "Indicare il luogo di nascita";
                oEC.AggiungiEsito(ecErrore);
            }

            if (!CDateTimeBase.IsValida(pDataNascita, false, false)) {
                ecErrore = new(EsitoOperazione.Errore, "");
                ecErrore.Descrizione = "Indicare la data di nascita";
                oEC.AggiungiEsito(ecErrore);
            }

            if (!oEC.IsErrore) {
                var dDataNascita = pDataNascita;

                // cognome
                int i;
                // Collects vowels and consonants in order and stops as soon as three consonants
                // are found: ROSSI gives RSS.
                for (i = 0; i <= stCognome.Length - 1; i++) {
                    char chCarattere = stCognome[i];
                    string stCar = chCarattere.ToString();
                    if (stVocali.Contains(stCar)) {
                        stParteIniziale += stCar;
                    } else if (stConsonanti.Contains(stCar)) {
                        stParteFinale += stCar;
                    }

                    // - Il controllo è su Consonanti.Length.
                    //   Verrà riempito nel controllo successivo, tenendo conto anche delle Vocali.
                    if (stParteFinale.Length == 3) {
                        break;
                    }
                }

                // Nel caso non sia stato riempito dalle consonanti, prende le vocali (ultimo caso risolvibile)
                if (stParteFinale.Length < 3) {
                    // Too few consonants are completed with as many vowels as are needed, or all
                    // of them, and RiempiDestra with 'X' then brings the part to three: RE has
                    // consonant R and vowel E, giving RE and then REX.
                    i = 3 - stParteFinale.Length;
                    if (stParteIniziale.Length < i) {
                        stParteFinale += stParteIniziale;
                    } else {
                        stParteFinale += (stParteIniziale.Substring(0, i));
                    }
                }

                i = 3;
                stParteFinale = stParteFinale.RiempiDestra('X', 3);
                stCarattereCalcolato = stParteFinale;
                stParteIniziale = "";
                stParteFinale = "";

                // nome

                for (i = 0; i < stNome.Length; i++) {
                    char chCarattere = stNome[i];
                    string stCar = chCarattere.ToString();
                    if (stVocali.Contains(stCar)) {
                        stParteIniziale += stCar;
                    } else if (stConsonanti.Contains(stCar)) {
                        stParteFinale += stCar;
                    }
                }

                // Four or more consonants keep the 1st, 3rd and 4th: GIANFRANCO has G N F R N C
                // and gives GFR. Exactly three are kept as they are; fewer are followed by the
                // vowels and cut to three (MARIO gives MRA), then padded with X.
                if (stParteFinale.Length >= 4) {
                    // 1^   3^   4^ carattere
                    stParteFinale = stParteFinale.Substring(0, 1) + stParteFinale.Substring(2, 2);
                } else if (stParteFinale.Length != 3) {
                    stParteFinale = (stParteFinale + stParteIniziale).SubstringEx(0, 3);
                    if (stParteFinale.Length < 3) {
                        stParteFinale = stParteFinale.RiempiDestra('X', 3);
                    }
                }

                stCarattereCalcolato += stParteFinale;

                //Anno
                stCarattereCalcolato += Convert.ToString(dDataNascita.Year).Substring(2, 2);

                //Mesi
                stCarattereCalcolato += cCampoMesi[dDataNascita.Month - 1];

                //Giorno
                if (stSesso.ToUpper() == "F") {
                    // Only F counts as female and adds 40 to the day; any other sex value is taken
                    // as male. Day 5 gives 45 for F and 05 otherwise.
                    stCarattereCalcolato += (dDataNascita.Day + 40).ToString("00");
                } else {
                    stCarattereCalcolato += (dDataNascita.Day).ToString("00");
                }

                //Cod. Catastale città
                stCarattereCalcolato += pCodiceCatastale;

                //Calcolo finale del carattere di controllo
                long nAppo;
                // At this point the code holds 3+3+2+1+2 = 11 characters plus pCodiceCatastale as
                // passed, and the loop reads indices 0 to 14, so the cadastral code needs at least
                // four characters.
                long nSomma = 0;
                i = 0;
                do {
                    char chCarattere = stCarattereCalcolato[i];
                    string stCarattere = chCarattere.ToString();

                    // IndexOf+1 then -1 gives back the index; the mask clears bit 0 and >> 1
                    // halves it, so the value is index / 2. In stNumeri1, C at index 4 and 2 at
                    // index 5 both give 2. A character missing from the string has index -1, which
                    // the mask turns into 16383.
                    nAppo = stNumeri2.IndexOf(stCarattere) + 1;
                    nSomma += ((nAppo - 1) & Convert.ToInt32("0111111111111110", 2)) >> 1;
                    i += 1;

                    // Stops after index 14, so 15 characters are read: even indices through
                    // stNumeri2 and odd ones through stNumeri1.
                    if (i > 14) {
                        break;
                    }
                    chCarattere = stCarattereCalcolato[i];
                    stCarattere = chCarattere.ToString();

                    nAppo = stNumeri1.IndexOf(stCarattere) + 1;
                    nSomma += ((nAppo - 1) & Convert.ToInt32("0111111111111110", 2)) >> 1;
                    i += 1;
                } while (true);

                //Carattere di controllo
                nSomma = nSomma % cCaratteri.Length;
                // The remainder 0–25 picks the letter: a sum of 27 leaves 1 and gives B.
                stCarattereCalcolato += cCaratteri[Convert.ToInt32(nSomma)];

                //Verifica carattere di controllo
                var ecBase = IsValido_Testuale(stCarattereCalcolato);
                // IsValido_Testuale re-checks the built code with its own tables, and a built code
                // listed in CFErrati fails there too; Dato is set only when no Errore came back.
                oEC.AggiungiEsito(ecBase);
                if (!oEC.IsErrore) {
                    oEC.Dato = stCarattereCalcolato;
                }
            }
            return oEC;
        }


        //-------------------------------------------------------------------------
        public static CEsitoBase IsValido(string pCF, EsitoOperazione pEsitoSeNonValito = EsitoOperazione.Errore) {
            // Routes by IsNumeric. The numeric branch always uses Errore, so pEsitoSeNonValito
            // only affects the textual check.
            if (pCF.IsNumeric()) {
                return IsValido_Numerico(pCF, EsitoOperazione.Errore);
            } else {
                return IsValido_Testuale(pCF, pEsitoSeNonValito);
            }
        }

        /// <summary>
        /// Validates pCF with IsValido_Testuale, then recovers place, sex and birth date from a
        /// valid code. Dato always holds a CADE_CF_Scorporato, filled only as far as the steps
        /// succeed.
        /// </summary>
        public static CEsitoBase<CADE_CF_Scorporato> ScorporaCF_Personale(string pCF) {
            CEsitoBase<CADE_CF_Scorporato> oEC = new(EsitoOperazione.OK, "");
            oEC.Titolo = "Scorporo C.F. personale";
            oEC.Descrizione = pCF;

            CADE_CF_Scorporato oCF = new();
            oEC.Dato = oCF;
            var ecBase = IsValido_Testuale(pCF, EsitoOperazione.Errore);
            oEC.AggiungiEsito(ecBase);
            if (oEC.IsOK) {
                oCF.CF = pCF.Trim().ToUpper();
                // The parts are cut from the code with the omocodia letters (L = 0 ... V = 9) at the
                // digit positions 7, 8, 10, 11, 13, 14, 15 turned back into digits.
                string stCF = string.Concat(oCF.CF.Select((c, i) => i is 6 or 7 or 9 or 10 or 12 or 13 or 14 && !char.IsDigit(c) ? (char)('0' + LettereOmocodia.IndexOf(c)) : c));
                // Characters 12–15 form the place code looked up in the Istat data; if the lookup
                // fails, sex and date are left unset.
                var ecLuogo = Globale.App.Istat.TrovaLuogo(stCF.Substring(11, 4));
                oEC.AggiungiEsito(ecLuogo);
                if (oEC.IsOK) {
                    oCF.LuogoNascita = ecLuogo.Dato as CIstat_Luogo;
                    string stAnno = stCF.Substring(6, 2);
                    // Month letter to month number: C, third in the string, gives 3.
                    string stMeseCarattere = ("ABCDEHLMPRST".IndexOf(stCF[8]) + 1).ToString();
                    int nGiorno = Convert.ToInt32(stCF.Substring(9, 2));
                    // Days from 41 up mean female, so 45 gives day 5.
                    if (nGiorno >= 41) {
                        oCF.Sesso = Sesso.Femmina;
                        nGiorno -= 40;
                    } else {
                        oCF.Sesso = Sesso.Maschio;
                    }
                    // The date string is parsed in day/month/year form with the Italian culture,
                    // whatever the thread culture.
                    oCF.DataNascita = DateOnly.FromDateTime(Convert.ToDateTime(nGiorno.ToString() + "/" + stMeseCarattere + "/" + stAnno, System.Globalization.CultureInfo.GetCultureInfo("it-IT")));
                    // The culture's two-digit year rule picks the century; a year later than the
                    // current one is moved back 100 years.
                    if (oCF.DataNascita.Year > DateTime.Today.Year) {
                        oCF.DataNascita = oCF.DataNascita.AddYears(-100);
                    }
                    oEC.Dato = oCF;
                }
            }

            return oEC;
        }
    }
}
