using ZendeRio.Core.Interfaces;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Streams;

namespace ZendeRio.Infrastructure.Audio;

/// <summary>
/// Bip curto sintetizado on-the-fly (PCM WAV em memória → MediaPlayer).
/// Mantém-se autónomo, sem depender de ficheiros de assets — sons discretos para feedback
/// "silencioso" durante a leitura: só os pontos de marcação (add/remove) e o salto cíclico
/// inicio↔fim produzem som curto.
/// </summary>
public sealed class ToneSoundPlayer : IBookmarkSoundService, IDisposable
{
    /// <summary>
    /// Output is 16-bit mono PCM at 44.1 kHz; the WAV header fields below are all derived from
    /// these three constants.
    /// </summary>
    private const int SampleRate = 44100;
    private const short BitsPerSample = 16;
    private const short Channels = 1;

    private readonly MediaPlayer _player = new MediaPlayer { IsMuted = false, Volume = 0.8 };

    private byte[]? _cachedAddBytes;
    private byte[]? _cachedRemoveBytes;
    private byte[]? _cachedWrapBytes;

    public void PlayAdded()
    {
        // Built on first use and then reused. 880 Hz for 80 ms gives 44100 × 80 / 1000 = 3528
        // samples, or 7056 data bytes.
        _cachedAddBytes ??= BuildWavTone(frequencyHz: 880, durationMs: 80);
        Play(_cachedAddBytes);
    }

    public void PlayRemoved()
    {
        // 440 Hz is one octave below the add tone, so adding and removing differ only in pitch.
        _cachedRemoveBytes ??= BuildWavTone(frequencyHz: 440, durationMs: 80);
        Play(_cachedRemoveBytes);
    }

    public void PlayWrap()
    {
        // Salto cíclico: dois tons curtos em sequência ascendente para distinguir do bip
        // de marcação simples. Sintetizado uma única vez e cacheado.
        _cachedWrapBytes ??= BuildWavTwoTone(freq1Hz: 660, freq2Hz: 990, durationMsEach: 70);
        Play(_cachedWrapBytes);
    }

