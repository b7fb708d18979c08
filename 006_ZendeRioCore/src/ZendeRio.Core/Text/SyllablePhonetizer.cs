/*
 * Turns one Portuguese word into PhoneticSyllable values, each with an IPA string and a stress
 * flag. Brazilian rules apply when the language tag starts with pt-BR, and European rules apply
 * otherwise. Phonetize first looks in a shared, locked override table keyed by variant and
 * lowercase word, and a hit returns the stored syllables as written. Otherwise
 * PortugueseSyllabifier splits the word, the stressed syllable is chosen, and each syllable is cut
 * into onset, nucleus and coda. Those three parts are converted in that order, using the
 * neighbouring syllables as context. A stressed syllable made of a lone vowel may be switched to
 * text or spelling output.
 */
using System.Text;

namespace ZendeRio.Core.Text;

/// <summary>
/// Separa silabicamente uma palavra e transcreve cada sílaba em um código fonético.
/// </summary>
public static class SyllablePhonetizer
{
    /// <summary>
    /// Parses one line of the form word=syll|syll. Blank lines, lines starting with '#', lines with
    /// nothing before '=' and lines with no syllables are ignored. The word is trimmed and
    /// lowercased, and '~' becomes the combining tilde placed after the preceding letter. A later
    /// line for the same word and variant replaces the earlier one.
    /// </summary>
    public static void AddOverride(string line, string language)
    {
        if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith('#')) return;
        var eq = line.IndexOf('=');
        // A result of -1 (no '=') and a result of 0 (an empty word) are both rejected here.
        if (eq <= 0) return;
        var word = line[..eq].Trim().ToLowerInvariant();
        var parts = line[(eq + 1)..].Trim().Replace('~', Tilde)
                                   .Split('|', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        // Written under the same lock that Phonetize reads with. For example, "ao=ˈau" with
        // "pt-PT" is stored under "PT:ao".
        lock (_overrides) _overrides[Key(word, language)] = parts;
    }

    /// <summary>
    /// Tilde is appended after a vowel to nasalize it; Long is appended after most single-vowel
    /// nuclei, and Stress is prefixed to the stressed syllable.
    /// </summary>
    private const char Tilde = '\u0303';
    private const string Long = "ː";
    private const string Stress = "ˈ";

    /// <summary>
    /// Vowels drives both syllable parsing and the no-vowel rejection; 'ü' counts as a vowel, 'y'
    /// does not.
    /// </summary>
    private static readonly HashSet<char> Vowels = new("aeiouáéíóúâêôãõàü".ToCharArray());
    /// <summary>
    /// Only these marks fix stress in the first pass of FindStressedSyllable; 'ã' and 'õ' are
    /// checked in a separate, later pass.
    /// </summary>
    private static readonly HashSet<char> AcuteOrCircumflex = new("áéíóúâêôà".ToCharArray());
    /// <summary>
    /// A front vowel softens c and g, and it makes the u of qu/gu silent.
    /// </summary>
    private static readonly HashSet<char> FrontVowels = new("eiéêíẽ".ToCharArray());

    /// <summary>
    /// Keys have the form "BR:word" or "PT:word", compared ordinally.
    /// </summary>
    private static readonly Dictionary<string, string[]> _overrides = new(StringComparer.Ordinal);

    /// <summary>
    /// Seeds the table with European-Portuguese entries. Under the PT key they apply to every
    /// language tag that does not start with pt-BR.
    /// </summary>
    static SyllablePhonetizer()
    {
        foreach (var ov in new[]
        {
            "ao=ˈau", "aos=ˈauʃ", "história=iʃ|ˈtɔː|ɾiɐ", "muito=ˈmu~i~|tuː",
            "muita=ˈmu~i~|tɐː", "muitos=ˈmu~i~|tuʃ", "muitas=ˈmu~i~|tɐʃ",
            "mesmo=ˈmeːʒ|muː", "mesma=ˈmeːʒ|mɐː",
        })
            AddOverride(ov, "pt-PT");
    }

