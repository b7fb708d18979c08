/*
 * Pairs a braille dot mode with its label, which starts empty.
 */
using ZendeRio.Core.Enums;

namespace ZendeRio.Application.ViewModels;

public class BrailleDotModeOption
{
    public BrailleDotMode Value { get; set; }
    public string Label { get; set; } = string.Empty;
}
