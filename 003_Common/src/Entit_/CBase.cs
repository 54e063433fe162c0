using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime;
using System.Text.Json.Serialization;

using Common.Annotazioni;
using Common.Entità;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Istanza.Cache;
using Common.Validatori;
using Common.Varie;

namespace Common.Entità
{
    /// <summary>
    /// Base for every record: keeps an in-memory list of commits, locates the single parent
    /// property, builds display texts and runs similarity checks before saving.
    /// </summary>
    public class CBase : IValidatableObject
    {
        /// <summary>
        /// Asking the cache manager for this type's entry here means the entity cache is built the
        /// first time any instance of the type is created; both null checks let records be built
        /// before the application object exists.
        /// </summary>
        public CBase()
        {
            // Scateniamo l'inizializzazione della cache per l'entità se è l'entità stessa a essere generata per la prima volta
            if (Globale.App != null)
            {
                if (Globale.App.GestoreCache != null)
                {
                    Globale.App.GestoreCache.GetCacheEntità(this.GetType());
                }
            }

            // Called from the base constructor, so an override runs before the derived class
            // constructor body has set its own fields.
            OperazioniPostCostruzione();
        }

        /// <summary>
        /// Stores the code of the last rollback applied; a call to Ricarica with the same code does
        /// nothing, so a repeated rollback needs a new code.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public Guid CodiceAnnullamento { get; set; } = Guid.Empty;

        /// <summary>
        /// Kept in memory only: neither mapped to the database nor serialised, so the history is
        /// lost when the object is reloaded.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public List<CCommit> Commits = new List<CCommit>();

        public CCacheEntità GetCacheEntità()
        {
            return Globale.App.GestoreCache.GetCacheEntità(this.GetType());
        }

        /// <summary>
        /// Questo metodo viene eseguito sia dall'elemento che viene eseguito da EntityFramework in fase di caricamento dal database, sia quello che viene eseguito quando un oggetto viene creato in maniera diretta da codice.
        /// </summary>
        public virtual void OperazioniPostCostruzione()
        {
        }

        /// <summary>
        /// Il ricaricamento dell'oggetto consiste nell'eliminare i valori presenti nel pool a partire da quello specificato e quindi risalire al commit originaria dei valori correnti all'interno del pool, nei metodi da sovrascrivere indicati di seguito trovate anche il motivo per cui avviene questa cosa
        /// GetValoriPerCommit
        /// AggiungiCommit
        /// </summary>
        public virtual void Ricarica(Guid pCodiceAnnullamento, DateTime pDataOra, COpzioniRicaricaBase pOpzioni, bool pRipristinaValoriIniziali = false)
        {
            // Il codice viene generato in automatico nel caso in cui nessun codice sia stato passato
            if (pCodiceAnnullamento == Guid.Empty)
            {
                pCodiceAnnullamento = Guid.NewGuid();
            }

            // Non eseguiamo alcuna operazione nel caso in cui il codice che viene passato alla funzione sia uguale a quello che è il corrente della classe, nel caso in cui l'azione sia ripetuta è necessario utilizzare un codice diverso
            if (this.CodiceAnnullamento != pCodiceAnnullamento)
            {
                this.CodiceAnnullamento = pCodiceAnnullamento;

                DateTime vData = pDataOra;

                // Il commit in cui sono salvati i valori prima di quello effettivo, quello precedente, viene ricavato tramite la data, nondimeno per far questo bisogna tenere conto che può capitare che l'utente si renda conto dell'errore in ritardo quindi deve essere in grado di recuperare i valori persi
                CCommit vCommitPrecedente = this.GetUPrimoCommitPrimaDel(vData, false);
                // Values are only restored when the commit holds them; they must be the Dictionary
                // built by GetValoriPerCommit, because any other non-null type throws on the cast
                // below.
                if (vCommitPrecedente?.Valori != null)
                {
                    // La ricostruzione avviene tramite la riflessione e non in base ai tipi individuali, questo perché si suppone che di norma l'operazione venga eseguita nel caso in cui ci sia stato un errore da parte dell'utente e quindi per un campo singolo
                    foreach (var itValore in (System.Collections.Generic.Dictionary<string, Object>)vCommitPrecedente.Valori)
                    {
                        // Each saved value is written back by property name, so a property renamed
                        // or removed since the commit was taken makes this lookup fail.
                        this.GetPropertyEx(itValore.Key, out object vInutile).SetValue(this, itValore.Value);
                    }
                }

                // Siccome il commit che abbiamo utilizzato per escludere le proprietà più recenti fa riferimento a una data e ora di cui valori per pool e per database sono entrambi identici, assieme a tutte le informazioni, lo possiamo utilizzare per liberare il pool, al suo interno vengono eliminate tutte le informazioni prima di esso
                if (vCommitPrecedente != null)
                {
                    // Commits strictly later than the restored one are dropped; the restored
                    // commit itself stays, so rolling back again to the same moment finds it
                    // again.
                    this.RimuoviCommitDopoIl(vCommitPrecedente.Data);
                }
            }
        }

