using System;
using System.Collections.Generic;
using System.Linq;
using Common.Contesto;
using Common.Entità;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Istanza;

namespace Common.Validatori
{
    /// <summary>
    /// Classe per segnalare esiti di operazioni particolari, in senso generico.
    /// Può contenere altre segnalazioni di sottoesiti.
    /// </summary>
    [Serializable]
    public class CEsitoBase : CBase
    {
        /// <summary>
        /// Titolo dell'esito, non usato al momento
        /// </summary>
        public string Titolo { get; set; } = "";

        /// <summary>
        /// Gruppo dell'esito. In pratica questo dato viene utilizzato per aggregare a livello di GUI gli errori.
        /// Nel caso di esiti strutturati su più livelli, devono avere il medesimo gruppo.
        /// </summary>
        public string Gruppo { get; set; } = "";

        /// <summary>
        /// Se impostato si include il riepilogo anche se è OK, a differenza solitamente in cui non si include se è OK
        /// </summary>
        public bool IncludiNelRiepilogoAncheSeOK { get; set; }

        /// <summary>
        /// Dato collegato all'esito
        /// </summary>
        public object Dato { get; set; }
        
        private string _descrizione;
        /// <summary>
        /// Descrizione dell'esito
        /// </summary>
        public string Descrizione
        {
            get => _descrizione;
            set
            {
                _descrizione = value;
            }
        }

        /// <summary>
        /// Altre informazioni da aggiungere alla descrizione
        /// </summary>
        public string DescrizioneAggiuntiva { get; set; } = "";

        /// <summary>
        /// Può contenere un identificativo numerico o di codice
        /// </summary>
        public string CodiceErrore { get; set; } = "";

        /// <summary>
        /// Intestazione colonna per descrizione errore
        /// </summary>
        public string ColumnHeader { get; set; } = "Informazioni";
        /// <summary>
        /// Larghezza colonna
        /// </summary>
        public int ColumnWidth { get; set; } = 100;

        /// <summary>
        /// Riferimento a dati in elaborazione ad esempio l'ID di un contratto mentre si conferma un'intera polizza
        /// </summary>
        public string RiferimentoValoreElaborato { get; set; }

        /// <summary>
        /// Elenco degli esiti
        /// </summary>
        public List<CEsitoBase> Esiti { get; set; } = new List<CEsitoBase>();
        private EsitoOperazione mRisultato;

        /// <summary>
        /// Padre dell'esito
        /// </summary>
        public CEsitoBase Padre { get; set; }

        /// <summary>
        /// Oggetto a cui è collegato l'esito, usato anche per la selezione nella griglia riepilogativa
        /// </summary>
        public CBase OggettoCollegato { get; set; }


        /// <summary>
        /// Crea un nuovo esito
        /// </summary>
        /// <param name="pRisultato">Risultato iniziale dell'esito</param>
        /// <param name="pDescrizione">Descrizione</param>
        public CEsitoBase(EsitoOperazione pRisultato = EsitoOperazione.ND, string pDescrizione = "")
        {
            // Padre is still null here, so the initial result does not propagate anywhere.
            AssegnaCampiPrincipali(pRisultato, pDescrizione);
        }

        public CEsitoBase(Exception pEccezione)
        {
            // An exception always produces an Errore outcome with the translated message.
            // DescrizioneAggiuntiva becomes null when there is no inner exception.
            AssegnaCampiPrincipali(EsitoOperazione.Errore, Globale.App.Errori.TraduciErrore(pEccezione.Message));
            DescrizioneAggiuntiva = pEccezione.InnerException?.Message;
        }

        private void AssegnaCampiPrincipali(EsitoOperazione pRisultato, string  pDescrizione)
        {
            Risultato = pRisultato;
            Descrizione = pDescrizione;
        }

        /// <summary>
        /// Risultato dell'operazione.
        /// </summary>
        public EsitoOperazione Risultato
        {
            get => mRisultato;
            // Every assignment is passed up to the parent through AssegnaRisultato. So a child
            // that worsens after it was added still raises the parent and, recursively, the whole
            // chain up to the root. The parent only ever worsens this way and never improves.
            set
            {
                mRisultato = value;
                if (Padre != null) Padre.AssegnaRisultato(value);
            }
        }

