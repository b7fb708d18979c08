/*
 * Suspends and restores a running JAWS, reporting whether this app's own call suspended it.
 */
namespace ZendeRio.Core.Interfaces;

public interface IScreenReaderManager
{
    public bool IsJawsRunning { get; }
    public bool WasSuspendedByUs { get; }
    public Task<bool> SuspendAsync();
    public Task<bool> RestoreAsync();
}
