/*
 * View navigation by key with an optional parameter, plus back navigation and a CanGoBack check.
 */
namespace ZendeRio.Core.Interfaces;

public interface INavigationService
{
    public void NavigateTo(string viewKey, object? parameter = null);
    public void GoBack();
    public bool CanGoBack { get; }
}
