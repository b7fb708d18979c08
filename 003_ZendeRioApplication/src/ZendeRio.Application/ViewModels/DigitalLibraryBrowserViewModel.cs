/*
 * Drives a digital-library screen through four states (loading, login, search and book detail),
 * and CurrentState alone decides which panel is visible. InitializeAsync resolves the library
 * service by its code, then either goes straight to search when the session is still valid or
 * pre-fills the login from stored credentials. SearchAsync saves the chosen field and trimmed
 * query, and every page load, including Previous and Next, repeats that saved search rather than
 * reading the live text box. SelectBook lists the formats that have a download, and ImportAsync
 * downloads the book and hands its path to MainDashboardViewModel. Each long operation raises
 * IsBusy and speaks its outcome.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZendeRio.Application.ViewModels
{
    /// <summary>
    /// Navegação numa biblioteca digital: entrar, pesquisar (paginado), ver o livro e importá-lo para o painel.
    /// </summary>
    public partial class DigitalLibraryBrowserViewModel : ObservableObject
    {
        private readonly ILibraryRegistry _registry;
        private readonly ILibraryCredentialStore _credentials;
        private readonly INavigationService _navigationService;
        private readonly ITtsService _ttsService;
        private readonly ITranslationService _translationService;
        private readonly MainDashboardViewModel _dashboard;

        /// <summary>
        /// Null until InitializeAsync finds the code in the registry; login, page loading and
        /// import all return at once while it is null.
        /// </summary>
        private IDigitalLibraryService? _library;

        // Pesquisa que deu os resultados mostrados (a paginação repete-a).
        private SearchField _lastField;
        /// <summary>
        /// Stored already trimmed by SearchAsync, so LoadPageAsync sends it as it is.
        /// </summary>
        private string _lastQuery = string.Empty;

        /// <summary>
        /// Setting the state also raises the four Is...Visible flags, which compare against
        /// distinct values, so at most one panel shows at a time.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsLoadingVisible), nameof(IsLoginVisible), nameof(IsSearchVisible), nameof(IsDetailVisible))]
        private BrowserState _currentState = BrowserState.Loading;

        [ObservableProperty] private string _libraryDisplayName = string.Empty;
        [ObservableProperty] private string _identifierLabel = string.Empty;
        [ObservableProperty] private string _identifier = string.Empty;
        [ObservableProperty] private string _password = string.Empty;
        [ObservableProperty] private bool? _rememberCredentials; // bool? como o CheckBox.IsChecked (x:Bind TwoWay)
        [ObservableProperty] private string _loginErrorMessage = string.Empty;

        /// <summary>
        /// Raised around login, page loads and import; IsNotBusy is its inverse for bindings that
        /// need a positive flag.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotBusy))]
        private bool _isBusy;

        [ObservableProperty] private IReadOnlyList<SearchField> _availableSearchFields = Array.Empty<SearchField>();
        [ObservableProperty] private SearchField _selectedSearchField;
        [ObservableProperty] private string _searchQuery = string.Empty;
        [ObservableProperty] private string _searchWarningMessage = string.Empty;
        [ObservableProperty] private string _resultsHeader = string.Empty;

        /// <summary>
        /// Set from the page number the service returns, not the one requested, and each change
        /// re-evaluates both paging commands. Example: page 1 of 3 disables Previous (1 &gt; 1 is
        /// false) and enables Next (1 &lt; 3).
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGoPreviousPage), nameof(CanGoNextPage))]
        [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand), nameof(NextPageCommand))]
        private int _currentPage;

        /// <summary>
        /// Only Next depends on it, so only NextPageCommand is re-queried. Before any search both
        /// values are 0, so both commands stay disabled.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGoNextPage))]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        private int _totalPages;

        [ObservableProperty] private LibraryBook? _selectedBook;
        /// <summary>
        /// SelectBook sets it to the first offered format, or to BookFormat's default when none is
        /// offered; ImportAsync refuses that case through HasImportableFormat.
        /// </summary>
        [ObservableProperty] private BookFormat _selectedFormat;

        /// <summary>Progresso do download, de 0 a 100.</summary>
        [ObservableProperty] private double _downloadProgress;

        /// <summary>
        /// Refilled on each page load. A load that fails in the service call leaves the previous
        /// page on screen.
        /// </summary>
        public ObservableCollection<LibraryBook> SearchResults { get; } = new();
        public ObservableCollection<BookFormat> AvailableFormats { get; } = new();

        public bool IsLoadingVisible => CurrentState == BrowserState.Loading;
        public bool IsLoginVisible => CurrentState == BrowserState.Login;
        public bool IsSearchVisible => CurrentState == BrowserState.Search;
        public bool IsDetailVisible => CurrentState == BrowserState.Detail;
        public bool IsNotBusy => !IsBusy;
        public bool CanGoPreviousPage => CurrentPage > 1;
        public bool CanGoNextPage => CurrentPage < TotalPages;
        /// <summary>
        /// Computed from the collection, so it gets no generated notification; SelectBook raises it
        /// and its inverse by hand after refilling AvailableFormats.
        /// </summary>
        public bool HasImportableFormat => AvailableFormats.Count > 0;
        public bool HasNoImportableFormat => !HasImportableFormat;

        public DigitalLibraryBrowserViewModel(
            ILibraryRegistry registry,
            ILibraryCredentialStore credentials,
            INavigationService navigationService,
            ITtsService ttsService,
            ITranslationService translationService,
            MainDashboardViewModel dashboard)
        {
            _registry = registry;
            _credentials = credentials;
            _navigationService = navigationService;
            _ttsService = ttsService;
            _translationService = translationService;
            _dashboard = dashboard;
        }

        /// <summary>Abre a biblioteca: com sessão válida vai direto à pesquisa; senão ao login (com as credenciais guardadas).</summary>
        public async Task InitializeAsync(string libraryCode)
        {
            // Loading is set first so the previous panel is hidden while the session check and the
            // credential load are awaited.
            CurrentState = BrowserState.Loading;
            _library = _registry.GetById(libraryCode);
            // Unknown code: the method goes back to the hub and leaves the state at Loading.
            if (_library is null)
            {
                _navigationService.NavigateTo("library_hub");
                return;
            }

            LibraryDisplayName = _library.Info.DisplayName;
            IdentifierLabel = _library.Info.IdentifierLabel;
            AvailableSearchFields = _library.Info.SupportedSearchFields;
            // FirstOrDefault gives SearchField's default when the library lists no fields.
            SelectedSearchField = AvailableSearchFields.FirstOrDefault();

            // A valid session skips login entirely and leaves Identifier and Password untouched.
            if (await _library.IsSessionValidAsync(CancellationToken.None))
            {
                CurrentState = BrowserState.Search;
                return;
            }

            var saved = await _credentials.LoadAsync(_library.Info.Id, CancellationToken.None);
            Identifier = saved?.Identifier ?? string.Empty;
            Password = saved?.Password ?? string.Empty;
            // The box is ticked only when stored credentials existed, so LoginAsync keeps them
            // only if it stays ticked or the user ticks it.
            RememberCredentials = saved is not null;
            CurrentState = BrowserState.Login;
        }

        [RelayCommand]
        private async Task LoginAsync()
        {
            if (_library is null) return;
            IsBusy = true;
            LoginErrorMessage = string.Empty;
            try
            {
                // Exceptions thrown here are not caught in this method, but the finally still
                // clears IsBusy.
                var result = await _library.LoginAsync(Identifier, Password, CancellationToken.None);
                if (!result.IsSuccess)
                {
                    // The service's own message wins, and the translated generic text is used only
                    // when the service gives none.
                    LoginErrorMessage = result.ErrorMessage ?? _translationService.GetString("DigLibBrowser_Msg_LoginError");
                    await _ttsService.SpeakAsync(LoginErrorMessage, true);
                    return;
                }

                // O serviço guarda as credenciais no login; sem "Salvar credenciais" esquecem-se (a sessão fica em memória).
                if (RememberCredentials != true)
                    await _credentials.DeleteAsync(_library.Info.Id, CancellationToken.None);
                // Reached only on success. The check above treats both null and false as unticked.
                CurrentState = BrowserState.Search;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Cancel on the login panel and Back on the search panel lead to the same hub route.
        /// </summary>
        [RelayCommand]
        private void CancelLogin() => _navigationService.NavigateTo("library_hub");

        [RelayCommand]
        private void BackToHub() => _navigationService.NavigateTo("library_hub");

        [RelayCommand]
        private async Task SearchAsync()
        {
            // Empty or whitespace-only input gets a spoken warning and leaves the previous
            // results, page and saved search untouched.
            if (string.IsNullOrWhiteSpace(SearchQuery))
            {
                SearchWarningMessage = _translationService.GetString("DigLibBrowser_Msg_EmptyQuery");
                await _ttsService.SpeakAsync(SearchWarningMessage, true);
                return;
            }

            // Saved only for a valid query, so later paging repeats this field and text even if
            // the user edits the box.
            _lastField = SelectedSearchField;
            _lastQuery = SearchQuery.Trim();
            // A new search always restarts at page 1.
            await LoadPageAsync(1);
        }

        /// <summary>
        /// Example: on page 3 of 5, Previous asks for page 2 and Next asks for page 4. CanExecute
        /// blocks Previous on page 1 and Next on the last page.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGoPreviousPage))]
        private Task PreviousPageAsync() => LoadPageAsync(CurrentPage - 1);

        [RelayCommand(CanExecute = nameof(CanGoNextPage))]
        private Task NextPageAsync() => LoadPageAsync(CurrentPage + 1);

        private async Task LoadPageAsync(int page)
        {
            if (_library is null) return;
            IsBusy = true;
            // Clears any earlier warning, including the empty-query one, before the new load.
            SearchWarningMessage = string.Empty;
            try
            {
                // The service call runs before anything is cleared, so if it throws only the
                // warning changes.
                var result = await _library.SearchAsync(_lastField, _lastQuery, page, CancellationToken.None);
                SearchResults.Clear();
                foreach (var book in result.Items) SearchResults.Add(book);
                CurrentPage = result.Page;
                TotalPages = result.TotalPages;
                // The translated header is a format string taking total items, current page and
                // total pages in that order, for example 42, 2, 5.
                ResultsHeader = string.Format(_translationService.GetString("DigLibBrowser_Header_Results"), result.TotalItems, CurrentPage, TotalPages);
                if (result.TotalItems == 0)
                    SearchWarningMessage = _translationService.GetString("DigLibBrowser_Msg_NoResults");
                // Speaks the no-results warning when nothing was found, and the header otherwise.
                await _ttsService.SpeakAsync(result.TotalItems == 0 ? SearchWarningMessage : ResultsHeader, true);
            }
            catch (Exception ex)
            {
                // Ex.: sessão expirada sem credenciais guardadas, ou servidor indisponível.
                SearchWarningMessage = ex.Message;
                await _ttsService.SpeakAsync(SearchWarningMessage, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private void SelectBook(LibraryBook book)
        {
            // A null command parameter is ignored.
            if (book is null) return;
            SelectedBook = book;
            AvailableFormats.Clear();
            // Only listed formats that also have an entry in Downloads are offered, so ImportAsync
            // never receives a format without a download.
            foreach (var format in book.AvailableFormats.Where(book.Downloads.ContainsKey))
                AvailableFormats.Add(format);
            SelectedFormat = AvailableFormats.FirstOrDefault();
            // Resets progress so the detail panel doesn't show the previous book's download.
            DownloadProgress = 0;
            OnPropertyChanged(nameof(HasImportableFormat));
            OnPropertyChanged(nameof(HasNoImportableFormat));
            CurrentState = BrowserState.Detail;
        }

        [RelayCommand]
        private void BackToSearch() => CurrentState = BrowserState.Search;

        /// <summary>Descarrega o livro no formato escolhido, vai para o painel e importa-o lá, no lugar do documento.</summary>
        [RelayCommand]
        private async Task ImportAsync()
        {
            // Does nothing without a library, a selected book or an offered format.
            if (_library is null || SelectedBook is null || !HasImportableFormat) return;
            IsBusy = true;
            DownloadProgress = 0;
            try
            {
                await _ttsService.SpeakAsync(string.Format(_translationService.GetString("DigLibBrowser_TTS_Downloading"), SelectedBook.Title), true);
                // The service reports a fraction, and multiplying by 100 maps it onto 0–100 (0.35
                // becomes 35). Progress<T> raises its callback on the context captured when it was
                // created.
                var path = await _library.DownloadAndExtractAsync(SelectedBook, SelectedFormat, new Progress<double>(p => DownloadProgress = p * 100), CancellationToken.None);
                // Primeiro o painel: navegar interrompe a fala, e a importação começa a leitura.
                _navigationService.NavigateTo("dashboard");
                // O livro substitui o documento (como a importação do painel depois da confirmação); o caminho é o
                // ncc.html ou o .epub, por isso o título da leitura vem do livro.
                _dashboard.ClearDocument();
                _dashboard.DocumentTitle = SelectedBook.Title;
                await _dashboard.ImportFromPathAsync(path);
            }
            catch (Exception ex)
            {
                // A failure in download, navigation or import is spoken with the translated error
                // template and is not rethrown.
                await _ttsService.SpeakAsync(string.Format(_translationService.GetString("DigLibBrowser_TTS_DownloadError"), ex.Message), true);
            }
            finally
            {
                // Clears IsBusy on success and on failure alike.
                IsBusy = false;
            }
        }
    }
}
