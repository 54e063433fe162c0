/*
 * Reads and writes text layouts made of records, either fixed-width or separator-based. Importa
 * reads the text one line at a time. Lines and records that the overridable filters reject are
 * skipped. Each kept record is created by IstanziaRecord, added to Record and then filled by
 * ImportaRiga. The whole tracciato is validated at the end, and any exception is folded into the
 * returned outcome. To read a single field, the matching LeggiCampoDaRiga overload takes its text
 * from a column or a substring, and ConvertiDaValoreTracciato turns that text into the property's
 * type using a format code. Writing goes the other way: TrasformaInTesto joins the records' text.
 * The AggiungiValoreARigaTracciato overloads append fields, which ConvertiInValoreTracciato
 * formats and ApplicaPadCampo pads or truncates, using the shared CarattereRiempimento and
 * SeparatoreCampi.
 */
using System.Data;
using System.Globalization;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using System.Reflection;
using Common.Entità;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Tracciati.Record;
using Common.Validatori;
using Common.Estensioni;

namespace Common.Tracciati.Record
{
    /// <summary>
    /// Subclasses supply the record length, the line-to-record factory and the line recognition
    /// test; everything else here is shared reading and writing logic.
    /// </summary>
    public abstract class CTracciatoRecord : CTracciato 
    {
        #region Properties e variabili

        /// <summary>
        /// La lunghezza totale di una riga del record
        /// </summary>
        public abstract int LunghezzaRecord { get; }
        #endregion

        #region Costruttore

        public CTracciatoRecord()
        {
            // On .NET Core, code page 1252 is only available after CodePagesEncodingProvider is
            // registered, so the GetEncoding call below depends on this line.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // Windows-1252 is a single-byte encoding, so each character of a fixed-width field
            // becomes exactly one byte when encoded.
            this.Encoding = System.Text.Encoding.GetEncoding(1252);
        }
        #endregion
        #region Metodi astratti

        /// <summary>
        /// Importa passes the result to IsRecordDaEscludere, so by default a null return makes the
        /// line be skipped rather than fail.
        /// </summary>
        public abstract CRecord IstanziaRecord(string pRiga);
        #endregion

        #region Metodi editabili

        /// <summary>
        /// True se la riga rappresenta il tracciato corrente
        /// </summary>
        public abstract bool CorrispondeAlTracciato(string pTesto);
        /// <summary>
        /// Il separatore tra le righe
        /// </summary>
        public string SeparatoreRighe { get; set; } = Environment.NewLine;
        /// <summary>
        /// Il carattere usato per il riempimento del campo
        /// </summary>
        public char CarattereRiempimento { get; set; } = ' ';

        /// <summary>
        /// Il separatore dei campi per i tracciati csv
        /// </summary>
        public virtual char? SeparatoreCampi => null;
        /// <summary>
        /// I record che compongono il tracciato
        /// </summary>
        public List<CRecord> Record { get; set; } = new List<CRecord>();


        /// <summary>
        /// Se true applica il metodo ToUpperInvariant()
        /// </summary>
        public bool TuttoMaiuscolo { get; set; }
        /// <summary>
        /// True se il record corrente deve essere escluso dall'import
        /// </summary>
        public virtual bool IsRigaDaEscludere(string pRiga, int pIndiceRiga) => string.IsNullOrEmpty(pRiga);
        /// <summary>
        /// True se la il record corrente deve essere escluso dall'import
        /// </summary>
        public virtual bool IsRecordDaEscludere(CRecord pRecord) => pRecord == null;
        #endregion

        #region Metodi

        /// <summary>
        /// The method never returns normally; the Exception return type only lets callers write
        /// throw RaiseErroreDiConversione(...). The message carries the method name, the target
        /// type name, the quoted value and the quoted format.
        /// </summary>
        protected Exception RaiseErroreDiConversione(string pNomeMetodo, string pValore, Type pTipo, string pFormato) => throw Globale.App.Errori.RaiseArgumentException($"{pNomeMetodo} ({pTipo.Name}): errore conversione {pValore.Virgoletta()} (formato {pFormato.Virgoletta()})");


