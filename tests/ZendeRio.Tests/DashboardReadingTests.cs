/*
 * These tests drive MainDashboardViewModel through DashboardHost. They cover importing files,
 * reading in chunks, the highlight following spoken words, sentence repetition, page and unit
 * navigation, bookmarks, profile switching and contrast cycling. Reading moves forward only when a
 * test calls PlayLastReading, which fires the word events and then SpeechCompleted for the latest
 * non-priority speech. The resource lookup in the doubles returns keys unchanged, so spoken
 * warnings equal their resource keys. Tests that use profiles work on a shared local SQLite
 * database and remove any profiles they create.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Models;
using ZendeRio.Infrastructure.Persistence;
using ZendeRio.Infrastructure.Services;

namespace ZendeRio.Tests;

/// <summary>
/// Sharing ProfileServiceTests' collection keeps these database tests from running in parallel with
/// that class.
/// </summary>
[Collection(ProfileServiceTests.LocalDatabase)]
public class DashboardReadingTests
{
    /// <summary>
    /// The logger and database service are static, so every test in the class uses the same
    /// database.
    /// </summary>
    private static readonly MemoryLogger Log = new();
    private static readonly SqlitePersistenceService Db = new(Log);

    [Fact]
    public async Task ImportedTxtIsReadInChunksWithTheHighlightFollowingTheWords()
    {
        var host = new DashboardHost(new UserProfile());
        // The text "palavra1 … palavra120." is 1212 characters (840 + 252 digits + 119 spaces + 1
        // period), so it cannot fit in one chunk of at most 400.
        string text = string.Join(" ", Enumerable.Range(1, 120).Select(i => $"palavra{i}")) + ".";
        await host.ImportTextAsync(text);

        var vm = host.ViewModel;
        Assert.Equal(text, Assert.Single(vm.SessionPages).PageText);
        Assert.Equal(text, vm.RecognizedText);

        // O arranque automático lê o primeiro bloco; cada fim de fala encadeia o seguinte.
        for (int guard = 0; guard < 10 && host.Tts.Readings.Sum(r => r.Text.Length) < text.Length; guard++)
        {
            // Each pass takes the newest chunk and its offset in the whole text.
            var (chunk, offset) = host.Tts.Readings[^1];
            // Playing the chunk fires its word events, and SpeechCompleted chains the next chunk.
            host.Tts.PlayLastReading();
            // The highlight ends on the chunk's last word, in whole-text coordinates. For a chunk
            // "palavra1 palavra2" at offset 0, the start is 9 and the length 8.
            int lastWord = chunk.TrimEnd().LastIndexOf(' ') + 1;
            Assert.Equal(offset + lastWord, vm.HighlightWordStart);
            Assert.Equal(chunk.TrimEnd().Length - lastWord, vm.HighlightWordLength);
        }

        var readings = host.Tts.Readings;
        Assert.True(readings.Count > 1);
        Assert.All(readings, r => Assert.True(r.Text.Length <= 400));
        // The chunks together reproduce the text exactly, with no characters lost or repeated.
        Assert.Equal(text, string.Concat(readings.Select(r => r.Text)));
        // Each offset is the sum of the earlier chunk lengths: the second chunk's offset equals
        // the length of the first.
        Assert.Equal(readings.Select(r => r.Offset), readings.Select((r, i) => readings.Take(i).Sum(p => p.Text.Length)));
    }

    [Fact]
    public async Task SentenceRepetitionSpeaksEachSentenceThenTheGuideWordAndTheSentenceAgain()
    {
        // A count of 2 means each sentence is spoken twice, with the guide word in between.
        var host = new DashboardHost(new UserProfile { IsTextRepetitionEnabled = true, TextRepetitionCount = 2, TextRepetitionGuideWord = "Outra vez" });
        await host.ImportTextAsync("Um gato. Dois cães!");

        // Eight plays are more than the six readings needed. The exact list below shows that the
        // extra plays add nothing.
        for (int i = 0; i < 8; i++) host.Tts.PlayLastReading();

        // The guide word gets a period and carries the offset of the sentence it repeats. The
        // second sentence keeps its leading space and starts at 8, the length of "Um gato.".
        Assert.Equal(
            new[] { ("Um gato.", 0), ("Outra vez.", 0), ("Um gato.", 0), (" Dois cães!", 8), ("Outra vez.", 8), (" Dois cães!", 8) },
            host.Tts.Readings);
    }

    [Fact]
    public async Task AtTheEndOfAPageReadingMovesToTheNextPageAndStopsAfterTheLast()
    {
        var host = new DashboardHost(new UserProfile());
        await host.ImportTextAsync("Primeira página.");
        await host.ImportTextAsync("Segunda página.");
        var vm = host.ViewModel;
        Assert.Equal(2, vm.SessionPages.Count);
        // Pages are joined with a page marker and a newline in RecognizedText.
        Assert.Equal("Primeira página.\n--- PÁGINA 2 ---\n" + Environment.NewLine + "Segunda página.", vm.RecognizedText);

        host.Tts.PlayLastReading();
        // Finishing the reading of page 0 moves to the next page and reads it from offset 0,
        // because offsets are per page.
        Assert.Equal(1, vm.CurrentPageIndex);
        Assert.Equal(("Segunda página.", 0), host.Tts.Readings[^1]);

        host.Tts.PlayLastReading();
        // Finishing the last page starts no new reading, so the count stays at 2.
        Assert.Equal(2, host.Tts.Readings.Count);
    }

    [Theory]
    [InlineData("", true)]
    [InlineData("  \n ", true)]
    [InlineData("Texto.", false)]
    public async Task BlankDocumentShowsAndSpeaksTheWarning(string text, bool blank)
    {
        // Automatic reading is off, so the only speech expected is the warning.
        var host = new DashboardHost(new UserProfile { AutoStartTtsAfterScan = false });
        await host.ImportTextAsync(text);

        var vm = host.ViewModel;
        // Text with only whitespace counts as blank, just like empty text.
        Assert.Equal(blank, vm.IsLastDocumentBlank);
        Assert.Equal(blank, vm.BlankWarningVisible);
        Assert.Equal(blank, host.Tts.Spoken.Any(s => s.Text == "Dashboard_TTS_BlankDocument"));
    }

    [Fact]
    public async Task ImportedDocxIsReadParagraphByParagraphWithTheHighlightOnTheWords()
    {
        var host = new DashboardHost(new UserProfile());
        await host.ImportFileAsync(".docx", path =>
        {
            using var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
            doc.AddMainDocumentPart().Document = new Document(new Body(
                new Paragraph(new Run(new Text("Olá mundo."))), new Paragraph(new Run(new Text("Adeus!")))));
        });

        // Each DOCX paragraph comes out followed by Environment.NewLine.
        string text = "Olá mundo." + Environment.NewLine + "Adeus!" + Environment.NewLine;
        Assert.Equal(text, Assert.Single(host.ViewModel.SessionPages).PageText);
        Assert.Equal((text, 0), Assert.Single(host.Tts.Readings));

        host.Tts.PlayLastReading();
        // The highlight ends on "Adeus!", whose length of 6 includes the punctuation, because
        // words are runs of non-space characters.
        Assert.Equal((text.IndexOf("Adeus!"), 6), (host.ViewModel.HighlightWordStart, host.ViewModel.HighlightWordLength));
    }

    [Fact]
    public async Task TheWordJustSpokenIsBookmarkedAndUnbookmarkedWithASound()
    {
        var host = new DashboardHost(new UserProfile());
        await host.ImportTextAsync("Um dois três.");
        // After playing, the current word is "três.", at offset 8 after "Um dois ".
        host.Tts.PlayLastReading();
        var vm = host.ViewModel;

        vm.ToggleBookmarkAtCurrentWordCommand.Execute(null);
        // The bookmark appears both in the whole-document list and in the current page's list.
        Assert.Equal(("8", "8"), (vm.BookmarkOffsetsCsv, vm.CurrentPageBookmarkOffsetsCsv));

        vm.ToggleBookmarkAtCurrentWordCommand.Execute(null);
        Assert.Equal("", vm.CurrentPageBookmarkOffsetsCsv);
        // Sounds are recorded in order: one for adding, then one for removing.
        Assert.Equal(new[] { "som:adicionado", "som:removido" }, host.Ui.Events);
    }

    [Fact]
    public async Task SwitchingProfileWithADocumentOpenAsksFirstThenClearsItAndActivatesTheProfile()
    {
        var profiles = new ProfileService(Db, new SettingsService(Db, Log), Log);
        var start = ProfilePresets.GetPreset(ProfileType.BaixaVisao);
        // The starting profile is saved as the active one in the database.
        await profiles.SetActiveProfileAsync(start);
        var host = new DashboardHost(start, profiles);
        await host.ImportTextAsync("Texto.");
        var vm = host.ViewModel;
        var target = vm.AvailableProfiles.Single(p => p.Type == ProfileType.Dislexia);

        await vm.ChangeProfileCommand.ExecuteAsync(target);
        // With a document open, the change only shows the confirmation modal, and the active
        // profile is still the old one.
        Assert.True(vm.IsChangeProfileConfirmModalVisible);
        Assert.Same(start, vm.ActiveProfile);

        // Confirming clears the session, activates the target profile, saves it as active and
        // navigates to the dashboard.
        await vm.ConfirmChangeProfileCommand.ExecuteAsync(null);
        Assert.Empty(vm.SessionPages);
        Assert.Equal((target.Id, target.Name.ToUpperInvariant()), (vm.ActiveProfile.Id, vm.ActiveProfileFullName));
        // A fresh ProfileService reads the active profile back from the database, proving it was
        // saved.
        Assert.Equal(target.Id, (await new ProfileService(Db, new SettingsService(Db, Log), Log).GetActiveProfileAsync())?.Id);
        Assert.Equal("nav:dashboard", host.Ui.Events[^1]);
    }

    [Fact]
    public async Task AnImportShowsItsFirstPageAndANewImportStartsAtTheFirstPage()
    {
        var host = new DashboardHost(new UserProfile { AutoStartTtsAfterScan = false });
        var vm = host.ViewModel;
        var changed = new List<string?>();
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        await host.ImportTextAsync("Primeira.");
        // The import must raise a change notification for CurrentPageText so that bound views
        // refresh.
        Assert.Contains(nameof(vm.CurrentPageText), changed);
        Assert.Equal("Primeira.", vm.CurrentPageText);

        await host.ImportTextAsync("Segunda.");
        // Moving to the second page first proves that the new import resets the page position.
        vm.NextPageCommand.Execute(null);
        host.Ui.FileToOpen = Path.Combine(Path.GetTempPath(), $"zenderio_{Guid.NewGuid():N}.txt");
        File.WriteAllText(host.Ui.FileToOpen, "Nova.");
        // The new import opens the file the picker returns and replaces the session with that file
        // alone, starting at its first page.
        await vm.ConfirmNewImportCommand.ExecuteAsync(null);
        Assert.Equal(("1 de 1", "Nova."), (vm.PageIndicator, vm.CurrentPageText));
    }

    [Fact]
    public async Task TheProfileFocusToolsAndReadingModeShowOnTheDashboard()
    {
        var profiles = new ProfileService(Db, new SettingsService(Db, Log), Log);
        var vm = new DashboardHost(new UserProfile(), profiles).ViewModel;

        await vm.ChangeProfileCommand.ExecuteAsync(ProfilePresets.GetPreset(ProfileType.Tdah)); // cortina ligada, modo 0
        Assert.Equal((1, true), (vm.FocusCurtainMode, vm.IsNormalReadingActive));

        await vm.ChangeProfileCommand.ExecuteAsync(ProfilePresets.GetPreset(ProfileType.Tea)); // leitura por linha
        Assert.Equal((0, true), (vm.FocusCurtainMode, vm.IsLineReadingActive));
    }

    [Fact]
    public async Task TheDashboardListsTheProfilesFromTheFirstOneOn()
    {
        // Setting id 0 recreates a first start with no active profile. The host is then built with
        // no profile.
        await Db.SetActiveProfileIdAsync(0); // primeiro arranque: ainda não há perfil
        var profiles = new ProfileService(Db, new SettingsService(Db, Log), Log);
        var vm = new DashboardHost(null!, profiles).ViewModel;
        await vm.RefreshActiveProfileAsync();

        // The GUID suffix keeps the name unique across runs on the same database.
        var first = new UserProfile { Name = "Primeiro " + Guid.NewGuid().ToString("N")[..8] };
        await profiles.SaveProfileAsync(first);
        await profiles.SetActiveProfileAsync(first);
        try
        {
            await vm.RefreshActiveProfileAsync(); // ao voltar ao painel
            Assert.Contains(vm.AvailableProfiles, p => p.Id == first.Id);
            Assert.Equal(first.Name.ToUpperInvariant(), vm.ActiveProfileFullName);
        }
        finally
        {
            // The profile is deleted even if an assertion fails, so the database does not keep it.
            await profiles.DeleteProfileAsync(first.Id);
        }
    }

    [Fact]
    public async Task PageKeysMoveBetweenPagesAndTheReadingFollows()
    {
        var host = new DashboardHost(new UserProfile());
        await host.ImportTextAsync("Primeira página.");
        await host.ImportTextAsync("Segunda página.");
        var vm = host.ViewModel;
        // On the first of two pages only Next can run.
        Assert.Equal((true, false), (vm.NextPageCommand.CanExecute(null), vm.PreviousPageCommand.CanExecute(null)));

        vm.NextPageCommand.Execute(null);
        Assert.Equal(1, vm.CurrentPageIndex);
        // Automatic reading is on by default, so the new page is read from offset 0.
        Assert.Equal(("Segunda página.", 0), host.Tts.Readings[^1]);
        Assert.Equal((false, true), (vm.NextPageCommand.CanExecute(null), vm.PreviousPageCommand.CanExecute(null)));

        vm.NextPageCommand.Execute(null); // Page Down na última página não sai dela
        Assert.Equal(1, vm.CurrentPageIndex);

        vm.PreviousPageCommand.Execute(null);
        Assert.Equal((0, ("Primeira página.", 0)), (vm.CurrentPageIndex, host.Tts.Readings[^1]));
    }

    /// <summary>
    /// Each row lists the texts expected on the first page for one unit. A sentence keeps the blank
    /// line before it ("\n\nAdeus!"), while paragraphs drop it with both "\n" and "\r\n".
    /// </summary>
    public static TheoryData<NavigationUnit, string[], string> Units => new()
    {
        { NavigationUnit.Palavra, new[] { "Olá", "mundo.", "Adeus!" }, "\n" },
        { NavigationUnit.Frase, new[] { "Olá mundo.", "\n\nAdeus!" }, "\n" },
        { NavigationUnit.Paragrafo, new[] { "Olá mundo.", "Adeus!" }, "\n" },
        { NavigationUnit.Paragrafo, new[] { "Olá mundo.", "Adeus!" }, "\r\n" }, // texto do Windows
        { NavigationUnit.Pagina, new[] { "Olá mundo.\n\nAdeus!" }, "\n" },
    };

    [Theory]
    [MemberData(nameof(Units))]
    public async Task ArrowsSpeakTheProfileUnitsAcrossPages(NavigationUnit unit, string[] firstPage, string newLine)
    {
        // Automatic reading is off, so Readings contains only what navigation speaks.
        var host = new DashboardHost(new UserProfile { NavigationUnit = unit, AutoStartTtsAfterScan = false });
        await host.ImportTextAsync($"Olá mundo.{newLine}{newLine}Adeus!");
        await host.ImportTextAsync("Fim.");
        var vm = host.ViewModel;

        // The loop makes firstPage.Length + 2 steps: one per unit, one that crosses to "Fim." on
        // page 2, and a final one at the end that adds no reading.
        for (int i = 0; i <= firstPage.Length + 1; i++)
        {
            await vm.NavigateNextUnitCommand.ExecuteAsync(null);
            // Playing the unit moves the cursor inside it, so the next step continues after it.
            host.Tts.PlayLastReading(); // as palavras faladas levam o cursor para dentro da unidade
        }
        Assert.Equal(firstPage.Append("Fim."), host.Tts.Readings.Select(r => r.Text));

        await vm.NavigatePreviousUnitCommand.ExecuteAsync(null);
        // Going back from page 2 returns to page 0 and speaks its last unit.
        Assert.Equal((0, firstPage[^1]), (vm.CurrentPageIndex, host.Tts.Readings[^1].Text));
    }

    [Fact]
    public async Task ContrastCyclesThroughTheEnabledPresetsAndIsSaved()
    {
        var profiles = new ProfileService(Db, new SettingsService(Db, Log), Log);
        var mine = new UserProfile { Name = "Contraste " + Guid.NewGuid().ToString("N") };
        // Turning off entry 1 makes the cycle skip it.
        mine.ContrastCycle[1].IsEnabledInCycle = false;
        await profiles.SaveProfileAsync(mine);
        try
        {
            var vm = new DashboardHost(mine, profiles).ViewModel;
            var changed = new List<string?>();
            vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            var seen = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                await vm.CycleContrastCommand.ExecuteAsync(null);
                seen.Add(mine.ContrastProfileIndex);
            }
            // Starting from 0, the cycle skips the disabled 1, runs through 2, 3 and 4, and wraps
            // back to 0.
            Assert.Equal(new[] { 2, 3, 4, 0 }, seen);
            Assert.Contains(nameof(vm.CurrentBackgroundColor), changed);
            Assert.Equal(mine.ContrastCycle[0].BackgroundColor, vm.CurrentBackgroundColor);

            await vm.CycleContrastCommand.ExecuteAsync(null);
            // The fifth step reaches 2 again, and the test reads that index back from the database
            // to prove it was saved.
            Assert.Equal(2, (await profiles.GetProfilesAsync()).Single(p => p.Id == mine.Id).ContrastProfileIndex);
        }
        finally
        {
            await profiles.DeleteProfileAsync(mine.Id);
        }
    }
}
