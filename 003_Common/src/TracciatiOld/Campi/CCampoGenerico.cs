/*
 * Generic field that keeps a typed value and its text form for a record line in step. Setting
 * either Valore or ValoreTracciato converts and assigns the other, and changing length, format,
 * fill character or alignment re-derives the text from the value. Reading and writing a line are
 * delegated to the Struttura object, which places the text, while subclasses supply parsing
 * through ConvertiValoreTracciatoInValore and may override formatting, defaults and validation.
 */
using Common.Annotazioni;
using Common.Entità;
using Common.GestioneErrori;
using Common.Estensioni;
using Common.Istanza.Cache;
using static Common.Istanza.Globale;
using Common.TracciatiOld.Struttura;
using Common.Validatori;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Common.TracciatiOld.Campi
{
    /// <summary>
    /// Rappresenta un campo che compone i tracciati organizzati in record.
    /// Contiene informazioni riguardanti il valore contenuto, come deve essere
    /// rappresentato nel tracciato e i metodi per la conversione delle versioni.
    /// </summary>
    public abstract class CCampo<T> : CCampo
    {
        private T _valore = default(T)!;
        private string _valoreTracciato = null!;
        private int _lunghezza;
        private string _formatoValoreTracciato = null!;
        private Char? _carattereRiempimento;
        private Campo_Allineamento _allineamento;

        public T Valore
        {
            get
            {
                return _valore;
            }
            set
            {
                _valore = value;
                // The Equals checks end the mutual updates between the two setters once a round
                // trip yields the same value and text.
                var vValoreTracciato = ConvertiValoreInValoreTracciato();
                if (!vValoreTracciato.Equals(ValoreTracciato)) ValoreTracciato = vValoreTracciato;
            }
        }
        public string ValoreTracciato
        {
            get
            {
                if (_valoreTracciato == null) _valoreTracciato = ConvertiValoreInValoreTracciato();
                return _valoreTracciato;
            }
            set
            {
                _valoreTracciato = value;
                // The stored text can end up rewritten: on a CCampoBool holding false, setting " 1
                // " parses to true, which sets Valore and then replaces the text with "1"; if
                // Valore was already true, " 1 " is kept.
                var vValore = (T)ConvertiValoreTracciatoInValore();
                if (!vValore.Equals(Valore)) Valore = vValore;
            }
        }

        [JsonIgnore]
        public int Lunghezza
        {
            get
            {
                return _lunghezza;
            }
            set
            {
                if (_lunghezza != value)
                {
                    _lunghezza = value;
                    // Each layout change re-derives the text from the current value through the
                    // ValoreTracciato setter, which parses it back as well.
                    ValoreTracciato = ConvertiValoreInValoreTracciato();
                }
            }
        }
        /// <summary>
        /// Pads to Lunghezza only when Lunghezza is positive and a fill character is set, and never
        /// truncates, so longer text comes back as it is. Example: "42", Lunghezza 5, fill '0',
        /// Destra gives "00042". Null becomes empty text, and an alignment other than Sinistra or
        /// Destra throws.
        /// </summary>
        public string ApplicaPad(string pTesto)
        {
            var vTesto = pTesto ?? string.Empty;
            var vCarattereRiempimento = this.CarattereRiempimento;
            if (this.Lunghezza > 0 && vCarattereRiempimento != null)
            {
                string vOutput;
                switch (Allineamento)
                {
                    case Campo_Allineamento.Sinistra:
                        vOutput = vTesto.PadRight(this.Lunghezza, vCarattereRiempimento!.Value);
                        break;
                    case Campo_Allineamento.Destra:
                        vOutput = vTesto.PadLeft(this.Lunghezza, vCarattereRiempimento!.Value);
                        break;
                    default:
                        throw new NotImplementedException();
                }
                return vOutput;
            }
            return vTesto;
        }
        public abstract object ConvertiValoreTracciatoInValore();

        public virtual bool IsValoreSignificativo(string pValore)
        {
            var vValore = pValore?.Trim()?.ToLower() ?? string.Empty;
            if (string.IsNullOrEmpty(vValore)) return false;
            // Text made only of the fill character is not significant: with fill '0' and Lunghezza
            // 5, "000" pads to "00000", the same as padded empty text.
            if (ApplicaPad(vValore).ToLower() == ApplicaPad(string.Empty).ToLower()) return false;
            // This check uses the untrimmed text; for reference-type fields the default is null,
            // so it never matches.
            if (pValore?.ToLower() == GetDefaultValore()?.ToString()?.ToLower())
            {
                App.StopIfDebugging();
                return false;
            }

            return true;
        }

        [JsonIgnore]
        public virtual string FormatoValoreTracciato
        {
            get
            {
                return _formatoValoreTracciato;
            }
            set
            {
                if (_formatoValoreTracciato != value)
                {
                    _formatoValoreTracciato = value;
                    ValoreTracciato = ConvertiValoreInValoreTracciato();
                }
            }
        }

        [JsonIgnore]
        public Char? CarattereRiempimento
        {
            get
            {
                return _carattereRiempimento;
            }
            set
            {
                if (_carattereRiempimento != value)
                {
                    _carattereRiempimento = value;
                    ValoreTracciato = ConvertiValoreInValoreTracciato();
                }
            }
        }

        [JsonIgnore]
        public Campo_Allineamento Allineamento
        {
            get
            {
                return _allineamento;
            }
            set
            {
                if (_allineamento != value)
                {
                    _allineamento = value;
                    ValoreTracciato = ConvertiValoreInValoreTracciato();
                }
            }
        }

        [JsonIgnore]
        public bool Facoltativo { get; set; }

        public virtual bool IsDefaultValue(object pValore) => EqualityComparer<T>.Default.Equals(Valore, default(T)!);

        public virtual string ConvertiValoreInString()
        {
            var vValoreDaUsare = this.Valore;
            // A default value is written as ValoreDaScrivereNelTracciatoSeDefault converted to T
            // with Convert.ChangeType, or as empty text when that is null.
            if (IsDefaultValue(this.Valore))
            {
                if (this.ValoreDaScrivereNelTracciatoSeDefault != null)
                {
                    vValoreDaUsare = (T)Convert.ChangeType(ValoreDaScrivereNelTracciatoSeDefault!, typeof(T));
                }
                else
                    return string.Empty;
            }

            string vOutput;
            var vFormatoValore = FormatoValoreTracciato;
            // The format is applied with a null provider, so the current culture's symbols are
            // used; no padding happens here.
            if (!string.IsNullOrEmpty(vFormatoValore))
                vOutput = (vValoreDaUsare as IFormattable)?.ToString(vFormatoValore, null)!;
            else
                vOutput = vValoreDaUsare?.ToString()!;

            return vOutput;
        }

        /// <summary>
        /// Struttura and its Campo must be set, since the structures read this field's container
        /// and length; assigning ValoreTracciato also parses the text into Valore.
        /// </summary>
        public void Leggi(string pRiga)
        {
            this.ValoreTracciato = this.Struttura.Leggi(pRiga);
        }
        public string Scrivi(string pRiga)
        {
            // Passes ValoreTracciato as it stands and returns the updated line.
            return this.Struttura.Scrivi(pRiga, this.ValoreTracciato);
        }

        public string ConvertiValoreInValoreTracciato()
        {
            return ConvertiValoreInString();
        }

        /// <summary>
        /// Must be convertible to T by Convert.ChangeType.
        /// </summary>
        [JsonIgnore]
        public object? ValoreDaScrivereNelTracciatoSeDefault { get; set; }

        public virtual object GetDefaultValore() => default(T)!;

        [JsonIgnore]
        public string? Descrizione { get; set; } = null!;

        [JsonIgnore]
        public CCampo_Struttura<T> Struttura { get; set; } = null!;
        [JsonIgnore]
        public COggettoConCampi ContenutoIn { get; set; } = null!;

        /// <summary>
        /// Static adapter with the validator signature stored in the cache; it expects the entity
        /// to be a CCampo&lt;T&gt;.
        /// </summary>
        public static CEsitoBase Validazione_Valore(CBase pEntità, COpzioniValidazioneBase pOpzioni, object? pParametro = null, List<CBase>? pEntitàDaIgnorare = null)
        {
            return (pEntità as CCampo<T>)!.DoValidazione_Valore(pOpzioni);
        }
        public override string ToStringNoDebug
        {
            get
            {
                return (ContenutoIn?.ToStringNoDebug ?? string.Empty).Concatena(Descrizione, " ").Concatena(" Valore: " + Valore?.ToString(), " - ")!;
            }
        }

        public virtual CEsitoBase DoValidazione_Valore(COpzioniValidazioneBase pOpzioni)
        {
            var vEsito = new CEsitoBase(EsitoOperazione.OK, "");
            vEsito.Titolo = "Validazione campo " + (Descrizione.Virgoletta());
            vEsito.RiferimentoValoreElaborato = ContenutoIn?.ToStringNoDebug.Concatena("Campo " + Descrizione + " - Valore: " + Valore?.ToString(), ": ")!;
            // A mandatory field holding its default value gets an error, while an over-long text
            // only gets a warning.
            if (!this.Facoltativo)
            {
                if (IsDefaultValue(Valore))
                {
                    vEsito.AggiungiEsito(new CEsitoBase(EsitoOperazione.Errore, "Il campo non può essere vuoto"));
                }
            }
            var vValoreInString = this.ConvertiValoreInString();
            // Lunghezza 0 turns the length check off.
            if (!string.IsNullOrEmpty(vValoreInString) && this.Lunghezza > 0 && vValoreInString.Length > this.Lunghezza)
            {
                var vMessaggio = "Il campo contiene " + vValoreInString.Length + " caratteri, massimo consentito: " + Lunghezza + "." + Environment.NewLine;
                vMessaggio += "Il valore utilizzato sarà " + this.ValoreTracciato;
                vEsito.AggiungiEsito(new CEsitoBase(EsitoOperazione.Warning, vMessaggio));
            }

            return vEsito;
        }
        [CAnnotazioneAggiungiValidatori]
        public new static void AggiungiValidatoriInCache(CCacheEntità pCacheEntità)
        {
            // Registers the value validator on CCampoStringa's Valore property, to run when the
            // value is modified.
            var vDefCls = typeof(CCampoStringa);
            pCacheEntità.AggiungiValidatore(vDefCls.GetPropertyEx("Valore")!, Validazione_Valore, MomentoDiValidazione.Modifica);
        }
    }
}
