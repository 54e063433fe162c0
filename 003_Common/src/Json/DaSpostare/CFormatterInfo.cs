/*
 * Holds the formatting rules applied to entities during JSON export. Each entity's rules keep a
 * list of property formatters, found by property name and by the formatter's value type. Missing
 * formatters are created on demand through the global default options, which choose the concrete
 * formatter class from the property type. A property formatter carries a name, a replacement for
 * null, a format string and a visibility. Subclasses turn values into text: dates through the
 * format string, and booleans through two words taken from it.
 */
using System.Collections.Generic;

using System.Text.Json;
using System.Text.Json.Serialization;

using Common.Json.DaSpostare;



namespace Common.Json.DaSpostare
{

    public abstract class CFormatterInfo
    {
        public List<CFormatterInfoProprietà> GetListaFormatters()
        {
            return Proprietà;
        }
        /// <summary>
        /// GetListaFormatters returns this list by reference, so callers read the live list. Copia
        /// replaces it with a new list of copies.
        /// </summary>
        protected List<CFormatterInfoProprietà> Proprietà { get; set; } = [];

        /// <summary>
        /// A copy with its own copies of the property formatters, so changing one set of rules
        /// leaves the other as it was.
        /// </summary>
        public CFormatterInfo Copia()
        {
            CFormatterInfo copia = (CFormatterInfo)MemberwiseClone();
            copia.Proprietà = Proprietà.Select(x => x.Copia()).ToList();
            return copia;
        }
    }

    public class CFormatterInfoEntità<TEntità> : CFormatterInfo
    {
        public TEntità? TipoEntità { get; set; }

        public CFormatterInfoEntità()
                : base()
        { }

        /// <summary>
        /// pTipo is never read. It only lets the compiler infer TProprietà from a value.
        /// </summary>
        public CFormatterInfoProprietà<TProprietà>? GetFormattatoreProprietà<TProprietà>(TProprietà pTipo, string pNome, bool pCreaSeMancante)
        {
            return GetFormattatoreProprietà<TProprietà>(pNome, pCreaSeMancante);
        }

        public CFormatterInfoProprietà? GetFormattatoreProprietà(string pNomeProprietà)
        {
            // Matches on the name alone, whatever the formatter's value type.
            return Proprietà.FirstOrDefault(x => x.NomeProprietà == pNomeProprietà);
        }


        public CFormatterInfoProprietà<TProprietà>? GetFormattatoreProprietà<TProprietà>(string pNomeProprietà, bool pCreaSeMancante)
        {
            // A match needs both the name and a formatter of type
            // CFormatterInfoProprietà<TProprietà> or a subclass. A formatter with the same name
            // but another value type is therefore not found here, and a second one can be added
            // beside it.
            CFormatterInfoProprietà<TProprietà>? retVal = Proprietà.OfType<CFormatterInfoProprietà<TProprietà>>().FirstOrDefault(x => x.NomeProprietà == pNomeProprietà);

            if (retVal == null & pCreaSeMancante)
                retVal = AggiungiFormattatoreProprietà<TProprietà>(pNomeProprietà);

            return retVal;
        }

        public CFormatterInfoProprietà<TProprietà> AggiungiFormattatoreProprietà<TProprietà>(string pNomeProprietà)
        {
            // Adding is idempotent: an existing formatter with this name and type is returned
            // unchanged.
            CFormatterInfoProprietà<TProprietà>? retval = GetFormattatoreProprietà<TProprietà>(pNomeProprietà, false);

            if (retval == null)
            {
                // The concrete class follows the property type: bool gives
                // CFormatterInfoProprietàBool and DateOnly gives CFormatterInfoProprietàDateOnly.
                // Both derive from the generic type, so the cast holds.
                retval = (CFormatterInfoProprietà<TProprietà>)Globale.Istanza.JSonOpzioniDefault.IstanziaFormattatoreProprietà<TProprietà>();
                retval.NomeProprietà = pNomeProprietà;

                Proprietà.Add(retval);
            }

            return retval;
        }

