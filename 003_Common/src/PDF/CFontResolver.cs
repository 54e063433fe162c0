/*
 * Maps PDF_Font values to family names for building XFont objects. As a PdfSharp IFontResolver, it
 * turns each Arial bold/italic combination into a TrueType file name. GetFont then reads that
 * file's bytes from the Windows fonts folder, or from the Liberation Sans files when that folder
 * is absent.
 */
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace Common.PDF;

public class CFontResolver : IFontResolver {
	public static readonly Dictionary<PDF_Font, string> FontMapping = new() { {PDF_Font.Arial, "Arial"},{PDF_Font.Helvetica, "Helvetica"},{PDF_Font.LiberationSans, "LiberationSans"},{PDF_Font.HankenGrotesk, "HankenGrotesk"}};
	public static readonly string DefaultFontPath = @"C:\Windows\Fonts\";
	public static XFont BuildFont(PDF_Font pFont, int pSize, XFontStyleEx pStyle) {
		// The dictionary indexer throws KeyNotFoundException for any PDF_Font value that is not
		// one of the four mapped.
		string _NomeFont = FontMapping[pFont];
		return new(_NomeFont, pSize, pStyle);
	}
	public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) {
		
		// Only Arial is resolved; every other family returns null, including Helvetica and the
		// others in FontMapping.
		if (familyName.Equals("Arial", StringComparison.OrdinalIgnoreCase)) {
			if (isBold && isItalic)
				return new FontResolverInfo("arialbi.ttf");
			if (isBold)
				return new FontResolverInfo("arialbd.ttf");
			if (isItalic)
				return new FontResolverInfo("ariali.ttf");
			return new FontResolverInfo("arial.ttf");
		}
		return null;
	}

	public byte[] GetFont(string faceName) {
		// Carica i dati della font
		// Without the Windows folder (Linux), the metric-compatible LiberationSans faces of
		// fonts-liberation stand in for Arial.
		if (!Directory.Exists(DefaultFontPath)) {
			// Any face name outside the three styled ones, such as arial.ttf, falls back to
			// Regular.
			string stile = faceName switch {
				"arialbd.ttf" => "Bold",
				"ariali.ttf" => "Italic",
				"arialbi.ttf" => "BoldItalic",
				_ => "Regular"
			};
			return File.ReadAllBytes("/usr/share/fonts/truetype/liberation/LiberationSans-" + stile + ".ttf");
		}
		return File.ReadAllBytes(DefaultFontPath + faceName);
	}
}
