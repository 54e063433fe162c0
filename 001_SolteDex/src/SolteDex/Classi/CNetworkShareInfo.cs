using System.Runtime.InteropServices;

namespace SolteDex.Classi
{
    /// <summary>
    /// serve per ottenere informazioni sullo spazio disponibile di un disco o di una condivisione di rete
    /// </summary>
    internal class CNetworkShareInfo
    {
        /// <summary>
        /// lpDirectoryName: directory su un disco, può essere un percorso UNC (es. \\MyServer\MyShare\, con il backslash finale).
        /// lpFreeBytesAvailable: byte liberi disponibili per l'utente del thread chiamante.
        /// lpTotalNumberOfBytes: byte totali a cui l'utente può accedere.
        /// lpTotalNumberOfFreeBytes: byte liberi totali sul disco.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetDiskFreeSpaceEx(
                           string lpDirectoryName,
                           out ulong lpFreeBytesAvailable,
                           out ulong lpTotalNumberOfBytes,
                           out ulong lpTotalNumberOfFreeBytes);
    }
}
