/*
 * Exercises ProfileService and SettingsService against the one local SQLite database, the way the
 * app keeps user profiles across restarts. A static SqlitePersistenceService backs every test.
 * Each 'restart' is a new ProfileService built on it by NewService, so the assertions see
 * persisted state, not in-memory objects. Two tests restore a changed preset or delete their own
 * profile in finally blocks.
 */
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using ZendeRio.Infrastructure.Persistence;
using ZendeRio.Infrastructure.Services;

namespace ZendeRio.Tests;

/// <summary>Logger de teste: guarda as linhas em memória.</summary>
internal sealed class MemoryLogger : ILoggerService
{
    /// <summary>
    /// Every level appends to the same list, so levels cannot be told apart. The error methods add
    /// the exception message after a space, leaving a trailing space when ex is null.
    /// </summary>
    public List<string> Lines { get; } = new();
    public void Log(string message) => Lines.Add(message);
    public void LogDebug(string message) => Lines.Add(message);
    public void LogWarning(string message) => Lines.Add(message);
    public void LogError(string message, Exception? ex = null) => Lines.Add(message + " " + ex?.Message);
    public void LogFatal(string message, Exception? ex = null) => Lines.Add(message + " " + ex?.Message);
    public void Flush() { }
    /// <summary>
    /// Nothing goes to disk, so the path is empty.
    /// </summary>
    public string GetLogPath() => string.Empty;
}

[Collection(LocalDatabase)]
public class ProfileServiceTests
{
    /// <summary>Os testes que mudam o perfil ativo da base local não correm ao mesmo tempo.</summary>
    public const string LocalDatabase = "Base de dados local";

    private static readonly MemoryLogger Log = new();
    /// <summary>
    /// Opened once for the class; every SettingsService and ProfileService below works on this
    /// instance.
    /// </summary>
    private static readonly SqlitePersistenceService Db = new(Log);

    /// <summary>Como a app ao arrancar: um serviço novo sobre a mesma base.</summary>
    private static ProfileService NewService() => new(Db, new SettingsService(Db, Log), Log);

    [Fact]
    public async Task A_custom_profile_is_saved_listed_activated_applied_and_deleted()
    {
        var profiles = NewService();
        // The unique name keeps leftovers from earlier runs from matching, and 41 is a distinctive
        // font size to spot once it is applied.
        var mine = new UserProfile { Name = "Teste " + Guid.NewGuid().ToString("N"), ReadingFontSize = 41 };

        await profiles.SaveProfileAsync(mine);
        // Saving assigns the new Id to the same object, replacing 0.
        Assert.NotEqual(0, mine.Id);
        var listed = (await profiles.GetProfilesAsync()).ToList();
        Assert.Contains(listed, p => p.Id == mine.Id && p.Name == mine.Name && !p.IsFactoryPreset);
        // Factory presets are listed with custom profiles, flagged IsFactoryPreset, in the same
        // order ProfilePresets gives them.
        Assert.Equal(ProfilePresets.GetAllFactoryPresets().Select(p => p.Id), listed.Where(p => p.IsFactoryPreset).Select(p => p.Id));

        await profiles.SetActiveProfileAsync(mine);
        // Activating copies the profile's ReadingFontSize into the stored settings, which are read
        // here through a separate SettingsService.
        Assert.Equal(41, (await new SettingsService(Db, Log).LoadSettingsAsync()).ReadingFontSize);
        Assert.Equal(mine.Name, (await NewService().GetActiveProfileAsync())?.Name);

        await profiles.DeleteProfileAsync(mine.Id);
        Assert.DoesNotContain(await profiles.GetProfilesAsync(), p => p.Id == mine.Id);
        // Once the active profile is deleted, a restarted service finds no active profile.
        Assert.Null(await NewService().GetActiveProfileAsync());
    }

    [Fact]
    public async Task An_active_factory_preset_is_found_again_after_restart()
    {
        var preset = ProfilePresets.GetPreset(ProfileType.Cegueira);
        await NewService().SetActiveProfileAsync(preset);

        var active = await NewService().GetActiveProfileAsync();
        // After a restart the active preset resolves to the same Id and Name and is still flagged
        // as factory.
        Assert.Equal((preset.Id, preset.Name, true), (active?.Id, active?.Name, active?.IsFactoryPreset));
    }

    [Fact]
    public async Task A_change_to_a_factory_profile_is_there_after_a_restart()
    {
        var dislexia = ProfilePresets.GetPreset(ProfileType.Dislexia);
        // Saving a changed preset stores its override under the preset's Id. The finally saves a
        // fresh copy so later tests and runs see the default again.
        dislexia.ReadingFontSize = 56;
        try
        {
            await NewService().SaveProfileAsync(dislexia);
            Assert.Equal(56, (await NewService().GetProfilesAsync()).Single(p => p.Id == dislexia.Id).ReadingFontSize);
        }
        finally
        {
            await NewService().SaveProfileAsync(ProfilePresets.GetPreset(ProfileType.Dislexia));
        }
    }

    [Fact]
    public async Task Activating_a_profile_keeps_the_AI_toggle()
    {
        var settings = new SettingsService(Db, Log);
        var stored = await settings.LoadSettingsAsync();
        // The AI toggle lives in settings, so activating the Tea preset must leave it true.
        stored.IsAiEnabled = true; // como o PersistAiToggleAsync do painel
        await settings.SaveSettingsAsync(stored);

        await NewService().SetActiveProfileAsync(ProfilePresets.GetPreset(ProfileType.Tea));
        Assert.True((await settings.LoadSettingsAsync()).IsAiEnabled);
    }

    [Fact]
    public async Task An_edited_profile_keeps_its_edits_and_its_type()
    {
        var profiles = NewService();
        // Type is set so the test can check that an edit through the view model keeps it.
        var mine = new UserProfile { Name = "Edição " + Guid.NewGuid().ToString("N")[..8], Type = ProfileType.Dislexia, TtsSpeed = 1.3 };
        await profiles.SaveProfileAsync(mine);
        await profiles.SetActiveProfileAsync(mine);
        try
        {
            var ui = new UiThreadDouble();
            // The view model edits the active profile set just above. One UiThreadDouble fills
            // several constructor slots.
            var vm = new SettingsViewModel(new SettingsService(Db, Log), new TtsDouble(), ui, Unused<IPrinterService>.Create(), ui, ui,
                Unused<ILicensingService>.Create(), profiles, ui, Unused<IDialogService>.Create(), new SystemFontService(Log), Unused<ILogArchiveService>.Create());
            // Start, change TtsSpeed from 1.3 to 2.0, finish: the stored row must show 2.0 and
            // still be Dislexia.
            await vm.StartEditProfileCommand.ExecuteAsync(null);
            vm.TtsSpeed = 2.0;
            await vm.FinishProfileCommand.ExecuteAsync(null);

            var saved = (await NewService().GetProfilesAsync()).Single(p => p.Id == mine.Id);
            Assert.Equal((2.0, ProfileType.Dislexia), (saved.TtsSpeed, saved.Type));
        }
        finally
        {
            await profiles.DeleteProfileAsync(mine.Id);
        }
    }
}
