/*
 * Tests two text layout systems by round trip: the attribute-based CTracciatoRecord and
 * CTracciatoCSV, and the older TracciatiOld layouts built from field objects. Each test builds a
 * small layout subclass, adds records and compares the serialised text with an exact string. It
 * then reads that text back from a string or a file and expects the same values. Error tests check
 * which failures come back as an error outcome and which throw. Files go into a temporary
 * directory made per test instance, which Dispose deletes with its contents.
 */
using Common.GestioneErrori;
using Common.Tracciati.Record;
using Common.TracciatiOld.Campi;
using Common.TracciatiOld.Struttura;

namespace Common.Tests;

public class TracciatiTests : IDisposable
{
    private readonly string _cartella = Directory.CreateTempSubdirectory("CommonTests").FullName;

    public TracciatiTests() => CAmbienteTest.Inizializza();

    public void Dispose() => Directory.Delete(_cartella, true);

    // ---- CTracciatoRecord: fixed width ----

    public class CRecordFisso : CRecord
    {
        /// <summary>
        /// Posizionale takes order, 1-based start column and length: Tipo 1, Nome 2-11, Importo
        /// 12-19, Data 20-27, Attivo 28, Numero 29-31, for 31 characters in all.
        /// </summary>
        [Posizionale(1, 1, 1)] public string Tipo { get; set; } = "A";
        [Posizionale(2, 2, 10)] public string Nome { get; set; } = "";
        [Posizionale(3, 12, 8, Formato = "N2")] public decimal Importo { get; set; }
        [Posizionale(4, 20, 8, Formato = "ddMMyyyy")] public DateOnly Data { get; set; }
        [Posizionale(5, 28, 1, Formato = "BSN")] public bool Attivo { get; set; }
        [Posizionale(6, 29, 3)] public int Numero { get; set; }
    }

    public class CTracciatoFisso : CTracciatoRecord
    {
        /// <summary>
        /// The length also counts the two-character row separator, so a 31-character record gives
        /// 33.
        /// </summary>
        public int Lunghezza { get; set; } = 31 + 2;
        public override int LunghezzaRecord => Lunghezza;
        /// <summary>
        /// Every line becomes a CRecordFisso, and any text is accepted as this layout.
        /// </summary>
        public override CRecord IstanziaRecord(string pRiga) => new CRecordFisso();
        public override bool CorrispondeAlTracciato(string pTesto) => true;
        public override string EstensioneFile => "txt";
    }

    /// <summary>
    /// The expression-bodied property builds a new record at each access, so the written record and
    /// the expected one are separate objects.
    /// </summary>
    private static CRecordFisso RecordFisso => new() { Nome = "Niccolò", Importo = 123.45m, Data = new DateOnly(2024, 12, 31), Attivo = true, Numero = 7 };

    [Fact]
    public void TracciatoRecord_Fisso_SalvaERilegge()
    {
        var tracciato = new CTracciatoFisso { SeparatoreRighe = "\r\n" };
        tracciato.Record.Add(RecordFisso);
        // Worked row: Niccolò is padded to 10, and 123.45 under N2 is written as 00012345 with no
        // separator. The date is written as ddMMyyyy, true as S under BSN, and 7 as 007.
        Assert.Equal("ANiccolò   0001234531122024S007\r\n", tracciato.TrasformaInTesto());

        string percorso = Path.Combine(_cartella, "fisso.txt");
        Assert.True(tracciato.SalvaFile(percorso).IsOK);

        var letto = new CTracciatoFisso();
        var esito = letto.LeggiFile(percorso);
        Assert.True(esito.IsOK, esito.GetTesto("; "));
        var record = Assert.IsType<CRecordFisso>(Assert.Single(letto.Record));
        // Equivalent compares by value, so Nome must come back without the padding written to the
        // file.
        Assert.Equivalent(RecordFisso, record);

        // Fields are written in their Ordine, whatever order the properties are declared in.
        var invertito = new CTracciatoFisso { SeparatoreRighe = "\r\n", Lunghezza = 2 + 2 };
        invertito.Record.Add(new CRecordInvertito());
        Assert.Equal("AB\r\n", invertito.TrasformaInTesto());

        // A date with no format is written in the form it is read back in.
        var date = new CTracciatoData { SeparatoreRighe = "\r\n", Lunghezza = 8 + 2 };
        date.Record.Add(new CRecordData { Data = new DateOnly(2024, 12, 31) });
        var rilette = new CTracciatoData { Lunghezza = 8 + 2 };
        Assert.True(rilette.Importa(date.TrasformaInTesto()).IsOK);
        Assert.Equal(new DateOnly(2024, 12, 31), Assert.IsType<CRecordData>(Assert.Single(rilette.Record)).Data);
    }

