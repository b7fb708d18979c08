/*
 * Turns text into a single WAV for syllable-by-syllable reading. A regex splits the text into word
 * runs and non-word runs. Words with enough syllables are synthesized per syllable and the rest
 * whole, each clip coming from the cache or from the synthesis delegate. The PCM data of every
 * clip is appended to one stream, with the pending silence written before it. The first clip's fmt
 * chunk fixes the format for all later clips and for the header of the final WAV. A marker per
 * word records where its first clip starts.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Text;

namespace ZendeRio.Infrastructure.Services.Silabada
{
    /// <summary>
    /// Leitura silabada "colada": as palavras com pelo menos <see cref="Options.MinSyllables"/> sílabas
    /// são sintetizadas sílaba a sílaba (IPA do <see cref="SyllablePhonetizer"/>), as outras inteiras;
    /// cada clip vem da função de síntese (em cache) e os clips são colados num só WAV com os silêncios
    /// configurados entre sílabas, palavras e frases. Devolve também um marcador por palavra, com o
    /// instante em que a palavra começa no WAV. Pensa só em bytes: não depende do motor de voz.
    /// </summary>
    public sealed class SyllabicReadingBuilder
    {
        public sealed class Options
        {
            public int MinSyllables { get; set; } = 2;
            /// <summary>
            /// Silence between consecutive clips of a split word.
            /// </summary>
            public double SyllableGapSec { get; set; } = 0.3;
            public string Language { get; set; } = "pt-PT";
            /// <summary>
            /// VoiceId and Rate only go into the cache key; they are not passed to the synthesis
            /// delegate.
            /// </summary>
            public string VoiceId { get; set; } = "";
            public double Rate { get; set; } = 1.0;
            /// <summary>
            /// Added after every word, so it lands before the next word's first clip; the gap after
            /// the last word is never written.
            /// </summary>
            public double WordGapSec { get; set; }
            /// <summary>
            /// Added once per non-word run that contains '.', '!' or '?', not once per mark.
            /// </summary>
            public double SentenceGapSec { get; set; }
        }

        public sealed class Result
        {
            public byte[] Wav { get; set; } = Array.Empty<byte>();
            public List<WordBoundaryEventArgs> Markers { get; set; } = new();
            public int Words { get; set; }
            public int WordsSplit { get; set; }
            public int Syllables { get; set; }
            public int CacheHits { get; set; }
            public int CacheMisses { get; set; }
            /// <summary>
            /// Time spent inside the delegate, which runs only on cache misses.
            /// </summary>
            public long SynthMs { get; set; }
            public TimeSpan Duration { get; set; }
        }

        /// <summary>
        /// Receives the payload, whether it is SSML, and the token, and must return a complete RIFF
        /// WAV, because ParseWav rejects anything else.
        /// </summary>
        private readonly Func<string, bool, CancellationToken, Task<byte[]>> _synthesize;
        private readonly SyllableAudioCache _cache;
        private readonly ILoggerService _logger;

        public SyllabicReadingBuilder(Func<string, bool, CancellationToken, Task<byte[]>> synthesize, SyllableAudioCache cache, ILoggerService logger)
        {
            _synthesize = synthesize;
            _cache = cache;
            _logger = logger;
        }

        /// <summary>
        /// indexOffset is added to each match position so that marker StartIndex values point into
        /// a larger text that contains this one.
        /// </summary>
        public async Task<Result> BuildAsync(string text, int indexOffset, Options opts, CancellationToken ct)
        {
            var result = new Result();
            var synthWatch = new Stopwatch();
            byte[]? fmt = null;          // chunk "fmt " do primeiro clip: todos têm de o partilhar
            var pcm = new MemoryStream();
            double pendingGapSec = 0;    // silêncio a inserir antes do próximo clip

            // The alternation covers every character, so the matches tile the text; "Olá, mundo."
            // yields "Olá", ", ", "mundo" and ".".
            foreach (Match m in Regex.Matches(text, @"(\w+)|(\W+)"))
            {
                ct.ThrowIfCancellationRequested();
                if (!m.Groups[1].Success)
                {
                    if (opts.SentenceGapSec > 0 && m.Value.IndexOfAny(new[] { '.', '!', '?' }) >= 0)
                        pendingGapSec += opts.SentenceGapSec;
                    continue;
                }

                string word = m.Value;
                result.Words++;
                var syllables = SyllablePhonetizer.Phonetize(word, opts.Language);
                var clips = new List<byte[]>();
                // When MinSyllables is 0 or less and the phonetizer returns no syllables, no clip
                // is added, so the word gets no marker and adds only its word gap.
                if (syllables.Count >= opts.MinSyllables)
                {
                    SilabadoLog.Log($"{word} -> {string.Join("|", syllables.Select(s => s.Ipa))}  (n={syllables.Count}, min={opts.MinSyllables})");
                    result.WordsSplit++;
                    result.Syllables += syllables.Count;
                    foreach (var s in syllables)
                    {
                        var (payload, isSsml) = SyllablePayload(s, opts.Language);
                        clips.Add(await GetClipAsync(payload, isSsml, opts, result, synthWatch, ct));
                    }
                }
                else
                {
                    clips.Add(await GetClipAsync(word, false, opts, result, synthWatch, ct));
                }

                for (int i = 0; i < clips.Count; i++)
                {
                    var (clipFmt, data) = ParseWav(clips[i]);
                    // All clips must be byte-identical in fmt to the first one, because their PCM
                    // is concatenated under a single header.
                    fmt ??= clipFmt;
                    if (!clipFmt.AsSpan().SequenceEqual(fmt))
                        throw new InvalidDataException("Os clips sintetizados não têm todos o mesmo formato WAV.");
                    // With two syllables and a 0.3 s gap, 0.3 s of silence is written before the
                    // second clip.
                    if (i > 0) pendingGapSec += opts.SyllableGapSec;
                    WriteSilence(pcm, fmt, pendingGapSec);
                    pendingGapSec = 0;
                    // The marker is taken after the silence is written, so ElapsedTime points at
                    // the start of speech; 16000 PCM bytes at a ByteRate of 32000 give 0.5 s.
                    if (i == 0)
                    {
                        result.Markers.Add(new WordBoundaryEventArgs
                        {
                            Text = word,
                            StartIndex = indexOffset + m.Index,
                            Length = word.Length,
                            ElapsedTime = Duration(pcm.Length, fmt)
                        });
                    }
                    pcm.Write(data);
                }
                pendingGapSec += opts.WordGapSec;
            }

            // fmt stays null when no word produced any clip.
            if (fmt == null) throw new InvalidOperationException("Texto sem palavras: nada para sintetizar.");

            result.Wav = BuildWav(fmt, pcm);
            result.Duration = Duration(pcm.Length, fmt);
            result.SynthMs = synthWatch.ElapsedMilliseconds;
            _logger.LogDebug($"[Silabada] {result.Words} palavras, {result.WordsSplit} silabadas, {result.Syllables} sílabas, cache {result.CacheHits}/{result.CacheMisses}.");
            return result;
        }

        /// <summary>O que se pede ao motor por cada sílaba: IPA num &lt;phoneme&gt; (SSML), o texto
        /// simples ou a letra soletrada, conforme o <see cref="SyllableRender"/> do fonetizador.</summary>
        private static (string Payload, bool IsSsml) SyllablePayload(PhoneticSyllable s, string language)
        {
            // Wraps SSML in a speak element that carries the language.
            string Speak(string inner) =>
                $"<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis' xml:lang='{language}'>{inner}</speak>";
            // SecurityElement.Escape keeps quotes and angle brackets in the payload from breaking
            // the attribute or the markup.
            return s.Render switch
            {
                SyllableRender.Text => (s.Payload, false),
                SyllableRender.Spell => (Speak($"<say-as interpret-as='characters'>{SecurityElement.Escape(s.Payload)}</say-as>"), true),
                _ => (Speak($"<phoneme alphabet='ipa' ph='{SecurityElement.Escape(s.Ipa)}'>{SecurityElement.Escape(s.Text)}</phoneme>"), true),
            };
        }

        private async Task<byte[]> GetClipAsync(string payload, bool isSsml, Options opts, Result result, Stopwatch synthWatch, CancellationToken ct)
        {
            // The same payload with a different voice, rate, language or SSML flag produces a
            // different key.
            var key = SyllableAudioCache.MakeKey(opts.VoiceId, opts.Rate, opts.Language, payload, isSsml);
            if (_cache.TryGet(key, out var cached))
            {
                result.CacheHits++;
                return cached;
            }
            result.CacheMisses++;
            // The stopwatch runs only around the delegate and accumulates across calls.
            synthWatch.Start();
            var wav = await _synthesize(payload, isSsml, ct);
            synthWatch.Stop();
            // The cache drops clips larger than its limit, so the clip is still returned even when
            // it is not kept.
            _cache.Add(key, wav);
            return wav;
        }

        // ====== WAV (RIFF) ======
        // fmt: AudioFormat(2) Channels(2) SampleRate(4) ByteRate(4) BlockAlign(2) BitsPerSample(2) [...]

        /// <summary>Separa o chunk "fmt " e o chunk "data" de um WAV RIFF.</summary>
        private static (byte[] Fmt, byte[] Data) ParseWav(byte[] wav)
        {
            if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                throw new InvalidDataException("O clip sintetizado não é um WAV RIFF.");
            byte[]? fmt = null;
            int pos = 12;
            while (pos + 8 <= wav.Length)
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                // The declared size is clamped to the remaining bytes, so a truncated chunk cannot
                // read past the array.
                int size = (int)Math.Min(BinaryPrimitives.ReadUInt32LittleEndian(wav.AsSpan(pos + 4)), (uint)(wav.Length - pos - 8));
                if (id == "fmt ") fmt = wav.AsSpan(pos + 8, size).ToArray();
                else if (id == "data" && fmt != null) return (fmt, wav.AsSpan(pos + 8, size).ToArray());
                // Chunks are padded to even length; a size of 17 advances pos by 26.
                pos += 8 + size + (size & 1);
            }
            throw new InvalidDataException("O clip sintetizado não tem chunks 'fmt ' e 'data'.");
        }

        /// <summary>
        /// ByteRate is at offset 8 and BlockAlign at offset 12, as in the layout above.
        /// </summary>
        private static int ByteRate(byte[] fmt) => (int)BinaryPrimitives.ReadUInt32LittleEndian(fmt.AsSpan(8));
        private static int BlockAlign(byte[] fmt) => BinaryPrimitives.ReadUInt16LittleEndian(fmt.AsSpan(12));

        /// <summary>
        /// 32000 PCM bytes at a ByteRate of 16000 give 2 s.
        /// </summary>
        private static TimeSpan Duration(long pcmBytes, byte[] fmt) => TimeSpan.FromSeconds((double)pcmBytes / ByteRate(fmt));

        /// <summary>Silêncio PCM (zeros) com a duração pedida, alinhado ao bloco de amostras.</summary>
        private static void WriteSilence(MemoryStream pcm, byte[] fmt, double seconds)
        {
            if (seconds <= 0) return;
            int align = Math.Max(1, BlockAlign(fmt));
            // The byte count is rounded down to whole blocks; 0.3 s at a ByteRate of 22050 gives
            // 6615 bytes, which becomes 6614 with a BlockAlign of 2. Math.Max above keeps a
            // BlockAlign of 0 from dividing by zero.
            long bytes = (long)(seconds * ByteRate(fmt)) / align * align;
            pcm.Write(new byte[bytes]);
        }

        private static byte[] BuildWav(byte[] fmt, MemoryStream pcm)
        {
            var output = new MemoryStream();
            using (var bw = new BinaryWriter(output, Encoding.ASCII, leaveOpen: true))
            {
                bw.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts "WAVE" (4), the fmt header (8) plus fmt, and the data
                // header (8) plus the PCM.
                bw.Write((int)(4 + 8 + fmt.Length + 8 + pcm.Length));
                bw.Write(Encoding.ASCII.GetBytes("WAVE"));
                bw.Write(Encoding.ASCII.GetBytes("fmt "));
                bw.Write(fmt.Length);
                bw.Write(fmt);
                bw.Write(Encoding.ASCII.GetBytes("data"));
                bw.Write((int)pcm.Length);
                // GetBuffer avoids a copy, and only the first Length bytes are written because the
                // buffer can be larger than that.
                bw.Write(pcm.GetBuffer(), 0, (int)pcm.Length);
            }
            return output.ToArray();
        }
    }
}