        public virtual string GetNomeProprietàPadre
        {
            get
            {
                return GetProprietàPadre()?.Name ?? "";
            }
        }

        /// <summary>
        /// A record is expected to have at most one parent property; with more, execution stops
        /// under the debugger and the first one found is used.
        /// </summary>
        public PropertyInfo GetProprietàPadre()
        {
            List<PropertyInfo> vProprietàPadri = new List<PropertyInfo>();

            foreach (var itProprietà in this.GetCacheEntità().Campi)
            {
                if (itProprietà.Proprietà.RappresentaIlPadre
                    (
                        itProprietà.CustomAttributes
                    )
                )
                {
                    vProprietàPadri.Add(itProprietà.Proprietà);
                }
            }

            if (vProprietàPadri.Count > 1)
            {
                Globale.App.StopIfDebugging();
            }

            return vProprietàPadri.FirstOrDefault();
        }

        /// <summary>
        /// Questa funzione restituisce il padre se esiste, altrimenti 'null'
        /// </summary>
        public T GetPadre<T>() where T : CBase
        {
            // Returns null when the type has no parent property, or when a parent property exists
            // but is empty or not of type T.
            PropertyInfo vProprietàPadre = GetProprietàPadre();
            return vProprietàPadre == null ? null : this.GetPropertyValue(vProprietàPadre.Name) as T;
        }

        public virtual string GetTestoEstesoPerComboListBox
        {
            get
            {
                return ToStringNoDebug;
            }
        }

        public virtual string GetTestoBrevePerComboListBox
        {
            get
            {
                return ToStringNoDebug;
            }
        }

