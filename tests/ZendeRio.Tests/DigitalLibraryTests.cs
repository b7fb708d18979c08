/*
 * These tests cover the digital library flow against a local stub server that is started once per
 * test run. The service tests log in, search and download. The browser tests go from login through
 * paged search and a book's detail to importing it into the dashboard. The settings test forgets
 * saved credentials. DorinatecaStandIn makes sure the server has started and its URL is in the
 * environment before any DorinatecaService is built.
 */
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using ZendeRio.Infrastructure.Services;
using ZendeRio.Stubs.Dorinateca;

namespace ZendeRio.Tests;

/// <summary>
/// Um só stand-in da Dorinateca por corrida de testes (stubs/DorinatecaServer); o DorinatecaService
/// lê o endereço de ZENDERIO_DORINATECA_URL ao ser criado.
/// </summary>
internal static class DorinatecaStandIn
{
    /// <summary>
    /// A Lazy task makes every caller await the same server start. Lazy's default thread-safe mode
    /// runs the start only once, even under concurrent first use.
    /// </summary>
    private static readonly Lazy<Task<string>> Url = new(async () =>
    {
        var (_, url) = await DorinatecaStubServer.StartAsync();
        // The variable is set before the URL is returned, so any service created after awaiting
        // sees it.
        Environment.SetEnvironmentVariable("ZENDERIO_DORINATECA_URL", url);
        return url;
    });

    public static Task<string> UrlAsync() => Url.Value;

    public static async Task<DorinatecaService> NewServiceAsync(ILibraryCredentialStore store, ILoggerService logger)
    {
        // Awaiting first ensures the constructor reads the environment variable only after it has
        // been set.
        await Url.Value;
        return new DorinatecaService(store, logger);
    }
}

internal sealed class NavigationDouble : INavigationService
{
    public List<string> Visited { get; } = new();
    /// <summary>Como o WindowsNavigationService: para a fala antes de navegar.</summary>
    public ITtsService? Tts { get; set; }
    /// <summary>
    /// Speech is stopped before the visit is recorded, so Stops show how much had been spoken when
    /// each navigation happened.
    /// </summary>
    public void NavigateTo(string viewKey, object? parameter = null) { Tts?.Stop(); Visited.Add(viewKey); }
    public void GoBack() { }
    public bool CanGoBack => false;
}

public class DorinatecaServiceTests
{
    private readonly MemoryLogger _log = new();

    /// <summary>
    /// Every call creates a fresh service with the credential store and the shared logger.
    /// </summary>
    private Task<DorinatecaService> NewServiceAsync() => DorinatecaStandIn.NewServiceAsync(new LibraryCredentialStore(_log), _log);

    [Fact]
    public async Task Logs_in_searches_and_downloads_an_epub_the_epub_service_reads()
    {
        var service = await NewServiceAsync();
        Assert.True((await service.LoginAsync(DorinatecaStubServer.TestUser, DorinatecaStubServer.TestPassword, default)).IsSuccess);

        // The title search must return exactly one book, and that book must offer only EPUB.
        var book = Assert.Single((await service.SearchAsync(SearchField.Title, "Iracema", 1, default)).Items);
        Assert.Equal(new[] { BookFormat.Epub }, book.AvailableFormats);

        var path = await service.DownloadAndExtractAsync(book, BookFormat.Epub, null, default);
        Assert.Equal(".epub", Path.GetExtension(path));
        // Extracting chapters with the EPUB service proves that the downloaded file is a readable
        // book.
        Assert.Contains(await new WindowsEpubService(_log).ExtractChaptersAsync(path), c => c.Contains("Verdes mares bravios"));
    }

    [Theory]
    [InlineData(DorinatecaStubServer.TestUser, "errada")] // o servidor recusa (400)
    [InlineData("", DorinatecaStubServer.TestPassword)]   // campo vazio: nem chega ao servidor
    public async Task Wrong_or_missing_credentials_give_invalid_credentials_and_no_session(string identifier, string password)
    {
        var service = await NewServiceAsync();
        Assert.Equal(LoginOutcome.InvalidCredentials, (await service.LoginAsync(identifier, password, default)).Outcome);
        // A failed login leaves no session, and searching without one throws.
        Assert.False(await service.IsSessionValidAsync(default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.SearchAsync(SearchField.Title, "Dom", 1, default));
    }

    [Theory]
    [InlineData(false, "Não foi possível obter a ligação de download")]               // a pesquisa não trouxe url
    [InlineData(true, "O servidor não conseguiu preparar o ficheiro: Livro ou formato inexistente")] // a Download API recusa
    public async Task A_download_the_server_cannot_prepare_fails_with_the_reason(bool withUrl, string reason)
    {
        var service = await NewServiceAsync();
        await service.LoginAsync(DorinatecaStubServer.TestUser, DorinatecaStubServer.TestPassword, default);
        var downloads = new Dictionary<BookFormat, Uri>();
        // Without a URL the download fails before reaching the server. With one, the stub's
        // endpoint for book 103 as DAISY refuses.
        if (withUrl) downloads[BookFormat.Daisy] = new Uri($"{await DorinatecaStandIn.UrlAsync()}/download/103/daisy");
        var book = new LibraryBook { ExternalId = "103", Title = "Iracema", AvailableFormats = new[] { BookFormat.Daisy }, Downloads = downloads };

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => service.DownloadAndExtractAsync(book, BookFormat.Daisy, null, default));
        // Only the start of the message is checked, so any extra detail after the reason is
        // allowed.
        Assert.StartsWith(reason, ex.Message);
    }
}

