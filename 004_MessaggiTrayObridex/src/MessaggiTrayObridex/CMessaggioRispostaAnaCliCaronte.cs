/*
 * Answers RichiestaGetAnaCliCaronte with an outcome and one registry record. Both Esito and
 * Anagrafica start null, so readers must check them before use.
 */
using System;
using SolteDex.Classi;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaAnaCliCaronte : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; }
        public CResGetAnaCliCaronte Anagrafica { get; set; }

        public CMessaggioRispostaAnaCliCaronte()
        {
            Action = TipoMessaggioEnum.RispostaGetAnaCliCaronte;
        }

        

    }
}
