namespace SolteDex.Classi
{
    /// <summary>
    /// Una certificazione dell'elenco CU; i nomi sono le chiavi dell'oggetto javascript letto dalla pagina
    /// </summary>
    public class CCertificazioneAU_RigaElenco
    {
        public string numero_protocollo { get; set; }
        public string data { get; set; }
        public string link_cu { get; set; }
        public string sostituto_imposta { get; set; }
        public string link_sostituto_imposta { get; set; }
    }
}
