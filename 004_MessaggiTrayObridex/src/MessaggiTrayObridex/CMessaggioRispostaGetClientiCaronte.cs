/*
 * Answers RichiestaGetClientiCaronte with an outcome and a list of registry records. Unlike most
 * response lists here, Anagrafiche has no initializer and starts null.
 */
using System;
using System.Collections.Generic;
using SolteDex.Classi;

namespace MessaggiTrayObridex
{
    public class CMessaggioRispostaGetClientiCaronte :CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; }
        public List<CResGetAnaCliCaronte> Anagrafiche { get; set; }

        public CMessaggioRispostaGetClientiCaronte()
        {
            Action = TipoMessaggioEnum.RispostaGetClientiCaronte;
        }

    }
}
