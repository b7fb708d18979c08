/*
 * Pairs a braille language with its label, which starts empty.
 */
using ZendeRio.Core.Enums;

namespace ZendeRio.Application.ViewModels;

public class BrailleLanguageOption
{
    public BrailleLanguage Value { get; set; }
    public string Label { get; set; } = string.Empty;
}
