using System;
using System.Collections.Generic;

namespace ZendeRio.Core.Text;

/// <summary>
/// Portuguese syllabifier. Single-shot, deterministic rules:
///   1. Identify vowel blocks (groups of vowels that cannot be split).
///   2. Between adjacent vowel blocks, assign the intervocalic consonant(s)
///      to the SECOND block (onset rule).
///   3. Special case: if the word has ≥3 syllables, an accented vowel appears
///      before the last syllable, the penultimate syllable ends in an unaccented
///      weak vowel and the last syllable is a single unstressed strong vowel,
///      merge the last two syllables (crescent diphthong).
/// </summary>
public static class PortugueseSyllabifier
{
    static readonly HashSet<char> AllVowels = new("aeiouáéíóúâêôãõàü".ToCharArray());
    static readonly HashSet<char> StrongVowels = new("aeoáéóâêôãõà".ToCharArray());
    static readonly HashSet<char> WeakUnaccented = new("iuü".ToCharArray());
    static readonly HashSet<char> WeakAccented = new("íú".ToCharArray());
    static readonly HashSet<char> StressedVowels = new("áéíóúâêô".ToCharArray());

    static readonly HashSet<string> Digraphs = new(StringComparer.Ordinal)
    {
        "ch", "lh", "nh"
    };

    // Two-consonant onsets that are NEVER split.
    static readonly HashSet<string> ConsonantClusters = new(StringComparer.Ordinal)
    {
        "br", "pr", "cr", "dr", "gr", "fr", "tr", "vr", "bl", "pl", "cl", "fl",
        "gl", "tl", "vl", "qu", "gu"
    };

    public static List<string> Syllabify(string word)
    {
        if (string.IsNullOrEmpty(word)) return new List<string>();
        var w = word.ToLowerInvariant();
        var blocks = FindVowelBlocks(w);
        if (blocks.Count <= 1) return new List<string> { word };

        var cuts = new List<int>();
        cuts.Add(0);
        for (int i = 1; i < blocks.Count; i++)
        {
            var prevEnd = blocks[i - 1].end;
            var currStart = blocks[i].start;
            cuts.Add(DetermineCut(w, prevEnd, currStart));
        }
        cuts.Add(w.Length);

        // Crescent diphthong merge: if the word has ≥3 syllables, an accented vowel
        // before the last syllable, and the last two syllables form a crescent
        // diphthong, merge them.
        if (cuts.Count >= 4 && WordHasStressedSyllableBeforeEnd(w, cuts))
        {
            var cutEnd = cuts[^2];     // the cut that would end the last-but-one syllable
            var cutStart = cuts[^3];
            var lastStart = cutEnd;
            var lastEnd = cuts[^1];
            var pen = w.Substring(cutStart, lastStart - cutStart);
            var last = w.Substring(lastStart, lastEnd - lastStart);
            if (IsCrescenteFinalCandidate(pen, last))
            {
                cuts.RemoveAt(cuts.Count - 2);
            }
        }

        var result = new List<string>(cuts.Count - 1);
        for (int i = 0; i < cuts.Count - 1; i++)
        {
            var start = cuts[i];
            var len = cuts[i + 1] - start;
            if (len > 0) result.Add(word.Substring(start, len));
        }
        return result;
    }

    public static int CountSyllables(string word) => Syllabify(word).Count;

    // ───── Vowel block detection ─────

    static List<(int start, int end)> FindVowelBlocks(string w)
    {
        var blocks = new List<(int, int)>();
        int i = 0;
        while (i < w.Length)
        {
            if (IsVowelAt(w, i))
            {
                int start = i;
                i++;
                while (i < w.Length && IsVowelAt(w, i) && AreSameSyllableVowels(w, i - 1, i))
                    i++;
                blocks.Add((start, i));
            }
            else
            {
                i++;
            }
        }
        return blocks;
    }