        /// <summary>
        /// Result name followed by the default text with its extra description, for example
        /// "Warning - Presenza di avvisi, verificare i dati".
        /// </summary>
        public override string ToStringNoDebug => Risultato.ToString().Concatena(GetTestoDefault(true), " - "); 

        /// <summary>
        /// Verifica se ci sono esiti (valore null se non presente, per cui si verifica con pRisultato is null)
        /// </summary>
        /// <param name="pEsito"></param>
        /// <returns></returns>
        public CEsitoBase? EsisteEsito(in CEsitoBase pEsito)
        {
            return null;
        }
        public void AssegnaRisultato(EsitoOperazione pRisultato, bool pForzaAssegnazione = false)
        {
            Risultato = ConfrontaEsito(Risultato, pRisultato, pForzaAssegnazione);
        }
        /// <summary>
        /// Severity merge used by every parent: it relies on the order of EsitoOperazione values,
        /// where a higher value means a worse outcome. ND is always replaced. For example, Warning
        /// followed by OK stays Warning, Warning followed by Errore becomes Errore, and with
        /// pForzaAssegnazione the new value replaces the current one even if it is milder.
        /// </summary>
        public static EsitoOperazione ConfrontaEsito(EsitoOperazione pRisultatoAttuale, EsitoOperazione pRisultatoDaAssegnare, bool pForzaAssegnazione = false)
        {
            if (pForzaAssegnazione ||
                pRisultatoAttuale == EsitoOperazione.ND ||
                pRisultatoDaAssegnare > pRisultatoAttuale)
            {
                return pRisultatoDaAssegnare;
            }

            return pRisultatoAttuale;
        }

        /// <summary>
        /// Trova tutti gli esiti anche di secondo livello ecc.
        /// </summary>
        public List<CEsitoBase> GetEsiti()
        {
            // Depth-first, pre-order traversal: each outcome comes before its own sub-outcomes,
            // then its siblings follow.
            List<CEsitoBase> lEsiti = new List<CEsitoBase>();
            foreach (CEsitoBase esito in Esiti)
            {
                lEsiti.Add(esito);
                lEsiti.AddRange(esito.GetEsiti());
            }
            return lEsiti;
        }

        /// <summary>
        /// Trova tutti gli esiti anche di secondo livello ecc. filtrando per tipologia di esito
        /// </summary>
        public List<T> GetEsiti<T>()
        {
            List<T> lEsiti = new List<T>();
            // Only outcomes of type T are descended into. The sub-outcomes of an outcome that is
            // not a T are not visited.
            foreach (T esito in Esiti.OfType<T>().ToList())
            {
                CEsitoBase esitoBase = esito as CEsitoBase;
                lEsiti.Add(esito);
                lEsiti.AddRange(esitoBase.GetEsiti<T>());
            }
            return lEsiti;
        }

        /// <summary>
        /// Ritorna il gruppo completo, che comprende quello dell'esito corrente e quello del padre
        /// </summary>
        /// <returns></returns>
        public string GetGruppoCompleto()
        {
            // The root's group comes first. For example, a parent with group "A" and a child with
            // group "B" give "A - B". Empty parts are joined by Concatena.
            string lGruppoCompleto = Gruppo;
            if (Padre != null)
            {
                lGruppoCompleto = Padre.GetGruppoCompleto().Concatena(lGruppoCompleto, " - ");
            }
            return lGruppoCompleto;
        }

