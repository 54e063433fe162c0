using Common.Estensioni;
using Common.GestioneErrori;
using Common.Validatori;

namespace Fiscali
{
    /// <summary>
    /// Entry point for the tax-agency file formats: maps each supply type to its handled tax years,
    /// creates the matching layout and detects a file's layout from its text.
    /// </summary>
    public static class CFiscali
    {
        /// <summary>
        /// Supply types and tax years that detection tries. Adding a year here also needs a branch
        /// in CreaTracciatoADE and a matching Istanzia method.
        /// </summary>
        public static Dictionary<TipoFornituraADE, List<int>> ModelliGestiti { get; } = new Dictionary<TipoFornituraADE, List<int>>
        {
            { TipoFornituraADE.CU, [2026] },
            { TipoFornituraADE.Mod770, [2026] },
            { TipoFornituraADE.CS, [2026] }
        };

        /// <summary>
        /// Every supply type handled for 2026 needs an arm here. Any other value throws, and the
        /// caller turns that into an error result.
        /// </summary>
        private static CTracciatoADE Istanzia_2026(TipoFornituraADE pTipoFornitura)
        {
            return pTipoFornitura switch
            {
                TipoFornituraADE.CU => new Anno2026.CU.CCU_Fornitura(),
                TipoFornituraADE.Mod770 => new Anno2026.Modello770.C770_Fornitura(),
                TipoFornituraADE.CS => new Anno2026.CS.CCS_Fornitura(),
                _ => throw App.Errori.RaiseNonSupportedException($"Tipo fornitura {pTipoFornitura} non supportato."),
            };
        }

        /// <summary>
        /// Crea l'istanza  di tracciato <see cref="CTracciatoADE"/> aderenta all'essercizio fiscale corrente
        /// <paramref name="pTipoFornitura"/> a cui è destinato
        /// </summary>
        /// <param name="pAnnoFiscale">Anno fiscale riferimento</param>
        /// <param name="pTipoFornitura">Tipo fornitura per cui si vuole creare il tracciato</param>
        /// <returns><see cref="CEsitoBase{CTracciatoADE}"/> dell'operazione</returns>
        public static CEsitoBase<CTracciatoADE> CreaTracciatoADE(int pAnnoFiscale, TipoFornituraADE pTipoFornitura)
        {
            CEsitoBase<CTracciatoADE> ret = new CEsitoBase<CTracciatoADE>(EsitoOperazione.ND, "")
            {
                Titolo = "Creazione Tracciato ADE"
            };
            try
            {
                // Only 2026 is built. Any other year returns an error result instead of throwing.
                if (pAnnoFiscale.Equals(2026))
                {
                    ret.Dato = Istanzia_2026(pTipoFornitura);
                    ret.Risultato = EsitoOperazione.OK;
                }
                else
                {
                    ret.Risultato = EsitoOperazione.Errore;
                    ret.Descrizione = $"Anno fiscale {pAnnoFiscale} non supportato.";
                }
            }
            catch (Exception ex)
            {
                ret.Risultato = EsitoOperazione.Errore;
                ret.Descrizione = "Errore durante la creazione del tracciato ADE: " + ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Identifica di che tipo di fornitura è il file in cui si trova il <paramref name="pTesto"/> e restituisce il tracciato idoneo
        /// </summary>
        /// <param name="pTesto">Testo del file da identificare</param>
        /// <returns><see cref="CEsitoBase{CTracciatoADE}"/> dell'operazione</returns>
        public static CEsitoBase<CTracciatoADE> CreaTracciatoADE(string pTesto)
        {
            CEsitoBase<CTracciatoADE> ret = new CEsitoBase<CTracciatoADE>(EsitoOperazione.ND, "")
            {
                Titolo = "Creazione Tracciato ADE"
            };

            // Tries every handled year against the supply types handled for that year.
            foreach (int lAnnoFiscale in ModelliGestiti.Values.SelectMany(v => v).Distinct())
            {
                // Order follows ModelliGestiti. The first layout whose code matches wins, so
                // two layouts with the same supply code would hide each other.
                foreach (TipoFornituraADE lTipoFornitura in ModelliGestiti.Where(m => m.Value.Contains(lAnnoFiscale)).Select(m => m.Key))
                {
                    CEsitoBase<CTracciatoADE> esito = CreaTracciatoADE(lAnnoFiscale, lTipoFornitura);
                    // Stops at the first layout that cannot be created and returns that failure,
                    // without trying the remaining combinations.
                    if (!esito.IsOK)
                    {
                        CEsitoBase esitoBase = esito;
                        ret.AggiungiEsito(ref esitoBase);
                        return ret;
                    }
                    CTracciatoADE tracciato = esito.Dato!;
                    if (tracciato.CorrispondeAlTracciato(pTesto))
                    {
                        // The text is imported only into the layout that matched; a failed
                        // import makes the result an error.
                        ret.Risultato = EsitoOperazione.OK;
                        CEsitoBase esitoImporta = tracciato.Importa(pTesto);
                        ret.AggiungiEsito(esitoImporta);
                        ret.Dato = tracciato;
                        return ret;
                    }
                }
            }
            ret.Risultato = EsitoOperazione.Errore;
            ret.Descrizione = "Nessun tracciato ADE corrispondente trovato.";
            return ret;
        }
    }
}
