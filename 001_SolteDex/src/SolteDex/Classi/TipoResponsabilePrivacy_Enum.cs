namespace SolteDex.Classi
{
    /// <summary>
    /// Ruolo privacy (GDPR) di un responsabile.
    /// </summary>
    public enum TipoResponsabilePrivacy_Enum
    {
        Principale,
        Responsabile,
        Altro
    }
}
