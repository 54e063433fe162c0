/*
 * Holds input data for one condominium: its identity, cadastral references and accatastamento
 * request details, with its suppliers in Fornitori.
 */
namespace Fiscali.Forniture.RPF.DatiInput

{
    public class CCondominioRpf
    {
        public string? CodiceFiscale { get; set; }
        public string? Denominazione { get; set; }
        public string? CodiceComune { get; set; }
        public string? CasellaTU { get; set; }
        public string? SezioneUrbana { get; set; }
        public string? Foglio { get; set; }
        public string? ParticellaNumeratore { get; set; }
        public string? ParticellaDenominatore { get; set; }
        public string? Subalterno { get; set; }
        /// <summary>
        /// Not nullable, so an unset date stays at DateOnly.MinValue.
        /// </summary>
        public DateOnly DataDomandaAccatastamento { get; set; }
        public string? NumeroDomandaAccatastamento { get; set; }
        public string? ProvinciaUfficioAccatastamento { get; set; }
        /// <summary>
        /// Starts empty, so it is never null unless set to null.
        /// </summary>
        public List<CFornitoreRPF> Fornitori { get; set; } = [];
    }
}
