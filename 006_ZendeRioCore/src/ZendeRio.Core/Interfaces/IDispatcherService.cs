/*
 * Runs an action on the UI thread and can also close the app.
 */
namespace ZendeRio.Core.Interfaces;

public interface IDispatcherService
{
    public void RunOnUIThread(Action action);
    public void ExitApp();
}
