namespace SolteDex.Classi
{
    /// <summary>
    /// Data su cui filtrare la lista movimenti BPIOL: Data_ricezione viene inviata come "R", altrimenti "C".
    /// </summary>
    public enum EnumTipoDataEstrazioneListaMovimenti
    {
        Data_accredito,
        Data_ricezione
    }
}
