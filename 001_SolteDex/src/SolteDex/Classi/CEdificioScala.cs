namespace SolteDex.Classi
{
    /// <summary>
    /// One building and stair pair with its cadastral coordinates. EdificioScala is the label shown
    /// for it.
    /// </summary>
    public class CEdificioScala
    {
        public string Edificio { get; set; } = "";
        public string Scala { get; set; } = "";
        private string _coordinateChiave;
        public string CoordinateChiave { get => _coordinateChiave; set => _coordinateChiave = value; }
        /// <summary>
        /// For example, Edificio "A" and Scala "2" give "Edificio A / Scala 2".
        /// </summary>
        public string EdificioScala { get => "Edificio " + Edificio + " / Scala " + Scala; }
        /// <summary>
        /// Coordinate catastali dell'edificio / scala
        /// </summary>
        public CCoordinateCatasto Coordinate { get; set; }
    }
}
