namespace SolteDex.Classi
{
    /// <summary>
    /// Programma di origine delle anagrafiche da importare.
    /// </summary>
    public enum SoftwareImportAnagraficheEnum
    {
        Danea_1,
        Millesimo,
        GesCond,
        BrainWare
    }
}
