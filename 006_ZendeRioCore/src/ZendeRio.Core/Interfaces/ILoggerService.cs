/*
 * Leveled logging from debug to fatal, with an optional exception on error and fatal, plus Flush
 * and the log file path.
 */
namespace ZendeRio.Core.Interfaces;

public interface ILoggerService
{
    public void Log(string message);
    public void LogDebug(string message);
    public void LogWarning(string message);
    public void LogError(string message, Exception? ex = null);
    public void LogFatal(string message, Exception? ex = null);
    public void Flush();
    public string GetLogPath();
}