        public void RimuoviFormattatoreProprietà<TProprietà>(string pNomeProprietà)
        {
            CFormatterInfoProprietà<TProprietà>? corrente = GetFormattatoreProprietà<TProprietà>(pNomeProprietà, false);
            // Only a formatter that matches both the name and the value type is removed.
            if (corrente != null)
                Proprietà.Remove(corrente);
        }
    }

    public abstract class CFormatterInfoProprietà
    {
        public string NomeProprietà { get; set; } = "";
        public string? SostituzioneNull { get; set; }
        /// <summary>
        /// Virtual so that the boolean formatter can parse the format when it is set.
        /// </summary>
        public virtual string Formato { get; set; } = "";

        public EVisibilità Visibilità { get; set; }

        protected CFormatterInfoProprietà()
        {
        }

        /// <summary>
        /// A shallow copy, which is enough for the string and enum values held here. A boolean
        /// formatter's parsed words are carried over with it.
        /// </summary>
        public CFormatterInfoProprietà Copia() => (CFormatterInfoProprietà)MemberwiseClone();

        public virtual object? Formatta(object? pValore)
        {
            // A null value becomes SostituzioneNull, which may itself be null. Any other value
            // passes through unchanged.
            return pValore ?? SostituzioneNull;
        }

        /// <summary>
        /// The base formatter reads nothing and writes nothing. Of the formatters here, only the
        /// boolean one overrides Write.
        /// </summary>
        public virtual object? Read(ref Utf8JsonReader pReader)
        {
            return null;
        }

        public virtual void Write(Utf8JsonWriter writer, object? pValore)
        {
        }
    }

    public class CFormatterInfoProprietà<T> : CFormatterInfoProprietà
    {
        public T? TipoProprietà { get; set; }
    }

    public class CFormatterInfoProprietàDateOnly : CFormatterInfoProprietà<DateOnly>
    {
        public override object? Formatta(object? pValore)
        {
            object? retval = base.Formatta(pValore);

            // The test is on the incoming value, so a null becomes the replacement text without
            // formatting. A DateOnly is formatted with Formato under the current culture.
            if (pValore != null)
                retval = ((DateOnly)retval).ToString(Formato, null);

            return retval;
        }
    }

    public class CFormatterInfoProprietàCBase<T> : CFormatterInfoProprietà<T?> where T : CBaseOld?
    {
        public override object? Formatta(object? pValore)
        {
            // A property holding an entity formats to null, whatever its value.
            return null;
        }
    }


    public class CFormatterInfoProprietàLista<T> : CFormatterInfoProprietà<T?> where T : IEnumerable<CBaseOld?>?
    {
        public override object? Formatta(object? pValore)
        {
            // A collection of entities also formats to null.
            return null;
        }
    }

    public class CFormatterInfoProprietàStringa : CFormatterInfoProprietà<string>
    {
    }

    public class CFormatterInfoProprietàBool : CFormatterInfoProprietà<bool>
    {
        protected string _valoreVero { get; set; }
        protected string _valoreFalso { get; set; }

        /// <summary>
        /// Formato must hold two words separated by '|'. With "Sì|No", true is written as "Sì" and
        /// false as "No". A value with no '|' makes the second index throw. Only the setter is
        /// overridden; the getter is the base one.
        /// </summary>
        public override string Formato
        {
            set
            {
                base.Formato = value;

                var valori = value.Split('|');
                _valoreVero = valori[0];
                _valoreFalso = valori[1];
            }
        }
        public override object? Formatta(object? pValore)
        {
            object? retval = base.Formatta(pValore);

            // A null value keeps the null replacement instead of one of the two words.
            if (pValore != null)
                retval = ((bool)retval) ? _valoreVero : _valoreFalso;

            return retval;
        }

        public override void Write(Utf8JsonWriter pWriter, object? pValore)
        {
            // Null or a non-bool value counts as false, so Write always emits one of the two
            // words, unlike Formatta.
            bool value = (pValore as bool?).GetValueOrDefault();

            pWriter.WriteStringValue((value) ? _valoreVero : _valoreFalso);
        }
    }

}
