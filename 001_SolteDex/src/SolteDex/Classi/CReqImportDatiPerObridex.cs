using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles.CsvPerObridex;
using SolteDex.Classi.Dati.ImportDatiDaGC;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SolteDex.Classi
{
    /// <summary>
    /// Input for importing condominiums into the management software: source files, where to save
    /// the CSV output, options, and the data gathered so far. Several lists start as null, not
    /// empty (AnagraficheUlteriori, UnitaImmobiliari, Esercizi), so callers must check them before
    /// use.
    /// </summary>
    public class CReqImportDatiPerObridex
    {
        /// <summary>
        /// Indica un percorso dove salvare file CSV per obridex
        /// </summary>
        public string CartellaDoveSalvareFile { get; set; } = "";
        /// <summary>
        /// Indica un percorso DA CUI estrarre informazioni
        /// </summary>
        public string PercorsoFileClpcMrDoc { get; set; } = "";
        /// <summary>
        /// True whenever a path is set. Whether the file exists is not checked.
        /// </summary>
        public bool OkFile_MrDoc_Clpc
        {
            get
            {
                return !string.IsNullOrEmpty(this.PercorsoFileClpcMrDoc);
            }
        }
        /// <summary>
        /// Indica un percorso dove trovare un file comuni da GC
        /// </summary>
        public string PercorsoFileComuni { get; set; } = "";
        /// <summary>
        /// Indica se nel processo di reperimento dati catastali, considerare anche
        /// richieste a catasto di AdE
        /// </summary>
        public bool EffettuaVerificheCatastoAdE { get; set; } = true;
        /// <summary>
        /// Condomini da importare
        /// </summary>
        public List<CCondominioCSV> Condomini { get; set; } = new List<CCondominioCSV>();
        /// <summary>
        /// Schema elaborazione: dati da Mr Doc
        /// </summary>
        public List<CRigaDettaglioExcelMrDoc> DatiMrDoc { get; set; } = new List<CRigaDettaglioExcelMrDoc>();

        /// <summary>
        /// Indica informazioni sulle coordinate bancarie del condominio, letti dal file excel di clpc+mrdoc.
        /// </summary>
        public List<CCoordinateBancarieCSV> CoordinateBancarieCondondominio { get; set; } = new List<CCoordinateBancarieCSV>();
        /// <summary>
        /// Tipologia di file in ingresso
        /// </summary>
        public TipoFileCLPC_MRDOC TipoFile { get; set; }
        /// <summary>
        /// Profilo di configurazione
        /// </summary>
        public CConfigurazioneProfilo Profilo { get; set; }
        /// <summary>
        /// Indica se mostrare browser (utile per debug)
        /// </summary>
        public bool MostraBrowser { get; set; }
        /// <summary>
        /// Token per l'annullamento dell'elaborazione
        /// </summary>
        public CancellationToken CancellationToken { get; set; }
        /// <summary>
        /// Notifica dell'avanzamento dell'elaborazione
        /// </summary>
        public IProgress<CProgressoElaborazione> Progress { get; set; }
        /// <summary>
        /// Cadastral data to fill in, per building and stair, for the imported condominiums.
        /// </summary>
        public List<CCompletaDatiCatastali> CompletamentoDatiCatastali { get; set; } = new List<CCompletaDatiCatastali>();
        /// <summary>
        /// Indica il software di provenienza delle anagrafiche
        /// </summary>
        public SoftwareImportAnagraficheEnum TipoFileAna { get; set; }
        /// <summary>
        /// Indica se creare anagrafiche che non hanno codice fiscale
        /// </summary>   
        public bool CreaAnagraficheSenzaCF { get; set; }
        /// <summary>
        /// Indica anagrafiche aggiuntive da creare
        /// </summary>   
        public List<CNominativoCSV> AnagraficheUlteriori { get; set; }
        /// <summary>
        /// Indica unità immobiliari aggiuntive da creare
        /// </summary>   
        public List<CUnitaImmobiliareCSV> UnitaImmobiliari { get; set; }
        /// <summary>
        /// Indica se sono presenti anagrafiche aggiuntive
        /// </summary>
        public bool PresenzaAnagrafiche => AnagraficheUlteriori != null && this.AnagraficheUlteriori.Count > 0;
        /// <summary>
        /// Indica esercizi aggiuntivi da importare
        /// </summary>
        public List<CEsercizioCSV> Esercizi { get; set; }
        /// <summary>
        /// Indica se creare anche le anagrafiche per marito e moglie (co-intestazioni)
        /// </summary>
        public bool CreaAncheAnagraficheMaritoMoglie { get; set; }
        /// <summary>
        /// Millesimal tables of each condominium to import. This list starts empty, not null.
        /// </summary>
        public List<CCondomininioTabelleMillesimali> TabelleMillesimali { get; set; } = new List<CCondomininioTabelleMillesimali>();
        /// <summary>
        /// Piano dei conti principale da importare
        /// </summary>
        public List<CPianoDeiContiCSV> PianoDeiConti { get; set; } = new List<CPianoDeiContiCSV>();
    }
}
