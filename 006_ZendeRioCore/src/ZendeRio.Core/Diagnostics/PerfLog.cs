using System.Diagnostics;

namespace ZendeRio.Core.Diagnostics;

/// <summary>
/// Performance logger that writes to <c>Perf.txt</c> in the logs folder
/// (path resolved by <see cref="LogContext.ResolveLogsFolder"/>).
/// </summary>
public static class PerfLog
{
    private static readonly object _lock = new();
    private static StreamWriter? _writer;
    private static bool _initialized;
    private const long MaxBytes = 5 * 1024 * 1024;

    private static void EnsureInit()
    {
        if (_initialized) { return; }
        lock (_lock)
        {
            if (_initialized) { return; }
            try
            {
                var folder = LogContext.ResolveLogsFolder();
                if (!Directory.Exists(folder)) { Directory.CreateDirectory(folder); }
                var path = Path.Combine(folder, "Perf.txt");
                try
                {
                    // Rotates only when it exceeds MaxBytes.
                    if (File.Exists(path) && new FileInfo(path).Length > MaxBytes)
                    {
                        var bak = path + ".old";
                        if (File.Exists(bak)) { File.Delete(bak); }
                        File.Move(path, bak);
                    }
                }
                catch { }
                _writer = new StreamWriter(path, append: true, encoding: System.Text.Encoding.UTF8) { AutoFlush = false };
                _writer.WriteLine();
                // Session line = time anchor + process tag, session id and process id.
                _writer.WriteLine($"========== PERF SESSION: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} " +
                                  $"| {LogContext.ProcessTag} | sid:{LogContext.SessionId} | pid:{Environment.ProcessId} ==========");
                _writer.Flush();
                AppDomain.CurrentDomain.ProcessExit += (_, __) => { try { _writer?.Flush(); _writer?.Dispose(); } catch { } };
            }
            catch { _writer = null; }
            _initialized = true;
        }
    }

    public static void Log(string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [PRF] " +
                   $"[{LogContext.ProcessTag}:{LogContext.SessionId}] (t{System.Threading.Thread.CurrentThread.ManagedThreadId,3}) {message}";
        try
        {
            EnsureInit();
            if (_writer != null) { lock (_lock) { _writer.WriteLine(line); } }
        }
        catch { }
    }

    public static void Flush()
    {
        lock (_lock) { try { _writer?.Flush(); } catch { } }
    }

    /// <summary>Starts a timer and logs the BEGIN of a section.</summary>
    public static Stopwatch BeginSection(string section)
    {
        Log($"BEGIN {section}");
        return Stopwatch.StartNew();
    }

    /// <summary>Logs the END with elapsed time and flushes.</summary>
    public static void EndSection(string section, Stopwatch sw)
    {
        sw.Stop();
        Log($"END   {section} — {sw.ElapsedMilliseconds} ms");
        Flush();
    }

    /// <summary>Logs an intermediate milestone within a measured section.</summary>
    public static void Mark(string label, Stopwatch sw)
    {
        Log($"  · {label} @ {sw.ElapsedMilliseconds} ms");
    }
}
