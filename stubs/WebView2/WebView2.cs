// Stand-in for the WebView2 browser runtime (package Microsoft.Web.WebView2): the real runtime's
// loader is a Windows DLL and cannot load here. Used by the build on non-Windows machines; a
// Windows build keeps the real package. It loads no page: see CoreWebView2.cs.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private Task _inizializzazione;
        private Uri _source;

        public bool AllowExternalDrop { get; set; } = true;
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; } = Color.White;
        public double ZoomFactor { get; set; } = 1.0;

        /// <summary>
        /// Null until EnsureCoreWebView2Async has completed.
        /// </summary>
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        /// <summary>
        /// As the real control: the set value is kept at once; setting it before initialisation
        /// starts the initialisation and navigates when it completes; the same URL again does not
        /// navigate. After a navigation commits it holds the URL of the core.
        /// </summary>
        public Uri Source
        {
            get { return _source; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(Source));
                if (!value.IsAbsoluteUri)
                    throw new ArgumentException("Source: URI non assoluto", nameof(Source));
                if (CoreWebView2 != null && (_source == null || _source.AbsoluteUri != value.AbsoluteUri))
                    CoreWebView2.Navigate(value.AbsoluteUri);
                _source = value;
                if (CoreWebView2 == null)
                    EnsureCoreWebView2Async(null);
            }
        }

        /// <summary>
        /// Idempotent: every call returns the same initialisation. It completes asynchronously
        /// (posted to the caller's SynchronizationContext), as the real one does.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (_inizializzazione == null)
                _inizializzazione = Inizializza(environment);
            return _inizializzazione;
        }

        private async Task Inizializza(CoreWebView2Environment environment)
        {
            if (environment == null)
                environment = await CoreWebView2Environment.CreateAsync();
            await Task.Yield();
            CoreWebView2 core = new CoreWebView2(environment);
            core.NavigationStarting += (s, e) => NavigationStarting?.Invoke(this, e);
            core.SourceChanged += (s, e) =>
            {
                _source = new Uri(core.Source);
                SourceChanged?.Invoke(this, e);
            };
            core.NavigationCompleted += (s, e) => NavigationCompleted?.Invoke(this, e);
            CoreWebView2 = core;
            if (_source != null)
                core.Navigate(_source.AbsoluteUri);
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            return CoreInizializzato().ExecuteScriptAsync(script);
        }

        public bool CanGoBack => CoreWebView2 != null && CoreWebView2.CanGoBack;
        public bool CanGoForward => CoreWebView2 != null && CoreWebView2.CanGoForward;
        public void GoBack() { CoreWebView2?.GoBack(); }
        public void GoForward() { CoreWebView2?.GoForward(); }
        public void Reload() { CoreInizializzato().Reload(); }

        private CoreWebView2 CoreInizializzato()
        {
            if (CoreWebView2 == null)
                throw new InvalidOperationException("CoreWebView2 non inizializzato");
            return CoreWebView2;
        }
    }
}
