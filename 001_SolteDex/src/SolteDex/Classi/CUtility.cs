using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Drawing;
using System.Xml.Linq;
using System.Management;

namespace SolteDex.Classi
{
    public class CUtility
    {
        /// <summary>
        /// Verifica se il dispositivo è connesso a una rete.
        /// </summary>
        [DllImport("WININET", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern bool InternetGetConnectedState
            (
                ref int lpdwFlags,   // Flags di connessione
                int dwReserved       // Da fissare sempre a zero
            );
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetVolumeInformation(
            string lpRootPathName,
            StringBuilder lpVolumeNameBuffer,
            uint nVolumeNameSize,
            out uint lpVolumeSerialNumber,
            out uint lpMaximumComponentLength,
            out uint lpFileSystemFlags,
            StringBuilder lpFileSystemNameBuffer,
            uint nFileSystemNameSize);

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
               uint dwFlags, IntPtr hToken, out IntPtr ppszPath);


        /// <summary>
        /// riferimento al Form principale (oppuure null se non viene passato nel costruttore)
        /// </summary>
        private FrmEdge FormRef { get; set; }

        /// <summary>
        /// istanzia la classe di utility
        /// </summary>
        /// <param name="pFrmRef">Form padre cui far riferimento (se presente)</param>
        public CUtility(FrmEdge pFrmRef)
        {
            this.FormRef = pFrmRef;
        }

        /// <summary>
        /// serve ad aggiungere le virgolette all'inizio e alla fine di una stringa
        /// </summary>
        /// <param name="value">stringa di testo da trattare</param>
        /// <returns>stringa modificata</returns>
        public static string AddDoubleQuotes(string value)
        {
            return @"""" + value + @"""";
        }
        /// <summary>
        /// Rimuove TAG HTML da una stringa di testo
        /// </summary>
        /// <param name="input">testo html in input</param>
        /// <returns>testo "pulito" dai tag in formato testuale</returns>
        public static string StripHTML(string input)
        {
            // The lazy match removes each tag up to its first '>'. The text between tags stays.
            return Regex.Replace(input, "<.*?>", String.Empty);
        }
        /// <summary>
        /// sostituisce alcuni caratteri "pericolosi" e esegue il trim
        /// </summary>
        public static string SanitizeString(string pTesto)
        {
            // Null becomes empty, so the call never fails on null.
            if (String.IsNullOrEmpty(pTesto)) pTesto = "";
            return StripHTML(pTesto.Replace(@";", @"-")).Trim();
        }

        /// <summary>
        /// Codifica in Base64
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// Decodifica da Base64
        /// </summary>
        public static string Base64Decode(string encodedString)
        {
            var encodedBytes = System.Convert.FromBase64String(encodedString);
            return System.Text.Encoding.UTF8.GetString(encodedBytes);
        }

        /// <summary>
        /// attesa non bloccante per la UI con il Task ritornato
        /// </summary>
        /// <param name="pTimeout">attesa in millisecondi</param>
        public static async Task AttesaNonBloccante(int pTimeout)
        {
            await Task.Delay(pTimeout);
        }

        /// <summary>
        /// attesa non bloccante per la UI con il Task ritornato
        /// </summary>
        /// <param name="pTimeout">attesa in millisecondi</param>
        public static async Task AttesaNonBloccanteDoEvents(int pTimeout)
        {
            // DoEvents handles pending UI messages once before the delay.
            Application.DoEvents();
            await Task.Delay(pTimeout);
        }

        /// <summary>
        /// segnala presenza di anomalie storicizzandole in una lista (se è presente il riferimento della form principale)
        /// </summary>
        /// <param name="pTestoAnomalia">descrizione anomalia riscontrata</param>
        public void SegnalaAnomalia(string pTestoAnomalia)
        {
            // Without a form reference the anomaly is dropped without any record.
            if (this.FormRef != null)
            {
                this.FormRef.GestoreBrowser.PresenzaErrori = true;
                this.FormRef.logWriter.LogWrite(pTestoAnomalia, LogGravitaEnum.errore);
                this.FormRef.GestoreBrowser.Errori.Add(pTestoAnomalia);
            }
        }
        /// <summary>
        /// restituisce il nome del prossimo file disponibile per evitare di sovrascrivere accidentalmente un file
        /// </summary>
        /// <param name="pNomeFileConPercorsoCompleto">nome file completo di percorso</param>
        public static string getNextFileName(string pNomeFileConPercorsoCompleto)
        {
            string path = Path.GetDirectoryName(pNomeFileConPercorsoCompleto);
            string nomeFile = Path.GetFileName(pNomeFileConPercorsoCompleto);

            string estensione = Path.GetExtension(pNomeFileConPercorsoCompleto);
            // A name with no dot yields an empty extension. Replace then throws on the empty old
            // value, but only once a collision occurs.
            var split = nomeFile.Split('.');
            if (split.Length >= 2)
            {
                // The extension is taken from the first dot, not the last. For "a.b.pdf" it
                // becomes ".b", so the counter lands after "a": "a(1).b.pdf".
                estensione = "." + split[1];
            }
            int count = 0;
            // The loop probes "path/name" with a forward slash, and Windows accepts that as a
            // separator.
            while (File.Exists(path + "/" + nomeFile))
            {
                // The first collision turns "x.pdf" into "x(1).pdf". Later ones replace "(n).pdf"
                // with "(n+1).pdf", so the name never stacks suffixes such as "x(1)(2).pdf".
                if (count == 0)
                    nomeFile = nomeFile.Replace(estensione, "(" + ++count + ")" + estensione);
                else
                    nomeFile = nomeFile.Replace("(" + count + ")" + estensione, "(" + ++count + ")" + estensione);
            }
            return path + "/" + nomeFile;
        }
        /// <summary>
        /// crittografa una stringa (salt + base64)
        /// </summary>
        /// <param name="input">testo passato da criptare (ad es: utilizzata per le password di accesso)</param>
        /// <returns>Testo criptato</returns>
        static public string EncryptString(SecureString input)
        {
            // DPAPI with CurrentUser scope binds the ciphertext to the Windows account. Another
            // user or machine cannot decrypt it.
            return Convert.ToBase64String(
                ProtectedData.Protect(
                    System.Text.Encoding.Unicode.GetBytes(ToInsecureString(input)),
                    entropy,
                    DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// byte array da utilizzare per la codifica (salt)
        /// </summary>
        static public byte[] entropy = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");
        /// <summary>
        /// decripta la stringa "criptata" da EncryptString() 
        /// </summary>
        static private SecureString DecryptString(string encryptedData)
        {
            try
            {
                // An empty or null input decrypts to an empty string without calling DPAPI.
                if (string.IsNullOrEmpty(encryptedData)) return ToSecureString("");
                // Decryption must use the same entropy bytes as encryption. Changing the entropy
                // makes every stored value unreadable.
                byte[] decryptedData = ProtectedData.Unprotect(
                            Convert.FromBase64String(encryptedData),
                                        entropy,
                                        DataProtectionScope.CurrentUser);
                return ToSecureString(System.Text.Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                // Any failure, whether bad Base64 or another user's data, yields an empty secret
                // instead of an exception. Callers therefore get "" back.
                return new SecureString();
            }
        }
        static private SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            // The secure string is locked so it cannot be appended to after it is built.
            secure.MakeReadOnly();
            return secure;
        }
        static private string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // ZeroFreeBSTR wipes the unmanaged copy before freeing it, even when the read
                // throws.
                Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }

        /// <summary>
        /// cripta un testo
        /// </summary>
        /// <param name="pTesto"> testo in chiaro</param>
        /// <returns>Testo criptato</returns>
        public static string CrittografareStringa(string pTesto)
        {
            return EncryptString(ToSecureString(pTesto));
        }

        /// <summary>
        /// decripta un testo
        /// </summary>
        /// <param name="pTesto"> testo criptato</param>
        /// <returns>Testo decriptato</returns>
        public static string DecrittografareStringa(string pTesto)
        {
            return ToInsecureString(DecryptString(pTesto));
        }

        /// <summary>
        /// flag che segnala se il dispositivo/rete è connessa
        /// </summary>
        public static bool Connected
        {
            get
            {
                int Desc = 0;
                return InternetGetConnectedState(ref Desc, 0);
            }
        }

        /// <summary>
        /// Aggiunge le virgolette alla stringa se c'è spazio
        /// </summary>
        public static string AddQuotesIfRequired(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            // A path already starting or ending with a quote is left alone.
            return path.Contains(" ") && (!path.StartsWith("\"") && !path.EndsWith("\"")) ?
                                          "\"" + path + "\"" :
                                          path;
        }
        /// <summary>
        /// aggiunge il backslash a un testo se manca
        /// </summary>
        /// <param name="path">path_di_un_file.ext</param>
        /// <returns>path_di_un_file.ext\</returns>
        public static string EnsureBackSlash(string path)
        {
            return $"{path.TrimEnd(Path.DirectorySeparatorChar)}{Path.DirectorySeparatorChar}";
        }

        /// <summary>
        /// verifica se l'applicazione ha i diritti di scritturare su una cartella
        /// </summary>
        /// <param name="pPath">percorso della cartella</param>
        /// <returns>true se ha i diritti, false in caso contrario o se non esiste la cartella</returns>
        public static bool DirectoryCanCreate(string pPath)
        {
            if (string.IsNullOrEmpty(pPath)) return false;
            try
            {
                // The timestamp in the probe name keeps it from clashing with an earlier probe
                // folder. Two calls within the same second share the name.
                string folderControllo = $"{EnsureBackSlash(pPath)}{"xyztestcreaFolder" + DateTime.Now.ToString("yyyyMMddHHmmss")}";
                Directory.CreateDirectory(folderControllo);
                // The probe folder is removed at once, so a successful check leaves nothing
                // behind.
                Directory.Delete(folderControllo);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ritorna un esito con stato ok/errore se la cartella è raggiungibile
        /// </summary>
        /// <param name="pPath">path della cartella di download</param>
        public static string VerificaSeCartellaRaggiungibile(string pPath, bool pCreaSeNonEsiste = false)
        {
            string GetMessaggioErrore(string pPercorso, ErroreCartellaDownloadEnum pErroreEnum)
            {
                string messErrore = "Non posso raggiungere la cartella " + AddQuotesIfRequired(pPercorso) + " perchè: ";
                switch (pErroreEnum)
                {
                    case ErroreCartellaDownloadEnum.nessunErrore:
                        return "";
                    case ErroreCartellaDownloadEnum.noConnessoRete:
                        return messErrore + " il pc non è connesso ad una rete, oppure la connettività non funziona in questo momento";
                    case ErroreCartellaDownloadEnum.noDirittiScrittura:
                        return messErrore + " non ho i permessi di scrittura sulla cartella";
                    case ErroreCartellaDownloadEnum.percorsoInesistente:
                        return messErrore + " il percorso non esiste";
                    default:
                        return messErrore + " errore non gestito";

                }
            }
            // The Uri constructor throws on a relative path. The connectivity check only runs for
            // UNC paths.
            if (new Uri(pPath, UriKind.Absolute).IsUnc && !Connected)
            {
                return GetMessaggioErrore(pPath, ErroreCartellaDownloadEnum.noConnessoRete);
            }
            if (!Directory.Exists(pPath))
            {
                if (pCreaSeNonEsiste)
                {
                    // After creating the folder, control falls through to the write test.
                    Directory.CreateDirectory(pPath);
                }
                else
                {
                    return GetMessaggioErrore(pPath, ErroreCartellaDownloadEnum.percorsoInesistente);
                }
            }
            // A write test runs even when the folder exists, because existence says nothing about
            // permissions.
            if (!DirectoryCanCreate(pPath))
            {
                return GetMessaggioErrore(pPath, ErroreCartellaDownloadEnum.noDirittiScrittura);
            }
            // An empty string means success, and callers test for it.
            return GetMessaggioErrore(pPath, ErroreCartellaDownloadEnum.nessunErrore);
        }
        /// <summary>
        /// verifica la correttezza del codice fiscale
        /// </summary>
        /// <param name="Codice">codice fiscale in input</param>
        /// <returns>true se corretto in formato, false in caso contrario</returns>
        public static bool VerificaCodiceFiscale(string Codice)
        {
            // Upper-casing lets lowercase codes pass. A null code throws here, before the length
            // check.
            Codice = Codice.ToUpper();
            if (Codice.Length != 16) return false;
            // The 16th character must equal the check letter computed from the first 15.
            if (Codice.Substring(15, 1) == (CalcolaCodiceControllo(Codice.Substring(0, 15))))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// calcola il codice di controllo attraverso l'algoritmo standard
        /// </summary>
        /// <param name="Codice">primi 15 caratteri del codice fiscale</param>
        /// <returns>carattere di controllo</returns>
        private static string CalcolaCodiceControllo(string Codice)
        {
            int Somma = 0;
            Codice = Codice.ToUpper();
            // Any other length returns "0". That is never a letter, so the caller's comparison
            // fails.
            if (Codice.Length != 15)
                return "0";
            // Position i is zero-based, so i%2==0 marks the 1st, 3rd and later characters, the
            // ones the standard calls odd.
            for (int i = 0; i < Codice.Length; i++)
                Somma += ValoreDelCarattere(Codice.Substring(i, 1), i);
            // The sum modulo 26 maps 0..25 onto 'A'..'Z' (65 is 'A'). A sum of 27, for example,
            // gives 1, which is 'B'.
            Somma = Somma % 26;
            return Convert.ToChar(Somma + 65).ToString();
        }
        /// <summary>
        /// calcola il valore di un determinato carattere
        /// </summary>
        private static int ValoreDelCarattere(string Carattere, int Posizione)
        {
            int Somma = 0;
            // Each digit shares its value with the letter in the same ordinal place (0 with A, 1
            // with B, ... 9 with J). The first branch of each case is the odd-position table and
            // the second is the even-position table.
            switch (Carattere)
            {
                case "0":
                case "A":
                    if (Posizione % 2 == 0)
                        Somma = 1;
                    else
                        Somma = 0;
                    break;
                case "1":
                case "B":
                    if (Posizione % 2 == 0)
                        Somma = 0;
                    else
                        Somma = 1;
                    break;
                case "2":
                case "C":
                    if (Posizione % 2 == 0)
                        Somma = 5;
                    else
                        Somma = 2;
                    break;
                case "3":
                case "D":
                    if (Posizione % 2 == 0)
                        Somma = 7;
                    else
                        Somma = 3;
                    break;
                case "4":
                case "E":
                    if (Posizione % 2 == 0)
                        Somma = 9;
                    else
                        Somma = 4;
                    break;
                case "5":
                case "F":
                    if (Posizione % 2 == 0)
                        Somma = 13;
                    else
                        Somma = 5;
                    break;
                case "6":
                case "G":
                    if (Posizione % 2 == 0)
                        Somma = 15;
                    else
                        Somma = 6;
                    break;
                case "7":
                case "H":
                    if (Posizione % 2 == 0)
                        Somma = 17;
                    else
                        Somma = 7;
                    break;
                case "8":
                case "I":
                    if (Posizione % 2 == 0)
                        Somma = 19;
                    else
                        Somma = 8;
                    break;
                case "9":
                case "J":
                    if (Posizione % 2 == 0)
                        Somma = 21;
                    else
                        Somma = 9;
                    break;
                case "K":
                    if (Posizione % 2 == 0)
                        Somma = 2;
                    else
                        Somma = 10;
                    break;
                case "L":
                    if (Posizione % 2 == 0)
                        Somma = 4;
                    else
                        Somma = 11;
                    break;
                case "M":
                    if (Posizione % 2 == 0)
                        Somma = 18;
                    else
                        Somma = 12;
                    break;
                case "N":
                    if (Posizione % 2 == 0)
                        Somma = 20;
                    else
                        Somma = 13;
                    break;
                case "O":
                    if (Posizione % 2 == 0)
                        Somma = 11;
                    else
                        Somma = 14;
                    break;
                case "P":
                    if (Posizione % 2 == 0)
                        Somma = 3;
                    else
                        Somma = 15;
                    break;
                case "Q":
                    if (Posizione % 2 == 0)
                        Somma = 6;
                    else
                        Somma = 16;
                    break;
                case "R":
                    if (Posizione % 2 == 0)
                        Somma = 8;
                    else
                        Somma = 17;
                    break;
                case "S":
                    if (Posizione % 2 == 0)
                        Somma = 12;
                    else
                        Somma = 18;
                    break;
                case "T":
                    if (Posizione % 2 == 0)
                        Somma = 14;
                    else
                        Somma = 19;
                    break;
                case "U":
                    if (Posizione % 2 == 0)
                        Somma = 16;
                    else
                        Somma = 20;
                    break;
                case "V":
                    if (Posizione % 2 == 0)
                        Somma = 10;
                    else
                        Somma = 21;
                    break;
                case "W":
                    if (Posizione % 2 == 0)
                        Somma = 22;
                    else
                        Somma = 22;
                    break;
                case "X":
                    if (Posizione % 2 == 0)
                        Somma = 25;
                    else
                        Somma = 23;
                    break;
                case "Y":
                    if (Posizione % 2 == 0)
                        Somma = 24;
                    else
                        Somma = 24;
                    break;
                case "Z":
                    if (Posizione % 2 == 0)
                        Somma = 23;
                    else
                        Somma = 25;
                    break;
                // Characters outside 0-9 and A-Z add nothing to the sum instead of rejecting the
                // code.
                default:
                    Somma = 0;
                    break;
            }
            return Somma;
        }
        /// <summary>
        /// verifica la correttezza del codice fiscale condominiale
        /// (funzione poco utile in quanto serve :-) )
        /// </summary>
        public static bool CodiceFiscaleCondominioValido(string pCf)
        {
            //  VERIFICA CF SE CONDOMINIO (a 11 cifre)
            bool bCfCondominioValido = true;
            if (pCf.Length != 11)
            {                 // il CF del condominio non risulta correttamente formato
                bCfCondominioValido = false;
            }
            return bCfCondominioValido;
        }
        /// <summary>
        /// toglie gli spazi da un testo
        /// </summary>
        /// <param name="pTesto">testo da normalizzare</param>
        /// <returns>testo senza spazi</returns>
        public static string RimuoviSpazi(string pTesto)
        {
            return pTesto.Replace(" ", "");
        }
        /// <summary>
        /// Verifica formalmente la correttezza di un codice IBAN
        /// </summary>
        /// <param name="iban">codice IBAN in input</param>
        /// <returns>true se corretto, false in caso contrario</returns>
        public static bool IbanValido(string iban)
        {
            try
            {
                if (string.IsNullOrEmpty(iban)) return false;
                iban = iban.ToUpper();
                // Only a minimum of 27 characters (the Italian length) is enforced. Spaces are not
                // removed, so an IBAN written in groups of four fails the parse.
                if (iban.Length < 27)
                {
                    return false;
                }
                else
                {
                    var ascii = 0;
                    StringBuilder alphaReplace = new StringBuilder();
                    // This applies ISO 13616: the first four characters (country and check digits)
                    // move to the end before the letters become numbers.
                    String ibanMod = iban.Substring(4, iban.Length - 4) + iban.Substring(0, 4);
                    foreach (var c in ibanMod)
                    {
                        // Characters other than A-Z and digits pass through unchanged and make
                        // BigInteger.Parse throw. The catch below turns that into false.
                        if ((c >= 'A') && (c <= 'Z'))
                        {
                            // A letter maps to its position plus 9, so A=10 and Z=35 ('A' is 65,
                            // and 65-55=10).
                            ascii = c - 55;
                            alphaReplace.Append(ascii.ToString());
                        }
                        else
                        {
                            alphaReplace.Append(c);
                        }
                    }

                    BigInteger converted = BigInteger.Remainder(BigInteger.Parse(alphaReplace.ToString()), 97);
                    // A valid IBAN leaves remainder 1 modulo 97.
                    return converted.Equals(1L);
                }
            }
            catch (Exception ex)
            {
                CIstanzaScraping.LogIfDebugging($"Errore imprevisto in '{GetFunzioneChiamante()}' - '{ex}'");
                return false;
            }
        }
        /// <summary>
        /// Verifica formale partita IVA
        /// </summary>
        public static bool PartitaIvaValida(string paramPI)
        {
            paramPI = paramPI.Trim();

            try
            {
                if (paramPI.Length == 11)
                {
                    int iCifraControllo = 0;
                    int iPisum = 0;
                    int iI = 0;
                    int iC1 = 0;

                    // Indices 0,2,4,6,8 (the odd positions counting from 1) are added as they are.
                    for (iI = 0; iI <= 9; iI += 2)
                    {
                        // A non-digit makes Int32.Parse throw, and the catch reports the number as
                        // invalid.
                        iC1 = Int32.Parse(paramPI.Substring(iI, 1));
                        iPisum = iPisum + iC1;
                    }
                    for (iI = 1; iI <= 9; iI += 2)
                    {
                        // Digits at indices 1,3,5,7,9 are doubled, and their digits are added: 7
                        // becomes 14, which becomes 1+4=5.
                        iC1 = (Int32.Parse(paramPI.Substring(iI, 1))) * 2;
                        iC1 = (iC1 / 10) + (iC1 % 10);
                        iPisum = iPisum + iC1;

                    }
                    iCifraControllo = Int32.Parse(paramPI.Substring(10, 1));
                    // The check digit is (10 - sum%10) % 10. A sum of 43 expects 7, and a sum of
                    // 40 expects 0.
                    if (((iPisum % 10) == 0 && iCifraControllo == 0) || ((10 - (iPisum % 10)) == iCifraControllo))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// effettua una verifica formale del codice fiscale o della partita iva
        /// </summary>
        /// <param name="pCampo">Testo CF o PIVA da verificare</param>
        /// <param name="pVerificaPivaCondominiale">Se true effettua un controllo particolare sui CF a 11 cifre (condominio)</param>
        /// <returns>esito della verifica</returns>
        public static CEsitoOperazione VerificaFormaleCfPiva(string pCampo, bool pVerificaPivaCondominiale = false)
        {
            try
            {
                // Routing goes by trimmed length: 11 means VAT or numeric code, and 16 means the
                // alphanumeric tax code. Each checker receives the untrimmed field.
                if (pCampo.Trim().Length == 11)
                {
                    if (pVerificaPivaCondominiale)
                    {
                        // The condominium check looks only at the length of the untrimmed string,
                        // so spaces around an 11-digit code make it fail here.
                        if (!CodiceFiscaleCondominioValido(pCampo))
                        {
                            // Il codice fiscale numerico di 11 caratteri
                            return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Il codice fiscale numerico del soggettoFiscale non è corretto formalmente.");
                        }
                    }
                    else
                    {
                        if (!PartitaIvaValida(pCampo))
                        {
                            // Il codice fiscale numerico di 11 caratteri
                            return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Il codice fiscale numerico / partita iva non è formalmente corretto.");
                        }
                    }
                }
                else if (pCampo.Trim().Length == 16)
                {
                    // Leading or trailing spaces reach VerificaCodiceFiscale untrimmed, which then
                    // sees a length other than 16 and rejects the code.
                    if (!VerificaCodiceFiscale(pCampo))
                    {
                        return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Il codice fiscale alfanumerico del soggetto non è corretto formalmente.");
                    }
                }
                else
                {
                    // Lunghezza non corretta
                    return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "La lunghezza del codice fiscale / partita iva non è corretta.");
                }
                return new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            }
            catch (Exception ex)
            {
                return new CEsitoOperazione(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Errore imprevisto in {GetFunzioneChiamante()} Dettaglio errore: {ex}");
            }

        }
        /// <summary>
        /// verifica la validità di un indirizzo email
        /// </summary>
        /// <param name="email">indirizzo e-mail</param>
        /// <returns>true se valido</returns>
        public static bool EmailValida(string email)
        {
            bool bTorna = true;
            try
            {
                var x = new System.Net.Mail.MailAddress(email);
            }
            catch
            {
                bTorna = false;
            }
            return bTorna;
        }
        /// <summary>
        /// ripete una stringa per il numero di volte indicato
        /// </summary>
        public static string StrRepeat(String value, int count)
        {
            return new StringBuilder(value.Length * count)
                        .Insert(0, value, count)
                        .ToString();
        }
        /// <summary>
        /// true se tutti caratteri sono numerici
        /// </summary>
        /// <param name="str">stringa da verificare</param>
        /// <returns>true se la stringa contine solo valori numerici</returns>
        public static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// provo a fare verifiche tipo dell'OCR
        /// </summary>
        public static string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// true in caso di stringhe uguali
        /// </summary>
        /// <param name="str1">prima stringa</param>
        /// <param name="str2">seconda stringa</param>
        static public bool StringheUguali(string str1, string str2)
        {
            return String.Equals(str1, str2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// true se le stringhe sonmo simili
        /// </summary>
        /// <param name="str1">stringa 1</param>
        /// <param name="str2">stringa 2</param>
        static public bool StringheSimili(string str1, string str2, double sogliaSomiglianza = 0.8)
        {
            // Both strings are lowered before comparison. The threshold is inclusive, so 0.8
            // passes at the default.
            return CalculateSimilarityLevenShtein(str1.ToLower(), str2.ToLower()) >= sogliaSomiglianza;
        }
        /// <summary>
        /// calcola la similarità tra due stringhe
        /// </summary>
        /// <param name="str1">stringa 1 da cofnrontare</param>
        /// <param name="str2">stringa 2 da confrontare</param>
        static public double CalculateSimilarityLevenShtein(string str1, string str2)
        {
            var distances = new int[str1.Length + 1, str2.Length + 1];

            for (var i = 0; i <= str1.Length; i++)
                distances[i, 0] = i;
            for (var j = 0; j <= str2.Length; j++)
                distances[0, j] = j;

            for (var i = 1; i <= str1.Length; i++)
            {
                for (var j = 1; j <= str2.Length; j++)
                {
                    var cost = (str1[i - 1] == str2[j - 1]) ? 0 : 1;
                    distances[i, j] = Math.Min(
                        Math.Min(distances[i - 1, j] + 1, distances[i, j - 1] + 1),
                        distances[i - 1, j - 1] + cost);
                }
            }

            // Similarity is 1 minus the edit distance over the longer length. "casa" against
            // "cassa" has distance 1 over 5, giving 0.8.
            var maxDistance = Math.Max(str1.Length, str2.Length);
            // Two empty strings count as identical, which also avoids a division by zero.
            if (maxDistance == 0) return 1.0;
            return 1.0 - (double)distances[str1.Length, str2.Length] / maxDistance;
        }
        /// <summary>
        /// serializza un oggetto generico
        /// </summary>
        /// <param name="pValoreDaSerializzare">oggetto da serializzare</param>
        /// <returns>oggetto serializzato</returns>
        public static string SerializzaInJson(object pValoreDaSerializzare)
        {
            JsonSerializerSettings lSettings = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            return Newtonsoft.Json.JsonConvert.SerializeObject(pValoreDaSerializzare, Newtonsoft.Json.Formatting.None, lSettings);
        }
        /// <summary>
        /// deserializza un oggetto generico
        /// </summary>
        /// <param name="pTesto">oggetto serializzato</param>
        /// <typeparam name="T">deserializzazione di un oggetto generico</typeparam>
        /// <returns>deserializza una stringa di testo</returns>
        public static CEsitoOperazione<T> DeserializzaTesto<T>(string pTesto)
        {
            CEsitoOperazione<T> lEsitoDeserializza = new CEsitoOperazione<T>(EsitoOperazioneEnum.ok, "Deserializza testo");
            try
            {
                var lObj = JsonConvert.DeserializeObject<T>(pTesto);
                lEsitoDeserializza.datoAggiuntivo = lObj;
            }
            catch (Exception ex)
            {
                lEsitoDeserializza.AssegnaEsitoDaEccezione(ex);
            }
            return lEsitoDeserializza;
        }

        /// <summary>
        /// deserializza un file di testo contenente un oggetto generico
        /// </summary>
        /// <param name="pPathFile">file da deserializzare</param>
        /// <typeparam name="T">deserializzazione di un oggetto generico</typeparam>
        /// <returns>deserializza una stringa di testo</returns>
        public static CEsitoOperazione<T> DeserializzaFileDiTesto<T>(string pPathFile)
        {
            CEsitoOperazione<T> lEsitoDeserializza = new CEsitoOperazione<T>(EsitoOperazioneEnum.ok, "Deserializza file di testo");
            try
            {
                if (!File.Exists(pPathFile))
                {
                    lEsitoDeserializza.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Il file non esiste"));
                }
                else
                {
                    var lDeserializzaTesto = DeserializzaTesto<T>(File.ReadAllText(pPathFile));
                    if (!lDeserializzaTesto.IsOk)
                    {
                        lEsitoDeserializza.AggiungiSottoEsito(lDeserializzaTesto);
                    }
                    else
                    {
                        lEsitoDeserializza.datoAggiuntivo = lDeserializzaTesto.datoAggiuntivo;
                    }
                }
            }
            catch (Exception ex)
            {
                lEsitoDeserializza.AssegnaEsitoDaEccezione(ex);
            }
            return lEsitoDeserializza;

        }
        /// <summary>
        /// riporta il percorso della cartella del prodotto nei dati applicazione dell'utente Windows (la crea se non esiste)
        /// </summary>
        /// <returns>path della cartella del prodotto</returns>
        public static string GetPercorsoCartellaUtenteWindows()
        {
            string lPathCartellaUtente = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            lPathCartellaUtente = Path.Combine(lPathCartellaUtente, CIstanzaScraping.nomeProdotto);
            if (!Directory.Exists(lPathCartellaUtente))
            {
                Directory.CreateDirectory(lPathCartellaUtente);
            }
            return lPathCartellaUtente;
        }

        /// <summary>
        /// Riporta il percorso della cartella temporanea del prodotto (la crea se non esiste)
        /// </summary>
        public static string GetPercorsoTemporaneo()
        {

            string lPercorso = System.IO.Path.Combine(GetPercorsoCartellaUtenteWindows(), "Temp");
            if (!System.IO.Directory.Exists(lPercorso))
            {
                System.IO.Directory.CreateDirectory(lPercorso);
            }

            return lPercorso;

        }
        /// <summary>
        /// riporta il percorso del runtime a seconda dell'applicazione o del progetto
        /// </summary>
        public static string GetPercorsoRuntimeWebView2()
        {
            // When run under Obridex, the runtime is shipped beside the executable. Otherwise it
            // lives in the per-user product folder.
            if (CIstanzaScraping.eseguitoDaObridex)
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RuntimeWebView2");
            else
                return Path.Combine(GetPercorsoCartellaUtenteWindows(), "RuntimeWebView2");
        }

        /// <summary>
        /// visualizza un messaggio usando il MessageBox di Windows
        /// </summary>
        /// <param name="pMessaggio">messaggio da visualizzare nel MessaggeBox</param>
        /// <param name="pTitolo"> titolo da visualizzare</param>
        /// <param name="pBottoni">tipo di bottoni (ok/cancel...)</param>
        /// <param name="pIcona">icona (info, avviso, errore)</param>
        /// <param name="pMaxLunghezzaMessaggio">lunghezza massima messaggio visualizzatso</param>
        /// <returns>true se utente preme OK, False aLTRIMENTI</returns>
        public static bool CaronteMessageBox(string pMessaggio, string pTitolo = "", MessageBoxButtons pBottoni = MessageBoxButtons.OK, MessageBoxIcon pIcona = MessageBoxIcon.Information, int pMaxLunghezzaMessaggio = -1)
        {
            if (pMaxLunghezzaMessaggio > 0)
            {
                // Math.Min keeps Substring within range when the message is shorter than the
                // limit. The ellipsis is added in either case.
                pMaxLunghezzaMessaggio = Math.Min(pMaxLunghezzaMessaggio, pMessaggio.Length);
                pMessaggio = pMessaggio.Substring(0, pMaxLunghezzaMessaggio) + "...";
            }
            var lRisposta = MessageBox.Show(pMessaggio, pTitolo, pBottoni, pIcona);
            // Cancel, No and Abort count as a refusal. Every other answer, including Retry and
            // Ignore, counts as OK.
            switch (lRisposta)
            {
                case DialogResult.Cancel:
                case DialogResult.No:
                case DialogResult.Abort:
                    return false;
                default:
                    return true;
            }

        }

        /// <summary>
        /// visualizza un messaggio usando il MessageBox di Windows
        /// </summary>
        /// <param name="pEsito"></param>
        /// <param name="pMaxLunghezzaMessaggio">lunghezza massima messaggio visualizzatso (-1 x visualizzare tutto)</param>
        /// <returns>true se utente preme OK, False aLTRIMENTI (sottointende che l'utente abbia cliccato su OK)</returns>
        public static bool CaronteMessageBox(CEsitoOperazione pEsito, int pMaxLunghezzaMessaggio = 300, bool pAncheSottoEsiti = false)
        {
            MessageBoxButtons lBottoni = MessageBoxButtons.OK;
            if (pEsito.esito == EsitoOperazioneEnum.avviso)
            {
                // A warning result offers Yes/No/Cancel, while other results offer only OK.
                lBottoni = MessageBoxButtons.YesNoCancel;
            }

            MessageBoxIcon lIcona = MessageBoxIcon.Information;
            if (pEsito.esito == EsitoOperazioneEnum.errore)
            {
                lIcona = MessageBoxIcon.Hand;
            }
            else
            if (pEsito.esito == EsitoOperazioneEnum.avviso)
            {
                lIcona = MessageBoxIcon.Exclamation;
            }
            string lTitolo = "Esito";
            if (!String.IsNullOrEmpty(pEsito.titolo))
            {
                lTitolo = pEsito.titolo;
            }
            string lMessaggio = pEsito.descrizione;
            // A limit of zero or below leaves the description whole. A null description throws on
            // the Length read.
            if (pMaxLunghezzaMessaggio > 0)
            {
                // When a limit is set, "..." is appended even if the message is shorter than the
                // limit. With the default of 300, a 20-character text comes back as those 20
                // characters plus "...".
                pMaxLunghezzaMessaggio = Math.Min(pMaxLunghezzaMessaggio, lMessaggio.Length);
                lMessaggio = lMessaggio.Substring(0, pMaxLunghezzaMessaggio) + "...";
            }
            // Subject lines are appended after truncation, so they never count against the length
            // limit.
            if (pAncheSottoEsiti)
            {
                if (pEsito.listaEsitiSoggetti?.Count > 0)
                {
                    lMessaggio += "\n\n";
                    foreach (CEsitoSoggetto esitoSoggetto in pEsito.listaEsitiSoggetti)
                    {
                        lMessaggio += esitoSoggetto.identificativoSoggetto + " - " + esitoSoggetto.descrizione + "\n";
                    }
                }
            }

            // Mostrare la finestra in modo modale
            bool x = false;
            // The dialog is posted to the current synchronization context and shown later, so this
            // method returns before the user answers. The returned value is therefore always
            // false. Current is null on a thread without a context, and the call then throws.
            SynchronizationContext.Current.Post((_) =>
            {
                var lRisposta = MessageBox.Show(lMessaggio, lTitolo, lBottoni, lIcona);
                x = lRisposta == DialogResult.OK || lRisposta == DialogResult.Yes;
            }, null);

            // This reads the flag right after posting, before the posted callback has run.
            return x;

        }
        /// <summary>
        /// conversione da stringa a numero intero (solo se si vuole utilizzare la modalità debug)
        /// </summary>
        /// <param name="pStringa">stringa da convertire</param>
        /// <returns>stringa convertita in intero</returns>
        public static int ConvertiStringaInInt(string pStringa)
        {
            // A non-number returns 0, and the user sees a message only in debug mode.
            if (int.TryParse(pStringa, out int lRitorno))
            {
                return lRitorno;
            }
            else
            {
                if (CIstanzaScraping.modalitaDebug)
                {
                    CaronteMessageBox(pStringa + " non è un numero valido", "Errore",
                        MessageBoxButtons.OK, MessageBoxIcon.Error,-1);
                }
                return 0;
            }
        }

        /// <summary>
        /// Verifica se un percorso contiene  dati Xml
        /// </summary>
        public static bool IsXmlFile(string filePath)
        {
            try
            {
                var xml = XDocument.Load(filePath);
                return true;
            }
            catch
            {
                // Non è un XML o il file non è accessibile
                return false;
            }


        }

        /// <summary>
        /// esegue un eseguibile, ne attende la fine e riporta indietro l'esito
        /// </summary>
        /// <param name="pEseguibileConPath">eseguibile del tipo percorso assoluto comprensivo di file.exe</param>
        /// <param name="pArgomenti">argomenti relativi all'eseguibile</param>
        public static CEsitoOperazione shellEsegui(string pEseguibileConPath, string pArgomenti, bool pCreateNoWindow = true, bool pRedirectStdOutput = true, bool pUseShellExecute = false, ProcessWindowStyle pVisibilità = ProcessWindowStyle.Hidden)
        {
            CEsitoOperazione lEsito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito);
            try
            {
                Process lProcesso = new Process();
                lProcesso.StartInfo.FileName = pEseguibileConPath;
                lProcesso.StartInfo.Arguments = pArgomenti;
                lProcesso.StartInfo.CreateNoWindow = pCreateNoWindow;
                lProcesso.StartInfo.RedirectStandardOutput = pRedirectStdOutput;
                lProcesso.StartInfo.UseShellExecute = pUseShellExecute;
                lProcesso.StartInfo.WindowStyle = pVisibilità;
                // In debug mode the window style is forced to Normal whatever the caller passed.
                if (CIstanzaScraping.modalitaDebug) lProcesso.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                if (CIstanzaScraping.EsecuzioneDaVisualStudio) System.Diagnostics.Trace.WriteLine(lProcesso.StartInfo.FileName + " " + lProcesso.StartInfo.Arguments);
                lProcesso.Start();
                // Standard output is read to the end before waiting, so a child that fills the
                // pipe buffer cannot block WaitForExit.
                if (pRedirectStdOutput && !pUseShellExecute) lProcesso.StandardOutput.ReadToEnd();
                lProcesso.WaitForExit();
            }
            catch (Exception ex)
            {
                lEsito.AssegnaEsitoDaEccezione(ex);
            }
            return lEsito;
        }


        /// <summary>
        /// converte un file da Base64 a Stringa
        /// </summary>
        public static CEsitoOperazione ConvertiFileDaBase64AStringa(string pPercorsoFileDaConvertire)
        {
            CEsitoOperazione lEsito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "");
            try
            {
                byte[] lRisultato = System.Convert.FromBase64String(File.ReadAllText(pPercorsoFileDaConvertire));
                lEsito.datoAggiuntivo = lRisultato;
            }
            catch (Exception ex)
            {
                lEsito.AssegnaEsitoDaEccezione(ex);
            }

            return lEsito;

        }

        /// <summary>
        /// restituisce una data in formato datetime se è una data valida
        /// </summary>
        /// <param name="pStringa">testo da convertire</param>
        public static DateTime? String2DateTime(string pStringa)
        {
            if (String.IsNullOrEmpty(pStringa)) return null;
            // The current culture decides whether "01/02/2024" means day-month or month-day.
            if (!DateTime.TryParse(pStringa, out DateTime lDataValida)) {
                return null;
            } else {
                return lDataValida;
            }
        }
        /// <summary>
        /// restituisce una stringa di testo  data in caso di data valida
        /// </summary>
        public static string DateTime2String(DateTime? pDateTime)
        {
            if (pDateTime == null)
            {
                return "";
            }
            else
            {
                return pDateTime.Value.ToString("dd/MM/yyyy");
            }
        }
        /// <summary>
        /// apre "esplora risorse" mettendo il fuoco su un determinato file
        /// </summary>
        /// <param name="pMappap7msuXml">mappa il p7m su xml</param>
        public static void ApriEsploraRisorseSuFile(string pFileName, bool pMappap7msuXml = false)
        {
            try
            {
                string Estensione = Path.GetExtension(pFileName);
                bool ModificaEstensione = (Estensione.ToLower() == ".p7m".ToLower());

                if (File.Exists(pFileName))
                {
                    // The path is quoted so that spaces do not split the /select argument.
                    Process.Start("explorer.exe", "/select, " + "\"" + pFileName + "\"");
                }
                else
                {
                    // A missing .p7m is looked for as its .xml counterpart, only when the caller
                    // asks for it.
                    if (pMappap7msuXml && ModificaEstensione)
                    {
                        Process.Start("explorer.exe", "/select, " + "\"" + Path.ChangeExtension(pFileName, ".xml") + "\"");
                    }
                    else
                    {
                        CaronteMessageBox("Il file specificato non esiste."
                                                      , "File non trovato", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                }

            }
            catch (Exception ex)
            {
                CaronteMessageBox("Si è verificato un errore: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// apre un file in locale con l'applicativo associato sul pc
        /// </summary>
        /// <param name="pPercorsoFileDaAprire">percorso+file da aprire</param>
        public static void ApriFileConProgrammaAssociato(string pPercorsoFileDaAprire)
        {
            try
            {
                if (File.Exists(pPercorsoFileDaAprire))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = pPercorsoFileDaAprire,
                        UseShellExecute = true
                    });
                }
                else
                {
                    CaronteMessageBox("Il file:" +
                                  "                                                                  " + "\n" + "'" +
                                  pPercorsoFileDaAprire + "'" + "\n" + "\n" + "Non è stato trovato." + "\n"
                                                  , "File non trovato", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

            }
            catch (Exception ex)
            {
                CaronteMessageBox("Si è verificato un errore: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// apre una cartella comprensiva di relativo percorso con esplora risorse
        /// </summary>
        /// <param name="pCartella">cartella da aprire</param>
        public static void ApriCartellaExploraRisorse(string pCartella)
        {
            try
            {

                if (Directory.Exists(pCartella))
                {
                    string lArgomenti = "\"" + pCartella + "\"";
                    Process.Start("explorer.exe", lArgomenti);
                }
                else
                {
                    CaronteMessageBox("La cartella:" +
                                  "                                          " + "\n" + "'" +
                                  pCartella + "'" + "\n" + "\n" + "Non è stata trovata." + "\n"
                                                  , "File non trovato", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

            }
            catch (Exception ex)
            {
                CaronteMessageBox("Si è verificato un errore: " + ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// verifica l'esistenza di date sovrapposte tra due intervalli
        /// </summary>
        /// <param name="pDa1">data inizio intervallo 1</param>
        /// <param name="pA1">data fine intervallo 1</param>
        /// <param name="pDa2">data inizio intervallo 2</param>
        /// <param name="pA2">data fine intervallo 2</param>
        /// <returns>flag di esistenza</returns>
        public static bool DateIntervalliSovrapposti(DateTime pDa1, DateTime pA1, DateTime pDa2, DateTime pA2)
        {
            // Both ends are inclusive, so ranges that only share a boundary day count as
            // overlapping.
            if (pDa1 <= pA2 && pA1 >= pDa2)     // prima controllo la sovrapposizione di tutto il periodo
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// valuta se l'intervallo di date 1 è completamente compreso all'interno dell'intervallo di date 2
        /// </summary>
        public static bool IntervalloDateCompresoInEstremi(DateTime pDa1, DateTime pA1, DateTime pDa2, DateTime pA2)
        {
            // Range 1 must lie entirely within range 2, with both ends inclusive.
            return ((pDa1 >= pDa2) && (pDa1 <= pA2)) && ((pA1 >= pDa2) && (pA1 <= pA2));
        }

        public static double StringaToImporto(string pStringa)
        {
            // The parse uses the current culture, so "1,5" is read differently depending on the
            // system locale. On failure the user is warned and 0 comes back.
            if (double.TryParse(pStringa, out double Valore))
            {
                return Valore;
            }
            else
            {
                CaronteMessageBox("Errore durante la conversione da testo a importo per il testo " + pStringa, "Attenzione",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return 0;
            }
        }
        /// <summary>
        /// restituisce un importo con lo standard ITA
        /// </summary>
        /// <param name="numero">numero da convertire</param>
        public static String ConvertiImportoItaliano(double numero)
        {
            // "N2" follows the current culture. This swap assumes '.' is the decimal separator and
            // ',' the group separator: 1234.5 gives "1,234.50", then "1234.50". Under a culture
            // that already uses Italian separators, the decimal comma becomes a dot.
            String s = numero.ToString("N2");
            return s.Replace(".", "").Replace(",", ".");
        }
        /// <summary>
        /// converte un testo in importo decimale secondo la cultura italiana
        /// </summary>
        /// <param name="pTestoDecimal">testo decimale da convertire in formato ITA</param>
        public static decimal? ConvertiStringInDecimal(string pTestoDecimal)
        {
            if (String.IsNullOrEmpty(pTestoDecimal))
                return null;


            // Rimuove spazi iniziali e finali eventuali
            pTestoDecimal = pTestoDecimal.Trim();

            // Prova a convertire in decimal usando NumberStyles.Number + cultura italiana
            // in modo da ignorare eventuali simboli valuta/percentuale
            decimal valoreNumerico;
            // NumberStyles.Number allows signs, the thousands separator '.' and the decimal comma,
            // so "1.234,56" parses as 1234.56.
            if (decimal.TryParse(
                    pTestoDecimal,
                    NumberStyles.Number,
                    CultureInfo.GetCultureInfo("it-IT"),
                    out valoreNumerico))
            {
                return valoreNumerico;
            }

            return null;
        }

        /// <summary>
        /// riporta il testo compreso tra due stringhe
        /// </summary>
        /// <param name="keepStartEndText">se true nn toglie le stringhe dal testo finale</param>
        /// <returns>testo tra le stringhe {con/senza le stringhe} </returns>
        public static string SubstringBetween(string text, string start, string end, bool keepStartEndText = false)
        {
            // The text runs from the first start marker to the last end marker. A missing marker
            // gives -1, and Substring then returns the wrong text or throws.
            var indexOfStart = text.IndexOf(start);
            var indexOfEnd = text.LastIndexOf(end);
            if (keepStartEndText)
            {
                // Here both markers stay in the result. For text "a[b]c" with "[" and "]", this
                // returns "[b]".
                return text.Substring(indexOfStart, (indexOfEnd + end.Length) - indexOfStart);
            }
            else
            {
                return text.Substring(indexOfStart + start.Length, indexOfEnd - (indexOfStart + start.Length));
            }
        }
        /// <summary>
        /// Pulisce il testo "sporco" o non corretto per il nome di un file
        /// </summary>
        public static string CleanFileName(string fileName)
        {
            string invalidChars = new string(Path.GetInvalidFileNameChars())
                                 + new string(Path.GetInvalidPathChars());

            // Both invalid sets are stripped, so path separators such as '\' also disappear.
            foreach (char c in invalidChars)
            {
                fileName = fileName.Replace(c.ToString(), "");
            }

            return fileName;
        }
        /// <summary>
        /// form che consente di inserire un valore nuovo da assegnare a un controllo
        /// </summary>
        /// <param name="width">larghezza della form</param>
        /// <param name="heigth">altezza della form</param>
        /// <param name="titolo">titolo della form</param>
        public static DialogResult ShowInputDialog(ref string input, int width = 200,int heigth = 70, string titolo = "Name")
        {
            Size size = new Size(width,heigth);
            Form inputBox = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ClientSize = size,
                Text = titolo
            };

            System.Windows.Forms.TextBox textBox = new TextBox();
            textBox.Size = new Size(size.Width - 10, 23);
            textBox.Location = new Point(5, 5);
            textBox.Text = input;
            inputBox.Controls.Add(textBox);

            Button okButton = new Button();
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.Text = "&OK";
            // The buttons are right-aligned: OK sits 160 px from the right edge and Cancel 80 px,
            // each 75 px wide.
            okButton.Location = new Point(size.Width - 80 - 80, 39);
            inputBox.Controls.Add(okButton);

            Button cancelButton = new Button();
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.Text = "&Annulla";
            cancelButton.Location = new Point(size.Width - 80, 39);
            inputBox.Controls.Add(cancelButton);

            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;
            inputBox.StartPosition = FormStartPosition.CenterScreen;

            DialogResult result = inputBox.ShowDialog();
            // The text is copied back whether the user confirms or cancels, and the caller decides
            // using the result.
            input = textBox.Text;
            return result;
        }
        /// <summary>
        /// verifica se un file è modificabile 
        /// </summary>
        /// <param name="pNomeFile">file da verificare</param>
        public static bool IsFileLocked(string pNomeFile)
        {
            try
            {
                // A missing file counts as not locked.
                if (!File.Exists(pNomeFile)) return false;  // non esiste quindi ritorna false
                // Opening the file for reading fails with an IOException when another process
                // holds it exclusively.
                using (var stream = new StreamReader(pNomeFile))
                {
                    stream.Close();
                }
            }
            catch (System.IO.IOException)
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// torna il numero seriale del drive di windows
        /// </summary>
        /// <param name="pDriveLetter">lettera del disco</param>
        public static string GetVolumeSerialNumber(string pDriveLetter)
        {
            // Buffer to receive the information from the function GetVolumeInformation
            uint lpVolumeSerialNumber = 0;
            uint lpMaximumComponentLength = 0;
            uint lpFileSystemFlags = 0;
            StringBuilder lpVolumeNameBuffer = new StringBuilder(256);
            StringBuilder lpFileSystemNameBuffer = new StringBuilder(256);

            if (GetVolumeInformation(pDriveLetter + ":\\", lpVolumeNameBuffer, (uint)lpVolumeNameBuffer.Capacity, out lpVolumeSerialNumber, out lpMaximumComponentLength, out lpFileSystemFlags, lpFileSystemNameBuffer, (uint)lpFileSystemNameBuffer.Capacity))
            {
                // "X2" sets only a minimum width. Padding to 8 hex digits keeps the length fixed:
                // 0x1A2B becomes "00001A2B". On failure the result is "000000-1".
                return Txt_Fill(lpVolumeSerialNumber.ToString("X2"), "0", 8, true);
            }
            else
            {
                return Txt_Fill("-1", "0", 8, true);
            }

        }

        private static string Txt_Fill(string input, string fillChar, int totalLength, bool padLeft)
        {
            // Metodo equivalente a txt_Fill di VB6
            if (padLeft)
                return input.PadLeft(totalLength, fillChar[0]);
            else
                return input.PadRight(totalLength, fillChar[0]);
        }

        /// <summary>
        /// restituisce l'elenco dei ProcessorId dei processori presenti
        /// </summary>
        public static string GetCPUID()
        {
            string tempCPUID = "";
            ManagementClass MC = new ManagementClass("win32_processor");

            foreach (ManagementObject mo in MC.GetInstances())
            {
                // Each processor adds "_" plus its id, so the result starts with "_". A null
                // processorID throws.
                tempCPUID = tempCPUID + "_" + mo.Properties["processorID"].Value.ToString();
            }

            return tempCPUID;
        }
        /// <summary>
        /// riporta il sistema operativo utilizzato
        /// </summary>
        public static string getSistemaOperativo()
        {
            return $"{Environment.OSVersion.VersionString} - {Environment.OSVersion.Platform}";
        }

        ///<summary>
        /// <para>creazione di una chiave attraverso il nome univoco computer del pc + numero seriale del c: + CPUID</para>
        ///</summary>
        /// <param name="pRefresh">nn utilizza cache</param>
        public static string GetChiaveUnivocaMacchina(bool pRefresh = false)
        {
            // The key is built once and cached for the process, unless a refresh is requested.
            if (pRefresh || mChiaveUnivocaMacchina == "")
            {
                mChiaveUnivocaMacchina = Environment.MachineName;
                mChiaveUnivocaMacchina = mChiaveUnivocaMacchina + "_" + GetVolumeSerialNumber("C");
                mChiaveUnivocaMacchina = mChiaveUnivocaMacchina + "_" + GetCPUID();
            }
            return mChiaveUnivocaMacchina;
        }
        /// <summary>
        /// chiave univoca della macchina memorizzata in cache
        /// </summary>
        private static string mChiaveUnivocaMacchina = "";
        public static string GetFunzioneChiamante([System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            // CallerMemberName fills the name at compile time. The fallback applies only if null
            // is passed explicitly.
            return caller ?? "Non definito";
        }


        /// <summary>
        /// suddivide il testo in righe di lunghezza massima x visualizzazione in caso di righe unici di testo massiccio
        /// </summary>
        /// <param name="pSeparatore">separatore:" " o ";".."</param>
        public static string SuddividiInParole(string pTesto, int pLunghezzaMassimaRiga, string pSeparatore = " ")
        {


            StringBuilder sb = new StringBuilder();

            string[] parole = pTesto.Split(new string[] { pSeparatore }, StringSplitOptions.None);
            int lunghezzaCorrente = 0;

            foreach (string parola in parole)
            {
                // The +1 counts the space added after each word. The first line can start empty
                // when the first word alone is too long.
                if (lunghezzaCorrente + parola.Length + 1 > pLunghezzaMassimaRiga)
                {
                    sb.AppendLine(); // Aggiunge una nuova riga
                    lunghezzaCorrente = 0;
                }

                sb.Append(parola);
                // A space is always appended, even when the separator was ';', and the result ends
                // with a trailing space.
                sb.Append(' '); // Aggiunge uno spazio dopo ogni parola
                lunghezzaCorrente += parola.Length + 1;
            }
            return sb.ToString();
        }

        /// <summary>
        /// supporto per OCR non univoche
        /// </summary>
        /// <param name="input">testo x generare l'HASH</param>
        /// <param name="lunghezzaMassima">lungheza massima dell'output</param>
        public static string GeneraHashID(string input, int lunghezzaMassima)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(input);
                byte[] hash = sha256.ComputeHash(bytes);

                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }

                // Hex output is 64 characters long, and larger limits are clamped to that.
                return sb.ToString().Substring(0, Math.Min(lunghezzaMassima, sb.Length));
            }
        }
        /// <summary>
        /// Genera un HASH di lunghezza massima = maxCifre
        /// </summary>
        public static BigInteger GeneraHashNumerico(string input, int maxCifre)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(input);
                byte[] hash = sha256.ComputeHash(bytes);

                // Converti in BigInteger (positivo)
                var value = new BigInteger(hash);
                value = BigInteger.Abs(value);

                // Limita a maxCifre
                string valoreStr = value.ToString();
                // Truncation keeps the leading digits, so the result has at most maxCifre digits.
                if (valoreStr.Length > maxCifre)
                    valoreStr = valoreStr.Substring(0, maxCifre);

                return BigInteger.Parse(valoreStr);
            }
        }
        /// <summary>
        /// FUNZIONE: ESTRAZIONE COORDINATE BANCARIE (ABI/CAB/CC) DAL CODICE IBAN
        /// </summary>
        public static CEsitoOperazione<CCoordinateBancarie> EstraiCoordinateDaIban(string iban)
        {
            try
            {
                // Rimuovi spazi bianchi e trasforma in maiuscolo
                iban = iban.Replace(" ", "").ToUpperInvariant();

                // Verifica che l'IBAN abbia la lunghezza corretta
                if (iban.Length != 27 || !iban.StartsWith("IT"))
                    throw new ArgumentException("IBAN non valido");

                // Ritorno le info
                return new CEsitoOperazione<CCoordinateBancarie>(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "")
                {
                    datoAggiuntivo = new CCoordinateBancarie()
                    {
                        Abi = iban.Substring(5, 5), // ABI è dal 6° al 10° carattere
                        Cab = iban.Substring(10, 5), // CAB è dall'11° al 15° carattere
                        Conto = iban.Substring(15, 12) // Numero di conto è dal 16° in poi
                    }
                };
            }
            catch (Exception ex)
            {
                // Errore imprevisto
                return new CEsitoOperazione<CCoordinateBancarie>(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Errore imprevisto in {GetFunzioneChiamante()} Dettaglio errore: {ex}");
            }
        }
        /// <summary>
        /// trova il file all'interno di una directory che risulti il più recente rispetto a un pattern dato in input
        /// esempio trova il p7m più recente data una certa data (downloaderNotifiche {se > 1 file con lo stesso composito nome})
        /// </summary>
        /// <param name="pCartella">path della condivisione su cui effettuare la ricerca</param>
        /// <param name="pNomeFileBase">pattern del nome file da cercare</param>
        /// <param name="filtroData">se non null verifica p7m composito con altra data</param>
        public static CEsitoOperazione<string> TrovaFilePiuRecente(string pCartella, string pNomeFileBase, string pEstensione, DateTime? filtroData = null)
        {
            CEsitoOperazione<string> lEsito = new CEsitoOperazione<string>
            {
                esito = EsitoOperazioneEnum.ok,
                descrizione = "Trova file più recente"
            };

            try
            {

                //estraggo in caso il nome del file dall'estensione (ad es. se pNomeFileBase = "DomCaseAbit.p7m" lo trasformo in "DomCaseAbit"
                pNomeFileBase = Path.GetFileNameWithoutExtension(pNomeFileBase);

                // The pattern "base*.ext" also matches longer names that begin with the base, for
                // example "base_copia.ext".
                string[] files = Directory.GetFiles(pCartella, pNomeFileBase + "*." + pEstensione);

                if (files.Length == 0)
                {
                    lEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Nessun file trovato");
                    return lEsito;
                }

                List<FileInfo> fileInfoList = files
                        .Select(file => new FileInfo(file))
                        .Where(fileInfo => filtroData == null || fileInfo.LastWriteTime.Date == ((DateTime)filtroData).Date)
                        .ToList();

                if (fileInfoList.Count == 0)
                {
                    lEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Nessun file trovato con la data {filtroData?.ToString("dd/MM/yyyy")}");
                    return lEsito;
                }

                // The most recent write time wins. Ties follow the order returned by GetFiles.
                FileInfo lFile = fileInfoList.OrderByDescending(fileInfo => fileInfo.LastWriteTime).FirstOrDefault();
                if (lFile == null || string.IsNullOrEmpty(lFile?.FullName))
                {
                    lEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Nessun file trovato");
                    return lEsito;
                }

                lEsito.datoAggiuntivo = lFile?.FullName;
                return lEsito;

            }
            catch (Exception ex)
            {
                return new CEsitoOperazione<string>(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Errore imprevisto in {GetFunzioneChiamante()} Dettaglio errore: {ex}");
            }
        }
        /// <summary>
        /// legge il contenuto nel primo file dentro il una cartella compresso in zip
        /// </summary>
        /// <param name="pPercorsoFileZip">percorso assoluto del file zip</param>
        /// <returns>contenuto del file</returns>
        public static CEsitoOperazione<byte[]> LeggiContenutoPrimoFileDaZip(string pPercorsoFileZip)
        {
            var lEsito = new CEsitoOperazione<byte[]>(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito);

            try
            {
                using (var zip = System.IO.Compression.ZipFile.OpenRead(pPercorsoFileZip))
                {
                    // The first entry in the zip directory is read, and it may be a folder entry
                    // with no content.
                    var primoFile = zip.Entries.FirstOrDefault();

                    if (primoFile == null)
                    {
                        lEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Il file zip non contiene alcun file.");
                        return lEsito;
                    }

                    using (var stream = primoFile.Open())
                    using (var memStream = new MemoryStream())
                    {
                        stream.CopyTo(memStream);
                        lEsito.datoAggiuntivo = memStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                return new CEsitoOperazione<byte[]>(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, $"Errore imprevisto in {GetFunzioneChiamante()} Dettaglio errore: {ex}");
            }

            return lEsito;
        }


        /// <summary>
        /// Sanitizza un nome file: rimuove caratteri non validi e accenti, restituisce "nome_non_valido" se il risultato è vuoto.
        /// </summary>
        /// <param name="input">Stringa da sanitizzare.</param>
        /// <param name="sostituto">Stringa da usare al posto dei caratteri non validi (default "_").</param>
        /// <returns>Nome file sicuro e non vuoto.</returns>
        public static string SanitizzaNomeFile(string input, string sostituto = "_")
        {
            if (string.IsNullOrWhiteSpace(input))
                return "nome_non_valido";

            // Trim degli spazi
            input = input.Trim();

            // Rimuove accenti con NormalizationForm.FormD
            string testoSenzaAccenti = RimuoviAccenti(input);

            // Escape per regex di caratteri non validi
            string invalidChars = "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + @"]";
            string resultado = Regex.Replace(testoSenzaAccenti, invalidChars, sostituto);

            // Sanitizza molteplici sostituti consecutivi
            resultado = Regex.Replace(resultado, Regex.Escape(sostituto) + @"+", sostituto);

            // Rimuove sostituti iniziali e finali
            resultado = resultado.Trim(sostituto.ToCharArray());

            // Se ancora vuoto, restituisce valore predefinito
            return string.IsNullOrWhiteSpace(resultado) ? "nome_non_valido" : resultado;
        }

        /// <summary>
        /// Rimuove gli accenti da una stringa (FormD + filtro NonSpacingMark).
        /// </summary>
        private static string RimuoviAccenti(string testo)
        {
            if (string.IsNullOrEmpty(testo))
                return testo;

            // FormD splits accented letters into a base letter plus combining marks. Dropping the
            // marks turns "è" into "e".
            string normalized = testo.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (var ch in normalized)
            {
                var category = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (category != UnicodeCategory.NonSpacingMark)
                    sb.Append(ch);
            }

            // Ricostruisce la stringa normalizzata FormC
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// scrive sul dispositivo content sotto forma di stringa o sotto forma di array di byte
        /// </summary>
        /// <param name="contenuto">deve essere una stringa o un array di byte</param>
        public static CEsitoOperazione ScriviFileSuDisco(string percorsoFile, object contenuto)
        {
            var lEsito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Scrivi file " + percorsoFile);
            try
            {
                // Crea la cartella se non esiste
                var dir = Path.GetDirectoryName(percorsoFile);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // Determina il tipo
                if (contenuto is string stringaDati)
                    File.WriteAllText(percorsoFile, stringaDati);
                else if (contenuto is byte[] byteDati)
                    File.WriteAllBytes(percorsoFile, byteDati);
                else
                {
                    lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Tipo di contenuto non supportato. Usa string o byte[]."));
                    return lEsito;
                }

            }
            catch (Exception ex)
            {
                lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore durante la scrittura del file '" + percorsoFile + "': " + ex.Message));
            }

            return lEsito;
        }

        /// <summary>
        /// Legge tutto il testo da un file .txt con gestione degli errori.
        /// </summary>
        /// <param name="percorsoFile">Percorso completo del file.</param>
        /// <returns>Esito con contenuto testuale come datoAggiuntivo.</returns>
        public static CEsitoOperazione<string> GetTestoDelFile(string percorsoFile)
        {
            var lEsito = new CEsitoOperazione<string>(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Get testo del file '" + percorsoFile + "'");
            try
            {
                if (!File.Exists(percorsoFile))
                {
                    lEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Il file '" + percorsoFile + "' non esiste");
                    return lEsito;
                }

                lEsito.datoAggiuntivo = File.ReadAllText(percorsoFile);
            }
            catch (Exception ex)
            {
                lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore imprevisto in GetTestoDelFile : " + ex.Message));
            }

            return lEsito;
        }

        /// <summary>
        /// serve per convertire una dimensione (espressa in bytes) in MB - KB
        /// </summary>
        public static string BytesToReadableSize(ulong bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB", "PB" };
            double len = (double)bytes;
            // Each step divides by 1024 until the value is below 1024 or reaches PB. For example,
            // 1536 bytes gives "1.5 KB".
            int order = 0;

            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            return $"{len:0.##} {sizes[order]}";
        }


        /// <summary>
        /// ritorna lo spazio disponbile
        /// </summary>
        public static CEsitoOperazione<CSpazioLiberoResult> SpazioDisponibileCondivisione(string pPathCondivisione)
        {
            var lEsito = new CEsitoOperazione<CSpazioLiberoResult>(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Get spazio disponibile su '" + pPathCondivisione + "'");
            try
            {
                if (string.IsNullOrEmpty(pPathCondivisione))
                {
                    lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Il percorso della condivisione è vuoto."));
                    return lEsito;
                }

                // chiamata alla API
                if (CNetworkShareInfo.GetDiskFreeSpaceEx(pPathCondivisione.TrimEnd('\\') + "\\",
                    out ulong spazioLiberoUtente,
                    out ulong spazioTotale,
                    out ulong spazioLibero))
                {
                    lEsito.datoAggiuntivo = new CSpazioLiberoResult()
                    {
                        lpSpazioLiberoUtente = spazioLiberoUtente,
                        lpSpazioLibero = spazioLibero,
                        lpSpazioTotale = spazioTotale
                    };
                }
                else
                {
                    // This works because the import declares SetLastError = true.
                    int lerrore = Marshal.GetLastWin32Error();
                    lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Errore nel calcolo dello spazio: {lerrore}"));
                    return lEsito;
                }
            }
            catch (Win32Exception ex)
            {
                lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore nell'ottenere lo spazio: " + ex.Message));
            }
            catch (Exception ex)
            {
                lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore imprevisto in SpazioDisponibileCondivisione : " + ex.Message));
            }
            return lEsito;
        }

        /// <summary>
        /// ritorna il path di una cartella nota di windows (Vista e compatibili)
        /// </summary>
        private static string GetKnownFolderPath(Guid knownFolderId)
        {
            IntPtr pszPath = IntPtr.Zero;
            // The returned string is allocated by COM and must be freed with FreeCoTaskMem once
            // copied.
            int hr = SHGetKnownFolderPath(knownFolderId, 0, IntPtr.Zero, out pszPath);
            if (hr >= 0)
            {
                string path = Marshal.PtrToStringUni(pszPath);
                Marshal.FreeCoTaskMem(pszPath);
                return path;
            }
            else
                throw new ExternalException("Impossibile ottenere la cartella Download", hr);
        }

        /// <summary>
        /// ritorna il path della cartella Download di windows
        /// </summary>
        public static CEsitoOperazione<string> GetCartellaDownloadWindows()
        {
            var lEsito = new CEsitoOperazione<string>(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Get cartella download di windows");
            try
            {
                Guid KnownFolderDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

                lEsito.datoAggiuntivo = GetKnownFolderPath(KnownFolderDownloads);
            }
            catch (Exception ex)
            {
                lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore imprevisto in GetCartellaDownloadWindows : " + ex.Message));
            }

            return lEsito;
        }

        /// <summary>
        /// permette di decomprimere un archivio zip in una cartella specifica
        /// </summary>
        /// <param name="percorsoZip">percorso del file zip</param>
        /// <param name="cartellaDestinazione">cartella di destinazione</param>
        /// <returns>esito vuoto se ok, altrimenti messaggio descrittivo</returns>
        public static CEsitoOperazione DecomprimiZipInCartella(string percorsoZip, string cartellaDestinazione)
        {
            var lEsito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Decompressione file zip '" + percorsoZip + "' in '" + cartellaDestinazione + "'");

            try
            {
                // verifico che il file esista
                if (!File.Exists(percorsoZip))
                {
                    lEsito.AssegnaEsito(EsitoOperazioneEnum.errore, TipoErroreEnum.nonDefinito, "Il file zip '" + percorsoZip + "' non esiste.");
                    return lEsito;
                }

                // creo la cartella di destinazione se non c'è
                if (!Directory.Exists(cartellaDestinazione))
                {
                    Directory.CreateDirectory(cartellaDestinazione);
                }

                // decomprimo
                System.IO.Compression.ZipFile.ExtractToDirectory(percorsoZip, cartellaDestinazione);
                lEsito.datoAggiuntivo = cartellaDestinazione;

            }
            catch (Exception ex)
            {
                lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore durante la decompressione: " + ex.Message));
            }

            return lEsito;
        }

        /// <summary>
        /// permette di aggiungere l'elenco dei file forniti da parametro nell file zip fornito come parametro
        /// </summary>
        /// <param name="percorsoZip">percorso del file zip</param>
        /// <param name="fileDaAggiungere">elenco dei file da aggiungere o aggiornare nel file zip</param>
        /// <returns>esito vuoto se ok, altrimenti messaggio descrittivo</returns>
        public static CEsitoOperazione AggiungiFileAArchivioZip(string percorsoZip, params string[] fileDaAggiungere)
        {
            var lEsito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Aggiunta file a zip '" + percorsoZip + "'");

            try
            {
                // cartella di destinazione dello zip
                var cartellaDestinazione = Path.GetDirectoryName(percorsoZip);

                // creo la cartella di destinazione se non c'è
                if (!string.IsNullOrEmpty(cartellaDestinazione) && !Directory.Exists(cartellaDestinazione))
                {
                    Directory.CreateDirectory(cartellaDestinazione);
                }

                // Se lo zip esiste lo apro in modalità update, altrimenti lo creo
                bool esiste = File.Exists(percorsoZip);
                var modalita = esiste ? System.IO.Compression.ZipArchiveMode.Update : System.IO.Compression.ZipArchiveMode.Create;

                using (var zip = System.IO.Compression.ZipFile.Open(percorsoZip, modalita))
                {
                    foreach (var file in fileDaAggiungere)
                    {
                        if (!File.Exists(file))
                        {
                            lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Il file '" + file + "' non esiste."));
                            // A missing file is recorded as a sub-result while the others are
                            // still added.
                            continue;
                        }

                        // Only the file name is kept, so two files with the same name from
                        // different folders overwrite each other.
                        var nomeInZip = Path.GetFileName(file);

                        // Se esiste già nello zip → sovrascrivi
                        if (esiste)
                        {
                            var entry = zip.GetEntry(nomeInZip);
                            if (entry != null)
                            {
                                entry.Delete(); // la rimuovo prima di riaggiungere
                            }
                        }

                        // Aggiungo il file
                        zip.CreateEntryFromFile(file, nomeInZip);
                    }
                }

            }
            catch (Exception ex)
            {
                lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore durante la creazione/aggiornamento dello zip: " + ex.Message));
            }

            return lEsito;
        }

        /// <summary>
        /// elimina una cartella compreso di sottocartelle e file contenuti nella cartella e nelle sottocartelle
        /// </summary>
        /// <param name="percorsoCartella">path fisico completo della cartella da eliminare</param>
        public static CEsitoOperazione EliminaCartellaETuttoIlContenuto(string percorsoCartella,bool pErroreSeNonEsiste = false)
        {
            var lEsito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Eliminazione ricorsiva della cartella '" + percorsoCartella + "'");

            try
            {
                if (!Directory.Exists(percorsoCartella))
                {
                    lEsito.AssegnaEsito((pErroreSeNonEsiste ? EsitoOperazioneEnum.errore : EsitoOperazioneEnum.avviso), TipoErroreEnum.nonDefinito, "La cartella '" + percorsoCartella + "' non esiste.");
                    return lEsito;
                }

                Directory.Delete(percorsoCartella, true);  // true = ricorsivo cioè con alberatura e file-cartelle comprese

            }
            catch (Exception ex)
            {
                lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore durante l'eliminazione: " + ex.Message));
            }

            return lEsito;
        }

        /// <summary>
        /// elimina un singolo file dalla destinazione
        /// </summary>
        /// <param name="percorsoFile">file da eliminare</param>
        /// <returns>esitp dell'operazione</returns>
        public static CEsitoOperazione EliminaFile(string percorsoFile, bool pErroreSeNonEsiste = false)
        {
            var lEsito = new CEsitoOperazione(EsitoOperazioneEnum.ok, TipoErroreEnum.nonDefinito, "Eliminazione file '" + percorsoFile + "'");

            try
            {
                if (!File.Exists(percorsoFile))
                {
                    lEsito.AssegnaEsito((pErroreSeNonEsiste ? EsitoOperazioneEnum.errore : EsitoOperazioneEnum.avviso), TipoErroreEnum.nonDefinito, "Il file '" + percorsoFile + "' non esiste.");
                    return lEsito;
                }

                File.Delete(percorsoFile);

            }
            catch (Exception ex)
            {
                lEsito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, "Errore durante l'eliminazione: " + ex.Message));
            }

            return lEsito;
        }
        /// <summary>
        /// ritorna una data da una stringa in formato ITA (gg/mm/aaaa)
        /// </summary>
        public static DateTime? ConvertiStringInDateTime(string dataItaliana)
        {

            if (string.IsNullOrWhiteSpace(dataItaliana))
                return null;

            // Prova a parsare la data usando il formato italiano.
            if (DateTime.TryParseExact(dataItaliana, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// data formato inglese da convertire in DateTime
        /// </summary>
        /// <param name="dataEng">yyyy-mm-dd</param>
        public static DateTime? ConvertiStringInDateTimeFormatoInglese(string dataEng)
        {
            if (string.IsNullOrWhiteSpace(dataEng))
                return null;

            // Prova a parsare la data usando il formato inglese.
            if (DateTime.TryParseExact(dataEng, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// ritorna una stringa con formattazione in "rosso" e "Carattere bold" da utilizzare su Gecoaggiorna Upload e Whatsapp HTML per visualizzare errori e stringa Base
        /// in rosso
        /// </summary>
        /// <returns>stringa di testo da visualizzare come rosso</returns>
        public static string TestoHtmlErrore(string pTesto)
        {
            return "<b><span style=\"color:red;\">" + pTesto + "</span></b>";
        }
        /// <summary>
        /// come visualizzare le note o avvertenze
        /// </summary>
        /// <returns>stringa di avvertenza/nota</returns>
        public static string TestoHtmlAvviso(string pTesto)
        {
            return "<b><span style=\"color:purple;\">" + pTesto + "</span></b>";
        }
        /// <summary>
        /// testo in gfrassetto
        /// </summary>
        /// <returns>testo in grassetto</returns>
        public static string TestoHtmlGrassetto(string pTesto)
        {
            return "<b>" + pTesto + "</b>";
        }

        /// <summary>
        /// Divide una stringa multi-valore (es. RichTextBox) in un elenco di righe trimmate.
        /// Se expectedCount > 0 completa o taglia l'array per avere sempre quella quantità di elementi.
        /// </summary>
        public static string[] SplitMultiValue(string valore, char separatore = '§', int expectedCount = 0)
        {
            if (string.IsNullOrWhiteSpace(valore))
            {
                return expectedCount > 0 ? Enumerable.Repeat(string.Empty, expectedCount).ToArray() : Array.Empty<string>();
            }

            var list = valore.Split(separatore).Select(s => s.Trim()).ToList();
            if (expectedCount > 0)
            {
                while (list.Count < expectedCount) list.Add(string.Empty);
                if (list.Count > expectedCount) list = list.Take(expectedCount).ToList();
            }
            return list.ToArray();
        }

        /// <summary>
        /// Effettua un trim rispettando i casi di stringhe nulle o con solo spazi
        /// </summary>
        /// <param name="pTesto">stringa da trmmare</param>
        public static string TrimEx(string pTesto)
        {
            if (string.IsNullOrWhiteSpace(pTesto)) return string.Empty;
            return pTesto.Trim();
        }

        /// <summary>
        /// possibili errori nel raggiungere una cartella
        /// </summary>
        public enum ErroreCartellaDownloadEnum : int
        {
            nessunErrore = 0,
            noConnessoRete = 10,
            noDirittiScrittura = 20,
            percorsoInesistente = 30,
        }
    }
}
