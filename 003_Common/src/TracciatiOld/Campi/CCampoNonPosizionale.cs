/*
 * Base for field structures that locate a value by a key, not a position; subclasses supply Chiave
 * and the read and write logic.
 */
using Common.Annotazioni;
using Common.Entità;
using Common.Estensioni;
using Common.Istanza.Cache;
using Common.TracciatiOld.Struttura;
using Common.Validatori;

namespace Common.TracciatiOld.Campi
{
    public abstract class CCampoNonPosizionale<T> : CCampo_Struttura<T> where T : class
    {
        protected CCampoNonPosizionale() : base()
        {
        }
        public abstract string Chiave { get; }
    }
}
