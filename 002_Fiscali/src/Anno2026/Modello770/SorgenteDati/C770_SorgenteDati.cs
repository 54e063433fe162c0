/*
 * Holds the input for a 770 return: one C770_SorgenteDati with supplier data, an administrator and
 * a list of withholding agents. Each agent carries its address, monthly withholding and payment
 * rows, management and signature flags, and an optional credit summary. Agents can be added only
 * through AggiungiSostitutoImposta, which rejects a second agent with the same fiscal code.
 * Validation attributes mark required fields and field formats.
 */
using Common.Annotazioni;
using Common.Entità;
using Common.Entità.Attributi;
using System.ComponentModel.DataAnnotations;

namespace Fiscali.Anno2026.Modello770.SorgenteDati
{
    public class C770_Amministratore : CBase
    {
        public string Cognome { get; set; }
        public string Nome { get; set; }
        [TipiCampi.Fiscali.CodiceFiscale]
        public string CodiceFiscale { get; set; }
        public DateOnly DataCarica { get; set; }
        public string Telefono { get; set; }
        /// <summary>
        /// Defaults to Amministratore, so a new instance needs no explicit charge code.
        /// </summary>
        public eCodiceCarica CodiceCarica { get; set; } = eCodiceCarica.Amministratore;
    }

    public class C770_DatoST : CBase
    {
        /// <summary>
        /// The reference year is a constant shared by every row, so only the month varies per
        /// instance; MeseRiferimento has no range check here.
        /// </summary>
        public const int AnnoRiferimento = 2025;
        public int MeseRiferimento { get; set; }
        public decimal RitenuteOperate { get; set; }
        public decimal ImportoVersato { get; set; }
        public decimal Interessi { get; set; }
        public bool Ravvedimento { get; set; }
        public string Note { get; set; }
        public string CodiceTributo { get; set; }
        public DateOnly DataVersamento { get; set; }
    }

    public class C770_DatoSX : CBase
    {
        public decimal VersamentiInEccesso { get; set; }
        public decimal CreditoUtilizzatoInF24 { get; set; }
        public decimal CreditoRisultanteDallaDichiarazionePrecedente { get; set; }
        public decimal CreditoUtilizzatoInF24ImportoComplessivo { get; set; }
        public decimal CreditoRisultanteDallaPresenteDichiarazione { get; set; }
        public decimal CreditoDaUtilizzareInCompensazione { get; set; }
        public decimal CreditoDiCuiSiChiedeIlRimborso { get; set; }
        public decimal CreditoScaturitoDaRitenuteDiLavoroAutonomo { get; set; }
    }

    public class C770_Indirizzo : CBase, Common.Interfacce.Indirizzo.IIndirizzo
    {
        public string Presso { get; set; }
        public string Indirizzo { get; set; }
        public string NumeroCivico { get; set; }
        public string Comune { get; set; }
        public string Località { get; set; }
        [TipiCampi.CAP]
        public string CAP { get; set; }
        /// <summary>
        /// The province attribute names Nazione through nameof, so renaming that property keeps the
        /// link in step.
        /// </summary>
        [TipiCampi.SiglaProvincia(NomeProprietàNazione = nameof(Nazione))]
        public string Provincia { get; set; }
        public string Nazione { get; set; }
    }

    public class C770_SorgenteDati : CBase
    {
        /// <summary>
        /// Taken from the local clock when the object is created, not when the return is built.
        /// </summary>
        public DateOnly DataCreazione { get; set; } = DateOnly.FromDateTime(System.DateTime.Now);
        [TipiCampi.Fiscali.CodiceFiscale]
        public string IdentificativoProduttoreSoftware { get; set; }

        public C770_Amministratore Amministratore { get; set; } = new();
        public TipoFornitore TipoFornitore { get; set; }
        [TipiCampi.Fiscali.CodiceFiscale]
        public string CodiceFiscaleFornitore { get; set; }

        /// <summary>
        /// Exposed read-only over the private list, so callers can add agents only through
        /// AggiungiSostitutoImposta; MinLength(1) marks a list with no agents as invalid.
        /// </summary>
        [CValidabile]
        [MinLength(1)]
        public IReadOnlyList<C770_SostitutoImposta> SostitutiImposta => _sostitutiImposta;
        private readonly List<C770_SostitutoImposta> _sostitutiImposta = new();