public class DigitalLibraryBrowserTests
{
    private readonly MemoryLogger _log = new();
    private readonly NavigationDouble _nav = new();
    /// <summary>
    /// OpenAsync replaces this with the host's voice, so the dashboard, the browser and navigation
    /// all share one TTS double.
    /// </summary>
    private TtsDouble _tts = new();

    /// <summary>Como a App: registo com o DorinatecaService, cofre de credenciais, o painel (singleton, leitura
    /// automática como por omissão) e uma só voz, que a navegação para.</summary>
    private async Task<(DigitalLibraryBrowserViewModel Vm, MainDashboardViewModel Dashboard)> OpenAsync()
    {
        var store = new LibraryCredentialStore(_log);
        var registry = new LibraryRegistry(new IDigitalLibraryService[] { await DorinatecaStandIn.NewServiceAsync(store, _log) });
        var host = new DashboardHost(new UserProfile(), logger: _log);
        var dashboard = host.ViewModel;
        // Navigation stops the same voice the dashboard reads with, so Stops can be compared with
        // Spoken.
        _nav.Tts = _tts = host.Tts;
        var vm = new DigitalLibraryBrowserViewModel(registry, store, _nav, _tts, new UiThreadDouble(), dashboard);
        // Opening the library by its id puts the browser in its login state.
        await vm.InitializeAsync("dorinateca");
        return (vm, dashboard);
    }

    private async Task<(DigitalLibraryBrowserViewModel Vm, MainDashboardViewModel Dashboard)> LoggedInAsync()
    {
        var (vm, dashboard) = await OpenAsync();
        (vm.Identifier, vm.Password) = (DorinatecaStubServer.TestUser, DorinatecaStubServer.TestPassword);
        await vm.LoginCommand.ExecuteAsync(null);
        return (vm, dashboard);
    }

    [Fact]
    public async Task Logs_in_searches_pages_opens_a_book_and_imports_it_into_the_dashboard()
    {
        var (vm, dashboard) = await OpenAsync();
        Assert.Equal((BrowserState.Login, "Dorinateca", "Email"), (vm.CurrentState, vm.LibraryDisplayName, vm.IdentifierLabel));

        (vm.Identifier, vm.Password) = (DorinatecaStubServer.TestUser, DorinatecaStubServer.TestPassword);
        await vm.LoginCommand.ExecuteAsync(null);
        Assert.Equal(BrowserState.Search, vm.CurrentState);

        (vm.SelectedSearchField, vm.SearchQuery) = (SearchField.Author, "Vieira");
        await vm.SearchCommand.ExecuteAsync(null);
        // The author search returns two pages with 100 books on the first. Going back is not
        // possible from page 1.
        Assert.Equal((1, 2, 100, false), (vm.CurrentPage, vm.TotalPages, vm.SearchResults.Count, vm.CanGoPreviousPage));
        await vm.NextPageCommand.ExecuteAsync(null);
        // The second page holds the remaining 20 books, and Next is disabled there because it is
        // the last page.
        Assert.Equal((2, 20, false), (vm.CurrentPage, vm.SearchResults.Count, vm.NextPageCommand.CanExecute(null)));

        vm.SelectBookCommand.Execute(vm.SearchResults.Single(b => b.Title == "Sermão 120"));
        // The book offers only DAISY, which counts as an importable format.
        Assert.Equal((BrowserState.Detail, true), (vm.CurrentState, vm.HasImportableFormat));
        Assert.Equal(new[] { BookFormat.Daisy }, vm.AvailableFormats);

        await vm.ImportCommand.ExecuteAsync(null);
        // Importing navigates to the dashboard and loads the book's title and text there.
        Assert.Equal("dashboard", _nav.Visited[^1]);
        Assert.Equal("Sermão 120", dashboard.DocumentTitle);
        Assert.Contains("Este é o 120.º sermão", dashboard.RecognizedText);
    }

