using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Caching;

namespace SolteDex.Classi
{
    /// <summary>
    /// Impostazioni e servizi comuni a tutto il processo; i valori li imposta il programma chiamante.
    /// </summary>
    public static class CIstanzaScraping
    {
        /// <summary>
        /// Modalità debug: aggiunge 'debugger;' agli script
        /// </summary>
        public static bool modalitaDebug { get; set; } = false;

        /// <summary>
        /// Indica che al processo è collegato un debugger
        /// </summary>
        public static bool IsDebugging { get; set; } = Debugger.IsAttached;

        /// <summary>
        /// Esecuzione lanciata dall'ambiente di sviluppo
        /// </summary>
        public static bool EsecuzioneDaVisualStudio { get; set; } = false;

        /// <summary>
        /// Il programma chiamante è Obridex (altrimenti Caronte): cambia percorsi, nome del log e titolo
        /// </summary>
        public static bool eseguitoDaObridex { get; set; } = false;

        /// <summary>
        /// Considera la pagina pronta al DOMContentLoaded invece che al NavigationCompleted
        /// </summary>
        public static bool usaAttesaDOMInveceDiCompleted { get; set; } = false;

        /// <summary>
        /// Sottocartella di %APPDATA% del prodotto
        /// </summary>
        public static string nomeProdotto { get; set; } = "";

        /// <summary>
        /// Identificativi SDI delle fatture già gestite, che non vanno riscaricate
        /// </summary>
        public static ICollection<string> ElencoSDITMax { get; set; } = new HashSet<string>();

        /// <summary>
        /// Cache dei dati comune al processo
        /// </summary>
        public static ObjectCache CacheDati { get; set; } = MemoryCache.Default;

        /// <summary>
        /// Corrispondenza fra provincia e provincia del catasto
        /// </summary>
        public static CMappingProvinceVsCatasto MappingProvinceVsCatasto { get; set; } = new CMappingProvinceVsCatasto();

        /// <summary>
        /// Secondi trascorsi dal 01/01/1970 (UTC), usati come parametro 'v' delle url REST
        /// </summary>
        public static long GetUnixTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Scrive il messaggio solo quando il processo è sotto debug
        /// </summary>
        public static void LogIfDebugging(string pMessaggio)
        {
            if (IsDebugging)
            {
                Debug.WriteLine(pMessaggio);
            }
        }
    }
}
