/*
 * Packs application and service log files into a timestamped zip for support, working on a
 * thread-pool thread. CreateZipAsync flushes the logger first. It then writes a manifest entry,
 * then the files of the app logs folder under "app/" and of the machine-wide service logs folder
 * under "service/". Missing folders, unreadable files and a failed manifest are skipped, so the
 * export goes on. Only a failure of the archive as a whole returns null.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using ZendeRio.Core.Diagnostics;
using ZendeRio.Core.Interfaces;
using Windows.ApplicationModel;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>Compacta os logs do programa em um .zip para envio ao suporte.</summary>
    public class LogArchiveService : ILogArchiveService
    {
        private readonly ILoggerService _logger;

        public LogArchiveService(ILoggerService logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns the zip path, or null for a blank destination or any failure, which is logged.
        /// </summary>
        public Task<string?> CreateZipAsync(string destinationFolder)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(destinationFolder)) return null;
                    Directory.CreateDirectory(destinationFolder);

                    // Local time to the second; Create mode needs a new file, so a second export
                    // to the same folder within that second fails and returns null.
                    var fileName = $"ZendeRio-Logs-{DateTime.Now:yyyyMMdd-HHmmss}.zip";
                    var zipPath = Path.Combine(destinationFolder, fileName);

                    // O log da aplicação escreve com buffer: as últimas linhas têm de ir para o disco antes do .zip.
                    _logger.Flush();
                    // The archive is finalized when disposed, so the zip is complete only after
                    // this block ends, before the path is logged and returned.
                    using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                    {
                        AddTextEntry(zip, "manifest.txt", BuildManifest());
                        AddFolder(zip, LogContext.ResolveLogsFolder(), "app");
                        AddFolder(zip, ServiceLogsFolder(), "service");
                    }

                    _logger.Log($"Logs exportados para: {zipPath}");
                    return zipPath;
                }
                catch (Exception ex)
                {
                    _logger.LogError("Falha ao criar o ZIP de logs", ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Machine-wide folder under CommonApplicationData, the same for every user.
        /// </summary>
        private static string ServiceLogsFolder() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                         "ZendeRio", "Logs");

        /// <summary>
        /// Only top-level files are added, named prefix plus "/" plus file name, e.g.
        /// "service/x.log"; subfolders are not included.
        /// </summary>
        private static void AddFolder(ZipArchive zip, string? folder, string entryPrefix)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;
            foreach (var file in Directory.EnumerateFiles(folder))
            {
                try
                {
                    var entryName = entryPrefix + "/" + Path.GetFileName(file);
                    var entry = zip.CreateEntry(entryName, CompressionLevel.Optimal);
                    // FileShare amplo: inclui o log do serviço em execução, aberto por outro processo.
                    using (var src = new FileStream(file, FileMode.Open, FileAccess.Read,
                                                    FileShare.ReadWrite | FileShare.Delete))
                    using (var dst = entry.Open())
                    {
                        src.CopyTo(dst);
                    }
                }
                catch { /* arquivo bloqueado/inacessível — pula */ }
            }
        }

        private static void AddTextEntry(ZipArchive zip, string name, string content)
        {
            try
            {
                var entry = zip.CreateEntry(name, CompressionLevel.Optimal);
                // Encoding.UTF8 writes a byte-order mark at the start of the manifest entry.
                using var writer = new StreamWriter(entry.Open(), Encoding.UTF8);
                writer.Write(content);
            }
            catch { }
        }

        /// <summary>
        /// Records generation time, machine name, app package version and the two source folders.
        /// </summary>
        private static string BuildManifest()
        {
            var sb = new StringBuilder();
            sb.AppendLine("ZendeRio — Exportação de Logs");
            sb.AppendLine($"Gerado: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"Máquina: {Environment.MachineName}");
            try
            {
                // Fora do Windows o WinRT não existe (e o finalizador do módulo WinRT derruba o processo).
                if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException();
                // Package.Current throws when the app runs without package identity, which also
                // ends in the N/A line.
                var v = Package.Current.Id.Version;
                sb.AppendLine($"Versão da App: {v.Major}.{v.Minor}.{v.Build}.{v.Revision}");
            }
            catch { sb.AppendLine("Versão da App: N/A (unpackaged?)"); }
            sb.AppendLine();
            sb.AppendLine("Pastas incluídas:");
            sb.AppendLine($"  app/     → {LogContext.ResolveLogsFolder()}");
            sb.AppendLine($"  service/ → {ServiceLogsFolder()}");
            return sb.ToString();
        }
    }
}
