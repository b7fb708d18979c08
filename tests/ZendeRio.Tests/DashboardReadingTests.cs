using System.Reflection;
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Models;

namespace ZendeRio.Tests;

public class DashboardReadingTests
{
    [Fact]
    public async Task ImportedTxtIsReadInChunksWithTheHighlightFollowingTheWords()
    {
        var host = new DashboardHost(new UserProfile());
        string text = string.Join(" ", Enumerable.Range(1, 120).Select(i => $"palavra{i}")) + ".";
        await host.ImportTextAsync(text);

        var vm = host.ViewModel;
        Assert.Equal(text, Assert.Single(vm.SessionPages).PageText);
        Assert.Equal(text, vm.RecognizedText);

        // O arranque automático lê o primeiro bloco; cada fim de fala encadeia o seguinte.
        for (int guard = 0; guard < 10 && host.Tts.Readings.Sum(r => r.Text.Length) < text.Length; guard++)
        {
            var (chunk, offset) = host.Tts.Readings[^1];
            host.Tts.PlayLastReading();
            int lastWord = chunk.TrimEnd().LastIndexOf(' ') + 1;
            Assert.Equal(offset + lastWord, vm.HighlightWordStart);
            Assert.Equal(chunk.TrimEnd().Length - lastWord, vm.HighlightWordLength);
        }

        var readings = host.Tts.Readings;
        Assert.True(readings.Count > 1);
        Assert.All(readings, r => Assert.True(r.Text.Length <= 400));
        Assert.Equal(text, string.Concat(readings.Select(r => r.Text)));
        Assert.Equal(readings.Select(r => r.Offset), readings.Select((r, i) => readings.Take(i).Sum(p => p.Text.Length)));
    }

    [Fact]
    public async Task SentenceRepetitionSpeaksEachSentenceThenTheGuideWordAndTheSentenceAgain()
    {
        var host = new DashboardHost(new UserProfile { IsTextRepetitionEnabled = true, TextRepetitionCount = 2, TextRepetitionGuideWord = "Outra vez" });
        await host.ImportTextAsync("Um gato. Dois cães!");

        for (int i = 0; i < 8; i++) host.Tts.PlayLastReading();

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
        Assert.Equal("Primeira página.\n--- PÁGINA 2 ---\n" + Environment.NewLine + "Segunda página.", vm.RecognizedText);

        host.Tts.PlayLastReading();
        Assert.Equal(1, vm.CurrentPageIndex);
        Assert.Equal(("Segunda página.", 0), host.Tts.Readings[^1]);

        host.Tts.PlayLastReading();
        Assert.Equal(2, host.Tts.Readings.Count);
    }

    [Theory]
    [InlineData("", true)]
    [InlineData("  \n ", true)]
    [InlineData("Texto.", false)]
    public async Task BlankDocumentShowsAndSpeaksTheWarning(string text, bool blank)
    {
        var host = new DashboardHost(new UserProfile { AutoStartTtsAfterScan = false });
        await host.ImportTextAsync(text);

        var vm = host.ViewModel;
        Assert.Equal(blank, vm.IsLastDocumentBlank);
        Assert.Equal(blank, vm.BlankWarningVisible);
        Assert.Equal(blank, host.Tts.Spoken.Any(s => s.Text == "Dashboard_TTS_BlankDocument"));
    }

    public static TheoryData<NavigationUnit, string[]> Units => new()
    {
        { NavigationUnit.Palavra, new[] { "Olá", "mundo.", "Adeus!" } },
        { NavigationUnit.Frase, new[] { "Olá mundo.", "\n\nAdeus!" } },
        { NavigationUnit.Paragrafo, new[] { "Olá mundo.", "Adeus!" } },
        { NavigationUnit.Pagina, new[] { "Olá mundo.\n\nAdeus!" } },
    };

    [Theory]
    [MemberData(nameof(Units))]
    public void UnitBoundariesSplitThePageText(NavigationUnit unit, string[] expected)
    {
        const string page = "Olá mundo.\n\nAdeus!";
        var build = typeof(MainDashboardViewModel).GetMethod("BuildUnitBoundaries", BindingFlags.NonPublic | BindingFlags.Static)!;
        var bounds = (List<(int Start, int End)>)build.Invoke(null, new object[] { page, unit })!;
        Assert.Equal(expected, bounds.Select(b => page[b.Start..b.End]));
    }
}
