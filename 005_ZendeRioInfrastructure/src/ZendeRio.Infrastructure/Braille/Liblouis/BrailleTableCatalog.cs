/*
 * Maps a braille language and dot mode pair to a Liblouis table file name through a fixed
 * in-memory dictionary, with one fallback table for pairs it lacks.
 */
namespace ZendeRio.Infrastructure.Braille.Liblouis;

using System.Collections.Generic;
using ZendeRio.Core.Enums;

/// <summary>
/// Fonte única (offline) de verdade sobre o mapeamento de idioma e modo de pontos para nomes de arquivos
/// de tabelas Liblouis.
/// </summary>
public static class BrailleTableCatalog
{
    /// <summary>
    /// Keyed by the (language, dot mode) tuple; PT and BR share the same two files.
    /// </summary>
    private static readonly Dictionary<(BrailleLanguage, BrailleDotMode), string> Map = new()
    {
        [(BrailleLanguage.PT, BrailleDotMode.SixDot)] = "pt-pt-g1.utb",
        [(BrailleLanguage.PT, BrailleDotMode.EightDot)] = "pt-pt-comp8.ctb",

        [(BrailleLanguage.BR, BrailleDotMode.SixDot)] = "pt-pt-g1.utb",
        [(BrailleLanguage.BR, BrailleDotMode.EightDot)] = "pt-pt-comp8.ctb",

        [(BrailleLanguage.ES, BrailleDotMode.SixDot)] = "es-g1.ctb",
        [(BrailleLanguage.ES, BrailleDotMode.EightDot)] = "Es-Es-G0.utb",

        [(BrailleLanguage.FR, BrailleDotMode.SixDot)] = "fr-bfu-comp6.utb",
        [(BrailleLanguage.FR, BrailleDotMode.EightDot)] = "fr-bfu-comp8.utb",

        [(BrailleLanguage.UK, BrailleDotMode.SixDot)] = "en-gb-g1.utb",
        [(BrailleLanguage.UK, BrailleDotMode.EightDot)] = "en-gb-comp8.ctb",

        [(BrailleLanguage.IT, BrailleDotMode.SixDot)] = "it-it-comp6.utb",
        [(BrailleLanguage.IT, BrailleDotMode.EightDot)] = "it-it-comp8.utb"
    };

    public static string GetTableFile(BrailleLanguage language, BrailleDotMode dotMode)
    {
        // Never returns null: any pair missing from Map, such as a language not listed here,
        // yields the Portuguese eight-dot table instead.
        return Map.TryGetValue((language, dotMode), out var file) ? file : "pt-pt-comp8.ctb";
    }
}
