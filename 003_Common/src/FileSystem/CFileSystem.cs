using System.Text;
using Common.GestioneErrori;
using Common.Validatori;

namespace Common.FileSystem {
    /// <summary>
    /// Accesso al file system che restituisce esiti invece di sollevare eccezioni.
    /// </summary>
    public class CFileSystem {
        /// <summary>
        /// Legge tutto il testo del file (codifica null = UTF-8; un BOM la sostituisce, come in File.ReadAllText); in caso di errore l'esito è Errore con il messaggio dell'eccezione.
        /// </summary>
        public CEsitoBase<string> ReadAllText(string pPercorso, Encoding? pEncoding = null) {
            try {
                return new CEsitoBase<string>(EsitoOperazione.OK) { Dato = File.ReadAllText(pPercorso, pEncoding ?? Encoding.UTF8) };
            }
            catch (Exception ex) {
                return new CEsitoBase<string>(EsitoOperazione.Errore, ex.Message);
            }
        }

        /// <summary>
        /// Scrive il testo nel file (codifica null = UTF-8); in caso di errore l'esito è Errore con il messaggio dell'eccezione.
        /// </summary>
        public CEsitoBase WriteAllText(string pPercorso, string pTesto, Encoding? pEncoding = null) {
            try {
                File.WriteAllText(pPercorso, pTesto, pEncoding ?? Encoding.UTF8);
                return new CEsitoBase(EsitoOperazione.OK);
            }
            catch (Exception ex) {
                return new CEsitoBase(EsitoOperazione.Errore, ex.Message);
            }
        }

        /// <summary>
        /// Dato = true se il percorso indica un file o una cartella esistente; se non esiste il risultato è pSeNonValido.
        /// </summary>
        public CEsitoBase<bool> FileOrDirectoryExist(string pPercorso, EsitoOperazione pSeNonValido) {
            bool esiste = File.Exists(pPercorso) || Directory.Exists(pPercorso);
            if (esiste) return new CEsitoBase<bool>(EsitoOperazione.OK) { Dato = true };
            return new CEsitoBase<bool>(pSeNonValido, "Elemento non presente su disco: " + pPercorso) { Dato = false };
        }
    }
}
