namespace SolteDex.Classi
{
    /// <summary>
    /// Condominio da attivare: ricevuta della richiesta PIN e avanzamento
    /// </summary>
    public class CRichiestaAttivazioneCondominio
    {
        public string CodiceFiscaleCondominio { get; set; } = "";
        public bool Elaborato { get; set; }
        public string NomeFilePdfRichiestaPin { get; set; } = "";
        public bool RichiestaPINSuperata { get; set; }
    }
}
