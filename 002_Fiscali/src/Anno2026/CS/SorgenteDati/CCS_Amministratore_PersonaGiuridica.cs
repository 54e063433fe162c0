/*
 * Holds a legal-person administrator's data, which is copied into record B only when no
 * physical-person data is given.
 */
using Common.Estensioni;
using Common.Istanza;

namespace Fiscali.Anno2026.CS.SorgenteDati;

public sealed class CCS_Amministratore_PersonaGiuridica
{
    public string Denominazione { get; set; }
    public string ComuneDomicilioFiscale { get; set; }
    public string ProvinciaDomicilioFiscale { get; set; }
}
