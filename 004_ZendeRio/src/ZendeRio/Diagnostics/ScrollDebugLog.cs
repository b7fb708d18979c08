using ZendeRio.Core.Diagnostics;

namespace ZendeRio;

/// <summary>
/// Log dedicado ao scroll automático da leitura (MainDashboardView.CenterActiveWord),
/// num arquivo separado na mesma pasta dos outros logs.
/// </summary>
public static class ScrollDebugLog
{
    private static readonly object _lock = new();
    private static readonly Lazy<string?> _path = new(() =>
    {
        try { return System.IO.Path.Combine(LogContext.ResolveLogsFolder(), "ScrollDebug.txt"); }
        catch { return null; }
    });

    public static void Log(string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [SCROLL] [{LogContext.ProcessTag}:{LogContext.SessionId}] {message}";
        try
        {
            if (_path.Value == null) return;
            lock (_lock) File.AppendAllText(_path.Value, line + Environment.NewLine);
        }
        catch { /* log nunca pode derrubar o fluxo */ }
    }
}
