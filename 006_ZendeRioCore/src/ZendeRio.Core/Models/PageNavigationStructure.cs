/*
 * Turns plain text into a paragraph, sentence and word tree whose ranges are character offsets
 * into a rebuilt FullText, and saves or restores per-word boxes. FromPlainText and
 * PlainTextStructureBuilder.Build follow the same path: normalize line breaks, split into
 * paragraphs, join the paragraphs with a blank line into FullText, then cut each paragraph into
 * sentences with a punctuation regex and each sentence into space-separated words.
 * WordBoxPersistence.Extract flattens words that have a non-empty box into records keyed by start
 * and length. Rebuild turns those records back into a one-paragraph, one-sentence tree that
 * carries only ranges and boxes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZendeRio.Core.Models;

public class PageNavigationStructure
{
    /// <summary>
    /// All ranges point into the returned FullText, not into the input. Each paragraph is placed at
    /// the current FullText length before its text is appended. Blank or null input gives an empty
    /// structure.
    /// </summary>
    public static PageNavigationStructure FromPlainText(string text)
    {
        var structure = new PageNavigationStructure();

        if (string.IsNullOrWhiteSpace(text))
            return structure;

        var normalized = text.Replace("\r\n", "\n").Replace("\r", "\n").Trim();
        // A line that is empty or holds only whitespace ends a paragraph. Single line breaks stay
        // inside the paragraph and are turned into spaces below.
        var paragraphs = Regex.Split(normalized, @"\n\s*\n");
        var fullText = new StringBuilder();
        var paragraphId = 1;

        foreach (var paragraph in paragraphs)
        {
            var paraText = paragraph.Replace("\n", " ").Trim();
            if (string.IsNullOrWhiteSpace(paraText)) continue;

            // For "A.\n\nB.", the first paragraph spans 0..2 and the second starts at 4, after the
            // two-character separator.
            var paraStart = fullText.Length;
            var para = new ParagraphNode
            {
                Id = paragraphId++,
                Range = new TextRange(paraStart, paraStart + paraText.Length)
            };

            // Each match is a run of non-terminator characters followed by any terminators. "Hi
            // there. Bye!" yields "Hi there." at index 0 and " Bye!" at index 9.
            foreach (Match match in Regex.Matches(paraText, @"[^.!?]+[.!?]*"))
            {
                var sentenceText = match.Value.Trim();
                if (string.IsNullOrWhiteSpace(sentenceText)) continue;

                // Range comes from the untrimmed match while Text is trimmed, so Range can include
                // a leading space. For " Bye!" at offset 9, Range is 9..14 but Text is "Bye!".
                var sentence = new SentenceNode
                {
                    Id = para.Sentences.Count + 1,
                    Text = sentenceText,
                    Range = new TextRange(paraStart + match.Index, paraStart + match.Index + match.Length)
                };

                var tokens = sentenceText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var searchFrom = 0;

                foreach (var token in tokens)
                {
                    // The search runs in the untrimmed match so that rel is measured from
                    // sentence.Range.Start. Advancing searchFrom maps repeated tokens to
                    // successive occurrences. "Bye!" is found at rel 1, giving range 10..14.
                    var rel = match.Value.IndexOf(token, searchFrom);
                    if (rel < 0) continue;

                    sentence.Words.Add(new WordNode
                    {
                        Text = token,
                        Range = new TextRange(
                            sentence.Range.Start + rel,
                            sentence.Range.Start + rel + token.Length)
                    });

                    searchFrom = rel + token.Length;
                }

                para.Sentences.Add(sentence);
            }

            structure.Paragraphs.Add(para);
            fullText.Append(paraText);
            fullText.Append("\n\n");
        }

        // TrimEnd drops the separator appended after the last paragraph.
        structure.FullText = fullText.ToString().TrimEnd();
        return structure;
    }

    public List<ParagraphNode> Paragraphs { get; set; } = new();
    public string FullText { get; set; } = string.Empty;
    public int RotationAppliedDegrees { get; set; }
}

public class ParagraphNode
{
    public int Id { get; set; }
    public List<SentenceNode> Sentences { get; set; } = new();
    public TextRange Range { get; set; } = new();
}

public class SentenceNode
{
    public int Id { get; set; }
    public string Text { get; set; } = string.Empty;
    public List<WordNode> Words { get; set; } = new();
    public TextRange Range { get; set; } = new();
}

public class WordNode
{
    public string Text { get; set; } = string.Empty;
    public TextRange Range { get; set; } = new();
    /// <summary>
    /// A default struct has zero width and height, so IsEmpty is true until a box is assigned.
    /// </summary>
    public WordBox Box { get; set; }
}

public struct WordBox
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }

    public WordBox(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    /// <summary>
    /// A box with zero or negative width or height counts as empty.
    /// </summary>
    public bool IsEmpty => Width <= 0 || Height <= 0;
}

/// <summary>
/// Half-open range: Start is included and End is excluded, as Contains shows.
/// </summary>
public class TextRange
{
    public int Start { get; set; }
    public int End { get; set; }

    public TextRange() { }
    public TextRange(int start, int end)
    {
        Start = start;
        End = end;
    }

    /// <summary>
    /// An End before Start gives 0 rather than a negative length.
    /// </summary>
    public int Length => Math.Max(0, End - Start);

    public bool Contains(int index) => index >= Start && index < End;
}

public static class PlainTextStructureBuilder
{
    /// <summary>
    /// Unlike FromPlainText, this does not trim the whole input and splits only on two or more
    /// consecutive line feeds, so a line holding spaces does not end a paragraph. Runs of spaces
    /// and tabs are then collapsed to one space.
    /// </summary>
    public static PageNavigationStructure Build(string text)
    {
        var structure = new PageNavigationStructure();

        if (string.IsNullOrWhiteSpace(text))
            return structure;

        var normalized = text.Replace("\r\n", "\n").Replace('\r', '\n');

        // Paragraph = qualquer bloco separado por linha em branco.
        var paragraphTexts = Regex.Split(normalized, @"\n{2,}");

        var fullText = new StringBuilder();
        var paragraphId = 0;

        for (var p = 0; p < paragraphTexts.Length; p++)
        {
            var paraText = paragraphTexts[p].Replace('\n', ' ').Trim();
            if (paraText.Length == 0) continue;

            // Offsets refer to this collapsed text as stored in FullText, so they can differ from
            // positions in the input.
            paraText = Regex.Replace(paraText, @"[ \t]+", " ");

            var paraStart = fullText.Length;

            var paragraph = new ParagraphNode
            {
                Id = ++paragraphId,
                Range = new TextRange(paraStart, paraStart + paraText.Length)
            };

            BuildSentences(paragraph, paraText, paraStart);
            structure.Paragraphs.Add(paragraph);

            fullText.Append(paraText);
            // The separator follows every split piece except the last one. This is decided by
            // index, not by whether a later piece is kept.
            if (p < paragraphTexts.Length - 1)
                fullText.Append("\n\n");
        }

        structure.FullText = fullText.ToString();
        return structure;
    }

    /// <summary>
    /// globalOffset is the paragraph's start in FullText. Sentence and word ranges are built the
    /// same way as in FromPlainText.
    /// </summary>
    private static void BuildSentences(ParagraphNode paragraph, string text, int globalOffset)
    {
        foreach (Match m in Regex.Matches(text, @"[^.!?]+[.!?]*"))
        {
            var s = m.Value.Trim();
            if (string.IsNullOrWhiteSpace(s)) continue;

            var sentence = new SentenceNode
            {
                Id = paragraph.Sentences.Count + 1,
                Text = s,
                Range = new TextRange(globalOffset + m.Index, globalOffset + m.Index + m.Length)
            };

            // Palavra = qualquer token separado por espaço, dentro da sentença.
            var tokens = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var cursor = 0;
            foreach (var tok in tokens)
            {
                var rel = m.Value.IndexOf(tok, cursor);
                if (rel < 0) continue;

                sentence.Words.Add(new WordNode
                {
                    Text = tok,
                    Range = new TextRange(sentence.Range.Start + rel, sentence.Range.Start + rel + tok.Length)
                });
                cursor = rel + tok.Length;
            }

            paragraph.Sentences.Add(sentence);
        }
    }
}

public class PersistedWordBox
{
    public int S { get; set; }
    public int L { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double W { get; set; }
    public double H { get; set; }
}

/// <summary>
/// A word is identified only by its start offset and length. Restored boxes therefore line up only
/// with a structure whose FullText gives the same offsets.
/// </summary>
public static class WordBoxPersistence
{
    public static List<PersistedWordBox> Extract(PageNavigationStructure? structure)
    {
        var list = new List<PersistedWordBox>();
        if (structure == null) return list;

        foreach (var paragraph in structure.Paragraphs)
            foreach (var sentence in paragraph.Sentences)
                foreach (var word in sentence.Words)
                {
                    // Words with no assigned box or a zero-size box are left out of the list.
                    if (word.Box is { IsEmpty: false } box)
                    {
                        list.Add(new PersistedWordBox
                        {
                            S = word.Range.Start,
                            L = word.Range.Length,
                            X = box.X,
                            Y = box.Y,
                            W = box.Width,
                            H = box.Height
                        });
                    }
                }

        return list;
    }

    /// <summary>
    /// The result has empty FullText and word Text. Paragraph and sentence ranges stay at 0..0, and
    /// words keep the list order in one sentence with Id 1.
    /// </summary>
    public static PageNavigationStructure Rebuild(List<PersistedWordBox>? boxes)
    {
        var structure = new PageNavigationStructure();
        if (boxes == null || boxes.Count == 0) return structure;

        var sentence = new SentenceNode { Id = 1 };
        foreach (var b in boxes)
        {
            sentence.Words.Add(new WordNode
            {
                Range = new TextRange(b.S, b.S + b.L),
                Box = new WordBox(b.X, b.Y, b.W, b.H)
            });
        }

        var paragraph = new ParagraphNode { Id = 1 };
        paragraph.Sentences.Add(sentence);
        structure.Paragraphs.Add(paragraph);
        return structure;
    }
}
