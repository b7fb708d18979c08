/*
 * One font choice for a picker, with a flag for whether it is installed and one for user-entered
 * names.
 */
namespace ZendeRio.Core.Models;

public class FontOption
{
    public string FontName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public bool IsInstalled { get; set; }
    public bool IsCustomEntry { get; set; }
}
