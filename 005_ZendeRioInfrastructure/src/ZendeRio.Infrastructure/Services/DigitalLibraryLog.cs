/*
 * Appends timestamped lines for the digital library engine to its own text file in the shared logs
 * folder. The first use of Path or Log resolves the file once under a lock, moves it to ".old"
 * when larger than 1 MB, and writes a session header. If any of that fails, the path stays null
 * and later Log calls write nothing.
 */
using ZendeRio.Core.Diagnostics;

namespace ZendeRio.Infrastructure.Services;

/// <summary>
/// Log dedicado ao motor de Bibliotecas Digitais.
/// Arquivo separado para não misturar com o log de sistema da máquina.
/// </summary>
public static class DigitalLibraryLog
{
    private static readonly object _lock = new();
    private static string? _path;
    private static bool _initialized;

    public static string Path
    {
        // Returns null when initialization failed.
        get { EnsureInit(); return _path!; }
    }

    private static void EnsureInit()
    {
        if (_initialized) return;
        lock (_lock)
        {
            // Rechecked inside the lock so a thread that waited does not rotate the file or write
            // the header a second time.
            if (_initialized) return;
            try
            {
                var dir = LogContext.ResolveLogsFolder(); // mesma pasta dos outros logs
                _path = System.IO.Path.Combine(dir, "DigitalLibraries.txt");
                // The limit is 1,048,576 bytes; any existing ".old" file is deleted first, so only
                // one older copy is kept.
                if (File.Exists(_path) && new FileInfo(_path).Length > 1024 * 1024)
                {
                    var old = _path + ".old";
                    if (File.Exists(old)) File.Delete(old);
                    File.Move(_path, old);
                }
                File.AppendAllText(_path,
                    $"{Environment.NewLine}========== SESSÃO BIBLIOTECAS: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {LogContext.ProcessTag} | sid:{LogContext.SessionId} =========={Environment.NewLine}");
            }
            catch { _path = null; }
            // Set even after a failure, so initialization is never retried.
            _initialized = true;
        }
    }

    public static void Log(string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [LIB] " +
                   $"[{LogContext.ProcessTag}:{LogContext.SessionId}] (t{Thread.CurrentThread.ManagedThreadId,3}) {message}";
        try
        {
            EnsureInit();
            if (_path == null) return;
            // Takes the same lock as initialization so lines from concurrent threads do not
            // interleave.
            lock (_lock) File.AppendAllText(_path, line + Environment.NewLine);
        }
        catch { /* log nunca pode derrubar o fluxo */ }
    }
}
