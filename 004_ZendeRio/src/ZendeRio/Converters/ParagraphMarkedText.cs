using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Windows.Foundation;

namespace ZendeRio.Converters
{
    public static class ParagraphMarkedText
    {
        private const double NaturalLineHeightFactor = 1.2;

        /// <summary>
        /// Receives one diagnostic line from each successful GetActiveWordBounds call; it is not
        /// called when null.
        /// </summary>
        public static Action<string> DebugSink;

        // ── DependencyProperties ──────────────────────────────────────────────
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(string),
                typeof(ParagraphMarkedText),
                new PropertyMetadata(null, OnStructureChanged));

        /// <summary>
        /// Comma-separated integer offsets into the source text after "\r\n" and "\r" become "\n".
        /// Each offset shows a marker before that character.
        /// </summary>
        public static readonly DependencyProperty BookmarkOffsetsProperty =
            DependencyProperty.RegisterAttached("BookmarkOffsets", typeof(string),
                typeof(ParagraphMarkedText),
                new PropertyMetadata(null, OnStructureChanged));

        /// <summary>
        /// Its value is never read here. Any change only forces a rebuild, for example after the
        /// offsets list is changed in place.
        /// </summary>
        public static readonly DependencyProperty BookmarkVersionProperty =
            DependencyProperty.RegisterAttached("BookmarkVersion", typeof(int),
                typeof(ParagraphMarkedText),
                new PropertyMetadata(0, OnStructureChanged));

        public static readonly DependencyProperty IsBlockModeEnabledProperty =
            DependencyProperty.RegisterAttached("IsBlockModeEnabled", typeof(bool),
                typeof(ParagraphMarkedText),
                new PropertyMetadata(false, OnStructureChanged));

        public static readonly DependencyProperty WordsPerLineProperty =
            DependencyProperty.RegisterAttached("WordsPerLine", typeof(int),
                typeof(ParagraphMarkedText),
                new PropertyMetadata(0, OnStructureChanged));

        public static readonly DependencyProperty LinesPerBlockProperty =
            DependencyProperty.RegisterAttached("LinesPerBlock", typeof(int),
                typeof(ParagraphMarkedText),
                new PropertyMetadata(0, OnStructureChanged));

        /// <summary>
        /// Index into the newline-normalized source text. A negative value means no active
        /// highlight.
        /// </summary>
        public static readonly DependencyProperty ActiveHighlightStartProperty =
            DependencyProperty.RegisterAttached("ActiveHighlightStart", typeof(int),
                typeof(ParagraphMarkedText),
                new PropertyMetadata(-1, OnHighlightChanged));

        public static readonly DependencyProperty ActiveHighlightLengthProperty =
            DependencyProperty.RegisterAttached("ActiveHighlightLength", typeof(int),
                typeof(ParagraphMarkedText),
                new PropertyMetadata(0, OnHighlightChanged));

        public static readonly DependencyProperty HighlightBackgroundProperty =
            DependencyProperty.RegisterAttached("HighlightBackground", typeof(string),
                typeof(ParagraphMarkedText),
                new PropertyMetadata("#FFFF00", OnHighlightChanged));

        public static readonly DependencyProperty HighlightForegroundProperty =
            DependencyProperty.RegisterAttached("HighlightForeground", typeof(string),
                typeof(ParagraphMarkedText),
                new PropertyMetadata("#000000", OnHighlightChanged));

        public static readonly DependencyProperty IsHighlightEnabledProperty =
            DependencyProperty.RegisterAttached("IsHighlightEnabled", typeof(bool),
                typeof(ParagraphMarkedText),
                new PropertyMetadata(false, OnHighlightChanged));

        // ── Getters / setters ─────────────────────────────────────────────────
        public static string GetSource(DependencyObject obj) => (string)obj.GetValue(SourceProperty);
        public static void SetSource(DependencyObject obj, string value) => obj.SetValue(SourceProperty, value);

        public static string GetBookmarkOffsets(DependencyObject obj) => (string)obj.GetValue(BookmarkOffsetsProperty);
        public static void SetBookmarkOffsets(DependencyObject obj, string value) => obj.SetValue(BookmarkOffsetsProperty, value);

