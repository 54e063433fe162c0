/*
 * Tests XML and JSON serialisation. A CTracciatoXml layout exports the object given by
 * OggettoEsportazione and imports back into it, and GeneraXml names root and item elements.
 * Malformed or mismatched XML gives an error outcome, and CJSonOpzioni hides properties per
 * instance. JsonManager writes a "$tipo" discriminator that restores the concrete type behind an
 * abstract base.
 */
using Common.Entità;
using Common.Json;
using Common.Json.DaSpostare;
using Common.Json.Xml;
using Common.Tracciati;

namespace Common.Tests;

public class XmlJsonTests
{
    public XmlJsonTests() => CAmbienteTest.Inizializza();

    public class CVoce
    {
        public string Codice { get; set; } = "";
        public int Quantità { get; set; }
    }

    public class CRiga
    {
        public string Descrizione { get; set; } = "";
    }

    /// <summary>
    /// Its members cover decimal, double, DateOnly, a nested object, hidden and wrapped lists, a
    /// nullable int, an enum and a read-only computed property.
    /// </summary>
    public class CDocumento
    {
        public string Numero { get; set; } = "";
        public decimal Totale { get; set; }
        public double Sconto { get; set; }
        public DateOnly Data { get; set; }
        public CVoce Principale { get; set; } = new();
        // Voci go straight under the root, Righe inside their own wrapper element.
        [CXmlHideEnumerable] public List<CVoce> Voci { get; set; } = new();
        public List<CRiga> Righe { get; set; } = new();
        public int? Colli { get; set; }
        public DayOfWeek Consegna { get; set; }
        [CXmlHideEnumerable] public List<string> Note { get; set; } = new();
        [CXmlHideEnumerable] public List<decimal> Importi { get; set; } = new();
        public string Riepilogo => Numero + " " + Totale;
    }

    public class CTracciatoDocumento : CTracciatoXml
    {
        public CDocumento Documento { get; set; } = new();
        protected override object OggettoEsportazione => Documento;
    }

    [Fact]
    public void TracciatoXml_EsportaEReimporta()
    {
        // The import fills the export object (pTarget), not the layout itself.
        var tracciato = new CTracciatoDocumento();
        tracciato.Documento = new CDocumento
        {
            Numero = "A/1", Totale = 12.5m, Sconto = 2.5, Data = new DateOnly(2024, 3, 15),
            Principale = new CVoce { Codice = "P", Quantità = 1 },
            Voci = { new CVoce { Codice = "X", Quantità = 2 }, new CVoce { Codice = "Y", Quantità = 3 } },
            Righe = { new CRiga { Descrizione = "R1" }, new CRiga { Descrizione = "R2" } },
            Colli = 3, Consegna = DayOfWeek.Friday,
            Note = { "n1", "n2", "n3" }, Importi = { 1.5m, 2m, 3m, 4m }
        };
        string xml = tracciato.TrasformaInTesto();
        Assert.Contains("<CTracciatoDocumento>", xml);
        // Decimals use a point, dates the ISO form and enums their name, and the root element is
        // named after the layout class.
        Assert.Contains("<Totale>12.5</Totale>", xml);
        Assert.Contains("<Data>2024-03-15</Data>", xml);
        Assert.Contains("<Consegna>Friday</Consegna>", xml);
        // with no name given, the root element is named after the object's type
        Assert.Contains("<CDocumento>", ((IXmlImportExport)tracciato).GeneraXml(tracciato.Documento));
        // generic item and root types are named without their arity
        Assert.Contains("<Dictionary><KeyValuePair><Key>a</Key><Value>1</Value></KeyValuePair></Dictionary>",
            ((IXmlImportExport)tracciato).GeneraXml(new Dictionary<string, int> { ["a"] = 1 }, pIndent: false));

        var letto = new CTracciatoDocumento();
        var esito = letto.Importa(xml);

        Assert.True(esito.IsOK, esito.GetTesto("; "));
        // strict: true also fails on members present on only one side. Riepilogo matches because
        // it is computed from Numero and Totale.
        Assert.Equivalent(tracciato.Documento, letto.Documento, strict: true);

        // string and decimal items count once each, as the elements they are
        letto = new CTracciatoDocumento();
        // Under a hidden enumerable the items sit directly below the root, named after their item
        // type, so String fills Note and Decimal fills Importi.
        Assert.True(letto.Importa("<R><String>a</String><Decimal>2.5</Decimal><Numero>1</Numero></R>").IsOK);
        Assert.Equivalent(new { Note = new[] { "a" }, Importi = new[] { 2.5m } }, letto.Documento);
    }

    [Fact]
    public void TracciatoXml_XmlNonValidoOIncoerente_Errore()
    {
        var tracciato = new CTracciatoDocumento();

        // Unclosed XML gives an error outcome rather than an exception.
        Assert.True(tracciato.Importa("<a>").IsErrore);
        // One of the two child elements matches no property, and the import reports too little
        // coherence.
        Assert.Contains("Coerenza XML insufficiente", tracciato.Importa("<R><Altro>1</Altro><Numero>1</Numero></R>").GetTesto("; "));
    }

    [Fact]
    public void CJSonOpzioni_EsportaJson()
    {
        // The indented output puts a space after each colon.
        Assert.Contains("\"Codice\": \"X\"", new CJSonOpzioni().EsportaJson(new CVoce { Codice = "X" }));

        // a property hidden on one instance stays visible on the others, also when a default rule names it
        Globale.Istanza.JSonOpzioniDefault.AggiungiFormattatoreProprietà<CArticolo, string>("", "Codice");
        var nascondeCodice = new CJSonOpzioni();
        nascondeCodice.NascondiProprietà<CArticolo, string>("Codice");
        Assert.DoesNotContain("Codice", nascondeCodice.EsportaJson(new CArticolo { Codice = "X" }));
        Assert.Contains("\"Codice\": \"X\"", new CJSonOpzioni().EsportaJson(new CArticolo { Codice = "X" }));
    }

    /// <summary>
    /// Derives from CBaseOld, the base the generic hiding and formatter calls are used with here.
    /// </summary>
    public class CArticolo : CBaseOld
    {
        public string Codice { get; set; } = "";
    }

    public abstract class CAnimale : CBase
    {
        public string Nome { get; set; } = "";
    }

    public class CGatto : CAnimale
    {
        public int Vite { get; set; }
    }

    [Fact]
    public void JsonManager_PolimorfismoConDiscriminatore()
    {
        CAnimale gatto = new CGatto { Nome = "Tom", Vite = 7 };

        string json = JsonManager.ToJson(gatto);
        // Line endings are normalised first so the check holds on any platform, and the
        // discriminator must be the first property.
        Assert.StartsWith("{\n  \"$tipo\": ", json.ReplaceLineEndings("\n"));

        // Reading through the abstract type yields a CGatto carrying both the base and the derived
        // values.
        var letto = Assert.IsType<CGatto>(JsonManager.FromJson<CAnimale>(json));
        Assert.Equal(("Tom", 7), (letto.Nome, letto.Vite));
    }
}
