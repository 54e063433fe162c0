/*
 * Root input for building a CU supply: supplier and intermediary data, plus the sostituti
 * d'imposta, each holding its percettori and their self-employment amounts. Sostituti are added
 * only through AggiungiSostitutoImposta, which rejects a second one with the same fiscal code. The
 * list is exposed read-only and tagged CValidabile and MinLength(1).
 */
namespace Fiscali.Anno2026.CU.SorgenteDati {
  using System.ComponentModel.DataAnnotations;
  using Common.Annotazioni;
  using Common.Entità;
  using Common.Entità.Attributi;
  using Common.Entità.Attributi.TipiCampi.Fiscali;

  public class CCU_SorgenteDati : CBase {
    /// <summary><para><strong>Identificativo del software</strong></para></summary>
    [CodiceFiscale]
    public string IdentificativoProduttoreSoftware                  { get; set; }
    /// <summary><para><strong>Flag di gestione</strong></para>TipoFornitore</summary>
    public TipoFornitore TipoFornitore                                { get; set; }
    /// <summary><para><strong>Codice fiscale</strong></para><para>Del fornitore </para></summary>
    public string CodiceFiscaleFornitore                              { get; set; }

    /// <summary><para><strong>Codice fiscale di chi ha effettuato la trasmissione</strong></para></summary>
    public string CodiceFiscaleIntermediario                          { get; set; }

    /// <summary><para><strong>Impegno a trasmettere in via telematica la dichiarazione</strong></para><para>solo per gli intermediari</para></summary>
    public ImpegnoTrasmissioneTelematica ImpegnoATrasmettereInViaTelematicaLaDichiarazione { get; set; }

    /// <summary><para><strong>Data dell’impegno</strong></para><para>da indicare solo per gli intermediari</para></summary>
    public DateOnly DataImpegnoATrasmettereInViaTelematicaLaDichiarazione { get; set; }

    /// <summary>
    /// Set once, when the object is built, from the local clock.
    /// </summary>
    public DateOnly DataCreazione { get; set; } = DateOnly.FromDateTime(DateTime.Now);

    /// <summary><para><strong>Firma dell'intermediario</strong></para></summary>
    public bool FirmaDellIntermediario                                { get; set; } = true;
    
    /// <summary>
    /// Kept private so that every addition goes through the duplicate check below.
    /// </summary>
    private readonly List<CCU_SostitutoImposta> _sostitutiImposta = [];
    /// <summary><para><strong>Sostituto di imposta</strong></para></summary>
    [CValidabile]
    [MinLength(1)]
    public IReadOnlyList<CCU_SostitutoImposta> SostitutiImposta => _sostitutiImposta;
    public CCU_SorgenteDati() {}

    public void AggiungiSostitutoImposta(CCU_SostitutoImposta pSostituto) {
      // Codes compare with string ==, which is ordinal and case-sensitive, and two null codes
      // count as equal. The message uses the sostituto's ToString, e.g. 'Alfa (C.F. X): già
      // presente nella dichiarazione'.
      if (_sostitutiImposta.Count(x => x.CodiceFiscale == pSostituto.CodiceFiscale) > 0) {
        throw App.Errori.RaiseDuplicateValueException(pSostituto + ": già presente nella dichiarazione");
      }
      _sostitutiImposta.Add(pSostituto);
    }
    public override string ToStringNoDebug => "Compilazione CU";
  }
}
