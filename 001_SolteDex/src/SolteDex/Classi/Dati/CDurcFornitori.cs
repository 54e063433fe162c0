/*
 * Holds the DURC record of one supplier, keyed by tax code or VAT number, with a status, expiry
 * and last-request dates and a file name, and turns the status into text. CDurcFornitori_CreaVuoto
 * builds the starting record for a supplier, ToString gives the raw enum name, and
 * GetDescrizioneStato gives an Italian description of a status.
 */
using System;
using System.Windows.Forms;

namespace SolteDex.Classi.Dati
{
    public class CDurcFornitori
    {
        public string CodiceFiscalePiva { get; set; } = "";

        public string Descrizione { get; set; } = "";

        /// <summary>
        /// If left unset, Stato holds the enum member with value 0; CDurcFornitori_CreaVuoto sets
        /// MaiRichiesto explicitly instead.
        /// </summary>
        public CStatoDurcFornitoreEnum Stato { get; set; }

        public DateTime? DataScadenza { get; set; }

        public DateTime? DataUltimaRichiesta { get; set; }

        public string NomeFile { get; set; } = "";

        public string PecMittente { get; set; }

        public string SoggettoRichiedente { get; set; }

        public string RiepilogoTestuale()
        {
            // A null date prints as empty text after its label; Descrizione, NomeFile and the two
            // PEC/requester fields are left out, and the status shows as its enum name.
            return
                $"CodiceFiscale / Partita Iva: {CodiceFiscalePiva}\nStato: {Stato}\n" +
                $"Data Scadenza: {DataScadenza}\n" +
                $"Data Ultima Richiesta: {DataUltimaRichiesta}\n";
        }

        // Funzione statica per creare un oggetto con valori vuoti/predefiniti
        public static CDurcFornitori CDurcFornitori_CreaVuoto(string pCfPiva = "")
        {
            // PecMittente and SoggettoRichiedente stay null, while Descrizione keeps its empty
            // default.
            return new CDurcFornitori
            {
                CodiceFiscalePiva = pCfPiva,
                Stato = CStatoDurcFornitoreEnum.MaiRichiesto,
                DataScadenza = null,
                DataUltimaRichiesta = null,
                NomeFile = ""
            };
        }

        public override string ToString()
        {
            // Returns the enum name, such as 'Valido', not the text from GetDescrizioneStato.
            return this.Stato.ToString();
        }

        public static string GetDescrizioneStato(CStatoDurcFornitoreEnum stato)
        {
            // Any value outside the listed cases, for example an integer cast to the enum, returns
            // 'Stato sconosciuto'.
            switch (stato)
            {
                case CStatoDurcFornitoreEnum.MaiRichiesto:
                    return "Durc mai richiesto";
                case CStatoDurcFornitoreEnum.RichiestaNuova:
                    return "Nuova richiesta Durc inoltrata";
                case CStatoDurcFornitoreEnum.RichiestaInLavorazione:
                    return "Richiesta Durc in lavorazione";
                case CStatoDurcFornitoreEnum.RichiestaAnnullata:
                    return "Richiesta Durc annullata";
                case CStatoDurcFornitoreEnum.Scaduto:
                    return "Durc scaduto";
                case CStatoDurcFornitoreEnum.Valido:
                    return "Durc valido";
                case CStatoDurcFornitoreEnum.FileMancante_Database:
                    return "File Durc mancante nel database";
                case CStatoDurcFornitoreEnum.FileMancante_Fisicamente:
                    return "File Durc fisicamente mancante";
                case CStatoDurcFornitoreEnum.NonEvadibile:
                    return "Richiesta Durc non presente";
                case CStatoDurcFornitoreEnum.Evaso:
                    return "Richiesta Durc evasa";
                default:
                    return "Stato sconosciuto";
            }
        }

    }
}