        public static int GetBookmarkVersion(DependencyObject obj) => (int)obj.GetValue(BookmarkVersionProperty);
        public static void SetBookmarkVersion(DependencyObject obj, int value) => obj.SetValue(BookmarkVersionProperty, value);

        public static bool GetIsBlockModeEnabled(DependencyObject obj) => (bool)obj.GetValue(IsBlockModeEnabledProperty);
        public static void SetIsBlockModeEnabled(DependencyObject obj, bool value) => obj.SetValue(IsBlockModeEnabledProperty, value);

        public static int GetWordsPerLine(DependencyObject obj) => (int)obj.GetValue(WordsPerLineProperty);
        public static void SetWordsPerLine(DependencyObject obj, int value) => obj.SetValue(WordsPerLineProperty, value);

        public static int GetLinesPerBlock(DependencyObject obj) => (int)obj.GetValue(LinesPerBlockProperty);
        public static void SetLinesPerBlock(DependencyObject obj, int value) => obj.SetValue(LinesPerBlockProperty, value);

        public static int GetActiveHighlightStart(DependencyObject obj) => (int)obj.GetValue(ActiveHighlightStartProperty);
        public static void SetActiveHighlightStart(DependencyObject obj, int value) => obj.SetValue(ActiveHighlightStartProperty, value);

        public static int GetActiveHighlightLength(DependencyObject obj) => (int)obj.GetValue(ActiveHighlightLengthProperty);
        public static void SetActiveHighlightLength(DependencyObject obj, int value) => obj.SetValue(ActiveHighlightLengthProperty, value);

        public static string GetHighlightBackground(DependencyObject obj) => (string)obj.GetValue(HighlightBackgroundProperty);
        public static void SetHighlightBackground(DependencyObject obj, string value) => obj.SetValue(HighlightBackgroundProperty, value);

        public static string GetHighlightForeground(DependencyObject obj) => (string)obj.GetValue(HighlightForegroundProperty);
        public static void SetHighlightForeground(DependencyObject obj, string value) => obj.SetValue(HighlightForegroundProperty, value);

        public static bool GetIsHighlightEnabled(DependencyObject obj) => (bool)obj.GetValue(IsHighlightEnabledProperty);
        public static void SetIsHighlightEnabled(DependencyObject obj, bool value) => obj.SetValue(IsHighlightEnabledProperty, value);