        /// <summary>
        /// Like the conversion helper, this always throws, and its message names the concrete
        /// tracciato class that met the unknown record type.
        /// </summary>
        protected Exception RaiseRecordNonGestitoException(string pTipo) => throw Globale.App.Errori.RaiseError(new NotSupportedException($"Il tipo di record {pTipo.Virgoletta()} non è gestito in {this.GetType().Name.Virgoletta()}"));

        /// <summary>
        /// Applica i pads ad un campo
        /// </summary>
        protected string ApplicaPadCampo(string pTesto, int pLunghezza, char pCarattereRiempimento, Allineamento pAllineamento)
        {
            // A null value is treated as empty, so the field comes out as padding only.
            pTesto ??= string.Empty;

            // A length of 0 means the field has no fixed width, as with separator-based fields, so
            // the text is returned untouched, with neither padding nor truncation.
            if (pLunghezza == 0)
            {
                return pTesto;
            }
            // Text that is too long keeps its leftmost characters whatever the alignment, e.g.
            // "ABCDEF" with length 4 gives "ABCD".
            if (pTesto.Length > pLunghezza)
            {
                return pTesto.Substring(0, pLunghezza);
            }
            // When the field's own fill character counts as unset under IsNull, the tracciato-wide
            // CarattereRiempimento is used instead.
            var padchar = pCarattereRiempimento.IsNull() ? this.CarattereRiempimento : pCarattereRiempimento;
            // Only Sinistra pads on the right ("AB", length 5, '*' gives "AB***"); Destra and
            // Default both pad on the left ("***AB").
            if (pAllineamento == Allineamento.Sinistra)
            {
                return pTesto.PadRight(pLunghezza, padchar);
            }
            else
            {
                return pTesto.PadLeft(pLunghezza, padchar);
            }
        }

        /// <summary>
        /// Converte un dato dal valore presente nel tracciato a quello restituito per la proprietà corrente
        /// </summary>
        protected object ConvertiDaValoreTracciato(string pValore, Type pTipoDaRestituire, string pFormatoNelTracciato)
        {
            // Only null or "" short-circuit to the type's default value; whitespace-only text
            // still goes on to the per-type converters below.
            if (string.IsNullOrEmpty(pValore))
            {
                return pTipoDaRestituire.GetDefaultValue();
            }

            var type = pTipoDaRestituire;
            object res;
            // The order of the checks matters: numeric types first, then DateOnly, then bool, and
            // only then enum, string or a generic ChangeType.
            if (type.IsNumerico_ConDecimali())
            {
                res = ConvertiDaValoreTracciatoNumerico(pValore, type, pFormatoNelTracciato);
            }
            else if (type.IsDateOnly())
            {
                res = ConvertiDaValoreTracciatoDateOnly(pValore, pFormatoNelTracciato);
            }
            else if (type.IsBoolean())
            {
                res = ConvertiDaValoreTracciatoBool(pValore, pFormatoNelTracciato);
            }
            else
            {
                switch (type)
                {
                    case Type t when t.IsEnum:
                        // The parse ignores case and accepts names or numeric text; unrecognised
                        // text yields the enum's zero value instead of a conversion error.
                        res = Enum.TryParse(type, pValore, true, out var enumValue) ? enumValue : Activator.CreateInstance(type);
                        break;
                    case Type t when t == typeof(string):
                        // Trimming both ends removes the fill spaces of fixed-width fields, but it
                        // also removes any leading or trailing spaces that belong to the data.
                        res = pValore.Trim();
                        break;
                    default:
                        // Convert.ChangeType uses the current culture, and its exceptions
                        // propagate directly, without going through RaiseErroreDiConversione.
                        res = System.Convert.ChangeType(pValore, pTipoDaRestituire);
                        break;
                }
            }
            return res;
        }
        private object ConvertiDaValoreTracciatoNumerico(string pValore, Type pTipoDaRestituire, string pFormatoNelTracciato)
        {
            decimal res = default;
            // The parse uses the current culture; a blank field reads as 0, while other text that
            // cannot be parsed raises a conversion error.
            var convertito = decimal.TryParse(pValore, out decimal valoreNumerico);
            if (!convertito && !string.IsNullOrWhiteSpace(pValore)) { RaiseErroreDiConversione(MethodBase.GetCurrentMethod().Name, pValore, pTipoDaRestituire, pFormatoNelTracciato); }