        public virtual CConfermaOperazione_Eliminazione GetConfermaEliminazione()
        {
            CConfermaOperazione_Eliminazione vConferma = new CConfermaOperazione_Eliminazione();
            vConferma.TestoConferma = "Conferma eliminazione " + GetNomeClasse_Singolare;
            return vConferma;
        }
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        public virtual CCommit IstanziaCommit()
        {
            return new CCommit();
        }
        /// <summary>
        /// Questo metodo restituisce il primo commit che è stato salvato in data e ora precedenti a quelle passate come parametro
        /// </summary>
        public CCommit GetUPrimoCommitPrimaDel(DateTime pDataOra, bool pEliminato)
        {
            // Takes the latest commit at or before the given time with the given deleted flag. For
            // example, with commits at 10:00 and 10:05 and a time of 10:03, it returns 10:00.
            return
                this.Commits
                    .Where(c => c.Data <= pDataOra && c.Eliminato == pEliminato)
                    .OrderByDescending(c => c.Data)
                    .FirstOrDefault();
        }
        /// <summary>
        /// Questo metodo restituisce il primo commit che è stato salvato in data e ora posteriori a quelle passate come parametro
        /// </summary>
        public CCommit GetPrimoCommitDopoIl(DateTime pDataOra, bool pEliminato)
        {
            // Boundary is inclusive here too, so a commit stamped exactly at the given time is
            // returned by both this method and the previous one.
            return
                this.Commits
                    .Where(c => c.Data >= pDataOra && c.Eliminato == pEliminato)
                    .OrderBy(c => c.Data)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Questo metodo rimuove tutti i commit che sono stati salvati in data e ora posteriori a quelle passate come parametro
        /// </summary>
        public void RimuoviCommitDopoIl(DateTime pDataOra)
        {
            // Strictly greater: a commit with exactly the given time is kept.
            this.Commits.RemoveAll(x => x.Data > pDataOra);
        }

        public virtual IEnumerable<CCommit> GetCommitOrdinati()
        {
            return this.Commits.OrderBy(c => c.Data);
        }

        public virtual CCommit AggiungiCommit_Eliminato(COpzioniCommitBase pOpzioni)
        {
            return this.AggiungiCommit(DateTime.Now, true, this.GetValoriPerCommit(pOpzioni));
        }
        public virtual CCommit AggiungiCommit_Confermato(COpzioniCommitBase pOpzioni)
        {
            return this.AggiungiCommit(DateTime.Now, false, this.GetValoriPerCommit(pOpzioni));
        }
        /// <summary>
        /// Only properties with a setter are recorded, which matches what Ricarica can write back.
        /// Fields such as Commits are not captured, because GetProperties returns properties only.
        /// </summary>
        public virtual Object GetValoriPerCommit(COpzioniCommitBase pOpzioni)
        {
            Dictionary<string, object> vValori = new Dictionary<string, object>();

            PropertyInfo[] vProprietà = this.GetType().GetProperties();
            foreach (PropertyInfo itProprietà in vProprietà)
            {
                if (!itProprietà.IsSolaLettura())
                {
                    vValori.Add(itProprietà.Name, itProprietà.GetValue(this));
                }
            }

            return vValori;
        }

        public CBase GetPadre()
        {
            return GetPadre<CBase>();
        }

        public void SetPadre<T>(T pPadre) where T : CBase
        {
            // Throws if the type has no parent property.
            GetProprietàPadre().SetValue(this, pPadre);
        }

        public virtual CCommit AggiungiCommit(DateTime pData, bool pEliminato, object pValori)
        {
            CCommit vCommit = IstanziaCommit();

            vCommit.Data = pData;
            vCommit.Eliminato = pEliminato;
            vCommit.Valori = pValori;

            this.Commits.Add(vCommit);

            return vCommit;
        }

        /// <summary>
        /// Left as the reference hash while Equals in CBaseConCampi compares identifiers, so two
        /// equal objects can still fall into different buckets of a hash set or dictionary.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [JsonIgnore]
        public virtual string ToStringNoDebug
        {
            get
            {
                return TestoPerMetodoNonDefinito(MethodBase.GetCurrentMethod());
            }
        }

        public override string ToString()
        {
            // In debug the type name comes first, for example "CCliente - Rossi"; otherwise only
            // the display text is returned.
            return GetRiferimentoOggettoPerDebugging().Concatena(ToStringNoDebug, " - ");
        }

        public virtual string GetRiferimentoOggettoPerDebugging()
        {
            if (Globale.App.IsDebugging)
            {
                return GetType().Name;
            }
            return "";
        }
        public string TestoPerMetodoNonDefinito(MethodBase pMetodo)
        {
            return "*** definire " + pMetodo?.ToString() + " per il tipo " + GetType().Name + " ***";
        }

        public virtual String GetTestoAggiuntaFiglio()
        {
            return "Inserisci nuovo elemento collegato '" + this.ToStringNoDebug + "'";
        }

        public virtual CEsitoBase IsValido()
        {
            var vEsito = new CEsitoBase(EsitoOperazione.OK, "");
            vEsito.Titolo = "Verifica validità oggetto";
            return vEsito;
        }

        /// <summary>
        /// Con defaults si intendono se vanno utilizzati i valori di default del tipo oppure se sono da utilizzare i valori tipici del tipo oggetto, ad esempio, nel caso di una stringa, se il campo sia necessariamente null o se possa essere una stringa vuota.
        /// </summary>
        public virtual void Inizializza(COpzioniInizializzazioneBase pOpzioni, CBase pTemplate = null)
        {
            // Nulla da eseguire, da specializzare all'occorrenza nelle classi derivate
        }

        public virtual CEsitoBase CompletaOggetto(COpzioniValidazioneBase pOpzioni)
        {
            var vEsito = new CEsitoBase(EsitoOperazione.OK, "");
            vEsito.Titolo = "Completa oggetto";
            return vEsito;
        }

        public virtual CEsitoBase DopoSalva(COpzioniValidazioneBase pOpzioni)
        {
            var vEsito = new CEsitoBase(EsitoOperazione.OK, "");
            return vEsito;
        }

        /// <summary>
        /// Ricerca se ci sono altri oggetti sostanzialmente uguali a quello che viene validato, se ne vengono trovati l'operazione restituisce un errore.
        /// </summary>
        public CEsitoBase_Validazione ValidazioneElementiSimili(COpzioniValidazioneBase pOpzioni, object pParametro = null)
        {
            // The dynamic cast makes T the runtime type of the object, so the generic overrides in
            // derived classes are called for the actual entity type instead of CBase.
            return DoValidazioneElementiSimili((dynamic)this, pOpzioni, pParametro);
        }


        /// <summary>
        /// Questo metodo può essere sovrascritto (override) per restituire un sottoinsieme
        /// dell'elenco, esempio verificare la presenza di TipiPrezzi solo all'interno di uno
        /// specifico Listino oppure OrdineInvioMetodi solo all'interno dell'Anagrafica prevista,
        /// se non sovrascritto il metodo estrae sempre gli elementi "attivi" dell'intera tipologia.
        /// </summary>
        public virtual IQueryable<T> Somiglianza_ElementiInCuiCercare<T>(COpzioniValidazioneBase pOpzioni, object pParametro = null) where T : CBase
        {
            // With no override the search space is empty, so no duplicates are ever reported.
            return Enumerable.Empty<T>().AsQueryable();
        }

        /// <summary>
        /// Questo metodo è da utilizzare nel caso in cui paTrovati non sia vuoto.
        /// Questioni di interesse di un'utente potrebero essere le tal proprietà o il totale di oggetti simili, questo metodo viene utilizzato nella Somigliaria per inizializzare
        /// correttamente l'esito prodotto prima di aggiungere ulteriori dettagli sul tema.
        /// </summary>
        public virtual CEsitoBase Somiglianza_InizializzaEsitoConDuplicati<T>(List<T> pDuplicatiTrovati = null, EsitoOperazione pRisultato = EsitoOperazione.Errore) where T : CBase
        {
            // Throws if the list is null, even though it is declared optional. The overall result
            // ends up as pRisultato, and so does each duplicate listed under it.
            CEsitoBase vEsito = new CEsitoBase(EsitoOperazione.Errore, "");
            vEsito.Titolo = "Verifica presenza dati simili";
            vEsito.Descrizione = GetNomeClasse_Plurale + " - un elemento simile risulta già presente in archivio";
            vEsito.Dato = pDuplicatiTrovati;

            Globale.App.StopIfDebugging();

            foreach (var itValore in pDuplicatiTrovati)
            {
                CEsitoBase vEsitoPerOgnuno = new CEsitoBase(pRisultato, "");
                vEsitoPerOgnuno.Descrizione = itValore.ToStringQuandoDuplicato;
                vEsito.AggiungiEsito(vEsitoPerOgnuno);
            }

            vEsito.Risultato = pRisultato;

            return vEsito;
        }

        public List<T> GetListaFigliValidaOrdinata<T>(IQueryable<T> pElementi, T pPrototipo = null) where T : CBaseConCampi
        {
            return Globale.App.LINQ.GetListaValidaOrdinata(pElementi, pPrototipo);
        }

        /// <summary>
        /// Questo metodo può essere sovrascritto (override) per definire una descrizione dell'elemento che viene in rapporto alla validazione, per esempio nei
        /// casi di controllo di somiglianza in elementi in cui ci sono dei riferimenti ad altri elementi in un rapporto logico 1-molti può essere preferibile
        /// visualizzare l'elemento estero preso in considerazione, per esempio nella gestione delle matricole di una determinata commessa è preferibile
        /// visualizzare la commessa cui esse sono riferite piuttosto che una descrizione interna dell'entità Matricola, stessa cosa nel caso di Listini e
        /// Macchine, ogni Macchina può contenere diversi Listini ed è logico che quali i listini sono parte della macchina viene visualizzata.
        /// Quanto necessario è possibile fare uso del parametro pParametro passato alla funzione Somiglianza dove viene fatto uso di questa proprietà
        /// </summary>
        [JsonIgnore]
        public virtual string ToStringQuandoDuplicato
        {
            get
            {
                return ToStringNoDebug;
            }
        }

        /// <summary>
        /// da definire nelle classi ereditate (override) se si vuole tradurre il tipo in base alla lingua. Per esempio in italiano, francese, ecc.
        /// </summary>
        public virtual string GetNomeClasse_Singolare
        {
            get
            {
                return TestoPerMetodoNonDefinito(MethodBase.GetCurrentMethod());
            }
        }

        public virtual string GetNomeClasse_Plurale
        {
            get
            {
                return GetNomeClasse_Singolare;
            }
        }

        /// <summary>
        /// Returning null means no similarity check; returning the same query object unchanged is
        /// treated the same way by DoValidazioneElementiSimili.
        /// </summary>
        public virtual IQueryable<T> Somiglianza_ApplicaFiltri<T>(IQueryable<T> pQuery) where T : CBase
        {
            // Visto che è un sottoinsieme della query di partenza non è necessario eseguire un'altra estrazione dei dati tramite la AsQueryable, nell'eventualità in cui il controllo non fosse stato necessario non avremmo potuto restituire un valore valido poichè reso come null
            return null;
        }

        private CEsitoBase_Validazione DoValidazioneElementiSimili<T>(T pEntità, COpzioniValidazioneBase pOpzioni, object pParametro = null) where T: CBase
        {
            CEsitoBase_Validazione vEsito = new CEsitoBase_Validazione(this, EsitoOperazione.OK, "");
            vEsito.Titolo = "Ricerca elementi simili";

            IQueryable<T> vVisuale = pEntità.Somiglianza_ElementiInCuiCercare<T>(pOpzioni, pParametro);
            var vQueryConFiltri = pEntità.Somiglianza_ApplicaFiltri(vVisuale);

            // A filter that simply hands back its input would mark every record as a duplicate, so
            // that case is treated as "no filter".
            if (vQueryConFiltri == vVisuale)
            {
                vQueryConFiltri = null;
            }

            if (vQueryConFiltri != null)
            {
                List<T> vQuery = vQueryConFiltri.ToList();

                if (vQuery.Any())
                {
                    // In Somiglianza vengono considerati solo i record diversi dall'allocazione in memoria dell'oggetto originale.
                    vQuery = vQuery.Where(x => !(x.Equals(this))).ToList();

                    // The filters run a second time on the in-memory list; an override must
                    // therefore also work as LINQ to objects, and it must not return null here.
                    vQuery = pEntità.Somiglianza_ApplicaFiltri(vQuery.AsQueryable()).ToList();

                    if (vQuery.Any())
                    {
                        // Inizializziamo il risultato in modo da inserire le informazioni che ritiene opportune per inizializzare il risultato
                        CEsitoBase vEsitoDoppioni = pEntità.Somiglianza_InizializzaEsitoConDuplicati(vQuery);
                        vEsito.AggiungiEsito(vEsitoDoppioni);
                    }
                }
            }

            return vEsito;
        }

        /// <summary>
        /// Questo metodo può essere sovrascritto in classi ereditate per applicare filtri alla query di validità e ordinamento di impostazione predefinita.
        /// Ad esempio può essere utilizzato per applicare un filtro sulla Company nel caso in cui la classe in questione sia globale e contenga una proprietà Company.
        /// </summary>
        public virtual IQueryable<T> ValidiOrdinati_ApplicaFiltri<T>(IQueryable<T> pQuery) where T : CBase
        {
            return pQuery;
        }

        /// <summary>
        /// Questo metodo può essere sovrascritto in classi ereditate per definite un ordinamento di visualizzazione predefinito. Se restituisce null la funzione utilizzatrice utilizzerà un ordinamento diverso.
        /// </summary>
        public virtual IOrderedQueryable<T> ValidiOrdinati_ApplicaOrdinamenti<T>(IQueryable<T> pQuery) where T : CBase
        {
            // The plain query is cast to an ordered query, so this only works when the caller
            // already passes an ordered query.
            return (IOrderedQueryable<T>)pQuery;
        }
    }

