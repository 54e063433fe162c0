namespace SolteDex.Classi
{
    /// <summary>
    /// Tipologia della composizione di un'unità immobiliare nel database GC (1 PR, 2 IN, 3 coproprietario, 4 USU, 5 NP); si confronta come (int).
    /// </summary>
    public enum TipologiaUIComposizioneEnum
    {
        Coproprietario = 3
    }
}
