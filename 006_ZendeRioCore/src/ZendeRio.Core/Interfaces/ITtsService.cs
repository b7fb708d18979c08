using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public class TtsSpeechStartedEventArgs : EventArgs
{
    public string Text { get; }
    public int IndexOffset { get; }

    public TtsSpeechStartedEventArgs(string text, int indexOffset)
    {
        Text = text;
        IndexOffset = indexOffset;
    }
}

public class TtsAnnouncementEventArgs : EventArgs
{
    public string Text { get; }

    public TtsAnnouncementEventArgs(string text)
    {
        Text = text;
    }
}

public class WordBoundaryEventArgs : EventArgs
{
    public string Text { get; set; }
    public int StartIndex { get; set; }
    public int Length { get; set; }
    public TimeSpan ElapsedTime { get; set; }
}

public interface ITtsService
{
    public void Initialize(object mediaElement);
    public Task SpeakAsync(string text, bool isPriority = false, string? voiceId = null, int indexOffset = 0);
    public void TogglePause();
    public void Stop();
    public void Forward(TimeSpan amount);
    public void Rewind(TimeSpan amount);
    public void Restart();
    public void SetVolume(double volume);
    public void SetRate(double rate);
    public Task SaveAudioToFileAsync(string text, string filePath);
    public void SetVoice(string voiceId);

    /// <summary>
    /// Voz usada nos anúncios do menu (mudança de página, favoritos, marcador). Desacoplada da voz
    /// de leitura da página para permitir configurar uma experiência de áudio diferente por contexto.
    /// </summary>
    public void SetMenuVoice(string voiceId);
    public string GetCurrentVoiceId();
    public Task<IEnumerable<VoiceDetail>> GetAvailableVoicesAsync();

    /// <summary>
    /// Fires when a word is being spoken during synthesis.
    /// MediaTranscript always reports positions in the full text order, even when speech is split into multiple chunks under the hood.
    /// </summary>
    public event EventHandler<WordBoundaryEventArgs>? WordReached;

    /// <summary>
    /// Fires when a text segment actually begins playing.
    /// Used to synchronize visual states (highlights) with audio.
    /// </summary>
    public event EventHandler<TtsSpeechStartedEventArgs>? SpeechStarted;

    /// <summary>
    /// Fires when speech completely finishes.
    /// </summary>
    public event EventHandler? SpeechCompleted;

    /// <summary>
    /// Fires when an announcement (not the main content) is about to play — e.g. a menu page name.
    /// UI subscribers can silence visual elements (like the teleprompter) while the announcement plays.
    /// </summary>
    public event EventHandler<TtsAnnouncementEventArgs>? AnnouncementStarted;

    public void SyncTeleprompter(string text);

    /// <summary>
    /// Plays a pre-recorded audio file exactly like a normal TTS synthesis (same WordReached, SpeechStarted, SpeechCompleted events).
    /// Allows Teleprompter, pagination, and playback controls to work transparently over audiobooks.
    /// </summary>
    public Task PlayAudioFileAsync(string filePath);

    public bool IsAudioEnabled { get; set; }
    public bool IsReadingLoaded { get; }
}
