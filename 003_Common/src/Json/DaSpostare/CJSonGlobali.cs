/*
 * Keeps process-wide JSON state: a single CIstanza with the default options, an encoder that
 * leaves Basic Latin and Latin-1 characters unescaped, and the resolver used for polymorphism. It
 * also holds lazily built lists of the application's own assemblies and the classes in them. The
 * static constructor builds the default export options once the other static fields are set. The
 * first read of LoadedTypes runs DefinisciEsportazioneJson on each eligible CBaseOld type, and
 * that is when those types register their export rules.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization.Metadata;

using Common;
using Common.Json.DaSpostare;
using System.Text.Unicode;

namespace Common.Json.DaSpostare
{
    #pragma warning disable CA1707 // Rimuovi i caratteri di sottolineatura dai nomi dei membri
    #pragma warning disable CA1050 // Dichiara i tipi in spazi dei nomi
    public static class Globale
    {

        // Dati globali
        public static CIstanza Istanza { get; set; } = new ();

        /// <summary>
        /// Static field initializers run before this body, so the encoder and resolver are already
        /// set when the options are built from them.
        /// </summary>
        static Globale()
        {
            Istanza.JSonOpzioniDefault.OpzioniEsportazione = Istanza.JSonOpzioniDefault.IstanzaJsonSerializerOptions();
        }

        //encoder EncoderCaratteriItaliani
        public static JavaScriptEncoder EncodersCaratteriItaliani {get; set;} = 
            JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.Latin1Supplement);

        // Assemblies e tipi caricati

        private static readonly Lazy<List<Assembly>> _executingAssemblies = new(() => GetExecutingAssemblies());
        /// <summary>
        /// A Lazy&lt;T&gt; built from a delegate defaults to thread-safe evaluation that runs once.
        /// </summary>
        public static List<Assembly> ExecutingAssemblies => _executingAssemblies.Value;

        private static readonly Lazy<List<Type>> _loadedTypes = new(() => GetLoadedTypes());
        /// <summary>
        /// The first read also runs each eligible type's export setup, once per process.
        /// </summary>
        public static List<Type> LoadedTypes => _loadedTypes.Value;

        public static IJsonTypeInfoResolver ResolverPolimorfismo {get; set;} = CRegistrazionePolimorfismo.ClassesHierarchy;

        private static List<Assembly> GetExecutingAssemblies()
        {
            // Ottieni il dominio dell'applicazione corrente
            var currentDomain = AppDomain.CurrentDomain;

            // Assemblies whose names start with "System." or "Microsoft." are skipped. Of the
            // rest, only those with an empty or missing public key token are kept.
            var retVal = new List<Assembly>();

            // Ottieni tutti gli assembly caricati nel dominio

            foreach (Assembly assembly in currentDomain.GetAssemblies().Where(x => !x.FullName!.StartsWith("System.") && !x.FullName.StartsWith("Microsoft.")).ToList())
            {
                // Ottieni il token della chiave pubblica del nome
                byte[]? publicKeyToken = assembly.GetName().GetPublicKeyToken();

                // Se il token è null o vuoto, è un assembly no di sistema siamo nell'app
                if (publicKeyToken == null || publicKeyToken.Length == 0)
                    retVal.Add(assembly);
            }

            // Finding none is treated as an error, which surfaces on the first read of
            // ExecutingAssemblies or LoadedTypes.
            if (retVal.Count == 0)
                throw new JsonException("Nessun assembly non di sistema caricato nell'applicazione.");

            return retVal;
        }

        private static List<Type> GetLoadedTypes()
        {
            var retVal = new List<Type>();

            foreach (Assembly assembly in ExecutingAssemblies)
            {
                // Only public, non-sealed, non-generic classes are kept, so the export setup never
                // runs for a sealed or generic CBaseOld subclass.
                retVal.AddRange(assembly.GetTypes()
                                        .Where(t => t.IsClass && t.IsPublic
                                                    && !t.IsSealed && !t.IsGenericType
                                            ).ToList()
                );
            }

            EseguiDefinisciEsportazioneJson(retVal);
            return retVal;
        }

        private static void EseguiDefinisciEsportazioneJson(List<Type> pLoadedTypes)
        {
                //esegue il codice di impostazione del default per l'esportazione json
            foreach (Type loadedType in pLoadedTypes)
            {
                if (typeof(CBaseOld).IsAssignableFrom(loadedType))
                {
                    // Abstract types and types without a public parameterless constructor are
                    // skipped, because an instance is needed only to call the method on.
                    if (loadedType.GetConstructor(Type.EmptyTypes) != null && !loadedType.IsAbstract)
                    {
                        var instance = Activator.CreateInstance(loadedType);
                        // The method is looked up by name among public methods and called with no
                        // arguments. A type that lacks it is passed over.
                        var method = loadedType.GetMethod("DefinisciEsportazioneJson");
                        method?.Invoke(instance, null);
                    }
                    
                }
            }
        }


    }



    public class CIstanza
    {
        /// <summary>
        /// The default options object that CJSonOpzioni copies its rules from.
        /// </summary>
        public CJSonOpzioniDefault JSonOpzioniDefault { get; set; } = new();

    }
}
#pragma warning restore CA1707 // Rimuovi i caratteri di sottolineatura dai nomi dei membri
#pragma warning restore CA1050 // Dichiara i tipi in spazi dei nomi