    public class CRecordData : CRecord
    {
        [Posizionale(1, 1, 8)] public DateOnly Data { get; set; }
    }

    public class CTracciatoData : CTracciatoFisso
    {
        public override CRecord IstanziaRecord(string pRiga) => new CRecordData();
    }

    public class CRecordInvertito : CRecord
    {
        [Posizionale(2, 2, 1)] public string B { get; set; } = "B";
        [Posizionale(1, 1, 1)] public string A { get; set; } = "A";
    }

    [Fact]
    public void TracciatoRecord_LunghezzaErrata_Eccezione()
    {
        var tracciato = new CTracciatoFisso { SeparatoreRighe = "\r\n", Lunghezza = 40 };
        tracciato.Record.Add(RecordFisso);

        var ex = Assert.Throws<LengthValueException>(() => tracciato.TrasformaInTesto());
        // The record is 31 characters plus CRLF, 33 in all, against the declared 40, and the
        // mismatch throws instead of returning an outcome.
        Assert.Contains("lunghezza 33 invece di 40", ex.Message);
    }

    [Fact]
    public void TracciatoRecord_ErroriDiFileEDiLettura()
    {
        var tracciato = new CTracciatoFisso();
        // A missing file is reported in the outcome, without an exception.
        Assert.True(tracciato.LeggiFile(Path.Combine(_cartella, "manca.txt")).IsErrore);
        Assert.Contains("Nessun dato da scrivere nel file", tracciato.SalvaFile("").GetTesto("; "));

        // Columns 22-23 of the date hold 13, which is no month.
        var esito = tracciato.Importa("ARossi     0001234531132024S007\r\n");
        Assert.True(esito.IsErrore);
        // An amount that is not a number is an error, not a zero.
        Assert.True(tracciato.Importa("ARossi     000X234531122024S007\r\n").IsErrore);
    }

    // ---- CTracciatoCSV ----

    public class CRigaCsv : CRecord
    {
        [CSV(1)] public string Nome { get; set; } = "";
        /// <summary>
        /// NV2 writes two decimals after a comma, as in 1000,00, and BVF writes true as V and false
        /// as F.
        /// </summary>
        [CSV(2, Formato = "NV2")] public decimal Importo { get; set; }
        [CSV(3, Formato = "BVF")] public bool Pagato { get; set; }
    }

    public class CTracciatoCsvProva : CTracciatoCSV
    {
        public override CRecord IstanziaRecord(string pRiga) => new CRigaCsv();
        public override bool CorrispondeAlTracciato(string pTesto) => true;
    }

    [Fact]
    public void TracciatoCSV_IntestazioneERilettura()
    {
        var tracciato = new CTracciatoCsvProva { SeparatoreRighe = "\n" };
        tracciato.Record.Add(new CRigaCsv { Nome = "Rossi", Importo = 1000m, Pagato = true });
        tracciato.Record.Add(new CRigaCsv { Nome = "Bianchi", Importo = 2.5m });

        string testo = tracciato.TrasformaInTesto();
        // The header row ends with Environment.NewLine while data rows end with SeparatoreRighe,
        // so on Windows the two separators differ.
        Assert.StartsWith("Nome;Importo;Pagato" + Environment.NewLine + "Rossi;1000,00;V\nBianchi;2,50;F\n", testo);

        var letto = new CTracciatoCsvProva();
        // The reading layout keeps its default separator, and only the two data rows become
        // records.
        Assert.True(letto.Importa(testo).IsOK);
        Assert.Equal([("Rossi", 1000m, true), ("Bianchi", 2.5m, false)],
            letto.Record.Cast<CRigaCsv>().Select(r => (r.Nome, r.Importo, r.Pagato)));
    }

    // ---- TracciatiOld ----

    public class CRecordOldFisso : CRecordOld
    {
        public CCampoStringa Nome { get; set; } = new();
        public CCampoIntero Numero { get; set; } = new();
        public CCampoData8 Data { get; set; } = new();

