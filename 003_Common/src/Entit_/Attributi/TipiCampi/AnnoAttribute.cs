/*
 * Year properties use the inherited numeric check, so any decimal places are rejected by default.
 */
using Common.Validatori;

namespace Common.Entità.Attributi.TipiCampi
{
    public class AnnoAttribute : TipoCampoNumericoAttribute
    {
    }
}
