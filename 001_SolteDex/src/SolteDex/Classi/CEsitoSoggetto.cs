using System;

namespace SolteDex.Classi;

/// <summary>
/// Classe che contiene l'esito di un'operazione assoiato ad un singolo soggetto 
/// </summary>
public class CEsitoSoggetto
{
    public int id { get; set; }

    /// <summary>
    /// Static and unsynchronized: shared by all instances and threads, and reset whenever any
    /// CEsitoOperazione is constructed.
    /// </summary>
    static private int _idCounter = 0;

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
    /// Identificativo del soggetto a cui si riferisce questo esito (quello utilizzato dal chiamante)
    /// </summary>
    public string identificativoSoggetto { get; set; } = string.Empty;

    /// <summary>
    /// Campi a piacere che le funzioni chiamanti possono utilizzare per i propri scopi
    /// </summary>
    public object datoAggiuntivo { get; set; } = null;

    /// <summary>
    /// Contiene il descrizione di errore dell'operazione
    /// </summary>
    public string descrizione { get; set; } = string.Empty;

    public CEsitoSoggetto(string pIdentificativoSoggetto, EsitoOperazioneEnum pEsito, TipoErroreEnum pCodice, string pDescrizione)
    {
        // Pre-increment makes the first id after a reset 1.
        id = ++_idCounter;
        DataOraCreazione = DateTime.Now;
        esito = pEsito;
        codiceErrore = pCodice;
        descrizione = pDescrizione;
        identificativoSoggetto = pIdentificativoSoggetto;
    }

    public CEsitoSoggetto() 
    { 
        id = ++_idCounter;
        DataOraCreazione = DateTime.Now;
    }

    public string percorsoFile { get; set; } = "";

    public OperazioneSuFileEnum operazioneSuFile { get; set; }

    /// <summary>
    /// Called from every CEsitoOperazione constructor, so ids from different operations can repeat.
    /// </summary>
    public static void ResetIdCounter()
    {
        _idCounter = 0;
    }

    public System.Drawing.Image icona { get; set; }
}
