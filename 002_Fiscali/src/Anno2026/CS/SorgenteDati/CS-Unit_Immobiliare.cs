/*
 * Models one property unit of an intervention: whether it is residential, its appurtenances, its
 * cadastral data or registration request, and the subjects the expense is attributed to.
 * AggiungiSoggettoSpesa links each subject back to this unit, so the subject's
 * DefinisciSituazioneParticolare can read the unit's Tipo.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using Common.Entità;

    /// <summary>
    /// Classe Unità Immobiliare.
    /// </summary>
    public class CCS_UnitàImmobiliare : CBase
    {
        public CS_TipoUnitàImmobiliare Tipo { get; set; }

        public int NumeroPertinenze { get; set; }

        public CCS_DatiCatastali DatiCatastali { get; set; }

        public CCS_DomandaAccatastamento DomandaAccatastamento { get; set; }

        /// <summary>
        /// Sezione SOGGETTI CUI È ATTRIBUITA LA SPESA.
        /// </summary>
        [MinLength(1)]
        public IReadOnlyList<CCS_SoggettiSpesa> SoggettiSpesa => _soggettiSpesa;

        public void AggiungiSoggettoSpesa(CCS_SoggettiSpesa pSoggettoSpesa)
        {
            // Duplicates are judged by CodiceFiscale alone, so two subjects that both have a null
            // code also count as duplicates.
            if (_soggettiSpesa.Count(x => x.CodiceFiscale == pSoggettoSpesa.CodiceFiscale) > 0)
            {
                throw App.Errori.RaiseDuplicateValueException($"{pSoggettoSpesa}: già presente nella dichiarazione");
            }

            pSoggettoSpesa.UnitàImmobiliare = this;
            _soggettiSpesa.Add(pSoggettoSpesa);
        }

        /// <summary>
        /// Cadastral data wins when both are set; this text also names the unit in the duplicate
        /// messages of CCS_Intervento.
        /// </summary>
        public override string ToString()
        {
            if (DatiCatastali != null)
            {
                return DatiCatastali.ToString();
            }

            if (DomandaAccatastamento != null)
            {
                return DomandaAccatastamento.ToString();
            }

            return base.ToString();
        }

        private readonly List<CCS_SoggettiSpesa> _soggettiSpesa = new List<CCS_SoggettiSpesa>();
    }
}
