namespace ZendeRio.Infrastructure.Braille;

using System;
using System.Collections.Generic;
using System.Text;
using ZendeRio.Core.Interfaces;

/// <summary>
/// Tradutor Português grau 1 mínimo, independente do Liblouis, só para validação em hardware.
/// Entrada: texto Unicode. Saída: dots bytes no padrão que o firmware espera (bit 0 = dot 1,
/// ..., bit 7 = dot 8); o alinhamento à largura da linha fica com o chamador (FitToCells).
///
/// Letras minúsculas em pontos 1..6, acentos próprios, maiúscula marcada com o ponto 7
/// na mesma cela, dígitos como letras a..j com o ponto 8.
/// </summary>
public class SimpleBrailleTranslator : IBrailleTranslator
{
    private static readonly Dictionary<char, byte> LowerCaseMap = new()
    {
        ['a'] = Dots(1),       ['b'] = Dots(1, 2),    ['c'] = Dots(1, 4),    ['d'] = Dots(1, 4, 5),
        ['e'] = Dots(1, 5),    ['f'] = Dots(1, 2, 4), ['g'] = Dots(1, 2, 4, 5), ['h'] = Dots(1, 2, 5),
        ['i'] = Dots(2, 4),    ['j'] = Dots(2, 4, 5),
        ['k'] = Dots(1, 3),    ['l'] = Dots(1, 2, 3), ['m'] = Dots(1, 3, 4), ['n'] = Dots(1, 3, 4, 5),
        ['o'] = Dots(1, 3, 5), ['p'] = Dots(1, 2, 3, 4), ['q'] = Dots(1, 2, 3, 4, 5), ['r'] = Dots(1, 2, 3, 5),
        ['s'] = Dots(2, 3, 4), ['t'] = Dots(2, 3, 4, 5),
        ['u'] = Dots(1, 3, 6), ['v'] = Dots(1, 2, 3, 6), ['w'] = Dots(2, 4, 5, 6),
        ['x'] = Dots(1, 3, 4, 6), ['y'] = Dots(1, 3, 4, 5, 6), ['z'] = Dots(1, 3, 5, 6),
    };

    private static readonly Dictionary<char, byte> PortugueseMap = new()
    {
        ['á'] = Dots(1, 2, 3, 5, 6), ['à'] = Dots(1, 2, 3, 5, 6), ['â'] = Dots(1, 6),
        ['ã'] = Dots(3, 4, 5),       ['é'] = Dots(2, 3, 4, 6),    ['ê'] = Dots(1, 2, 6),
        ['í'] = Dots(3, 4),          ['ó'] = Dots(3, 4, 6),       ['ô'] = Dots(1, 4, 5, 6),
        ['õ'] = Dots(2, 4, 6),       ['ú'] = Dots(2, 3, 4, 5, 6), ['ü'] = Dots(1, 2, 5, 6),
        ['ç'] = Dots(1, 2, 3, 4, 6), ['ñ'] = Dots(1, 2, 4, 5, 6),
    };

    private static readonly Dictionary<char, byte> DigitMap = new()
    {
        ['0'] = Dots(2, 4, 5, 8), ['1'] = Dots(1, 8), ['2'] = Dots(1, 2, 8), ['3'] = Dots(1, 4, 8),
        ['4'] = Dots(1, 4, 5, 8), ['5'] = Dots(1, 5, 8), ['6'] = Dots(1, 2, 4, 8), ['7'] = Dots(1, 2, 4, 5, 8),
        ['8'] = Dots(1, 2, 5, 8), ['9'] = Dots(2, 4, 8),
    };

    private static readonly Dictionary<char, byte> PunctuationMap = new()
    {
        [' '] = 0,   // espaço: sem pontos
        ['.'] = Dots(2, 5, 6), [','] = Dots(2), [';'] = Dots(2, 3), [':'] = Dots(2, 5),
        ['?'] = Dots(2, 3, 6), ['!'] = Dots(2, 3, 5), ['\''] = Dots(3), ['"'] = Dots(2, 3, 6),
        ['-'] = Dots(3, 6), ['('] = Dots(1, 2, 3, 5, 6), [')'] = Dots(2, 3, 4, 5, 6),
        ['/'] = Dots(3, 4), ['\\'] = Dots(1, 6), ['+'] = Dots(2, 3, 5), ['='] = Dots(2, 3, 5, 6),
        ['*'] = Dots(1, 6), ['@'] = Dots(3, 4, 5), ['#'] = Dots(3, 4, 5, 6), ['_'] = Dots(4, 5, 6),
        ['\n'] = 0, ['\r'] = 0, ['\t'] = 0,   // quebras e tabulação: sem pontos
    };

    private static byte Dots(params int[] points)
    {
        byte value = 0;
        foreach (var p in points)
            if (p >= 1 && p <= 8)
                value |= (byte)(1 << (p - 1));
        return value;
    }

    public string TableName { get; } = "simple-pt-comp8";

    public byte[] Translate(string text)
    {
        if (string.IsNullOrEmpty(text)) return Array.Empty<byte>();

        var cells = new List<byte>(text.Length);
        // Normaliza para NFC para casar decomposições Unicode (NFD)
        string normalized = text.Normalize(NormalizationForm.FormC);
        
        for (int i = 0; i < normalized.Length; i++)
        {
            char c = normalized[i];
            byte dots;
            bool uppercase = char.IsUpper(c);
            if (uppercase) c = char.ToLowerInvariant(c);

            if (LowerCaseMap.TryGetValue(c, out dots) || PortugueseMap.TryGetValue(c, out dots))
            {
                // letras mantêm a marca de maiúscula
            }
            else if (DigitMap.TryGetValue(c, out dots))
            {
                uppercase = false;
            }
            else if (PunctuationMap.TryGetValue(c, out dots))
            {
                uppercase = false;
            }
            else
            {
                dots = 255; // cela cheia sinaliza caractere desconhecido
            }

            if (uppercase)
                dots |= 0x40; // ponto 7 marca maiúscula

            cells.Add(dots);
        }

        return cells.ToArray();
    }

    /// <summary>Alinha/trunca ao tamanho da linha do display.</summary>
    public static byte[] FitToCells(byte[] dots, int cellCount)
    {
        var result = new byte[cellCount]; // tail zerado
        int length = dots == null ? 0 : Math.Min(dots.Length, cellCount);
        if (length > 0) Buffer.BlockCopy(dots, 0, result, 0, length);
        return result;
    }
}
