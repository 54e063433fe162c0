namespace SolteDex.Classi
{
    /// <summary>
    /// Documento da prelevare da Poste BPIOL; NonDefinito è un errore.
    /// </summary>
    public enum PosteBPIOLTipoDocumento
    {
        nessuno,
        NonDefinito,
        FileRH,
        File896CBI,
        ListaMovimenti
    }
}
