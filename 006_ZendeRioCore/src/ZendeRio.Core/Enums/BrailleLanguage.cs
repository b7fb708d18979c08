namespace ZendeRio.Core.Enums;

/// <summary>
/// Linguagem de exibição do braille UEB tradicional (letras maiúsculas e minúsculas — contraste
/// com a ASCII-Braille de embosser, que é só maiúscula e fica no driver). Combina com a linguagem
/// da interface no menu "Exibição".
/// </summary>
public enum BrailleLanguage
{
    PT,
    BR,
    ES,
    FR,
    UK,
    IT,
}
