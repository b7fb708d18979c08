/*
 * Appends log lines to two daily UTF-8 files: one for info, warnings, errors and fatals, and one
 * for debug output. Both are opened once in the constructor and kept open for the object's life.
 * Each line carries a timestamp, level, process tag, session id and managed thread id, and all
 * writes and flushes share one lock. Info, warning and debug lines stay buffered until an error or
 * fatal line, an explicit Flush, or process exit. If a file failed to open, its lines are dropped.
 */
using System.Text;
using ZendeRio.Core.Diagnostics;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Log principal da aplicação, na pasta de <see cref="LogContext.ResolveLogsFolder"/>:
    /// <c>Forensics-aaaa-MM-dd.txt</c> (info, avisos, erros) e <c>Debug-aaaa-MM-dd.txt</c> (LogDebug).
    /// Linhas com o carimbo <c>[tag:sid]</c> como os outros logs. Só falha silenciosa.
    /// </summary>
    public class FileLoggerService : ILoggerService
    {
        /// <summary>
        /// One lock guards both writers, so lines from different threads never interleave within a
        /// file.
        /// </summary>
        private readonly object _lock = new();
        private readonly string _forensicsPath;
        private readonly string _debugPath;
        private StreamWriter? _forensics;
        private StreamWriter? _debug;

        public FileLoggerService()
        {
            var folder = LogContext.ResolveLogsFolder();
            // The date is fixed at construction, so a process running past midnight keeps writing
            // to the files of the day it started.
            var day = DateTime.Now.ToString("yyyy-MM-dd");
            _forensicsPath = Path.Combine(folder, $"Forensics-{day}.txt");
            _debugPath = Path.Combine(folder, $"Debug-{day}.txt");
            _forensics = Open(_forensicsPath);
            _debug = Open(_debugPath);
            // Writes out buffered lines when the process exits normally.
            AppDomain.CurrentDomain.ProcessExit += (_, __) => Flush();
        }

        /// <summary>
        /// Returns null instead of throwing (for example, when the file is locked), and Write then
        /// ignores that file.
        /// </summary>
        private static StreamWriter? Open(string path)
        {
            try
            {
                var writer = new StreamWriter(path, append: true, encoding: Encoding.UTF8) { AutoFlush = false };
                // The blank line and banner separate sessions appended to the same day's file.
                writer.WriteLine();
                writer.WriteLine($"========== SESSÃO: {DateTime.Now.ToString(LogContext.TimestampFormat)} " +
                                 $"| {LogContext.ProcessTag} | sid:{LogContext.SessionId} | pid:{Environment.ProcessId} ==========");
                // Flushed at once so the banner reaches disk before any later buffered line.
                writer.Flush();
                return writer;
            }
            catch { return null; }
        }

        public void Log(string message) => Write(_forensics, "INF", message, flush: false);
        public void LogDebug(string message) => Write(_debug, "DBG", message, flush: false);
        public void LogWarning(string message) => Write(_forensics, "WRN", message, flush: false);
        // Erros vão logo para o disco: um crash a seguir não os pode perder.
        public void LogError(string message, Exception? ex = null) => Write(_forensics, "ERR", WithException(message, ex), flush: true);
        public void LogFatal(string message, Exception? ex = null) => Write(_forensics, "FTL", WithException(message, ex), flush: true);

        public void Flush()
        {
            lock (_lock)
            {
                try { _forensics?.Flush(); } catch { }
                try { _debug?.Flush(); } catch { }
            }
        }

        /// <summary>
        /// Returns only the forensics file's path, not the debug file's.
        /// </summary>
        public string GetLogPath() => _forensicsPath;

        /// <summary>
        /// Puts the exception's ToString, with type, message and stack trace, on the line after the
        /// message.
        /// </summary>
        private static string WithException(string message, Exception? ex) =>
            ex is null ? message : $"{message}{Environment.NewLine}{ex}";

        private void Write(StreamWriter? writer, string level, string message, bool flush)
        {
            if (writer is null) return;
            // The ",3" right-aligns the thread id to three characters, so thread 7 prints as "t
            // 7".
            var line = $"{DateTime.Now.ToString(LogContext.TimestampFormat)} [{level}] " +
                       $"[{LogContext.ProcessTag}:{LogContext.SessionId}] (t{Environment.CurrentManagedThreadId,3}) {message}";
            lock (_lock)
            {
                try
                {
                    writer.WriteLine(line);
                    if (flush) writer.Flush();
                }
                catch { }
            }
        }
    }
}
