using ZendeRio.Core.Enums;

namespace ZendeRio.Infrastructure.Braille;

/// <summary>
/// Fatia imutável do texto exibido num chunk do braille.
/// </summary>
public readonly struct BraillePage
{
    /// <summary>Conteúdo (já truncado/padded ao tamanho da window).</summary>
    public string Text { get; }

    /// <summary>Offset absoluto no texto fonte.</summary>
    public int StartIndex { get; }

    public int Length => Text.Length;

    public BraillePage(string text, int startIndex)
    {
        Text = text;
        StartIndex = startIndex;
    }
}

/// <summary>
/// Paginador de texto para o display braille, com dois modos:
/// <list type="bullet">
/// <item><description>FillLine — comportamento histórico (concatenar linhas em chunks de N).</description></item>
/// <item><description>WordBoundary — Word Wrap estilo JAWS: nunca parte uma palavra ao meio.
/// Greedy: acrescenta ("espaço" + "palavra") enquanto couber em N; senão faz flush e começa
/// novo chunk com a palavra inteira. Palavras maiores que N são partidas (sem alternativa útil).</description></item>
/// </list>
/// Os dois modos produzem ranges <c>[StartIndex, StartIndex+Length)</c> ordenados e
/// contíguos no texto fonte excepto por whitespace de padding no fim de chunks WordBoundary
/// (cujos chars caem no gap). Isto permite o mapeamento bidireccional célula ↔ offset
/// usado pelo panel (snap) e pelo sync de chunk por TTS.
/// </summary>
public static class BrailleTextPager
{
    public static IReadOnlyList<BraillePage> Paginate(string text, int cellCount, BraillePagingMode mode)
    {
        var pages = new List<BraillePage>();
        // Null or empty text, or a zero or negative cellCount, yields no pages. An unknown mode
        // also falls through with none.
        if (string.IsNullOrEmpty(text) || cellCount <= 0) return pages;

        switch (mode)
        {
            case BraillePagingMode.FillLine:
                PaginateFillLine(text, cellCount, pages);
                break;
            case BraillePagingMode.WordBoundary:
                PaginateWordBoundary(text, cellCount, pages);
                break;
        }

        return pages;
    }

    private static void PaginateFillLine(string text, int cellCount, List<BraillePage> pages)
    {
        // Line breaks count as ordinary cells. For example, 30 chars at 14 cells gives pages at 0
        // (14), 14 (14) and 28 (2).
        for (int i = 0; i < text.Length; i += cellCount)
        {
            int len = Math.Min(cellCount, text.Length - i);
            pages.Add(new BraillePage(text.Substring(i, len), i));
        }
    }

    private static void PaginateWordBoundary(string text, int cellCount, List<BraillePage> pages)
    {
        int i = 0;
        var window = new System.Text.StringBuilder(cellCount);
        int windowStart = -1;

        void Flush()
        {
            if (window.Length > 0)
            {
                pages.Add(new BraillePage(window.ToString(), windowStart));
                window.Clear();
                windowStart = -1;
            }
        }

        while (i < text.Length)
        {
            while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
            if (i >= text.Length) break;

            int wordStart = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i])) i++;
            int wordLen = i - wordStart;
            string word = text.Substring(wordStart, wordLen);

            // The earlier window is flushed first to keep pages in source order. The continue
            // leaves the window empty.
            if (wordLen > cellCount)
            {
                Flush();
                for (int p = 0; p < wordLen; p += cellCount)
                {
                    int len = Math.Min(cellCount, wordLen - p);
                    pages.Add(new BraillePage(word.Substring(p, len), wordStart + p));
                }
                continue;
            }

            // This is measured in source positions from windowStart, so all the original
            // whitespace between words counts. For example, with "ab" at 0 and "cd" at 4, needed
            // is 6.
            int needed = window.Length == 0 ? wordLen : wordStart + wordLen - windowStart;
            if (needed <= cellCount)
            {
                if (window.Length == 0) windowStart = wordStart;
                else window.Append(text, windowStart + window.Length, wordStart - windowStart - window.Length);
                window.Append(word);
            }
            else
            {
                // The word always fits a fresh window here because wordLen is at most cellCount.
                Flush();
                windowStart = wordStart;
                window.Append(word);
            }
        }

        Flush();
    }
}
