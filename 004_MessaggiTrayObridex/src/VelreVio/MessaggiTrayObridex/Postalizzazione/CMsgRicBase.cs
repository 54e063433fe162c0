/*
 * Base for postal requests; each one carries a CLicenza.
 */
using MessaggiTrayObridex;

namespace VelreVio.MessaggiTrayObridex.Postalizzazione
{
    public class CMsgRicBase : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// Has no initializer and no constructor sets it, so it stays null until the sender assigns
        /// it.
        /// </summary>
        public CLicenza Licenza { get; set; }
    }
}
