/*
 * Holds a unit's cadastral identifiers, which ElaboraDatiInput copies into record C when present,
 * with Particella going to NumeroParticella, and then the registration request is skipped.
 * ToString omits TipoImmobile and ComuneCatastale.
 */
namespace Fiscali.Anno2026.CS.SorgenteDati;

public class CCS_DatiCatastali
{
    public CS_TipoImmobile TipoImmobile { get; set; }
    public string ComuneCatastale { get; set; }
    public string Foglio { get; set; }
    public string Particella { get; set; }
    public string EstensioneParticella { get; set; }
    public string Subalterno { get; set; }


    public override string ToString()
    {
        return $"Dati catastali: Foglio {Foglio}, Particella {Particella}, Estensione {EstensioneParticella}, Subalterno {Subalterno}";
    }

}
