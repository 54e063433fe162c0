/*
 * Exercises the reading, unpacking and conversion of an Italian electronic invoice against one
 * fixed XML sample. CreaFattura writes that sample to disk and signs it with openssl as CAdES in
 * DER form, so each test starts from a real .p7m. Tests then read header, body and attachments
 * (CDatiFatturaADE), extract the signed XML (CConvertitoreFileFattura.convertiP7mToXml), render a
 * PDF through the tools in the Utils folder, and fill and save a CDatiFattura through an in-memory
 * IFatturaStorage. The test that renames wkhtmltopdf.exe relies on the tests of this class running
 * one after the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using SolteDex.Classi;
using SolteDex.Classi.Dati;
using Xunit;

namespace SolteDex.Tests
{
    /// <summary>
    /// FatturaPA jobs. They use the Utils tools beside SolteDex.dll, so they stay in one class
    /// (xunit runs a class's tests one after the other).
    /// </summary>
    public class FatturaPATests
    {
        /// <summary>
        /// The sample has two DatiRiepilogo rows, so totals must be summed: taxable 60.00 + 40.00 =
        /// 100 and tax 13.20 + 8.80 = 22. It also has two Allegati, one of whose names climbs to
        /// the parent folder.
        /// </summary>
        internal const string FatturaXml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<p:FatturaElettronica versione=""FPR12"" xmlns:p=""http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2"">
<FatturaElettronicaHeader>
<DatiTrasmissione><IdTrasmittente><IdPaese>IT</IdPaese><IdCodice>01234567890</IdCodice></IdTrasmittente>
<ProgressivoInvio>00001</ProgressivoInvio><FormatoTrasmissione>FPR12</FormatoTrasmissione>
<CodiceDestinatario>0000000</CodiceDestinatario><PECDestinatario>cond@pec.it</PECDestinatario></DatiTrasmissione>
<CedentePrestatore><DatiAnagrafici><IdFiscaleIVA><IdPaese>IT</IdPaese><IdCodice>01234567890</IdCodice></IdFiscaleIVA>
<Anagrafica><Denominazione>Fornitore SRL</Denominazione></Anagrafica><RegimeFiscale>RF01</RegimeFiscale></DatiAnagrafici></CedentePrestatore>
<CessionarioCommittente><DatiAnagrafici><CodiceFiscale>80012345678</CodiceFiscale>
<Anagrafica><Denominazione>Condominio Via Roma 1</Denominazione></Anagrafica></DatiAnagrafici></CessionarioCommittente>
</FatturaElettronicaHeader>
<FatturaElettronicaBody>
<DatiGenerali><DatiGeneraliDocumento><TipoDocumento>TD01</TipoDocumento><Divisa>EUR</Divisa>
<Data>2024-03-05</Data><Numero>12/A</Numero><ImportoTotaleDocumento>122.00</ImportoTotaleDocumento>
<Causale>Manutenzione ascensore</Causale></DatiGeneraliDocumento></DatiGenerali>
<DatiBeniServizi><DatiRiepilogo><AliquotaIVA>22.00</AliquotaIVA><ImponibileImporto>60.00</ImponibileImporto>
<Imposta>13.20</Imposta></DatiRiepilogo><DatiRiepilogo><AliquotaIVA>22.00</AliquotaIVA><ImponibileImporto>40.00</ImponibileImporto>
<Imposta>8.80</Imposta></DatiRiepilogo></DatiBeniServizi>
<DatiPagamento><CondizioniPagamento>TP02</CondizioniPagamento><DettaglioPagamento><ModalitaPagamento>MP05</ModalitaPagamento>
<DataScadenzaPagamento>2024-04-05</DataScadenzaPagamento><ImportoPagamento>122.00</ImportoPagamento></DettaglioPagamento></DatiPagamento>
<Allegati><NomeAttachment>nota.txt</NomeAttachment><Attachment>Q2lhbw==</Attachment></Allegati>
<Allegati><NomeAttachment>../fuori.txt</NomeAttachment><Attachment>Q2lhbw==</Attachment></Allegati>
</FatturaElettronicaBody>
</p:FatturaElettronica>";

        /// <summary>
        /// Runs an external command, failing the test on a non-zero exit code with the command line
        /// and its stderr as the message.
        /// </summary>
        private static string Esegui(string pComando, string pArgomenti)
        {
            // Only stderr is redirected, so the assertion message can carry the tool's error text.
            var info = new ProcessStartInfo(pComando, pArgomenti) { UseShellExecute = false, RedirectStandardError = true };
            using (var processo = Process.Start(info))
            {
                // Stderr is read to the end before WaitForExit: waiting first could block both
                // processes if the child filled the pipe.
                string errore = processo.StandardError.ReadToEnd();
                processo.WaitForExit();
                Assert.True(processo.ExitCode == 0, pComando + " " + pArgomenti + ": " + errore);
            }
            return pArgomenti;
        }

        /// <summary>The invoice XML in a folder of its own, and its CAdES (DER) signature made with a self-signed certificate.</summary>
        private static (string xml, string p7m) CreaFattura()
        {
            string cartella = Pompa.CartellaTemporanea();
            // The file name has the IdPaese + IdCodice _ ProgressivoInvio form of the sample.
            // Later tests expect outputs named after it, such as IT01234567890_00001.pdf.
            string xml = Path.Combine(cartella, "IT01234567890_00001.xml");
            // UTF8Encoding(false) writes no byte order mark, so the signed bytes are exactly the
            // XML text.
            File.WriteAllText(xml, FatturaXml, new UTF8Encoding(false));
            string chiave = Path.Combine(cartella, "chiave.pem"), certificato = Path.Combine(cartella, "cert.pem");
            // Self-signed certificate with an unencrypted key (-nodes), so openssl never prompts.
            Esegui("openssl", $"req -x509 -newkey rsa:2048 -nodes -subj /CN=Fornitore -days 2 -keyout \"{chiave}\" -out \"{certificato}\"");
            string p7m = xml + ".p7m";
            // -nodetach embeds the XML in the signature, and -binary stops MIME canonicalisation,
            // so the extracted content matches the file byte for byte.
            Esegui("openssl", $"cms -sign -nodetach -binary -outform DER -in \"{xml}\" -signer \"{certificato}\" -inkey \"{chiave}\" -out \"{p7m}\"");
            // Moves the source aside so that extracting the p7m can write IT01234567890_00001.xml
            // without a name clash, while originale.xml stays available for comparison.
            File.Move(xml, Path.Combine(cartella, "originale.xml"));
            return (Path.Combine(cartella, "originale.xml"), p7m);
        }

        private static string Utils(string pNome)
        {
            // Resolves a tool inside the Utils folder beside the assembly that holds
            // CConvertitoreFileFattura.
            return Path.Combine(Path.GetDirectoryName(typeof(CConvertitoreFileFattura).Assembly.Location), "Utils", pNome);
        }

        [Fact]
        public void LeggiDatiFatturaDaFileXML_LeggeTestataCorpoEAllegati()
        {
            var (xml, _) = CreaFattura();

            var esito = CDatiFatturaADE.LeggiDatiFatturaDaFileXML(xml);

            Assert.True(esito.IsOk, esito.GetTestoCompleto());
            CDatiFatturaADE dati = esito.datoAggiuntivo;
            // DescrizioneTipoDocumento turns the TD01 code into the text "Fattura".
            Assert.Equal(("TD01", "Fattura", "EUR", "2024-03-05", "12/A", "122.00"), (dati.tipoDocumento, dati.DescrizioneTipoDocumento, dati.divisa, dati.data, dati.numero, dati.importoTotaleDocumento));
            Assert.Equal(("01234567890", "Fornitore SRL", "80012345678", "Condominio Via Roma 1"), (dati.codiceFiscaleCedentePrestatore, dati.denominazioneCedentePrestatore, dati.codiceFiscaleCessionarioCommittente, dati.denominazioneCessionarioCommittente));
            // The sum of both DatiRiepilogo rows, 60.00 + 40.00.
            Assert.Equal(100m, dati.totaleImponibile);
            Assert.Equal(22m, dati.totaleImposta);
            Assert.Equal(("MP05", "2024-04-05", "0000000", "cond@pec.it", "Manutenzione ascensore"), (dati.modalitaPagamento, dati.dataScadenzaPagamento, dati.codiceDestinatario, dati.pecDestinatario, dati.causale));
            // Both attachments are read, including the one with the unsafe name; filtering happens
            // only at extraction.
            Assert.Equal(2, dati.Allegati.Count);

            string uscita = Path.Combine(Path.GetDirectoryName(xml), "allegati");
            // The target folder is created before EstraiAllegatiXml is called.
            Directory.CreateDirectory(uscita);
            var estratti = dati.EstraiAllegatiXml(uscita);
            Assert.Equal(EsitoOperazioneEnum.ok, estratti.esito);
            // Assert.Single shows that only nota.txt was written.
            Assert.Equal("Ciao", File.ReadAllText(Assert.Single(estratti.datoAggiuntivo)));
            // a name leading outside the folder is skipped with a warning
            Assert.Contains(estratti.listaSottoEsiti, x => x.esito == EsitoOperazioneEnum.avviso && x.descrizione.Contains("../fuori.txt"));
            // Nothing may land in the parent of the output folder.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(xml), "fuori.txt")));
        }

        [Fact]
        public void LeggiDatiFatturaDaFileXML_RifiutaXmlNonValidoOIncompleto()
        {
            string cartella = Pompa.CartellaTemporanea();
            string rotto = Path.Combine(cartella, "rotto.xml");
            File.WriteAllText(rotto, "<FatturaElettronica><FatturaElettronicaHeader>");
            // A document cut off mid-element is reported as an error instead of throwing.
            Assert.Equal(EsitoOperazioneEnum.errore, CDatiFatturaADE.LeggiDatiFatturaDaFileXML(rotto).esito);

            string senzaNumero = Path.Combine(cartella, "senza_numero.xml");
            // The XML stays well formed and only Numero is missing, so the error comes from the
            // required-field check.
            File.WriteAllText(senzaNumero, FatturaXml.Replace("<Numero>12/A</Numero>", ""));
            Assert.Equal(EsitoOperazioneEnum.errore, CDatiFatturaADE.LeggiDatiFatturaDaFileXML(senzaNumero).esito);
        }

        [Fact]
        public async Task ConvertiP7mToXml_EstraeLXmlFirmatoEDaBase64()
        {
            var (xml, p7m) = CreaFattura();

            var esito = await new CConvertitoreFileFattura().convertiP7mToXml(p7m, "", true, true);

            Assert.True(esito.IsOk, esito.GetTestoCompleto());
            // The extracted XML takes the p7m path minus its four-character ".p7m" suffix.
            Assert.Equal(p7m.Substring(0, p7m.Length - 4), esito.datoAggiuntivo);
            Assert.Equal(File.ReadAllText(xml), File.ReadAllText(esito.datoAggiuntivo));
            // With these arguments the .p7m is deleted once its content has been extracted.
            Assert.False(File.Exists(p7m));

            // a signature saved as base64 text is decoded and tried once more
            var (_, p7mBase64) = CreaFattura();
            // Replaces the DER bytes with their base64 text, a form in which signed invoices are
            // also delivered.
            File.WriteAllText(p7mBase64, Convert.ToBase64String(File.ReadAllBytes(p7mBase64)));
            esito = await new CConvertitoreFileFattura().convertiP7mToXml(p7mBase64, "", true, true);
            Assert.True(esito.IsOk, esito.GetTestoCompleto());
            Assert.Equal(File.ReadAllText(xml), File.ReadAllText(esito.datoAggiuntivo));

            // neither a signature nor base64: refused
            string cartella = Pompa.CartellaTemporanea();
            string falso = Path.Combine(cartella, "falso.xml.p7m");
            File.WriteAllText(falso, "non è una firma");
            esito = await new CConvertitoreFileFattura().convertiP7mToXml(falso, "", true, true);
            Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
            Assert.Contains("Impossibile decodificare il file", esito.descrizione);
        }

        [Fact]
        public async Task ConvertXMLtoPdf_DalP7mAlPdf()
        {
            var (_, p7m) = CreaFattura();
            string cartella = Path.GetDirectoryName(p7m);

            // Called on the .p7m directly: the XML is extracted first, then rendered.
            var esito = await new CConvertitoreFileFattura().ConvertXMLtoPdf(p7m);

            Assert.True(esito.IsOk, esito.GetTestoCompleto());
            Assert.Equal(Path.Combine(cartella, "IT01234567890_00001.pdf"), esito.datoAggiuntivo);
            // A PDF file begins with the bytes "%PDF".
            Assert.Equal("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(esito.datoAggiuntivo), 0, 4));
            // The intermediate HTML is removed after conversion.
            Assert.False(File.Exists(Path.Combine(cartella, "IT01234567890_00001.html")));
        }

        [Fact]
        public async Task ConvertXMLtoPdf_SenzaWkhtmltopdfRiportaErrore()
        {
            var (xml, _) = CreaFattura();
            string strumento = Utils("wkhtmltopdf.exe");
            // Renaming the tool makes it missing without deleting it.
            File.Move(strumento, strumento + ".via");
            try
            {
                var esito = await new CConvertitoreFileFattura().ConvertXMLtoPdf(xml);
                Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
                Assert.Equal("errore nella conversione da html a pdf", esito.descrizione);
            }
            finally
            {
                // Restores the tool even when an assertion fails, so later tests in this class
                // still find it.
                File.Move(strumento + ".via", strumento);
            }
        }

        /// <summary>
        /// In-memory IFatturaStorage: FatturaEsiste always answers false, so every invoice counts
        /// as new, and SalvaFattura records what it receives.
        /// </summary>
        private class ArchivioFatture : IFatturaStorage
        {
            public List<CDatiFattura> Salvate = new List<CDatiFattura>();
            public Task<CEsitoOperazione<bool>> FatturaEsiste(CDatiFattura pFattura) { return Task.FromResult(CEsitoOperazione<bool>.CreaEsitoOK(false)); }
            public Task SalvaFattura(CDatiFattura pFattura) { Salvate.Add(pFattura); return Task.CompletedTask; }
        }

        [Fact]
        public async Task AggiungiFatturaAdElencoScaricate_DalP7mAllaFatturaSalvata()
        {
            var (_, p7m) = CreaFattura();
            var elenco = new List<CDatiFattura>();
            var archivio = new ArchivioFatture();
            var fattura = new CDatiFattura { NumeroFattura = "12/A" };

            // The recipient tax code matches CodiceFiscale of the CessionarioCommittente in the
            // sample.
            var esito = await CUtilityFattureXML.AggiungiFatturaAdElencoScaricate(p7m, "80012345678", false, true, fattura, elenco, archivio);

            Assert.True(esito.IsOk, esito.GetTestoCompleto());
            // Assert.Same shows that the given object is filled in place and added, not copied.
            Assert.Same(fattura, Assert.Single(elenco));
            Assert.Same(fattura, Assert.Single(archivio.Salvate));
            // Data is parsed into a DateTime, and HaAllegati is true because the sample has
            // Allegati.
            Assert.Equal(("Fattura", new DateTime(2024, 3, 5), 100m, 22m, true), (fattura.TipoDocumento, fattura.DataEmissione, fattura.Imponibile, fattura.Imposta, fattura.HaAllegati));
            Assert.Equal(("80012345678", "Condominio Via Roma 1", "01234567890", "Fornitore SRL"), (fattura.IdCessionarioCommittente, fattura.RagSocCessionarioCommittente, fattura.IdCedentePrestatore, fattura.RagSocCedentePrestatore));
            Assert.Equal(p7m.Substring(0, p7m.Length - 4), fattura.PercorsoFileXmlScaricato);
            // The PDF path is expected to be left empty.
            Assert.Equal("", fattura.PercorsoFilePdfScaricato);
        }
    }
}