    /// <summary>'x' pronunciado como 'ks' ou 's' em algumas palavras.</summary>
    private static readonly Dictionary<string, string> _xSound = new(StringComparer.Ordinal)
    {
        ["táxi"] = "ks", ["tóxico"] = "ks", ["fixo"] = "ks", ["fixa"] = "ks",
        ["sexo"] = "ks", ["anexo"] = "ks", ["reflexo"] = "ks", ["complexo"] = "ks",
        ["conexão"] = "ks", ["léxico"] = "ks", ["oxigénio"] = "ks", ["flexível"] = "ks",
        ["sintaxe"] = "ks", ["axila"] = "ks", ["fluxo"] = "ks",
        ["próximo"] = "s", ["próxima"] = "s", ["máximo"] = "s", ["máxima"] = "s",
        ["auxílio"] = "s", ["trouxe"] = "s", ["sintaxe"] = "ks",
    };

    /// <summary>
    /// For example, ("táxi", "pt-BR") gives "BR:táxi", and a null or any other tag gives a "PT:"
    /// prefix.
    /// </summary>
    private static string Key(string word, string language) => Variant(language) + ":" + word;

    /// <summary>Variante usada para escolher a pronúncia: "BR" ou "PT".</summary>
    private static string Variant(string? language) =>
        language is not null && language.StartsWith("pt-BR", StringComparison.OrdinalIgnoreCase) ? "BR" : "PT";

    /// <summary>
    /// Returns an empty list for an empty word, a word with no vowel, or a word containing any
    /// non-letter such as a hyphen or digit.
    /// </summary>
    public static IReadOnlyList<PhoneticSyllable> Phonetize(string word, string language)
    {
        if (string.IsNullOrEmpty(word)) return Array.Empty<PhoneticSyllable>();
        var br = Variant(language) == "BR";

        var lower = word.ToLowerInvariant();
        if (!lower.Any(c => Vowels.Contains(c))) return Array.Empty<PhoneticSyllable>(); // sem vogais
        if (lower.Any(c => !char.IsLetter(c))) return Array.Empty<PhoneticSyllable>(); // letras puras

        // Syllabified even when an override exists, so the override can reuse the syllable texts.
        var sylls = PortugueseSyllabifier.Syllabify(lower);
        string[]? author;
        // A lookup by the lowercased word, so "Muito" and "muito" find the same entry.
        lock (_overrides) _overrides.TryGetValue(Key(lower, language), out author);
        if (author is not null)
        {
            var overridden = new List<PhoneticSyllable>(author.Length);
            for (var i = 0; i < author.Length; i++)
            {
                // Syllable texts are copied only when the override and the syllabifier agree on
                // the count. Otherwise the first entry carries the whole original word and the
                // rest get empty text. The stress flag is simply whether the entry contains ˈ.
                var text = i < sylls.Count && author.Length == sylls.Count ? sylls[i] : (i == 0 ? word : "");
                overridden.Add(new PhoneticSyllable(text, author[i], author[i].Contains(Stress), SyllableRender.Ipa, "", false));
            }
            return overridden;
        }

        // Stress is found on the raw syllable strings, before they are cut into parts.
        var stressIdx = FindStressedSyllable(sylls);
        var parsed = sylls.Select(ParseSyllable).ToList();

        var result = new List<PhoneticSyllable>(parsed.Count);
        for (var i = 0; i < parsed.Count; i++)
        {
            var cur = parsed[i];
            // prev and next are null at the word edges, and the Ipa helpers treat null as "no
            // neighbour".
            var prev = i > 0 ? parsed[i - 1] : null;
            var next = i + 1 < parsed.Count ? parsed[i + 1] : null;
            var stressed = i == stressIdx;
            var last = i == parsed.Count - 1;

            var sb = new StringBuilder();
            // The stress mark goes before the onset consonants, so "ca" stressed gives "ˈka…".
            if (stressed) sb.Append(Stress);
            sb.Append(OnsetIpa(cur, prev, i == 0, last, stressed, lower, br));
            sb.Append(NucleusIpa(cur, prev, next, stressed, i == 0, last, br));
            sb.Append(CodaIpa(cur, next, last, br));
            var ipa = sb.ToString();

            // Sílaba tônica que é só uma vogal: a/é/ó saem como texto ou soletradas,
            // o resto fica em IPA.
            var alone = cur.Onset.Length == 0 && cur.Coda.Length == 0 && cur.Nucleus.Length == 1;
            // Only a stressed syllable that is a single vowel with no consonants can be replaced.
            // For example, the word "é" yields ipa "ˈɛː", which strips to "ɛ" and becomes Text
            // render with "é". A lone unstressed vowel keeps its IPA but is still flagged through
            // alone.
            var bare = alone && stressed ? BareStressedVowel(ipa) : null;
            if (bare is { } b)
                result.Add(new PhoneticSyllable(sylls[i], b.Ipa, stressed, b.Render, b.Text, isBareVowel: true));
            else
                result.Add(new PhoneticSyllable(sylls[i], ipa, stressed, SyllableRender.Ipa, "", alone));
        }
        return result;
    }

