/*
 * Holds input data for one supplier: identity, birth details, foreign state code and the total
 * amount of the service.
 */
namespace Fiscali.Forniture.RPF.DatiInput
{
    public class CFornitoreRPF
    {
        public string? CodiceFiscale { get; set; }
        public string? Denominazione { get; set; }
        public string? Nome { get; set; }
        public string? Cognome { get; set; }
        public string? Sesso { get; set; }
        public DateOnly DataNascita { get; set; }
        public string? ComuneNascita { get; set; }
        public string? ProvinciaNascita { get; set; }
        /// <summary>
        /// Defaults to 0 when not set; DataNascita likewise defaults to DateOnly.MinValue.
        /// </summary>
        public decimal ImportoComplessivoPrestazione { get; set; }
        public string? CodiceStatoEstero { get; set; }

    }
}
