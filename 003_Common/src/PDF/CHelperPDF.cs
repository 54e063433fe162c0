using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Common.PDF;

public static class CHelperPDF
{

	/// <summary>
	/// Crea un PDF aggiungendo un'immagine come pagina indipendente.
	/// </summary>
	/// <param name="pDocumentoPdf">Documento a cui aggiungere la pagina</param>
	/// <param name="pPercorsoImmagine">Percorso dell'immagine</param>
	/// <param name="pMargineSinistro">Margine verticale (opzionale)</param>
	public static PdfPage AggiungiPaginaPdfDaImmagine(PdfDocument pDocumentoPdf, string pPercorsoImmagine,
		double pMargineSinistro = 20) {
		// Crea una nuova pagina
		PdfPage pagina = new PdfPage();
		// The page is added before drawing so it belongs to the document being returned.
		pDocumentoPdf.AddPage(pagina);

		using XImage immagine = XImage.FromFile(pPercorsoImmagine);
		// Calcola le dimensioni dell'immagine in punti
		XUnit larghezzaPagina = new() { Point = immagine.PointWidth };
		// Page sizes come from the image's size in points, not from the page itself.
		XUnit altezzaPagina = new() { Point = immagine.PointHeight };

		// Calcola le dimensioni dell'immagine sulla pagina
		var larghezzaDisponibile = larghezzaPagina.Point - pMargineSinistro;
		// The drawn width is the image width minus the margin, and the same margin is used as the
		// top offset.
		var imgLarghezza = larghezzaDisponibile;
		// With the width equal to larghezzaDisponibile, the centring term is zero, so imgX always equals the margin.
		var imgX = pMargineSinistro + (larghezzaDisponibile - imgLarghezza) / 2;
		// L'altezza disegnata mantiene le proporzioni dell'immagine; la pagina viene dimensionata di conseguenza.
		var imgAltezza = imgLarghezza * altezzaPagina.Point / larghezzaPagina.Point;
		pagina.Width = larghezzaPagina;
		pagina.Height = new() { Point = pMargineSinistro + imgAltezza };

		using XGraphics gfx = XGraphics.FromPdfPage(pagina);
		// Disegna l'immagine sulla pagina
		gfx.DrawImage(immagine, imgX, pMargineSinistro, imgLarghezza, imgAltezza);

		return pagina;
	}
	
	/// <summary>
	/// Writes a copy named "&lt;name&gt;_Griglia.pdf" in the same folder and leaves the source file
	/// untouched.
	/// </summary>
	public static void CreaPdfConGriglia(string pPercorsoPdfOriginale, int pSpaziaturaGriglia = 50)
	{
		// Modify mode is needed for drawing onto existing pages.
		var documento = PdfReader.Open(pPercorsoPdfOriginale, PdfDocumentOpenMode.Modify);
		XFont fontGriglia = CFontResolver.BuildFont(PDF_Font.Arial, 8, XFontStyleEx.Regular);
		XPen penna = new(XColors.LightGray, 0.5);

		// Disegna una griglia su ogni pagina
		foreach (PdfPage pagina in documento.Pages) {
			using XGraphics gfx =
				XGraphics.FromPdfPage(pagina, XGraphicsPdfPageOptions.Append);
			XUnit larghezza = new() { Point = pagina.Width.Point };
			XUnit altezza = new() { Point = pagina.Height.Point };

			// Disegna le linee della griglia
			for (double x = 0; x < larghezza.Point; x += pSpaziaturaGriglia) {
				gfx.DrawLine(penna, x, 0, x, altezza.Point); // Linee verticali
				// Each vertical line is labelled with its x coordinate near the top edge, e.g. 0,
				// 50, 100 for spacing 50.
				gfx.DrawString(x.ToString(), fontGriglia, XBrushes.Red, new XPoint(x, 15));
			}

			for (double y = 0; y < altezza.Point; y += pSpaziaturaGriglia) {
				gfx.DrawLine(penna, 0, y, larghezza.Point, y); // Linee orizzontali
				gfx.DrawString(y.ToString(), fontGriglia, XBrushes.Red, new XPoint(5, y));
			}
		}

		var _Dir = Path.GetDirectoryName(pPercorsoPdfOriginale);
		var nomeNuovoFile = Path.GetFileNameWithoutExtension(pPercorsoPdfOriginale) + "_Griglia.pdf";
		documento.Save(Path.Combine(_Dir, nomeNuovoFile));
	}
}
