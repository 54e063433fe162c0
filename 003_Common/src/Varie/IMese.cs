/*
 * Describes a month by number and short and long names; default methods map the number to one of
 * four seasons.
 */
using Common.Estensioni;

namespace Common.Varie;

public interface IMese
{
    string? DescrizioneBreve { get; set; }
    string? DescrizioneEstesa { get; set; }
    int Numero { get; set; }
    bool IsEstate() => Numero is >= 6 and <= 8;
    bool IsInverno() => Numero is >= 12 or <= 2;
    bool IsPrimavera() => Numero is >= 3 and <= 5;
    bool IsAutunno() => Numero is >= 9 and <= 11;
}
