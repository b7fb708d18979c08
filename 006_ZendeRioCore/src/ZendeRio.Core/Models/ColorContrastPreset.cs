/*
 * Holds one colour scheme for text display: background, text and highlight colours, plus whether
 * the scheme takes part in preset cycling. A static factory builds the five built-in presets by
 * index; the properties raise change notifications, so bound views update when a user edits them.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZendeRio.Core.Models;

public partial class ColorContrastPreset : ObservableObject
{
    /// <summary>
    /// Indexes 0 to 4 return fixed presets with highlighting on. Any other index, including a
    /// negative one, falls to the parameterless constructor and so gets the field defaults: black
    /// background, white text, highlight off, still in the cycle.
    /// </summary>
    public static ColorContrastPreset CreateDefault(int index) => index switch
    {
        0 => new ColorContrastPreset
        {
            BackgroundColor = "#FFFFFF", TextColor = "#000000",
            IsHighlightEnabled = true,
            HighlightOutlineColor = "#0000FF", HighlightTextColor = "#FFA300",
            IsEnabledInCycle = true
        },
        1 => new ColorContrastPreset
        {
            BackgroundColor = "#000000", TextColor = "#FFFFFF",
            IsHighlightEnabled = true,
            HighlightOutlineColor = "#FFFF00", HighlightTextColor = "#000000",
            IsEnabledInCycle = true
        },
        2 => new ColorContrastPreset
        {
            BackgroundColor = "#0000FF", TextColor = "#FFFF00",
            IsHighlightEnabled = true,
            HighlightOutlineColor = "#000000", HighlightTextColor = "#FFFF00",
            IsEnabledInCycle = true
        },
        3 => new ColorContrastPreset
        {
            BackgroundColor = "#000000", TextColor = "#00FF00",
            IsHighlightEnabled = true,
            HighlightOutlineColor = "#FFFFFF", HighlightTextColor = "#000000",
            IsEnabledInCycle = true
        },
        4 => new ColorContrastPreset
        {
            BackgroundColor = "#6A0DAD", TextColor = "#FFFF00",
            IsHighlightEnabled = true,
            HighlightOutlineColor = "#FFD700", HighlightTextColor = "#6A0DAD",
            IsEnabledInCycle = true
        },
        _ => new ColorContrastPreset()
    };

    /// <summary>
    /// The toolkit's source generator turns each such field into a public property with change
    /// notification, so this one becomes BackgroundColor. Code outside should set the property, not
    /// the field, or no notification fires.
    /// </summary>
    [ObservableProperty]
    private string _backgroundColor = "#000000";

    [ObservableProperty]
    private string _textColor = "#FFFFFF";

    /// <summary>
    /// Defaults to false, so among the presets from CreateDefault only the fallback case has
    /// highlighting turned off.
    /// </summary>
    [ObservableProperty]
    private bool _isHighlightEnabled;

    [ObservableProperty]
    private string _highlightOutlineColor = "#FFFF00";

    [ObservableProperty]
    private string _highlightTextColor = "#000000";

    [ObservableProperty]
    private bool _isEnabledInCycle = true;
}
