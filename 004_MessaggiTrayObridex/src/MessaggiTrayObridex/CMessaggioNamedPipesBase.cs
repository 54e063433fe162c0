/*
 * Base for every named-pipe message shown here: it gives each message a unique Id, an Action
 * telling which kind it is, error fields, credentials and a serialized payload. Derived classes
 * set Action in their constructors and add typed fields, while RispondeAId holds another message's
 * Id.
 */
using System;


namespace MessaggiTrayObridex
{
    [Serializable()]
    public class CMessaggioNamedPipesBase
    {

        public CMessaggioNamedPipesBase()
        {
            // A base constructor runs before the derived body, so Id is always new and Action
            // reads InviaTestoSemplice until the subclass constructor overwrites it.
            Id = Guid.NewGuid();
            Action = TipoMessaggioEnum.InviaTestoSemplice;
        }
        public Guid Id { get; set; }


        public TipoMessaggioEnum Action { get; set; }
        public string TipoConcreto { get; set; }
        public Guid RispondeAId { get; set; }

        public bool Errore { get; set; }=false;
        public string MessaggioErrore { get; set; }=string.Empty;

        /// <summary>
        /// Dati Serializzati
        /// </summary>
        public string Dati { get; set; }
        public string Utente { get; set; }
        public string Password { get; set; }


        /// <summary>
        /// La stampa deve usare il webservice di test
        /// </summary>
        public bool UsaAmbienteTest { get; set; } = false;

     
        public override string ToString()
        {
            string rValore = string.Empty;
            try
            {
                rValore += Action.ToString() + " ";
                // For example, with Errore true and MessaggioErrore "x" the result reads "<Action>
                // Risultato: Errore:'x'". Dati is appended only when it is not null, framed by
                // blank lines.
                if (Errore) rValore += "Risultato: Errore:'" + MessaggioErrore + "'";
                else rValore += "Risultato: OK";
                if (Dati != null) rValore += "\n\nDati:'" + Dati + "'\n";

            }
            catch (Exception ex)
            {
                rValore += "Eccezione durante ToString() del messaggio: " + ex.Message;
            }
            return rValore;
        }
    }

}