    /// <summary>
    /// Só vogel acentuada: o texto pelo qual deve ser pronunciada ("á", "é", "ó") e a renderização.
    /// </summary>
    private static (string Ipa, SyllableRender Render, string Text)? BareStressedVowel(string ipa) => ipa.Replace(Stress, "").Replace(Long, "") switch
    {
        "a" => (ipa, SyllableRender.Text, "á"),
        "ɛ" => (ipa, SyllableRender.Text, "é"),
        "ɔ" => (ipa, SyllableRender.Spell, "ó"),
        "e" => (Stress + "e", SyllableRender.Ipa, ""),
        "o" => (Stress + "o", SyllableRender.Ipa, ""),
        "u" => (Stress + "u", SyllableRender.Ipa, ""),
        _ => null,
    };

    /// <summary>
    /// The onset is everything before the first vowel, the nucleus is the following run of vowels,
    /// and the coda is the rest.
    /// </summary>
    private static Syl ParseSyllable(string s)
    {
        var syl = new Syl { Text = s };
        var i = 0;
        while (i < s.Length)
        {
            var c = s[i];
            if (!Vowels.Contains(c)) { i++; continue; }
            // The u of q/g followed by another vowel joins the onset. "que" gives onset "qu" and
            // nucleus "e", and "gua" gives onset "gu" and nucleus "a".
            if (c == 'u' && i > 0 && (s[i - 1] == 'q' || s[i - 1] == 'g') && i + 1 < s.Length && Vowels.Contains(s[i + 1])) { i++; continue; }
            break;
        }
        syl.Onset = s[..i];
        var start = i;
        while (i < s.Length && Vowels.Contains(s[i])) i++;
        syl.Nucleus = s[start..i];
        syl.Coda = s[i..];
        return syl;
    }

    /// <summary>Índice da sílaba tônica, pelas regras do português.</summary>
    private static int FindStressedSyllable(IList<string> sylls)
    {
        // Each loop below needs at least two syllables, so Count - 2 is never negative there.
        if (sylls.Count == 1) return 0;
        // Acento gráfico tem precedência.
        for (var i = 0; i < sylls.Count; i++)
            if (sylls[i].Any(c => AcuteOrCircumflex.Contains(c))) return i;
        // Scanned from the end, so the last syllable with ã or õ is stressed. For example,
        // "coração" split as co|ra|ção gives index 2.
        for (var i = sylls.Count - 1; i >= 0; i--)
            if (sylls[i].Contains('ã') || sylls[i].Contains('õ')) return i;
        // Em -am/-em/-ens, a tônica é na penúltima.
        var joined = string.Concat(sylls);
        // A -am, -em or -ens ending is checked before the final-vowel rule.
        if (joined.EndsWith("am") || joined.EndsWith("em") || joined.EndsWith("ens"))
            return sylls.Count - 2;
        // Última letra da palavra (ignorando s final).
        var lastLetter = joined.EndsWith('s') ? joined[..^1] : joined;
        var last = lastLetter.Length > 0 ? lastLetter[^1] : ' ';
        var lastIsVowel = last is 'a' or 'e' or 'o';
        return lastIsVowel ? sylls.Count - 2 : sylls.Count - 1;
    }

    // ---------- Ataque ----------

