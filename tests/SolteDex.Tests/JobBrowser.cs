using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// The operation lock of CGestoreBrowser and the CIstanzaScraping settings are static: jobs of
// different test classes must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolteDex.Tests
{
    /// <summary>
    /// Runs browser jobs as a host does: a FrmEdge on an STA thread, whose message loop is pumped
    /// while a job runs, so that the browser's events and the awaited continuations get through.
    /// </summary>
    internal static class JobBrowser
    {
        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext posts every callback to a control made on the
        /// first thread of the process that made a control, so on any other thread the awaited
        /// continuations would never run; here the form's thread gets a context that posts to the
        /// form itself, as .NET's does.
        /// </summary>
        public static void ConForm(Action<FrmEdge> pAzione)
        {
            Sta.Esegui(() =>
            {
                bool autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
                WindowsFormsSynchronizationContext.AutoInstall = false;
                try
                {
                    using (var form = new FrmEdge())
                    {
                        IntPtr handle = form.Handle;
                        SynchronizationContext.SetSynchronizationContext(new ContestoForm(form));
                        pAzione(form);
                    }
                }
                finally
                {
                    WindowsFormsSynchronizationContext.AutoInstall = autoInstall;
                }
            });
        }

        private sealed class ContestoForm : SynchronizationContext
        {
            private readonly Control _form;

            public ContestoForm(Control pForm)
            {
                _form = pForm;
            }

            /// <summary>
            /// Once the form is gone, what a job left running still posts is dropped.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    if (!_form.IsDisposed && _form.IsHandleCreated)
                    {
                        _form.BeginInvoke(d, state);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                _form.Invoke(d, state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        /// <summary>
        /// Awaits the task on the form's thread by pumping its messages; a job still running
        /// after pSecondiMassimi fails the test instead of hanging it.
        /// </summary>
        public static T Attendi<T>(Task<T> pTask, int pSecondiMassimi = 60)
        {
            DateTime limite = DateTime.Now.AddSeconds(pSecondiMassimi);
            while (!pTask.IsCompleted)
            {
                if (DateTime.Now > limite)
                {
                    throw new TimeoutException("Il lavoro non è terminato entro " + pSecondiMassimi + " s");
                }
                Application.DoEvents();
                Thread.Sleep(1);
            }
            return pTask.Result;
        }

        /// <summary>
        /// Pumps the messages for a while: lets a job left running by a Sync method that has
        /// returned (cancellation) reach its end before the form goes away.
        /// </summary>
        public static void Pompa(int pMillisecondi)
        {
            DateTime limite = DateTime.Now.AddMilliseconds(pMillisecondi);
            while (DateTime.Now < limite)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// A token source cancelled after pSecondi, as a caller's Cancel button would be.
        /// </summary>
        public static CancellationTokenSource AnnullaDopo(double pSecondi)
        {
            return new CancellationTokenSource(TimeSpan.FromSeconds(pSecondi));
        }
    }
}
