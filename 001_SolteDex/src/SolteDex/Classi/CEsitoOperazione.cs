/*
 * Records the outcome of an operation as a tree. The root holds a severity, an error code and a
 * description, plus a flat list of per-subject outcomes and a list of nested sub-results of the
 * same type. Adding a subject or a sub-result can raise the root severity through the enum's
 * numeric order but never lowers it, while the AssegnaEsito methods overwrite it outright. Every
 * constructor resets the static id counter of CEsitoSoggetto, so subject ids restart at 1 after
 * each new result is built. GetTestoCompleto walks the tree recursively to build a text report,
 * ordering each level by creation time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace SolteDex.Classi;

/// <summary>
/// Classe che contiene l'esito di un'operazione
/// </summary>
public class CEsitoOperazione
{
    /// <summary>
    /// Set to DateTime.Now by every constructor; GetTestoCompleto uses it to order sibling
    /// sub-results and subjects.
    /// </summary>
    public DateTime DataOraCreazione { get; set; }

    /// <summary>
    /// Contiene l'esito di un'operazione
    /// </summary>
    public EsitoOperazioneEnum esito { get; set; }

    /// <summary>
    /// Contiene il codice di errore dell'operazione
    /// </summary>
    public TipoErroreEnum codiceErrore { get; set; }

    /// <summary>
    /// Contiene il descrizione di errore dell'operazione
    /// </summary>
    public string descrizione { get; set; } = string.Empty;

    /// <summary>
    /// Contiene la lista di esiti dei singoli soggetti coinvolti nell'operazione che il chiamante può usare a suo piacimento
    /// </summary>
    public List<CEsitoSoggetto> listaEsitiSoggetti { get; set; } = new List<CEsitoSoggetto>();

    /// <summary>
    /// Indica se il chiamante di una funzione deve interrompere la sua esecuzione perchè è stato ritornato un esito di errore.
    /// </summary>
    public bool Interrompi { get; set; } = false;

    public string identificativo { get; set; } = string.Empty;

    public string titolo { get; set; } = string.Empty;

    /// <summary>
    /// Nested results: GetTestoCompleto renders each one recursively, and each can raise this
    /// result's severity when added through AggiungiSottoEsito.
    /// </summary>
    public List<CEsitoOperazione> listaSottoEsiti { get; set; } = new List<CEsitoOperazione>();

    /// <summary>
    /// Untyped payload; CEsitoOperazione&lt;T&gt; hides it with a typed property of the same name.
    /// </summary>
    public object datoAggiuntivo { get; set; } = null;

    public string fileProdotto { get; set; } = "";

    public System.Drawing.Image icona { get; set; }

    /// <summary>
    /// Costruttore
    /// </summary>
    public CEsitoOperazione(EsitoOperazioneEnum pEsito, TipoErroreEnum pCodice, string pDescrizione)
    {
        esito = pEsito;
        codiceErrore = pCodice;
        descrizione = pDescrizione;
        DataOraCreazione = DateTime.Now;
        // Resets the shared static counter, so subjects created from here on get ids starting
        // again at 1; ids are unique only among subjects created since the most recent result was
        // constructed.
        CEsitoSoggetto.ResetIdCounter();
    }

    public CEsitoOperazione(EsitoOperazioneEnum pEsito) : this(pEsito, TipoErroreEnum.nonDefinito, "")
    {
    }

    public CEsitoOperazione(EsitoOperazioneEnum pEsito, TipoErroreEnum pCodice) : this(pEsito, pCodice, "")
    {
    }

    /// <summary>
    /// Costruttore
    /// </summary>
    public CEsitoOperazione(EsitoOperazioneEnum pEsito, string pDescrizione)
    {
        esito = pEsito;
        codiceErrore = TipoErroreEnum.nonDefinito;
        descrizione = pDescrizione;
        DataOraCreazione = DateTime.Now;
        CEsitoSoggetto.ResetIdCounter();
    }

    /// <summary>
    /// Costruttore
    /// </summary>
    public CEsitoOperazione(string pTitolo, EsitoOperazioneEnum pEsito = EsitoOperazioneEnum.ok, TipoErroreEnum pCodice = TipoErroreEnum.nonDefinito, string pDescrizione = "")
    {
        titolo = pTitolo;
        esito = pEsito;
        codiceErrore = pCodice;
        descrizione = pDescrizione;
        DataOraCreazione = DateTime.Now;
        CEsitoSoggetto.ResetIdCounter();
    }

    /// <summary>
    /// Costruttore
    /// </summary>
    public CEsitoOperazione()
    {
        esito = EsitoOperazioneEnum.nonDefinito;
        DataOraCreazione = DateTime.Now;
        CEsitoSoggetto.ResetIdCounter();
    }

    public CEsitoOperazione AssegnaEsitoDaAltraOperazione(CEsitoOperazione pEsitoSorgente)
    {
        // Keeps the more severe of the two outcomes by numeric enum order, while the code and
        // description below are copied unconditionally, even when the source is less severe.
        esito = pEsitoSorgente.esito > esito ? pEsitoSorgente.esito : esito;
        codiceErrore = pEsitoSorgente.codiceErrore;
        descrizione = pEsitoSorgente.descrizione;
        // Iterates over a ToList snapshot, so the call does not fail with a modified-collection
        // exception when the source is this same object. The items are added by reference, so both
        // results then share the same subject objects.
        foreach (var item in pEsitoSorgente.listaEsitiSoggetti.ToList())
        {
            listaEsitiSoggetti.Add(item);
        }
        foreach (var item in pEsitoSorgente.listaSottoEsiti.ToList())
        {
            listaSottoEsiti.Add(item);
        }
        return this;
    }

    /// <summary>
    /// Merges only the two lists from pEsito, by reference; the severity, code and description of
    /// this result stay unchanged.
    /// </summary>
    public void AssegnaSottoEsiti(CEsitoOperazione pEsito)
    {
        foreach (var item in pEsito.listaEsitiSoggetti.ToList())
        {
            listaEsitiSoggetti.Add(item);
        }
        foreach (var item in pEsito.listaSottoEsiti.ToList())
        {
            listaSottoEsiti.Add(item);
        }
    }

    /// <summary>
    /// Assegna l'esito passato
    /// </summary>
    public CEsitoOperazione AssegnaEsito(EsitoOperazioneEnum pEsito, TipoErroreEnum pCodice, string pDescrizione, string pTitolo = "")
    {
        esito = pEsito;
        codiceErrore = pCodice;
        descrizione = pDescrizione;
        // The title is overwritten too, so omitting pTitolo clears any title set earlier.
        titolo = pTitolo;
        return this;
    }

    /// <summary>
    /// Assegna l'esito passato
    /// </summary>
    public CEsitoOperazione AssegnaEsito(EsitoOperazioneEnum pEsito, string pDescrizione, string pTitolo = "")
    {
        esito = pEsito;
        codiceErrore = TipoErroreEnum.nonDefinito;
        descrizione = pDescrizione;
        titolo = pTitolo;
        return this;
    }

    /// <summary>
    /// Forces error severity and the unexpected-error code. The description embeds the exception
    /// message and stack trace, prefixed by the title when one is given; the title is replaced even
    /// when empty.
    /// </summary>
    public void AssegnaEsitoDaEccezione(Exception pEccezione, string pTitolo = "")
    {
        esito = EsitoOperazioneEnum.errore;
        codiceErrore = TipoErroreEnum.erroreImprevisto;
        titolo = pTitolo;
        if (!String.IsNullOrEmpty(titolo))
            descrizione = $"Errore imprevisto durante operazione {titolo}: {pEccezione.Message} {pEccezione.StackTrace}";
        else
            descrizione = $"Errore imprevisto: {pEccezione.Message} {pEccezione.StackTrace}";
    }

    /// <summary>
    /// The global result is raised only when the subject is more severe, never lowered; pass false
    /// to record a subject without affecting it. The subject is always added, which is what
    /// pForzaInserimento asks for.
    /// </summary>
    public CEsitoSoggetto AggiungiEsitoSoggetto(string pIdentificativoSoggetto, EsitoOperazioneEnum pEsito, TipoErroreEnum pCodice, string pDescrizione, bool pModificaEsitoGlobale = true
        ,string pPercorsoFile = "", OperazioneSuFileEnum pOperazioneSuFile = OperazioneSuFileEnum.Apri, bool pForzaInserimento = false)
    {
        // The new subject takes the next id from the shared counter and is returned, so the caller
        // can set further fields such as datoAggiuntivo or icona.
        var lEsitoSoggetto = new CEsitoSoggetto(pIdentificativoSoggetto, pEsito, pCodice, pDescrizione);
        lEsitoSoggetto.percorsoFile = pPercorsoFile;
        lEsitoSoggetto.operazioneSuFile = pOperazioneSuFile;
        listaEsitiSoggetti.Add(lEsitoSoggetto);
        if (pModificaEsitoGlobale == true && lEsitoSoggetto.esito > esito)
        {
            esito = lEsitoSoggetto.esito;
        }
        return lEsitoSoggetto;
    }

    /// <summary>
    /// Adds a subject built by the caller, applying the same raise-only rule to the global result;
    /// the object is stored by reference, not copied.
    /// </summary>
    public CEsitoSoggetto AggiungiEsitoSoggetto(CEsitoSoggetto pEsitoSoggetto, bool pModificaEsitoGlobale = true)
    {
        listaEsitiSoggetti.Add(pEsitoSoggetto);
        if (pModificaEsitoGlobale == true && pEsitoSoggetto.esito > esito)
        {
            esito = pEsitoSoggetto.esito;
        }
        return pEsitoSoggetto;
    }

    /// <summary>
    /// Returns the sub-result passed in rather than this, so a chained call continues on the child.
    /// Its severity can only raise this result's severity, by the same numeric comparison used for
    /// subjects.
    /// </summary>
    public CEsitoOperazione AggiungiSottoEsito(CEsitoOperazione pSottoEsito, bool pModificaEsitoGlobale = true)
    {
        listaSottoEsiti.Add(pSottoEsito);
        if (pModificaEsitoGlobale == true && pSottoEsito.esito > esito)
        {
            esito = pSottoEsito.esito;
        }
        return pSottoEsito;
    }

    /// <summary>
    /// Looks only at direct subjects, not at those inside sub-results. It returns false for a null
    /// or empty list, so a result with no subjects never counts as having a successful one.
    /// </summary>
    public bool AlmenoUnEsitoSoggettoOK()
    {
        if (this.listaEsitiSoggetti == null || this.listaEsitiSoggetti.Count == 0)
            return false;
        foreach (var esitoSoggetto in this.listaEsitiSoggetti)
        {
            if (esitoSoggetto.esito == EsitoOperazioneEnum.ok)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Restituisce la gravità sotto forma di stringa
    /// </summary>
    public override string ToString()
    {
        if (String.IsNullOrEmpty(titolo))
            return $"{esito} - {codiceErrore} - {descrizione}";
        return $"{titolo} - {esito} - {codiceErrore} - {descrizione}";
    }

    /// <summary>
    /// Appends one line per subject with severity, code and description, separated by \n; the
    /// subject identifier and the sub-results are left out.
    /// </summary>
    public string ToString(bool pConEsitiSoggetti)
    {
        string lTestoOut = ToString();
        if (pConEsitiSoggetti)
        {
            foreach (var esitoSoggetto in this.listaEsitiSoggetti)
            {
                lTestoOut = lTestoOut + $"\n{esitoSoggetto.esito} - {esitoSoggetto.codiceErrore} - {esitoSoggetto.descrizione}";
            }
        }
        return lTestoOut;
    }

    /// <summary>
    /// True only for ok; neither a warning nor nonDefinito counts as ok or as error.
    /// </summary>
    public bool IsOk { 
        get {
            return (esito == EsitoOperazioneEnum.ok);
            } 
    }

    public bool IsErrore
    {
        get{ return (esito == EsitoOperazioneEnum.errore); }
    }


    /// <summary>
    /// Builds a multi-line report: this result's description (or a generated "Completato con esito"
    /// line when it is empty), then each sub-result's report recursively, then each subject's
    /// description. When filtering is enabled with a severity other than nonDefinito, only children
    /// of exactly that severity are kept at every level, while the root text is always emitted.
    /// </summary>
    public string GetTestoCompleto(bool pAbilitaFiltro = false, EsitoOperazioneEnum pFiltroGravita = EsitoOperazioneEnum.nonDefinito, bool pIncludiSottoEsiti = true, bool pIncludiEsitiSoggetti = true)
    {
        var lTesto = "";

        string lStatoEsitoStr;
        switch (this.esito)
        {
            case EsitoOperazioneEnum.nonDefinito:
                lStatoEsitoStr = "Non definito";
                break;
            case EsitoOperazioneEnum.ok:
                lStatoEsitoStr = "Ok";
                break;
            case EsitoOperazioneEnum.avviso:
                lStatoEsitoStr = "Avviso";
                break;
            case EsitoOperazioneEnum.errore:
                lStatoEsitoStr = "Errore";
                break;
            default:
                lStatoEsitoStr = "Non definito";
                break;
        }

        lTesto = String.IsNullOrEmpty(this.descrizione) ? $"Completato con esito: " + lStatoEsitoStr : this.descrizione;

        //! Aggiungo eventuali sotto esiti in forma ricorsiva
        var lListaSottoEsitiFiltrata = this.listaSottoEsiti;
        // A sub-result whose severity differs from the filter is dropped with its whole subtree.
        // For example, with filter errore, an avviso child holding error subjects produces no text
        // at all.
        if (pAbilitaFiltro && pFiltroGravita != EsitoOperazioneEnum.nonDefinito)
        {
            lListaSottoEsitiFiltrata = this.listaSottoEsiti.Where(x => x.esito == pFiltroGravita).ToList();
        }
        if (pIncludiSottoEsiti && lListaSottoEsitiFiltrata.Count > 0)
        {
            lTesto = lTesto + Environment.NewLine;
            // Children are ordered by creation time, not by insertion order. The same flags are
            // passed down, so filtering and inclusion apply at every depth.
            foreach (var sottoEsito in lListaSottoEsitiFiltrata.OrderBy(x => x.DataOraCreazione).ToList())
            {
                lTesto = lTesto + $"{sottoEsito.GetTestoCompleto(pAbilitaFiltro, pFiltroGravita, pIncludiSottoEsiti, pIncludiEsitiSoggetti)}" + Environment.NewLine;
            }
        }

        //! Aggiungo eventuali esiti di soggetti
        var lListaEsitiSoggettiFiltrata = this.listaEsitiSoggetti;
        if (pAbilitaFiltro && pFiltroGravita != EsitoOperazioneEnum.nonDefinito)
        {
            lListaEsitiSoggettiFiltrata = this.listaEsitiSoggetti.Where(x => x.esito == pFiltroGravita).ToList();
        }
        if (pIncludiEsitiSoggetti && lListaEsitiSoggettiFiltrata.Count > 0)
        {
            lTesto = lTesto + Environment.NewLine;
            // Only the subject description is written, without its identifier or severity.
            foreach (var esitoSoggetto in lListaEsitiSoggettiFiltrata.OrderBy(x => x.DataOraCreazione).ToList())
            {
                lTesto = lTesto + $"{esitoSoggetto.descrizione}" + Environment.NewLine;
            }
        }

        return lTesto;
    }
}
