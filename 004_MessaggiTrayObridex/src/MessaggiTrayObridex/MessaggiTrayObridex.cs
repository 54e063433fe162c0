/*
 * Defines the message types exchanged over named pipes. Each message class derives from
 * CMessaggioNamedPipesBase and, in its constructor, sets Action to the TipoMessaggioEnum value
 * that identifies it, so a receiver can tell messages apart by that field. Requests and responses
 * usually come in pairs whose enum values differ by 10. The data they carry lives in plain
 * property classes, such as the privacy, DURC and VoIP payloads further down. The base classes for
 * backup and fiscal messages hold shared fields (an Esito outcome, the fiscal year and file type)
 * but set no Action, leaving that to each concrete subclass constructor.
 */
namespace MessaggiTrayObridex
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Response for the first version of the privacy upload, tagged 290. The V2 exchange in the
    /// Privacy namespace uses CMsgResInviaDatiPrivacy with 2290 instead, and carries a structured
    /// Esito rather than this single string.
    /// </summary>
    public class CMessaggioRispostaUploadDatiPrivacy : CMessaggioNamedPipesBase
    {
        public string RispostaUploadDatiPrivacy { get; set; }

        public CMessaggioRispostaUploadDatiPrivacy()
        {
            Action = TipoMessaggioEnum.RispostaUploadDatiPrivacy;
        }
    }

    /// <summary>
    /// Every value is assigned explicitly, so members can be declared out of numeric order without
    /// shifting the others. For example, RichiestaUploadDatiPrivacy is declared near the end, yet
    /// its 280 sits between RispostaResultFattura (270) and RichiestaAvvisiElencoSw (300).
    /// Renumbering any member changes how a peer built against the old numbers reads Action.
    /// </summary>
    public enum TipoMessaggioEnum
    {
        /// <summary>
        /// Zero, so a default TipoMessaggioEnum value, such as an Action that was never assigned,
        /// reads as Sconosciuto.
        /// </summary>
        Sconosciuto = 0,
        Hello = 1,
        RispostaHello = 2,

        InviaTestoSemplice = 10,

        MostraNotizia = 20,

        ApriAnagrafica = 30,

        ChiamataVoipInArrivo = 40,
        ChiamataVoipTerminata = 50,

        TerminaClient = 60,

        AvviaGestionale = 70,
        /// <summary>
        /// Sits off the ten-step grid at 75. CMessaggioRichiestaEseguiBackup uses this value rather
        /// than RichiestaBackup.
        /// </summary>
        FaiIlBackupSchedulato = 75,

        ChiediDatiLicenza = 80,
        InvioDatiLicenza = 90,

        RichiestaBackup = 100,

        RichiestaInfoServizi = 120,
        InvioInfoServizi = 130,

        RichiestaAggiornamentoConfigurazione = 140,

        RichiestaRegistrazionePostazione = 150,

        RichiestaInfoPostazioni = 160,
        InvioInfoPostazioni = 170,

        RichiestaElencoFatture = 180,
        InvioElencoFatture = 190,

        RichiestaSaveFattura = 200,
        RispostaSaveFattura = 210,

        RichiestaCFErrati = 220,
        InvioCFErrati = 230,

        RichiestaSearchFattura = 240,
        RispostaSearchFattura = 250,

        RichiestaResultFattura = 260,
        RispostaResultFattura = 270,

        RichiestaAvvisiElencoSw = 300,
        InvioAvvisiElencoSw = 310,

        RichiestaListino = 320,
        InvioListino = 330,

        RichiestaAvvisiDettaglio = 340,
        InvioAvvisiDettaglio = 350,

        RichiestaAvvisiInviaFile = 360,
        InvioAvvisiInviaFile = 370,

        RichiestaXmlCondomini = 380,

        RichiestaDownloadFatture = 390,
        InvioDownloadFatture = 400,

        RichiestaDurc = 410,
        InvioDurc = 420,

        RichiestaInvioFlussoPA = 430,
        RispostaInvioFlussoPA = 440,

        RichiestaStatoPagoPA = 450,
        /// <summary>
        /// The Update variants sit one above their base values (450 to 451, 460 to 461) instead of
        /// taking a new step of ten.
        /// </summary>
        RichiestaStatoPagoPAUpdate = 451,
        RispostaStatoPagoPA = 460,
        RispostaStatoPagoPAUpdate = 461,

        RichiestaPdfStatoPagoPA = 470,
        RispostaPdfStatoPagoPA = 480,

        RichiestaAnnullaPagoPA = 490,
        RispostaAnnullaPagoPA = 500,

        /// <summary>
        /// This group steps by one, from 503 to 506, rather than by ten.
        /// </summary>
        RichiestaConfermaFlussoPagoPA = 503,
        RispostaConfermaFlussiPagoPA = 504,

        RichiestaCodiciFlussoPagoPA = 505,
        RispostaCodiciFlussoPagoPA = 506,

        RichiestaGetAnaCliCaronte = 510,
        RispostaGetAnaCliCaronte = 520,

        RichiestaGetClientiCaronte = 530,
        RispostaGetClientiCaronte = 540,

        RichiestaGetCondomini = 550,
        RispostaGetCondomini = 560,

        RichiestaInvioFileFiscale = 600,
        RispostaInvioFileFiscale = 610,

        RichiestaStatoFiscali = 620,
        RispostaStatoFiscali = 630,

        RichiestaTotaliCU = 640,
        RispostaTotaliCU = 650,

        RichiestaInviaBackup = 700,
        RispostaInviaBackup = 710,

        RichiestaElencoFileBackup = 710,
        RispostaElencoFileBackup = 720,

        RichiestaEliminazioneFileBackup = 730,
        RispostaEliminazioneFileBackup = 740,

        RichiestaEliminaBackup = 750,
        RispostaEliminaBackup = 760,

        RichiestaPortaInPrimoPianoLauncher = 2000,

        RichiestaStatoFlussiPostalizzazione = 3000,
        RispostaStatoFlussiPostalizzazione = 3010,
        RichiestaDettagliFlussoPostalizzazione = 3020,
        RispostaDettagliFlussoPostalizzazione = 3030,

        RichiestaUploadDatiPrivacy = 280,
        RispostaUploadDatiPrivacy = 290,

        /// <summary>
        /// The V2 privacy messages take the first-version numbers plus 2000 (280 becomes 2280, 290
        /// becomes 2290).
        /// </summary>
        RichiestaUploadDatiPrivacyV2 = 2280,
        RispostaUploadDatiPrivacyV2 = 2290,
    }

    public class CMessaggioAvviaGestionale : CMessaggioNamedPipesBase
    {
        public string PercorsoGestionale { get; set; }

        public CMessaggioAvviaGestionale()
        {
            Action = TipoMessaggioEnum.AvviaGestionale;
        }
    }

    public class CMessaggioInvioCfErrati : CMessaggioNamedPipesBase
    {
        public string DatiCfErrati { get; set; }

        public CMessaggioInvioCfErrati()
        {
            Action = TipoMessaggioEnum.InvioCFErrati;
        }
    }

    public class CMessaggioRichiestaBackup : CMessaggioNamedPipesBase
    {
        public string Percorso { get; set; }
        public string NomeFile { get; set; }
        public bool Online { get; set; }
        public bool AttendiRisposta { get; set; }

        public CMessaggioRichiestaBackup()
        {
            Action = TipoMessaggioEnum.RichiestaBackup;
        }
    }

    public class CMessaggioRichiestaCfErrati : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaCfErrati()
        {
            Action = TipoMessaggioEnum.RichiestaCFErrati;
        }
    }

    public class CMessaggioRicezioneChiamataVoip : CMessaggioNamedPipesBase
    {
        public ClassiDati.CDatiRicezioneChiamataVoip Dettagli { get; set; }

        public CMessaggioRicezioneChiamataVoip()
        {
            Action = TipoMessaggioEnum.ChiamataVoipInArrivo;
        }
    }
}

