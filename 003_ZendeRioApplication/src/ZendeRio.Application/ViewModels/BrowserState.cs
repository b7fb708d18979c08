/*
 * Defines four named states for a browser, in a fixed order.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZendeRio.Application.ViewModels;

public enum BrowserState
{
    /// <summary>
    /// Loading is the first member, so it is zero and the enum's default.
    /// </summary>
    Loading,
    Login,
    Search,
    Detail
}
