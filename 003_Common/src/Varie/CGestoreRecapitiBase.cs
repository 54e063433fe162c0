/*
 * Classifies contact strings (mobile, landline, email, website) by matching them against a list of
 * compiled regular expressions, and normalises their text. A derived manager supplies the concrete
 * pattern type through IstanziaPattern and fills the list in ConfiguraPatterns via
 * AggiungiPattern. IdentificaTipo then tests the list in insertion order.
 */
using System.Text.RegularExpressions;
using Common.Estensioni;
using static Common.Istanza.Globale;

namespace Common.Varie;

public abstract class CPatternRecapitoBase
{
    public Enum Tipo { get; set; }
    public Regex CompiledRegex { get; set; }

    protected CPatternRecapitoBase()
    {
    }
}

public abstract class CGestoreRecapitiBase
{
    // Lista concreta dei pattern interna
    public List<CPatternRecapitoBase> Patterns { get; set; } = new();

    /// <summary>
    /// ConfiguraPatterns is called from the base constructor, so it runs after Patterns is
    /// initialised but before any derived constructor body.
    /// </summary>
    public CGestoreRecapitiBase()
    {
        ConfiguraPatterns();
    }

    public abstract CPatternRecapitoBase IstanziaPattern();
    public abstract void ConfiguraPatterns();
    

    // Metodo per aggiungere un pattern
    public CPatternRecapitoBase AggiungiPattern(Enum pTipo, string pPattern)
    {
        CPatternRecapitoBase patt = IstanziaPattern();

        patt.Tipo = pTipo;
        // The regex is compiled before the empty and duplicate checks, and the pattern is added to
        // the list even when either check reaches the debug stop.
        patt.CompiledRegex = new Regex(pPattern, RegexOptions.Compiled);

        if (string.IsNullOrEmpty(pPattern))
            App.StopIfDebugging();

        // Equals(object, object) compares the boxed enum values, so the same member of the same
        // enum counts as an existing Tipo.
        if (Patterns.Where(x => Equals(x.Tipo, pTipo)).FirstOrDefault() != null)
            App.StopIfDebugging();

        Patterns.Add(patt);

        return patt;
    }

    // Pattern di tipo "RecapitoTelefonico_Cellulare"
    public string GetPatternCellulare => @"^(\+39|\(39\)|0039)?3\d{1,3}?[-.\s]?\(?\d{1,3}?\)?[-.\s]?\d{1,4}[-.\s]?\d{1,4}[-.\s]?\d{1,9}$";

    public string GetPatternTelefonoFisso => @"^(\+39|\(39\)|0039)?0\d{1,3}?[-.\s]?\(?\d{1,3}?\)?[-.\s]?\d{1,4}[-.\s]?\d{1,4}[-.\s]?\d{1,9}$";

    // Pattern di tipo "RecapitoInternet_EMail"
    public string GetPatternEmail => @"^\w+([\.-]?\w+)*@\w+([\.-]?\w+)*(\.\w{2,})+$";

    // Pattern di tipo "RecapitoInternet_SitoWeb"
    public string GetPatternSitoWeb => @"^((http|https)://)?(www\.)?[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}(/\S*)?$";

    // Metodo per identificare il tipo di input basandosi sui pattern regexp
    public virtual CPatternRecapitoBase IdentificaTipo(string pRecapito)
    {
        // Controlla la lista interna di pattern
        foreach (CPatternRecapitoBase pat in Patterns)
        {
            // The first matching pattern in list order wins, so the order of AggiungiPattern calls
            // decides overlaps; with no match the result is null.
            if (pat.CompiledRegex.IsMatch(pRecapito))
                return pat;
        }

        return null;
    }

    public virtual string RipulisciTelefono(string valore)
    {
        if (string.IsNullOrWhiteSpace(valore))
            return string.Empty;

        // Manteniamo solo le cifre e l'eventuale '+' iniziale.
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < valore.Length; i++)
        {
            char c = valore[i];

            // A '+' is kept only while nothing has been appended yet, so '+39 (333) 123-4567'
            // becomes '+393331234567' and any later '+' is dropped.
            if (c == '+' && sb.Length == 0)
                sb.Append(c);
            else if (char.IsDigit(c))
                sb.Append(c);
        }

        return sb.ToString();
    }

    public virtual string RipulisciEmail(string valore)
    {
        return string.IsNullOrWhiteSpace(valore)
            ? string.Empty
            : valore.Trim().ToLowerInvariant();
    }

    public virtual string RipulisciSitoWeb(string valore)
    {
        return string.IsNullOrWhiteSpace(valore)
            ? string.Empty
            : valore.Trim().ToLowerInvariant();
    }
}