namespace MessaggiTrayObridex.Privacy
{
    using System;
    using System.Collections.Generic;
    using MessaggiTrayObridex;
    using SolteDex.Classi;

    /// <summary>
    /// Postal address shared by CSoggetto and CCondominio. Every part, including cap and civico, is
    /// a free string that these classes do not check.
    /// </summary>
    public class CIndirizzo
    {
        public string via { get; set; }

        public string civico { get; set; }

        public string comune { get; set; }

        public string cap { get; set; }

        public string provincia { get; set; }

        public string localita { get; set; }

        public string presso { get; set; }

        public string nazione { get; set; }
    }

    /// <summary>
    /// Adds dataIncarico to CSoggetto for the people listed in CCondominio.responsabiliTrattamento
    /// and altriIncaricati. The date is kept as a string, so its format is whatever the producer
    /// writes.
    /// </summary>
    public class CSoggettoConDataIncarico : CSoggetto
    {
        public string dataIncarico { get; set; }

        public CSoggettoConDataIncarico()
        {
        }
    }

    /// <summary>
    /// indirizzo has no initializer, so a new CSoggetto has a null address until one is assigned,
    /// unlike the lists in CCondominio.
    /// </summary>
    public class CSoggetto
    {
        public string nominativo { get; set; }

        public CIndirizzo indirizzo { get; set; }
        public string telefono { get; set; }

