namespace SolteDex.Classi
{
    /// <summary>
    /// Una richiesta di delega al cassetto fiscale del condominio
    /// </summary>
    public class CRichiestaDelega
    {
        public string CodiceFiscaleCondominio { get; set; } = "";
        public string CodiceFiscaleAmministratore { get; set; } = "";
    }
}