    /// <summary>
    /// Adds an identifier, an active flag, an ordering value and a temporary identifier for records
    /// not yet saved.
    /// </summary>
    public class CBaseConCampi : CBase
    {
        // Contiene al suo interno il riferimento per il codice da utilizzare nei casi in cui il record che si sta utilizzando non sia stato ancora salvato.
        [NotMapped]
        [JsonIgnore]
        public Guid FakeGUID { get; set; } = Guid.Empty;
        /// <summary>
        /// Guid.Empty means the record has not been saved yet.
        /// </summary>
        [CNonValidabile]
        public Guid id { get; set; }
        /// <summary>
        /// La proprietà 'Attivo' indica quali sono gli elementi obsoleti e quali sono gli elementi attivi all'interno della base dati, in questo caso il valore di default deve essere
        /// 'true', poiché per definizione un elemento è obsoleto solo nel caso in cui un'utente esplicitamente decida che non debba più essere utilizzabile.
        /// </summary>
        [CNonValidabile]
        public bool Attivo { get; set; } = true;

        /// <summary>
        /// A value of -1 means no order has been assigned.
        /// </summary>
        [CNonValidabile]
        public Int32 Ordine { get; set; } = -1;

        [NotMapped]
        public Boolean Scartato { get; set; } = false;

