/*
 * Declares two private nested records for the dashboard view model, each an immutable value-equal
 * bundle of reading-position data.
 */
using System.Text.Json;
using Microsoft.Win32;
using WinRT;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Application.ViewModels;

public partial class MainDashboardViewModel : ObservableObject
{
    /// <summary>
    /// Pairs sentence text with its offset within the page and a repeat count.
    /// </summary>
    private sealed record SentenceEntry(string Text, int OffsetInPage, int TimesToSpeak);

    /// <summary>
    /// Holds whether line reading was active, plus a page index and the offset within that page.
    /// </summary>
    private sealed record AddPageResumeState(
        bool WasLineReading,
        int PageIndex,
        int OffsetWithinPage);
}
