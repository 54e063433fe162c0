/*
 * Left-aligned text field whose text is taken as its value unchanged.
 */
using Common.Annotazioni;
using Common.Entità;
using Common.Istanza.Cache;
using Common.Validatori;

namespace Common.TracciatiOld.Campi
{
    public class CCampoStringa : CCampo<string>
    {
        public CCampoStringa() : base()
        {
            this.Allineamento = Campo_Allineamento.Sinistra;
        }

        public override bool IsDefaultValue(object pValore)
        {
            // Empty text also counts as default, so a mandatory empty string fails validation and
            // is written as empty or as the replacement value.
            if (base.IsDefaultValue(pValore)) return true;

            return string.IsNullOrEmpty(this.Valore);
        }
        public override string ConvertiValoreTracciatoInValore()
        {
            return ValoreTracciato;
        }
    }
}
