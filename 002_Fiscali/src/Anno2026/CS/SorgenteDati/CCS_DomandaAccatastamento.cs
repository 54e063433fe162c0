/*
 * Holds a cadastral registration request, which is read into record C only when the unit has no
 * cadastral data; ToString shows just the request number.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati;

public class CCS_DomandaAccatastamento
{
    public DateOnly DataDomanda { get; set; }
    public string NumeroDomanda { get; set; }
    public string Provincia { get; set; }
    public int CodiceUnitàImmobiliare { get; set; }

    public override string ToString()
    {
        return "Domanda di accatastamento: Numero domanda " + NumeroDomanda;
    }

}
