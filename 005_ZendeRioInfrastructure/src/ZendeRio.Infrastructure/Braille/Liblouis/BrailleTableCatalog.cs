namespace ZendeRio.Infrastructure.Braille.Liblouis;

using System.Collections.Generic;
using ZendeRio.Core.Enums;

/// <summary>
/// Fonte única (offline) de verdade sobre o mapeamento de idioma e modo de pontos para nomes de arquivos
/// de tabelas Liblouis.
/// </summary>
public static class BrailleTableCatalog
{
    private static readonly Dictionary<(BrailleLanguage, BrailleDotMode), string> Map = new()
    {
        [(BrailleLanguage.Portuguese, BrailleDotMode.G1)] = "pt-pt-g1.utb",
        [(BrailleLanguage.Portuguese, BrailleDotMode.Comp8)] = "pt-pt-comp8.ctb",

        [(BrailleLanguage.PortugueseBrazil, BrailleDotMode.G1)] = "pt-pt-g1.utb",
        [(BrailleLanguage.PortugueseBrazil, BrailleDotMode.Comp8)] = "pt-pt-comp8.ctb",

        [(BrailleLanguage.Spanish, BrailleDotMode.G1)] = "es-g1.ctb",
        [(BrailleLanguage.Spanish, BrailleDotMode.Comp8)] = "Es-Es-G0.utb",

        [(BrailleLanguage.French, BrailleDotMode.G1)] = "fr-bfu-comp6.utb",
        [(BrailleLanguage.French, BrailleDotMode.Comp8)] = "fr-bfu-comp8.utb",

        [(BrailleLanguage.English, BrailleDotMode.G1)] = "en-gb-g1.utb",
        [(BrailleLanguage.English, BrailleDotMode.Comp8)] = "en-gb-comp8.ctb",

        [(BrailleLanguage.Italian, BrailleDotMode.G1)] = "it-it-comp6.utb",
        [(BrailleLanguage.Italian, BrailleDotMode.Comp8)] = "it-it-comp8.utb"
    };

    public static string GetTableFile(BrailleLanguage language, BrailleDotMode dotMode)
    {
        return Map.TryGetValue((language, dotMode), out var file) ? file : "pt-pt-comp8.ctb";
    }
}
