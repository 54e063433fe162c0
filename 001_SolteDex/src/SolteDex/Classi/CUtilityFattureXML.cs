/*
 * Completes one downloaded invoice record and appends it to a caller's list. Depending on the
 * flags, the received file is first turned into a PDF, with the converter also supplying the XML
 * path, or else a signed p7m is unpacked to XML; when both flags are set, only the PDF branch
 * runs. If the resulting path has an .xml extension, document type, date, amounts, parties and
 * attachment presence are read from it onto pDatiFattura. The download time and paths are then
 * set, the record is added and, when a storage is given, saved through it. Conversion failures are
 * kept as sub-results and the flow goes on, while an exception ends it inside the returned result.
 */
using CodicePerDLL;
using System.IO;
using System;
using System.Collections.Generic;
using SolteDex.Classi.Dati;
using System.Threading.Tasks;
using CodicePerDLL.Classi.Dati;
using SolteDex.Classi;

namespace SolteDex.Classi
{
    public static class CUtilityFattureXML
    {
        /// <summary>
        /// pDatiFattura is changed in place and appended to the list whatever the conversions or
        /// the reading yield, unless an exception is thrown first; conversion outcomes are attached
        /// to the returned result as sub-results.
        /// </summary>
        public static async Task<CEsitoOperazione> AggiungiFatturaAdElencoScaricate(string pPercorsoFileXml, string pCfSoggetto, bool pSalvaPdfFattura, bool pConvertiP7mInXml, CDatiFattura pDatiFattura, List<CDatiFattura> pListaFatture, IFatturaStorage pFatturaStorage)
        {
            CEsitoOperazione esito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, $"Converti xml fattura {pPercorsoFileXml} e leggi dati dettaglio");

            try
            {
                // A null list is replaced so that the Add further down cannot throw.
                pListaFatture = pListaFatture ?? new List<CDatiFattura>();

                // Convertiamo le fatture passive nei documenti a standard AdE 
                string percorsoXml = pPercorsoFileXml;
                // Stays empty unless the PDF conversion succeeds, so PercorsoFilePdfScaricato is
                // empty in every other case.
                string percorsoPdf = "";
                if (pSalvaPdfFattura)
                {
                    var convertitoreXml = new CConvertitoreFileFattura();
                    // Convertiamo in pdf 
                    var esitopdf = await convertitoreXml.ConvertXMLtoPdf(pPercorsoFileXml);
                    if (!esitopdf.IsOk)
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"errore durante la conversione in pdf del file xml: {pPercorsoFileXml} {esitopdf.descrizione}"), true);
                    }
                    else
                    {
                        var opdf = esitopdf.datoAggiuntivo;
                        // On success the converter's file names replace the paths, so the
                        // extension check below tests nomeFileXml rather than the input path.
                        percorsoXml = convertitoreXml.nomeFileXml;
                        percorsoPdf = convertitoreXml.nomeFilePdf;
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, $"ok conversione in pdf del file xml {pPercorsoFileXml}"), true);
                    }
                }
                else
                    if (pConvertiP7mInXml)
                {
                    // Reached only when no PDF is requested, so p7m extraction never runs
                    // alongside PDF conversion.
                    var convertitoreXml = new CConvertitoreFileFattura();
                    // convertiamo p7m in xml
                    var esito_conv = await convertitoreXml.convertiP7mToXml(pPercorsoFileXml, "", true, true);
                    if (esito_conv.IsOk)
                    {
                        percorsoXml = convertitoreXml.nomeFileXml;
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, $"ok conversione in xml del file p7m {pPercorsoFileXml}"), true);
                    }
                    else
                    {
                        esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"errore durante la conversione in xml del file p7m: {pPercorsoFileXml} {esito_conv.descrizione}"), true);
                    }
                }

                // A failed conversion leaves the input path here. .XML and .xml both pass because
                // both sides are lowercased, and any other extension skips field reading. A null
                // path gives a null extension, so ToLower throws into the catch.
                var ext = Path.GetExtension(percorsoXml);
                if (ext.ToLower() == ".xml".ToLower())
                {
                    var esitoLettura = CDatiFatturaADE.LeggiDatiFatturaDaFileXML(percorsoXml);
                    // A failed read adds no sub-result; the record keeps its existing fields and
                    // is still appended.
                    if (esitoLettura.esito == EsitoOperazioneEnum.ok)
                    {
                        var datiFatturaXml = esitoLettura.datoAggiuntivo;

                        pDatiFattura.TipoDocumento = datiFatturaXml.DescrizioneTipoDocumento;
                        // A date the parser cannot convert gives DateTime.MinValue instead of
                        // failing.
                        pDatiFattura.DataEmissione = CUtility.ConvertiStringInDateTimeFormatoInglese(datiFatturaXml.data) ?? DateTime.MinValue;
                        pDatiFattura.Imponibile = datiFatturaXml.totaleImponibile;
                        pDatiFattura.Imposta = datiFatturaXml.totaleImposta;
                        pDatiFattura.IdCessionarioCommittente = datiFatturaXml.codiceFiscaleCessionarioCommittente;
                        pDatiFattura.RagSocCessionarioCommittente = datiFatturaXml.denominazioneCessionarioCommittente;
                        pDatiFattura.IdCedentePrestatore = datiFatturaXml.codiceFiscaleCedentePrestatore;
                        pDatiFattura.RagSocCedentePrestatore = datiFatturaXml.denominazioneCedentePrestatore;
                        // False both for a null list and for an empty one.
                        pDatiFattura.HaAllegati = datiFatturaXml.Allegati != null && datiFatturaXml.Allegati.Count > 0;
                    }
                }


                // infomazioni scaricate
                pDatiFattura.DataDownload = DateTime.Now;
                pDatiFattura.PercorsoFileXmlScaricato = percorsoXml;
                pDatiFattura.PercorsoFilePdfScaricato = percorsoPdf;


                // aggiungiamo la fattura alla lista delle fatture
                pListaFatture.Add(pDatiFattura);

                // possibilità di passare un custom IFatturaStorage
                if (pFatturaStorage != null)
                    await pFatturaStorage.SalvaFattura(pDatiFattura);
            }
            catch (Exception eccezione)
            {
                esito.AssegnaEsitoDaEccezione(eccezione, $"Errore durante {CUtility.GetFunzioneChiamante()} {eccezione}");
            }
            return esito;
        }
    }
}