            // N2 means two implied decimals, e.g. "12345" becomes 123.45. N0, NV2 and any other
            // code keep the parsed value as is; NV2 text already carries its own separator.
            switch (pFormatoNelTracciato)
            {
                case "N0":
                    res = valoreNumerico;
                    break;
                case "N2":
                    res = valoreNumerico / 100M;
                    break;
                case "NV2":
                    res = valoreNumerico;
                    break;
                default:
                    // se è stata specificato un formato probabilmente è un intero con qualche formattazione (es. + iniziale)
                    res = valoreNumerico;
                    break;
            }
            // res is always a decimal, so any other target numeric type goes through ChangeType; a
            // failure there is reported as a conversion error.
            if (res.GetType() != pTipoDaRestituire)
            {
                try
                {
                    return System.Convert.ChangeType(res, pTipoDaRestituire);
                }
                catch
                {
                    // RaiseErroreDiConversione throws, so a failed conversion never reaches the
                    // return below.
                    _ = RaiseErroreDiConversione(MethodBase.GetCurrentMethod().Name, pValore, pTipoDaRestituire, pFormatoNelTracciato);
                }
            }

            return res;
        }

        private DateOnly ConvertiDaValoreTracciatoDateOnly(string pValore, string pFormatoNelTracciato)
        {

            DateOnly res = default;
            // A blank or all-zero field such as "00000000" means no date and yields the default
            // DateOnly; this matches the writer, which emits an empty default date padded with
            // '0'.
            if (string.IsNullOrWhiteSpace(pValore) || pValore.All(c => c == '0'))
            {
                return new DateOnly();
            }
            // Only a null format falls back to ddMMyyyy; an empty format string is passed through
            // as is.
            var formato = pFormatoNelTracciato ?? "ddMMyyyy";
            // The parse is exact and uses the invariant culture, so "31122024" gives 31 December
            // 2024, while "3112024" fails and raises the conversion error.
            var esito = DateOnly.TryParseExact(pValore, formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out res);
            if (!esito) { RaiseErroreDiConversione(MethodBase.GetCurrentMethod().Name, pValore, typeof(DateOnly), formato); }
            return res;
        }

        private bool ConvertiDaValoreTracciatoBool(string pValore, string pFormatoNelTracciato)
        {
            // A blank field reads as false whatever the format.
            if (string.IsNullOrWhiteSpace(pValore)) { return false; }
            var formato = !string.IsNullOrEmpty(pFormatoNelTracciato) ? pFormatoNelTracciato : "B10";
            // Trimming and upper-casing let " s " match under BSN. Any text other than the true
            // marker reads as false without error, e.g. "X" under BSN; only an unknown format code
            // throws.
            var pv = pValore.Trim().ToUpper();
            bool res;
            switch (formato)
            {
                case "B10":
                    res = pv == "1";
                    break;
                case "BSN":
                    res = pv == "S";
                    break;
                case "BVF":
                    res = pv == "V";
                    break;
                case "BTF":
                    res = pv == "T";
                    break;
                default:
                    throw RaiseErroreDiConversione(MethodBase.GetCurrentMethod().Name, pValore, typeof(bool), pFormatoNelTracciato);
            }
            return res;

        }

        /// <summary>
        /// Aggiunge al riga del tracciato il valore corrente (caso Lista)
        /// </summary>
        protected internal virtual string AggiungiValoreARigaTracciato(string pRiga, COggettoConCampi pOggettoConCampi, CacheCampoLista pCacheCampo, int pIndiceElemento = 0)
        {
            // Each list item writes its own text with a running index that starts at
            // IndiceDiPartenza, e.g. a start of 1 and three items gives indices 1, 2 and 3.
            string valoreRestituito = pRiga;

            // The property must hold an enumerable whose items are COggettoConCampi, because each
            // item is cast when it is appended.
            var lista = (System.Collections.IEnumerable)pCacheCampo.Proprietà.GetValue(pOggettoConCampi);
            int indice = pCacheCampo.Attributo.IndiceDiPartenza;
            foreach (var item in lista)
            {
                valoreRestituito += ((COggettoConCampi)item).TrasformaInTesto(this, indice);
                indice++;
            }
            return valoreRestituito;
        }

