/*
 * Writes braille diagnostics to a text log shared across the process. The first access to Path or
 * Log picks a folder: the app's local data folder on Windows, otherwise LocalApplicationData. It
 * then rotates an existing file over 1 MB and appends a session header, and this setup runs once,
 * guarded by double-checked locking on _lock. Log afterwards appends timestamped lines, and every
 * error is swallowed.
 */
namespace ZendeRio.Infrastructure.Braille;

using ZendeRio.Core.Diagnostics;

public static class BrailleLog
{
    private static readonly object _lock = new();
    private static string? _path;
    /// <summary>
    /// Set true even when setup fails, so a failed setup is never retried and logging stays off
    /// through the null _path.
    /// </summary>
    private static bool _initialized;

    public static string Path { get { EnsureInit(); return _path!; } }

    private static void EnsureInit()
    {
        if (_initialized) return;
        lock (_lock)
        {
            if (_initialized) return;
            try
            {
                string dir;
                try
                {
                    // Fora do Windows o WinRT não existe (e o finalizador do módulo WinRT derruba o processo).
                    if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException();
                    dir = System.IO.Path.Combine(
                        global::Windows.Storage.ApplicationData.Current.LocalFolder.Path, "Logs");
                }
                catch
                {
                    dir = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "ZendeRio", "Logs");
                }
                if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
                _path = System.IO.Path.Combine(dir, "Braille.txt");

                // Mantém o ficheiro delimitado: rotaciona > 1 MB.
                if (System.IO.File.Exists(_path))
                {
                    var info = new System.IO.FileInfo(_path);
                    // 1024 * 1024 = 1,048,576 bytes. The size is checked only at setup, so the
                    // file can grow past it during a long session, and only one .old copy is kept.
                    if (info.Length > 1024 * 1024)
                    {
                        var old = _path + ".old";
                        if (System.IO.File.Exists(old)) System.IO.File.Delete(old);
                        System.IO.File.Move(_path, old);
                    }
                }
                System.IO.File.AppendAllText(_path,
                    $"{Environment.NewLine}========== SESSÃO BRAILLE: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {LogContext.ProcessTag} | sid:{LogContext.SessionId} =========={Environment.NewLine}");
            }
            catch { _path = null; }
            _initialized = true;
        }
    }

    public static void Log(string message)
    {
        var ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        var thread = $"t{Thread.CurrentThread.ManagedThreadId,3}";
        // Tag [BRL] + proc + sessão → grep dedicado e correlação por execução.
        var line = $"{ts} [BRL] [{LogContext.ProcessTag}:{LogContext.SessionId}] ({thread}) {message}";
        try
        {
            EnsureInit();
            if (_path is null) return;
            // The lock serializes appends from different threads so their lines do not interleave.
            lock (_lock) { System.IO.File.AppendAllText(_path, line + Environment.NewLine); }
        }
        catch { /* swallow */ }
    }
}
