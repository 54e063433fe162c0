/*
 * Holds a postal address as plain properties implementing IIndirizzo, with CAP and province
 * attributes. The province attribute names the Nazione property by string, so renaming Nazione
 * breaks that link.
 */
namespace Fiscali.Anno2026.CU.SorgenteDati {
  using Common.Entità;
  using Common.Entità.Attributi.TipiCampi;
  using Common.Interfacce.Indirizzo;

  public class CCU_Indirizzo : CBase, IIndirizzo {
    public CCU_Indirizzo() {}
    
    public string Presso          { get; set; }
    public string Indirizzo       { get; set; }
    public string NumeroCivico    { get; set; }
    public string Comune          { get; set; }
    public string Località        { get; set; }
    [CAP]
    public string CAP             { get; set; }
    [SiglaProvincia(NomeProprietàNazione = "Nazione")]
    public string Provincia       { get; set; }
    public string Nazione         { get; set; }
  }
}
