/*
 * Loads Italian postal codes, municipalities and nations from CSV text (by default the embedded
 * resources Cap.csv, Comuni.csv and Nazioni.csv) and answers lookups on them. The CAP list and the
 * place list are built on first use through Lazy fields. Comuni, Nazioni and Province are cached
 * views derived from Luoghi, and the Invalida methods clear them so the next read rebuilds them.
 * Lookups report through CEsitoBase, putting the found object in Dato. TrovaLuogo sends a
 * cadastral code to TrovaComune (which wraps TrovaComuni) or to TrovaNazione. The static members
 * TrovaCAP and GetRandomCAP read the shared instance at App.Istat instead of this one.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using Common.Entità;
using System.Linq;
using System;
using Common.Validatori;
using Common.GestioneErrori;
using static Common.Istanza.Globale;
using Common.Estensioni;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Istat
{
    public class CIstat
    {
        /// <summary>
        /// Official CAPs, read from the embedded Cap.csv the first time CAP is read.
        /// </summary>
        private readonly System.Lazy<List<IIstatCAP>> _capUfficiali;
        /// <summary>
        /// Extra CAPs that CAP appends after the official ones.
        /// </summary>
        private readonly List<IIstatCAP> _capPersonalizzati = new();
        /// <summary>
        /// Every place, municipalities first and then nations, read from the embedded CSVs the
        /// first time Luoghi is read.
        /// </summary>
        private readonly System.Lazy<List<CIstat_Luogo>> _Luoghi;

        public CIstat()
        {
            // With the default Lazy mode, each loader runs at most once per instance, even when
            // several threads read the value at the same time.
            _capUfficiali = new Lazy<List<IIstatCAP>>(CaricaCapUfficiali);
            _Luoghi = new Lazy<List<CIstat_Luogo>>(CaricaListaLuoghi);
        }

        /// <summary>
        /// Builds a new list on every read, so changing the returned list never touches the
        /// sources, and repeated lookups (as in TrovaCAP) repeat the concatenation.
        /// </summary>
        public List<IIstatCAP> CAP => _capUfficiali.Value.Concat(_capPersonalizzati).ToList();
        /// <summary>
        /// The first read runs CaricaListaLuoghi(), which parses both embedded CSVs.
        /// </summary>
        public List<CIstat_Luogo> Luoghi => _Luoghi.Value;

        public const int LunghezzaCAP = 5;
        public const int LunghezzaSiglaProvincia = 2;
        /// <summary>
        /// Cached sorted province codes; null means Province rebuilds them from Comuni on its next
        /// read.
        /// </summary>
        private List<string> _province;

        private List<CIstat_Comune> _comuni;
        private List<CIstat_Nazione> _nazioni;

        private List<IIstatCAP> CaricaCapUfficiali()
        {
            List<string> lResult = App.GetListaDiStringheDaRisorsaIncorporata("Cap.csv", Assembly.GetExecutingAssembly(), true);

            return CaricaCapUfficiali(lResult);
        }

        /// <summary>
        /// Carica il file ISTAT dei CAP.
        /// </summary>
        public List<IIstatCAP> CaricaCapUfficiali(IEnumerable<string> pSorgenteDati)
        {
            List<IIstatCAP> lCap = new();

            if (pSorgenteDati is null)
            {
                return lCap;
            }

            // Blank lines are skipped; any other line must have at least four ';'-separated
            // fields, or indexing campi throws.
            foreach (string riga in pSorgenteDati)
            {
                if (string.IsNullOrWhiteSpace(riga))
                {
                    continue;
                }

                string[] campi = riga.Split(';');
                // IstanziaCAP and ImportaCAP are virtual, so a subclass can supply its own
                // IIstatCAP type and field mapping.
                IIstatCAP vCAP = IstanziaCAP();
                // The third field becomes the province and the fourth the CAP, both trimmed and
                // upper-cased: for example "x;y; mi ;20100" gives Provincia "MI" and CAP "20100".
                // The upper-casing is what lets GetRandomCAP compare against an upper-cased
                // province.
                ImportaCAP(vCAP, campi[2].Trim().ToUpper(), campi[3].Trim().ToUpper());
                lCap.Add(vCAP);
            }

            return lCap;
        }

        /// <summary>
        /// Carica il testo contenente i comuni italiani e quelli stranieri partendo dal file CSV presente nelle risorse.
        /// </summary>
        private List<CIstat_Luogo> CaricaListaLuoghi()
        {
            string lTestoComuni = App.GetTestoDaRisorsaIncorporata("Comuni.csv", Assembly.GetExecutingAssembly());
            string lTestoNazioni = App.GetTestoDaRisorsaIncorporata("Nazioni.csv", Assembly.GetExecutingAssembly());
            return CaricaListaLuoghi(lTestoComuni, lTestoNazioni);
        }
        /// <summary>
        /// Carica il testi contenente i dati dei comuni italiani e quelli stranieri partendo dai file CSV presenti nelle risorse.
        /// </summary>
        /// <remarks>
        /// L'homepage di riferimento per scaricare il file è: https://www.istat.it/it/archivio/6789
        /// </remarks>
        public List<CIstat_Luogo> CaricaListaLuoghi(string pTestoComuni, string pTestoNazioni)
        {
            List<CIstat_Luogo> lresult = new();
            // Clears the derived caches so that Comuni, Nazioni and Province are rebuilt from
            // Luoghi on their next read. The list returned here is a new list and is not stored in
            // _Luoghi.
            InvalidaComuni();
            InvalidaNazioni();
            InvalidaProvince();
            if (!string.IsNullOrWhiteSpace(pTestoComuni))
            {
                CCSV_Comuni lFileComuni = new()
                {
                    Intestazione = false
                };
                lFileComuni.Leggi(pTestoComuni);
                // Adds a blank municipality before the real rows to serve as a default entry. Its
                // empty CodiceCatastale is what GetListaLuoghi removes, and its empty
                // SiglaProvincia also shows up in Comuni and as an empty entry in Province.
                lresult.Add(CreaComune("", "", "", "", false, "", ""));
                foreach (CCSV_Comune riga in lFileComuni.Record)
                {
                    lresult.Add(CreaComune(riga.Denominazione.Valore,
                        riga.SiglaProvincia.Valore,
                        riga.Regione.Valore,
                        riga.CodiceCatastale.Valore,
                        riga.Cessato.Valore,
                        riga.NomeItaliano.Valore,
                        riga.NomeStraniero.Valore
                        ));
                }
            }

            if (!string.IsNullOrEmpty(pTestoNazioni))
            {
                // Aggiunge le nazioni
                CCSV_Nazioni lFileNazioni = new()
                {
                    Intestazione = false
                };
                lFileNazioni.Leggi(pTestoNazioni);
                // Adds a blank nation before the real rows. Its SiglaProvincia is still "EE" from
                // the constructor, and GetNazioneCasuale never returns it because IsCodiceValido
                // rejects its empty code.
                lresult.Add(CreaNazione("", "", "", "", "", "", false, ""));
                foreach (CCSV_Nazione riga in lFileNazioni.Record)
                {
                    lresult.Add(CreaNazione(riga.CodiceISO2.Valore,
                        riga.CodiceISO3.Valore,
                        riga.Denominazione.Valore,
                        riga.CodiceCatastale.Valore,
                        riga.Codice770.Valore,
                        riga.CodicePostalizzazione.Valore,
                        riga.Cessato.Valore,
                        riga.Suggerimento.Valore));
                }
            }

            return lresult;
        }

        public virtual IIstatCAP IstanziaCAP()
        {
            return new CIstat_CAP();
        }

        public virtual void ImportaCAP(IIstatCAP pICAP, string pProvincia, string pCAP)
        {
            pICAP.Provincia = pProvincia;
            pICAP.CAP = pCAP;
        }

        public List<CIstat_Luogo> GetListaLuoghi(string pProvincia = "", bool pRimuoviElementoVuoto = false)
        {
            // An empty pProvincia keeps every place; otherwise the code is compared ignoring case.
            // Passing "EE" therefore selects the nations.
            List<CIstat_Luogo> llista = Luoghi.Where(l => string.IsNullOrEmpty(pProvincia) || l.SiglaProvincia.Equals(pProvincia, StringComparison.OrdinalIgnoreCase)).ToList();
            if (pRimuoviElementoVuoto)
            {
                // Elimina l'elemento vuoto (usato come valore di default)
                llista.RemoveAll(x => x.CodiceCatastale == "");
            }

            return llista;
        }

        /// <summary>
        /// Rejects an empty code and, ignoring case, the placeholders "n.d" and "n.d."; any other
        /// text counts as valid.
        /// </summary>
        public static bool IsCodiceValido(string pCodice)
        {
            string pCodiceLower = pCodice.ToLower();
            if (string.IsNullOrEmpty(pCodiceLower) || pCodiceLower == "n.d" || pCodiceLower == "n.d.")
            {
                return false;
            }

            return true;
        }

        #region NAZIONI

        public static string Italia_CodiceISO2 { get { return "IT"; } }

        /// <summary>
        /// Draws municipalities at random until one passes the filter. With pEscludiCessati it
        /// needs at least one active municipality in Comuni, or the loop never ends.
        /// </summary>
        public CIstat_Comune GetComuneCasuale(Random? pRandom = null, bool pEscludiCessati = true)
        {
            Random random = (pRandom is not null) ? pRandom : new Random();
            CIstat_Comune lComuneRandom;
            do
            {
                lComuneRandom = Comuni[random.Next(0, Comuni.Count)];
            } while (pEscludiCessati && lComuneRandom.Cessato == true);

            return lComuneRandom;
        }

        /// <summary>
        /// Restituisce il codice della nazione italia.
        /// <para>Da usare quando serve il codice della nazione di residenza della persona.</para>
        /// </summary>
        public CIstat_Nazione GetItalia()
        {
            // Searches by ISO2 "IT" among active nations only. If no match is found, Dato is not
            // set, so the cast yields null.
            return TrovaNazione(Italia_CodiceISO2, "", "").Dato as CIstat_Nazione;
        }

        /// <summary>
        /// Restituisce una nazione a caso. Attenzione: La lista è incompleta; alcuni luoghi non sono presenti e quindi non possono essere restituiti.
        /// </summary>
        /// <param name="pRandom">Generatore di itnero casuale da usare</param>
        /// <param name="pEscludiItalia">TRUE se si vuole escludere l'italia</param>
        /// <param name="pSoloAttive">TRUE Se si vuole escludere le nazioni ormai cessate</param>
        public CIstat_Nazione GetNazioneCasuale(Random? pRandom = null, bool pEscludiItalia = true, bool pSoloAttive = true)
        {
            Random random = (pRandom is not null) ? pRandom : new Random();
            CIstat_Nazione lNazioneRandom;
            do
            {
                // Draws again while the nation has an invalid cadastral code (the blank default
                // among them), or is Italy and pEscludiItalia is set, or has ceased and
                // pSoloAttive is set.
                lNazioneRandom = Nazioni[random.Next(0, Nazioni.Count)];
            } while (!IsCodiceValido(lNazioneRandom.CodiceCatastale) || (pEscludiItalia && lNazioneRandom.CodiceISO2 == CIstat.Italia_CodiceISO2) || (pSoloAttive && lNazioneRandom.Cessato));

            return lNazioneRandom;
        }

        #endregion NAZIONI

        public static IIstatCAP GetRandomCAP(Random? pRandom = null, string? pProvincia = null)
        {
            Random lRandom = pRandom ?? new Random();

            // A static member has no instance, so it reads the shared instance's CAP list,
            // official and extra together.
            IEnumerable<IIstatCAP> lRisultati = Common.Istanza.Globale.App.Istat.CAP;

            if (!string.IsNullOrEmpty(pProvincia))
            {
                // Exact comparison against the upper-cased province: "mi" and "MI" both match CAPs
                // stored as "MI". An empty filtered list makes the indexing below throw.
                lRisultati = lRisultati.Where(x => x.Provincia == pProvincia.ToUpper());
            }

            List<IIstatCAP> lListaRisultati = lRisultati.ToList();
            return lListaRisultati[lRandom.Next(0, lListaRisultati.Count)];
        }

        public static void MergeFileNazioni(string pFileRisultato, string pFileNazioniAttuali, string pFileNazioniCessate, string pFileNazioniADE)
        {
            App.StopIfDebugging();
        }

        public static void MergeFileComuni(string pFileRisultato, string pFileComuniAttuali, string pFileComuniCessati)
        {
            App.StopIfDebugging();
        }

        /// <summary>
        /// Each call gets a new Guid, so two municipalities built from the same data still have
        /// different ids.
        /// </summary>
        public CIstat_Comune CreaComune(string pDenominazione, string pSiglaProvincia, string pRegione, string pCodiceCatastale, bool pCessato, string pNomeItaliano, string pNomeStraniero)
        {
            return new CIstat_Comune()
            {
                id = Guid.NewGuid(),
                SiglaProvincia = pSiglaProvincia,
                Denominazione = pDenominazione,
                Regione = pRegione,
                CodiceCatastale = pCodiceCatastale,
                Cessato = pCessato,
                NomeItaliano = pNomeItaliano,
                NomeStraniero = pNomeStraniero,
            };
        }

        public void InvalidaProvince()
        {
            _province = null;
        }

        /// <summary>
        /// Distinct upper-cased province codes of the municipalities, sorted. Nations ("EE") are
        /// never included, but the blank default municipality adds an empty entry, which sorts
        /// first.
        /// </summary>
        public List<string> Province
        {
            get
            {
                if (_province is null)
                {
                    _province = Comuni.Select(l => l.SiglaProvincia.ToUpper()).Distinct().OrderBy(s => s).ToList();
                }

                return _province;
            }
        }

        public void InvalidaComuni()
        {
            _comuni = null;
        }

        public List<CIstat_Comune> Comuni
        {
            get
            {
                if (_comuni is null)
                {
                    // Keeps only the municipality entries of Luoghi, in load order, blank default
                    // included.
                    _comuni = Luoghi.OfType<CIstat_Comune>().ToList();
                }

                return _comuni;
            }
        }

        public void InvalidaNazioni()
        {
            _nazioni = null;
        }

        public List<CIstat_Nazione> Nazioni
        {
            get
            {
                if (_nazioni is null)
                {
                    // Keeps only the nation entries of Luoghi, in load order, blank default
                    // included.
                    _nazioni = Luoghi.OfType<CIstat_Nazione>().ToList();
                }

                return _nazioni;
            }
        }

        /// <summary>
        /// Criteria are combined with AND and compared ignoring case through ToLower. ISO2 and ISO3
        /// are ignored when blank, while the fiscal-code criterion is ignored only when empty. With
        /// no criterion at all the result is an error. Example: TrovaNazione("it", "", "") filters
        /// on CodiceISO2 "it" and, by default, on active nations only.
        /// </summary>
        public CEsitoBase TrovaNazione(string pCodiceISO2, string pCodiceISO3, string pCodiceCF, bool pSoloAttuali = true)
        {
            CEsitoBase lRisultato = new(EsitoOperazione.OK, "");
            lRisultato.Titolo = "Ricerca nazione";
            string lDescrizione = "";
            IEnumerable<CIstat_Nazione> lCerca = Nazioni;
            if (!string.IsNullOrWhiteSpace(pCodiceISO2))
            {
                string lCodice = pCodiceISO2.ToLower();
                lDescrizione = lDescrizione.Concatena("Codice ISO2 = " + lCodice);
                lCerca = lCerca.Where(x => x.CodiceISO2.ToLower() == lCodice);
            }
            if (!string.IsNullOrWhiteSpace(pCodiceISO3))
            {
                string lCodice = pCodiceISO3.ToLower();
                lDescrizione = lDescrizione.Concatena("Codice ISO3 = " + lCodice);
                lCerca = lCerca.Where(x => x.CodiceISO3.ToLower() == lCodice);
            }
            if (!string.IsNullOrEmpty(pCodiceCF))
            {
                string lCodice = pCodiceCF.ToLower();
                lDescrizione = lDescrizione.Concatena("Codice C.F. = " + lCodice);
                lCerca = lCerca.Where(x => x.CodiceCatastale.ToLower() == lCodice);
            }

            // Checked before the "active only" clause is added, so that clause alone never counts
            // as a search criterion.
            if (lDescrizione == "")
            {
                lRisultato.Risultato = EsitoOperazione.Errore;
                lRisultato.DescrizioneAggiuntiva = "Non sono stati impostati i criteri di ricerca";
                return lRisultato;
            }

            if (pSoloAttuali)
            {
                lDescrizione = lDescrizione.Concatena("Solo attuali = SI");
                lCerca = lCerca.Where(x => !x.Cessato);
            }

            lRisultato.Descrizione = lDescrizione;
            // Runs the deferred query once and takes the first match in Nazioni order.
            CIstat_Nazione? lTarget = lCerca.FirstOrDefault();

            if (lTarget is not null)
            {
                lRisultato.DescrizioneAggiuntiva = lTarget.ToString();
                lRisultato.Dato = lTarget;
                if (lTarget.Cessato)
                {
                    // Only a ceased nation gets its Suggerimento appended, which can happen when
                    // pSoloAttuali is false.
                    lRisultato.DescrizioneAggiuntiva += " (" + lTarget.Suggerimento + ")";
                }
            }
            else
            {
                lRisultato.Risultato = EsitoOperazione.Errore;
            }

            return lRisultato;
        }

        public CEsitoBase GetNazione(string pCodiceCatastale)
        {
            var lRisultato = TrovaLuogo(pCodiceCatastale);
            // For a municipality, Dato is replaced by Italy while DescrizioneAggiuntiva still
            // describes the municipality. For a foreign code, Dato is already the nation.
            if (!lRisultato.IsErrore && lRisultato.Dato as CIstat_Luogo is CIstat_Comune)
            {
                lRisultato.Dato = GetItalia(); // Se il comune è italiano, per definizione il luogo di nascita è in Italia
            }
            return lRisultato;
        }

        /// <summary>
        /// Restituisce TRUE se il luogo è nel territorio italiano. False altrimenti.
        /// </summary>
        /// <param name="pCodiceCatastale"></param>
        /// <returns></returns>
        public static bool IsCodiceCatastaleLuogoItaliano(string pCodiceCatastale)
        {
            // Only a code starting with "Z" (after upper-casing and trimming) is treated as
            // foreign; for example " z123" gives false and "H501" gives true. A null code throws.
            return !pCodiceCatastale.ToUpper().Trim().StartsWith("Z");
        }

        public CEsitoBase TrovaLuogo(string pCodiceCatastale)
        {
            CEsitoBase lRisultato = new(EsitoOperazione.OK, "");
            lRisultato.Titolo = "Trova luogo (ISTAT)";
            lRisultato.Descrizione = "Codice: " + pCodiceCatastale;

            // An empty code is rejected here. Otherwise the result built above is replaced
            // entirely by the result of the sub-search.
            if (string.IsNullOrEmpty(pCodiceCatastale))
            {
                lRisultato.Risultato = EsitoOperazione.Errore;
                lRisultato.DescrizioneAggiuntiva = "Non è stato indicato il codice del luogo";
                return lRisultato;
            }

            // Recupera la nazione per vedere se il codice comune è straniero o comunale
            if (IsCodiceCatastaleLuogoItaliano(pCodiceCatastale))
            {
                // E' un comune italiano
                lRisultato = TrovaComune("", "", pCodiceCatastale, false);
            }
            else
            {
                // E' un comune estero
                lRisultato = TrovaNazione("", "", pCodiceCatastale, false);
            }

            return lRisultato;
        }

        /// <summary>
        /// Each criterion is applied only when given, and all of them are combined with AND. The
        /// name matches Denominazione, NomeItaliano or NomeStraniero ignoring case. On success Dato
        /// is always a List&lt;CIstat_Comune&gt;, which may be empty while the result is still OK.
        /// </summary>
        public CEsitoBase TrovaComuni(string pNome, string pProvincia, string pCodiceCatastale, bool pSoloAttuali)
        {
            CEsitoBase lRisultato = new(EsitoOperazione.OK, "");
            lRisultato.Titolo = "Ricerca comuni";
            string lDescrizione = "";
            IEnumerable<CIstat_Comune> lCerca = Comuni;
            if (!string.IsNullOrEmpty(pNome))
            {
                string lCodice = pNome.ToLower();
                lDescrizione = lDescrizione.Concatena("Nome = " + lCodice);
                // Each block declares its own lCodice, so every deferred Where captures its own
                // value.
                lCerca = lCerca.Where(x => x.Denominazione.ToLower() == lCodice || x.NomeItaliano.ToLower() == lCodice || x.NomeStraniero.ToLower() == lCodice);
            }
            if (!string.IsNullOrWhiteSpace(pProvincia))
            {
                string lCodice = pProvincia.ToLower();
                lDescrizione = lDescrizione.Concatena("Prov. = " + lCodice);
                lCerca = lCerca.Where(x => x.SiglaProvincia.ToLower() == lCodice);
            }
            if (!string.IsNullOrEmpty(pCodiceCatastale))
            {
                string lCodice = pCodiceCatastale.ToLower();
                lDescrizione = lDescrizione.Concatena("Codice = " + lCodice);
                lCerca = lCerca.Where(x => x.CodiceCatastale.ToLower() == lCodice);
            }

            // Same rule as in TrovaNazione: at least one criterion is required, and pSoloAttuali
            // does not count as one.
            if (lDescrizione == "")
            {
                lRisultato.Risultato = EsitoOperazione.Errore;
                lRisultato.DescrizioneAggiuntiva = "Non sono stati impostati i criteri di ricerca";
                return lRisultato;
            }

            if (pSoloAttuali)
            {
                lDescrizione = lDescrizione.Concatena("Solo attuali = SI");
                lCerca = lCerca.Where(x => !x.Cessato);
            }

            lRisultato.Descrizione = lDescrizione;
            lRisultato.Dato = lCerca.ToList();
            return lRisultato;
        }

        /// <summary>
        /// Turns TrovaComuni's list into a single answer. No match is an error; exactly one match
        /// puts that municipality in Dato; more than one is an error with one Warning child per
        /// candidate, while Dato keeps the whole list. Example: a name shared by two municipalities
        /// in different provinces, with no province given, gives "Sono presenti 2 comuni
        /// duplicati".
        /// </summary>
        public CEsitoBase TrovaComune(string pNome, string pProvincia, string pCodiceCatastale, bool pSoloAttivi)
        {
            CEsitoBase lRisultato = TrovaComuni(pNome, pProvincia, pCodiceCatastale, pSoloAttivi);
            if (lRisultato.IsOK)
            {
                // TrovaComuni always leaves a List<CIstat_Comune> in Dato when it is OK, so this
                // cast does not produce null here.
                List<CIstat_Comune> lListaTrovati = lRisultato.Dato as List<CIstat_Comune>;
                if (lListaTrovati.Count == 0)
                {
                    lRisultato.Risultato = EsitoOperazione.Errore;
                    lRisultato.DescrizioneAggiuntiva = "Comune non trovato";
                }
                else if (lListaTrovati.Count == 1)
                {
                    lRisultato.DescrizioneAggiuntiva = lListaTrovati[0].ToString();
                    lRisultato.Dato = lListaTrovati[0];
                }
                else
                {
                    lRisultato.Risultato = EsitoOperazione.Errore;
                    lRisultato.DescrizioneAggiuntiva = "Sono presenti " + lListaTrovati.Count.ToString() + " comuni duplicati";
                    foreach (CIstat_Comune item in lListaTrovati)
                    {
                        CEsitoBase lDettagli = new(EsitoOperazione.Warning, "");
                        lDettagli.Gruppo = "Ambiguità nei risultato";
                        lDettagli.Descrizione = item.ToString();
                        lRisultato.AggiungiEsito(lDettagli);
                    }
                }
            }

            return lRisultato;
        }

        /// <summary>
        /// Restituisce TRUE se il CAP è valido. FALSE se non lo è.
        /// </summary>
        public static CEsitoBase CAP_IsValido(string pCAP, EsitoOperazione pEsitoSeNonValido = EsitoOperazione.Errore)
        {
            // Format checks come first: the CAP must be non-empty, digits only and exactly
            // LunghezzaCAP long, so for example "2010" fails. Only pEsitoSeNonValido sets the
            // outcome of a format failure.
            CEsitoBase lRisultato = new(EsitoOperazione.OK, "");
            lRisultato.Titolo = "Validazione CAP";
            if (string.IsNullOrEmpty(pCAP) || !pCAP.IsOnlyDigit() || pCAP.Length != CIstat.LunghezzaCAP)
            {
                lRisultato.Descrizione = "Il valore 'CAP' deve essere formato solo da numeri e deve essere lungo " + CIstat.LunghezzaCAP.ToString() + " caratteri";
                lRisultato.Risultato = pEsitoSeNonValido;
                return lRisultato;
            }

            // A well-formed CAP is then looked up in the shared list. That outcome is attached as
            // a child result whose failure level is always Errore, whatever pEsitoSeNonValido is.
            lRisultato.AggiungiEsito(TrovaCAP(pCAP, EsitoOperazione.Errore));
            return lRisultato;
        }

        public CEsitoBase SiglaProvinciaItaliana_IsValida(string pSigla, EsitoOperazione pEsitoSeNonValido = EsitoOperazione.Errore)
        {
            CEsitoBase lRisultato = new(EsitoOperazione.OK, "");
            lRisultato.Titolo = "Validazione sigla provincia italiana";
            // The length is checked on the raw text while the lookup uses the trimmed, upper-cased
            // text. So " mi" gets the length message but can still be found as "MI", and a bad
            // input can collect both messages.
            if (pSigla.Length != CIstat.LunghezzaSiglaProvincia)
            {
                lRisultato.AggiungiEsito(new(pEsitoSeNonValido, $"La sigla provincia deve essere lunga {CIstat.LunghezzaSiglaProvincia} caratteri."));
            }
            string lSigla = pSigla.ToUpper().Trim();

            // On a list of strings FirstOrDefault returns null when nothing matches, which means
            // the code is not among Province.
            if (Province.FirstOrDefault(x => x == lSigla) is null)
            {
                lRisultato.AggiungiEsito(new(pEsitoSeNonValido, "La sigla della provincia non è valida."));
            }
            return lRisultato;
        }

        /// <summary>
        /// Restituisce TRUE se il nome della nazione è italia. FALSE se la nazione non è italia.
        /// </summary>
        public virtual bool IsItalia(string pNazione)
        {
            // Se c'è stringa vuota, viene considerato italia
            if (string.IsNullOrWhiteSpace(pNazione))
            {
                // Blank input counts as Italy. Otherwise the trimmed, upper-cased text must equal
                // one of the five accepted spellings.
                return true;
            }

            string lNazione = pNazione.Trim().ToUpper();
            return (lNazione == "ITALIA" || lNazione == "IT" || lNazione == "I" || lNazione == "ITA" || lNazione == "ITALY");
        }

        /// <summary>
        /// Verifica se un CAP è presente nella lista.
        /// 
        /// Per la validazione di tipo EsitoBase bisogna analizzare il valore 'Dato'.
        /// </summary>
        public static CEsitoBase TrovaCAP(string pCAP, EsitoOperazione pEsitoSeNonValido = EsitoOperazione.Errore)
        {
            CEsitoBase lRisultato = new(EsitoOperazione.OK, "");
            lRisultato.Titolo = "Verifica CAP";
            if (string.IsNullOrEmpty(pCAP))
            {
                lRisultato.Risultato = pEsitoSeNonValido;
                lRisultato.Descrizione = "CAP non valido";
            }

            // Checked so that an empty CAP skips the lookup, unless pEsitoSeNonValido is itself
            // OK.
            if (lRisultato.IsOK)
            {
                // Usa l'istanza globale dato che la funzione è statica.
                var lResult = Common.Istanza.Globale.App.Istat.CAP.Where(x => x.CAP == pCAP).FirstOrDefault();
                if (lResult is not null)
                {
                    lRisultato.Dato = lResult;
                }
                else
                {
                    lRisultato.Risultato = pEsitoSeNonValido;
                    lRisultato.Descrizione = "CAP non trovato";
                }
            }
            return lRisultato;
        }

        /// <summary>
        /// Builds a nation; its SiglaProvincia stays at "EE" as set by the constructor.
        /// </summary>
        private static CIstat_Nazione CreaNazione(string pISO02, string pISO3, string pDenominazione, string pCodiceCatastale, string pCodice770, string pCodicePostalizzazione, bool pCessato, string pSuggerimento)
        {
            return new CIstat_Nazione()
            {
                CodiceISO2 = pISO02,
                CodiceISO3 = pISO3,
                Denominazione = pDenominazione,
                CodiceCatastale = pCodiceCatastale,
                Codice770 = pCodice770,
                CodicePostalizzazione = pCodicePostalizzazione,
                Cessato = pCessato,
                Suggerimento = pSuggerimento
            };
        }
    }

    public class CIstat_Luogo : Common.Entità.CBaseConCampi
    {
        public bool Cessato { get; set; }
        public string NomeCompleto
        {
            get
            {
                // Adds the cadastral code and the province code, each in parentheses, after
                // Denominazione through Concatena with " - " as the separator argument, and leaves
                // out each one that is empty.
                string lresult = !string.IsNullOrEmpty(CodiceCatastale) ? "(" + CodiceCatastale + ")" : "";
                lresult = Denominazione.Concatena(lresult, " - ");
                string lSigla = !string.IsNullOrEmpty(SiglaProvincia) ? "(" + SiglaProvincia + ")" : "";
                lresult = lresult.Concatena(lSigla, " - ");
                return lresult;
            }
        }

        public string GetDenominazioneConProvincia
        {
            get
            {
                string lresult = Denominazione;
                if (!string.IsNullOrEmpty(SiglaProvincia))
                {
                    // Appends the province code in parentheses with a space separator argument,
                    // only when the code is present.
                    lresult = lresult.Concatena("(" + SiglaProvincia + ")", " ");
                }

                return lresult;
            }
        }

        public string Denominazione { get; set; } = "";
        public string CodiceCatastale { get; set; } = "";
        public string SiglaProvincia { get; set; } = "";
        public string Suggerimento { get; set; } = "";

        public override string ToString()
        {
            return Denominazione;
        }
    }

    public class CIstat_Province_Item : Common.Entità.CBaseConCampi
    {
        public string SiglaProvincia { get; set; } = "";
    }

    public class CIstat_Comune : CIstat_Luogo
    {
        public string NomeStraniero { get; set; } = "";
        public string NomeItaliano { get; set; } = "";
        public string Regione { get; set; } = "";

        public override string ToStringNoDebug
        {
            get
            {
                string lresult = Denominazione;
                if (!string.IsNullOrEmpty(SiglaProvincia))
                {
                    // Plain concatenation: "Milano" with "MI" becomes "Milano (MI)", and without a
                    // province only the name is kept.
                    lresult = lresult + " (" + SiglaProvincia + ")";
                }

                return lresult;
            }
        }
    }

    public class CIstat_Nazione : CIstat_Luogo
    {
        public CIstat_Nazione()
        {
            // Every nation gets province code "EE". That lets GetListaLuoghi("EE") select the
            // nations, and keeps nations out of Province, which is built from Comuni only.
            SiglaProvincia = "EE";
        }
        public string CodiceISO2 { get; set; } = "";
        public string CodiceISO3 { get; set; } = "";
        public string Codice770 { get; set; } = "";
        public string CodicePostalizzazione { get; set; } = "";

        public override string ToString()
        {
            return Denominazione;
        }
    }

    /// <summary>
    /// The IIstatCAP type that IstanziaCAP creates unless a subclass overrides it.
    /// </summary>
    public class CIstat_CAP : Common.Entità.CBase, IIstatCAP
    {
        public string CAP { get; set; } = "";
        public string Provincia { get; set; } = "";
    }
}