    private static string OnsetIpa(Syl s, Syl? prev, bool wordInitial, bool last, bool stressed, string word, bool br)
    {
        // Converts the onset letter by letter; nh, lh, ch, qu, gu, ss and rr are consumed as pairs
        // by advancing i.
        var onset = s.Onset;
        if (onset.Length == 0) return "";
        var sb = new StringBuilder();
        // True only when a previous syllable exists and has an empty coda, which puts an 's'
        // between vowels.
        var codaBefore = prev is { Coda.Length: 0 };
        // A syllable without a nucleus is treated as having a back vowel.
        var nuc = s.Nucleus.Length > 0 ? s.Nucleus[0] : 'a';
        var front = FrontVowels.Contains(nuc);
        // Só o PT-BR africaniza "t"/"d" antes de "i" e de "e" átono final.
        var palatal = br
            ? nuc is 'i' or 'í' || (nuc == 'e' && last && !stressed && s.Nucleus.Length == 1)
            : false;

        for (var i = 0; i < onset.Length; i++)
        {
            var c = onset[i];
            var nxt = i + 1 < onset.Length ? onset[i + 1] : '\0';
            switch (c)
            {
                // A lone h is skipped. nh, lh and ch never reach this case, because their first
                // letter consumes the h.
                case 'h': continue; // mudo
                case 'b' or 'f' or 'k' or 'm' or 'p' or 'v':
                    sb.Append(c); break;
                case 'n' when nxt == 'h':
                    sb.Append('ɲ'); i++; break;
                case 'n':
                    sb.Append('n'); break;
                case 't':
                    sb.Append(palatal && i == onset.Length - 1 ? "tʃ" : "t"); break;
                case 'd':
                    sb.Append(palatal && i == onset.Length - 1 ? "dʒ" : "d"); break;
                case 'l' when nxt == 'h':
                    sb.Append('ʎ'); i++; break;
                case 'l':
                    sb.Append('l'); break;
                case 'c' when nxt == 'h':
                    sb.Append('ʃ'); i++; break;
                case 'c':
                    // For example, "ce" and "ci" give s, while "ca" gives k.
                    sb.Append(front ? 's' : 'k'); break;
                case 'ç':
                    sb.Append('s'); break;
                case 'q' when nxt == 'u':
                    // Before a front vowel the u is silent, so "qui" gives k; otherwise "qua"
                    // gives kw.
                    sb.Append(front ? "k" : "kw"); i++; break;
                case 'q':
                    sb.Append('k'); break;
                case 'g' when nxt == 'u':
                    sb.Append(front ? "g" : "gw"); i++; break;
                case 'g':
                    // For example, "ge" gives ʒ and "ga" gives g.
                    sb.Append(front ? 'ʒ' : 'g'); break;
                case 'j':
                    sb.Append('ʒ'); break;
                case 'x':
                    // The choice depends on the whole word and on the previous syllable, not just
                    // the letter.
                    sb.Append(XOnset(word, wordInitial, prev, s)); break;
                case 'z':
                    sb.Append('z'); break;
                case 's' when nxt == 's':
                    sb.Append('s'); i++; break;
                // An 's' first in the onset after an open syllable is voiced. For example, ca|sa
                // gives z in the second syllable.
                case 's' when i == 0 && codaBefore && !PrevCodaIsS(prev):
                    sb.Append('z'); break;
                case 's':
                    sb.Append('s'); break;
                // A strong r (h in BR, ʀ in PT) comes from rr, from a word-initial r, or from an r
                // after a syllable with a coda such as hon|ra. Any other r is the tap ɾ.
                case 'r' when nxt == 'r':
                    sb.Append(br ? "h" : "ʀ"); i++; break;
                case 'r':
                    if (i == 0 && (wordInitial || prev?.Coda.Length > 0))
                        sb.Append(br ? "h" : "ʀ");
                    else
                        sb.Append('ɾ');
                    break;
                // w and y are mapped to v and i.
                case 'w':
                    sb.Append('v'); break;
                case 'y':
                    sb.Append('i'); break;
                // Any other letter is copied unchanged.
                default:
                    sb.Append(c); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// False when there is no previous syllable.
    /// </summary>
    private static bool PrevCodaIsS(Syl? prev) => prev?.Coda.EndsWith('s') == true;

    /// <summary>
    /// The lexicon is keyed by the whole word, so each x onset in a listed word gets the listed
    /// sound.
    /// </summary>
    private static string XOnset(string word, bool wordInitial, Syl? prev, Syl s)
    {
        // Palavras com outro som.
        if (_xSound.TryGetValue(word, out var lex)) return lex;
        // Prefixo "ex" + vogel: /z/, como em exame.
        if (prev?.Text == "e" && word.StartsWith("ex")) return "z";
        // Any other x is read as ʃ.
        return "ʃ";
    }

    // ---------- Núcleo ----------

    private static string NucleusIpa(Syl s, Syl? prev, Syl? next, bool stressed, bool first, bool last, bool br)
    {
        // A nucleus is nasal when the coda starts with m or n. CodaIpa later drops those letters,
        // so nasality is shown only here.
        var nuc = s.Nucleus;
        if (nuc.Length == 0) return "";
        var nasal = s.Coda.Length > 0 && (s.Coda[0] == 'm' || s.Coda[0] == 'n');
        // Ditongos:
        if (nuc.Length >= 2)
        {
            // Accents are stripped, but ã and õ are kept, so the nasal diphthongs still match
            // their own cases.
            switch (StripAccents(nuc))
            {
                case "ão": return "ɐ̃" + "ũ";
                case "ãe" or "ãi": return "ɐ̃" + "ĩ";
                case "õe": return "õ" + "ĩ";
                case "ai": return Nas(nasal, "ai");
                case "ei": return Nas(nasal, br ? "ei" : "ɐi");
                case "oi": return Nas(nasal, "oi");
                case "ou": return "ou";
                case "au": return Nas(nasal, "au");
                case "eu": return "eu";
                case "iu": return "iu";
                case "ui":
                    // For example, "cui" keeps u in the nucleus because c is not q/g, and it gives
                    // "wiː". Every other diphthong returns without the length mark.
                    return s.Onset.Length > 0 && "cqg".Contains(s.Onset[^1]) ? "wiː" : "ui";
                case "ia": return "i" + (br ? "a" : "ɐ");
                case "io": return "iu";
                case "ua": return "u" + (br ? "a" : "ɐ");
                case "uo": return "uu";
                case "ie": return "i" + (br ? "i" : "ə");
                default:
                    // Outros encontros: vogal a vogal.
                    return string.Concat(nuc.Select(c => SingleVowel(c, stressed, first && s.Onset.Length == 0, last, prev, next, alone: false, br, s)));
            }
        }

        // Single-vowel nucleus from here on.
        var v = nuc[0];
        if (nasal)
        {
            var coda = s.Coda;
            // -am átono e -em/-ens finais → ditongo nasal.
            if (last && v == 'a' && coda == "m" && !stressed) return "ɐ̃" + "ũ";
            if (last && (v == 'e' || v == 'é') && (coda == "m" || coda == "ns")) return "ɐ̃" + "ĩ";
            var baseVowel = v switch
            {
                'a' or 'á' or 'â' or 'ã' => br ? "a" : "ɐ",
                'e' or 'é' or 'ê' => "e",
                'i' or 'í' => "i",
                'o' or 'ó' or 'ô' or 'õ' => "o",
                'u' or 'ú' => "u",
                _ => "ɐ",
            };
            // For example, "cam" in pt-PT gives ɐ + tilde + ː.
            return baseVowel + Tilde + Long;
        }
        // ã and õ without a nasal coda are still nasal and long.
        if (v == 'ã') return "ɐ̃ː";
        if (v == 'õ') return "õː";
        return SingleVowel(v, stressed, first && s.Onset.Length == 0, last, prev, next, alone: true, br, s) + Long;
    }

    /// <summary>
    /// Puts the tilde after every character, so "ai" becomes a + tilde + i + tilde.
    /// </summary>
    private static string Nas(bool nasal, string ipa) => nasal ? string.Concat(ipa.Select(c => c.ToString() + Tilde)) : ipa;

    /// <summary>
    /// Maps one vowel to IPA using stress, position and the neighbours.
    /// </summary>
    private static string SingleVowel(char v, bool stressed, bool bareInitial, bool last, Syl? prev, Syl? next, bool alone, bool br, Syl s)
    {
        // Em PT-PT o "a" tônico se fecha diante do "m"/"n" da sílaba seguinte (cama, ano).
        var metaphony = !br && next is { Onset.Length: > 0 } && next.Onset[0] is 'm' or 'n';
        return v switch
        {
            'à' or 'á' => "a",
            'â' => br ? "a" : "ɐ",
            'a' => stressed && !metaphony || br ? "a" : "ɐ",
            'é' => "ɛ",
            'ê' => "e",
            'e' => stressed
                ? (OpenE(next, last, s) ? "ɛ" : "e")
                : br ? (last ? "i" : "e")
                    : (bareInitial ? "i" : (next is { Onset.Length: 0 } ? "i" : "ə")),
            'í' or 'i' => "i",
            'ó' => "ɔ",
            'ô' => "o",
            'o' => stressed ? (OpenO(next, last, s) ? "ɔ" : "o") : (br ? (last ? "u" : "o") : "u"),
            'ú' or 'u' or 'ü' => "u",
            _ => "ɐ",
        };
    }

    /// <summary>
    /// In the last syllable, e is open when the coda starts with l. Elsewhere it is open when the
    /// next nucleus starts with plain 'a'.
    /// </summary>
    private static bool OpenE(Syl? next, bool last, Syl s) =>
        last ? s.Coda.StartsWith('l') : next?.Nucleus.Length > 0 && next!.Nucleus[0] == 'a'; // papel

    /// <summary>
    /// Uses the same rule as OpenE for o.
    /// </summary>
    private static bool OpenO(Syl? next, bool last, Syl s) =>
        last ? s.Coda.StartsWith('l') : next?.Nucleus.Length > 0 && next!.Nucleus[0] == 'a';

    /// <summary>
    /// Used only to match diphthongs; ã and õ pass through unchanged.
    /// </summary>
    private static string StripAccents(string n)
    {
        var sb = new StringBuilder(n.Length);
        foreach (var c in n)
            sb.Append(c switch
            {
                'à' or 'á' or 'â' => 'a',
                'é' or 'ê' => 'e',
                'í' => 'i',
                'ó' or 'ô' => 'o',
                'ú' or 'ü' => 'u',
                _ => c,
            });
        return sb.ToString();
    }

    // ---------- Coda ----------

    private static string CodaIpa(Syl s, Syl? next, bool last, bool br)
    {
        var coda = s.Coda;
        if (coda.Length == 0) return "";
        var sb = new StringBuilder();
        // The following onset's first letter decides voicing. Without a next syllable the sound is
        // voiceless.
        var voiced = next is { Onset.Length: > 0 } && "bdgvzmnlrj".Contains(next.Onset[0]);
        for (var i = 0; i < coda.Length; i++)
        {
            var c = coda[i];
            switch (c)
            {
                case 'h': continue;
                case 'm' or 'n': continue; // nasalidade já está no núcleo
                case 's' or 'x' or 'z':
                    // For example, "desde" gives a coda of ʒ in pt-PT and z in pt-BR before d. A
                    // final s gives ʃ in pt-PT and s in pt-BR.
                    if (c == 's' && next is { Onset.Length: > 0 } nx && nx.Onset[0] == 's') break; // o "s" seguinte já soa
                    // PT-BR: /s/ ou /z/; PT-PT: /ʃ/ ou /ʒ/, conforme a consoante seguinte.
                    sb.Append(br ? (voiced ? 'z' : 's') : (voiced ? 'ʒ' : 'ʃ'));
                    break;
                case 'l':
                    // A coda l is vocalized to u in pt-BR and is dark ɫ in pt-PT.
                    sb.Append(br ? 'u' : 'ɫ'); break;
                // Skipped so that only the following rr onset produces the strong r.
                case 'r' when next is { Onset.Length: > 0 } r2 && r2.Onset[0] == 'r':
                    continue; // 'r' redobrado deixou um dígrafo "rr" no ataque
                case 'r':
                    sb.Append('ɾ'); break;
                // These letters give k.
                case 'c' or 'k' or 'q':
                    sb.Append('k'); break;
                case 'ç':
                    sb.Append('s'); break;
                // Any other coda letter is copied unchanged.
                default:
                    sb.Append(c); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Filled only by ParseSyllable. Onset, Nucleus and Coda concatenate back to Text.
    /// </summary>
    private sealed class Syl
    {
        public string Text = "";
        public string Onset = "";
        public string Nucleus = "";
        public string Coda = "";
    }
}
