using System.Diagnostics;
using Windows.Storage;

namespace ZendeRio.Core.Diagnostics;

/// <summary>
/// Identification and log directory of the current process.
/// </summary>
public static class LogContext
{
    /// <summary>Identifies the process in lines of <c>Forensics-*</c>/<c>Debug-*</c>/<c>Perf</c>: <c>App</c>/<c>Scanner</c>.</summary>
    public static string ProcessTag { get; set; } = "App";

    /// <summary>
    /// Short ID generated once per process (8 hex digits of a GUID). Stamped on log lines as
    /// <c>[tag:sid]</c> — lets one distinguish relaunches and correlate <c>Forensics</c>, <c>Debug</c>
    /// and <c>Perf</c> of the same session. Each process has its own value.
    /// </summary>
    public static readonly string SessionId = Guid.NewGuid().ToString("N")[..8];

    /// <summary>Timestamp format shared by both logs (incl. ms, to correlate LEIA_DEBUG with the forensic log).</summary>
    public const string TimestampFormat = "yyyy-MM-dd HH:mm:ss.fff";

    /// <summary>
    /// Resolves the logs folder (packaged app = <c>Logs</c> in the app's local folder;
    /// unpackaged/debug = <c>%LOCALAPPDATA%\LeiaFacil\Logs</c>) and creates it if it doesn't exist.
    /// </summary>
    public static string ResolveLogsFolder()
    {
        string folder;
        try
        {
            // Fora do Windows o WinRT não existe (e o finalizador do módulo WinRT derruba o processo).
            if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException();
            folder = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Logs");
        }
        catch
        {
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZendeRio", "Logs");
        }
        try { if (!Directory.Exists(folder)) { Directory.CreateDirectory(folder); } } catch { }
        return folder;
    }
}
