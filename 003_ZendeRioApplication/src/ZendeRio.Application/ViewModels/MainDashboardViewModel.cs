/*
 * Holds the dashboard's reading state as observable properties, which the CommunityToolkit source
 * generator turns into public properties that raise change notifications. Most public members are
 * derived: the page index drives the current image, text, bookmark offsets and navigation flags,
 * and the active profile drives colours, font and spacing. The processing, recognized-text and
 * blank-document flags together decide which prompt or warning overlay is visible. Each
 * `[NotifyPropertyChangedFor]` list is how those derived values reach the view. A derived property
 * that is missing from its source's list is not refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Application.ViewModels
{
    /// <summary>
    /// Main dashboard ViewModel managing the accessibility-first reading experience.
    /// </summary>
    public partial class MainDashboardViewModel : ObservableObject
    {
        /// <summary>
        /// Service dependencies are readonly, so they cannot be swapped out after the object is
        /// constructed.
        /// </summary>
        private readonly IProfileService _profileService;
        private readonly INavigationService _navigationService;
        private readonly ITtsService _ttsService;
        private readonly IOcrService _ocrService;
        private readonly IAiOcrService _aiOcrService;
        private readonly ISettingsService _settingsService;
        private readonly IScannerService _scannerService;
        private readonly IShareService _shareService;
        private readonly IFilePickerService _filePickerService;
        private readonly IPdfService _pdfService;
        private readonly IDocxService _docxService;
        private readonly IEpubService _epubService;
        private readonly IDaisyService _daisyService;
        private readonly IPrinterService _printerService;
        private readonly ITranslationService _translationService;
        private readonly ILoggerService _logger;
        private readonly IDispatcherService _dispatcherService;
        private readonly IBookmarkService _bookmarkService;
        private readonly IBookmarkSoundService _bookmarkSounds;

        // ── Highlight ────────────────────────────────────────────
        [ObservableProperty]
        private int _highlightWordLength;

        [ObservableProperty]
        private WordBox _currentImageHighlightBox;

        [ObservableProperty]
        private bool _hasImageHighlight;

        /// <summary>
        /// Every property computed from CurrentPageIndex is listed here, and both page commands
        /// re-check whether they can execute. A new property that reads the page index must be
        /// added to this list, or the view keeps showing its old value.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CurrentImagePath))]
        [NotifyPropertyChangedFor(nameof(HasImage))]
        [NotifyPropertyChangedFor(nameof(HasContent))]
        [NotifyPropertyChangedFor(nameof(CanToggleView))]
        [NotifyPropertyChangedFor(nameof(PageIndicator))]
        [NotifyPropertyChangedFor(nameof(CanGoPreviousPage))]
        [NotifyPropertyChangedFor(nameof(CanGoNextPage))]
        [NotifyPropertyChangedFor(nameof(CurrentPageText))]
        [NotifyPropertyChangedFor(nameof(CurrentPageBookmarkOffsetsCsv))]
        [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand))]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        private int _currentPageIndex;

        /// <summary>
        /// Assigning a different profile raises change notifications for every appearance and mute
        /// property listed here in one pass, because each of them reads ActiveProfile when it is
        /// evaluated.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CurrentBackgroundColor))]
        [NotifyPropertyChangedFor(nameof(CurrentTextColor))]
        [NotifyPropertyChangedFor(nameof(IsWordHighlightEnabled))]
        [NotifyPropertyChangedFor(nameof(HighlightBackgroundColor))]
        [NotifyPropertyChangedFor(nameof(HighlightForegroundColor))]
        [NotifyPropertyChangedFor(nameof(CurrentFontFamily))]
        [NotifyPropertyChangedFor(nameof(ReadingLineHeight))]
        [NotifyPropertyChangedFor(nameof(ReadingCharacterSpacing))]
        [NotifyPropertyChangedFor(nameof(IsMuted))]
        [NotifyPropertyChangedFor(nameof(VolumeIconOpacity))]
        [NotifyPropertyChangedFor(nameof(CanToggleMute))]
        [NotifyPropertyChangedFor(nameof(ImageModeFilterIndex))]
        [NotifyPropertyChangedFor(nameof(IsReadingBlockModeEnabled))]
        private UserProfile _activeProfile;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanToggleMute))]
        private bool _isBrailleConnected;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScannerIconOpacity))]
        private bool _isScannerConnected;

        /// <summary>
        /// The scanner icon is dimmed to 35% opacity while no scanner is connected.
        /// </summary>
        public double ScannerIconOpacity => IsScannerConnected ? 1.0 : 0.35;

        /// <summary>
        /// This field is not observable, so setting it raises no change notification.
        /// </summary>
        private UserProfile _pendingProfileChange;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsLineReadingActive))]
        [NotifyPropertyChangedFor(nameof(IsTeleprompterActive))]
        [NotifyPropertyChangedFor(nameof(IsNormalReadingActive))]
        [NotifyPropertyChangedFor(nameof(IsReadingBlockModeEnabled))]
        private ReadingMode _activeReadingMode;

        public bool IsLineReadingActive => ActiveReadingMode == ReadingMode.Line;
        public bool IsTeleprompterActive => ActiveReadingMode == ReadingMode.Teleprompter;
        public bool IsNormalReadingActive => ActiveReadingMode == ReadingMode.Normal;
        /// <summary>
        /// Teleprompter mode always disables block mode, whatever the profile says. With no profile
        /// the result is false. For example, Normal mode with IsBlockModeEnabled true gives true,
        /// and Teleprompter mode with the same profile gives false.
        /// </summary>
        public bool IsReadingBlockModeEnabled => !IsTeleprompterActive && (ActiveProfile?.IsBlockModeEnabled ?? false);

        // ── Chunked speech: state machine ────────────────────────
        private int _currentSynthesisOffset;
        private const int MaxCharsPerSynthesis = 400;
        /// <summary>
        /// This field is an int rather than a bool. Interlocked.CompareExchange accepts int but not
        /// bool.
        /// </summary>
        private int _isChunkChaining;

        /// <summary>
        /// Marked volatile so a read on one thread sees the latest write from another without
        /// caching. Volatile does not make read-modify-write sequences atomic.
        /// </summary>
        private volatile bool _isPageTransitionPending;

        private volatile bool _isContinuousReadingActive;

        private volatile int _lastSpokenWordStart;
        private volatile int _lastSpokenWordLength;
        private volatile bool _isUnitSpeechActive;

        private List<SentenceEntry> _sentencePlaylist;

        private int _currentSentenceRepeatsRemaining;

        private bool _guideWordPending;

        // ── AI state ─────────────────────────────────────────────
        [ObservableProperty]
        private bool _isAiEnabled;

        [ObservableProperty]
        private bool _hasAiSubscription;

        private bool _isLoadingAiToggle;

        /// <summary>
        /// Changing the processing flag re-evaluates each overlay and prompt that must hide or
        /// switch while work is in progress.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(BlankWarningVisible))]
        [NotifyPropertyChangedFor(nameof(EmptyDocPromptVisible))]
        [NotifyPropertyChangedFor(nameof(IsProcessingOverEmpty))]
        [NotifyPropertyChangedFor(nameof(IsProcessingOverText))]
        private bool _isProcessing;
        /// <summary>
        /// Recognized text feeds every text-dependent visibility property, so all of them are
        /// notified when it changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasText))]
        [NotifyPropertyChangedFor(nameof(HasContent))]
        [NotifyPropertyChangedFor(nameof(CanToggleView))]
        [NotifyPropertyChangedFor(nameof(NoTextVisible))]
        [NotifyPropertyChangedFor(nameof(IsTextViewActive))]
        [NotifyPropertyChangedFor(nameof(BlankWarningVisible))]
        [NotifyPropertyChangedFor(nameof(EmptyDocPromptVisible))]
        [NotifyPropertyChangedFor(nameof(IsProcessingOverEmpty))]
        [NotifyPropertyChangedFor(nameof(IsProcessingOverText))]
        private string? _recognizedText;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(BlankWarningVisible))]
        [NotifyPropertyChangedFor(nameof(BlankWarningText))]
        [NotifyPropertyChangedFor(nameof(EmptyDocPromptVisible))]
        private bool _isLastDocumentBlank;

        /// <summary>
        /// HasContent uses the same expression as CanToggleView.
        /// </summary>
        public bool HasContent => HasText || HasImage;

        [ObservableProperty]
        private string? _importedImagePath;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsTextViewActive))]
        private bool _isImageViewActive;

        [ObservableProperty]
        private bool _isGuideLineVisible;

        /// <summary>
        /// Any value other than 1 or 2 makes both guide-line direction properties false.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsGuideLineHorizontal))]
        [NotifyPropertyChangedFor(nameof(IsGuideLineVertical))]
        private int _guideLineMode;

        [ObservableProperty]
        private int _focusCurtainMode;

        /// <summary>
        /// ElementAtOrDefault returns null for an index outside the cycle, and the colour then
        /// falls back to the default. For example, a three-preset cycle with index 5 gives
        /// "#FFFFFF".
        /// </summary>
        public string CurrentBackgroundColor => ActiveProfile?.ContrastCycle.ElementAtOrDefault(ActiveProfile.ContrastProfileIndex)?.BackgroundColor ?? "#FFFFFF";
        public string CurrentTextColor => ActiveProfile?.ContrastCycle.ElementAtOrDefault(ActiveProfile.ContrastProfileIndex)?.TextColor ?? "#000000";

        // Destaque da palavra: mesma regra da pré-visualização nas Definições (PreviewHighlightBG/FG).
        private ColorContrastPreset? CurrentContrastPreset => ActiveProfile?.ContrastCycle.ElementAtOrDefault(ActiveProfile.ContrastProfileIndex);
        /// <summary>
        /// Word highlight defaults to enabled when no profile is loaded.
        /// </summary>
        public bool IsWordHighlightEnabled => ActiveProfile?.IsWordHighlightEnabled ?? true;
        /// <summary>
        /// When highlighting is disabled, the preset's normal background and text colours are used,
        /// so the current word looks like the text around it. The fallbacks apply only when the
        /// preset or its colour is null.
        /// </summary>
        public string HighlightBackgroundColor => (IsWordHighlightEnabled ? CurrentContrastPreset?.HighlightOutlineColor : CurrentContrastPreset?.BackgroundColor) ?? "#FFFF00";
        public string HighlightForegroundColor => (IsWordHighlightEnabled ? CurrentContrastPreset?.HighlightTextColor : CurrentContrastPreset?.TextColor) ?? "#000000";
        public string CurrentFontFamily => ActiveProfile?.FontFamily ?? "Arial";
        /// <summary>
        /// Height is font size × line spacing × a base factor. For example, a font size of 20 with
        /// spacing 1.5 gives 30 × BaseReadingLineHeightFactor. With no profile, the base font size
        /// and spacing 1.0 are used.
        /// </summary>
        public double ReadingLineHeight => (ActiveProfile?.ReadingFontSize ?? UserSettings.BaseReadingFontSize) * (ActiveProfile?.LineSpacing ?? 1.0) * UserSettings.BaseReadingLineHeightFactor;
        public int ReadingCharacterSpacing
        {
            get
            {
                var ws = ActiveProfile?.WordSpacing ?? 1.0;
                // Word spacing is mapped to three fixed steps. For example, 1.0 gives 0, 2.0 gives
                // 80 and 3.0 gives 160.
                return ws <= 1.5 ? 0 : (ws <= 2.5 ? 80 : 160);
            }
        }
        /// <summary>
        /// The value is -1 when no profile is loaded.
        /// </summary>
        public int ImageModeFilterIndex => ActiveProfile?.ImageModeFilterIndex ?? -1;

        /// <summary>
        /// The translated application title is shown whenever the document title is null or empty.
        /// </summary>
        public string HeaderTitle => string.IsNullOrEmpty(DocumentTitle) ? _translationService.GetString("AppTitle") : DocumentTitle;
        /// <summary>
        /// The blank warning is hidden while processing, so it doesn't sit on top of the processing
        /// indicator.
        /// </summary>
        public bool BlankWarningVisible => IsLastDocumentBlank && !IsProcessing;
        public string BlankWarningText => IsLastDocumentBlank ? _translationService.GetString("Dashboard_Status_BlankDocument") : string.Empty;
        /// <summary>
        /// The empty-document prompt appears only when there is no text, nothing is processing and
        /// the last document was not blank.
        /// </summary>
        public bool EmptyDocPromptVisible => !HasText && !IsProcessing && !IsLastDocumentBlank;
        /// <summary>
        /// These two flags split the processing state by whether text is already shown, so at most
        /// one of them is true.
        /// </summary>
        public bool IsProcessingOverEmpty => IsProcessing && !HasText;
        public bool IsProcessingOverText => IsProcessing && HasText;
        public bool IsTextViewActive => HasText && !IsImageViewActive;

        // Linha guia: 1 = horizontal, 2 = vertical (como o FocusCurtainMode na vista).
        public bool IsGuideLineHorizontal => GuideLineMode == 1;
        public bool IsGuideLineVertical => GuideLineMode == 2;

        /// <summary>
        /// The zoom range runs from 1.0 to 5.0 in 0.25 steps, which gives 17 positions.
        /// </summary>
        public const double ImageZoomMin = 1.0;
        public const double ImageZoomMax = 5.0;
        public const double ImageZoomStep = 0.25;

        // ── Bookmarks ────────────────────────────────────────────
        [ObservableProperty]
        private int _bookmarkVersion;

        // ── Modals ───────────────────────────────────────────────
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
        private bool _isPrintModalVisible;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
        private bool _isSaveModalVisible;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
        private bool _isAddPageModalVisible;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
        private bool _isNewScanConfirmModalVisible;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
        private bool _isShareModalVisible;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
        private bool _isChangeProfileConfirmModalVisible;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
        private bool _isNewImportConfirmModalVisible;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
        private bool _isPrinterSelectModalVisible;

        [ObservableProperty]
        private string? _selectedPrinter;

        private AddPageResumeState _addPageResumeState;
        private AddPageResumeState _navResumeState;
        private bool _isExitPendingAfterSave;

        /// <summary>
        /// Pointer-sized native window handle that code outside the view model can set.
        /// </summary>
        public nint WindowHandle { get; set; }

        public string CurrentImagePath
        {
            get
            {
                // Only the upper bound is checked. Null is returned when the index is at or past
                // the page count; for example, an empty page list with index 0 returns null, which
                // makes HasImage false.
                if (SessionPages.Count <= CurrentPageIndex) return null;
                return SessionPages[CurrentPageIndex].ImagePath;
            }
        }

        public string CurrentPageText
        {
            get
            {
                // Both bounds are checked, and a page with null text reads as an empty string, so
                // the view never receives null.
                if (CurrentPageIndex < 0 || CurrentPageIndex >= SessionPages.Count) return string.Empty;
                return SessionPages[CurrentPageIndex].PageText ?? string.Empty;
            }
        }

        public string CurrentPageBookmarkOffsetsCsv
        {
            get
            {
                if (CurrentPageIndex < 0 || CurrentPageIndex >= SessionPages.Count) return string.Empty;
                var page = SessionPages[CurrentPageIndex];
                // The bookmark service is queried on every read. Offsets are sorted ascending
                // before joining; for example, 120, 5 and 40 become "5,40,120", and a page with no
                // bookmarks gives an empty string.
                var offsets = _bookmarkService.ListForPage(page.Id).Select(b => b.CharOffset).OrderBy(x => x);
                return string.Join(",", offsets);
            }
        }

        public bool HasImage => !string.IsNullOrEmpty(CurrentImagePath);
        public bool CanToggleView => HasText || HasImage;

        /// <summary>
        /// Page indicator text (e.g. "1 de 3"). Empty when no page is loaded.
        /// </summary>
        public string PageIndicator
        {
            // The zero-based page index is shown as a one-based number.
            get
            {
                if (SessionPages.Count <= 0) return "";
                return $"{CurrentPageIndex + 1} de {SessionPages.Count}";
            }
        }

        /// <summary>
        /// Whether the loaded document has more than one page.
        /// </summary>
        public bool HasMultiplePages => SessionPages.Count > 1;

        /// <summary>
        /// Whether previous page navigation is available.
        /// </summary>
        public bool CanGoPreviousPage => CurrentPageIndex > 0;

        /// <summary>
        /// Whether next page navigation is available.
        /// </summary>
        public bool CanGoNextPage => CurrentPageIndex < SessionPages.Count - 1;
    }
}
