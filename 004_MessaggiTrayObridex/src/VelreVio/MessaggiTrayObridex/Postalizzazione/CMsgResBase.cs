/*
 * Base for postal responses, giving each one an Esito and a SessionData string that start
 * non-null.
 */
using MessaggiTrayObridex;
using SolteDex.Classi;

namespace VelreVio.MessaggiTrayObridex.Postalizzazione
{
    public class CMsgResBase : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
        public string SessionData { get; set; } = "";

    }
}
