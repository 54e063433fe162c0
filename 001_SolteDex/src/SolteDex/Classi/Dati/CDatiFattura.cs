/*
 * Holds one invoice's classification, amounts, SDI and download data as plain settable properties,
 * plus derived read-only values: the total, a unique key, a file-name-safe name and a text label
 * for the received or issued flag. The derived values are computed on each read, so they follow
 * later changes to the underlying properties.
 */
using SolteDex.Classi;
using System;
using System.IO;

namespace SolteDex.Classi.Dati
{
    public class CDatiFattura
    {
        //Classificazione
        public string IdProfilo { get; set; }
        public string IdSoggettoFiscale { get; set; }
        public string IdCedentePrestatore { get; set; }
        public string RagSocCedentePrestatore { get; set; }
        public string IdCessionarioCommittente { get; set; }
        public string RagSocCessionarioCommittente { get; set; }
        public string TipoFattura { get; set; }
        public string TipoDocumento { get; set; }
        // dati identificativi
        public string NumeroFattura { get; set; }
        public DateTime DataEmissione { get; set; }
        // imponibile iva e totale
        public decimal Imponibile { get; set; }
        public decimal Imposta { get; set; }
        /// <summary>
        /// Computed on every read, never stored: Imponibile 100.00 and Imposta 22.00 give 122.00.
        /// </summary>
        public decimal TotaleFattura { get { return this.Imponibile + this.Imposta; } }

        public string SdiFile { get; set; } // Nome del file presente sul server Sdi
        public string FattureConsegnate { get; set; }
        public DateTime DataRicezione { get; set; }
        public string BolloVirtuale { get; set; }

        public CDurcFornitori InfoDurc { get; set; }

        //informazioni scaricate (per mostrare una anteprima dell'avvenuto download)
        public string PercorsoFileXmlScaricato { get; set; }
        public string PercorsoFilePdfScaricato { get; set; }
        public bool HaAllegati { get; set; }

        //chiave unica per identificare la fattura
        public string ChiaveUnicaFattura
        {
            get
            {
                // Six fields are joined by underscores and null strings become empty.
                // DataEmissione is formatted with the current culture, so the same invoice can
                // give a different key on a machine with other regional settings.
                return $"{IdProfilo}_{IdSoggettoFiscale}_{NumeroFattura}_{DataEmissione}_{IdCedentePrestatore}_{IdCessionarioCommittente}";
            }
        }

        //nome dei file delle fatture da salvare
        public string NomeFileFattura
        {
            get
            {
                // Same text as the key. The loop then replaces each character that Path rejects in
                // file names with an underscore, such as the slashes and colons that a
                // culture-formatted date or an invoice number may hold.
                string nome_file = $"{IdProfilo}_{IdSoggettoFiscale}_{NumeroFattura}_{DataEmissione}_{IdCedentePrestatore}_{IdCessionarioCommittente}";
                //sostituiamo i caratteri non accetati come nome di File
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    nome_file = nome_file.Replace(c, '_');
                }
                return nome_file;
            }
        }
        public string EmessaRicevuta { get; set; }
        public string EmessaRicevutaDescrizione
        {
            get
            {
                // Matching is exact and case-sensitive: only R and E are recognized, and anything
                // else, including null or lowercase letters, gives Sconosciuta.
                if (EmessaRicevuta == "R")
                    return "Ricevuta";
                if (EmessaRicevuta == "E")
                    return "Emessa";
                return "Sconosciuta";
            }
        }

        public bool InConservazioneSuServer { get; set; }
        public DateTime DataDownload { get; set; }
        public override string ToString()
        {
            return $"Fattura {NumeroFattura} Data {DataEmissione} " +
                $"Fornitore {IdCedentePrestatore + RagSocCedentePrestatore} " +
                $"Cliente {RagSocCessionarioCommittente}";
        }

    }
}
