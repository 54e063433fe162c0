/*
 * Declares the layout of the opening A record. Each property's Posizionale arguments chain, so a
 * field's second argument equals the previous field's second plus third (2+14=16), ending with a
 * one-wide field at 1898. Defaults fill the record type, supply code and last character.
 */
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi.Fiscali;
using Common.Tracciati.Record;

namespace Fiscali.Anno2026.CS;

public class CCS_RecordA : CRecord
{
    [Posizionale(1, 1, 1)]
    [NotDefaultValue]
    public string TipoRecord { get; set; } = "A";

    [Posizionale(2, 2, 14)]
    public string Filler1 { get; set; }

    [Posizionale(3, 16, 5)]
    [NotDefaultValue]
    public string CodiceFornitura { get; set; } = "SAC25";

    [Posizionale(4, 21, 2)]
    [NotDefaultValue]
    public int TipoFornitore { get; set; }

    [Posizionale(5, 23, 16)]
    [NotDefaultValue]
    [CodiceFiscale]
    public string CodiceFiscaleFornitore { get; set; }

    [Posizionale(6, 39, 16)]
    [NotDefaultValue]
    [CodiceFiscale]
    public string CodiceFiscaleSoggettoObbligato { get; set; }

    [Posizionale(7, 55, 97)]
    public string Filler2 { get; set; }

    [Posizionale(8, 152, 16)]
    [NotDefaultValue]
    [CodiceFiscale]
    public string CodiceFiscaleIntermediario { get; set; }

    [Posizionale(9, 168, 1)]
    public string ImpegnoTrasmissione { get; set; }

    [Posizionale(10, 169, 100)]
    public string IndirizzoEmail { get; set; }

    [Posizionale(11, 269, 1429)]
    public string Filler3 { get; set; }

    [Posizionale(12, 1698, 200)]
    public string SpazioRiservato { get; set; }

    [Posizionale(13, 1898, 1)]
    [NotDefaultValue]
    public string UltimoCarattere { get; set; } = "A";
}
