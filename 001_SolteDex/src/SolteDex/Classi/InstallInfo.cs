using Microsoft.Win32;

namespace SolteDex.Classi;

public class InstallInfo
{
    public InstallInfo(string version)
    {
        Version = version;
    }

    public string Version { get; }

    private InstallType? _installType;

    /// <summary>
    /// Unless assigned, derived from the version text: the markers dev, beta and canary are checked in that order
    /// and case-sensitively; any other non-empty version is WebView2 and an empty one NotInstalled.
    /// Version must not be null here.
    /// </summary>
    public InstallType InstallType
    {
        get
        {
            if (_installType.HasValue)
                return _installType.Value;
            if (Version.Contains("dev"))
                return InstallType.EdgeChromiumDev;
            if (Version.Contains("beta"))
                return InstallType.EdgeChromiumBeta;
            if (Version.Contains("canary"))
                return InstallType.EdgeChromiumCanary;
            if (!string.IsNullOrEmpty(Version))
                return InstallType.WebView2;

            return InstallType.NotInstalled;
        }
        set
        {
            _installType = value;
        }
    }
}
