/// <summary>
/// Marker attribute with no members, so only its presence on a target carries meaning.
/// </summary>
public class CRappresentaPadre : System.Attribute
{
    public CRappresentaPadre()
    {
    }
}
