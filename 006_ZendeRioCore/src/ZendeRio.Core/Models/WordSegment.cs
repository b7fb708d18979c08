using CommunityToolkit.Mvvm.ComponentModel;

namespace ZendeRio.Core.Models;

public partial class WordSegment : ObservableObject
{
    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private bool _hasBookmark;

    public string Text { get; set; } = string.Empty;
    public int StartIndex { get; set; }
    public int Length { get; set; }
    public int PageIndex { get; set; }

    /// <summary>
    ///     Explicit state for views to bind to. Combines background for highlights
    ///     while keeping foreground readable depending on contrast mode.
    /// </summary>
    [ObservableProperty]
    private string _currentBG = "#00000000";

    [ObservableProperty]
    private string _currentFG = "#000000";

    private string _normalFG = "#000000";
    private string _activeBG = "#FFFF00";
    private string _activeFG = "#000000";
    private bool _highlightEnabled = true;

    public WordSegment() { }

    public WordSegment(string text, int startIndex, int length, int pageIndex)
    {
        Text = text;
        StartIndex = startIndex;
        Length = length;
        PageIndex = pageIndex;
    }

    /// <summary>
    /// Updates the word style parameters and recalculates colors if it is active.
    /// </summary>
    public void SetStyle(string normalFG, string activeBG, string activeFG, bool highlightEnabled)
    {
        _normalFG = normalFG;
        _activeBG = activeBG;
        _activeFG = activeFG;
        _highlightEnabled = highlightEnabled;

        UpdateDisplayColors();
    }

    private void UpdateDisplayColors()
    {
        if (IsActive && _highlightEnabled)
        {
            CurrentBG = _activeBG;
            CurrentFG = _activeFG;
        }
        else
        {
            CurrentBG = "#00000000"; // Transparent
            CurrentFG = _normalFG;
        }
    }

    partial void OnIsActiveChanged(bool value)
    {
        UpdateDisplayColors();
    }
}