        public virtual string SimboloObsoleto
        {
            get
            {
                return "#";
            }
        }

        public virtual string DicituraObsoleto
        {
            get
            {
                return "obsoleto";
            }
        }

        public CBaseConCampi()
        {
            // Each new instance gets its own temporary identifier, so unsaved records can still be
            // told apart by Equals.
            FakeGUID = Guid.NewGuid();
        }

        /// <summary>
        /// Restituisce true se l'id non è null, utile quando il Guid non è nullable.
        /// In alternativa alle funzioni GetPropertyValue e SetPropertyValue esteso è possibile estrarre l'id in questa maniera nei seguenti modi:
        /// var guid1 = (entità as CBaseConCampi)?.id;
        /// var guid2 = entità is CBaseConCampi cb? cb.id : new Guid?();
        /// </summary>
        public virtual bool IsIdValido()
        {
            return this.id != Guid.Empty;
        }

        public override string GetRiferimentoOggettoPerDebugging()
        {
            string vId = base.GetRiferimentoOggettoPerDebugging();
            if (!String.IsNullOrEmpty(vId))
            {
                if (this.id != Guid.Empty)
                {
                    vId = vId + " (id " + this.id.ToString() + ")";
                }
                if (!this.Attivo)
                {
                    vId = SimboloObsoleto.Concatena(vId, " ");
                }
            }
            return vId;
        }