    private void Play(byte[] wavBytes)
    {
        try
        {
            // A fresh stream is made for every call, so the cached byte arrays are only read and
            // never handed to the player.
            var stream = new InMemoryRandomAccessStream();
            using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(wavBytes);
                // Waited on synchronously so every byte is in the stream before MediaSource reads
                // it.
                writer.StoreAsync().AsTask().GetAwaiter().GetResult();
            }

            // Replacing Source on each call means a new bip cuts short one that is still playing.
            _player.Source = MediaSource.CreateFromStream(stream, "audio/wav");
            _player.Play();
        }
        catch (Exception)
        {
            // Som falha em silêncio — não queremos interromper a leitura por causa de um bip.
        }
    }

    /// <summary>Sintetiza um bip curto: senoide com envelope linear (ataque/decay) para evitar clicks.</summary>
    private static byte[] BuildWavTone(int frequencyHz, int durationMs)
    {
        // The multiply happens before the divide, so 80 ms yields exactly 3528 samples. An int
        // overflows only when durationMs exceeds about 48 s.
        int sampleCount = SampleRate * durationMs / 1000;
        // 44100 × 1 × 2 = 88200 bytes per second. blockAlign is 2 bytes per sample frame.
        int byteRate = SampleRate * Channels * (BitsPerSample / 8);
        short blockAlign = (short)(Channels * (BitsPerSample / 8));
        int dataSize = sampleCount * Channels * (BitsPerSample / 8);

        // Envelope: ataque rápido + decay rápido, sem sustain — som discreto.
        int envelopeSamples = 220; // ~5 ms em 44.1 kHz

        // 44 is the size of the fixed header written below, so the stream never needs to grow.
        using var ms = new MemoryStream(44 + dataSize);
        using (var bw = new BinaryWriter(ms))
        {
            // RIFF header
            bw.Write(new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F' });
            // The RIFF size counts everything after this field: the remaining 36 header bytes plus
            // the sample data.
            bw.Write(36 + dataSize);
            bw.Write(new byte[] { (byte)'W', (byte)'A', (byte)'V', (byte)'E' });
            bw.Write(new byte[] { (byte)'f', (byte)'m', (byte)'t', (byte)' ' });
            bw.Write(16); // PCM chunk size
            bw.Write((short)1); // PCM
            bw.Write(Channels);
            bw.Write(SampleRate);
            bw.Write(byteRate);
            bw.Write(blockAlign);
            bw.Write(BitsPerSample);
            bw.Write(new byte[] { (byte)'d', (byte)'a', (byte)'t', (byte)'a' });
            bw.Write(dataSize);

            double twoPiF = 2 * Math.PI * frequencyHz;
            for (int i = 0; i < sampleCount; i++)
            {
                double t = (double)i / SampleRate;
                double baseSample = Math.Sin(twoPiF * t);

                // Envelope: aplica nos primeiros e últimos N samples
                double envelope = 1.0;
                // The level ramps linearly from 0 to 1 over the first 220 samples and back toward
                // 0 over the last 220. At 3528 samples the two ramps do not overlap.
                if (i < envelopeSamples)
                    envelope = (double)i / envelopeSamples;
                else if (i > sampleCount - envelopeSamples)
                    envelope = (double)(sampleCount - i) / envelopeSamples;

                // The peak is about 19660, well inside the short range, so the cast never wraps.
                short value = (short)(baseSample * envelope * 32767 * 0.6); // 60% amplitude — bip discreto
                bw.Write(value);
            }
            bw.Flush();
            return ms.ToArray();
        }
    }

    /// <summary>Sintetiza dois tons sequenciais (freq1 → freq2) para distinguir o evento de wrap.</summary>
    private static byte[] BuildWavTwoTone(int freq1Hz, int freq2Hz, int durationMsEach)
    {
        // 44100 × 70 / 1000 = 3087 samples per tone, 6174 in total, or 12348 data bytes.
        int sampleCount = SampleRate * durationMsEach / 1000;
        int totalSamples = sampleCount * 2;
        int byteRate = SampleRate * Channels * (BitsPerSample / 8);
        short blockAlign = (short)(Channels * (BitsPerSample / 8));
        int dataSize = totalSamples * Channels * (BitsPerSample / 8);
        int envelopeSamples = 220;

        using var ms = new MemoryStream(44 + dataSize);
        using (var bw = new BinaryWriter(ms))
        {
            bw.Write(new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F' });
            bw.Write(36 + dataSize);
            bw.Write(new byte[] { (byte)'W', (byte)'A', (byte)'V', (byte)'E' });
            bw.Write(new byte[] { (byte)'f', (byte)'m', (byte)'t', (byte)' ' });
            bw.Write(16);
            bw.Write((short)1);
            bw.Write(Channels);
            bw.Write(SampleRate);
            bw.Write(byteRate);
            bw.Write(blockAlign);
            bw.Write(BitsPerSample);
            bw.Write(new byte[] { (byte)'d', (byte)'a', (byte)'t', (byte)'a' });
            bw.Write(dataSize);

            // Each tone gets its own envelope and its phase restarts at zero. The level dips
            // between the two tones, so they are heard as two distinct notes.
            WriteTone(bw, freq1Hz, sampleCount, envelopeSamples);
            WriteTone(bw, freq2Hz, sampleCount, envelopeSamples);
            bw.Flush();
            return ms.ToArray();
        }
    }

    private static void WriteTone(BinaryWriter bw, int freqHz, int samples, int envSamples)
    {
        double twoPiF = 2 * Math.PI * freqHz;
        for (int i = 0; i < samples; i++)
        {
            double t = (double)i / SampleRate;
            double baseSample = Math.Sin(twoPiF * t);
            double envelope = 1.0;
            if (i < envSamples) envelope = (double)i / envSamples;
            else if (i > samples - envSamples) envelope = (double)(samples - i) / envSamples;
            short value = (short)(baseSample * envelope * 32767 * 0.6);
            bw.Write(value);
        }
    }

    public void Dispose()
    {
        // Exceptions are swallowed so that shutdown is never interrupted by the player.
        try { _player.Dispose(); } catch { }
    }
}
