/*
 * Lists three render modes with explicit values 0, 1 and 2; casting any other integer gives an
 * unnamed value.
 */
namespace ZendeRio.Core.Text;

public enum SyllableRender { Ipa = 0, Text = 1, Spell = 2 }
