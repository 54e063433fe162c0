/*
 * Base for groups of non-positional fields: subclasses supply an identifier and a standard field
 * length, progressives advance by one, and a group is importable only when it holds significant
 * values.
 */
using Common.Entità;
using Common.Istanza.Cache;
using Common.TracciatiOld.Struttura;
using Common.Validatori;

namespace Common.TracciatiOld.Campi
{
    public abstract class CGruppoCampiNonPosizionali : CGruppoCampi
    {
        protected CGruppoCampiNonPosizionali() : base()
        {
        }

        public abstract string GetIdentificativo();
        public abstract int GetLunghezzaStandardCampo();
        public override int GetProgressivoSuccessivo(int pValoreAttuale)
        {
            return pValoreAttuale + 1;
        }
        public override bool PuòEssereImportato()
        {
            return ContieneValoriSignificativi();
        }
    }
}