        // ── Property-changed handlers ─────────────────────────────────────────
        private static void OnStructureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only RichTextBlock targets react. On any other element these properties are stored
            // but have no effect.
            if (d is RichTextBlock rtb) Rebuild(rtb);
        }

        private static void OnHighlightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RichTextBlock rtb) ApplyHighlight(rtb);
        }

        // ── Structural rebuild ────────────────────────────────────────────────
        private static readonly SolidColorBrush MarkerBrush = new(
            ColorHelper.FromArgb(255, 136, 136, 136));

        /// <summary>
        /// Weak table, so a control's offset map is released together with the control.
        /// </summary>
        private static readonly ConditionalWeakTable<RichTextBlock, int[]> _offsetMaps = new();

        private static void Rebuild(RichTextBlock rtb)
        {
            rtb.Blocks.Clear();
            rtb.TextHighlighters.Clear();
            _recolors.Remove(rtb); // a recolor is tied to a run in the tree being cleared

            string text = GetSource(rtb);
            if (string.IsNullOrEmpty(text))
            {
                // Without a map, ApplyHighlight and both rect getters return early for an empty
                // source.
                _offsetMaps.Remove(rtb);
                return;
            }

            List<int> sortedOffsets = ParseOffsets(GetBookmarkOffsets(rtb));
            // The offset map and all offsets refer to this normalized string. For example,
            // "a\r\nb" becomes "a\nb", and "b" moves from index 3 to index 2.
            string normalized = text.Replace("\r\n", "\n").Replace('\r', '\n');

            // OFFSET MAP: original char index -> RichTextBlock plain-text index.
            // Consumed later to position the word highlight.
            int[] map = new int[normalized.Length + 1];
            // -1 marks characters that get no rendered position (the paragraph-separator
            // newlines). FillGaps replaces them later.
            for (int i = 0; i < map.Length; i++) map[i] = -1;

            // Split into paragraphs while CARRYING each paragraph's starting offset, so offsets
            // stay exact after "\n\n" is collapsed to a single break.
            List<(string Text, int Start)> paragraphs = SplitParagraphsWithOffsets(normalized);

            // Block mode is active only when enabled and both sizes are positive.
            bool blockModeOn = GetIsBlockModeEnabled(rtb);
            int wordsPerLine = GetWordsPerLine(rtb);
            int linesPerBlock = GetLinesPerBlock(rtb);
            bool blockMode = blockModeOn && wordsPerLine > 0 && linesPerBlock > 0;

            // The whole page is built into a single Paragraph.
            Paragraph paragraph = new Paragraph();
            int rendered = 0;           // running rendered index == RichTextBlock plain-text position
            bool firstParagraph = true;

            foreach ((string paragraphText, int paragraphStart) in paragraphs)
            {
                if (paragraphText.Length == 0)
                    continue;

                // Separate consecutive paragraphs with a line break and prefix each one with
                // the paragraph symbol so the reader can see where it starts.
                if (!firstParagraph)
                {
                    // A LineBreak counts as one plain-text character. This must match
                    // InlinePlainLength, or every later map entry shifts.
                    paragraph.Inlines.Add(new LineBreak());
                    rendered += 1;
                }
                // The marker occupies two rendered positions and no source character maps to it.
                paragraph.Inlines.Add(new Run { Text = "¶ ", Foreground = MarkerBrush });
                rendered += 2;

                rendered = EmitParagraph(paragraph, paragraphText, paragraphStart, sortedOffsets,
                                         blockMode, wordsPerLine, linesPerBlock,
                                         map, rendered);
                firstParagraph = false;
            }

            // Sentinel after the last char (= total rendered chars), then back-fill any gaps.
            map[normalized.Length] = rendered;
            // Example "ab\n\ncd": a->2, b->3, both separator newlines->3 (last good), then break
            // and marker give c->7, d->8, sentinel 9.
            FillGaps(map);

            rtb.Blocks.Add(paragraph);
            _offsetMaps.AddOrUpdate(rtb, map);
            ApplyHighlight(rtb);
        }

        /// <summary>Emits one paragraph as a single Run, or character-by-character when a
        /// bookmark marker or block line break needs to be interleaved. Fills <paramref name="map"/>
        /// for every character and returns the updated rendered index.</summary>
        private static int EmitParagraph(
            Paragraph paragraph, string paragraphText, int paragraphStart,
            List<int> sortedOffsets, bool blockActive, int wordsPerLine, int linesPerBlock,
            int[] map, int rendered)
        {
            int paragraphEnd = paragraphStart + paragraphText.Length;

            // Collect bookmark offsets inside this paragraph as local offsets.
            List<int> localBookmarks = new();
            // Relies on sortedOffsets being ascending (ParseOffsets sorts). Only offsets in
            // [paragraphStart, paragraphEnd) are taken, so one on a separator newline belongs to
            // no paragraph.
            int firstInParagraph = sortedOffsets.FindIndex(o => o >= paragraphStart);
            if (firstInParagraph >= 0)
            {
                for (int i = firstInParagraph; i < sortedOffsets.Count; i++)
                {
                    int global = sortedOffsets[i];
                    if (global >= paragraphEnd) break;
                    localBookmarks.Add(global - paragraphStart);
                }
            }

            // Without bookmarks or block breaks every character maps one-to-one after the current
            // rendered index.
            if (!blockActive && localBookmarks.Count == 0)
            {
                // No markup: one inline Run for the whole paragraph.
                for (int i = 0; i < paragraphText.Length; i++)
                    map[paragraphStart + i] = rendered + i;
                paragraph.Inlines.Add(new Run { Text = paragraphText });
                return rendered + paragraphText.Length;
            }

            List<(int Offset, int Breaks)> breakAfter = blockActive
                ? ComputeBlockBreaks(paragraphText, wordsPerLine, linesPerBlock)
                : null; // whitespace offsets replaced by line breaks, with their break count

            StringBuilder sb = new();

            void FlushPlain()
            {
                if (sb.Length > 0)
                {
                    paragraph.Inlines.Add(new Run { Text = sb.ToString() });
                    sb.Clear();
                }
            }

            int b = 0;
            int nextBreak = 0;
            for (int i = 0; i < paragraphText.Length; i++)
            {
                // Emit any bookmark positions that sit at this character before the character.
                while (b < localBookmarks.Count && localBookmarks[b] == i)
                {
                    FlushPlain();
                    paragraph.Inlines.Add(new Run { Text = "📍" });
                    // The pin is a surrogate pair, so Length is 2. InlinePlainLength counts the
                    // same Run.Text.Length.
                    rendered += "📍".Length;
                    b++;
                }

                // The whitespace character at a break offset is dropped and replaced by the
                // breaks. Its map entry points at the position just after them, so it is never
                // rendered itself.
                if (breakAfter != null && nextBreak < breakAfter.Count && breakAfter[nextBreak].Offset == i)
                {
                    FlushPlain();
                    for (int br = 0; br < breakAfter[nextBreak].Breaks; br++)
                    {
                        paragraph.Inlines.Add(new LineBreak());
                        rendered++;
                    }
                    nextBreak++;
                    map[paragraphStart + i] = rendered;
                }
                else
                {
                    map[paragraphStart + i] = rendered;
                    rendered += 1;
                    sb.Append(paragraphText[i]);
                }
            }

            // Trailing bookmark at paragraph end (e.g. saved exactly at paragraph end).
            while (b < localBookmarks.Count)
            {
                FlushPlain();
                paragraph.Inlines.Add(new Run { Text = "📍" });
                rendered += "📍".Length;
                b++;
            }

            FlushPlain();
            return rendered;
        }

        // ── Search-match highlight ────────────────────────────────────────────
        // Original-text char positions are mapped onto the RichTextBlock's rendered positions
        // (offset map built during Rebuild), and the run holding the match is split so the
        // matched piece gets the highlight foreground.

        /// <summary>The recolored ORIGINAL run (and where it sat), so the recolor can
        /// be reverted before the next recolor or when highlighting is disabled.</summary>
        private sealed class Recolor
        {
            /// <summary>
            /// Para and Index locate the pieces, Count is how many pieces replaced Original (1 to
            /// 3).
            /// </summary>
            public Paragraph Para;
            public int Index;
            public Run Original;
            public int Count;
        }
        private static readonly ConditionalWeakTable<RichTextBlock, Recolor> _recolors = new();

        private static void ApplyHighlight(RichTextBlock rtb)
        {
            // Restoring before anything else keeps Index valid. A second split on top of an
            // unrestored one would leave pieces that can no longer be removed.
            rtb.TextHighlighters.Clear();
            RestoreRecolor(rtb); // undo the previous recolor before evaluating the new one

            if (!GetIsHighlightEnabled(rtb)) return;

            int start = GetActiveHighlightStart(rtb);
            int length = GetActiveHighlightLength(rtb);
            if (start < 0 || length <= 0) return;

            if (!_offsetMaps.TryGetValue(rtb, out int[] map) || map.Length == 0) return;
            if (start >= map.Length) return; // source metrics disagree with rendered plain text

            // The rendered range end is EXCLUSIVE: one past the rendered position of the
            // match's last character.
            int end = Math.Min(start + length - 1, map.Length - 1);
            int rStart = map[start];
            int rEnd = map[end] + 1;
            if (rStart < 0 || rEnd <= rStart) return;

            // Split the run holding [rStart,rEnd) and give the middle piece the highlight foreground.

            if (rtb.Blocks.Count == 0 || !(rtb.Blocks[0] is Paragraph para)) return;

            int acc = 0;
            InlineCollection inls = para.Inlines;
            for (int i = 0; i < inls.Count; i++)
            {
                Inline il = inls[i];
                int plen = InlinePlainLength(il);
                // Only a match lying wholly inside one Run is recolored. A match crossing a
                // marker, a break or a run boundary gets no recolor.
                if (rStart >= acc && rEnd <= acc + plen)
                {
                    if (il is Run r)
                    {
                        string t = r.Text ?? "";
                        int ts = rStart - acc, te = rEnd - acc;
                        if (ts < 0 || te > t.Length || te <= ts) return; // map disagrees with the run's text — never guess
                        string before = t.Substring(0, ts);
                        string mid = t.Substring(ts, te - ts);
                        string after = t.Substring(te);

                        // Parse the highlight foreground ('#AARRGGBB' / '#RRGGBB'), falling back to black.
                        SolidColorBrush hiBrush = BrushFromHex(GetHighlightForeground(rtb), Colors.Black);

                        // Only the matched span gets the highlight foreground; the rest of the
                        // run keeps the run's current foreground.
                        List<Inline> pieces = new List<Inline>(3);
                        if (before.Length > 0) pieces.Add(new Run { Text = before, Foreground = r.Foreground });
                        pieces.Add(new Run { Text = mid, Foreground = hiBrush });
                        if (after.Length > 0) pieces.Add(new Run { Text = after, Foreground = r.Foreground });

                        inls.RemoveAt(i);
                        // Inserting in reverse at the same index leaves the pieces in
                        // before/mid/after order.
                        for (int k = pieces.Count - 1; k >= 0; k--) inls.Insert(i, pieces[k]);

                        // Remember the ORIGINAL run so RestoreRecolor can put it back verbatim.
                        _recolors.AddOrUpdate(rtb, new Recolor
                        {
                            Para = para, Index = i, Original = r, Count = pieces.Count,
                        });
                        // At most one recolor exists per control at a time, which is what
                        // RestoreRecolor assumes.
                        return;
                    }
                }
                acc += plen;
            }
        }

        /// <summary>Reverses the last recolor: removes the split-run pieces and restores the ONE
        /// original run, by reference, at the same index.</summary>
        private static void RestoreRecolor(RichTextBlock rtb)
        {
            if (!_recolors.TryGetValue(rtb, out Recolor re)) return;
            // Removed before the checks, so a restore that cannot be applied is not retried.
            _recolors.Remove(rtb);

            InlineCollection inls = re.Para?.Inlines;
            if (inls == null) return;

            // Bounds check: the collection may have been rebuilt since the recolor was made.
            if (re.Index < 0 || re.Index + re.Count > inls.Count) return;

            // Remove the N split-run pieces (occupying [re.Index, re.Index+N)) then re-insert the
            // ONE original Run instance at the same index.
            for (int k = 0; k < re.Count; k++) inls.RemoveAt(re.Index);
            // The same Run instance is put back, so anything holding a reference to it stays
            // valid.
            inls.Insert(re.Index, re.Original);
        }

        /// <summary>Rendered rect of the first character of the active highlight.</summary>
        public static Rect? GetActiveWordRect(RichTextBlock rtb)
        {
            int start = GetActiveHighlightStart(rtb);
            int length = GetActiveHighlightLength(rtb);
            if (start < 0 || length <= 0) return null;
            if (!_offsetMaps.TryGetValue(rtb, out int[] map) || map.Length == 0) return null;
            if (start >= map.Length) return null;

            int rStart = map[start];
            if (rStart < 0) return null;

            // Any exception from the layout query is turned into null.
            try
            {
                TextPointer p = GetPointerForPlainIndex(rtb, rStart);
                return p?.GetCharacterRect(LogicalDirection.Forward);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Walks the inlines with the same length rules as the rendered counter. An index past the
        /// last inline gives the paragraph's ContentEnd.
        /// </summary>
        private static TextPointer GetPointerForPlainIndex(RichTextBlock rtb, int plainIndex)
        {
            if (rtb.Blocks.Count == 0 || !(rtb.Blocks[0] is Paragraph para))
                return null;

            int acc = 0;
            foreach (Inline il in para.Inlines)
            {
                int plen = InlinePlainLength(il);
                if (plainIndex < acc + plen)
                {
                    if (il is Run r)
                    {
                        // Clamped to the run's text so GetPositionAtOffset never gets a position
                        // outside the run.
                        int offset = Math.Max(0, Math.Min(plainIndex - acc, r.Text?.Length ?? 0));
                        if (r.ContentStart is TextPointer cp)
                            return cp.GetPositionAtOffset(offset, LogicalDirection.Forward) ?? r.ContentStart;
                        return r.ContentStart;
                    }
                    if (il is LineBreak lb)
                        return lb.ElementStart;
                }
                acc += plen;
            }
            return para.ContentEnd;
        }

        /// <summary>
        /// Must agree with the rendered counting in Rebuild and EmitParagraph: Run = text length,
        /// LineBreak = 1, anything else = 0.
        /// </summary>
        private static int InlinePlainLength(Inline inline)
        {
            if (inline is Run r) return r.Text?.Length ?? 0;
            if (inline is LineBreak) return 1;
            return 0;
        }

        /// <summary>Bounds of the CURRENT search-match word on the RichTextBlock's own layout,
        /// or null when nothing is highlighted. The horizontal extent spans from the start
        /// character to the end character (start character only when they are on different
        /// lines); the vertical band is derived from the font size around the line's baseline.</summary>
        public static Rect? GetActiveWordBounds(RichTextBlock rtb)
        {
            if (!GetIsHighlightEnabled(rtb)) return null;

            int start = GetActiveHighlightStart(rtb);
            int length = GetActiveHighlightLength(rtb);
            if (start < 0 || length <= 0) return null;
            if (!_offsetMaps.TryGetValue(rtb, out int[] map) || map.Length == 0) return null;
            if (start >= map.Length) return null;

            int end = Math.Min(start + length - 1, map.Length - 1);
            int rStart = map[start];
            int rEndInclusive = map[end];
            int rEnd = rEndInclusive + 1; // contract: range end is EXCLUSIVE (plain string-method convention)
            if (rStart < 0 || rEnd <= rStart) return null;

            try
            {
                TextPointer spStart = GetPointerForPlainIndex(rtb, rStart);
                // rEnd is one past the match, so reading Backward from it gives the rect of the
                // match's last character.
                TextPointer spEnd = GetPointerForPlainIndex(rtb, rEnd);
                if (spStart == null || spEnd == null) return null;

                Rect startChar = spStart.GetCharacterRect(LogicalDirection.Forward);
                Rect endChar = spEnd.GetCharacterRect(LogicalDirection.Backward);
                if (startChar.Height <= 0) return null;

                double wordLeft = startChar.Left;
                double wordTop = startChar.Top;
                double wordHeight = startChar.Height;
                // Same line: measure through the end character. Otherwise use the start character's width.
                bool sameLine = Math.Abs(endChar.Top - startChar.Top) < 0.5;
                double wordWidth = sameLine
                    ? Math.Max(endChar.Left + endChar.Width - wordLeft, startChar.Width)
                    : startChar.Width;

                // Band of font-size height plus padding, centered above the line bottom.
                double lineBottom = wordTop + wordHeight;
                double padY = 2.0;
                double bandHeight = rtb.FontSize + 2.0 * padY;
                // Example: FontSize 20, character top 100, height 26: line bottom 126, band height
                // 24, band top 126 - 7 - 12 = 107.
                double bandTop = lineBottom - rtb.FontSize * 0.35 - bandHeight / 2.0;

                DebugSink?.Invoke($"[HL] start={start} len={length} rStart={rStart} rEnd={rEnd} font={rtb.FontSize:F1} " +
                    $"| rectStart(L={startChar.Left:F1},T={startChar.Top:F1},W={startChar.Width:F1},H={startChar.Height:F1}) " +
                    $"rectEnd(L={endChar.Left:F1},T={endChar.Top:F1},W={endChar.Width:F1},H={endChar.Height:F1}) sameLine={sameLine} " +
                    $"| final(L={wordLeft:F1},T={bandTop:F1},W={wordWidth:F1},H={bandHeight:F1})");

                return new Rect(wordLeft, bandTop, wordWidth, bandHeight);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Fills gaps (-1) with the last mapped rendered index.</summary>
        private static void FillGaps(int[] map)
        {
            // Starting at 0 maps leading gaps, such as newlines before the first paragraph, to
            // rendered position 0.
            int lastGood = 0;
            for (int i = 0; i < map.Length; i++)
            {
                if (map[i] < 0) map[i] = lastGood;
                else lastGood = map[i];
            }
        }

        /// <summary>Converts '#AARRGGBB'/'#RRGGBB' to a SolidColorBrush, or a fallback on parse failure.</summary>
        private static SolidColorBrush BrushFromHex(string hex, Windows.UI.Color fallback)
        {
            if (string.IsNullOrWhiteSpace(hex)) return new SolidColorBrush(fallback);
            try
            {
                // Any length other than 8 is read as RRGGBB with full alpha. Too short a string
                // throws inside Substring and falls back.
                string h = hex.Replace("#", "");
                byte a = 255; int o = 0;
                if (h.Length == 8) { a = Convert.ToByte(h.Substring(0, 2), 16); o = 2; }
                byte rr = Convert.ToByte(h.Substring(o, 2), 16), gg = Convert.ToByte(h.Substring(o + 2, 2), 16), bb = Convert.ToByte(h.Substring(o + 4, 2), 16);
                return new SolidColorBrush(Windows.UI.Color.FromArgb(a, rr, gg, bb));
            }
            catch { return new SolidColorBrush(fallback); }
        }

        // ── Helpers ───────────────────────────────────────────────────────────

        /// <summary>
        /// Returns the whitespace offset following every <paramref name="wordsPerLine"/>-th word,
        /// with the number of line breaks to put there: two at the end of every
        /// <paramref name="linesPerBlock"/>-th line (block separator), one otherwise.
        /// </summary>
        private static List<(int Offset, int Breaks)> ComputeBlockBreaks(string text, int wordsPerLine, int linesPerBlock)
        {
            List<(int Offset, int Breaks)> breaks = new();
            if (wordsPerLine <= 0 || linesPerBlock <= 0 || text.Length == 0) return breaks;

            int wordNumber = 0;
            bool inWord = false;
            // A word is counted only when whitespace follows it, so the last word of the text
            // never gets a break. Only the first whitespace after a word can become a break;
            // further whitespace stays as text.
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    inWord = true;
                }
                else if (inWord)
                {
                    wordNumber++;
                    if (wordNumber % wordsPerLine == 0)
                    {
                        // Example wordsPerLine=3, linesPerBlock=2: one break after word 3, two
                        // after word 6, one after word 9.
                        int extra = (wordNumber / wordsPerLine) % linesPerBlock == 0 ? 2 : 1;
                        breaks.Add((i, extra));
                    }
                    inWord = false;
                }
            }
            return breaks;
        }

        /// <summary>
        /// Splits normalized text (no \r) into paragraphs, carrying the RAW source start
        /// offset of each paragraph so word offsets stay exact even when "\n\n" is one symbol.
        /// </summary>
        private static List<(string Text, int Start)> SplitParagraphsWithOffsets(string normalized)
        {
            List<(string, int)> paragraphs = new List<(string, int)>();
            // Only runs of two or more newlines separate paragraphs. A single "\n" stays inside
            // the paragraph text.
            Regex breaks = new Regex(@"\n{2,}");

            int cursor = 0;
            foreach (Match match in breaks.Matches(normalized))
            {
                // Leading, trailing or adjacent separators never produce an empty paragraph. Start
                // is an index into the normalized string.
                if (match.Index > cursor)
                    paragraphs.Add((normalized.Substring(cursor, match.Index - cursor), cursor));
                cursor = match.Index + match.Length;
            }

            if (cursor < normalized.Length)
                paragraphs.Add((normalized.Substring(cursor), cursor));

            return paragraphs;
        }

        private static List<int> ParseOffsets(string csv)
        {
            var offsets = new List<int>();
            if (string.IsNullOrWhiteSpace(csv)) return offsets;
            foreach (var part in csv.Split(','))
            {
                // Entries that fail to parse are skipped and duplicates are kept. Default integer
                // parsing allows surrounding spaces, so "3, 7" works.
                if (int.TryParse(part, out int v)) offsets.Add(v);
            }
            // Sorted so EmitParagraph can stop at the first offset past a paragraph.
            offsets.Sort();
            return offsets;
        }
    }
}
