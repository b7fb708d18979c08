/*
 * Code-behind for a library-browsing page that turns the view model's state changes and control
 * focus into spoken feedback. The constructor resolves the view model and the speech and
 * accessibility services from the app container and binds the view model as the data context. A
 * single PropertyChanged handler reacts to CurrentState: Login focuses the identifier box, Detail
 * resets the format flag and speaks a book summary, and Search announces the library. Focus and
 * selection handlers speak localized hints through SpeakHint. Two touched flags keep combo-box
 * selection changes silent until the user has interacted with that box.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Linq;
using Microsoft.Windows.ApplicationModel.Resources;
using Microsoft.UI.Dispatching;
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using System.Text;
using System.Threading.Tasks;

namespace ZendeRio.Views;

public sealed partial class DigitalLibraryBrowserView : Page
{
    /// <summary>
    /// Bound as the DataContext and read by every announcement; navigation starts its loading
    /// through InitializeAsync.
    /// </summary>
    public DigitalLibraryBrowserViewModel ViewModel { get; }

    private readonly ITtsService _ttsService;
    private readonly IAccessibilityService _accessibility;
    private readonly ResourceLoader _resourceLoader = new();

    /// <summary>
    /// Set when the user focuses or opens the matching combo box; selection changes are only spoken
    /// once the flag is true.
    /// </summary>
    private bool _searchFieldTouched;
    private bool _formatTouched;

    /// <summary>
    /// Both back buttons share one resource key, so they show the same tooltip text.
    /// </summary>
    private void LocalizeButtonTooltips()
    {
        SetLocalizedTooltip(LoginButton, "Library_Btn_Enter_Tooltip");
        SetLocalizedTooltip(LoginBackButton, "Library_Btn_BackToLibraries_Tooltip");
        SetLocalizedTooltip(SearchButton, "Library_Btn_Search_Tooltip");
        SetLocalizedTooltip(PrevResultsButton, "Library_Btn_PrevResults_Tooltip");
        SetLocalizedTooltip(NextResultsButton, "Library_Btn_NextResults_Tooltip");
        SetLocalizedTooltip(BackToHubButton, "Library_Btn_BackToLibraries_Tooltip");
        SetLocalizedTooltip(ImportBookButton, "Library_Btn_ImportBook_Tooltip");
        SetLocalizedTooltip(BackToResultsButton, "Library_Btn_BackToResults_Tooltip");
    }

    public DigitalLibraryBrowserView()
    {
        // InitializeComponent must run first so the named controls exist before tooltips are
        // assigned.
        this.InitializeComponent();
        ViewModel = App.GetService<DigitalLibraryBrowserViewModel>();
        _ttsService = App.GetService<ITtsService>();
        _accessibility = App.GetService<IAccessibilityService>();
        this.DataContext = ViewModel;
        LocalizeButtonTooltips();

        // Only CurrentState changes are handled; every other property notification is ignored.
        ViewModel.PropertyChanged += async (s, e) => 
        {
            if (e.PropertyName == nameof(ViewModel.CurrentState))
            {
                if (ViewModel.CurrentState == BrowserState.Login)
                {
                    FocusFirstLoginField();
                }
                else if (ViewModel.CurrentState == BrowserState.Detail)
                {
                    // Reset on each entry to Detail so a format selection made before the user
                    // touches the new book's format box is not spoken.
                    _formatTouched = false;
                }

                // Any other state yields null and nothing is spoken; these announcements bypass
                // SpeakHint and its screen-reader check.
                string? p = ViewModel.CurrentState switch
                {
                    BrowserState.Search => $"Pesquisar em {ViewModel.LibraryDisplayName}.",
                    BrowserState.Detail => BuildDetailAnnouncement(),
                    _ => null
                };
                
                if (!string.IsNullOrEmpty(p))
                    await _ttsService.SpeakAsync(p, true);
            }
        };
    }

    /// <summary>
    /// Only a non-empty string parameter starts InitializeAsync; any other parameter leaves the
    /// view model untouched.
    /// </summary>
    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (e.Parameter is string libraryCode && !string.IsNullOrEmpty(libraryCode))
        {
            await ViewModel.InitializeAsync(libraryCode);
        }
    }

    private void FocusFirstLoginField()
    {
        // Focus is queued on the UI dispatcher and applied after a 250 ms delay; the
        // null-conditional skips it if the box is not available.
        DispatcherQueue.TryEnqueue(async () =>
        {
            await Task.Delay(250);
            IdentifierBox?.Focus(FocusState.Keyboard);
        });
    }

    /// <summary>
    /// Fire-and-forget: hints are dropped while a screen reader is active, and empty resource
    /// strings are not spoken.
    /// </summary>
    private async void SpeakHint(string text)
    {
        if (_accessibility.IsScreenReaderActive) return;
        if (!string.IsNullOrEmpty(text))
            await _ttsService.SpeakAsync(text, true);
    }

    private void OnIdentifierGotFocus(object sender, RoutedEventArgs e)
    {
        // A null label falls back to "identificador"; the label is lowercased before it is
        // inserted into the localized template.
        var label = (ViewModel.IdentifierLabel ?? "identificador").ToLower();
        SpeakHint(string.Format(_resourceLoader.GetString("DigLibBrowser_TTS_EnterField"), label));
    }

    private void OnPasswordGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_EnterPassword"));

    private void OnRememberGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_SaveCreds"));

    private void OnLoginButtonGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_Login"));

    private void OnBackButtonGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_BackToList"));

    private void OnSearchFieldGotFocus(object sender, RoutedEventArgs e)
    {
        _searchFieldTouched = true;
        SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_ChooseField"));
    }

    private void OnSearchFieldDropDownOpened(object sender, object e)
    {
        _searchFieldTouched = true;
        // Each available field is turned into its display name, and the names are joined with
        // commas into a single hint.
        var fields = ViewModel.AvailableSearchFields.Select(SearchFieldName);
        SpeakHint(string.Format(_resourceLoader.GetString("DigLibBrowser_TTS_FieldsAvailable"), string.Join(", ", fields)));
    }

    private void OnSearchFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Requires the touched flag and a SearchField item; a cleared or foreign selection stays
        // silent.
        if (_searchFieldTouched && sender is ComboBox combo && combo.SelectedItem is SearchField field)
            SpeakHint(SearchFieldName(field));
    }

    /// <summary>
    /// The key is built from the enum name, so a value named Author looks up SearchField_Author; an
    /// empty lookup falls back to the raw enum name.
    /// </summary>
    private string SearchFieldName(SearchField field)
    {
        var key = $"SearchField_{field}";
        var localized = _resourceLoader.GetString(key);
        return !string.IsNullOrEmpty(localized) ? localized : field.ToString();
    }

    private void OnFormatGotFocus(object sender, RoutedEventArgs e)
    {
        _formatTouched = true;
        SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_ChooseFormat"));
    }

    private void OnFormatDropDownOpened(object sender, object e)
    {
        _formatTouched = true;
        var fields = ViewModel.AvailableFormats.Select(FormatName);
        SpeakHint(string.Format(_resourceLoader.GetString("DigLibBrowser_TTS_FormatsAvailable"), string.Join(", ", fields)));
    }

    private void OnFormatSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_formatTouched && sender is ComboBox c && c.SelectedItem is BookFormat fmt)
            SpeakHint(FormatName(fmt));
    }

    /// <summary>
    /// Fixed display names for two formats; any other value is spoken as its enum name, with no
    /// resource lookup.
    /// </summary>
    private static string FormatName(BookFormat format) => format switch
    {
        BookFormat.Daisy => "Daisy",
        BookFormat.Epub => "EPUB",
        _ => format.ToString()
    };

    /// <summary>
    /// Returns empty when no book is selected, so the state handler speaks nothing. Each optional
    /// part is added only when present, and the year only when it is positive.
    /// </summary>
    private string BuildDetailAnnouncement()
    {
        var book = ViewModel.SelectedBook;
        if (book is null) return string.Empty;

        var sb = new StringBuilder();
        sb.Append($"Detalhe do livro: {book.Title}. ");
        if (!string.IsNullOrWhiteSpace(book.Author))
            sb.Append($"Autor: {book.Author}. ");
        if (book.Year is int year && year > 0)
            sb.Append($"Ano: {year}. ");
        if (!string.IsNullOrWhiteSpace(book.Publisher))
            sb.Append($"Editora: {book.Publisher}. ");
        if (!string.IsNullOrWhiteSpace(book.Description))
            sb.Append($"{book.Description} ");

        if (ViewModel.AvailableFormats.Count > 0)
        {
            // Names are joined with " e ", so Daisy plus Epub reads "Daisy e EPUB".
            var formats = string.Join(" e ", ViewModel.AvailableFormats.Select(FormatName));
            sb.Append($"Formatos disponíveis: {formats}. ");
            // The Tab hint is added only when there is an actual choice, meaning more than one
            // format.
            if (ViewModel.AvailableFormats.Count > 1) sb.Append("Use o Tab para escolher o formato antes de importar. ");
        }
        else
        {
            sb.Append("Este livro não tem um formato compatível para importar. ");
        }
        return sb.ToString();
    }

    private void OnSearchQueryGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_SearchHint"));

    private void OnSearchButtonGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_SearchBtn"));

    private void OnBookResultGotFocus(object sender, RoutedEventArgs e)
    {
        // The book comes from the focused element's DataContext; elements bound to anything else
        // produce no hint.
        if (sender is FrameworkElement elem && elem.DataContext is LibraryBook book)
            SpeakHint(string.Format(_resourceLoader.GetString("DigLibBrowser_TTS_BookItem"), book.Title, book.Author));
    }

    private void OnPrevPageGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_PrevPage"));

    private void OnNextPageGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_NextPage"));

    private void OnBackToHubGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_BackToList"));

    private void OnImportButtonGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_Import"));

    private void OnBackToSearchGotFocus(object sender, RoutedEventArgs e)
        => SpeakHint(_resourceLoader.GetString("DigLibBrowser_TTS_BackToResults"));

    /// <summary>
    /// Sets the looked-up string directly as the tooltip content.
    /// </summary>
    private void SetLocalizedTooltip(DependencyObject btn, string key)
        => ToolTipService.SetToolTip(btn, _resourceLoader.GetString(key));
}