    [Fact]
    public async Task A_second_book_replaces_the_first_and_its_reading_is_not_stopped()
    {
        var (vm, dashboard) = await LoggedInAsync();
        foreach (var title in new[] { "Dom Casmurro", "Iracema" })
        {
            (vm.SelectedSearchField, vm.SearchQuery) = (SearchField.Title, title);
            await vm.SearchCommand.ExecuteAsync(null);
            vm.SelectBookCommand.Execute(vm.SearchResults.Single());
            await vm.ImportCommand.ExecuteAsync(null);
        }

        // The second import replaces the first: one page, titled Iracema.
        Assert.Equal(("Iracema", 1), (dashboard.DocumentTitle, dashboard.SessionPages.Count));
        Assert.DoesNotContain("Uma noite destas", dashboard.RecognizedText);
        // A leitura de Iracema começa no início e nenhuma paragem da fala vem depois dela.
        int reading = _tts.Spoken.FindLastIndex(s => !s.IsPriority);
        Assert.Equal(0, _tts.Spoken[reading].Offset);
        Assert.Contains("Verdes mares bravios", _tts.Spoken[reading].Text);
        // Each Stop records how many items had been spoken at that moment. A count no higher than
        // the reading's index means every stop came before the reading began.
        Assert.All(_tts.Stops, spokenBefore => Assert.True(spokenBefore <= reading));
    }

    [Fact]
    public async Task A_wrong_password_stays_on_login_and_says_why()
    {
        var (vm, _) = await OpenAsync();
        (vm.Identifier, vm.Password) = (DorinatecaStubServer.TestUser, "errada");
        await vm.LoginCommand.ExecuteAsync(null);

        Assert.Equal(BrowserState.Login, vm.CurrentState);
        Assert.Equal("Email ou senha incorretos.", vm.LoginErrorMessage);
        // The error is spoken as priority speech with offset 0.
        Assert.Contains((vm.LoginErrorMessage, true, 0), _tts.Spoken);
    }

    [Theory]
    [InlineData("   ", "DigLibBrowser_Msg_EmptyQuery", 0)]         // nada a pesquisar: não pergunta ao servidor
    [InlineData("Livro que não existe", "DigLibBrowser_Msg_NoResults", 1)]
    public async Task An_empty_query_or_a_search_without_results_warns_and_lists_nothing(string query, string warning, int totalPages)
    {
        var (vm, _) = await LoggedInAsync();
        vm.SearchQuery = query;
        await vm.SearchCommand.ExecuteAsync(null);

        Assert.Equal(warning, vm.SearchWarningMessage);
        Assert.Empty(vm.SearchResults);
        // A blank query never reaches the server, so TotalPages stays 0. A search with no results
        // reports one page, and in both cases Next is disabled.
        Assert.Equal((totalPages, false), (vm.TotalPages, vm.CanGoNextPage));
        Assert.Contains((warning, true, 0), _tts.Spoken);
    }
}

/// <summary>Cofre em memória: o LibraryCredentialStore só guarda com o DPAPI do Windows.</summary>
internal sealed class MemoryCredentialStore : ILibraryCredentialStore
{
    /// <summary>
    /// Credentials are kept per library id in memory and disappear with the instance.
    /// </summary>
    private readonly Dictionary<string, LibraryCredentials> _saved = new();
    public Task<LibraryCredentials?> LoadAsync(string libraryId, CancellationToken ct) => Task.FromResult(_saved.GetValueOrDefault(libraryId));
    public Task SaveAsync(string libraryId, LibraryCredentials credentials, CancellationToken ct) { _saved[libraryId] = credentials; return Task.CompletedTask; }
    public Task DeleteAsync(string libraryId, CancellationToken ct) { _saved.Remove(libraryId); return Task.CompletedTask; }
    public Task<bool> HasCredentialsAsync(string libraryId, CancellationToken ct) => Task.FromResult(_saved.ContainsKey(libraryId));
}

public class LibrariesSettingsTests
{
    [Fact]
    public async Task Forgetting_the_credentials_updates_the_row_for_the_eye_and_the_screen_reader()
    {
        var log = new MemoryLogger();
        var store = new MemoryCredentialStore();
        // Credentials saved in advance make the row start in the has-session state.
        await store.SaveAsync("dorinateca", new LibraryCredentials { LibraryId = "dorinateca", Identifier = DorinatecaStubServer.TestUser }, default);
        var registry = new LibraryRegistry(new IDigitalLibraryService[] { await DorinatecaStandIn.NewServiceAsync(store, log) });
        var vm = new LibrariesSettingsViewModel(registry, store, new NavigationDouble(), new TtsDouble(), new UiThreadDouble());
        await vm.ReloadAsync();
        var row = Assert.Single(vm.Items);
        Assert.Equal("LibSettings_Status_HasSession", row.StatusText);
        var changed = new List<string?>();
        // The row's own notifications are watched to prove it is updated in place.
        row.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        vm.ForgetCredentialsCommand.Execute("dorinateca");
        // Forgetting only asks for confirmation; the removal happens when the confirm command
        // runs.
        await vm.ConfirmForgetCommand.ExecuteAsync(null);

        Assert.Equal("LibSettings_Status_NoSession", row.StatusText);
        Assert.Contains(nameof(row.StatusText), changed);
        // Both the visible status and the accessible name must raise change notifications, so
        // screen readers hear the new status.
        Assert.Contains(nameof(row.AccessibleName), changed);
    }
}
