using SolteDex.Classi;

namespace SolteDex
{
    /// <summary>
    /// Descrizioni degli enumerativi usate nei messaggi
    /// </summary>
    public static class CEnum
    {
        /// <summary>
        /// Etichetta della scelta "Cambia utenza" corrispondente alla modalità di accesso
        /// </summary>
        public static string DescrizioneAccediCome(this AccediCome_Enum pAccediCome)
        {
            switch (pAccediCome)
            {
                case AccediCome_Enum.MeStesso:
                    return "Me stesso";
                case AccediCome_Enum.Incaricato:
                    return "Incaricato";
                case AccediCome_Enum.Delegato:
                    return "Delegato";
                case AccediCome_Enum.Intermediario:
                    return "Intermediario";
                default:
                    return pAccediCome.ToString();
            }
        }
    }
}
