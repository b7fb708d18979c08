/*
 * Maps a WinUI control to a short type abbreviation and appends it, after a space, to a text;
 * unlisted controls leave the text unchanged.
 */
namespace ZendeRio.Accessibility;

/// <summary>
/// Anexa abreviações de tipo de controle a um texto.
/// Anexa à string existente, não substitui.
/// </summary>
public static class ControlTypeAbbreviation
{
    /// <summary>
    /// Arms are tried top to bottom and the first match wins; null and unlisted types yield an
    /// empty string.
    /// </summary>
    public static string Suffix(object control) => control switch
    {
        Microsoft.UI.Xaml.Controls.Button => "bto",
        Microsoft.UI.Xaml.Controls.CheckBox => "cxver",
        Microsoft.UI.Xaml.Controls.ComboBox => "cx",
        Microsoft.UI.Xaml.Controls.TextBox => "edç",
        Microsoft.UI.Xaml.Controls.PasswordBox => "edç",
        Microsoft.UI.Xaml.Controls.RadioButton => "btoO",
        Microsoft.UI.Xaml.Controls.ListView => "lst",
        Microsoft.UI.Xaml.Controls.ListViewItem => "lst",
        Microsoft.UI.Xaml.Controls.ListBox => "lst",
        _ => string.Empty
    };

    public static string Append(string text, object control)
    {
        var abbr = Suffix(control);
        // For example, "Salvar" with a Button becomes "Salvar bto".
        return string.IsNullOrEmpty(abbr) ? text : $"{text} {abbr}";
    }
}