        public CRecordOldFisso()
        {
            // Fields sit at 1-10, 11-15 and 16-23. The date gets no length here and fills 8
            // columns, which matches GetLunghezzaRecord of 23 with no terminator counted.
            ConfiguraCampoPosizionale(Nome, 1, 10);
            ConfiguraCampoPosizionale(Numero, 11, 5);
            ConfiguraCampoPosizionale(Data, 16);
        }
    }

    public class CTracciatoOldFisso : CTracciatoConRecord<CRecordOldFisso>
    {
        public override CRecordOld IstanziaRecord(string pTipoRecord) => new CRecordOldFisso();
        /// <summary>
        /// Links the record to this layout and appends it to Record, the list that Scrivi writes
        /// and Leggi fills.
        /// </summary>
        public override void InizializzaRecord(CRecordOld pRecord)
        {
            pRecord.ContenutoIn = this;
            Record.Add((CRecordOldFisso)pRecord);
        }
        /// <summary>
        /// One empty record type serves every line, so each row is read as a CRecordOldFisso.
        /// </summary>
        public override string GetTipoRecord(string pRiga) => "";
        public override int GetLunghezzaRecord() => 23;
        public override string EstensioneFile => "txt";
    }

    [Fact]
    public void TracciatoOld_Posizionale_ScriveERilegge()
    {
        var tracciato = new CTracciatoOldFisso { TerminatoreRiga = "\n" };
        var record = (CRecordOldFisso)tracciato.IstanziaEdInizializzaRecord("");
        record.Nome.Valore = "Rossi";
        record.Numero.Valore = 42;
        record.Data.Valore = new DateOnly(2024, 1, 31);

        string testo = tracciato.Scrivi();
        // The integer is left-aligned and space-padded to 5, unlike the zero-padded numbers of the
        // newer layouts.
        Assert.Equal("Rossi     42   31012024\n", testo);

        var letto = new CTracciatoOldFisso();
        Assert.True(letto.Leggi(testo).IsOK);
        var riletto = Assert.Single(letto.Record);
        // A text field keeps its padding on reading.
        Assert.Equal(("Rossi     ", 42, new DateOnly(2024, 1, 31)), (riletto.Nome.Valore, riletto.Numero.Valore, riletto.Data.Valore));
    }

    public class CRigaOldCsv : CRecordOld
    {
        public CCampoStringa Nome { get; set; } = new();
        public CCampoBool Attivo { get; set; } = new();

        public CRigaOldCsv()
        {
            // Column indexes start at 0 here, unlike the 1-based CSV attribute.
            ConfiguraCampoCSV(Nome, 0);
            ConfiguraCampoCSV(Attivo, 1);
        }
    }

    public class CTracciatoOldCsv : CTracciatoCSV<CRigaOldCsv>
    {
        public override CRecordOld IstanziaRecord(string pTipoRecord) => new CRigaOldCsv();
    }

    [Fact]
    public void TracciatoOld_CSV_SalvaERileggeDaFile()
    {
        var tracciato = new CTracciatoOldCsv { TerminatoreRiga = "\n" };
        var riga = (CRigaOldCsv)tracciato.IstanziaEdInizializzaRecord("");
        riga.Nome.Valore = "Rossi";
        riga.Attivo.Valore = true;
        // The header comes from the property names, the terminator also follows the header, and
        // true is written as 1.
        Assert.Equal("Nome;Attivo\nRossi;1\n", tracciato.Scrivi());

        string percorso = Path.Combine(_cartella, "old.csv");
        Assert.True(tracciato.SalvaFile(percorso).IsOK);

        var letto = new CTracciatoOldCsv();
        Assert.True(letto.LeggiDaFile(percorso).IsOK);
        var riletta = Assert.Single(letto.Record);
        Assert.Equal(("Rossi", true), (riletta.Nome.Valore, riletta.Attivo.Valore));
    }

    [Fact]
    public void TracciatoOld_LeggiDaFile_FileMancante_Errore()
    {
        // A failed read is reported in the outcome.
        var esito = new CTracciatoOldCsv().LeggiDaFile(Path.Combine(_cartella, "manca.csv"));

        Assert.True(esito.IsErrore);
    }
}
