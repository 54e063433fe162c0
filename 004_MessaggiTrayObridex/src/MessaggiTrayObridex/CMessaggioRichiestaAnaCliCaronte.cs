/*
 * Requests one client registry record, identified by codice and password.
 */
using System;

namespace MessaggiTrayObridex
{
    public class CMessaggioRichiestaAnaCliCaronte : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// C# is case-sensitive, so codice and password are separate from the inherited Password,
        /// and both start empty rather than null.
        /// </summary>
        public string codice { get; set; } = "";
        public string password { get; set; } = "";

        public CMessaggioRichiestaAnaCliCaronte()
        {
            Action = TipoMessaggioEnum.RichiestaGetAnaCliCaronte;
        }
    }
}
