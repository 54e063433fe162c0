/*
 * Holds the process-wide application object: CApp groups shared services such as validation,
 * cache, file system, Istat, error handling, LINQ helpers and random generation, along with date
 * formats and helper methods. Globale.App exposes one instance statically. Constructing CApp
 * switches the thread culture to it-IT and then copies that culture's formats into a CCultureInfo.
 * Inizializza must be called afterwards to build the cache, file system and Istat objects, while
 * the error handler is created only by InizializzaErrori. Resource lookup and the date-conditioned
 * debugger break go through Globale.App rather than the instance they are called on.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;

using Common.Entità;
using Common.FileSystem;
using Common.Istanza.Cache;
using Common.Istat;
using Common.Varie;

namespace Common.Istanza
{
    /// <summary>
    /// Classe di base per l'oggetto globale di BRATEVIK.
    /// </summary>
    public class CApp
    {
        /// <summary>
        /// Indica se l'applicazione è in modalità debug. Se si, può richiedere più tempo per ecxecuzione e può dare altri messaggi di errore.
        /// </summary>
        public bool IsDebugging { get; set; }
        public string GetCaratteriNumerici
        {
            get { return "0123456789"; }
        }
        public string GetCaratteriAlfabeticiMaiuscoli
        {
            get { return "ABCDEFGHIJKLMNOPQRSTUVWXYZ"; }
        }
        public string GetCaratteriAlfabeticiMinuscoli
        {
            get { return GetCaratteriAlfabeticiMaiuscoli.ToLower(); }
        }
        /// <summary>
        /// Lowercase letters come first, then uppercase, giving 52 characters.
        /// </summary>
        public string GetCaratteriAlfabetici
        {
            get { return GetCaratteriAlfabeticiMinuscoli + GetCaratteriAlfabeticiMaiuscoli; }
        }
        /// <summary>
        /// Adds the ten digits after the 52 letters, for 62 characters in all.
        /// </summary>
        public string GetCaratteriAlfabeticiNumerici
        {
            get { return GetCaratteriAlfabetici + GetCaratteriNumerici; }
        }
        public Common.Validatori.GestoreValidazioneEntità GestoreValidazione { get; set; } = new Common.Validatori.GestoreValidazioneEntità();
        public CIstat Istat { get; set; }
        public Common.GestioneErrori.CGestoreErroriBase Errori { get; set; }
        public CFileSystem FileSystem { get; set; }
        public CCultureInfo CultureInfoCache { get; set; }
        /// <summary>
        /// Index i runs 0 to 11 and IstanziaMese stores i + 1, so index 0 becomes Numero 1 with
        /// "Gen" and "Gennaio". Each call builds a fresh list of twelve new objects.
        /// </summary>
        public List<T> IstanziaMesi<T>() where T : class, Common.Varie.IMese, new()
        {
            List<T> toReturn = new List<T>();
            string[] lDescrizioniEstese = new string[] { "Gennaio", "Febbraio", "Marzo", "Aprile", "Maggio", "Giugno", "Luglio", "Agosto", "Settembre", "Ottobre", "Novembre", "Dicembre" };
            string[] lDescrizioni = new string[] { "Gen", "Feb", "Mar", "Apr", "Mag", "Giu", "Lug", "Ago", "Set", "Ott", "Nov", "Dic" };
            for (int i = 0; i < 12; i++)
            {
                toReturn.Add(IstanziaMese<T>(i, lDescrizioni[i], lDescrizioniEstese[i]));
            }
            return toReturn;
        }
        /// <summary>
        /// Virtual, so a derived app can set extra per-month data; i is zero-based and the stored
        /// Numero is one-based.
        /// </summary>
        public virtual T IstanziaMese<T>(int i, string pDescrizioneBreve, string pDescrizioneEstesa) where T : class, Common.Varie.IMese, new()
        {
            var toReturn = new T
            {
                Numero = i + 1,
                DescrizioneBreve = pDescrizioneBreve,
                DescrizioneEstesa = pDescrizioneEstesa
            };
            return toReturn;
        }
		/// <summary>
		/// UseShellExecute makes the operating system shell choose the program associated with the
		/// path. A plain process start would instead try to run the file itself.
		/// </summary>
		public void OpenWithDefaultProgram(string pPercorso)
		{
            Process.Start(new ProcessStartInfo(pPercorso) { UseShellExecute = true });
        }
        public virtual CGestoreCache IstanziaGestoreCache()
        {
            return new CGestoreCache();
        }
        public CGestoreCache GestoreCache { get; set; }
        /// <summary>
        /// Order: IsDebugging is read, then validation and cache are built, then file system and
        /// Istat. Errori is not touched here.
        /// </summary>
        public virtual void Inizializza()
        {
            // Sampled once at this call, so a debugger attached later is not reflected until
            // Inizializza runs again.
            IsDebugging = System.Diagnostics.Debugger.IsAttached;

            // Replaces the validator created by the property initializer, so any validator
            // assigned before Inizializza is discarded.
            GestoreValidazione = new Common.Validatori.GestoreValidazioneEntità();

            GestoreCache = IstanziaGestoreCache();

            // FileSystem and Istat are created only when null, so instances assigned before this
            // call survive.
            InizializzaFileSystem();

            InizializzaIstat();
        }
        /// <summary>
        /// Finds a manifest resource whose name ends with pNome, case-insensitively. Errors are
        /// reported through the global app's Errori, not this instance's, so that handler must
        /// exist before the call.
        /// </summary>
        public Stream GetStreamRisorsaIncorporata(string pNome, Assembly pAssemblyInCuiCercare)
        {
            string lSuffisso = pNome;
            // The leading dot anchors the match to a whole name segment. "dati.csv" becomes
            // ".dati.csv", which matches "X.Risorse.dati.csv" but not "X.Risorse.altridati.csv".
            if (!pNome.StartsWith("."))
            {
                lSuffisso = "." + lSuffisso;
            }
            // Requiring exactly one match keeps the returned stream from depending on manifest
            // order when two folders hold a file with the same name.
            List<string> lTrovate = pAssemblyInCuiCercare.GetManifestResourceNames().Where(n => n.EndsWith(lSuffisso, StringComparison.OrdinalIgnoreCase)).ToList();
            if (lTrovate.Count == 0)
            {
                Globale.App.Errori.RaiseError(new InvalidOperationException($"Nessuna risorsa trovata con nome '{pNome}' nell'assembly '{pAssemblyInCuiCercare.FullName}'."));
            }
            if (lTrovate.Count > 1)
            {
                Globale.App.Errori.RaiseError(new InvalidOperationException($"Trovate più risorse con nome '{pNome}' nell'assembly '{pAssemblyInCuiCercare.FullName}'."));
            }

            return pAssemblyInCuiCercare.GetManifestResourceStream(lTrovate[0]);
        }
        public string GetTestoDaRisorsaIncorporata(string pNome, Assembly pAssemblyInCuiCercare)
        {
            using (var lStream = GetStreamRisorsaIncorporata(pNome, pAssemblyInCuiCercare))
            using (var lReader = new StreamReader(lStream))
            {
                return lReader.ReadToEnd();
            }
        }
        /// <summary>
        /// Returns each line without its terminator. An empty resource gives an empty list, and
        /// ignoraPrimaRiga drops a header line first.
        /// </summary>
        public List<string> GetListaDiStringheDaRisorsaIncorporata(string pNome, Assembly pAssemblyInCuiCercare, bool ignoraPrimaRiga = false)
        {
            List<string> toReturn = new List<string>();
            using (var lStream = GetStreamRisorsaIncorporata(pNome, pAssemblyInCuiCercare))
            using (var lReader = new StreamReader(lStream))
            {
                if (ignoraPrimaRiga)
                {
                    lReader.ReadLine();
                }
                string lLinea;
                while ((lLinea = lReader.ReadLine()) != null)
                {
                    toReturn.Add(lLinea);
                }
            }
            return toReturn;
        }
        /// <summary>
        /// Virtual getter over the private field. SetLINQ changes what the base getter returns, but
        /// an override of LINQ may ignore it.
        /// </summary>
        virtual public CLINQCommon LINQ
        {
            get { return _LINQ; }
        }
        public void SetLINQ<T>(T value) where T : CLINQCommon
        {
            _LINQ = value;
        }
        private CLINQCommon _LINQ { get; set; } = new CLINQCommon();
        public CRandomGenerator RandomGenerator { get; set; } = new CRandomGenerator();
        /// <summary>
        /// The culture is set before CultureInfoCache is created because CCultureInfo reads
        /// CurrentCulture in its constructor. Reversing the order would cache the previous
        /// culture's formats.
        /// </summary>
        public CApp()
        {
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
            System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("it-IT");
            CultureInfoCache = new();
        }
        /// <summary>
        /// Creates the default error handler only if none was assigned, so a derived handler set
        /// earlier is kept.
        /// </summary>
        public virtual void InizializzaErrori()
        {
            if (Errori == null)
            {
                Errori = new Common.GestioneErrori.CGestoreErroriBase();
            }
        }
        public virtual void InizializzaFileSystem()
        {
            if (FileSystem == null)
            {
                FileSystem = new Common.FileSystem.CFileSystem();
            }
        }
        public virtual void InizializzaIstat()
        {
            if (Istat == null)
            {
                Istat = new Common.Istat.CIstat();
            }
        }
        public Guid NewFakeID
        {
            get
            {
                return Guid.Empty;
            }
        }

        public int Contatore { get; set; }
        /// <summary>
        /// Fixed Italian-style patterns, independent of the culture-derived values in
        /// CultureInfoCache. Derived apps may override them.
        /// </summary>
        public virtual string FORMATO_DATAIT_CORTO { get; set; } = "dd/MM/yy";
        public virtual string FORMATO_DATAIT { get; set; } = "dd/MM/yyyy";
        public virtual string FORMATO_DATAORAIT_LUNGO { get; set; } = "dd/MM/yyyy HH:mm";
        public virtual string FORMATO_DATAORAIT_CORTO { get; set; } = "dd/MM/yy HH:mm";
        public virtual string FORMATO_ORAIT { get; set; } = "HH:mm:ss";
        public virtual string FORMATO_ORAIT_CORTO { get; set; } = "HH:mm";
        /// <summary>
        /// Utilizzato per ordinare i campi di tipo stringa in alcuni automatismi di presentazione dell'entità (DataGrid ordinabili)
        /// </summary>
        public int LunghezzaStringaOrdinamentoNumeri { get; set; } = 10;
        /// <summary>
        /// Breaks only when today is on or after pDopoIl (inclusive) and a debugger was detected by
        /// Inizializza. The check goes through Globale.App's flag.
        /// </summary>
        public void StopIfDebugging(DateOnly pDopoIl)
		{
            if (CDateTimeBase.Today() >= pDopoIl)
			{
				Globale.App.StopIfDebugging();
			}
		}
		/// <summary>
		/// IsDebugging is false until Inizializza sets it, or until it is assigned directly, so no
		/// break happens before then.
		/// </summary>
		public void StopIfDebugging()
        {
            if (IsDebugging)
            {
                System.Diagnostics.Debugger.Break();
            }
        }
        public void LogIfDebugging(string pTesto)
        {
            if (IsDebugging)
            {
                CDebug.ScriviLog(pTesto);
            }
        }
        public string GetCartellaPrincipale
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
        /// <summary>
        /// Istanzia una classe base (es., CDato, CDatoImmagine, CDatoEsterno). 
        /// Utilizza il constraint where T : CBase per dare la possibilità di personalizzare la funzione per sottotipi di CBase (es. DTO, Entità)
        /// </summary>
        public T IstanziaCBase<T>() where T : CBase
        {
            // Delegates to the Type overload and casts the result to T.
            return (T)IstanziaCBase(typeof(T));
        }
        /// <summary>
        /// Activator needs a public parameterless constructor. The `as` cast yields null when the
        /// created object is not a CBase.
        /// </summary>
        public CBase IstanziaCBase(Type pTipo)
        {
            return Activator.CreateInstance(pTipo) as CBase;
        }
        public void ScriviRigheVuote(int pNumeroRighe = 5)
        {
            StopIfDebugging();
            for (var i = 0; i < pNumeroRighe; i++)
            {
            }
        }

        /// <summary>
        /// GetEntryAssembly can be null in some hosting cases, and the method then returns an empty
        /// string instead of null.
        /// </summary>
        public string GetApplicationName()
        {
            var assembly = Assembly.GetEntryAssembly();
            return assembly?.GetName().Name ?? string.Empty;
        }
        public string GetProcessName()
        {
            return Process.GetCurrentProcess().ProcessName;
        }
        public string GetAppDomainName()
        {
            return AppDomain.CurrentDomain.FriendlyName;
        }
        public string GetExecutablePath()
        {
            // Environment.ProcessPath may be null when the path cannot be determined, and the
            // method maps that to an empty string.
            return Environment.ProcessPath ?? string.Empty;
        }
    }
    /// <summary>
    /// Classe con tutte le caratteristiche del CultureInfo; utilizzato per velocizzare le funzioni ToString() ecc., perchè ogni volta creano un oggetto CultureInfo, molto lento (!).
    /// </summary>
    public class CCultureInfo
    {
        public string FormatoData8 { get; set; } = "dd/MM/yy";
        public string FormatoData10 { get; set; } = "dd/MM/yyyy";
        public string FormatoDataEstesa { get; set; } = "dddd d MMMM yyyy";
        public string FormatoOraMinuti { get; set; } = "HH:mm";
        public string FormatoOraMinutiSecondi { get; set; } = "HH:mm:ss";
        public string FormatoData10OraMinuti { get; set; } = "dd/MM/yyyy HH:mm";
        public string FormatoData10OraMinutiSecondi { get; set; } = "dd/MM/yyyy HH:mm:ss";
        public string SeparatoreDecimale { get; set; } = ",";
        public string SeparatoreMigliaia { get; set; } = ".";
        public int CifreDecimaliDefault { get; set; } = 2;
        public int CifreDecimaliPercentualeDefault { get; set; } = 2;
        public int CifreDecimaliValutaDefault { get; set; } = 2;
        public string SimboloValuta { get; set; } = "€";
        public CCultureInfo()
        {
            // Reads CurrentCulture once, so the values reflect the culture at construction time
            // and do not follow later culture changes.
            var lCulturaInfo = System.Globalization.CultureInfo.CurrentCulture;
            // Shortens the year in the short date pattern: "dd/MM/yyyy" becomes "dd/MM/yy". A
            // pattern without "yyyy" is left unchanged.
            FormatoData8 = lCulturaInfo.DateTimeFormat.ShortDatePattern.Replace("yyyy", "yy");
            FormatoData10 = lCulturaInfo.DateTimeFormat.ShortDatePattern;
            FormatoDataEstesa = lCulturaInfo.DateTimeFormat.LongDatePattern;
            // Both date-time formats combine the culture's short date pattern with its short or
            // long time pattern.
            FormatoData10OraMinuti = lCulturaInfo.DateTimeFormat.ShortDatePattern + " " + lCulturaInfo.DateTimeFormat.ShortTimePattern;
            FormatoData10OraMinutiSecondi = lCulturaInfo.DateTimeFormat.ShortDatePattern + " " + lCulturaInfo.DateTimeFormat.LongTimePattern;
            FormatoOraMinuti = lCulturaInfo.DateTimeFormat.ShortTimePattern;
            FormatoOraMinutiSecondi = lCulturaInfo.DateTimeFormat.LongTimePattern;
            SeparatoreDecimale = lCulturaInfo.NumberFormat.NumberDecimalSeparator;
            SeparatoreMigliaia = lCulturaInfo.NumberFormat.NumberGroupSeparator;
            SimboloValuta = lCulturaInfo.NumberFormat.CurrencySymbol;
            CifreDecimaliDefault = lCulturaInfo.NumberFormat.NumberDecimalDigits;
            CifreDecimaliPercentualeDefault = lCulturaInfo.NumberFormat.PercentDecimalDigits;
            CifreDecimaliValutaDefault = lCulturaInfo.NumberFormat.CurrencyDecimalDigits;
        }
    }

    /// <summary>
    /// Static access point for the single application object used across the code.
    /// </summary>
    public static class Globale
    {
        /// <summary>
        /// Initialized when Globale is first used. That creates a base CApp and sets the thread
        /// culture, and a derived app can replace it afterwards.
        /// </summary>
        public static CApp App { get; set; } = new CApp();
    }
}