        public string email { get; set; }

        public string pec { get; set; }
    }

    /// <summary>
    /// One building's privacy record, sent in CMsgReqInviaDatiPrivacy.Condomini. The three lists
    /// start empty and non-null, while indirizzo and titolareTrattamento start null.
    /// </summary>
    public class CCondominio
    {
        public string nominativo { get; set; }

        public string codiceFiscale { get; set; }

        public CIndirizzo indirizzo { get; set; }

        public CSoggetto titolareTrattamento { get; set; }

        public List<CSoggettoConDataIncarico> responsabiliTrattamento { get; set; } = new List<CSoggettoConDataIncarico>();

        public List<CSoggettoConDataIncarico> altriIncaricati { get; set; } = new List<CSoggettoConDataIncarico>();
        public string dataAggiornamento { get; set; }

        public List<string> lang { get; set; } = new List<string>();
    }

    /// <summary>
    /// V2 privacy upload request: a batch of CCondominio records sent under Action 2280 and
    /// answered by CMsgResInviaDatiPrivacy.
    /// </summary>
    public class CMsgReqInviaDatiPrivacy : MessaggiTrayObridex.CMessaggioNamedPipesBase
    {
        public List<CCondominio> Condomini { get; set; } = new List<CCondominio>();

        public CMsgReqInviaDatiPrivacy()
        {
            base.Action = TipoMessaggioEnum.RichiestaUploadDatiPrivacyV2;
        }
    }

    public class CMsgResInviaDatiPrivacy : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// Initialized, so a response built without setting Esito still has an outcome object to
        /// read.
        /// </summary>
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();

        public CMsgResInviaDatiPrivacy()
        {
            base.Action = TipoMessaggioEnum.RispostaUploadDatiPrivacyV2;
        }
    }
}

namespace MessaggiTrayObridex.GestioneBackup
{
    using System;
    using System.Collections.Generic;
    using SolteDex.Classi;

    /// <summary>
    /// Shared by the backup responses for their Esito. It sets no Action, so an instance created
    /// directly keeps whatever Action the base class gives it. Each subclass constructor sets its
    /// own.
    /// </summary>
    public class CMessaggioRispostaBackupBase : CMessaggioNamedPipesBase
    {
        public CEsitoOperazione Esito { get; set; } = new CEsitoOperazione();
    }

    public class CMessaggioRichiestaInviaBackup : CMessaggioNamedPipesBase
    {
        public string PercorsoFileBackup { get; set; }
        public string FileDaEliminare { get; set; }

        public CMessaggioRichiestaInviaBackup()
        {
            Action = TipoMessaggioEnum.RichiestaInviaBackup;
        }
    }

    public class CMessaggioRispostaInviaBackup : CMessaggioRispostaBackupBase
    {
        public string IdBackup { get; set; }

        public CMessaggioRispostaInviaBackup()
        {
            Action = TipoMessaggioEnum.RispostaInviaBackup;
        }
    }

