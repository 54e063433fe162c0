/*
 * Base for the ADE layouts, adding what non-positional fields need on top of record layouts.
 * Concrete layouts supply the block sizes and codes. CreaCampiNonPosizionali splits values into
 * blocks, GetAllineamentoCampoNonPosizionale picks a default alignment, and GetCondomini wraps the
 * subclass extraction in a result object.
 */
using Common.Tracciati;
using Common.Tracciati.Record;
using Common.Validatori;
using Common.GestioneErrori;
using Common.Estensioni;
using Fiscali.Forniture;

namespace Fiscali
{
    /// <summary>
    /// Tracciato di esportazione dell'ADE
    /// </summary>
    public abstract class CTracciatoADE : CTracciatoRecord
    {
        public abstract int LunghezzaIdentificativoCampoNonPosizionale { get; }
        public abstract int LunghezzaValoreCampoNonPosizionale { get; }
        public abstract TipoFornituraADE TipoFornitura { get; }
        public abstract int AnnoFiscale { get; }
        public abstract string CodiceFornitura { get; }


        /// <summary>
        /// Control never returns normally because the method ends in a throw, so callers need no
        /// throw of their own.
        /// </summary>
        protected Exception RaiseCampoNonPosizionaleNonGestitoException(string pChiave, int pIndice)
        {
            throw App.Errori.RaiseError(new NotSupportedException($"Identificativo campo non posizionale {pChiave.Virgoletta()} con indice {pIndice} non è gestito in {GetType().Name.Virgoletta()}"));
        }

        /// <summary>
        /// Null or whitespace gives no blocks. The first block holds up to
        /// LunghezzaValoreCampoNonPosizionale characters, and each later one holds one fewer after
        /// a leading "+". With a length of 16, a 40-character value yields 16 characters, then "+"
        /// with 15, then "+" with 9, each padded to 16.
        /// </summary>
        protected List<string> CreaCampiNonPosizionali(string pValore, Allineamento pAllineamento, char pCarattereRiempimento)
        {
            List<string> ret = new List<string>();
            if (string.IsNullOrWhiteSpace(pValore))
            {
                return ret;
            }
            int lunghezzaMassima = LunghezzaValoreCampoNonPosizionale;
            int inizio = 0;

            int frammento = Math.Min(lunghezzaMassima, pValore.Length - inizio);
            string valoreParziale = pValore.Substring(inizio, frammento);
            valoreParziale = ApplicaPadCampo(valoreParziale, LunghezzaValoreCampoNonPosizionale, pCarattereRiempimento, pAllineamento);
            ret.Add(valoreParziale);
            inizio += frammento;
            while (inizio < pValore.Length)
            {
                frammento = Math.Min(lunghezzaMassima - 1, pValore.Length - inizio);
                valoreParziale = "+" + pValore.Substring(inizio, frammento);
                valoreParziale = ApplicaPadCampo(valoreParziale, LunghezzaValoreCampoNonPosizionale, pCarattereRiempimento, pAllineamento);
                ret.Add(valoreParziale);
                inizio += frammento;
            }
            return ret;
        }

        public Allineamento GetAllineamentoCampoNonPosizionale(Type pTipo)
        {
            // Enums pause an attached debugger and then follow the rules below.
            if (pTipo.IsEnum)
            {
                App.StopIfDebugging();
            }
            Allineamento ret;
            // Numbers, dates and booleans align right; anything else aligns left.
            if (pTipo.IsNumerico())
            {
                ret = Allineamento.Destra;
            }
            else if (pTipo.IsDateOnly())
            {
                ret = Allineamento.Destra;
            }
            else if (pTipo.IsBoolean())
            {
                ret = Allineamento.Destra;
            }
            else
            {
                ret = Allineamento.Sinistra;
            }
            return ret;
        }

        protected abstract List<CCondominioFiscali> DoGetCondomini();

        public CEsitoBase<List<CCondominioFiscali>> GetCondomini()
        {

            CEsitoBase<List<CCondominioFiscali>> ret = new CEsitoBase<List<CCondominioFiscali>>(EsitoOperazione.ND, "")
            {
                Titolo = "GetCondomini"
            };
            // Without loaded records the result is a Warning and the subclass is not called.
            if (Record == null || Record.Count == 0)
            {
                ret.Risultato = EsitoOperazione.Warning;
                ret.DescrizioneAggiuntiva = "Fornitura non caricata.";
                return ret;
            }
            try
            {
                List<CCondominioFiscali> elencoCondomini = DoGetCondomini();
                // An empty list leaves the result ND with no data.
                if (elencoCondomini.Count > 0)
                {
                    ret.Risultato = EsitoOperazione.OK;
                    ret.Dato = elencoCondomini;
                }
            }
            catch (Exception ex)
            {
                // The replacement result carries the full exception text and drops the Titolo set
                // above.
                ret = new CEsitoBase<List<CCondominioFiscali>>(EsitoOperazione.Errore, ex.ToString());
            }
            return ret;
        }
    }
}
