/*
 * Alignment choice with Default at 0, plus Sinistra and Destra.
 */
namespace Common.Tracciati {
    public enum Allineamento { 
        Default = 0,
        Sinistra = 1,
        Destra = 2
    }
}
