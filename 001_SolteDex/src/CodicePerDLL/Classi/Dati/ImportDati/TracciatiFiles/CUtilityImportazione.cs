using SolteDex.Classi;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles
{
    public static class CUtilityImportazione
    {
        /// <summary>
        /// Writes one header row of the pProperties titles, then one row per item, with columns in
        /// the order of pProperties. An existing file is overwritten. Encoding.UTF8 makes
        /// StreamWriter write a byte-order mark at the start.
        /// </summary>
        public static void CreateCsvFromClass<T>(List<T> data, string filePath, List<CProprietaConTitolo> pProperties, string separator = ";")
        {
            using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                // Scrivi l'intestazione
                var header = string.Join(separator, pProperties.Select(p => p.titolo));
                writer.WriteLine(header);

                // Scrivi i dati
                foreach (var item in data)
                {
                    // A null property value becomes an empty field. Other values use their
                    // ToString under the current culture, so decimals and dates follow the
                    // machine's regional settings.
                    var values = pProperties.Select(p => p.property.GetValue(item)?.ToString() ?? string.Empty);
                    // Each value is cleaned so that a line break or ';' inside a field cannot
                    // split the row or add a column.
                    values = values.Select(x => PulisciTestoPerCsv(x)); //pulisco per CSV
                    var line = string.Join(separator, values);
                    writer.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Copies each property of sorgente onto the property of destinazione with the same name,
        /// if that property is writable. Null values, and values whose text is empty or whitespace,
        /// are skipped, so this can fill or overwrite fields but never clear them.
        /// </summary>
        public static void AggiornaOggettoConReflection(object destinazione, object sorgente)
        {
            var proprietaSorgente = sorgente.GetType().GetProperties();

            foreach (var prop in proprietaSorgente)
            {
                var proprietaDest = destinazione.GetType().GetProperty(prop.Name);
                if (proprietaDest != null && proprietaDest.CanWrite)
                {
                    var valore = prop.GetValue(sorgente);
                    if (valore != null && !string.IsNullOrWhiteSpace(valore.ToString()))
                    {
                        // SetValue throws if the two same-named properties have incompatible
                        // types.
                        proprietaDest.SetValue(destinazione, valore);
                    }
                }
            }
        }

        /// <summary>
        /// distribuisce le differenze di arrotondamento fra i valori in modo che la somma raggiunga il totale desiderato.
        /// es. se la somma dei valori arrotondati è minore del totale, sommo un'unità ai valori con la maggiore differenza dovuta all'arrotondamento.
        /// Nota anche se passo dati non necessariamente devono essere in ordine
        /// </summary> 
        public static List<decimal> DistribuisciDifferenza(List<decimal> pListaValoriOriginali, decimal pTotaleDesiderato, int pNumeroDecimali)
        {
            // Math.Round without a MidpointRounding argument rounds halves to even, so 2.5 becomes
            // 2 and 3.5 becomes 4.
            var listaValoriArrotondati = pListaValoriOriginali.Select(x => Math.Round(x, pNumeroDecimali)).ToList();
            var delta = pTotaleDesiderato - listaValoriArrotondati.Sum();
            if (delta == 0) return listaValoriArrotondati;

            // Calcola l'unità di distribuzione (1 per interi, 0.1 per decimali, ecc.)
            var unitaDelta = Convert.ToDecimal(Math.Pow(0.1, pNumeroDecimali)) * Math.Sign(delta);

            // Indexes are ordered by their rounding loss. For a positive delta the values rounded
            // down the most come first. For a negative delta the values rounded up the most come
            // first, and ties go to the higher index. Example with 0 decimals and a total of 100:
            // 33.333, 33.333 and 33.334 round to 33, 33 and 33, so delta is 1. Index 2 has the
            // largest loss (0.334), so it gets +1, giving 33, 33 and 34.
            var listaValoriOrdinatiPerDifferenza = delta < 0
                 ? pListaValoriOriginali.Zip(Enumerable.Range(0, int.MaxValue), (x, index) => new { x, index }).OrderBy(a => pListaValoriOriginali[a.index] - listaValoriArrotondati[a.index]).ThenByDescending(a => a.index).Select(a => a.index).ToList()
                 : pListaValoriOriginali.Zip(Enumerable.Range(0, int.MaxValue), (x, index) => new { x, index }).OrderByDescending(a => pListaValoriOriginali[a.index] - listaValoriArrotondati[a.index]).Select(a => a.index).ToList();

            // Applica la distribuzione ciclica in base al segno di delta
            Enumerable.Repeat(listaValoriOrdinatiPerDifferenza, int.MaxValue).SelectMany(x => x).Take(Convert.ToInt32(delta / unitaDelta)).ToList().ForEach(index => { listaValoriArrotondati[index] += unitaDelta; });

            // The result keeps the input order. If more units are needed than there are values,
            // the ordered list is walked again from the start.
            return listaValoriArrotondati;
        }

        /// <summary>
        /// exapla che controlla se una stringa è un numero  
        /// </summary> 
        public static bool IsNumeric(string s)
        {

            // Parsing follows the current culture, so whether "1,5" counts as a number depends on
            // the machine's locale.
            float output;

            return float.TryParse(s, out output);
        }

        /// <summary>
        /// prende dei dati come 1000/2000 e trasformali nella percentuale
        /// </summary> 
        public static CEsitoOperazione<decimal> EstraiPercentualeProprieta(string pStringa)
        {
            // Turns a land-registry fraction into a percentage with 2 decimals. For example,
            // "Proprieta' per 1000/2000" gives 50.00. Every failure is reported through the
            // result's outcome and never thrown.
            var esito = new CEsitoOperazione<decimal>(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Calcolo percentuale proprietà");
            try
            {
                //== Controllo se siamo di fronte ad usufruttuario ==
                if (pStringa.Contains("Usufrutto"))
                {
                    // Usufruct is rejected before any prefix is stripped.
                    esito.AssegnaEsito(EsitoOperazioneEnum.errore, "Anomalia: Il soggetto in catasto risulta Usufruttuario anziché Proprietario.");
                    return esito;
                }

                pStringa = pStringa.Replace("Proprieta' per ", "").Replace("Nuda proprieta' per ", "").Replace("Usufrutto per ", "");
                // Exactly one '/' with a numeric part on each side is required. Any other text
                // left after the prefixes are removed leads to the "not indicated" error.
                string[] parts = pStringa.Split('/');

                if (parts.Length == 2 && IsNumeric(parts[0]) && IsNumeric(parts[1]))
                {
                    // Converti i numeri in decimal
                    decimal numeratore = Convert.ToDecimal(parts[0]);
                    decimal denominatore = Convert.ToDecimal(parts[1]);

                    // A zero denominator throws a DivideByZeroException here, and the catch below
                    // turns it into an error result.
                    esito.datoAggiuntivo = (numeratore / denominatore) * 100;
                    esito.datoAggiuntivo = Math.Round(esito.datoAggiuntivo, 2); //arrotondo a due cifre dopo la virgola
                }
                else
                {
                    esito.AssegnaEsito(EsitoOperazioneEnum.errore, "Non indicata percentuale proprietà nel catasto");
                }

            }
            catch (Exception ex)
            {
                // A null input also ends up here, through the Contains call.
                string messaggioErrore = "Errore imprevisto nella decodifica della percentuale proprietà " + ex.Message;
                esito.AssegnaEsito(EsitoOperazioneEnum.errore, messaggioErrore);
            }
            return esito;
        }

        /// <summary>
        /// Crea un file ZIP a partire dai file di una cartella.
        /// </summary>
        /// <param name="pPercorsoCartella">Percorso della cartella contenente i file da comprimere.</param>
        /// <param name="pPercorsoZip">Percorso finale del file ZIP da creare.</param>
        /// <param name="pEliminaSeEsiste">Se true, rimuove il file ZIP preesistente.</param>
        public static CEsitoOperazione CreaZipDaCartella(string pPercorsoCartella, string pPercorsoZip, bool pEliminaSeEsiste = true)
        {
            // Zips only the files directly inside the folder. Subfolders are ignored, and each
            // entry is named by its file name only.
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            try
            {
                // Rimuove il file ZIP esistente se richiesto
                if (pEliminaSeEsiste && System.IO.File.Exists(pPercorsoZip))
                {
                    // If pEliminaSeEsiste is false and the zip file already exists, opening it in
                    // Create mode throws an IOException.
                    System.IO.File.Delete(pPercorsoZip);
                }

                // Crea un nuovo file ZIP
                using (var zip = System.IO.Compression.ZipFile.Open(pPercorsoZip, System.IO.Compression.ZipArchiveMode.Create))
                {
                    // Aggiunge tutti i file della cartella allo ZIP
                    foreach (var file in System.IO.Directory.GetFiles(pPercorsoCartella))
                    {
                        zip.CreateEntryFromFile(file, System.IO.Path.GetFileName(file), System.IO.Compression.CompressionLevel.Optimal);
                    }
                }
            }
            catch (Exception eccezione)
            {
                // The error is recorded on esito and the exception is rethrown, so the returned
                // result is only ever the success value.
                esito.AssegnaEsitoDaEccezione(eccezione, "Errore imprevisto in CreaZipDaCartella Percorso Cartella:" + pPercorsoCartella + $" Percorso file zip:{pPercorsoZip} Dettaglio errore:{eccezione}");
                throw;
            }
            return esito;
        }

        /// <summary>
        /// Turns null into an empty string. Line breaks and ';' become spaces and the ends are
        /// trimmed, so only the default separator is neutralised.
        /// </summary>
        public static string PulisciTestoPerCsv(string pTesto)
        {
            pTesto = pTesto ?? "";
            return pTesto.Replace("\n", " ").Replace("\r", " ").Replace(";", " ").Trim();
        }
    }
}
