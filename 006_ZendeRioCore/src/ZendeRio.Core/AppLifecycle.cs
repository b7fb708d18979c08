namespace ZendeRio.Core;

/// <summary>
/// Static flag indicating that the application has been authorized to close cleanly.
/// </summary>
public static class AppLifecycle
{
    public static bool IsExitApproved { get; set; }
}
