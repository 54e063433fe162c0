namespace Fiscali.Anno2026.CU.SorgenteDati {
  using Common.Entità;

  /// <summary>
  /// This is one self-employment payment to a recipient, mapped onto the "AU" block of record H.
  /// </summary>
  public class CCU_LavoroAutonomo : CBase {
    public CCU_LavoroAutonomo() {}

    /// <summary><para><strong>Causale della prestazion</strong></para></summary>
    public CU_TipologiaRedittuale Causale { get; set; }

    /// <summary><para><strong>Ammontare lordo corrisposto</strong></para></summary>
    public decimal AmmontareLordoCorrisposto { get; set; } = 0M;

    /// <summary><para><strong>Le somme non soggette a ritenuta per regime convenzionale ai sensi della lettera c) dell’articolo 7, comma 1, della legge 5 novembre 2021, n. 178 </strong></para></summary>
    public decimal SommeNonSoggetteARitenutaPerRegimeConvenzionale { get; set; } = 0M;

    /// <summary><para><strong>Altre somme non soggette a ritenuta ai sensi dell'articolo 1, comma 12, della legge 24 dicembre 2007, n. 244 </strong></para></summary>
    public decimal AltreSommeNonSoggetteARitenuta { get; set; } = 0M;

    /// <summary><para><strong>Codice</strong></para></summary>
    public CU_TipologiaImportoCheNonCostituisceReddito Codice { get; set; } = CU_TipologiaImportoCheNonCostituisceReddito.RedditiEsenti;

    /// <summary><para><strong>Imponibile</strong></para></summary>
    public decimal Imponibile { get; set; } = 0M;

    /// <summary><para><strong>Ritenute a titolo di acconto</strong></para></summary>
    public decimal RitenuteATitoloDiAcconto { get; set; } = 0M;
  }
}
