// Stand-in for the WebView2 browser runtime (package Microsoft.Web.WebView2): the real runtime's
// loader is a Windows DLL and cannot load here. Used by the build on non-Windows machines; a
// Windows build keeps the real package. Environment, settings, cookies, event arguments and
// enums, with only the members the callers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        /// <summary>
        /// The version is a fixed text, where the real environment reports the version number of
        /// the installed runtime.
        /// </summary>
        private const string VersioneStandIn = "0.0.0.0 stand-in";

        internal CoreWebView2Environment() { }

        public string BrowserVersionString => VersioneStandIn;

        /// <summary>
        /// The folders and options are not used: the stand-in keeps nothing on disk.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            return CoreWebView2.Risposta(new CoreWebView2Environment());
        }

        /// <summary>
        /// The stand-in counts as an installed runtime, so it gives its own version.
        /// </summary>
        public static string GetAvailableBrowserVersionString()
        {
            return VersioneStandIn;
        }
    }

    public class CoreWebView2EnvironmentOptions { }

    public class CoreWebView2CreationProperties { }

    public class CoreWebView2PrintSettings
    {
        internal CoreWebView2PrintSettings() { }
    }

    public class CoreWebView2Settings
    {
        internal CoreWebView2Settings() { }

        public bool IsStatusBarEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsScriptEnabled { get; set; } = true;
    }

    /// <summary>
    /// No page is loaded, so no cookie is ever set: the store stays empty.
    /// </summary>
    public class CoreWebView2CookieManager
    {
        internal CoreWebView2CookieManager() { }

        public Task<List<CoreWebView2Cookie>> GetCookiesAsync(string uri)
        {
            return CoreWebView2.Risposta(new List<CoreWebView2Cookie>());
        }

        public void DeleteAllCookies() { }
    }

    public class CoreWebView2Cookie
    {
        internal CoreWebView2Cookie() { }

        public string Name { get; internal set; }
        public string Value { get; internal set; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs() { }
    }

    public class CoreWebView2SourceChangedEventArgs : EventArgs
    {
        internal CoreWebView2SourceChangedEventArgs() { }
    }

    public class CoreWebView2DOMContentLoadedEventArgs : EventArgs
    {
        internal CoreWebView2DOMContentLoadedEventArgs() { }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus webErrorStatus)
        {
            IsSuccess = isSuccess;
            WebErrorStatus = webErrorStatus;
        }

        public bool IsSuccess { get; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string _messaggio;

        internal CoreWebView2WebMessageReceivedEventArgs(string messaggio)
        {
            _messaggio = messaggio;
        }

        public string TryGetWebMessageAsString()
        {
            return _messaggio;
        }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        internal CoreWebView2NewWindowRequestedEventArgs() { }

        public string Uri { get; internal set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2DownloadStartingEventArgs : EventArgs
    {
        internal CoreWebView2DownloadStartingEventArgs() { }

        public CoreWebView2DownloadOperation DownloadOperation { get; internal set; }
        public string ResultFilePath { get; set; }
        public bool Handled { get; set; }

        public CoreWebView2Deferral GetDeferral()
        {
            return new CoreWebView2Deferral();
        }
    }

    public class CoreWebView2Deferral : IDisposable
    {
        internal CoreWebView2Deferral() { }

        public void Dispose() { }
    }

    public class CoreWebView2DownloadOperation
    {
        internal CoreWebView2DownloadOperation() { }

        public event EventHandler<object> StateChanged;
        public CoreWebView2DownloadState State { get; internal set; }
        public CoreWebView2DownloadInterruptReason InterruptReason { get; internal set; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceRequestedEventArgs() { }

        public CoreWebView2WebResourceRequest Request { get; internal set; }
    }

    public class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest() { }

        public string Uri { get; internal set; }
        public CoreWebView2HttpRequestHeaders Headers { get; } = new CoreWebView2HttpRequestHeaders();
        public Stream Content { get; internal set; }
    }

    public class CoreWebView2HttpRequestHeaders : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Nothing ever adds to this list, so the headers enumerate as empty, whereas a real
        /// request lists the headers it carries.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _intestazioni = new List<KeyValuePair<string, string>>();

        internal CoreWebView2HttpRequestHeaders() { }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _intestazioni.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceResponseReceivedEventArgs() { }

        public CoreWebView2WebResourceResponseView Response { get; internal set; }
    }

    public class CoreWebView2WebResourceResponseView
    {
        internal CoreWebView2WebResourceResponseView() { }

        public Task<Stream> GetContentAsync()
        {
            // Always completes with null, where the real view gives a stream of the response body.
            return CoreWebView2.Risposta<Stream>(null);
        }
    }

    public enum CoreWebView2WebErrorStatus
    {
        /// <summary>
        /// As the only member it is also the enum's default value 0, whereas in the real enum 0 is
        /// Unknown and CannotConnect has another value.
        /// </summary>
        CannotConnect,
    }

    public enum CoreWebView2WebResourceContext
    {
        All,
    }

    public enum CoreWebView2DownloadState
    {
        InProgress,
        Interrupted,
        Completed,
    }

    /// <summary>
    /// Has no members, whereas the real enum lists the reasons a download stops, with None as 0.
    /// </summary>
    public enum CoreWebView2DownloadInterruptReason
    {
    }
}
