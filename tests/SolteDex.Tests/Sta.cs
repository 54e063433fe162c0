using System;
using System.Threading;

namespace SolteDex.Tests
{
    /// <summary>
    /// Runs a piece of test code on a new STA thread (needed by Windows Forms) and rethrows its failure.
    /// </summary>
    internal static class Sta
    {
        public static void Esegui(Action pAzione)
        {
            Exception errore = null;
            var thread = new Thread(() =>
            {
                try { pAzione(); }
                catch (Exception ex) { errore = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (errore != null)
            {
                throw new Exception("Errore sul thread STA: " + errore.Message, errore);
            }
        }
    }
}
