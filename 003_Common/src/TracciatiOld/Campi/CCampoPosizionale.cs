/*
 * Fixed-width field location: a one-based start column, offset by the Posizione of the containing
 * CGruppoCampi when there is one, spanning the field's Lunghezza.
 */
using Common.Entità;
using Common.Validatori;
using System.Collections.Generic;

namespace Common.TracciatiOld.Campi
{
    public class CCampoPosizionale<T> : CCampo_Struttura<T>
    {
        public int Inizio { get; set; }
        public CCampoPosizionale(int pInizio) : base()
        {
            this.Inizio = pInizio;
        }
        int GetPosizioneInizioNelTracciato()
        {
            var vPosizione = Campo.ContenutoIn is Common.TracciatiOld.Struttura.CGruppoCampi vGruppoCampi ? vGruppoCampi.Posizione : 0;
            int vPosizioneInizioNelTracciato = Inizio + vPosizione;

            return vPosizioneInizioNelTracciato;
        }

        public override string Leggi(string pRiga)
        {
            int vPosInizio = GetPosizioneInizioNelTracciato();
            // A line shorter than the field's end makes Substring throw.
            return pRiga.Substring(vPosInizio - 1, Campo.Lunghezza);
        }

        public override string Scrivi(string pRiga, string pValore)
        {
            int vPosInizio = GetPosizioneInizioNelTracciato();
            // The line is first space-padded to the field's last column, then exactly
            // pValore.Length characters are replaced: with Inizio 3 and Lunghezza 4, line "ab" and
            // value "1234" give "ab1234".
            pRiga = pRiga.PadRight(vPosInizio + Campo.Lunghezza - 1, ' ');

            var vIndice = vPosInizio - 1;
            pRiga = pRiga.Remove(vIndice, pValore.Length);
            pRiga = pRiga.Insert(vIndice, pValore);
            return pRiga;
        }
    }
}
