/*
 * Defines the reply to a hello exchange, tagged with RispostaHello and carrying no fields.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaHello : CMessaggioNamedPipesBase
    {
        public CMessaggioRispostaHello()
        {
            Action = TipoMessaggioEnum.RispostaHello;
        }

    }
}
