/*
 * Turns an invoice file into a PDF in three steps that share one base name; the file may be signed
 * (p7m), Base64-encoded or already plain XML. convertiP7mToXml yields an XML file,
 * ConvertXMLtoHTML applies an XSL stylesheet to produce an HTML file beside it, and
 * ConvertHtmlToPdf runs an external converter on that HTML. The stylesheet and both external
 * programs are looked up in a Utils folder next to the running assembly. Each step reports through
 * a CEsitoOperazione result instead of throwing, and nomeFileXml and nomeFilePdf are updated as
 * the files are produced.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

namespace SolteDex.Classi
{
    public class CConvertitoreFileFattura
    {
        /// <summary>
        /// Set by convertiP7mToXml to the XML file it produced or reused; stays empty until a
        /// conversion succeeds.
        /// </summary>
        public string nomeFileXml { get; set; } = "";
        /// <summary>
        /// Set by ConvertHtmlToPdf, only after the converter program reports success.
        /// </summary>
        public string nomeFilePdf { get; set; } = "";

        public CConvertitoreFileFattura()
        {
        }
        /// <summary>
        /// Converte un xml in un pdf (mediante ribaltamento su html)
        /// </summary>
        /// <param name="pNomeFileXML"></param>
        /// <returns></returns>
        public async Task<CEsitoOperazione<string>> ConvertXMLtoPdf(string pNomeFileXML)
        {
            string nomeFilePdfRestituito = string.Empty;
            try
            {
                string nomeFileHtml = string.Empty;
                //Decodifica il p7m e lo converte in xml.
                var res_convert = await convertiP7mToXml(pNomeFileXML, "", true, true);
                if (res_convert.IsErrore)
                {
                    return CEsitoOperazione<string>.CreaEsitoErrore(
                        "errore nella conversione da p7m a xml", TipoErroreEnum.nonDefinito);
                }
                // From here on the XML path returned by the first step is used, and it can differ
                // from the input path: 'a.xml.p7m' becomes 'a.xml'.
                pNomeFileXML = res_convert.datoAggiuntivo;
                var esitoHtml = ConvertXMLtoHTML(pNomeFileXML);
                if (esitoHtml.esito != EsitoOperazioneEnum.ok)
                {
                    return CEsitoOperazione<string>.CreaEsitoErrore(
                        "errore nella conversione da xml in html:" + esitoHtml.descrizione, TipoErroreEnum.nonDefinito);
                }
                nomeFileHtml = esitoHtml.datoAggiuntivo;
                if (string.IsNullOrEmpty(nomeFileHtml))
                {
                    return CEsitoOperazione<string>.CreaEsitoErrore(
                        "Non trovato percorso html output", TipoErroreEnum.nonDefinito);
                }
                // The HTML file is named after the XML file and the PDF after the HTML file. So
                // 'C:\f\a.xml' leads to 'C:\f\a.html' and then to 'C:\f\a.pdf', which is the same
                // path removed here before conversion.
                var nomeFilePdf = Path.ChangeExtension(pNomeFileXML, ".pdf");
                if (File.Exists(nomeFilePdf))
                {
                    File.Delete(nomeFilePdf);
                }
                var esitoPdf = ConvertHtmlToPdf(nomeFileHtml);
                if (!esitoPdf.IsOk)
                {
                    return CEsitoOperazione<string>.CreaEsitoErrore(
                        "errore nella conversione da html a pdf", TipoErroreEnum.nonDefinito);
                }
                nomeFilePdfRestituito = esitoPdf.datoAggiuntivo;
                // The HTML file is an intermediate and is removed only when the PDF step succeeds;
                // the XML file is kept.
                if (File.Exists(nomeFileHtml))
                {
                    File.Delete(nomeFileHtml);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from file access or from any step end up as an error result instead
                // of reaching the caller.
                return  CEsitoOperazione<string>.CreaEsitoErrore(
                    $"Errore imprevisto in {CUtility.GetFunzioneChiamante("ConvertXMLtoPdf")} - '{ex}'",
                    TipoErroreEnum.nonDefinito);
            }
            return  CEsitoOperazione<string>.CreaEsitoOK(nomeFilePdfRestituito);
        }
        /// <summary>
        /// Restituisce il path della directory Utils
        /// </summary>
        /// <returns></returns>
        private string getPathUtils()
        {
            // Returns the Utils subfolder of the directory holding the executing assembly.
            // Exceptions are swallowed, and callers treat an empty result as failure.
            string pathUtils = string.Empty;
            try
            {
                //Restituisce il percorso dell'assembly corrente
                pathUtils = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                pathUtils = Path.Combine(pathUtils, "Utils");
            }
            catch (Exception) {
            }
            return pathUtils;
        }
        /// <summary>
        /// Converte un file nel formato P7m (quindi firmato digitalmente) in un file Xml. 
        /// Se il percorso di destinazione non è fornito, il nome è costituito da quello del file sorgente con l'estensione Xml.
        /// </summary>
        /// <param name="pNomeFileSorgenteXml"></param>
        /// <param name="pNomeFileDestinazioneXml"></param>
        /// <param name="pProvaConversioneBase64">In caso di fallimento della conversione P7m - xml prova a trattare il file come un base64 e
        /// prova a decodificarlo.</param>
        /// <param name="pNonConvertireP7MSeContenutoXml">Se attivo e se il file è già xml, non prova la conversione da p7m a xml.</param>
        /// <returns></returns>
        public async Task<CEsitoOperazione<string>> convertiP7mToXml(string pNomeFileSorgenteXml, string pNomeFileDestinazioneXml,
            bool pProvaConversioneBase64, bool pNonConvertireP7MSeContenutoXml)
        {
            string resultFileConDatiXML = pNomeFileDestinazioneXml;
            try
            {
                if (string.IsNullOrEmpty(pNomeFileDestinazioneXml))
                {
                    // For 'fattura.xml.p7m', ChangeExtension gives 'fattura.xml.xml', which the
                    // Replace turns into 'fattura.xml'; for 'fattura.p7m' the result is
                    // 'fattura.xml'.
                    resultFileConDatiXML = Path.ChangeExtension(pNomeFileSorgenteXml, ".xml");
                    resultFileConDatiXML = resultFileConDatiXML.Replace(".xml.xml", ".xml");
                }
                // Content that is already XML is not passed to openssl. The file is moved to the
                // destination name instead, so it no longer exists at the source path unless the
                // two paths are equal ignoring case.
                if (pNonConvertireP7MSeContenutoXml && CUtility.IsXmlFile(pNomeFileSorgenteXml))
                {
                    if (!string.Equals(pNomeFileSorgenteXml, resultFileConDatiXML, StringComparison.OrdinalIgnoreCase))
                    {
                        // File.Move fails when the target exists, so any earlier file with that
                        // name is deleted first.
                        if (File.Exists(resultFileConDatiXML))
                        {
                            File.Delete(resultFileConDatiXML);
                        }
                        File.Move(pNomeFileSorgenteXml, resultFileConDatiXML);
                    }
                    nomeFileXml = resultFileConDatiXML;
                    return CEsitoOperazione<string>.CreaEsitoOK(resultFileConDatiXML);
                }
                string currPath = getPathUtils();
                if (string.IsNullOrEmpty(currPath))
                {
                    throw new Exception("getPathUtils non ha restituito un path valido");
                }
                //Comando lanciato con shell:
                string cmd = $"cms -in \"{pNomeFileSorgenteXml}\" -inform DER -verify -noverify -out \"{resultFileConDatiXML}\"";
                // Success needs both a successful run and the output file present on disk.
                if (CUtility.shellEsegui(Path.Combine(currPath, "openssl.exe"), cmd, true, true, false,
                        ProcessWindowStyle.Hidden).IsOk
                    && File.Exists(resultFileConDatiXML))
                {
                    nomeFileXml = resultFileConDatiXML;
                    // The source is deleted only if its path contains 'p7m' anywhere, compared
                    // case-sensitively.
                    if (File.Exists(pNomeFileSorgenteXml) && pNomeFileSorgenteXml.Contains("p7m"))
                    {
                        File.Delete(pNomeFileSorgenteXml);
                    }
                    return CEsitoOperazione<string>.CreaEsitoOK(resultFileConDatiXML);
                }
                else
                {
                    if (pProvaConversioneBase64)
                    {
                        // Fallback for a file holding Base64 text: the decoded bytes are written
                        // to a new temporary file, which is then converted.
                        var esitoConversioneBase64 = CUtility.ConvertiFileDaBase64AStringa(pNomeFileSorgenteXml);
                        if (esitoConversioneBase64.IsOk && esitoConversioneBase64.datoAggiuntivo != null)
                        {
                            byte[] newBytes = esitoConversioneBase64.datoAggiuntivo as byte[];
                            string temp = Path.GetTempFileName();
                            File.WriteAllBytes(temp, newBytes);
                            pNomeFileSorgenteXml = temp;
                            // The recursive call passes false for the Base64 flag, so decoding is
                            // tried at most once. It keeps the destination computed from the
                            // original name, and decoded bytes that are already XML are simply
                            // moved there.
                            return await convertiP7mToXml(pNomeFileSorgenteXml, resultFileConDatiXML, false, true);
                        }
                    }
                    return CEsitoOperazione<string>.CreaEsitoErrore(
                        $"Impossibile decodificare il file {pNomeFileSorgenteXml} operazione annullata",
                        TipoErroreEnum.nonDefinito);
                }
            }
            catch (Exception err)
            {
                return CEsitoOperazione<string>.CreaEsitoErrore(
                    $"Errore imprevisto in {System.Reflection.MethodBase.GetCurrentMethod()} - {err}",
                    TipoErroreEnum.nonDefinito);
            }
        }

        /// <summary>
        /// Applies an XSL stylesheet, by default fatturaordinaria.xsl from Utils, to the XML file.
        /// The result goes to a sibling file with the .html extension, and that path is returned.
        /// </summary>
        private CEsitoOperazione<string> ConvertXMLtoHTML(string pNomeFileXML, string pSchemaXsl = "")
        {
            string resultNomeFileHtml = string.Empty;
            try
            {
                string currPath = this.getPathUtils();
                if (string.IsNullOrEmpty(currPath))
                {
                    return CEsitoOperazione<string>.CreaEsitoErrore(
                        "Non trovato percorso utils", TipoErroreEnum.nonDefinito);
                }
                if (string.IsNullOrEmpty(pSchemaXsl))
                {
                    pSchemaXsl = Path.Combine(currPath, "fatturaordinaria.xsl");
                }
                if (!File.Exists(pSchemaXsl))
                {
                    return CEsitoOperazione<string>.CreaEsitoErrore(
                        "Non trovato schema per conversione da xml in html " + pSchemaXsl, TipoErroreEnum.nonDefinito);
                }
                //Reperisco il risultato mediante Trasformazione - lo salvo come html
                resultNomeFileHtml = Path.ChangeExtension(pNomeFileXML, ".html");
                var trasformazioneXsl = new XslCompiledTransform();
                trasformazioneXsl.Load(pSchemaXsl);
                var documentoXml = new XmlDocument() { };
                // Loading into XmlDocument parses the whole file first, so malformed XML fails
                // here, before the output file is created, and becomes an error result.
                documentoXml.Load(pNomeFileXML);
                StreamWriter stream = new StreamWriter(resultNomeFileHtml);
                XmlReader reader = XmlReader.Create(pNomeFileXML);
                // The transform reads the source through its own XmlReader rather than the loaded
                // document, and writes into the output stream; null means no stylesheet arguments.
                trasformazioneXsl.Transform(reader, null, stream);
                var testo = stream.ToString();
                reader.Close();
                // Closing the writer flushes the HTML to disk before the path is returned.
                stream.Close();
            }
            catch (Exception err)
            {
                return CEsitoOperazione<string>.CreaEsitoErrore(
                    $"Errore imprevisto in {CUtility.GetFunzioneChiamante("ConvertXMLtoHTML")} - '{err}'",
                    TipoErroreEnum.nonDefinito);
            }
            return CEsitoOperazione<string>.CreaEsitoOK(resultNomeFileHtml);
        }

        /// <summary>
        /// Runs wkhtmltopdf from Utils on the HTML file, writing a PDF with the same path and a
        /// .pdf extension. Any earlier file at that path is removed first.
        /// </summary>
        private CEsitoOperazione<string> ConvertHtmlToPdf(string pNomeFileHtml)
        {
            var pdfFilepath = Path.ChangeExtension(pNomeFileHtml, ".pdf");
            try
            {
                if (File.Exists(pdfFilepath)) File.Delete(pdfFilepath);
                // Requests 300 dpi, a bottom margin of 15, no smart shrinking and the print media
                // type, so the stylesheet's print rules apply. Both paths are quoted, which allows
                // spaces in them.
                var arguments =
                    $"--dpi 300 -B 15 --disable-smart-shrinking --print-media-type \"{pNomeFileHtml}\" \"{pdfFilepath}\"";
                string currPath = getPathUtils();
                if (string.IsNullOrEmpty(currPath))
                {
                    return CEsitoOperazione<string>.CreaEsitoErrore(
                        "ConvertHtmlToPdf: non trovato percorso utils", TipoErroreEnum.nonDefinito);
                }
                var esegui = CUtility.shellEsegui(Path.Combine(currPath, "wkhtmltopdf.exe"), arguments, true, true, false, ProcessWindowStyle.Hidden);
                if (!esegui.IsOk)
                {
                    return CEsitoOperazione<string>.CreaEsitoErrore(
                        $"Errore durante esecuzione shell: {esegui}", TipoErroreEnum.nonDefinito);
                } 
            }
            catch (Exception err)
            {
                return CEsitoOperazione<string>.CreaEsitoErrore(
                    $"Errore imprevisto in {CUtility.GetFunzioneChiamante("ConvertHtmlToPdf")} - '{err}'",
                    TipoErroreEnum.nonDefinito);
            }
            nomeFilePdf = pdfFilepath;
            return CEsitoOperazione<string>.CreaEsitoOK(pdfFilepath);
        }
    }
}