        public void AggiungiEsiti(List<CEsitoBase> pEsiti = null, bool pIgnoraSeOK = true, int pInsertAt = -1)
        {
            int currentInsertAt = pInsertAt;

            // A null list adds nothing and leaves Risultato unchanged.
            if (pEsiti == null) return;

            foreach (CEsitoBase esito in pEsiti)
            {
                int countPrima = Esiti.Count;
                AggiungiEsito(esito, pIgnoraSeOK, currentInsertAt);
                // Consecutive insertions keep the order of the source list. For example, inserting
                // three outcomes at index 2 places them at 2, 3 and 4. When appending (-1), or when
                // the outcome was not listed, the index is not moved.
                if (currentInsertAt != -1 && Esiti.Count > countPrima)
                {
                    currentInsertAt++;
                }
            }
        }

        /// <summary>Controlla un esito (e gli eventuali sottoesiti) registrandolo; ritorna di ritorno l'esito stesso</summary>
        public CEsitoBase AggiungiEsito(in CEsitoBase pEsito = null, bool pIgnoraSeOK = true, int pInsertAt = -1)
        {
            CEsitoBase esito = pEsito;
            if (pEsito == null)
            {
                Globale.App.StopIfDebugging();
            }

            if (this == esito)
            {
                Globale.App.StopIfDebugging();
            }

            if (Padre == pEsito)
            {
                Globale.App.StopIfDebugging();
            }

            // Padre is set before the result is merged and before the outcome is listed, so later
            // changes to the child's Risultato keep reaching this object.
            esito.Padre = this;

            if (EsisteEsito(esito) == null)
            {
                // OK outcomes are normally left out of Esiti to keep summaries short. They are
                // listed only if pIgnoraSeOK is false or the child asks for it with
                // IncludiNelRiepilogoAncheSeOK.
                if (esito.Risultato != EsitoOperazione.OK ||
                    pIgnoraSeOK == false || 
                    esito.IncludiNelRiepilogoAncheSeOK)
                {
                    if (pInsertAt == -1)
                    {
                        Esiti.Add(esito);
                    }
                    else
                    {
                        // pInsertAt must be between 0 and Esiti.Count, otherwise List.Insert
                        // throws. The value -1 means append.
                        Esiti.Insert(pInsertAt, esito);
                    }
                }
                // The child's result is merged even when it is not listed. So an OK child still
                // turns an ND parent into OK.
                AssegnaRisultato(esito.Risultato);
            }
            return esito;
        }

        public string GetTesto(string? pSeparatoreEsiti = null, string? pSeparatoreDescrizioneAggiuntiva = null) {
            string testo = Descrizione;
            // An empty or null separator means that part is left out of the text entirely.
            if (!string.IsNullOrEmpty(pSeparatoreDescrizioneAggiuntiva))
            {
                testo = testo.Concatena(DescrizioneAggiuntiva, pSeparatoreDescrizioneAggiuntiva);
            }
            if (!string.IsNullOrEmpty(pSeparatoreEsiti))
            {
                string testoEsiti = GetTestoEsiti(true, pSeparatoreEsiti, pSeparatoreDescrizioneAggiuntiva);
                testo = testo.Concatena(testoEsiti, pSeparatoreEsiti);
            }
            return testo;
        }

        public string GetTestoEsiti(bool pAncheFigliDeiFigli, string pSeparatoreEsiti, string? pSeparatoreDescrizioneAggiuntiva = null) {
            string testo = "";
            foreach (CEsitoBase esito in Esiti) {
                // Child texts are built with GetTesto() without separators, so only each child's
                // Descrizione appears here. The reference value and the extra description follow
                // only when their separator is given.
                testo = testo.Concatena(esito.GetTesto(), pSeparatoreEsiti);
                if (!string.IsNullOrEmpty(pSeparatoreDescrizioneAggiuntiva))
                {
                    testo = testo.Concatena(esito.RiferimentoValoreElaborato, pSeparatoreDescrizioneAggiuntiva);
                    testo = testo.Concatena(esito.DescrizioneAggiuntiva, pSeparatoreDescrizioneAggiuntiva);
                }
                // With pAncheFigliDeiFigli, every level below is appended after its own parent, in
                // the same pre-order as GetEsiti.
                if (pAncheFigliDeiFigli)
                {
                    testo = testo.Concatena(esito.GetTestoEsiti(pAncheFigliDeiFigli,pSeparatoreEsiti, pSeparatoreDescrizioneAggiuntiva), pSeparatoreEsiti);
                }
            }
            return testo;
        }

