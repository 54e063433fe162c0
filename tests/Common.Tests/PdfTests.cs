using Common.PDF;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Common.Tests;

public class PdfTests : IDisposable
{
    /// <summary>
    /// The font resolver is global to PdfSharp, so the Lazy sets it once per process.
    /// </summary>
    private static readonly Lazy<bool> _font = new(() => { GlobalFontSettings.FontResolver = new CFontResolver(); return true; });
    /// <summary>
    /// Each test instance gets its own folder, which Dispose deletes with its contents.
    /// </summary>
    private readonly string _cartella = Directory.CreateTempSubdirectory("CommonPdf").FullName;

    public PdfTests()
    {
        CAmbienteTest.Inizializza();
        _ = _font.Value;
    }

    public void Dispose() => Directory.Delete(_cartella, true);

    [Fact]
    public void CreaPdfConGriglia_CopiaConGriglia()
    {
        string originale = Path.Combine(_cartella, "doc.pdf");
        using (var documento = new PdfDocument())
        {
            documento.AddPage();
            documento.Save(originale);
        }

        // The copy is written next to the original with the "_Griglia" suffix. A larger file shows
        // that the grid was drawn.
        CHelperPDF.CreaPdfConGriglia(originale, 100);

        using var griglia = PdfReader.Open(Path.Combine(_cartella, "doc_Griglia.pdf"), PdfDocumentOpenMode.Import);
        Assert.Equal(1, griglia.PageCount);
        Assert.True(new FileInfo(Path.Combine(_cartella, "doc_Griglia.pdf")).Length > new FileInfo(originale).Length);
    }

    [Fact]
    public void AggiungiPaginaPdfDaImmagine_PaginaConImmagine()
    {
        string immagine = Path.Combine(_cartella, "img.bmp");
        File.WriteAllBytes(immagine, Bmp2x2());

        using var documento = new PdfDocument();
        var pagina = CHelperPDF.AggiungiPaginaPdfDaImmagine(documento, immagine);

        Assert.Same(pagina, Assert.Single(documento.Pages));
        Assert.NotEmpty(pagina.Resources.Elements.GetDictionary("/XObject")!.Elements);
    }

    [Fact]
    public void BuildFont_ArialSiFontNonMappati()
    {
        Assert.Equal("Arial", CFontResolver.BuildFont(PDF_Font.Arial, 10, XFontStyleEx.Bold).FontFamily.Name);
        Assert.NotEmpty(new CFontResolver().GetFont("arialbi.ttf"));
        Assert.Null(new CFontResolver().ResolveTypeface("Helvetica", false, false));
    }

    /// <summary>24-bit BMP, 2x2 pixels.</summary>
    private static byte[] Bmp2x2()
    {
        var bmp = new List<byte>();
        void Int(int v) => bmp.AddRange(BitConverter.GetBytes(v));
        void Short(short v) => bmp.AddRange(BitConverter.GetBytes(v));
        // File size 70 = 14-byte file header + 40-byte info header + 16 bytes of pixels. Pixels
        // start at 54.
        bmp.AddRange("BM"u8.ToArray()); Int(54 + 16); Int(0); Int(54);
        // 2835 pixels per metre is about 72 dpi.
        Int(40); Int(2); Int(2); Short(1); Short(24); Int(0); Int(16); Int(2835); Int(2835); Int(0); Int(0);
        // Each row has 2 pixels of 3 bytes, padded from 6 to 8 bytes because BMP rows are
        // multiples of 4. Two rows give the 16 bytes above.
        for (int riga = 0; riga < 2; riga++) bmp.AddRange(new byte[] { 0, 0, 255, 255, 255, 255, 0, 0 });
        return bmp.ToArray();
    }
}
