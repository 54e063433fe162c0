namespace Fiscali.Anno2026.CU.SorgenteDati {
  using System.ComponentModel.DataAnnotations;
  using Common.Entità;
  using Common.Entità.Attributi;
  using Common.Entità.Attributi.TipiCampi;
  using Common.Entità.Attributi.TipiCampi.Fiscali;
  using Common.Estensioni;

  /// <summary>
  /// This is one income recipient, with personal data, foreign-resident data, domiciles and
  /// payments.
  /// </summary>
  public class CCU_Percettore : CBase {
    public CCU_Percettore() {}

    /// <summary><para><strong>Campo a disposizione</strong></para><para>Campo utilizzabile da chi realizza la procedura. La stringa in esso presente viene riportata nel campo “E” della lettera di comunicazione restituita alla procedura, allo scopo di facilitare l'associazione tra la certificazione inviata e la relativa lettera restituita</para></summary>
    public string CampoADisposizione { get; set; }

    /// <summary><para><strong>Codice fiscale</strong></para><para>del percettore</para></summary>
    [CodiceFiscale]
    [NotDefaultValue]
    public string   CodiceFiscale               { get; set; }

    /// <summary><para><strong>Nome</strong></para><para>del percettore</para></summary>
    public string   Nome                        { get; set; }

    /// <summary><para><strong>Cognome o Ragione sociale</strong></para><para>del percettore</para></summary>
    public string   CognomeRagioneSociale       { get; set; }

    // PERCIPIENTE ESTERO
    /// <summary><para><strong>percipiente estero</strong></para><para>Codice identificazione fiscale</para></summary>
    public string CodiceIdentificazioneFiscaleEstero { get; set; }
    /// <summary><para><strong>percipiente estero</strong></para><para>Località della residenza estera</para></summary>
    public string LocalitàResidenzaEstera { get; set; }
    /// <summary><para><strong>percipiente estero</strong></para><para>Luogo di attinenza</para></summary>
    public bool LuogoDiAttinenza { get; set; }
    /// <summary><para><strong>percipiente estero</strong></para><para>Via e numero civico della residenza estera</para></summary>
    public string ViaNumeroCivicoEstero { get; set; }
    /// <summary><para><strong>percipiente estero</strong></para><para>Non residenti Schumacker</para></summary>
    public bool NonResidentiShumacker { get; set; }
    /// <summary><para><strong>percipiente estero</strong></para><para>Codice dello stato estero</para></summary>
    public int CodiceStatoEstero { get; set; }
    /// <summary><para><strong>percipiente estero</strong></para><para>Frontaliere con la Svizzera della Francia Italia Slovenia o Austria</para></summary>
    public bool Frontaliere { get; set; }

    /// <summary><para><strong>Protocollo telematico della Dichiarazione corretta.</strong></para><para>Indicazione obbligatoria per le certificazioni che si intendono annullare o integrare.</para></summary>
    public long ProtocolloTelematico_Identificativo { get; set; }
    /// <summary><para><strong>Progressivo assegnato</strong>alla certificazione della Dichiarazione corretta.</para><para>Indicazione obbligatoria per le certificazioni che si intendono annullare o integrare.</para></summary>
    public int ProtocolloTelematico_Progressivo { get; set; }
    /// <summary><para><strong>Flag di gestione</strong></para></summary>
    public CU_TipoInvioCertificazione TipoInvio { get; set; }
    /// <summary>
    /// Both domiciles start as empty instances, so code reading their properties never meets a null
    /// domicile.
    /// </summary>
    public CCU_Indirizzo DomicilioFiscaleInizioAnno { get; set; } = new();
    public CCU_Indirizzo DomicilioFiscaleFineAnno { get; set; } = new();
    /// <summary>
    /// MinLength(1) requires at least one payment when the recipient is validated. The empty
    /// default list fails that check.
    /// </summary>
    [MinLength(1)]
    public List<CCU_LavoroAutonomo> LavoroAutonomo { get; set; } = [];

    public override string ToString() {
      // Name and first name are joined with a space; for example "Rossi" and "Mario" give "Rossi
      // Mario (C.F. ...)". The code does not guard against a null surname.
      return CognomeRagioneSociale.Concatena(Nome," ")+" (C.F. "+CodiceFiscale+")";
    }
  }
}
