/*
 * Checks where and how the file logger writes, and that the support export zips the log folders.
 * Both tests share one static FileLoggerService and so write into the same daily files. Each test
 * tags its lines with a new GUID so it can find them among earlier output.
 */
using System.IO.Compression;
using ZendeRio.Core.Diagnostics;
using ZendeRio.Infrastructure.Services;

namespace ZendeRio.Tests;

public class LogTests
{
    private static readonly FileLoggerService Logger = new();

    [Fact]
    public void The_app_log_is_written_in_the_LogContext_folder_with_the_session_stamp()
    {
        var mark = Guid.NewGuid().ToString("N");
        // Info and error go to the Forensics file and debug only to the Debug file. Flush is
        // called before reading because writes are buffered.
        Logger.Log($"info {mark}");
        Logger.LogError($"erro {mark}", new InvalidOperationException("motivo"));
        Logger.LogDebug($"depuração {mark}");
        Logger.Flush();

        var path = Logger.GetLogPath();
        Assert.Equal(LogContext.ResolveLogsFolder(), Path.GetDirectoryName(path));
        // The name is Forensics- followed by the local date as yyyy-MM-dd and .txt.
        Assert.Equal($"Forensics-{DateTime.Now:yyyy-MM-dd}.txt", Path.GetFileName(path));
        var forensics = ReadShared(path);
        // After its level marker, every line carries the process tag and session id in brackets.
        var stamp = $"[{LogContext.ProcessTag}:{LogContext.SessionId}]";
        Assert.Contains($"[INF] {stamp}", forensics.Single(l => l.EndsWith($"info {mark}")));
        Assert.Contains($"[ERR] {stamp}", forensics.Single(l => l.EndsWith($"erro {mark}")));
        // The exception appears as Type: message somewhere in the file, not necessarily on the
        // line that ends with the mark.
        Assert.Contains(forensics, l => l.Contains("InvalidOperationException: motivo"));
        Assert.DoesNotContain(forensics, l => l.Contains($"depuração {mark}"));
        // The Debug file has the same path with its prefix swapped.
        Assert.Contains($"[DBG] {stamp}", ReadShared(path.Replace("Forensics-", "Debug-")).Single(l => l.EndsWith($"depuração {mark}")));
    }

    [Fact]
    public async Task The_log_folders_are_zipped_for_support()
    {
        var mark = Guid.NewGuid().ToString("N");
        Logger.Log($"para o suporte {mark}"); // com buffer e sem Flush: a exportação tem de o pôr no disco
        var destination = Path.Combine(Path.GetTempPath(), $"zenderio_logs_{Guid.NewGuid():N}");

        // destination does not exist beforehand; the zip must still be created inside it.
        var zipPath = await new LogArchiveService(Logger).CreateZipAsync(destination);

        Assert.Equal(destination, Path.GetDirectoryName(zipPath));
        using var zip = ZipFile.OpenRead(zipPath!);
        // manifest.txt maps each archive folder to its source, and app/ must point at the resolved
        // logs folder.
        using (var manifest = new StreamReader(zip.GetEntry("manifest.txt")!.Open()))
            Assert.Contains($"app/     → {LogContext.ResolveLogsFolder()}", await manifest.ReadToEndAsync());
        using var log = new StreamReader(zip.GetEntry("app/" + Path.GetFileName(Logger.GetLogPath()))!.Open());
        Assert.Contains($"para o suporte {mark}", await log.ReadToEndAsync());
        // A blank destination gives null instead of a path.
        Assert.Null(await new LogArchiveService(Logger).CreateZipAsync(" "));
    }

    private static string[] ReadShared(string path)
    {
        // FileShare.ReadWrite lets the test read while the logger still holds the file open.
        // Splitting on \n and trimming \r makes the line checks work with either line ending.
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
    }
}
