using System;
using System.Collections.Generic;

namespace SolteDex.Classi
{
    /// <summary>
    /// Una riga del prospetto delle certificazioni AU: dati della certificazione e una proprietà per
    /// ciascuna casella del quadro AU (lavoro autonomo, provvigioni e redditi diversi).
    /// </summary>
    public class CCertificazioneAU_RigaExcel
    {
        public string numero_protocollo { get; set; }
        public string data { get; set; }
        public string codice_fiscale_soggetto { get; set; }
        public string nome_soggetto { get; set; }

        /// <summary>
        /// Caselle lette dalla pagina del quadro AU, da riportare nelle proprietà con valorizzaCaselleDaValoriSito
        /// </summary>
        public List<CCertificazioneAU_Valori> valoriDaSito { get; set; } = new List<CCertificazioneAU_Valori>();

        public string au_01_causale { get; set; }
        public string au_02_anno { get; set; }
        public string au_03_anticipazione { get; set; }
        public string au_04_ammontare_lordo_corrisposto { get; set; }
        public string au_05_somme_non_soggette_regime_convenzionale { get; set; }
        public string au_06_codice { get; set; }
        public string au_07_altre_somme_non_soggette { get; set; }
        public string au_08_imponibile { get; set; }
        public string au_09_ritenute_a_titolo_di_acconto { get; set; }
        public string au_10_ritenute_a_titolo_di_imposta { get; set; }
        public string au_11_ritenute_sospese { get; set; }
        public string au_12_addizionale_regionale_acconto { get; set; }
        public string au_13_addizionale_regionale_imposta { get; set; }
        public string au_14_addizionale_regionale_sospesa { get; set; }
        public string au_15_addizionale_comunale_acconto { get; set; }
        public string au_16_addizionale_comunale_imposta { get; set; }
        public string au_17_addizionale_comunale_sospesa { get; set; }
        public string au_18_imponibile_anni_precedenti { get; set; }
        public string au_19_ritenute_anni_precedenti { get; set; }
        public string au_20_contributi_carico_erogante { get; set; }
        public string au_21_contributi_carico_percipiente { get; set; }
        public string au_22_spese_rimborsate { get; set; }
        public string au_23_ritenute_rimborsate { get; set; }
        public string au_24_somme_restituite { get; set; }
        public string au_25_ritenute_somme_restituite { get; set; }

        /// <summary>
        /// Riporta ogni valore letto dal sito nella proprietà della sua casella, scelta dal numero della
        /// colonna (per esempio "001" o "4"). Un valore vuoto si salta; un valore con una colonna che
        /// non corrisponde a nessuna casella dà esito di errore.
        /// </summary>
        public CEsitoOperazione valorizzaCaselleDaValoriSito()
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            if (valoriDaSito == null)
            {
                return esito;
            }
            foreach (CCertificazioneAU_Valori valore in valoriDaSito)
            {
                if (string.IsNullOrEmpty(valore.valore))
                {
                    continue;
                }
                int numeroCasella;
                var proprieta = int.TryParse((valore.colonna ?? "").Trim(), out numeroCasella) ? typeof(CCertificazioneAU_RigaExcel).GetProperty(NomeCasella(numeroCasella)) : null;
                if (proprieta == null)
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito,
                        "Casella del quadro AU non riconosciuta: riga '" + valore.riga + "' colonna '" + valore.colonna + "' (" + valore.descrizione + ")", "");
                    continue;
                }
                proprieta.SetValue(this, valore.valore);
            }
            return esito;
        }

        private static string NomeCasella(int pNumero)
        {
            foreach (var p in typeof(CCertificazioneAU_RigaExcel).GetProperties())
            {
                if (p.Name.StartsWith("au_" + pNumero.ToString("00") + "_", StringComparison.Ordinal))
                {
                    return p.Name;
                }
            }
            return "";
        }
    }
}
