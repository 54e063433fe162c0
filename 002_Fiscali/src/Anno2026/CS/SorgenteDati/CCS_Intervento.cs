/*
 * Models one intervention of the Superbonus communication: its type, bonus flag, building number,
 * continuation flag and payment amounts, plus the property units it covers. Units sit in a private
 * list, shown read-only, and are added through AggiungiUnitàImmobiliare, which rejects a unit
 * already present by cadastral data or by registration request number.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using Common.Entità;

    /// <summary>
    /// Classe Intervento.
    /// </summary>
    public class CCS_Intervento : CBase
    {
        public string Progressivo { get; set; }

        public CS_TipoIntervento TipoIntervento { get; set; }

        public CS_SuperBonus SuperBonus { get; set; }

        public int ProgressivoEdificio { get; set; }

        public CS_ProsecuzioneIntervento FlagProsecuzioneIntervento { get; set; }

        public int ImportoBonifico { get; set; }

        public int ImportoAltreModalità { get; set; }

        /// <summary>
        /// Sezione UNITÀ IMMOBILIARE REALIZZATE / OGGETTO DEGLI INTERVENTI.
        /// </summary>
        [MinLength(1)]
        public IReadOnlyList<CCS_UnitàImmobiliare> UnitàImmobiliari =>
            _unitàImmobiliari;

        /// <summary>
        /// A unit counts as already present when it and a listed unit both have DatiCatastali with
        /// equal Foglio, Particella, EstensioneParticella and Subalterno. It also counts when both
        /// have DomandaAccatastamento with equal NumeroDomanda. A unit with neither set never
        /// matches.
        /// </summary>
        public void AggiungiUnitàImmobiliare(CCS_UnitàImmobiliare pUnitàImmobiliare)
        {
            if (_unitàImmobiliari.Any(x =>
                (pUnitàImmobiliare.DatiCatastali != null &&
                x.DatiCatastali != null &&
                    x.DatiCatastali.Foglio == pUnitàImmobiliare.DatiCatastali.Foglio &&
                    x.DatiCatastali.Particella == pUnitàImmobiliare.DatiCatastali.Particella &&
                    x.DatiCatastali.EstensioneParticella == pUnitàImmobiliare.DatiCatastali.EstensioneParticella &&
                    x.DatiCatastali.Subalterno == pUnitàImmobiliare.DatiCatastali.Subalterno) ||
                (pUnitàImmobiliare.DomandaAccatastamento != null &&
                x.DomandaAccatastamento != null &&
                    x.DomandaAccatastamento.NumeroDomanda == pUnitàImmobiliare.DomandaAccatastamento.NumeroDomanda)))
            {
                // The message names the unit through its ToString, so it shows the cadastral data
                // or the request, whichever the unit has.
                throw App.Errori.RaiseDuplicateValueException($"{pUnitàImmobiliare}: già presente nella dichiarazione");
            }

            _unitàImmobiliari.Add(pUnitàImmobiliare);
        }

        /// <summary>
        /// Testo da visualizzare per questo oggetto.
        /// </summary>
        /// <returns>La stringa indicante il progressivo dell'intervento.</returns>
        public override string ToString()
        {
            return "Intervento " + Progressivo;
        }

        private readonly List<CCS_UnitàImmobiliare> _unitàImmobiliari = new List<CCS_UnitàImmobiliare>();
    }
}
