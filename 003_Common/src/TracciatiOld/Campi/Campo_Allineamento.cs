/*
 * Two alignments, Sinistra at 0 and Destra at 1, with no Default member.
 */
namespace Common.TracciatiOld.Campi
{
    public enum Campo_Allineamento
    {
        Sinistra = 0,
        Destra = 1
    }
}