        /// <summary>
        /// Aggiunge al riga del tracciato il valore corrente (caso posizionale)
        /// </summary>
        protected internal virtual string AggiungiValoreARigaTracciato(string pRiga, COggettoConCampi pOggettoConCampi, CacheCampoPosizionale pCacheCampo, int pIndiceElemento = 0)
        {
            var valoreRestituito = pRiga;
            var attributo = pCacheCampo.Attributo;

            object valoreCorrente = pCacheCampo.Proprietà.GetValue(pOggettoConCampi);
            // Inizio is 1-based. A row shorter than Inizio-1 is filled with CarattereRiempimento
            // up to it, e.g. row "AB" with Inizio 6 becomes "AB" plus three fill characters, and
            // the value starts at position 6. The row is never cut back, so fields must be
            // appended in increasing Inizio for their positions to hold.
            if (valoreRestituito.Length < attributo.Inizio - 1)
            {
                valoreRestituito = valoreRestituito.PadRight(attributo.Inizio - 1, this.CarattereRiempimento);
            }

            valoreRestituito += ConvertiInValoreTracciato(valoreCorrente, pCacheCampo);
            return valoreRestituito;
        }

        /// <summary>
        /// Aggiunge al riga del tracciato il valore corrente (caso classico)
        /// </summary>
        protected internal virtual string AggiungiValoreARigaTracciato(string pRiga, COggettoConCampi pOggettoConCampi, CacheCampoNonPosizionale pCacheCampo, int pIndiceElemento = 0)
        {
            // Writing non-positional fields is rejected here; a subclass has to override this
            // overload to support them.
            throw Globale.App.Errori.RaiseNonSupportedException("Attributo " + pCacheCampo.Attributo.GetType().Name.Virgoletta() + " non supportato");
        }

        /// <summary>
        /// Aggiunge al riga del tracciato il valore corrente (caso classico)
        /// </summary>
        protected internal virtual string AggiungiValoreARigaTracciato(string pRiga, COggettoConCampi pOggettoConCampi, CacheCampoCSV pCacheCampo, int pIndiceElemento = 0)
        {
            var valoreRestituito = pRiga;
            // The separator goes before every field except the one with Ordine 1, giving "a;b;c"
            // with nothing at either end. When SeparatoreCampi is null, the nullable's ToString
            // gives "", so fields run together.
            if (pCacheCampo.Attributo.Ordine != 1)
            {
                valoreRestituito += this.SeparatoreCampi.ToString();
            }

            var valore = pCacheCampo.Proprietà.GetValue(pOggettoConCampi);

            valoreRestituito += ConvertiInValoreTracciato(valore, pCacheCampo);

            return valoreRestituito;
        }




        /// <summary>
        /// Trasforma in testo il tracciato corrente
        /// </summary>
        public override string TrasformaInTesto()
        {
            // Records are appended in list order, and this loop inserts no text between them.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i <= this.Record.Count - 1; i++)
            {
                sb.Append(this.Record[i].TrasformaInTesto(this));
            }
            var result = sb.ToString();
            // Upper-casing is applied once to the whole output, using invariant culture rules.
            if (TuttoMaiuscolo) { result = result.ToUpperInvariant(); }
            return result;
        }

        /// <summary>
        /// Legge il valore dalla riga in esame
        /// </summary>
        public virtual object? LeggiCampoDaRiga(CRecord pRecord, string pRiga, CacheCampoCSV pCacheCampo)
        {
            // The row is split again for every field read, falling back to ';' when no separator
            // is defined. Ordine is 1-based, so Ordine 3 reads column index 2, and a row with
            // fewer columns throws.
            var lista = pRiga.Split(this.SeparatoreCampi ?? ';');
            var valore = lista[pCacheCampo.Attributo.Ordine - 1];
            return ConvertiDaValoreTracciato(valore, pCacheCampo.Proprietà.PropertyType, pCacheCampo.Attributo.Formato);
        }


