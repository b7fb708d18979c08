/*
 * Drives licence import through ActivationViewModel, using a picker double that returns a prepared
 * .lic file, and checks that the import fails and PDF export stays blocked. The view model and
 * PdfService share one LicensingService and one MemoryLogger, so the state left by the import is
 * the state PdfService consults.
 */
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Exceptions;
using ZendeRio.Core.Interfaces;
using ZendeRio.Infrastructure.Services;

namespace ZendeRio.Tests;

/// <summary>O seletor de ficheiros devolve sempre o mesmo ficheiro.</summary>
internal sealed class PickerDouble(string path) : IFilePickerService
{
    public void Initialize(IntPtr windowHandle) { }
    public Task<string?> PickOpenFileAsync(string[] allowedExtensions) => Task.FromResult<string?>(path);
    /// <summary>
    /// The save and folder pickers throw NotSupportedException, so any call to them during a test
    /// shows up as a failure.
    /// </summary>
    public Task<string?> PickSaveFileAsync(string suggestedFileName, string fileTypeFilter, string fileTypeDisplayName, string? initialFolder = null) => throw new NotSupportedException();
    public Task<string?> PickSaveFileAsync(string suggestedFileName, Dictionary<string, List<string>> fileTypeChoices, string? initialFolder = null) => throw new NotSupportedException();
    public Task<string?> PickFolderAsync(string? initialFolder = null) => throw new NotSupportedException();
}

public class LicenceTests
{
    // A chave pública do repositório está incompleta (InternalKeyBuffer._k3, FilePickerService._k4): nenhuma licença passa.
    [Theory]
    [InlineData("""{ "HardwareHash": "LF-15FA-2B99-2171", "IssueDate": "2025-01-01", "CustomerName": "Leitor", "IsValid": true, "Signature": "AAECAwQFBgcICQ==" }""")]
    [InlineData("isto não é uma licença")]
    public async Task Every_licence_is_refused_and_PDF_export_stays_locked(string content)
    {
        // A fresh .lic path in the temp folder; the same name plus .pdf is the output that must
        // never appear.
        var lic = Path.Combine(Path.GetTempPath(), $"zenderio_{Guid.NewGuid():N}.lic");
        File.WriteAllText(lic, content);
        var log = new MemoryLogger();
        var licensing = new LicensingService(log);
        var tts = new TtsDouble();
        var activation = new ActivationViewModel(licensing, tts, new UiThreadDouble(), new PickerDouble(lic), log);
        bool activated = false;
        // The handler only sets a flag, so the assertion below shows whether the success event was
        // raised at any point during the awaited command.
        activation.ActivationSuccess += (_, _) => activated = true;

        await activation.ImportLicenseCommand.ExecuteAsync(null);

        Assert.False(activated);
        // StatusMessage holds the resource key, not localised text. The last spoken announcement
        // is the same key, sent with priority.
        Assert.Equal("Activation_Status_Error", activation.StatusMessage);
        Assert.Equal(("Activation_Status_Error", true), (tts.Spoken[^1].Text, tts.Spoken[^1].IsPriority));
        Assert.False(await licensing.IsActivatedAsync());
        // EnsureActive is the synchronous check. The three PdfService creation methods must throw
        // LicenseException even with empty page lists, and no output file may be left behind.
        Assert.Throws<LicenseException>(licensing.EnsureActive);
        var pdf = new PdfService(log, licensing);
        await Assert.ThrowsAsync<LicenseException>(() => pdf.CreatePdfFromTextAsync("Texto.", lic + ".pdf"));
        await Assert.ThrowsAsync<LicenseException>(() => pdf.CreateSearchablePdfAsync([], lic + ".pdf", null));
        await Assert.ThrowsAsync<LicenseException>(() => pdf.CreatePdfFromImagesAsync([], lic + ".pdf"));
        Assert.False(File.Exists(lic + ".pdf"));
    }
}
