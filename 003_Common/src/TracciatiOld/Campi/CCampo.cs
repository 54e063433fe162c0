/*
 * Non-generic abstract base, derived from CBase, so that fields of every value type can be held
 * and handled through one common type.
 */
using Common.Annotazioni;
using Common.Entità;
using Common.Estensioni;
using Common.Istanza.Cache;
using Common.TracciatiOld.Struttura;
using Common.Validatori;
using System.Text.Json.Serialization;

namespace Common.TracciatiOld.Campi
{
    public abstract class CCampo : CBase
    {
        public CCampo() : base()
        {
        }
    }
}
