using System;
using System.IO;
using System.Text;
using Windows.Storage;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Ficheiro de diagnóstico em texto simples, com delimitador claro entre blocos.
    /// Abre uma sessão por execução em Logs\Silabado.txt na pasta local da aplicação
    /// (ou em %LOCALAPPDATA%\LeiaFacil\Logs); quando passa de 1 MB o ficheiro anterior fica como Silabado.txt.old.
    /// Só falha silenciosa: diagnóstico nunca pode rebentar a leitura.
    /// </summary>
    public static class SilabadoLog
    {
        private static string _path;
        private static bool _initialized;

        public static string Path
        {
            get
            {
                EnsureInit();
                return _path;
            }
        }

        private static void EnsureInit()
        {
            if (_initialized) return;
            lock (_lock)
            {
                if (_initialized) return;
                try
                {
                    string folder;
                    try
                    {
                        // Fora do Windows o WinRT não existe (e o finalizador do módulo WinRT derruba o processo).
                        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException();
                        folder = System.IO.Path.Combine(ApplicationData.Current.LocalFolder.Path, "Logs");
                    }
                    catch
                    {
                        folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZendeRio", "Logs");
                    }
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                    _path = System.IO.Path.Combine(folder, "Silabado.txt");
                    if (File.Exists(_path) && new FileInfo(_path).Length > 1048576L)
                    {
                        var oldPath = _path + ".old";
                        if (File.Exists(oldPath))
                            File.Delete(oldPath);
                        File.Move(_path, oldPath);
                    }
                    File.AppendAllText(_path, Environment.NewLine + "========== SESSÃO SILABADO: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ==========" + Environment.NewLine);
                }
                catch
                {
                    _path = null;
                }
                _initialized = true;
            }
        }

        public static void Log(string message)
        {
            var line = DateTime.Now.ToString("HH:mm:ss.fff") + " [T" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString().PadLeft(3) + "] " + message;
            try
            {
                EnsureInit();
                if (_path != null)
                {
                    lock (_lock)
                        File.AppendAllText(_path, line + Environment.NewLine);
                }
            }
            catch { /* diagnóstico nunca pode rebentar a leitura */ }
        }

        public static void LogBlock(string header, string body)
        {
            try
            {
                EnsureInit();
                if (_path == null) return;
                var sb = new StringBuilder();
                sb.AppendLine(DateTime.Now.ToString("HH:mm:ss.fff") + " ---- " + header + " ----");
                sb.AppendLine(body);
                sb.AppendLine("--------");
                lock (_lock)
                    File.AppendAllText(_path, sb.ToString());
            }
            catch { /* diagnóstico nunca pode rebentar a leitura */ }
        }

        private static readonly object _lock = new object();
    }
}