        /// <summary>
        /// Legge il valore dalla riga in esame
        /// </summary>
        public virtual object? LeggiCampoDaRiga(CRecord pRecord, string pRiga, CacheCampoPosizionale pCacheCampo)
        {
            // Inizio is 1-based, e.g. Inizio 5 and Lunghezza 3 read characters 5 to 7; Substring
            // throws if the row ends before that.
            var valore = pRiga.Substring(pCacheCampo.Attributo.Inizio - 1, pCacheCampo.Attributo.Lunghezza);
            return ConvertiDaValoreTracciato(valore, pCacheCampo.Proprietà.PropertyType, pCacheCampo.Attributo.Formato);
        }
        /// <summary>
        /// Legge il valore dalla riga in esame
        /// </summary>
        public virtual object? LeggiCampoDaRiga(CRecord pRecord, string pRiga, CacheCampoLista pCacheCampo)
        {
            // List fields cannot be read by this base reader; subclasses can override.
            throw Globale.App.Errori.RaiseNonSupportedException($"Attributo {pCacheCampo.Attributo.GetType().Name.Virgoletta()} non supportato da questo tracciato");
        }

        /// <summary>
        /// Legge il valore dalla riga in esame
        /// </summary>
        public virtual object? LeggiCampoDaRiga(CRecord pRecord, string pRiga, CacheCampoNonPosizionale pCacheCampo)
        {
            throw Globale.App.Errori.RaiseNonSupportedException($"Attributo {pCacheCampo.Attributo.GetType().Name.Virgoletta()} non supportato da questo tracciato");
        }


        /// <summary>
        /// Importa il tracciato e restituisce la lista dei record
        /// </summary>
        public override CEsitoBase Importa(string pTesto)
        {
            // The outcome starts as OK; errors are added to it rather than thrown to the caller.
            var res = new CEsitoBase<bool>(EsitoOperazione.OK, "");
            res.Titolo = "Lettura testo";
            try
            {
                string riga;
                var indiceRiga = 0;
                using StringReader sr = new(pTesto);
                // ReadLine splits on \r, \n or \r\n whatever the value of SeparatoreRighe.
                while ((riga = sr.ReadLine()) != null)
                {
                    // indiceRiga is zero-based and counts every line, including the ones that are
                    // excluded.
                    if (!IsRigaDaEscludere(riga, indiceRiga))
                    {
                        var record = IstanziaRecord(riga);

                        if (!IsRecordDaEscludere(record))
                        {
                            // The record is added before it is filled, so if ImportaRiga throws,
                            // the partly filled record stays in Record and the remaining lines are
                            // not read. Record is never cleared, so a second import adds to the
                            // first.
                            Record.Add(record);
                            record.ImportaRiga(this, riga);
                        }
                    }
                    indiceRiga++;
                }
                // Validation runs once, after all lines, using the Salvataggio moment; it is
                // skipped when an earlier exception jumps to the catch.
                var esitoValidazione = Globale.App.GestoreValidazione.Validazione(this, null, Validatori.MomentoDiValidazione.Salvataggio);
                res.AggiungiEsito(esitoValidazione);
            }
            catch (Exception ex)
            {
                // Any exception becomes an error outcome, so a failed import is returned rather
                // than thrown.
                res.AggiungiEsito(new CEsitoBase(ex));
            }
            return res;
        }
        /// <summary>
        /// Converte un valore del tipo corrente in valore da scrivere nel tracciato a parte (allineamento, riempimento e così via)
        /// </summary>
        public string ConvertiInValoreTracciato(object pValore, CacheCampoRecord pCache)
        {
            // The attribute must be a ValoreAttribute (positional or CSV); for any other attribute
            // the as-cast gives null and the next line fails.
            var attributo = pCache.Attributo as ValoreAttribute;
            return ConvertiInValoreTracciato(pValore, pCache.Proprietà.PropertyType, attributo.Lunghezza, attributo.Formato, attributo.Allineamento, attributo.CarattereRiempimento);
        }
        /// <summary>
        /// Converte un valore del tipo corrente in valore da scrivere nel tracciato a parte (allineamento, riempimento e così via)
        /// </summary>
        public string ConvertiInValoreTracciato(object pValore, Type pTipo, int pLunghezza, string pFormato, Allineamento pAllineamento, char pCarattereRiempimento)
        {
            var resultText = "";

            var padChar = pCarattereRiempimento;
            var align = pAllineamento;
            if (pTipo.IsEnum)
            {
                Globale.App.StopIfDebugging();
            }
            // This is a plain if, not part of the chain below. Unless the type also counts as
            // numeric with decimals, the final else assigns the same ToString text again, while
            // the '0' fill and right alignment chosen here remain.
            if (pTipo.IsNumerico_Intero())
            {
                if (padChar.IsNull()) { padChar = '0'; }
                // Allineamento.Default means none was configured; numbers and dates then default
                // to right alignment with '0' padding, and everything else to left alignment with
                // CarattereRiempimento.
                if (align == Allineamento.Default) { align = Allineamento.Destra; }
                resultText = pValore.ToString();
            }
            if (pTipo.IsNumerico_ConDecimali())
            {
                if (padChar.IsNull()) { padChar = '0'; }
                if (align == Allineamento.Default) { align = Allineamento.Destra; }
                // Convert.ToDecimal turns a null value into 0, so a null decimal is written as
                // zero.
                resultText = ConvertiInValoreTracciatoNumerico(System.Convert.ToDecimal(pValore), pFormato);
            }
            else if (pTipo.IsDateOnly())
            {
                if (padChar.IsNull()) { padChar = '0'; }
                if (align == Allineamento.Default) { align = Allineamento.Destra; }
                resultText = ConvertiInValoreTracciatoDateOnly((DateOnly)pValore, pFormato);
            }
            else if (pTipo.IsBoolean())
            {
                // Booleans get no type-specific defaults, so they use CarattereRiempimento and
                // left alignment unless the attribute sets them.
                resultText = ConvertiInValoreTracciatoBool((bool)pValore, pFormato);
            }
            else // for all other types perform a standard string conversion
            {
                // A null value becomes empty text, which padding then expands to the full field
                // length.
                resultText = pValore?.ToString() ?? string.Empty;
            }
            padChar = padChar.IsNull() ? CarattereRiempimento : padChar;
            if (align == Allineamento.Default) { align = Allineamento.Sinistra; }
            // An integer 42 with Lunghezza 5 and nothing configured gives "00042"; a string "AB"
            // in the same field gives "AB" followed by three CarattereRiempimento characters.
            return ApplicaPadCampo(resultText, pLunghezza, padChar, align);
        }
        private string ConvertiInValoreTracciatoDateOnly(DateOnly pValore, string pFormato)
        {
            // A default date is written as empty text, and padding with '0' then turns it into
            // e.g. "00000000", which the reader maps back to the default date.
            if (pValore == new DateOnly()) { return string.Empty; }
            // With no format the date is written as the reader reads it, e.g. "31122024".
            return pValore.ToString(pFormato ?? "ddMMyyyy");
        }


