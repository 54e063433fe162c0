/*
 * Reads an electronic invoice XML file into a CDatiFatturaADE and writes its embedded attachments
 * back to disk. LeggiDatiFatturaDaFileXML loads the document and copies several kinds of data into
 * one instance, which it returns inside a CEsitoOperazione: the general document data, the two
 * parties, the summed taxable and tax amounts, the payment, recipient and reason fields, and the
 * attachments. EstraiAllegatiXml is then called on that instance. It decodes the Base64 content
 * held in Allegati and writes each selected attachment into a folder, after PercorsoInCartella
 * confirms that the target path stays inside that folder. CAllegatoFattura is the per-attachment
 * record passed between the two steps.
 */
using CodicePerDLL.Classi.Dati;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SolteDex.Classi.Dati
{
    public class CDatiFatturaADE
    {
        public string tipoDocumento { get; set; } = ""; // TD01 (Fattura), TD04 (Nota di credito), TD27 (Fattura per autoconsumo), etc.
        public string divisa { get; set; } = "";
        /// <summary>
        /// Kept as the raw text of the XML Data element; no date parsing is done anywhere in this
        /// class.
        /// </summary>
        public string data { get; set; } = "";
        public string numero { get; set; } = "";
        /// <summary>
        /// Raw text of ImportoTotaleDocumento, never parsed, so it is not checked against
        /// totaleImponibile plus totaleImposta.
        /// </summary>
        public string importoTotaleDocumento { get; set; } = "";
        // Campi pubblici aggiuntivi per codice fiscale/denominazione su cedente/prestatore e cessionario/committente
        public string codiceFiscaleCedentePrestatore { get; set; } = "";
        public string denominazioneCedentePrestatore { get; set; } = "";
        public string codiceFiscaleCessionarioCommittente { get; set; } = "";
        public string denominazioneCessionarioCommittente { get; set; } = "";
        /// <summary>
        /// Both totals start at 0 and stay 0 when there is no DatiRiepilogo block or when its
        /// amounts fail to parse.
        /// </summary>
        public decimal totaleImponibile { get; set; } = 0; // somma degli elementi DatiRiepilogo dell'elemento DATIBENISERVIZI
        public decimal totaleImposta { get; set; } = 0;
        /// <summary>
        /// Filled only with attachments that have both a name and Base64 content; EstraiAllegatiXml
        /// reads this list and renames its entries in place.
        /// </summary>
        public List<CAllegatoFattura> Allegati { get; set; } = new List<CAllegatoFattura>();

        // Campi aggiuntivi per pagamento, destinatario e causale
        public string modalitaPagamento { get; set; } = "";
        public string dataScadenzaPagamento { get; set; } = "";
        public string codiceDestinatario { get; set; } = ""; // Codice IPA o SDI del destinatario (cessionario committente)
        public string pecDestinatario { get; set; } = "";
        public string causale { get; set; } = "";

        // Descrizione in italiano del tipo documento da campo XML "TipoDocumento" nella sezione DatiGeneraliDocumento dell'XML
        // (es. se il campo xml 'TipoDocumento' contiene 'TD01', la proprietà 'DescrizioneTipoDocumento' conterrà 'Fattura')
        public string DescrizioneTipoDocumento
        {
            get
            {
                // The match on the code is exact and case-sensitive, so 'td01', an empty string or
                // an unlisted code such as TD22 falls through to the default text.
                switch (tipoDocumento)
                {
                    case "TD01": return "Fattura";
                    case "TD02": return "Acconto/Anticipo su fattura";
                    case "TD03": return "Acconto/Anticipo su parcella";
                    case "TD04": return "Nota di credito";
                    case "TD05": return "Nota di debito";
                    case "TD06": return "Parcella";
                    case "TD16": return "Integrazione autofattura per reverse charge interno";
                    case "TD17": return "Integrazione/autofattura per acquisto servizi esteri";
                    case "TD18": return "Integrazione per acquisto di beni intracomunitari";
                    case "TD19": return "Integrazione per acquisto di beni ex art. 17 c.2";
                    case "TD20": return "Autofattura per regolarizzazione e integrazione";
                    case "TD21": return "Autofattura per splafonamento";
                    case "TD24": return "Fattura differita";
                    case "TD25": return "Fattura immediata";
                    case "TD26": return "Cessione beni ammortizzabili";
                    case "TD27": return "Fattura per autoconsumo";
                    default: return "Tipo Documento sconosciuto";
                }
            }
        }

        /// <summary>
        /// Ritorna un CEsitoOperazione sul cui oggetto DatoAggiuntivo è presente un oggetto CDatiFatturaADE
        /// dove sono stati compilate tutte le proprietà di tipo GET dell'oggetto CDatiFatturaADE se l'operazione va a buon fine
        /// o, se l'operazione fallisce, un oggetto CDatiFatturaADE con tutte le proprietà con valore "" o 0, il message dell'esito conterrà la descrizione dell'errore 
        /// </summary>
        /// <returns></returns>
        public static CEsitoOperazione<CDatiFatturaADE> LeggiDatiFatturaDaFileXML(string xmlFilePath)
        {
            // The result starts as ok and already carries the empty data object, so after a
            // failure datoAggiuntivo still points at it, with whatever fields were set before the
            // exception.
            CEsitoOperazione<CDatiFatturaADE> esito = new CEsitoOperazione<CDatiFatturaADE>(EsitoOperazioneEnum.ok, "Parsing file xml fattura");
            CDatiFatturaADE dati = new CDatiFatturaADE();
            esito.datoAggiuntivo = dati;

            try
            {
                // The lookups below use plain names such as "DatiGeneraliDocumento", which match
                // only elements in no XML namespace; if the inner elements of a file are
                // namespace-qualified, none of them is found.
                XDocument doc = XDocument.Load(xmlFilePath);
                // --- Estrazione dati generali
                XElement dgd = doc.Descendants("DatiGeneraliDocumento").FirstOrDefault();
                // There are no null checks here: if DatiGeneraliDocumento or any of these five
                // children is missing, the NullReferenceException skips all later extraction and
                // goes to the outer catch.
                dati.tipoDocumento = dgd.Element("TipoDocumento").Value;
                dati.divisa = dgd.Element("Divisa").Value;
                dati.data = dgd.Element("Data").Value;
                dati.numero = dgd.Element("Numero").Value;
                dati.importoTotaleDocumento = dgd.Element("ImportoTotaleDocumento").Value;


                // --- Estrazione codice fiscale/denominazione per CedentePrestatore
                XElement cpElement = doc.Descendants("CedentePrestatore").FirstOrDefault();
                if (cpElement != null)
                {
                    // Denominazione is used when present and non-empty; otherwise Nome and Cognome
                    // are joined with a space and not trimmed, so Nome 'X' with no Cognome gives
                    // 'X ', and both missing gives a single space.
                    dati.denominazioneCedentePrestatore =
                        cpElement.Element("DatiAnagrafici")
                                 ?.Element("Anagrafica")
                                 ?.Element("Denominazione")
                                 ?.Value ?? "";
                    if (string.IsNullOrEmpty(dati.denominazioneCedentePrestatore))
                    {
                        // fallback a Nome + Cognome
                        var nome = cpElement.Element("DatiAnagrafici")?.Element("Anagrafica")?.Element("Nome")?.Value ?? "";
                        var cognome = cpElement.Element("DatiAnagrafici")?.Element("Anagrafica")?.Element("Cognome")?.Value ?? "";
                        dati.denominazioneCedentePrestatore = nome + " " + cognome;
                    }
                    // For this party the IdFiscaleIVA/IdCodice value wins, and CodiceFiscale is
                    // used only when IdCodice is absent or empty; the customer block below uses
                    // the opposite order.
                    string codiceFiscale = cpElement.Element("DatiAnagrafici")?.Element("IdFiscaleIVA")?.Element("IdCodice")?.Value;
                    if (!string.IsNullOrEmpty(codiceFiscale))
                    {
                        dati.codiceFiscaleCedentePrestatore = codiceFiscale;
                    }
                    else
                    {
                        dati.codiceFiscaleCedentePrestatore = cpElement.Element("DatiAnagrafici")?.Element("CodiceFiscale")?.Value ?? "";
                    }
                }

                // --- Estrazione codice fiscale/denominazione per CessionarioCommittente
                XElement ccElement = doc.Descendants("CessionarioCommittente").FirstOrDefault();
                if (ccElement != null)
                {
                    var dicAn = ccElement.Element("DatiAnagrafici");
                    // Unlike the supplier block, the fallback runs only when Denominazione is
                    // absent (null), not when it is empty, and the joined Nome and Cognome are
                    // trimmed, so Nome 'X' alone gives 'X' and no DatiAnagrafici gives "".
                    dati.denominazioneCessionarioCommittente =
                        dicAn?.Element("Anagrafica")?.Element("Denominazione")?.Value ??
                        ((dicAn?.Element("Anagrafica")?.Element("Nome")?.Value + " " + dicAn?.Element("Anagrafica")?.Element("Cognome")?.Value).Trim());
                    // CodiceFiscale is preferred, and IdFiscaleIVA/IdCodice is used only when it
                    // is absent; an empty CodiceFiscale element still wins, because ?? tests only
                    // for null.
                    dati.codiceFiscaleCessionarioCommittente =
                        dicAn?.Element("CodiceFiscale")?.Value ??
                        dicAn?.Element("IdFiscaleIVA")?.Element("IdCodice")?.Value ?? "";
                }

                // --- Calcolo totale imponibile totale imposta con DatiRiepilogo (sottovoci della sezione DatiBeniServizi)
                XElement dbs = doc.Descendants("FatturaElettronicaBody").FirstOrDefault()
                                    .Descendants("DatiBeniServizi").FirstOrDefault();
                // dbs is null only when a body exists but has no DatiBeniServizi; if there is no
                // FatturaElettronicaBody at all, the lookup above has already thrown into the
                // outer catch, since FirstOrDefault returns null before Descendants is called.
                if (dbs != null)
                {
                    // Only the direct DatiRiepilogo children of the first DatiBeniServizi are
                    // summed: blocks with ImponibileImporto 100.00 / Imposta 22.00 and 50.00 /
                    // 5.00 give totals of 150.00 and 27.00.
                    foreach (var dr in dbs.Elements("DatiRiepilogo"))
                    {
                        decimal imponibile = 0;
                        decimal imposta = 0;
                        // Values are parsed with the invariant culture, so '.' is the decimal
                        // separator; a missing or unparsable value makes TryParse set the out
                        // value to 0, which adds nothing instead of failing the parse.
                        decimal.TryParse(dr.Element("ImponibileImporto")?.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out imponibile);
                        decimal.TryParse(dr.Element("Imposta")?.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out imposta);
                        dati.totaleImponibile += imponibile;
                        dati.totaleImposta += imposta;
                    }
                }

                // --- Estrazione dati nuovi campi aggiuntivi
                try
                {
                    // Modalità pagamento (da ModalitaPagamento nel DettaglioPagamento)
                    XElement dettaglioPagamento = doc.Descendants("DettaglioPagamento").FirstOrDefault();
                    // Payment, recipient and reason fields are read inside their own try block, so
                    // an error here becomes a warning sub-result and the fields already read,
                    // totals included, stay set; only the first DettaglioPagamento is read.
                    if (dettaglioPagamento != null)
                    {
                        dati.modalitaPagamento = dettaglioPagamento.Element("ModalitaPagamento")?.Value ?? "";
                        dati.dataScadenzaPagamento = dettaglioPagamento.Element("DataScadenzaPagamento")?.Value ?? "";
                    }

                    // Destinatario (codice destinatario e PEC destinatario da DatiTrasmissione)
                    XElement datiTrasmissione = doc.Descendants("DatiTrasmissione").FirstOrDefault();
                    if (datiTrasmissione != null)
                    {
                        // A missing CodiceDestinatario or PECDestinatario becomes an empty string;
                        // both properties change only when DatiTrasmissione exists.
                        string codiceDestinatario = datiTrasmissione.Element("CodiceDestinatario")?.Value ?? "";
                        string pecDestinatario = datiTrasmissione.Element("PECDestinatario")?.Value ?? "";
                        dati.codiceDestinatario = codiceDestinatario;
                        dati.pecDestinatario = pecDestinatario;
                    }

                    // Causale (da DatiGeneraliDocumento)
                    if (dgd != null)
                    {
                        // dgd cannot be null here, because reading its children earlier would
                        // already have thrown.
                        dati.causale = dgd.Element("Causale")?.Value ?? "";
                    }
                }
                catch (Exception exParse)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Errore nell'estrazione campi aggiuntivi: " + exParse.Message), false);
                }

                // --- Estrazione allegati (attachment) ---
                try
                {
                    // Matching by LocalName finds Allegati blocks in any namespace and anywhere in
                    // the document, including those in every FatturaElettronicaBody.
                    var attachments = doc.Descendants().Where(x => x.Name.LocalName == "Allegati");
                    foreach (var att in attachments)
                    {
                        var nome = att.Elements().FirstOrDefault(x => x.Name.LocalName == "NomeAttachment")?.Value;
                        var formato = att.Elements().FirstOrDefault(x => x.Name.LocalName == "FormatoAttachment")?.Value;
                        var compressione = att.Elements().FirstOrDefault(x => x.Name.LocalName == "AlgoritmoCompressione")?.Value;
                        var descrizione = att.Elements().FirstOrDefault(x => x.Name.LocalName == "DescrizioneAttachment")?.Value;
                        var base64 = att.Elements().FirstOrDefault(x => x.Name.LocalName == "Attachment")?.Value;
                        // Blocks lacking a name or Base64 content are dropped without a warning;
                        // the format, compression and description may still be null.
                        if (!string.IsNullOrEmpty(nome) && !string.IsNullOrEmpty(base64))
                        {
                            dati.Allegati.Add(new CAllegatoFattura
                            {
                                Nome = nome,
                                Formato = formato,
                                Descrizione = descrizione,
                                ContenutoBase64 = base64,
                                Compressione = compressione
                            });
                        }
                    }
                }
                catch (Exception exAtt)
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Errore nell'estrazione degli allegati: " + exAtt.Message), false);
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled by the two inner blocks is handed to
                // AssegnaEsitoDaEccezione, and the result is still returned instead of being
                // rethrown.
                esito.AssegnaEsitoDaEccezione(ex, "");
            }

            return esito;
        }

        /// <summary>
        /// Estrae gli allegati su file per un CDatiFatturaADE già parsato.
        /// Se nomeAllegato non è null, estrae solo quello specificato (case-insensitive), altrimenti estrae tutti gli allegati
        /// Se un attach ha un algoritmo di compressione non vuoto non viene decompresso e il nome file risultante viene aggiunto '.xxx' (xxx = algoritmi di compressione, es: 'ZIP')
        /// </summary>
        /// <param name="outputDir">Cartella di destinazione</param>
        /// <param name="nomeAllegato">Nome allegato (opzionale)</param>
        /// <returns>CEsitoOperazione con la lista dei file estratti in DatoAggiuntivo.</returns>
        public CEsitoOperazione<List<string>> EstraiAllegatiXml(string outputDir, string nomeAllegato = null)
        {
            CEsitoOperazione<List<string>> esito = new CEsitoOperazione<List<string>>(EsitoOperazioneEnum.ok, "Estrazione allegati su file");
            var filesEstratti = new List<string>();
            try
            {
                // With no attachments the method returns after a warning sub-result, and
                // datoAggiuntivo is never set to the list.
                if (Allegati == null || !Allegati.Any())
                {
                    esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, "Nessun allegato presente nella fattura"), true);
                    return esito;
                }
                foreach (var att in Allegati)
                {
                    // A null nomeAllegato selects every attachment; otherwise names are compared
                    // case-insensitively, so 'Fattura.PDF' matches 'fattura.pdf', and every
                    // matching entry is written, not only the first.
                    if (nomeAllegato == null || att.Nome.Equals(nomeAllegato, StringComparison.OrdinalIgnoreCase))
                    {
                        // The suffix is written back into att.Nome: 'doc' with compression 'ZIP'
                        // becomes 'doc.zip' on the first call and 'doc.zip.zip' on a second call
                        // on the same instance, and a later nomeAllegato has to use the changed
                        // name.
                        if (!string.IsNullOrEmpty(att.Compressione))
                        {
                            // aggiungi l'estensione
                            att.Nome = att.Nome + "." + att.Compressione.ToLower();
                        }
                        var fullPath = Path.Combine(outputDir, att.Nome);
                        // Names that resolve outside outputDir, such as '..\x.pdf' or a rooted
                        // path, which Path.Combine returns unchanged, are skipped with a warning
                        // and the loop goes on.
                        if (!PercorsoInCartella(outputDir, fullPath))
                        {
                            esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.avviso, $"Nome allegato non valido: '{att.Nome}'"), false);
                            continue;
                        }
                        // Invalid Base64 throws a FormatException into the catch below and stops
                        // the loop; datoAggiuntivo is then not assigned, but files written before
                        // the failure stay on disk.
                        var data = Convert.FromBase64String(att.ContenutoBase64);
                        // An existing file with the same name is overwritten.
                        File.WriteAllBytes(fullPath, data);
                        filesEstratti.Add(fullPath);
                    }
                }
                esito.datoAggiuntivo = filesEstratti;
            }
            catch (Exception ex)
            {
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - '{ex}'"), true);
            }
            return esito;
        }

        /// <summary>
        /// Returns true when percorso, once resolved to a full path, lies under cartella; an empty
        /// or null cartella stands for the current directory.
        /// </summary>
        private static bool PercorsoInCartella(string cartella, string percorso)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(cartella) ? "." : cartella);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                // The trailing separator keeps a sibling folder from passing: with cartella
                // 'C:\out', 'C:\outside\a.pdf' does not start with 'C:\out\' and is rejected.
                baseDir += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(percorso);
            // GetFullPath has already collapsed '..' segments, so 'C:\out\..\a.pdf' is compared as
            // 'C:\a.pdf'; letter case is ignored in the comparison.
            return target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Holds one attachment as read from the XML; ContenutoBase64 stays encoded until
    /// EstraiAllegatiXml decodes it, and a non-empty Compressione means the bytes are written out
    /// without decompression, with that value added as an extension.
    /// </summary>
    public class CAllegatoFattura
    {
        public string Nome { get; set; }
        public string Formato { get; set; }
        public string Descrizione { get; set; }
        public string ContenutoBase64 { get; set; }
        public string Compressione { get; set; }
    }
}
