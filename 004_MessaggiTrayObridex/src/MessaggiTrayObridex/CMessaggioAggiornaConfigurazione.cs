/*
 * Defines the request for a configuration update; its constructor only replaces the base default
 * Action with RichiestaAggiornamentoConfigurazione.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioAggiornaConfigurazione : CMessaggioNamedPipesBase
    {
        public CMessaggioAggiornaConfigurazione()
        {
            Action = TipoMessaggioEnum.RichiestaAggiornamentoConfigurazione;
        }
    }
}
