/*
 * Three address modes, with SoloComune as the zero default value.
 */
namespace Common.Interfacce.Indirizzo
{
    public enum ComuneLocalitàMode
    {
        SoloComune = 0,
        SoloLocalità = 1,
        ComuneLocalità = 2
    }

}
