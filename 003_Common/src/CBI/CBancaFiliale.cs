/*
 * Holds one bank branch entry, matched by ABI and CAB in CCBI.ListaBanche.
 */
namespace Common.CBI
{
    public class CBancaFiliale
    {
        public string ABI { get; set; }
        public string CAB { get; set; }
        public string NomeBanca { get; set; }
        public string NomeSportello { get; set; }
    }
}
