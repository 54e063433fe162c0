/*
 * Validation moments numbered 0, 10, 15 and 20, with Modifica as the default.
 */
namespace Common.Validatori
{
    public enum MomentoDiValidazione
    {
        Modifica = 0,
        Validazione = 10,
        ValidazioneInModifica = 15,
        Salvataggio = 20,
    }
}