    /// <summary>
    /// Carries no fields: the Action alone asks for the list, and CMessaggioRispostaElencoFiles
    /// answers it.
    /// </summary>
    public class CMessaggioRichiestaElencoFiles : CMessaggioNamedPipesBase
    {
        public CMessaggioRichiestaElencoFiles()
        {
            Action = TipoMessaggioEnum.RichiestaElencoFileBackup;
        }
    }

    public class CMessaggioRispostaElencoFiles : CMessaggioRispostaBackupBase
    {
        /// <summary>
        /// The two counts are independent properties. Nothing here keeps NumFilesBackupPresenti
        /// equal to ElencoFiles.Count or below MaxFilesBackupConservati.
        /// </summary>
        public int MaxFilesBackupConservati { get; set; }

        public int NumFilesBackupPresenti { get; set; }

        public List<string> ElencoFiles { get; set; } = new List<string>();

        public CMessaggioRispostaElencoFiles()
        {
            Action = TipoMessaggioEnum.RispostaElencoFileBackup;
        }
    }

    public class CMessaggioRichiestaEliminaBackup : CMessaggioNamedPipesBase
    {
        public string FileDaEliminare { get; set; }

        public CMessaggioRichiestaEliminaBackup()
        {
            Action = TipoMessaggioEnum.RichiestaEliminaBackup;
        }
    }

    public class CMessaggioRispostaEliminaBackup : CMessaggioRispostaBackupBase
    {
        public CMessaggioRispostaEliminaBackup()
        {
            Action = TipoMessaggioEnum.RispostaEliminaBackup;
        }
    }

    /// <summary>
    /// Scheduled-backup command tagged FaiIlBackupSchedulato (75), not RichiestaBackup. DoBackup is
    /// a string and BackupType a plain int, so their accepted values are decided by the code that
    /// reads them.
    /// </summary>
    public class CMessaggioRichiestaEseguiBackup : CMessaggioNamedPipesBase
    {
        public string DoBackup { get; set; }
        public string BackupFolder { get; set; }
        public int BackupMaxFilesRetain { get; set; }
        public int BackupType { get; set; }

        public CMessaggioRichiestaEseguiBackup()
        {
            Action = TipoMessaggioEnum.FaiIlBackupSchedulato;
        }
    }
}

namespace MessaggiTrayObridex
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Non_Definito is 0, so an unset status reads as undefined. The other members step by ten from
    /// Draft (10) to Deleted (100).
    /// </summary>
    public enum eFlussoTelematicoStatoDisposizionePagoPA
    {

        Non_Definito = 0,
        Draft = 10,
        Published = 20,
        Valid = 30,
        Invalid = 40,
        Paid = 50,
        Reported = 60,
        ReportedCreditor = 70,
        TransferPending = 80,
        ReportedBF = 90,
        Deleted = 100
    }
}

namespace VelreVio.MessaggiTrayObridex.Postalizzazione
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Unlike the other enums, zero here is MultiDialogo and Sconosciuto is 2. A field of this type
    /// left at its default therefore reads as MultiDialogo, not as unknown.
    /// </summary>
    public enum eTipoPostalizzatore
    {
        MultiDialogo = 0,
        DocumentiPostali = 1,
        Sconosciuto = 2,
    }
}

namespace MessaggiTrayObridex.Fiscali
{
    /// <summary>
    /// Common request fields for fiscal messages. AnnoFiscale defaults to 0 and Tipo to
    /// NonDefinito, so a request whose fields are never set names year 0 and no file type.
    /// </summary>
    public class CMessaggioRichiestaFiscaleBase : CMessaggioNamedPipesBase
    {
        public int AnnoFiscale { get; set; }

        public TipoFileFiscaleEnum Tipo { get; set; } = TipoFileFiscaleEnum.NonDefinito;
    }

    public class CMessaggioRichiestaInvioFileFiscale : CMessaggioRichiestaFiscaleBase
    {
        public string PercorsoFile { get; set; }

        public bool ForzaInvio { get; set; }

        public CMessaggioRichiestaInvioFileFiscale()
        {
            Action = TipoMessaggioEnum.RichiestaInvioFileFiscale;
        }
    }

