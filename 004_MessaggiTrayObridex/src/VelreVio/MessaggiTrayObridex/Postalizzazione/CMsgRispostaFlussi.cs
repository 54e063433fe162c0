/*
 * Answers RichiestaStatoFlussiPostalizzazione, inheriting Esito and SessionData from CMsgResBase.
 */
using MessaggiTrayObridex;
using System;

namespace VelreVio.MessaggiTrayObridex.Postalizzazione
{
    public class CMsgRispostaFlussi : CMsgResBase
    {
        public CMsgRispostaFlussi()
        {
            Action = TipoMessaggioEnum.RispostaStatoFlussiPostalizzazione;
        }
    }
}
