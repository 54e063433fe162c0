/*
 * Answers RichiestaDettagliFlussoPostalizzazione, inheriting Esito and SessionData from
 * CMsgResBase.
 */
using MessaggiTrayObridex;
using System;

namespace VelreVio.MessaggiTrayObridex.Postalizzazione
{
    public class CMsgRispostaDettaglioFlusso: CMsgResBase
    {
        public CMsgRispostaDettaglioFlusso()
        {
            Action = TipoMessaggioEnum.RispostaDettagliFlussoPostalizzazione;
        }
    }
}