        /// <summary>
        /// Converte un valore booleano in un testo per il tracciato
        /// </summary>
        private string ConvertiInValoreTracciatoBool(bool pValore, string pFormatoNelTracciato)
        {
            var formato = !string.IsNullOrEmpty(pFormatoNelTracciato) ? pFormatoNelTracciato : "B10";
            // Each code writes a true/false letter pair: B10 is 1/0, BSN is S/N, BVF is V/F and
            // BTF is T/F. The reader checks only the true letter; an unknown code throws here.
            var res = formato switch { "B10" => pValore ? "1" : "0", "BSN" => pValore ? "S" : "N", "BVF" => pValore ? "V" : "F", "BTF" => pValore ? "T" : "F", _ => throw Globale.App.Errori.RaiseNonSupportedException(MethodBase.GetCurrentMethod().Name + ": formato booleano non supportato: " + pFormatoNelTracciato.Virgoletta()) };
            return res;
        }
        private string ConvertiInValoreTracciatoNumerico(decimal pValore, string pFormato)
        {
            // Without a format, the current culture decides the decimal separator, e.g. 12.5 may
            // be written as "12.5" or "12,5".
            if (string.IsNullOrEmpty(pFormato))
            {
                return pValore.ToString();
            }
            // N0, N2 and NV2 mirror the reader's codes and go through ToCustomFormat with 0 or 2
            // decimals; any other code is passed to decimal.ToString as a .NET format string.
            var res = pFormato switch
            {
                "N0" => pValore.ToCustomFormat(0, "", "", null),
                "N2" => pValore.ToCustomFormat(2, "", "", null),

                "NV2" => pValore.ToCustomFormat(2, ",", "", null),
                _ => pValore.ToString(pFormato),

            };
            return res;
        }

        #endregion
    }



}
