/*
 * Manages the dashboard's reading display (text size steps, image zoom, contrast cycle, mute,
 * guide line and focus curtain), bookmarks, profile switching and loading documents by scan or
 * file import. Scans and imports both end in AddSessionPage, which appends a DocumentPage to
 * SessionPages and rebuilds RecognizedText by joining the pages with a page separator.
 * RefreshBookmarkVisuals rebuilds that same separator to turn page-relative bookmark offsets into
 * absolute ones. The constructor wires bookmark, TTS, page-collection and scanner events, then
 * starts InitializeAsync without awaiting it. Replacing a loaded document goes through a
 * confirmation modal and then ClearDocument, which stops reading before the pages are emptied.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using System.Linq;

namespace ZendeRio.Application.ViewModels
{
    public partial class MainDashboardViewModel : ObservableObject
    {
        /// <summary>
        /// Page being read continuously, -1 when none; ResetReadingState puts it back to -1.
        /// </summary>
        private int _continuousReadingPageIndex = -1;

        // Cursor de navegação durante leitura contínua.
        private volatile int _navCursor = -1;

        private int _playlistIndex = -1;

        /// <summary>
        /// Index into WordSegments of the highlighted segment, -1 when none; ResetReadingState
        /// clears that segment's IsActive before resetting this.
        /// </summary>
        [ObservableProperty]
        private int _activeWordIndex = -1;

        /// <summary>
        /// Start of the highlighted word, -1 when none; it is reset together with
        /// HighlightWordLength.
        /// </summary>
        [ObservableProperty]
        private int _highlightWordStart = -1;

        // Word Boxes for visual highlight in image view
        private System.Collections.Generic.List<(int pageIndex, int globalStartIndex, WordBox wordBox)> _imageWordBoxes = 
            new System.Collections.Generic.List<(int, int, WordBox)>();
        
        /// <summary>
        /// Shown until a profile loads; RefreshActiveProfileAsync then replaces it with the
        /// initials of the first two words of the profile name, e.g. "Leitura Ampliada Noturna"
        /// gives "LA", and a null or blank name gives "".
        /// </summary>
        [ObservableProperty]
        private string _activeProfileName = "PP";

        /// <summary>
        /// Full profile name in invariant upper case; a null name becomes "".
        /// </summary>
        [ObservableProperty]
        private string _activeProfileFullName = "PERFIL PADRÃO";

        // Sessão multi-página
        public ObservableCollection<DocumentPage> SessionPages { get; } = new ObservableCollection<DocumentPage>();
        
        /// <summary>
        /// Empty means no title yet: a scan then sets "Sem título" and an import sets the file
        /// name, and neither overwrites an existing title. ClearDocument empties it again.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HeaderTitle))]
        private string _documentTitle = "";

        [ObservableProperty]
        private string _statusMessage = "";
        
        /// <summary>
        /// In image view this changes only ImageZoom and returns; in text view it moves the profile
        /// font size one scale step up and saves the profile.
        /// </summary>
        [RelayCommand]
        private async Task IncreaseFontSize()
        {
            if (IsImageViewActive)
            {
                // Modo imagem: zoom em passo constante de 25%, teto 5.0.
                double newZoom = Math.Min(ImageZoomMax, ImageZoom + ImageZoomStep);
                // At the cap the new value equals the old one, so nothing changes and nothing is
                // spoken. Otherwise the percentage is spoken, e.g. 1.25 becomes 125.
                if (newZoom != ImageZoom)
                {
                    ImageZoom = newZoom;
                    await _ttsService.SpeakAsync(string.Format(_translationService.GetString("Dashboard_TTS_Zoom"), (int)Math.Round(ImageZoom * 100)), true);
                }
                return;
            }

            // Text view needs a profile; without one the command ends silently.
            if (ActiveProfile == null) return;

            double current = ActiveProfile.ReadingFontSize;
            ActiveProfile.ReadingFontSize = NextReadingFontSize(current, increase: true);
            // A tolerance is used because the sizes come from floating-point multiplication; an
            // unchanged size means the largest step was already reached.
            bool changed = Math.Abs(ActiveProfile.ReadingFontSize - current) > 0.01;

            if (changed)
            {
                // The profile is saved before the notifications, so the derived line height and
                // spacing are read from the stored size.
                await _profileService.SaveProfileAsync(ActiveProfile);
                // Notifica novas métricas de line-height e letter-spacing
                OnPropertyChanged(nameof(ActiveProfile));
                OnPropertyChanged(nameof(ReadingLineHeight));
                OnPropertyChanged(nameof(ReadingCharacterSpacing));
            }

            // When nothing changed the size is already at the top step, so the maximum-zoom
            // message is spoken instead.
            await _ttsService.SpeakAsync(changed ? "Letra maior" : _translationService.GetString("Dashboard_TTS_ZoomMax"), true);
        }
        
        /// <summary>
        /// Mirror of IncreaseFontSize: image zoom steps down to ImageZoomMin, and text view moves
        /// one scale step down.
        /// </summary>
        [RelayCommand]
        private async Task DecreaseFontSize()
        {
            if (IsImageViewActive)
            {
                // Modo imagem: recuo passo constante 25% (linear), piso 1.0.
                double newZoom = Math.Max(ImageZoomMin, ImageZoom - ImageZoomStep);
                // At the floor nothing changes and nothing is spoken.
                if (newZoom != ImageZoom)
                {
                    ImageZoom = newZoom;
                    await _ttsService.SpeakAsync(string.Format(_translationService.GetString("Dashboard_TTS_Zoom"), (int)Math.Round(ImageZoom * 100)), true);
                }
                return;
            }

            if (ActiveProfile == null) return;

            double current = ActiveProfile.ReadingFontSize;
            ActiveProfile.ReadingFontSize = NextReadingFontSize(current, increase: false);
            bool changed = Math.Abs(ActiveProfile.ReadingFontSize - current) > 0.01;

            if (changed)
            {
                await _profileService.SaveProfileAsync(ActiveProfile);
                OnPropertyChanged(nameof(ActiveProfile));
                OnPropertyChanged(nameof(ReadingLineHeight));
                OnPropertyChanged(nameof(ReadingCharacterSpacing));
            }

            await _ttsService.SpeakAsync(changed ? "Letra menor" : _translationService.GetString("Dashboard_TTS_ZoomMin"), true);
        }

        /// <summary>
        /// Each entry of ReadingFontScale is multiplied by BaseReadingFontSize to give the allowed
        /// sizes. Going up returns the first size above current + 0.01, so it needs the scale in
        /// ascending order. A size between steps snaps to the nearest step in the requested
        /// direction. Example with scales 1, 1.25, 1.5 and base 20 (sizes 20, 25, 30): current 22
        /// goes up to 25 or down to 20, and current 30 going up stays 30, which the callers report
        /// as unchanged. An empty scale makes steps[^1] and steps[0] throw.
        /// </summary>
        private static double NextReadingFontSize(double current, bool increase)
        {
            // Reaproveita os passos discretos de escala do perfil.
            var steps = UserSettings.ReadingFontScale.Select(m => m * UserSettings.BaseReadingFontSize).ToArray();
            if (increase)
            {
                foreach (var step in steps)
                {
                    if (step > current + 0.01) return step;
                }
                return steps[^1];
            }
            else
            {
                // Scans from the largest size down, so the first match is the nearest smaller
                // size.
                for (int i = steps.Length - 1; i >= 0; i--)
                {
                    if (steps[i] < current - 0.01) return steps[i];
                }
                return steps[0];
            }
        }

        // Ctrl+Shift+C — passa ao contraste seguinte ativo no ciclo do perfil e grava-o.
        [RelayCommand]
        private async Task CycleContrast()
        {
            // With no profile or an empty cycle there is nothing to rotate.
            if (ActiveProfile == null || ActiveProfile.ContrastCycle.Count == 0) return;

            var cycle = ActiveProfile.ContrastCycle;
            int current = ActiveProfile.ContrastProfileIndex;
            // Tries the following indices in order, wrapping round, with the current index last.
            // Example with 4 entries and current 1: it checks 2, 3, 0, then 1. If no entry is
            // enabled, the index stays at current.
            ActiveProfile.ContrastProfileIndex = Enumerable.Range(1, cycle.Count)
                .Select(step => (current + step) % cycle.Count)
                .FirstOrDefault(i => cycle[i].IsEnabledInCycle, current);
            await _profileService.SaveProfileAsync(ActiveProfile);

            OnPropertyChanged(nameof(CurrentBackgroundColor));
            OnPropertyChanged(nameof(CurrentTextColor));
            OnPropertyChanged(nameof(HighlightBackgroundColor));
            OnPropertyChanged(nameof(HighlightForegroundColor));
            // Each segment holds its own colours, so segments already built must be restyled or
            // they keep the old contrast.
            foreach (var segment in WordSegments)
                segment.SetStyle(CurrentTextColor, HighlightBackgroundColor, HighlightForegroundColor, IsWordHighlightEnabled);
        }
        
        /// <summary>
        /// Volume on a 0–100 scale; the setter passes it to TTS divided by 100 (80 becomes 0.8),
        /// and only when SetProperty reports a change.
        /// </summary>
        private double _audioVolume = 80;
        public double AudioVolume
        {
            get => _audioVolume;
            set
            {
                if (SetProperty(ref _audioVolume, value))
                {
                    _ttsService.SetVolume(value / 100.0);
                }
            }
        }
        
        // mute desacoplado do volume
        public bool IsMuted => !_ttsService.IsAudioEnabled;

        // opacidade do ícone de volume
        public double VolumeIconOpacity => IsMuted ? 0.35 : 1.0;

        /// <summary>
        /// A Cegueira profile may mute only while a Braille display is connected. With no profile
        /// the comparison is against null, so muting is allowed.
        /// </summary>
        public bool CanToggleMute => ActiveProfile?.Type != ProfileType.Cegueira || IsBrailleConnected;
        
        [RelayCommand]
        private async Task ToggleMuteAsync()
        {
            // When muting is blocked, the refusal is spoken and the audio flag is left as it is.
            if (!CanToggleMute)
            {
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_Btn_Mute_Blocked_TTS"), true);
                return;
            }
            
            // IsMuted and VolumeIconOpacity are computed from the service flag, so their change
            // must be raised by hand.
            _ttsService.IsAudioEnabled = !_ttsService.IsAudioEnabled;
            OnPropertyChanged(nameof(IsMuted));
            OnPropertyChanged(nameof(VolumeIconOpacity));
        }
        
        [RelayCommand]
        private void ToggleViewMode()
        {
            // Does nothing when the view cannot be toggled. The spoken mode name is not awaited,
            // so the command returns at once.
            if (!CanToggleView) return;
            IsImageViewActive = !IsImageViewActive;
            string msg = IsImageViewActive ? "Modo Imagem" : "Modo Texto";
            _ = _ttsService.SpeakAsync(msg, true);
        }

        // Ctrl+Shift+L — alterna entre leitura normal e por linha; a leitura em curso continua
        // da palavra atual no novo modo.
        [RelayCommand]
        private async Task ToggleLineReading()
        {
            // The reading state and position are captured before the mode flips, so ShowPageAsync
            // can resume from the last spoken word; -1 asks it not to resume when nothing was
            // being read.
            bool wasReading = _isContinuousReadingActive;
            int offset = Math.Max(0, _lastSpokenWordStart);
            ActiveReadingMode = IsLineReadingActive ? ReadingMode.Normal : ReadingMode.Line;
            await ShowPageAsync(CurrentPageIndex, wasReading ? offset : -1);
        }
        
        // Visibilidade derivada do texto reconhecido
        public bool HasText => !string.IsNullOrEmpty(RecognizedText);
        /// <summary>
        /// Both values derive from RecognizedText, so code that changes that text outside its
        /// setter must raise these two notifications, as ClearDocument does.
        /// </summary>
        public bool NoTextVisible => !HasText;
        
        public ObservableCollection<UserProfile> AvailableProfiles { get; } = new ObservableCollection<UserProfile>();
        [ObservableProperty]
        private string _printerSelectModalTitle = "SELECIONAR IMPRESSORA";
        public ObservableCollection<string> AvailablePrinters { get; } = new ObservableCollection<string>();
        private bool _pendingPrintIsInk = true;
        
        // Linha guia horizontal customizável
        [ObservableProperty]
        private double _guideLineThickness = 3.0;

        /// <summary>
        /// These guide-line defaults last only until UpdateFocusProperties copies the active
        /// profile's values.
        /// </summary>
        [ObservableProperty]
        private double _guideLineVerticalPosition = 0.5;

        [ObservableProperty]
        private string _guideLineColor = "#FFFF00";

        // Modo Foco (cortinas escuras simétricas a partir do centro)
        [ObservableProperty]
        private double _focusCurtainMaskStart = 0.375;

        /// <summary>
        /// Start and end masks default to the same 0.375, giving the symmetric curtains; the
        /// profile values replace them in UpdateFocusProperties.
        /// </summary>
        [ObservableProperty]
        private double _focusCurtainMaskEnd = 0.375;

        [ObservableProperty]
        private double _focusCurtainOpacity = 0.85;

        // Zoom de imagem
        [ObservableProperty]
        private double _imageZoom = ImageZoomMin;

        /// <summary>
        /// Zoom goes back to its floor, the same value the field starts with.
        /// </summary>
        public void ResetImageZoom() => ImageZoom = ImageZoomMin;

        // Ctrl+Shift+R — linha guia: desligada → horizontal → vertical.
        [RelayCommand]
        private void ToggleGuideLine()
        {
            // GuideLineMode cycles 0 → 1 → 2 → 0, and the guide is visible for any mode other than
            // 0.
            GuideLineMode = (GuideLineMode + 1) % 3;
            IsGuideLineVisible = GuideLineMode != 0;
        }

        // Ctrl+Shift+F — cortina de foco: desligada → horizontal → vertical.
        [RelayCommand]
        private void ToggleFocusCurtain() => FocusCurtainMode = (FocusCurtainMode + 1) % 3;

        // As máscaras e a opacidade ajustadas no teclado ficam no perfil ativo.
        public async Task SaveFocusCurtainAsync()
        {
            // Without an active profile there is nowhere to store the values, so they are kept
            // only in the view model.
            if (ActiveProfile == null) return;
            try
            {
                ActiveProfile.FocusCurtainMaskStart = FocusCurtainMaskStart;
                ActiveProfile.FocusCurtainMaskEnd = FocusCurtainMaskEnd;
                ActiveProfile.FocusCurtainOpacity = FocusCurtainOpacity;
                await _profileService.SaveProfileAsync(ActiveProfile);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers never see a failed save.
                _logger.LogError("[Dashboard Foco] Erro ao guardar a cortina", ex);
            }
        }

        // Marcadores de página do utilizador
        [ObservableProperty]
        private string _bookmarkOffsetsCsv = string.Empty;

        // Conjunto de word segments para a camada de reading host
        public ObservableCollection<WordSegment> WordSegments { get; } = new ObservableCollection<WordSegment>();

        /// <summary>
        /// Bookmarks the word last spoken on the current page. It needs a valid page index, page
        /// text and a recorded word length.
        /// </summary>
        [RelayCommand]
        private void ToggleBookmarkAtCurrentWord()
        {
            if (SessionPages.Count == 0) return;
            if (CurrentPageIndex < 0 || CurrentPageIndex >= SessionPages.Count) return;

            var page = SessionPages[CurrentPageIndex];
            if (page == null || string.IsNullOrEmpty(page.PageText)) return;

            // Usa a última palavra falada (_lastSpokenWordStart/Length).
            int globalStart = _lastSpokenWordStart;
            int length = _lastSpokenWordLength;
            // A zero or negative length means there is no word to mark.
            if (length <= 0) return;

            // Alterna o marcador sobre a palavra inteira.
            _bookmarkService.Toggle(page.Id, globalStart, length);
        }

        // Recomputa o CSV global (offset absoluto em SessionPages) e
        // alinha HasBookmark nos word segments da página atual.
        private void RefreshBookmarkVisuals()
        {
            // Builds the CSV of absolute offsets in RecognizedText by adding up page lengths and
            // separators. Example: page 1 has 100 characters; page 2's separator is "\n--- PÁGINA
            // 2 ---\n" (18 characters) plus Environment.NewLine (1 or 2). A bookmark at CharOffset
            // 5 on page 2 then becomes 100 + 20 + 5 = 125 where the newline is two characters.
            var csvBuilder = new StringBuilder();
            int globalOffset = 0;
            for (int i = 0; i < SessionPages.Count; i++)
            {
                var page = SessionPages[i];
                if (i > 0)
                {
                    // This must stay identical to the separator in AddSessionPage, or every offset
                    // after page 1 points at the wrong character.
                    string sep = $"\n--- PÁGINA {page.PageNumber} ---\n{Environment.NewLine}";
                    globalOffset += sep.Length;
                }

                var bookmarks = _bookmarkService.ListForPage(page.Id);
                foreach (var bm in bookmarks)
                {
                    int absolute = globalOffset + bm.CharOffset;
                    if (csvBuilder.Length > 0) csvBuilder.Append(',');
                    csvBuilder.Append(absolute);
                }

                // A page with null text counts as zero characters.
                globalOffset += page.PageText?.Length ?? 0;
            }

            // The CSV is built on the calling thread. Bound properties, the version counter and
            // segment flags are updated on the UI thread, and BookmarkVersion is bumped on each
            // refresh.
            _dispatcherService.RunOnUIThread(() =>
            {
                BookmarkOffsetsCsv = csvBuilder.ToString();
                OnPropertyChanged(nameof(CurrentPageBookmarkOffsetsCsv));
                BookmarkVersion++;
                ApplyBookmarksToWordSegments();
            });
        }

        /// <summary>
        /// Marks each segment of the current page whose range holds a bookmark. It compares the
        /// page-relative CharOffset with StartIndex, so segment indices must be relative to the
        /// current page's text. A segment at 10 with length 4 covers 10–13. A zero-length segment
        /// still covers its start, because the length is raised to 1.
        /// </summary>
        private void ApplyBookmarksToWordSegments()
        {
            if (WordSegments.Count == 0) return;
            if (CurrentPageIndex < 0 || CurrentPageIndex >= SessionPages.Count) return;

            var page = SessionPages[CurrentPageIndex];
            var bookmarks = _bookmarkService.ListForPage(page.Id);

            foreach (var seg in WordSegments)
            {
                bool has = bookmarks.Any(b =>
                    b.CharOffset >= seg.StartIndex && b.CharOffset < seg.StartIndex + Math.Max(1, seg.Length)
                );
                // Only assigns when the value differs, so unchanged segments are left alone.
                if (seg.HasBookmark != has)
                {
                    seg.HasBookmark = has;
                }
            }
        }

        /// <summary>
        /// Stores the services, subscribes to their events, reads the initial scanner state, then
        /// starts the async profile and settings load.
        /// </summary>
        public MainDashboardViewModel(
            IProfileService profileService,
            INavigationService navigationService,
            ITtsService ttsService,
            IOcrService ocrService,
            IAiOcrService aiOcrService,
            ISettingsService settingsService,
            IScannerService scannerService,
            IShareService shareService,
            IFilePickerService filePickerService,
            IPdfService pdfService,
            IDocxService docxService,
            IEpubService epubService,
            IDaisyService daisyService,
            IPrinterService printerService,
            ITranslationService translationService,
            ILoggerService logger,
            IDispatcherService dispatcherService,
            IBookmarkService bookmarkService,
            IBookmarkSoundService bookmarkSounds)
        {
            _profileService = profileService;
            _navigationService = navigationService;
            _ttsService = ttsService;
            _ocrService = ocrService;
            _aiOcrService = aiOcrService;
            _settingsService = settingsService;
            _scannerService = scannerService;
            _shareService = shareService;
            _filePickerService = filePickerService;
            _pdfService = pdfService;
            _docxService = docxService;
            _epubService = epubService;
            _daisyService = daisyService;
            _printerService = printerService;
            _translationService = translationService;
            _logger = logger;
            _dispatcherService = dispatcherService;
            _bookmarkService = bookmarkService;
            _bookmarkSounds = bookmarkSounds;

            // The bookmark sound plays first, then the visuals are recomputed;
            // RefreshBookmarkVisuals moves its UI updates to the UI thread itself.
            _bookmarkService.BookmarkAdded += (_, bm) =>
            {
                _bookmarkSounds.PlayAdded();
                RefreshBookmarkVisuals();
            };
            _bookmarkService.BookmarkRemoved += (_, bm) =>
            {
                _bookmarkSounds.PlayRemoved();
                RefreshBookmarkVisuals();
            };

            // Word progress and end of speech drive the reading highlight and continuous reading
            // through these handlers.
            _ttsService.WordReached += OnTtsWordReached;
            _ttsService.SpeechCompleted += OnTtsSpeechCompleted;

            // Every add, remove or clear of pages refreshes the properties derived from
            // SessionPages and rebuilds the image word boxes for the current page.
            SessionPages.CollectionChanged += (_, __) =>
            {
                OnPropertyChanged(nameof(CurrentImagePath));
                OnPropertyChanged(nameof(HasImage));
                OnPropertyChanged(nameof(HasContent));
                OnPropertyChanged(nameof(CanToggleView));
                OnPropertyChanged(nameof(PageIndicator));
                OnPropertyChanged(nameof(HasMultiplePages));
                OnPropertyChanged(nameof(CanGoPreviousPage));
                OnPropertyChanged(nameof(CanGoNextPage));
                OnPropertyChanged(nameof(CurrentPageText));
                OnPropertyChanged(nameof(CurrentPageBookmarkOffsetsCsv));
                NextPageCommand.NotifyCanExecuteChanged();
                PrepareImageWordBoxes(CurrentPageIndex);
            };

            // Estado do scanner em tempo real.
            IsScannerConnected = _scannerService.IsAvailable;
            // Scanner events may arrive off the UI thread, so the bound flag is set through the
            // dispatcher.
            _scannerService.AvailabilityChanged += (_, available) =>
            {
                _dispatcherService.RunOnUIThread(() =>
                {
                    IsScannerConnected = available;
                });
            };

            // Not awaited: the constructor returns before the profile and settings are loaded.
            _ = InitializeAsync();
        }

        /// <summary>
        /// The order matters: the profile must load before its stored audio flag is applied, and
        /// that happens before any speech is requested.
        /// </summary>
        private async Task InitializeAsync()
        {
            await RefreshActiveProfileAsync();
            
            // load the persisted audio state before any synthesis is requested
            _ttsService.IsAudioEnabled = ActiveProfile?.IsAudioEnabled ?? _ttsService.IsAudioEnabled;

            // _isLoadingAiToggle is raised only while IsAiEnabled is set from stored settings, and
            // the finally lowers it even if loading throws.
            try
            {
                var settings = await _settingsService.LoadSettingsAsync();
                _isLoadingAiToggle = true;
                IsAiEnabled = settings.IsAiEnabled;
            }
            finally
            {
                _isLoadingAiToggle = false;
            }
        }

        /// <summary>
        /// Reloads the active profile and everything derived from it: reading mode, name, focus
        /// tools, mute display and the profile list.
        /// </summary>
        public async Task RefreshActiveProfileAsync()
        {
            int? previousProfileId = ActiveProfile?.Id;
            ActiveProfile = await _profileService.GetActiveProfileAsync();
            // The reading mode is reset only when the profile Id differs, including the first load
            // from null. Reloading the same profile keeps a mode the user switched with
            // ToggleLineReading.
            if (ActiveProfile != null && !Equals(ActiveProfile.Id, previousProfileId))
            {
                // perfil novo ou mudou: o modo de leitura do perfil
                ActiveReadingMode = ActiveProfile.IsLineReadingEnabled ? ReadingMode.Line : ReadingMode.Normal;
            }
            if (ActiveProfile != null) // no primeiro arranque ainda não há perfil
            {
                ActiveProfileName = ToInitials(ActiveProfile.Name);
                ActiveProfileFullName = (ActiveProfile.Name ?? string.Empty).ToUpperInvariant();
            }
            // Focus tools are overwritten from the profile on every refresh, replacing unsaved
            // keyboard adjustments.
            UpdateFocusProperties();
            OnPropertyChanged(nameof(IsMuted));
            OnPropertyChanged(nameof(VolumeIconOpacity));
            // A lista do "Perfil" acompanha os perfis criados noutras páginas.
            await LoadAvailableProfilesAsync();
        }

        /// <summary>
        /// The list is cleared and refilled in service order, so it mirrors the stored profiles,
        /// duplicates included.
        /// </summary>
        private async Task LoadAvailableProfilesAsync()
        {
            var profiles = await _profileService.GetProfilesAsync();
            AvailableProfiles.Clear();
            foreach (var profile in profiles)
            {
                AvailableProfiles.Add(profile);
            }
        }
        
        /// <summary>
        /// With pages loaded, the choice is parked in _pendingProfileChange and a confirmation
        /// modal opens; with no pages it is applied at once.
        /// </summary>
        [RelayCommand]
        private async Task ChangeProfile(UserProfile selectedProfile)
        {
            if (selectedProfile == null) return;

            // Se o utilizador já carregou um documento, confirma antes de mudar de
            // perfil: ClearDocument é destrutivo.
            if (SessionPages.Any())
            {
                _pendingProfileChange = selectedProfile;
                IsChangeProfileConfirmModalVisible = true;
                var warning = "Atenção: mudar para o perfil " + selectedProfile.Name + " vai apagar o trabalho atual. Deseja continuar?";
                await _ttsService.SpeakAsync(warning, true);
                return;
            }

            await ApplyProfileChangeAsync(selectedProfile);
        }

        // Executa a troca de perfil propriamente dita (sem guardas) — partilhada pelo
        // caminho direto (sem documento) e pela confirmação do modal.
        private async Task ApplyProfileChangeAsync(UserProfile selectedProfile)
        {
            // Recarrega do banco (dados mais frescos) e ativa.
            var refreshed = (await _profileService.GetProfilesAsync()).FirstOrDefault(p => p.Id == selectedProfile.Id) ?? selectedProfile;
            // The stored copy with the same Id is activated; if none matches, the object passed in
            // is used.
            await _profileService.SetActiveProfileAsync(refreshed);
            await RefreshActiveProfileAsync();

            // The announcement uses the name of the profile that was passed in, not the reloaded
            // copy.
            await _ttsService.SpeakAsync(string.Format(_translationService.GetString("Dashboard_TTS_ProfileActivated"), selectedProfile.Name), true);

            // Permanece no Dashboard para permitir scan.
            _navigationService.NavigateTo("dashboard");
        }

        // Confirmação do modal "mudar perfil com sessão ativa" — destrutivo: limpa e aplica.
        [RelayCommand]
        private async Task ConfirmChangeProfile()
        {
            // The pending profile is cleared before use, so a repeated confirm finds null and does
            // nothing.
            IsChangeProfileConfirmModalVisible = false;
            var selected = _pendingProfileChange;
            _pendingProfileChange = null;
            if (selected == null) return;

            // The document is cleared before the switch, so reading stops and bookmarks are
            // dropped under the old profile.
            ClearDocument();
            await ApplyProfileChangeAsync(selected);
        }

        [RelayCommand]
        private void CancelChangeProfile()
        {
            // Cancelling only closes the modal and forgets the choice; the document and profile
            // stay as they were.
            IsChangeProfileConfirmModalVisible = false;
            _pendingProfileChange = null;
        }
        
        [RelayCommand]
        private void GoBack()
        {
            // Leaves the dashboard for the initial profile page.
            _navigationService.NavigateTo("initial_profile");
        }
        
        /// <summary>
        /// Availability is checked first, so the new-scan confirmation never opens without a
        /// scanner.
        /// </summary>
        [RelayCommand]
        private async Task OpenScanner()
        {
            if (!await EnsureScannerAvailableAsync())
            {
                return;
            }

            // Confirmação antes de iniciar nova digitalização quando houver
            // documento carregado: evita perda acidental do trabalho atual.
            if (SessionPages.Any())
            {
                IsNewScanConfirmModalVisible = true;
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ConfirmNewScan"), true);
                return;
            }

            // Sem documento: digitaliza diretamente.
            await PerformActualScan();
        }

        /// <summary>
        /// A detection exception counts as no scanner. In that case the status is set and the
        /// message is spoken before false is returned.
        /// </summary>
        private async Task<bool> EnsureScannerAvailableAsync()
        {
            bool available;
            try
            {
                available = await _scannerService.IsAvailableAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("[Dashboard Scan] Erro na deteção do scanner", ex);
                available = false;
            }

            if (available)
            {
                return true;
            }

            StatusMessage = _translationService.GetString("Scanner_Status_NotConnected");
            await _ttsService.SpeakAsync(_translationService.GetString("Scanner_TTS_NotConnected"), true);
            return false;
        }
        
        [RelayCommand]
        private void CancelNewScan()
        {
            // Closes the confirmation only; the loaded document is kept.
            IsNewScanConfirmModalVisible = false;
        }

        /// <summary>
        /// Only swaps modals; no scan is started from here after saving.
        /// </summary>
        [RelayCommand]
        private void SaveBeforeNewScan()
        {
            // Abre o modal de guardar por cima da confirmação.
            IsNewScanConfirmModalVisible = false;
            IsSaveModalVisible = true;
        }

        /// <summary>
        /// Confirming discards the current document and scans straight away; the scanner was
        /// already checked in OpenScanner.
        /// </summary>
        [RelayCommand]
        private async Task ConfirmNewScan()
        {
            IsNewScanConfirmModalVisible = false;
            ClearDocument();
            await PerformActualScan();
        }

        // Confirmação antes de iniciar nova importação quando houver documento carregado.
        [RelayCommand]
        private async Task OpenImportEntry()
        {
            // Import has no device check; only a loaded document triggers the confirmation.
            if (SessionPages.Any())
            {
                IsNewImportConfirmModalVisible = true;
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ConfirmNewImport"), true);
                return;
            }

            await OpenImport();
        }

        [RelayCommand]
        private void CancelNewImport()
        {
            IsNewImportConfirmModalVisible = false;
        }

        [RelayCommand]
        private void SaveBeforeNewImport()
        {
            // Same as SaveBeforeNewScan: the save modal replaces the confirmation and no import
            // follows.
            IsNewImportConfirmModalVisible = false;
            IsSaveModalVisible = true;
        }

        [RelayCommand]
        private async Task ConfirmNewImport()
        {
            // Confirming discards the current document, then opens the file picker.
            IsNewImportConfirmModalVisible = false;
            ClearDocument();
            await OpenImport();
        }

        /// <summary>
        /// Reading is stopped first so no speech or highlight refers to pages being removed.
        /// Clearing SessionPages fires the collection handler while the list is already empty.
        /// </summary>
        internal void ClearDocument()
        {
            ResetReadingState();
            _navResumeState = null;
            _bookmarkService.ClearAll();
            SessionPages.Clear();
            CurrentPageIndex = 0;
            RecognizedText = "";
            DocumentTitle = "";
            IsLastDocumentBlank = false;
            // HasText and NoTextVisible depend on RecognizedText, so they are raised after it is
            // emptied.
            OnPropertyChanged(nameof(HasText));
            OnPropertyChanged(nameof(NoTextVisible));
        }

        /// <summary>
        /// Stops speech and returns all reading cursors and flags to their idle values; highlight
        /// properties are reset on the UI thread.
        /// </summary>
        public void ResetReadingState()
        {
            try
            {
                _ttsService.Stop();
            }
            catch
            {
                // Parar a fala é apenas uma tentativa.
            }

            _isContinuousReadingActive = false;
            _continuousReadingPageIndex = -1;
            _lastSpokenWordStart = 0;
            _navCursor = -1;
            _addPageResumeState = null;
            _currentSynthesisOffset = 0;
            // The chunk-chaining flag is an int changed through Interlocked, so the reset is
            // atomic with respect to other threads using it.
            Interlocked.Exchange(ref _isChunkChaining, 0);
            _isPageTransitionPending = false;
            ClearPlaylist();

            _dispatcherService.RunOnUIThread(() =>
            {
                if (ActiveWordIndex >= 0 && ActiveWordIndex < WordSegments.Count)
                {
                    WordSegments[ActiveWordIndex].IsActive = false;
                }
                ActiveWordIndex = -1;
                HighlightWordStart = -1;
                HighlightWordLength = 0;
            });
        }
        
        /// <summary>
        /// wasEmpty is taken before the scan so automatic reading starts only for the first page.
        /// The announcements after the try run only when an image arrived, and after IsProcessing
        /// is already false.
        /// </summary>
        private async Task PerformActualScan()
        {
            bool wasEmpty = SessionPages.Count == 0;
            int rotatedCount = 0;
            bool scanned = false;
            try
            {
                IsProcessing = true;
                StatusMessage = _translationService.GetString("Scanner_Status_Scanning");
                // The scanning message is spoken, then repeated every 5 seconds until ScanAsync
                // finishes.
                var imagePath = await RepeatTtsWhileAsync("Scanner_TTS_Scanning", "Scanner_TTS_ScanningHeartbeat",
                    TimeSpan.FromSeconds(5), () => _scannerService.ScanAsync());

                if (!string.IsNullOrEmpty(imagePath))
                {
                    scanned = true;
                    StatusMessage = _translationService.GetString("Scanner_Status_Captured");
                    await _ttsService.SpeakAsync(_translationService.GetString("Scanner_TTS_ScanComplete"), true);
                    
                    // Scanned pages are numbered after the existing pages, and orientation
                    // detection is not skipped (false).
                    int result = await RepeatTtsWhileAsync("Scanner_TTS_RecognizingText", "Scanner_TTS_RecognizingHeartbeat",
                        TimeSpan.FromSeconds(5), () => ProcessImportedImage(imagePath, SessionPages.Count + 1, false));
                    
                    // A non-zero return is the rotation in degrees; it counts as one rotated page.
                    if (result != 0)
                    {
                        rotatedCount++;
                    }

                    // When the first page arrives, text view is shown.
                    if (SessionPages.Count == 1)
                    {
                        // Primeira página — exibição imediata
                        IsImageViewActive = false;
                    }
                    
                    // O título da leitura só é definido se ainda não existir.
                    if (string.IsNullOrEmpty(DocumentTitle))
                    {
                        DocumentTitle = "Sem título";
                    }                        
                }
                else
                {
                    var failure = _scannerService.LastFailureReason;
                    // Two known failure reasons have their own messages; any other reason,
                    // including none, uses the generic error.
                    var (statusKey, ttsKey) = failure switch
                    {
                        ScanFailureReason.DeviceNotFound => ("Scanner_Status_ScanErrorNotFound", "Scanner_TTS_ScanErrorNotFound"),
                        ScanFailureReason.TransferFailed => ("Scanner_Status_ScanErrorLocked", "Scanner_TTS_ScanErrorLocked"),
                        _ => ("Scanner_Status_ScanError", "Scanner_TTS_ScanError")
                    };
                    StatusMessage = _translationService.GetString(statusKey);
                    await _ttsService.SpeakAsync(_translationService.GetString(ttsKey), true);
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged and shown in the status, but nothing is spoken,
                // and scanned stays false unless an image had already been received.
                _logger.LogError("[Dashboard Scan] Erro", ex);
                StatusMessage = _translationService.GetString("Dashboard_Status_ScanError");
            }
            finally
            {
                IsProcessing = false;
            }

            if (!scanned) return;

            await AnnounceAutoRotationAsync(rotatedCount);
            await CheckAndAnnounceBlankDocumentAsync(true);
            // Reading starts automatically only when this scan created the first page.
            if (wasEmpty)
            {
                await TryAutoStartReadingAsync();
            }
        }
        
        /// <summary>
        /// An empty path means the picker was cancelled; the status is cleared and nothing is
        /// imported.
        /// </summary>
        [RelayCommand]
        private async Task OpenImport()
        {
            StatusMessage = _translationService.GetString("Dashboard_Status_SelectingFile");
            await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SelectFileImport"), true);
            
            // ImportFromPathAsync also handles .html, which this list does not offer.
            string[] allowedExtensions = new[] { ".jpg", ".jpeg", ".png", ".bmp", ".txt", ".pdf", ".docx", ".epub", ".zip", ".daisy" };
            var path = await _filePickerService.PickOpenFileAsync(allowedExtensions);
            
            if (string.IsNullOrEmpty(path))
            {
                StatusMessage = ""; // Limpa aviso
                return;
            }
            
            await ImportFromPathAsync(path);
        }

        // Importa por extensão: imagem (OCR), TXT, PDF (página a página, OCR), DOCX, EPUB e DAISY.
        public async Task ImportFromPathAsync(string path)
        {
            bool wasEmpty = SessionPages.Count == 0;
            int rotatedCount = 0;
            try
            {
                IsProcessing = true;
                StatusMessage = _translationService.GetString("Dashboard_Status_Importing");
                // The extension is lower-cased, so ".PDF" matches. Any extension not listed,
                // images included, goes to OCR.
                switch (Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".txt":
                        AddTextPage(await File.ReadAllTextAsync(path));
                        break;
                    case ".docx":
                        AddTextPage(await _docxService.ExtractTextAsync(path));
                        break;
                    case ".epub":
                        // Each EPUB chapter becomes its own page.
                        foreach (var chapter in await _epubService.ExtractChaptersAsync(path))
                            AddTextPage(chapter);
                        break;
                    case ".zip":
                    case ".daisy":
                    case ".html": // ncc.html de um DAISY já extraído (bibliotecas digitais)
                        // A .zip, .daisy or .html path that is not DAISY throws, which lands in
                        // the import-error branch.
                        if (!await _daisyService.IsDaisyPathAsync(path)) throw new InvalidDataException(path);
                        foreach (var chapter in await _daisyService.ExtractChaptersAsync(path))
                            AddTextPage(chapter.Text);
                        break;
                    case ".pdf":
                        // Each PDF page is rendered to an image in the temp folder and OCR'd with
                        // orientation trusted (true); rotated pages are counted one by one.
                        int count = await _pdfService.GetPageCountAsync(path);
                        for (int i = 0; i < count; i++)
                        {
                            string image = await _pdfService.RenderPageToImageAsync(path, i, Path.GetTempPath());
                            if (await ProcessImportedImage(image, SessionPages.Count + 1, true) != 0) rotatedCount++;
                        }
                        break;
                    default:
                        if (await ProcessImportedImage(path, SessionPages.Count + 1, false) != 0) rotatedCount++;
                        break;
                }

                // O título da leitura só é definido se ainda não existir.
                if (string.IsNullOrEmpty(DocumentTitle))
                    DocumentTitle = Path.GetFileNameWithoutExtension(path);
                StatusMessage = "";
            }
            catch (Exception ex)
            {
                // On failure the method returns before the announcements and auto-start. Pages
                // added before the error, such as earlier PDF pages, stay in the session.
                _logger.LogError("[Dashboard Import] Erro", ex);
                StatusMessage = _translationService.GetString("Dashboard_Status_ImportError");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ImportError"), true);
                return;
            }
            finally
            {
                IsProcessing = false;
            }

            // Follows the same order as the scan path: rotation count, blank check, then
            // auto-start only if the session was empty before.
            await AnnounceAutoRotationAsync(rotatedCount);
            await CheckAndAnnounceBlankDocumentAsync(false);
            if (wasEmpty)
            {
                await TryAutoStartReadingAsync();
            }
        }

        // OCR de uma página (IA quando ligada) para SessionPages; devolve a rotação aplicada em graus.
        private async Task<int> ProcessImportedImage(string imagePath, int pageNumber, bool trustOrientation)
        {
            // With AI on, a structure is built from the AI text; otherwise the OCR service returns
            // the structure, rotation included.
            var structure = IsAiEnabled
                ? PageNavigationStructure.FromPlainText(await _aiOcrService.RecognizeTextFromImageAsync(imagePath))
                : await _ocrService.RecognizeStructuredTextAsync(imagePath, trustOrientation);
            AddSessionPage(pageNumber, structure.FullText, imagePath, structure);
            return structure.RotationAppliedDegrees;
        }

        /// <summary>
        /// Text pages have an empty image path, and their navigation structure is built from the
        /// text itself.
        /// </summary>
        private void AddTextPage(string text) =>
            AddSessionPage(SessionPages.Count + 1, text, string.Empty, PlainTextStructureBuilder.Build(text));

        // Acrescenta a página e refaz o texto completo, com o separador usado em RefreshBookmarkVisuals.
        private void AddSessionPage(int pageNumber, string text, string imagePath, PageNavigationStructure structure)
        {
            // Each page gets a new Guid, which the bookmark service uses as the key for that page.
            SessionPages.Add(new DocumentPage { Id = Guid.NewGuid(), PageNumber = pageNumber, PageText = text, ImagePath = imagePath, NavigationStructure = structure });
            // The full text is rebuilt from every page on each add. Example: pages "A" and "B"
            // give "A", the page-2 separator, then "B".
            RecognizedText = string.Concat(SessionPages.Select((p, i) => (i > 0 ? $"\n--- PÁGINA {p.PageNumber} ---\n{Environment.NewLine}" : "") + p.PageText));
        }

        /// <summary>
        /// Nothing is spoken when no page was rotated; otherwise the count is formatted into the
        /// message.
        /// </summary>
        private async Task AnnounceAutoRotationAsync(int rotatedCount)
        {
            if (rotatedCount <= 0) return;
            await _ttsService.SpeakAsync(string.Format(_translationService.GetString("Dashboard_TTS_AutoRotated"), rotatedCount), true);
        }

        // Documento sem texto em nenhuma página: mostra e fala o aviso.
        private async Task CheckAndAnnounceBlankDocumentAsync(bool fromScan)
        {
            // An empty session is not blank; it is blank only when every page is empty or
            // whitespace.
            IsLastDocumentBlank = SessionPages.Count > 0 && SessionPages.All(p => string.IsNullOrWhiteSpace(p.PageText));
            if (!IsLastDocumentBlank) return;
            await _ttsService.SpeakAsync(_translationService.GetString(fromScan ? "Scanner_TTS_BlankDocument" : "Dashboard_TTS_BlankDocument"), true);
        }

        // Arranque automático da leitura na primeira página, no modo ativo.
        private async Task TryAutoStartReadingAsync()
        {
            // Needs both the profile's auto-start flag and some text. Reading starts in the
            // current line-reading mode, with zero positions.
            if (!(ActiveProfile?.AutoStartTtsAfterScan ?? false) || !HasText) return;
            await ResumeReadingFromStateAsync(new AddPageResumeState(IsLineReadingActive, 0, 0));
        }

        // Fala a chave inicial e repete o aviso a cada intervalo enquanto o trabalho decorre.
        private async Task<T> RepeatTtsWhileAsync<T>(string ttsKey, string heartbeatKey, TimeSpan every, Func<Task<T>> work)
        {
            // The work starts only after the first message has been spoken. Each time the delay
            // beats the work, the heartbeat is spoken and a new wait begins, so with 12 seconds of
            // work the heartbeats fall near 5 and 10 seconds plus speaking time.
            await _ttsService.SpeakAsync(_translationService.GetString(ttsKey), true);
            var task = work();
            while (await Task.WhenAny(task, Task.Delay(every)) != task)
            {
                await _ttsService.SpeakAsync(_translationService.GetString(heartbeatKey), true);
            }
            // Awaiting the finished task returns its result or rethrows its exception to the
            // caller.
            return await task;
        }

        /// <summary>
        /// Loads, changes and saves the whole settings object so other settings are kept; failures
        /// are only logged.
        /// </summary>
        private async Task PersistAiToggleAsync(bool enabled)
        {
            try
            {
                var settings = await _settingsService.LoadSettingsAsync();
                settings.IsAiEnabled = enabled;
                await _settingsService.SaveSettingsAsync(settings);
            }
            catch (Exception ex)
            {
                _logger.LogError("[Dashboard IA] Erro ao guardar o estado da IA", ex);
            }
        }

        // "PERFIL PADRÃO" → "PP".
        private static string ToInitials(string? name) =>
            string.Concat((name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpperInvariant(w[0])));

        // Ferramentas de foco do perfil ativo (linha guia como nas Definições: IsReferenceLineEnabled).
        private void UpdateFocusProperties()
        {
            // Without a profile the current focus values stay as they are.
            if (ActiveProfile == null) return;
            // Ligadas no perfil: no seu modo, ou no primeiro (horizontal) quando o modo é 0.
            FocusCurtainMode = ActiveProfile.IsFocusCurtainEnabled ? Math.Max(1, ActiveProfile.FocusCurtainMode) : 0;
            FocusCurtainMaskStart = ActiveProfile.FocusCurtainMaskStart;
            FocusCurtainMaskEnd = ActiveProfile.FocusCurtainMaskEnd;
            FocusCurtainOpacity = ActiveProfile.FocusCurtainOpacity;
            // Guide visibility and mode both follow IsReferenceLineEnabled, so an enabled guide
            // never shows with mode 0.
            IsGuideLineVisible = ActiveProfile.IsReferenceLineEnabled;
            GuideLineMode = ActiveProfile.IsReferenceLineEnabled ? Math.Max(1, ActiveProfile.GuideLineMode) : 0;
            GuideLineThickness = ActiveProfile.GuideLineThickness;
            GuideLineVerticalPosition = ActiveProfile.GuideLineVerticalPosition;
            GuideLineColor = ActiveProfile.GuideLineColor;
        }
    }
}
