using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SolteDex.Tests
{
    /// <summary>
    /// Runs a piece of test code on the one STA thread of the tests (needed by Windows Forms) and
    /// rethrows its failure. One thread, as a host's single UI thread: under Mono the
    /// WindowsFormsSynchronizationContext posts every continuation to the thread that created the
    /// first control, so awaits on any later UI thread would never resume.
    /// </summary>
    internal static class Sta
    {
        private static readonly BlockingCollection<Action> _coda = new BlockingCollection<Action>();
        private static readonly Lazy<Thread> _thread = new Lazy<Thread>(() =>
        {
            var thread = new Thread(() => { foreach (Action azione in _coda.GetConsumingEnumerable()) azione(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        });

        public static void Esegui(Action pAzione)
        {
            Exception errore = null;
            var fatto = new ManualResetEventSlim();
            _ = _thread.Value;
            _coda.Add(() =>
            {
                try { pAzione(); }
                catch (Exception ex) { errore = ex; }
                finally { fatto.Set(); }
            });
            fatto.Wait();
            if (errore != null)
            {
                throw new Exception("Errore sul thread STA: " + errore.Message, errore);
            }
        }
    }
}
