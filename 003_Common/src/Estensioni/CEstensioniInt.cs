/*
 * Integer extension helpers: a parity test, an inclusive range test, and choosing singular or
 * plural wording for a count, optionally prefixed by the number itself.
 */
using Common.Entità;


namespace Common.Estensioni {
    public static class CEstensioniInt {


        public static bool IsPari(this int pValore) {
            // A negative odd value gives remainder -1, not 1, so the test against 0 still reports
            // it as odd; -4 and 0 count as even.
            return (pValore % 2 == 0);
        }

        ///<summary>Indica se il valore è compreso fra due valori (inclusi)</summary>
        public static bool IsCompreso(this int pValore, int pDa, int pA) {
            //Se escono dal minimo
            if (pValore < pDa) {
                return false;
            }
            //se escono dal massimo
            if (pValore > pA) {
                return false;
            }
            // Both bounds are inclusive, so 5 between 5 and 10 is true; if pDa is greater than pA,
            // no value passes.
            return true;
        }
        public static string SingolarePlurale(this int pNumero, string pTestoSingolare, string pTestoPlurale, string pTestoSeZero = "", bool pIncludiNumero = true) {
            string risultato = "";
            //valore 0
            if (pNumero == 0 && string.IsNullOrEmpty(pTestoSeZero) == false) {
                // Zero uses the special text only when one is given; with an empty pTestoSeZero, 0
                // falls through to the plural branch.
                risultato = pTestoSeZero;
            } else {
                if (pIncludiNumero) {
                    risultato = Convert.ToString(pNumero);
                }
                // Only exactly 1 is singular, so -1 and 0 both take the plural text.
                if (pNumero == 1) {
                    risultato = CStringhe.Concatena(risultato, pTestoSingolare, " ", false);
                } else {
                    risultato = CStringhe.Concatena(risultato, pTestoPlurale, " ", false);
                }
            }
            return risultato;
        }

        ///<summary>Restituisce il testo singolare plurale</summary>
        ///<param name="pOggetto">Deve essere l'oggetto da caldo</param>
        public static string SingolarePlurale<T>(this int pNumero, T pOggetto) where T : CBase {
            // The entity's own singular and plural class names are the wording, with no zero text
            // and the number included.
            return CStringhe.SingolarePlurale(pNumero, pOggetto.GetNomeClasse_Singolare, pOggetto.GetNomeClasse_Plurale, "", true);
        }
    }
}
