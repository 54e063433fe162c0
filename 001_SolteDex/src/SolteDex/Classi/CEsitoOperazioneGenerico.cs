/*
 * Extends the operation result with a typed payload and adds factory methods that build an ok,
 * warning or error result in one call.
 */
namespace SolteDex.Classi;

public class CEsitoOperazione<T> : CEsitoOperazione
{
    /// <summary>
    /// Hides rather than overrides the base property: code holding the object as a plain
    /// CEsitoOperazione reads the untyped base value, which CreaEsitoOK does not set.
    /// </summary>
    public new T datoAggiuntivo { get; set; }

    /// <summary>
    /// The base constructor sets nonDefinito; this one then replaces it with ok, so a default typed
    /// result starts as a success.
    /// </summary>
    public CEsitoOperazione() : base() {
        this.esito = EsitoOperazioneEnum.ok;
        this.codiceErrore = TipoErroreEnum.nonDefinito;
        this.descrizione = "";
    }

    /// <summary>
    /// With no explicit initializer this calls the parameterless base constructor, which still
    /// stamps the creation time and resets the subject id counter before these fields are set.
    /// </summary>
    public CEsitoOperazione(EsitoOperazioneEnum pEsito, TipoErroreEnum pCodice, string pDescrizione) {
        this.esito = pEsito;
        this.codiceErrore = pCodice;
        this.descrizione = pDescrizione;
    }

    public CEsitoOperazione(EsitoOperazioneEnum pEsito, TipoErroreEnum pCodice) : this(pEsito, pCodice, "")
    {
    }

    public CEsitoOperazione(EsitoOperazioneEnum pEsito, string pDescrizione)
    {
        this.esito = pEsito;
        this.codiceErrore = TipoErroreEnum.nonDefinito;
        this.descrizione = pDescrizione;
    }

    public CEsitoOperazione(string pTitolo, EsitoOperazioneEnum pEsito = EsitoOperazioneEnum.ok, TipoErroreEnum pCodice = TipoErroreEnum.nonDefinito, string pDescrizione = "") 
        : base(pTitolo, pEsito, pCodice, pDescrizione)
    {
    }

    public static CEsitoOperazione<T> CreaEsitoErrore(string pMessaggioErrore, TipoErroreEnum pTipoErrore = TipoErroreEnum.nonDefinito)
    {
        return new CEsitoOperazione<T>(EsitoOperazioneEnum.errore, pTipoErrore, pMessaggioErrore);
    }

    public static CEsitoOperazione<T> CreaEsitoOK(T pDatoAggiuntivo)
    {
        return new CEsitoOperazione<T>(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "") { datoAggiuntivo = pDatoAggiuntivo };
    }

    public static CEsitoOperazione<T> CreaEsitoAvviso(string pMessaggioAvviso, TipoErroreEnum pTipoErrore = TipoErroreEnum.nonDefinito)
    {
        return new CEsitoOperazione<T>(EsitoOperazioneEnum.avviso, pTipoErrore, pMessaggioAvviso);
    }
}