        public void AggiungiSostitutoImposta(C770_SostitutoImposta pSostituto)
        {
            // The duplicate check uses ordinary string equality, so codes that differ in case or
            // spacing count as distinct. A match raises the duplicate-value error and leaves the
            // list unchanged.
            if (_sostitutiImposta.Count(x => x.CodiceFiscale == pSostituto.CodiceFiscale) > 0)
                throw App.Errori.RaiseDuplicateValueException($"{pSostituto}: già presente nella dichiarazione");

            _sostitutiImposta.Add(pSostituto);
        }

        public override string ToStringNoDebug => "Compilazione 770";
    }

    public class C770_SostitutoImposta : CBase
    {
        public string CodiceAttività { get; set; } = "970010";
        [TipiCampi.Fiscali.CodiceFiscale]
        public string CodiceFiscale { get; set; }
        public string CampoADisposizione { get; set; }
        public long ProtocolloDichiarazione_Identificativo { get; set; }
        public int ProtocolloDichiarazione_Progressivo { get; set; }

        public bool DichiarazioneCorrettiva { get; set; }
        public bool DichiarazioneIntegrativa { get; set; }

        [Required]
        public string RagioneSociale { get; set; }
        /// <summary>
        /// Created empty together with the agent, so its fields can be filled without a null check.
        /// </summary>
        public C770_Indirizzo Indirizzo { get; set; } = new();
        public string Telefono { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Defaults to Condomìni and the normal tax period, so callers describing other entities
        /// must set both explicitly.
        /// </summary>
        public NaturaGiuridica NaturaGiuridica { get; set; } = NaturaGiuridica.Condomìni;
        public SituazionePeriodoImposta Situazione { get; set; } = SituazionePeriodoImposta.PeriodoNormale;
        public Stato Stato { get; set; }

        [TipiCampi.Fiscali.PartitaIva]
        public string CodiceFiscaleDicastero { get; set; }

        public List<C770_DatoST> RitenuteOperate { get; set; } = new();

        public TipologiaInvio TipologiaInvio { get; set; }
        [TipiCampi.Fiscali.CodiceFiscale]
        public string GestioneOrdinaria_CodiceFiscaleAltroIncaricato { get; set; }
        public bool GestioneOrdinaria_Sostituto { get; set; }
        public bool GestioneOrdinaria_Dipendente { get; set; }
        public bool GestioneOrdinaria_Autonomo { get; set; }
        [TipiCampi.Fiscali.CodiceFiscale]
        public string GestioneSeparata_CodiceFiscaleAltroIncaricato { get; set; }
        public bool GestioneSeparata_Sostituto { get; set; }
        public bool GestioneSeparata_Dipendente { get; set; }
        public bool GestioneSeparata_Autonomo { get; set; }
        public bool FirmaDichiarante { get; set; }
        public bool InvioAvvisoTelematicoAllIntermediario { get; set; }
        public bool RicezioneAvvisoTelematico { get; set; }
        [TipiCampi.Fiscali.CodiceFiscale]
        public string CodiceFiscaleIncaricato { get; set; }
        /// <summary>
        /// This signature flag starts true, unlike the other flags in this class, which start
        /// false.
        /// </summary>
        public bool FirmaDellIncaricato { get; set; } = true;

        public ImpegnoTrasmissioneTelematica ImpegnoATrasmettereInViaTelematicaLaDichiarazione { get; set; }
        public DateOnly DataImpegnoATrasmettereInViaTelematicaLaDichiarazione { get; set; }

        /// <summary>
        /// Has no default, so it stays null unless the caller supplies a credit summary.
        /// </summary>
        public C770_DatoSX RiepilogoCreditiCompensazioni { get; set; }

        /// <summary>
        /// Example: RagioneSociale "Condominio Alfa" with code X gives "Condominio Alfa (C.F. X)".
        /// This is the text used in the duplicate error above.
        /// </summary>
        public override string ToString() => $"{RagioneSociale} (C.F. {CodiceFiscale})";
    }
}
