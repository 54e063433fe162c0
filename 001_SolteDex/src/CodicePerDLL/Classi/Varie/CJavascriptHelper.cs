/*
 * Fills a JavaScript template by replacing <<NAME>> placeholders. SetTemplate stores the text, and
 * ApplyReplacements returns a filled copy, leaving the stored template unchanged.
 */
using SolteDex.Classi;
using System;
using System.Collections.Generic;

namespace CodicePerDLL.Classi.Varie
{
    public class CJavascriptHelper
    {
        private string? _template;
        public CJavascriptHelper()
        {
            _template = "";
        }

        public string SetTemplate(string? template)
        {
            this._template = template; 
            return _template;
        }
        public string ApplyReplacements(Dictionary<string, string>? replacements =null)
        {
            string finalCode = _template;

            // Sostituisce <<DEBUGGER>>
            string debuggerStatement = CIstanzaScraping.IsDebugging || CIstanzaScraping.modalitaDebug? "debugger;" : "  ";
            finalCode = finalCode.Replace("<<DEBUGGER>>", debuggerStatement);

            // Applica le eventuali sostituzioni dal dizionario
           
            if (replacements == null)
            { 
                return finalCode; 
            }
            foreach (var kvp in replacements)
            {
                string placeholder = "<<" + kvp.Key + ">>";
                finalCode = finalCode.Replace(placeholder, kvp.Value);
            }

            return finalCode;
        }
       
    }
}
