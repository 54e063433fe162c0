namespace Common.Annotazioni;

/// <summary>
/// Attributo da utilizzare per aggiungere validatori specifici per la validazione dell'entità
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
public class CAnnotazioneAggiungiValidatori : Attribute 
{
}

/// <summary>
/// Descrizione defaults to "" and is never null unless assigned.
/// </summary>
public class CAnnotazioneInformazioni : Attribute
{
    public string Descrizione { get; set; } = "";
}

/// <summary>
/// Attributo da utilizzare per sostituire il valore nel caso in cui quello indicato nell'attributo
/// venga trovato durante un'importazione.
/// Per poter utilizzare questo attributo, il campo deve definire anche l'attributo "CNonValidabile".
/// </summary>
public class CAnnotazioneSostituisci : Attribute
{
    /// <summary>
    /// The value to replace defaults to null, so with the base implementation a non-null value
    /// never matches.
    /// </summary>
    public virtual bool IsValoreDaSostituire(object pValore) => pValore is not null && pValore.Equals(ValoreDaSostituire());

    /// <summary>
    /// Subclasses override these members to define the value to look for and its replacement.
    /// </summary>
    public virtual dynamic? ValoreDaSostituire() => null;

    public virtual dynamic? ValoreDaAssegnare() => null;

    /// <summary>
    /// Returns the value to store: the replacement, or the input when it is not to be
    /// replaced.
    /// </summary>
    public virtual dynamic? DoParse(dynamic? pValore)
    {
        if (IsValoreDaSostituire(pValore))
        {
            return ValoreDaAssegnare();
        }
        return pValore;
    }

    public virtual dynamic? ValoreDaMostrare() => null;

    public virtual void DoFormat(dynamic? pValore) 
    {
    }
}

/// <summary>
/// Attributo da utilizzare per ignorare il valore del campo quando si utilizza CCaricatoreRicaricatore
/// </summary>
public class CIgnoraSuRicarica : Attribute
{ }

public class CNonClonabile : Attribute { }

public class CNonEsportabile : Attribute
{ }

/// <summary>
/// Attributo da utilizzare per indicare che un campo di una classe
/// non debba essere validabile
/// </summary>
public class CNonValidabile : Attribute
{ }

/// <summary>
/// Attributo da utilizzare per indicare che un campo di una classe
/// dev'essere validabile
/// </summary>
public class CValidabile : Attribute
{ }

/// <summary>
/// Metadata for enum members only: an optional code and an optional description.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumMetadataAttribute : Attribute
{
    public string? Codice { get; }
    public string? Descrizione { get; }

    public EnumMetadataAttribute(string? codice = null, string? descrizione = null)
    {
        Codice = codice;
        Descrizione = descrizione;
    }
}
