/*
 * Sex values assigned by ScorporaCF_Personale; NonDefinito is the zero default.
 */
namespace Common.Istanza {
    public enum Sesso {
        NonDefinito = 0,
        Femmina = 1,
        Maschio = 2
    }
}
