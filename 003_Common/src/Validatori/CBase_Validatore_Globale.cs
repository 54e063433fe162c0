/*
 * Validator subtype that Validazione picks by validation moment alone, without any property
 * filter; its flag defaults to true.
 */
using Common.Entità;

namespace Common.Validatori
{
    public class CBase_Validatore_Globale : CBase_Validatore
    {
        public bool DaEseguireSoloAlSalvataggio = true;
        public CBase_Validatore_Globale()
        {

        }
        public CBase_Validatore_Globale(CBaseConCampi pEntità)
            : base(pEntità)
        {
        }
    }
}
