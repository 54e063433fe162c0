namespace SolteDex.Classi
{
    /// <summary>
    /// Coppia unità immobiliare / tipologia di composizione, per riconoscere le comproprietà
    /// </summary>
    public class CUITipo
    {
        public object IdUnitaImmobiliare { get; set; }
        public int Tipologia { get; set; }
        public int PresenzaNonPrincipali { get; set; }
    }
}