        /// <summary>
        /// Rappresenta in modo sintetico il risultato in base all'EsitoOperazione.
        /// Se Descrizione impostata allora ritorna quella.
        /// Non rappresenta due livelli di Padre ad Esiti, ma solo quello del relativo CEsito.
        /// </summary>
        /// <returns></returns>
        public string GetTestoDefault(bool pIncludiDescrizioneAggiuntiva = false)
        {
            // A non-empty Descrizione always takes precedence over the standard text for the
            // result.
            string esito = Descrizione;
            if (string.IsNullOrEmpty(esito))
            {
                switch (Risultato)
                {
                    case EsitoOperazione.ND:
                        esito = "Nessuna valutazione effettuata";
                        break;
                    case EsitoOperazione.OK:
                        esito = "Successo";
                        break;
                    case EsitoOperazione.OK_Parziale:
                        esito = "Successo (anche se sono presenti anomalie da verificare)";
                        break;
                    case EsitoOperazione.Warning:
                        esito = "Presenza di avvisi, verificare i dati";
                        break;
                    case EsitoOperazione.WarningRed:
                        esito = "Presenza di avvisi gravi (possibili errori)";
                        break;
                    case EsitoOperazione.Errore:
                        esito = "Sono presenti errori bloccanti";
                        break;
                    // Reached only for values outside the named cases. The numeric code is kept in
                    // the text so the value can still be told apart.
                    default:
                        Globale.App.StopIfDebugging();
                        esito = "Risultato operazione: non previsto (codice " + Risultato + ")";
                        break;
                }
            }

            if (pIncludiDescrizioneAggiuntiva)
                esito = esito.Concatena(DescrizioneAggiuntiva, " - ");

            return esito;
        }

        /// <summary>
        /// <see cref="GetTestoDefault"/> ma mettendo solo un testo sintetico, utile ad esempio per gli esiti di controllo inseriti in griglia
        /// </summary>
        /// <returns></returns>
        public string GetTestoBreveDefault()
        {
            // Short labels for grid cells. Unlike GetTestoDefault, Descrizione is ignored here.
            switch (Risultato)
            {
                case EsitoOperazione.ND:
                    return "N.D.";
                case EsitoOperazione.OK:
                    return "OK";
                case EsitoOperazione.OK_Parziale:
                    return "OK (?)";
                case EsitoOperazione.Warning:
                    return "Nota";
                case EsitoOperazione.WarningRed:
                    return "!!!";
                case EsitoOperazione.Errore:
                    return "Errore";
                default:
                    Globale.App.StopIfDebugging();
                    return "*** (cod. " + Risultato + ")";
            }
        }

        public bool IsWarning => Risultato.IsWarning();
        public bool IsWarningConConferma => Risultato.IsWarningConConferma();
        public bool IsOK => Risultato.IsOK();
        public bool IsErrore => Risultato.IsErrore();
    }
    
    /// <summary>
    /// Esito con un dato strutturato di tipo T
    /// </summary>
    public class CEsitoBase<T> : CEsitoBase
    {
        public new T Dato
        {
            // The cast throws if the base Dato was set to an object that is not a T.
            get => (T) base.Dato;
            set => base.Dato = value;
        }
        public CEsitoBase(EsitoOperazione pRisultato = EsitoOperazione.ND, string pDescrizione = "") : base(pRisultato, pDescrizione) {
            // This stores default(T) so that, for a value type T, the getter unboxes a real value
            // instead of meeting null.
            base.Dato = default(T);
        }
    }

    public class CServiceProvider : IServiceProvider
    {
        public IContesto Contesto { get; set; }
        /// <summary>
        /// Only IContesto is resolved. Every other requested type yields null, as IServiceProvider
        /// allows.
        /// </summary>
        public object GetService(Type pTipo)
        {
            if (pTipo == typeof(IContesto))
            {
                return Contesto;
            }
            return null;
        }
    }
}
