using Common.Entità;
using Common.Estensioni;
using Common.Validatori;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Common.Utility
{
    public class CUtilityCommon
    {
        public static void AggiungiALista(CBase pEntità, string pNomeProprietàLista, CBase pElementoDaAggiungere)
        {
            // The property is looked up by name on the runtime type; an unknown name gives null
            // and the next line throws.
            PropertyInfo rProprietà = pEntità.GetType().GetProperty(pNomeProprietàLista);

            // Add is resolved on the declared property type, so the element must be assignable to
            // that list's item type or Invoke throws.
            var rMethodInfo = rProprietà.PropertyType.GetMethod("Add");
            // non torna mai null anche se la lista è vuota
            var rValoreProprietà = rProprietà.GetValue(pEntità);            
            if(rMethodInfo!=null && rValoreProprietà!=null)
            {
                // https://learn.microsoft.com/en-us/dotnet/api/system.reflection.methodinfo.invoke?view=net-8.0
                // If the method is an instance method, it is called through the target object. 
                // If the method is a static one, the target object is ignored. 
                // In particular, if it is a null reference, no exception is thrown.

                rMethodInfo.Invoke(rValoreProprietà, new object[] { pElementoDaAggiungere });
            }         
        }

        // CBase e tutti i sotto tipi di CBase
        // pDatiDaRimuovere
        public static void RimuoviDaLista(CBase pEntità, string pNomeProprietàLista, List<CBase> pDatiDaRimuovere)
        {
            PropertyInfo rProprietà = pEntità.GetType().GetProperty(pNomeProprietàLista);

            var rMethodInfo = rProprietà.PropertyType.GetMethod("Remove");

            // Non torna mai null anche se la lista è vuota
            var rValoreProprietà = rProprietà.GetValue(pEntità);          

            if (rMethodInfo != null && rValoreProprietà!=null)
            {
                // Each element is removed with a separate Remove call; elements not in the list
                // are skipped by the list's own Remove.
                foreach (var x in pDatiDaRimuovere)
                {
                    rMethodInfo.Invoke(rValoreProprietà, new object[] { x });
                }
            }
        }

        // Questo metodo permette di ottenere una lista tipizzata ma non di sapere a priori la tipizzazione.
        // Quello che ci serve sapere è il tipo di classe a cui è tipizzata la lista 
        public static object GetListaTipizzata(Type pTipo, object pLista)
        {
            // Only the first generic argument is used; for a non-generic type it is null and
            // MakeGenericMethod throws.
            var rTipo = pTipo.GetGenericArguments().FirstOrDefault();

            // https://stackoverflow.com/questions/15410129/calling-a-method-on-a-returned-object-with-reflection
            MethodInfo castMethodGeneric = typeof(Enumerable).GetMethod("Cast").MakeGenericMethod(new[] { rTipo });            
            // The result is a lazy Cast sequence over the same list; items are converted only when
            // it is enumerated.
            return castMethodGeneric.Invoke(null, new[] { pLista }); // Static method
        }

        public static bool DataValidaDalAl(out CEsitoBase pEsito, DateOnly pDal, DateOnly pAl)
        {
            // This overload hands the check to CDateTime.ValidaDalAl rather than to the DateTime
            // overload below.
            return Varie.CDateTime.ValidaDalAl(out pEsito, pDal.ToDateTime(TimeOnly.MinValue), pAl.ToDateTime(TimeOnly.MinValue));
        }

        public static bool DataValidaDalAl(out CEsitoBase pEsito, DateTime pDal, DateTime pAl)
        {
            pEsito = new CEsitoBase();
            pEsito.Titolo = "Verifica intervallo date";

            // Equal dates count as an error: the start must be strictly before the end.
            if(pDal >= pAl)
            {
                pEsito.Risultato = Common.GestioneErrori.EsitoOperazione.Errore;
                pEsito.Descrizione = "La data di inizio deve essere minore della data di fine";
            }

            return pEsito.IsOK;
        }

        // Iterate an IEnumerable<T> without foreach 
        // https://stackoverflow.com/questions/18813068/linq-style-iteration-of-ienumerablet
        public static IEnumerable<T> Iteratore<T>(IEnumerable<T> pElementi) where T : CBase
        {
            foreach (var item in pElementi)
                yield return item;
        }

        /// <summary>
        /// Only the literal null, in any case, and an empty array count as empty; an empty string
        /// or an empty object does not, and a null argument throws.
        /// </summary>
        public static bool JSON_IsEmpty(string pStringaJSON)
        {
            if (pStringaJSON.ToLower() == "null" || pStringaJSON == "[]")
                return true;

            return false;
        }

        /// <summary>
        /// The delay shrinks as the item count grows: 200 ms up to 10 items, then 150, 100, 50, 30
        /// and 10 ms for more than 200. With no count the full 200 ms is used.
        /// </summary>
        public static int Progresso_SuggerisciRitardo(int? pNumeroElementi = null)
        {
            int Ritardo = 200;

            if (pNumeroElementi != null)
            {
                if (pNumeroElementi > 200)
                    Ritardo = Convert.ToInt32(Ritardo * 0.05);
                else if (pNumeroElementi > 100)
                    Ritardo = Convert.ToInt32(Ritardo * 0.15);
                else if (pNumeroElementi > 50)
                    Ritardo = Convert.ToInt32(Ritardo * 0.25);
                else if (pNumeroElementi > 20)
                    Ritardo = Convert.ToInt32(Ritardo * 0.5);
                else if (pNumeroElementi > 10)
                    Ritardo = Convert.ToInt32(Ritardo * 0.75);
            }

            return Ritardo;
        }

        public static string SingolarePlurale(int pNumero, string pTestoSingolare, string pTestoPlurale, string pTestoSeZero = "", bool pIncludiNumero = true)
        {
            string Output = "";

            // The zero text is used only when supplied; otherwise zero takes the plural form, e.g.
            // "0 righe".
            if(pNumero == 0 && string.IsNullOrEmpty(pTestoSeZero) == false)
            {
                Output = pTestoSeZero;
            }
            else
            {
                if(pIncludiNumero)
                    Output = Convert.ToString(pNumero);

                if(pNumero == 1)
                {
                    Output = Output.Concatena(pTestoSingolare, " ");
                }
                else
                {
                    Output = Output.Concatena(pTestoPlurale, " ");
                }
            }

            return Output;
        }

        public static bool IEnumerable_IsEmpty<T>(IEnumerable<T> pLista)
        {
            if (pLista == null)
                return true;

            if (pLista.Any() == false)
                return true;

            return false;
        }

        // https://stackoverflow.com/questions/15308191/how-to-specify-the-type-of-a-method-parameter-to-allow-only-iallowonlytclass-o
        // By specifying an interface type in a parameter list, 
        // you allow presenting any "object" that would match the parameter contract structurally. 
        // This includes all objects that inherit (transitively) from that interface. 
        // All of them will match the compiler's type.           
        public static Type ListOfWhat(object pLista)
        {
            // The dynamic cast picks the generic overload at run time; an object that is not an
            // IList<T> fails binding there.
            return ListOfWhatGenerico((dynamic)pLista);
        }

        private static Type ListOfWhatGenerico<T>(IList<T> pLista)
        {
            return ListOfWhat(pLista);
        }

        private static Type ListOfWhat<T>(IList<T> pLista)
        {
            return typeof(T);
        }

        public static string FormattaValore(object pValore, string formatString)
        {
            if (pValore == null)
                return null;

            if (string.IsNullOrEmpty(formatString))
                return pValore.ToString();

            // Populate format with value
            var valueToFormat = pValore as IFormattable;

            // Only IFormattable values use the format, with the current culture; anything else
            // ignores it.
            if (valueToFormat != null)
            {
                // Format value as a string
                return valueToFormat.ToString(formatString, System.Globalization.CultureInfo.CurrentCulture);
            }

            // Return the text version
            return pValore.ToString();
        }

        public static bool IsValoreConMassimoNumeroDecimali(double pValore, int pNumeroDecimali)
        {
            // True when rounding to the given decimals leaves the value unchanged, e.g. 1.25 with
            // 2 decimals passes, 1.255 does not.
            return Math.Round(pValore, pNumeroDecimali) == pValore;
        }

        public static bool IsValoreConMassimoNumeroDecimali(decimal pValore, int pNumeroDecimali)
        {
            return Math.Round(pValore, pNumeroDecimali) == pValore;
        }
    }
}