        public override CEsitoBase IsValido()
        {
            var vEsito = base.IsValido();

            if (Scartato)
            {
                var vEsitoConflitto = new CEsitoBase(EsitoOperazione.Errore, "");
                vEsitoConflitto.Descrizione = "Scartato: \"Vero\"";
                // The discard is added to the outcome as an error.
                vEsito.AggiungiEsito(vEsitoConflitto);
            }

            return vEsito;
        }

        /// <summary>
        /// Two records are equal when they share the temporary identifier or the saved identifier.
        /// It returns false for null or for objects that are not records with fields.
        /// </summary>
        public override bool Equals(object pOggetto)
        {
            if (pOggetto is CBaseConCampi)
            {
                CBaseConCampi vOggetto = pOggetto as CBaseConCampi;
                if (this.FakeGUID != Guid.Empty && vOggetto.FakeGUID != Guid.Empty)
                {
                    if (this.FakeGUID.ToString() == vOggetto.FakeGUID.ToString())
                    {
                        return true;
                    }
                }
                if (this.id != Guid.Empty && vOggetto.id != Guid.Empty)
                {
                    if (this.id.ToString() == vOggetto.id.ToString())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override IQueryable<T> ValidiOrdinati_ApplicaFiltri<T>(IQueryable<T> pQuery)
        {
            var vQuery = base.ValidiOrdinati_ApplicaFiltri(pQuery);

            var vParametro = Expression.Parameter(typeof(T), "x");
            var vProprietà = Expression.TypeAs(vParametro, typeof(CBaseConCampi));
            // The filter is built as an expression tree so that a LINQ provider can translate "not
            // Scartato" into a query; the TypeAs lets it work for any T.
            var vEspressione = Expression.Lambda<Func<T, bool>>(Expression.Not(Expression.Property(vProprietà, typeof(CBaseConCampi).GetMethod("get_" + nameof(Scartato), new Type[] { }))), vParametro);

            vQuery = vQuery.Where(vEspressione);

            return vQuery;
        }

        public override IOrderedQueryable<T> ValidiOrdinati_ApplicaOrdinamenti<T>(IQueryable<T> pQuery)
        {
            // The ordering from the base class is discarded; records are always sorted by Ordine.
            base.ValidiOrdinati_ApplicaOrdinamenti(pQuery);

            var vVisuale = pQuery;

            var vParametro = Expression.Parameter(typeof(T), "x");
            var vProprietà = Expression.TypeAs(vParametro, typeof(CBaseConCampi));
            var vEspressione = Expression.Lambda<Func<T, int>>(Expression.Property(vProprietà, typeof(CBaseConCampi).GetMethod("get_" + nameof(Ordine), new Type[] { })), vParametro);

            return Queryable.OrderBy<T, Int32>(vVisuale, vEspressione);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// One saved snapshot of an entity's values, stamped with a time and marked as either deleted
    /// or confirmed.
    /// </summary>
    public class CCommit
    {
        public bool Eliminato { get; set; } = false;
        public DateTime Data = DateTime.MinValue;
        /// <summary>
        /// Starts as an empty object, not a dictionary, so a commit never filled in passes the null
        /// check in Ricarica but fails its cast.
        /// </summary>
        public Object Valori { get; set; } = new object();

        public override string ToString()
        {
            String vRiferimento = Data.ToString();
            if (this.Eliminato)
            {
                vRiferimento = vRiferimento + " *** eliminato ***";
            }
            if (this.Valori != null)
            {
                vRiferimento = vRiferimento + " (presenza di valori)";
            }
            else
            {
                vRiferimento = vRiferimento + " (oggetto valori)";
            }
            return vRiferimento;
        }
    }
}
