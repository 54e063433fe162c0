/*
 * CSV field location: a zero-based column index in a line split on the separator of the tracciato
 * that owns the field's record. ContenutoIn must be a CRecordOld whose tracciato is a
 * CTracciatoCSV.
 */
using Common.TracciatiOld.Struttura;
using System;
using System.Linq;

namespace Common.TracciatiOld.Campi
{
    public class CCampoCSV<T> : CCampo_Struttura<T>
    {
        public int Indice { get; set; }
        public CCampoCSV(int pIndice) : base()
        {
            this.Indice = pIndice;
        }

        public override string Scrivi(string pRiga, string pValore)
        {
            dynamic vTracciato = (Campo.ContenutoIn as CRecordOld)!.GetTracciato<CTracciatoConRecord>();

            // Passing a dynamic value makes the runtime infer T0 from the tracciato's actual
            // CTracciatoCSV type, which gives typed access to SeparatoreCampi.
            string vSeparatore = CastAsTracciatoConT(vTracciato).SeparatoreCampi;
            int vIndice = Indice;
            if (string.IsNullOrEmpty(pRiga))
                pRiga = string.Concat(Enumerable.Repeat(vSeparatore, vIndice));

            var vCampi = pRiga.Split(vSeparatore);

            if (vCampi.Length <= vIndice)
                Array.Resize(ref vCampi, vIndice + 1);

            vCampi[vIndice] = pValore;

            return string.Join(vSeparatore, vCampi);
        }

        private CTracciatoCSV<T0> CastAsTracciatoConT<T0>(CTracciatoCSV<T0> pTracciato) where T0 : CRecordOld
        {
            return pTracciato;
        }
        public override string Leggi(string pRiga)
        {
            dynamic vTracciato = (Campo.ContenutoIn as CRecordOld)!.GetTracciato<CTracciatoConRecord>();

            string vSeparatore = CastAsTracciatoConT(vTracciato).SeparatoreCampi;
            int vIndice = Indice;
            var vCampi = pRiga.Split(vSeparatore);
            return vCampi[vIndice];
        }
    }
}