    static bool IsVowelAt(string w, int i)
    {
        char c = w[i];
        if (!AllVowels.Contains(c)) return false;
        // "qu"/"gu" not broken
        if (c == 'u' && i > 0)
        {
            var p = w[i - 1];
            if (p == 'q' || p == 'g')
            {
                if (i + 1 < w.Length && AllVowels.Contains(w[i + 1]))
                    return false;   // Would be 'que'/'gue' — u is not a separate vowel.
            }
        }
        return true;
    }

    /// <summary>Whether prev vowel and curr vowel belong to the same block.</summary>
    static bool AreSameSyllableVowels(string w, int prev, int curr)
    {
        char p = w[prev];
        char c = w[curr];
        // Accented weak vowels always start a new block.
        if (WeakAccented.Contains(p) || WeakAccented.Contains(c)) return false;
        if (WeakUnaccented.Contains(c) && curr + 1 < w.Length && (w[curr + 1] == 'm' || w[curr + 1] == 'n')
            && (curr + 2 >= w.Length || !AllVowels.Contains(w[curr + 2]) || w[curr + 2] == 'h'))
            return false;   // 'im', 'in', 'um', 'un' (nasal at end of syllable) separates.
        // Nasal diphthongs ("ão", "ãe", "ãi", "õe").
        if (p == 'ã' && (c == 'e' || c == 'o' || c == 'i')) return true;
        if (p == 'õ' && c == 'e') return true;
        // Strong + weak unaccented = falling diphthong ("sei", "pau", "leu").
        if (StrongVowels.Contains(p) && WeakUnaccented.Contains(c)) return true;
        // Weak + weak unaccented = "iu", "ui", interpreted as diphthong.
        if (WeakUnaccented.Contains(p) && WeakUnaccented.Contains(c)) return true;
        return false;
    }

    // ───── Intervocalic cut ─────

    static int DetermineCut(string w, int prevVowelEnd, int currVowelStart)
    {
        int n = currVowelStart - prevVowelEnd;
        if (n == 0) return currVowelStart;                      // hiatus: adjacent vowel blocks
        if (n == 1) return prevVowelEnd;                        // V.CV: single consonant starts next syllable
        if (n == 2)
        {
            // Two consonants between: CV.CV rule (onset does not split)
            var pair = w.Substring(prevVowelEnd, 2);
            if (Digraphs.Contains(pair)) return prevVowelEnd;   // digraph stays together: "lha"
            if (ConsonantClusters.Contains(pair)) return prevVowelEnd;
            return prevVowelEnd + 1;                            // VC.CV otherwise
        }
        // 3+ consonants: assign last two to onset
        var lastPair = w.Substring(currVowelStart - 2, 2);
        if (Digraphs.Contains(lastPair) || ConsonantClusters.Contains(lastPair))
            return currVowelStart - 2;
        return currVowelStart - 1;
    }

    // ───── Crescent diphthong ─────

    static bool WordHasStressedSyllableBeforeEnd(string w, List<int> cuts)
    {
        // Stressed syllable = one containing at least one accented vowel.
        int startOfLast = cuts[^2];
        for (int i = 0; i < startOfLast; i++)
            if (StressedVowels.Contains(w[i])) return true;
        return false;
    }

    static bool IsCrescenteFinalCandidate(string penult, string last)
    {
        if (string.IsNullOrEmpty(penult) || string.IsNullOrEmpty(last)) return false;
        // Only a last syllable made of a single vowel qualifies.
        if (last.Length != 1) return false;
        char f = last[0];
        if (!StrongVowels.Contains(f)) return false;            // final weak vowel: skip
        if (StressedVowels.Contains(f)) return false;           // stressed final vowel: no merge
        // crescent diphthong = weak unaccented + final strong unstressed
        if (f == 'ã' || f == 'õ') return false;                // nasal final vowel: no merge
        char pen = penult[^1];
        return WeakUnaccented.Contains(pen);
    }
}
