/*
 * Holds six free-text cadastral and building-location fields as plain strings, with no defaults or
 * validation.
 */
namespace SolteDex.Classi
{
    public class CCompletaDatiCatastali
    {
        public string Palazzina { get; set; }
        public string Scala { get; set; }
        public string Sezione { get; set; }
        public string Foglio { get; set; }
        public string Particella { get; set; }
        public string EstensioneParticella { get; set; }
    }
}
