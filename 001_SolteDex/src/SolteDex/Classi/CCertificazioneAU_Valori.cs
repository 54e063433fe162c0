namespace SolteDex.Classi
{
    /// <summary>
    /// Una casella del quadro AU letta dalla pagina
    /// </summary>
    public class CCertificazioneAU_Valori
    {
        public string riga { get; set; }
        public string colonna { get; set; }
        public string descrizione { get; set; }
        public string valore { get; set; }
    }
}
