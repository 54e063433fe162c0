using Common.Istanza;
using Common.Validatori;

namespace Common.Entità.Attributi.TipiCampi
{
    public class ValutaAttribute : TipoCampoNumericoAttribute
    {
        /// <summary>
        /// The allowed decimals come from the cached culture's default currency digits, read at
        /// construction.
        /// </summary>
        public ValutaAttribute()
        {
            CCultureInfo vCultura = Globale.App.CultureInfoCache;
            NumeroDecimali = vCultura.CifreDecimaliValutaDefault;
        }
    }
}
