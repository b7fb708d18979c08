using System.Reflection;
using System.Text.RegularExpressions;
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using ZendeRio.Infrastructure.Services;

namespace ZendeRio.Tests;

/// <summary>
/// Duplos dos serviços do anfitrião Windows (voz, despacho para a UI, recursos de texto, navegação entre
/// páginas, sons) e o painel montado com eles e com os serviços reais (DOCX, marcadores, perfis quando dados).
/// Os serviços que o caminho testado não usa são <see cref="Unused{T}"/>: eventos aceites, propriedades com
/// o valor por omissão, qualquer chamada falha o teste.
/// </summary>
internal sealed class TtsDouble : ITtsService
{
    /// <summary>
    /// Every SpeakAsync call is kept in call order, priority announcements included; a test that
    /// needs to know when something was said relative to a Stop reads this list.
    /// </summary>
    public List<(string Text, bool IsPriority, int Offset)> Spoken { get; } = new();
    /// <summary>
    /// Builds a fresh list on each access that holds only the non-priority readings, so
    /// announcements never enter the chunk chain the tests follow.
    /// </summary>
    public List<(string Text, int Offset)> Readings => Spoken.Where(s => !s.IsPriority).Select(s => (s.Text, s.Offset)).ToList();

    public Task SpeakAsync(string text, bool isPriority = false, string? voiceId = null, int indexOffset = 0)
    {
        Spoken.Add((text, isPriority, indexOffset));
        return Task.CompletedTask;
    }

    /// <summary>Toca a última leitura como o WindowsTtsService: WordReached por palavra (posição + indexOffset), depois SpeechCompleted.</summary>
    public void PlayLastReading()
    {
        // Throws when no non-priority reading has been spoken yet, so a test must import or
        // navigate before playing.
        var (text, offset) = Readings[^1];
        // A word is a run of non-whitespace, and its start is shifted by the reading's offset. For
        // example, " Dois cães!" at offset 8 raises "Dois" at 9 and "cães!" at 14.
        foreach (Match m in Regex.Matches(text, @"\S+"))
            WordReached?.Invoke(this, new WordBoundaryEventArgs { Text = m.Value, StartIndex = offset + m.Index, Length = m.Length });
        // Completion fires only after the last word. A dashboard that chains the next reading on
        // this event therefore still has the previous chunk's last word highlighted when the next
        // reading starts.
        SpeechCompleted?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<WordBoundaryEventArgs>? WordReached;
    /// <summary>
    /// This event and AnnouncementStarted accept handlers but keep none, so those handlers are
    /// never raised here.
    /// </summary>
    public event EventHandler<TtsSpeechStartedEventArgs>? SpeechStarted { add { } remove { } }
    public event EventHandler? SpeechCompleted;
    public event EventHandler<TtsAnnouncementEventArgs>? AnnouncementStarted { add { } remove { } }
    public bool IsAudioEnabled { get; set; } = true;
    public bool IsReadingLoaded => false;
    public void Initialize(object mediaElement) { }
    public void TogglePause() { }
    /// <summary>Quantas falas havia em cada Stop.</summary>
    public List<int> Stops { get; } = new();
    /// <summary>
    /// Records how many speeches existed at the moment of the Stop. A recorded value no greater
    /// than a reading's index in Spoken means that stop came before the reading.
    /// </summary>
    public void Stop() => Stops.Add(Spoken.Count);
    public void Forward(TimeSpan amount) { }
    public void Rewind(TimeSpan amount) { }
    public void Restart() { }
    public void SetVolume(double volume) { }
    public void SetRate(double rate) { }
    public Task SaveAudioToFileAsync(string text, string filePath) => throw new NotSupportedException();
    public void SetVoice(string voiceId) { }
    public void SetMenuVoice(string voiceId) { }
    public string GetCurrentVoiceId() => string.Empty;
    public Task<IEnumerable<VoiceDetail>> GetAvailableVoicesAsync() => throw new NotSupportedException();
    public void SyncTeleprompter(string text) { }
    public Task PlayAudioFileAsync(string filePath) => throw new NotSupportedException();
}

/// <summary>
/// One object implements five host interfaces and is passed in each of those slots, so navigations
/// and sounds land in one ordered Events list.
/// </summary>
internal sealed class UiThreadDouble : IDispatcherService, ITranslationService, INavigationService, IBookmarkSoundService, IFilePickerService
{
    /// <summary>O ficheiro que o seletor "Abrir" devolve (null = cancelado).</summary>
    public string? FileToOpen { get; set; }
    public Task<string?> PickOpenFileAsync(string[] allowedExtensions) => Task.FromResult(FileToOpen);
    public void Initialize(IntPtr windowHandle) => throw new NotSupportedException();
    public Task<string?> PickSaveFileAsync(string suggestedFileName, string fileTypeFilter, string fileTypeDisplayName, string? initialFolder = null) => throw new NotSupportedException();
    public Task<string?> PickSaveFileAsync(string suggestedFileName, Dictionary<string, List<string>> fileTypeChoices, string? initialFolder = null) => throw new NotSupportedException();
    public Task<string?> PickFolderAsync(string? initialFolder = null) => throw new NotSupportedException();

