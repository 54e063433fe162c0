/*
 * Holds a physical-person administrator's data, which ElaboraDatiInput copies into record B when
 * present, coding Sesso as "F" or "M".
 */
using Common.Estensioni;
using Common.Istanza;

namespace Fiscali.Anno2026.CS.SorgenteDati;

public sealed class CCS_Amministratore_PersonaFisica
{
    public string Cognome { get; set; }
    public string Nome { get; set; }
    public Sesso Sesso { get; set; }
    public DateOnly DataNascita { get; set; }
    public string ComuneNascita { get; set; }
    public string ProvinciaNascita { get; set; }

}