    /// <summary>
    /// Messaggio rispsota stato del file fiscale
    /// </summary>
    public class CMessaggioRispostaFiscaleBase : CMessaggioNamedPipesBase
    {
        /// <summary>
        /// The outcome is returned twice: as free text here and as the structured Esito below.
        /// </summary>
        public string RispostaFormatoTesto { get; set; }

        public SolteDex.Classi.CEsitoOperazione Esito { get; set; } = new SolteDex.Classi.CEsitoOperazione();
    }

    public class CMessaggioRispostaInvioFileFiscale : CMessaggioRispostaFiscaleBase
    {
        public CMessaggioRispostaInvioFileFiscale()
        {
            Action = TipoMessaggioEnum.RispostaInvioFileFiscale;
        }
    }

    public class CMessaggioRichiestaStatoFiscali : CMessaggioRichiestaFiscaleBase
    {
        public string PercorsoFile { get; set; }

        public CMessaggioRichiestaStatoFiscali()
        {
            Action = TipoMessaggioEnum.RichiestaStatoFiscali;
        }
    }

    public class CMessaggioRispostaStatoFiscali : CMessaggioRispostaFiscaleBase
    {
        public CMessaggioRispostaStatoFiscali()
        {
            Action = TipoMessaggioEnum.RispostaStatoFiscali;
        }
    }

    public class CMessaggioRichiestaTotaliCU : CMessaggioRichiestaFiscaleBase
    {
        public string CodiceFiscaleCondominio { get; set; }

        public string NomeCondominio { get; set; }

        public bool IgnoraServizio { get; set; }

        public CMessaggioRichiestaTotaliCU()
        {
            Action = TipoMessaggioEnum.RichiestaTotaliCU;
        }
    }

    public class CMessaggioRispostaTotaliCU : CMessaggioRispostaFiscaleBase
    {
        public CMessaggioRispostaTotaliCU()
        {
            Action = TipoMessaggioEnum.RispostaTotaliCU;
        }
    }

    /// <summary>
    /// Tipo del file fiscale
    /// </summary>
    public enum TipoFileFiscaleEnum
    {
        /// <summary>
        /// NonDefinito is the zero default and also the initial value of
        /// CMessaggioRichiestaFiscaleBase.Tipo.
        /// </summary>
        NonDefinito = 0,
        FileCU = 10,
        FileCS = 20,
        File770 = 30,
        FileCIR = 40
    }
}

namespace MessaggiTrayObridex.ClassiDati
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// VoIP payload carried by CMessaggioRicezioneChiamataVoip.Dettagli. Anagrafiche holds any
    /// registry entries attached to the call and starts empty, so a new instance has a non-null
    /// list unless null is assigned.
    /// </summary>
    public class CDatiRicezioneChiamataVoip
    {
        public string NumeroChiamante { get; set; }
        public string DescrizioneChiamante { get; set; }
        public List<CDatiRicezioneChiamataAnagrafica> Anagrafiche { get; set; } = new List<CDatiRicezioneChiamataAnagrafica>();
    }

    public class CDatiRicezioneChiamataAnagrafica
    {
        public int IdAnagrafica { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string RagioneSociale { get; set; }
    }

    /// <summary>
    /// One level of a nested DURC result. CRispostaDurcAPI lists these entries, each pairing a cf
    /// with a CRichiestaDurc, which in turn holds a CDurc. Each level initializes its child, so new
    /// CRichiedentiDurcApi().richiesta.durc is already non-null and can be filled in place.
    /// </summary>
    public class CRichiedentiDurcApi
    {
        public string cf { get; set; }

        public CRichiestaDurc richiesta { get; set; } = new CRichiestaDurc();
    }

    public class CRispostaDurcAPI
    {
        public List<CRichiedentiDurcApi> richiedenti { get; set; } = new List<CRichiedentiDurcApi>();
    }

    public class CRichiestaDurc
    {
        public int esito { get; set; }

        public string data_richiesta { get; set; }

        public CDurc durc { get; set; } = new CDurc();
    }

    public class CDurc
    {
        public string file { get; set;}

        /// <summary>
        /// data_scadenza, like data_richiesta in CRichiestaDurc, is a string, so these classes do
        /// no date parsing or checking.
        /// </summary>
        public string data_scadenza { get; set; }

        public string nome_file { get; set; }
    }
}
