/*
 * Describes one sostituto d'imposta: identity, contact details, the signatory's data, an address
 * and the percettori it certifies. Two queries tell whether any percettore is sent as a
 * cancellation or a replacement with a prior protocol given. ToString builds the label used in
 * messages, such as the duplicate error raised by CCU_SorgenteDati.
 */
namespace Fiscali.Anno2026.CU.SorgenteDati {
  using System.ComponentModel.DataAnnotations;
  using Common.Entità;
  using Common.Entità.Attributi;
  using Common.Estensioni;

  public class CCU_SostitutoImposta : CBase {
    public CCU_SostitutoImposta() {}
    
    /// <summary><para><strong>Campo a disposizione</strong></para><para>campo utilizzabile da chi realizza la procedura</para></summary>
    public string                           CampoADisposizione                    { get; set; }
    /// <summary><para><strong>Codice fiscale del sostituto di imposta </strong></para></summary>
    public string                           CodiceFiscale                         { get; set; }
    /// <summary><para>Cognome</para></summary>
    public string                           Cognome                               { get; set; }
    /// <summary><para>Nome</para></summary>
    public string                           Nome                                  { get; set; }
    public string                           RagioneSociale                        { get; set; }
    public string Telefono                                                        { get; set; }
    public string Email                                                           { get; set; }
    public string Firmatario_CodiceFiscale                                        { get; set; }
    public int    Firmatario_CodiceCarica                                         { get; set; }
    public string Firmatario_Cognome                                              { get; set; }
    public string Firmatario_Nome                                                 { get; set; }
    /// <summary><para>Codice fiscale della società/Ente dichiarante</para></summary>
    public string Firmatario_CodiceFiscaleSocietàOEnteDichiarante                 { get; set; }
    /// <summary>
    /// Default activity code, used unless another is assigned.
    /// </summary>
    public string CodiceAttività                                                  { get; set; } = "970010";
    public CCU_Indirizzo Indirizzo                                                { get; set; } = new();
    /// <summary>
    /// MinLength(1) from DataAnnotations requires at least one percettore when validated; the list
    /// starts empty.
    /// </summary>
    [MinLength(1)]
    public List<CCU_Percettore>             Percettori                            { get; set; } = [];

    /// <summary>
    /// True only when some percettore has this TipoInvio and a protocol identifier or progressive
    /// above 0. A cancellation with both numbers at 0 is not counted, and an empty list gives
    /// false.
    /// </summary>
    public bool ContieneAnnullamenti()  => Percettori.Any(x => x.TipoInvio==CU_TipoInvioCertificazione.Annullamento && (x.ProtocolloTelematico_Identificativo > 0 || x.ProtocolloTelematico_Progressivo > 0));
    public bool ContieneSostituzioni()  => Percettori.Any(x => x.TipoInvio == CU_TipoInvioCertificazione.Sostituzione && (x.ProtocolloTelematico_Identificativo > 0 || x.ProtocolloTelematico_Progressivo > 0));

    /// <summary>
    /// Uses RagioneSociale unless it is blank; otherwise joins Cognome and Nome and trims the
    /// result. So Cognome 'Alfa' with a null Nome gives 'Alfa (C.F. …)'.
    /// </summary>
    public override string ToString() {
      string cognomeNome;
      if (!string.IsNullOrWhiteSpace(RagioneSociale)) {
        cognomeNome = RagioneSociale;
      } else {
        cognomeNome = (Cognome+" " + Nome).Trim();
      }
      return cognomeNome+" (C.F. "+CodiceFiscale+")";
    }
  }
}