    /// <summary>Navegações ("nav:chave") e sons ("som:...") pela ordem em que aconteceram.</summary>
    public List<string> Events { get; } = new();
    /// <summary>
    /// Runs the action inline, so a UI update dispatched during an awaited call is already visible
    /// when the await returns.
    /// </summary>
    public void RunOnUIThread(Action action) => action();
    public void ExitApp() { }
    /// <summary>
    /// Returns the key itself, which is why tests compare against resource keys such as
    /// "Dashboard_TTS_BlankDocument".
    /// </summary>
    public string GetString(string key) => key;
    public void NavigateTo(string viewKey, object? parameter = null) => Events.Add("nav:" + viewKey);
    public void GoBack() => Events.Add("nav:back");
    public bool CanGoBack => false;
    public void PlayAdded() => Events.Add("som:adicionado");
    public void PlayRemoved() => Events.Add("som:removido");
    public void PlayWrap() => Events.Add("som:volta");
}

/// <summary>
/// DispatchProxy.Create requires T to be an interface and this proxy type to be non-sealed with a
/// parameterless constructor.
/// </summary>
public class Unused<T> : DispatchProxy where T : class
{
    public static T Create() => DispatchProxy.Create<T, Unused<T>>();

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Event subscriptions are accepted silently, so the view model can subscribe in its
        // constructor without failing the test.
        if (method!.Name.StartsWith("add_") || method.Name.StartsWith("remove_")) return null;
        // Getters yield the type's default value (0 or false for value types, null otherwise).
        // Setters and all other methods fall through and throw.
        if (method.Name.StartsWith("get_")) return method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
        throw new NotSupportedException($"{typeof(T).Name}.{method.Name} não devia ser chamado neste teste");
    }
}

internal sealed class DashboardHost
{
    public TtsDouble Tts { get; } = new();
    public UiThreadDouble Ui { get; } = new();
    public MainDashboardViewModel ViewModel { get; }

    /// <summary>O painel com os serviços reais que correm aqui (DOCX, EPUB, DAISY, marcadores); só o anfitrião Windows é duplo.</summary>
    public DashboardHost(UserProfile profile, IProfileService? profiles = null, ILoggerService? logger = null)
    {
        var ui = Ui;
        logger ??= new MemoryLogger();
        ViewModel = new MainDashboardViewModel(
            profiles ?? Unused<IProfileService>.Create(), ui, Tts,
            Unused<IOcrService>.Create(), Unused<IAiOcrService>.Create(), Unused<ISettingsService>.Create(),
            Unused<IScannerService>.Create(), Unused<IShareService>.Create(), ui,
            Unused<IPdfService>.Create(), new WindowsDocxService(logger), new WindowsEpubService(logger),
            new DaisyService(logger), Unused<IPrinterService>.Create(), ui,
            logger, ui, new InMemoryBookmarkService(), ui);
        // The profile is assigned after construction. Callers may pass null to start like a first
        // run and then call RefreshActiveProfileAsync.
        ViewModel.ActiveProfile = profile;
    }

    /// <summary>Importa um TXT com este texto pelo caminho de importação do painel.</summary>
    public Task ImportTextAsync(string text) => ImportFileAsync(".txt", path => File.WriteAllText(path, text));

    /// <summary>Escreve um ficheiro temporário com esta extensão e importa-o pelo caminho de importação do painel.</summary>
    public async Task ImportFileAsync(string extension, Action<string> write)
    {
        // The GUID keeps the temp files of tests running in parallel apart. The extension stays
        // last so the import sees .txt or .docx.
        string path = Path.Combine(Path.GetTempPath(), $"zenderio_{Guid.NewGuid():N}{extension}");
        write(path);
        // The file is deleted even when the import throws, so the import must have finished
        // reading it before the await returns.
        try { await ViewModel.ImportFromPathAsync(path); }
        finally { File.Delete(path); }
    }
}
