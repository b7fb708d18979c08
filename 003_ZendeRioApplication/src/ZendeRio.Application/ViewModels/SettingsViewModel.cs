/*
 * Backs the settings page and the profile-creation wizard. It loads settings, voices, profiles,
 * printers and fonts through injected services, and exposes each setting as a bindable property
 * that writes straight into the shared Settings object. Setters call CheckIfDirty, which compares
 * Settings with a baseline snapshot taken in LoadSettingsAsync, so the dirty flag and the save
 * label follow the user's edits. Wizard commands swap Settings for a draft profile, so the same
 * bindings edit the draft until FinishProfileAsync saves it and reloads. Slow lookups for printers
 * and system fonts run on worker threads and post their results back through the dispatcher
 * service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Diagnostics;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Application.ViewModels
{
    public partial class SettingsViewModel : ObservableObject
    {
        // Substrings (lower-case) used to recognize Index Braille printers in the OS printer list.
        private static readonly string[] _indexBrailleTokens =
        {
            "everest", "basic d", "fanfold", "braille box", "braillebox", "monolite", "4x4 pro", "4x4pro"
        };

        /// <summary>
        /// Matches when any token in _indexBrailleTokens occurs anywhere in the name, ignoring
        /// case, so "Lab FANFOLD 2" matches through "fanfold". A null, empty or whitespace-only
        /// name is rejected before the loop, so Contains never receives null.
        /// </summary>
        private static bool IsIndexBraillePrinter(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName)) return false;
            foreach (var token in _indexBrailleTokens)
            {
                if (printerName.Contains(token, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Services are injected once in the constructor and never reassigned. The dispatcher
        /// service is how background loaders reach the bound collections.
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly ITtsService _ttsService;
        private readonly INavigationService _navigationService;
        private readonly IPrinterService _printerService;
        private readonly ITranslationService _translationService;
        private readonly IFilePickerService _filePickerService;
        private readonly ILicensingService _licensingService;
        private readonly IProfileService _profileService;
        private readonly IDispatcherService _dispatcherService;
        private readonly IDialogService _dialogService;
        private readonly IFontService _fontService;
        private readonly ILogArchiveService _logArchiveService;

        // Baseline used for IsDirtyFromPreset.
        private UserProfile? _originalProfileSnapshot;

        /// <summary>
        /// Set by CheckIfDirty and reset in LoadSettingsAsync and SaveAsync. SaveAsync and
        /// HandleUnsavedChangesAsync read it to decide whether to divert or prompt.
        /// </summary>
        [ObservableProperty] private bool _isDirtyFromPreset;
        [ObservableProperty] private bool _isCustomProfileActive;
        [ObservableProperty] private bool _isDeleteProfileModalVisible;
        /// <summary>
        /// Holds the Id chosen in StartDeleteProfileAsync while the confirmation modal is open.
        /// Both confirm and cancel clear it, so a later confirm cannot delete a stale profile.
        /// </summary>
        private int? _profileIdToDelete;

        /// <summary>
        /// Replaced in LoadSettingsAsync with the active profile's upper-cased name. CheckIfDirty
        /// later rewrites it from the baseline's name, adding a changed marker while a factory
        /// preset has edits.
        /// </summary>
        [ObservableProperty] private string _activeProfileName = "PERFIL PADRÃO";
        [ObservableProperty] private string _deleteProfileMessage = "";
        [ObservableProperty] private string _saveActionLabel = "GUARDAR";
        [ObservableProperty] private string _saveActionIcon = "ms-appx:///Assets/v3_icons/icone_salvar.png";

        /// <summary>
        /// The shared object that every wrapper property reads and writes. It is replaced on load,
        /// by the draft profile when the wizard starts, and on wizard cancel. The generated setter
        /// then runs OnSettingsChanged to re-announce the wrappers.
        /// </summary>
        [ObservableProperty] private UserSettings _settings;
        /// <summary>
        /// Toggling this re-announces IsNotWizardMode, SettingsTitle and WizardStepTitle, so the
        /// header switches between the settings title and the current step's title.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotWizardMode))]
        [NotifyPropertyChangedFor(nameof(SettingsTitle))]
        [NotifyPropertyChangedFor(nameof(WizardStepTitle))]
        private bool _isWizardMode;

        /// <summary>
        /// Ranges from 1 to 5. NextWizardStep and PrevWizardStep keep it inside that range, and
        /// StartCreateProfileWithDetailsAsync resets it to 1.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(WizardStepTitle))]
        [NotifyPropertyChangedFor(nameof(SettingsTitle))]
        [NotifyPropertyChangedFor(nameof(IsNotLastWizardStep))]
        private int _currentWizardStep = 1;

        /// <summary>
        /// Set by the step-1 checks in NextWizardStep together with ProfileNameErrorMessage. It is
        /// cleared only when all three name checks pass.
        /// </summary>
        [ObservableProperty] private bool _isProfileNameInvalid;
        [ObservableProperty] private string _profileNameErrorMessage = "";
        [ObservableProperty] private string _editingProfileName = string.Empty;
        [ObservableProperty] private ProfileType _selectedProfileType;
        /// <summary>
        /// The profile being created or edited in the wizard. While the wizard runs, Settings
        /// points to this same object, so bound controls edit the draft directly.
        /// FinishProfileAsync stamps the edited name and type on it before saving.
        /// </summary>
        [ObservableProperty] private UserProfile? _draftProfile;

        private bool _isNewProfile = false;

        public bool IsNotWizardMode => !IsWizardMode;
        /// <summary>
        /// Inside the wizard the title follows the step; for example, step 3 shows "3. Aspeto
        /// Visual". Outside the wizard the title comes from the translation service.
        /// </summary>
        public string SettingsTitle => IsWizardMode ? WizardStepTitle : _translationService.GetString("Settings_Title");
        /// <summary>
        /// True for steps 1 to 4, and false once the last step is reached.
        /// </summary>
        public bool IsNotLastWizardStep => CurrentWizardStep < 5;
        /// <summary>
        /// Any step outside 1 to 5 falls back to the generic "Configuração" label.
        /// </summary>
        public string WizardStepTitle => CurrentWizardStep switch
        {
            1 => "1. Identificação",
            2 => "2. Áudio e Voz",
            3 => "3. Aspeto Visual",
            4 => "4. Cores e Contraste",
            5 => "5. Comunicação",
            _ => "Configuração"
        };

        /// <summary>
        /// Advances one step and validates only when leaving step 1. The name is rejected when it
        /// is blank, when it is longer than 20 characters after trimming, or when it equals another
        /// profile's name (trimmed, ignoring case). Each rejection speaks its message and stays on
        /// step 1. At step 5 the command does nothing; every successful move speaks the new step
        /// title.
        /// </summary>
        [RelayCommand]
        private void NextWizardStep()
        {
            if (CurrentWizardStep == 1)
            {
                if (string.IsNullOrWhiteSpace(EditingProfileName))
                {
                    IsProfileNameInvalid = true;
                    ProfileNameErrorMessage = "Por favor, introduza um nome.";
                    _ = _ttsService.SpeakAsync(ProfileNameErrorMessage, true);
                    return;
                }

                // Length is measured after trimming, so surrounding blanks never count: "  Leitura
                // " is 7 characters and passes.
                if (EditingProfileName.Trim().Length > 20)
                {
                    IsProfileNameInvalid = true;
                    ProfileNameErrorMessage = _translationService.GetString("Settings_Msg_NameTooLong");
                    _ = _ttsService.SpeakAsync(ProfileNameErrorMessage, true);
                    return;
                }

                // AvailableProfilesList reflects the profiles from the last LoadSettingsAsync. The
                // draft's own Id is excluded, so an edited profile may keep its name. When
                // DraftProfile is null, the lifted comparison p.Id != null is true for every
                // profile, so any name clash counts.
                if (AvailableProfilesList.Any(p =>
                        p.Name.Trim().Equals(EditingProfileName.Trim(), StringComparison.OrdinalIgnoreCase) &&
                        p.Id != DraftProfile?.Id))
                {
                    IsProfileNameInvalid = true;
                    ProfileNameErrorMessage = _translationService.GetString("Settings_Msg_NameExists");
                    _ = _ttsService.SpeakAsync(ProfileNameErrorMessage, true);
                    return;
                }

                IsProfileNameInvalid = false;
            }

            // The guard stops CurrentWizardStep at 5, and nothing is spoken when it is already
            // there.
            if (CurrentWizardStep < 5)
            {
                CurrentWizardStep++;
                _ = _ttsService.SpeakAsync(WizardStepTitle, true);
            }
        }

        /// <summary>
        /// Moves back one step without re-validating. At step 1 it does nothing.
        /// </summary>
        [RelayCommand]
        private void PrevWizardStep()
        {
            if (CurrentWizardStep > 1)
            {
                CurrentWizardStep--;
                _ = _ttsService.SpeakAsync(WizardStepTitle, true);
            }
        }

        #region Collections

        /// <summary>
        /// The four colour lists of the contrast editor. UpdateFilteredColors keeps each one equal
        /// to PaletteColors minus its partner colour; for example, the background list never offers
        /// the current text colour.
        /// </summary>
        public ObservableCollection<string> AvailableBackgroundColors { get; } = new();
        public ObservableCollection<string> AvailableTextColors { get; } = new();
        public ObservableCollection<string> AvailableHighlightOutlineColors { get; } = new();
        public ObservableCollection<string> AvailableHighlightTextColors { get; } = new();

        /// <summary>
        /// Refilled from the profile service on every LoadSettingsAsync. NextWizardStep also reads
        /// it for the duplicate-name check.
        /// </summary>
        public ObservableCollection<UserProfile> AvailableProfilesList { get; } = new();
        public ObservableCollection<VoiceDetail> AvailableVoices { get; } = new();
        /// <summary>
        /// Filled on the UI thread by LoadPrintersInBackgroundAsync. Each installed printer name
        /// goes into one of these two lists, depending on IsIndexBraillePrinter.
        /// </summary>
        public ObservableCollection<string> AvailableInkPrinters { get; } = new();
        public ObservableCollection<string> AvailableBraillePrinters { get; } = new();

        /// <summary>
        /// Fixed picker choices. The Selected* wrappers snap stored values that are not in these
        /// lists to the nearest entry.
        /// </summary>
        public IReadOnlyList<int> AvailableWordsPerLine { get; } = new[] { 1, 2, 3, 4 };
        public IReadOnlyList<int> AvailableLinesPerBlock { get; } = new[] { 1, 2 };
        public IReadOnlyList<string> AvailableWordSpacingOptions { get; } = new[] { "Simples", "Duplo", "Triplo" };

        // Opções de percentagem para a linha de referência: 10% a 95% (passo 5).
        public List<string> GuideLinePositionOptions { get; } = BuildPercentOptions(10, 95, 5);

        /// <summary>
        /// Status texts start as the translated loading message, set in the constructor, until
        /// LoadSettingsAsync replaces them.
        /// </summary>
        [ObservableProperty] private string _statusMessage = "";
        [ObservableProperty] private string _currentVoiceName = "";
        [ObservableProperty] private string _currentPrinterDisplay = "";
        [ObservableProperty] private string _currentFontSizeName = "";
        [ObservableProperty] private string _currentLineColorName = "";

        // Cache of voices in the order the engine returned them.
        private List<VoiceDetail> _rawVoices = new();

        /// <summary>
        /// Display labels. SelectedMenuFontSize maps its labels to scales, while SelectedAppTheme
        /// stores the chosen label as is.
        /// </summary>
        public List<string> MenuFontSizes { get; } = new() { "Médio", "Grande", "Gigante" };
        public List<string> AppThemes { get; } = new() { "Padrão", "Escuro", "Alto Contraste" };
        /// <summary>
        /// Seven-colour palette. UpdateFilteredColors derives all four filtered lists from it.
        /// </summary>
        public List<string> PaletteColors { get; } = new() { "#FFFFFF", "#000000", "#FFFF00", "#0000FF", "#00FF00", "#FF0000", "#FFA300" };
        /// <summary>
        /// Guide-line colour choices. The leading empty entry is a value that SameColor never
        /// treats as equal to anything.
        /// </summary>
        public List<string> LineColors { get; } = new() { "", "#FFFFFF", "#000000", "#FFFF00", "#0000FF", "#00FF00", "#FF0000", "#FFA300" };

        /// <summary>
        /// Fonts offered in the "RECOMENDADAS" selector. The "Outras..." entry switches the
        /// selector to the list of installed system fonts.
        /// </summary>
        private static readonly string[] RecommendedFontNames =
        {
            "Arial",
            "Verdana",
            "Comic Sans MS",
            "Adelle Sans",
            "Tiresias LP",
            "Helvetica",
            "Times New Roman",
            "Georgia",
            "APHont",
            "Luciole",
        };

        /// <summary>
        /// The recommended fonts followed by the "Outras…" entry. BuildFontOptions builds it on the
        /// first load.
        /// </summary>
        public ObservableCollection<FontOption> AvailableFontOptions { get; } = new();
        /// <summary>
        /// Installed font families for the free-text font picker, filled in the background on the
        /// first load.
        /// </summary>
        public ObservableCollection<string> AllSystemFonts { get; } = new();

        /// <summary>
        /// A stored size between entries shows the nearest one. For example, 15 shows 14, the first
        /// of two equally close entries.
        /// </summary>
        public IReadOnlyList<int> AvailableFontSizes { get; } = new[] { 12, 14, 16, 18, 20, 24, 28, 32, 36, 40, 48, 56, 64, 72 };

        /// <summary>
        /// Built from UserSettings.ReadingFontScale in the same order.
        /// SelectedReadingFontMultiplierOption relies on that order when it maps a label's position
        /// back to a scale.
        /// </summary>
        public IReadOnlyList<string> ReadingFontMultiplierOptions { get; } = UserSettings.ReadingFontScale
            .Select(FormatMultiplierLabel)
            .ToList();

        // Percentagem das máscaras do foco: a máscara inicial e a final de cada orientação.
        // Mínimo 10%, máximo 95% (em rótulos de 5) — o mesmo padrão do slider da linha de referência.
        public List<string> CurtainMaskOptions { get; } = BuildPercentOptions(10, 95, 5);
        // Intensidade em 10%..100%, rótulos de 10 (opacidade 0,10..1,00 em UserSettings).
        public List<string> CurtainOpacityOptions { get; } = BuildPercentOptions(10, 100, 10);
        // Texto exibido acima dos rótulos quando uma máscara foi reduzida para respeitar o
        // mínimo de 5% de área legível; vazio quando nenhum ajuste foi necessário.
        public string LastCurtainAdjustmentText { get; set; } = string.Empty;

        // Options: Syllable thresholds (Engine minimum syllables required for splitting).
        public IReadOnlyList<string> AvailableSyllableComplexityOptions { get; } = new[]
        {
            "2 ou mais sílabas", "3 ou mais sílabas", "4 ou mais sílabas", "5 ou mais sílabas"
        };

        // Options: Syllable pause delay.
        public IReadOnlyList<string> AvailableSyllableDelayOptions { get; } = new[]
        {
            "0,1 segundo", "0,2 segundo", "0,3 segundo"
        };

        // Options: Word pause delay.
        public IReadOnlyList<string> AvailableWordDelayOptions { get; } = new[]
        {
            "1 segundo", "2 segundos", "3 segundos"
        };

        // Options: Sentence pause delay.
        public IReadOnlyList<string> AvailableSentenceDelayOptions { get; } = new[]
        {
            "1 segundo", "2 segundos", "3 segundos"
        };

        /// <summary>
        /// Every NavigationUnit value, in declaration order.
        /// </summary>
        public List<NavigationUnit> AvailableNavigationUnits { get; } = Enum.GetValues(typeof(NavigationUnit)).Cast<NavigationUnit>().ToList();
        /// <summary>
        /// Label/value pairs, so the picker shows Portuguese names while BrailleLanguage stores the
        /// enum.
        /// </summary>
        public List<BrailleLanguageOption> AvailableBrailleLanguages { get; } = new()
        {
            new() { Label = "Português (Portugal)",   Value = BrailleLanguage.PT },
            new() { Label = "Português (Brasil)",     Value = BrailleLanguage.BR },
            new() { Label = "Espanhol",               Value = BrailleLanguage.ES },
            new() { Label = "Francês",                Value = BrailleLanguage.FR },
            new() { Label = "Inglês (Reino Unido)",   Value = BrailleLanguage.UK },
            new() { Label = "Italiano",               Value = BrailleLanguage.IT }
        };
        /// <summary>
        /// Same label/value pattern for the braille dot mode.
        /// </summary>
        public List<BrailleDotModeOption> AvailableBrailleDotModes { get; } = new()
        {
            new() { Label = "6 pontos", Value = BrailleDotMode.SixDot },
            new() { Label = "8 pontos", Value = BrailleDotMode.EightDot }
        };

        public List<double> AvailableSpacings { get; } = new() { 1.0, 1.5, 2.0, 2.5, 3.0 };
        public List<int> AvailableApertures { get; } = new() { 10, 20, 30, 40, 50, 60, 70, 80, 90 };

        #endregion Collections

        /// <summary>
        /// Stores the services and seeds state through backing fields, so the generated setters and
        /// OnSettingsChanged do not run yet. Real values arrive only when LoadSettingsAsync is
        /// called.
        /// </summary>
        public SettingsViewModel(
            ISettingsService settingsService,
            ITtsService ttsService,
            INavigationService navigationService,
            IPrinterService printerService,
            ITranslationService translationService,
            IFilePickerService filePickerService,
            ILicensingService licensingService,
            IProfileService profileService,
            IDispatcherService dispatcherService,
            IDialogService dialogService,
            IFontService fontService,
            ILogArchiveService logArchiveService)
        {
            var __perfSection = PerfLog.BeginSection("SettingsViewModel ctor");
            _settingsService = settingsService;
            _ttsService = ttsService;
            _navigationService = navigationService;
            _printerService = printerService;
            _translationService = translationService;
            _filePickerService = filePickerService;
            _licensingService = licensingService;
            _profileService = profileService;
            _dispatcherService = dispatcherService;
            _dialogService = dialogService;
            _fontService = fontService;
            _logArchiveService = logArchiveService;

            // A blank UserSettings keeps the wrapper getters, which dereference Settings without
            // null checks, readable before the first load.
            _settings = new UserSettings();
            _statusMessage = _translationService.GetString("SettingsVM_Status_Loading");
            _currentVoiceName = _translationService.GetString("SettingsVM_Status_Loading");
            _currentPrinterDisplay = _translationService.GetString("SettingsVM_Status_Loading");
            _rawVoices = new List<VoiceDetail>();

            PerfLog.EndSection("SettingsViewModel ctor", __perfSection);
        }

        /// <summary>
        /// Rebuilds all page state from persistence, and the order of steps matters. The baseline
        /// is dropped first, so dirty checks fired during loading report clean. Voices load before
        /// the voice auto-selection that needs them. The baseline is taken only after that
        /// selection, so the chosen voices do not count as edits. Printers and system fonts may
        /// still be loading when the method returns.
        /// </summary>
        [RelayCommand]
        public async Task LoadSettingsAsync()
        {
            var __sw = PerfLog.BeginSection("SettingsViewModel.LoadSettingsAsync");

            // Drop any baseline from a prior session before this load takes a fresh one.
            _originalProfileSnapshot = null;
            IsDirtyFromPreset = false;

            // Font options and voices load once per view-model instance. Later reloads, such as
            // those from ChangeProfileAsync or FinishProfileAsync, reuse them.
            if (AvailableFontOptions.Count == 0)
            {
                PerfLog.Mark("BuildFontOptions start", __sw);
                BuildFontOptions();
                PerfLog.Mark($"BuildFontOptions done ({AvailableFontOptions.Count})", __sw);
            }

            if (AvailableVoices.Count == 0)
            {
                PerfLog.Mark("voices: cold load start", __sw);
                try
                {
                    // A failing voice query is ignored and leaves AvailableVoices empty. No voice
                    // is then auto-selected, the display shows "Nenhuma", and the next load tries
                    // again because the count is still zero.
                    _rawVoices = (await _ttsService.GetAvailableVoicesAsync()).ToList();
                    AvailableVoices.Clear();
                    foreach (var v in _rawVoices) AvailableVoices.Add(v);
                }
                catch { }
                PerfLog.Mark($"voices: loaded ({AvailableVoices.Count})", __sw);
            }
            else
            {
                PerfLog.Mark($"voices: cache hit ({AvailableVoices.Count})", __sw);
            }

            PerfLog.Mark("settings: load from disk start", __sw);
            // Replaces the shared Settings object, which fires OnSettingsChanged and resyncs the
            // font selection against the loaded FontFamily.
            Settings = await _settingsService.LoadSettingsAsync();
            PerfLog.Mark("settings: loaded", __sw);

            SyncSelectedFontFromSettings();
            PerfLog.Mark("SyncSelectedFontFromSettings done", __sw);

            OnPropertyChanged(nameof(SelectedFontSize));
            OnPropertyChanged(nameof(SelectedReadingFontMultiplierOption));

            PerfLog.Mark("profile: GetActiveProfileAsync start", __sw);
            var activeProfile = await _profileService.GetActiveProfileAsync();
            PerfLog.Mark("profile: GetActiveProfileAsync done (" + activeProfile?.Name + ")", __sw);
            if (activeProfile != null)
            {
                // Shown in upper case. CheckIfDirty overwrites it afterwards from the baseline's
                // name.
                ActiveProfileName = activeProfile.Name.ToUpper();
                IsCustomProfileActive = !activeProfile.IsFactoryPreset;

                // Auto-selection runs only when no reading voice is stored and voices exist.
                // Dislexia profiles take the first voice with a male gender or a given name hint,
                // and ImagemReal profiles the first with a female hint. Other types, or types with
                // no hinted match, take the first voice. The reading voice and the menu voice both
                // receive the same Id.
                if (string.IsNullOrEmpty(Settings.TtsVoiceId) && AvailableVoices.Any())
                {
                    VoiceDetail? selectedVoice = null;

                    if (activeProfile.Type == ProfileType.Dislexia)
                    {
                        selectedVoice = AvailableVoices.FirstOrDefault(v => v.Gender.Contains("Male", StringComparison.OrdinalIgnoreCase) || v.DisplayName.Contains("Daniel", StringComparison.OrdinalIgnoreCase));
                    }
                    else if (activeProfile.Type == ProfileType.ImagemReal)
                    {
                        selectedVoice = AvailableVoices.FirstOrDefault(v => v.Gender.Contains("Female", StringComparison.OrdinalIgnoreCase) || v.DisplayName.Contains("Maria", StringComparison.OrdinalIgnoreCase) || v.DisplayName.Contains("Heloisa", StringComparison.OrdinalIgnoreCase));
                    }

                    if (selectedVoice == null)
                        selectedVoice = AvailableVoices.FirstOrDefault();

                    if (selectedVoice != null)
                    {
                        Settings.TtsVoiceId = selectedVoice.Id;
                        Settings.MenuVoiceId = selectedVoice.Id;
                    }
                    PerfLog.Mark("voice auto-selection done", __sw);
                }

                // A factory-preset profile is compared against its stock defaults; a custom
                // profile is compared against a clone of its persisted state.
                _originalProfileSnapshot = activeProfile.IsFactoryPreset
                    ? ProfilePresets.GetPreset(activeProfile.Type)
                    : (UserProfile)activeProfile.Clone();
                // Copies the just-loaded voice Ids and image indexes onto the baseline.
                // Differences in these four fields alone therefore never make the page dirty right
                // after a load.
                _originalProfileSnapshot.TtsVoiceId = Settings.TtsVoiceId;
                _originalProfileSnapshot.MenuVoiceId = Settings.MenuVoiceId;
                _originalProfileSnapshot.ImageModeFilterIndex = Settings.ImageModeFilterIndex;
                _originalProfileSnapshot.ImageContrastProfileIndex = Settings.ImageContrastProfileIndex;
                PerfLog.Mark("snapshot cloned", __sw);
            }

            PerfLog.Mark("profile: GetProfilesAsync start", __sw);
            var profiles = await _profileService.GetProfilesAsync();
            PerfLog.Mark($"profile: GetProfilesAsync done ({profiles.Count()})", __sw);

            // Cleared and refilled rather than replaced, because the property is get-only and
            // bindings hold this instance.
            AvailableProfilesList.Clear();
            foreach (var p in profiles) AvailableProfilesList.Add(p);
            PerfLog.Mark("AvailableProfilesList populated", __sw);

            // Not awaited. The printer lists fill later on the UI thread, and the loader catches
            // its own exceptions.
            _ = LoadPrintersInBackgroundAsync();
            PerfLog.Mark("LoadPrintersInBackgroundAsync fire-and-forget", __sw);

            // System fonts are enumerated at most once per instance. If the first attempt leaves
            // the list empty, the next load retries.
            if (AllSystemFonts.Count == 0)
            {
                _ = LoadAllSystemFontsInBackgroundAsync();
                PerfLog.Mark("LoadAllSystemFontsInBackgroundAsync fire-and-forget", __sw);
            }

            // Assigned through the fields rather than the setters, so _ttsService.SetVoice,
            // _ttsService.SetMenuVoice and CheckIfDirty are skipped. The notifications below
            // update the pickers. A stored Id with no matching voice gives null.
            _selectedVoice = AvailableVoices.FirstOrDefault(v => v.Id == Settings.TtsVoiceId);
            _selectedMenuVoice = AvailableVoices.FirstOrDefault(v => v.Id == Settings.MenuVoiceId);

            OnPropertyChanged(nameof(SelectedVoice));
            OnPropertyChanged(nameof(SelectedMenuVoice));

            UpdateVoiceDisplay();
            UpdatePrinterDisplay();
            UpdateFontSizeDisplay();

            PerfLog.Mark("Update*Display done", __sw);

            RefreshPreviewColors();
            CheckIfDirty();
            // An empty property name tells bindings that every property may have changed. This
            // refreshes wrappers such as IsAudioEnabled that OnSettingsChanged does not list.
            OnPropertyChanged(string.Empty);

            PerfLog.Mark("RefreshPreviewColors + CheckIfDirty done", __sw);

            PerfLog.EndSection("SettingsViewModel.LoadSettingsAsync", __sw);
        }

        /// <summary>
        /// Fetches installed and braille-preferred printers on worker threads, then sorts the names
        /// into the two lists. Matching names from the preferred query come first, followed by
        /// installed names that match the tokens; Contains checks keep duplicates out of the
        /// braille list. The ink list takes the remaining installed names as they come. Preferred
        /// printers whose names match no token are not listed.
        /// </summary>
        private async Task LoadPrintersInBackgroundAsync()
        {
            var __sw = PerfLog.BeginSection("LoadPrintersInBackgroundAsync");
            try
            {
                // Printer enumeration runs off the UI thread; any failure leaves the lists
                // empty while the rest of the page keeps working.
                var printers = await Task.Run(() => _printerService.GetInstalledPrintersAsync());
                var braillePreferred = await Task.Run(() => _printerService.GetBraillePrintersAsync());
                PerfLog.Mark("printers fetched", __sw);

                // Bound ObservableCollections are changed on the UI thread. UpdatePrinterDisplay
                // runs inside the same callback, so the selection bindings refresh after the lists
                // exist.
                _dispatcherService.RunOnUIThread(() =>
                {
                    AvailableInkPrinters.Clear();
                    AvailableBraillePrinters.Clear();

                    foreach (var bp in braillePreferred)
                    {
                        if (IsIndexBraillePrinter(bp.Name) && !AvailableBraillePrinters.Contains(bp.Name))
                            AvailableBraillePrinters.Add(bp.Name);
                    }

                    foreach (var p in printers)
                    {
                        if (IsIndexBraillePrinter(p))
                        {
                            if (!AvailableBraillePrinters.Contains(p))
                                AvailableBraillePrinters.Add(p);
                        }
                        else
                        {
                            AvailableInkPrinters.Add(p);
                        }
                    }

                    UpdatePrinterDisplay();
                });
            }
            catch (Exception)
            {
                // Best-effort: printer enumeration should never break the settings page.
            }
            PerfLog.EndSection("LoadPrintersInBackgroundAsync", __sw);
        }

        /// <summary>
        /// ToList inside Task.Run forces the whole enumeration onto the worker thread. Only the
        /// copy into AllSystemFonts is dispatched to the UI thread, and a failure leaves the list
        /// as it was.
        /// </summary>
        private async Task LoadAllSystemFontsInBackgroundAsync()
        {
            var __sw = PerfLog.BeginSection("LoadAllSystemFontsInBackgroundAsync");
            try
            {
                // Installed font families are enumerated off the UI thread.
                var fonts = await Task.Run(() => _fontService.GetInstalledFontFamilies().ToList());
                PerfLog.Mark($"fonts enumerated ({fonts.Count})", __sw);

                _dispatcherService.RunOnUIThread(() =>
                {
                    AllSystemFonts.Clear();
                    foreach (var name in fonts)
                        AllSystemFonts.Add(name);
                });
            }
            catch (Exception)
            {
                // Best-effort.
            }
            PerfLog.EndSection("LoadAllSystemFontsInBackgroundAsync", __sw);
        }

        /// <summary>
        /// Diverts an edited factory preset to SaveAsNewProfileAsync, which prompts for a name, and
        /// returns without saving settings. Otherwise it saves the settings, copies them into a
        /// custom active profile and saves that profile too. The baseline is then rebuilt and the
        /// saved message is spoken.
        /// </summary>
        [RelayCommand]
        public async Task SaveAsync()
        {
            // Edits to a factory preset are saved as a new profile.
            var activeProfile = await _profileService.GetActiveProfileAsync();
            if (activeProfile != null && activeProfile.IsFactoryPreset && IsDirtyFromPreset)
            {
                await SaveAsNewProfileAsync();
                return;
            }

            await _settingsService.SaveSettingsAsync(Settings);

            if (activeProfile != null && !activeProfile.IsFactoryPreset)
            {
                activeProfile.UpdateFromSettings(Settings);
                await _profileService.SaveProfileAsync(activeProfile);
            }

            // The baseline becomes a clone of the active profile, so later edits are compared with
            // what was just saved. With no active profile the baseline is null, and CheckIfDirty
            // reports clean until the next load.
            _originalProfileSnapshot = (UserProfile?)activeProfile?.Clone();
            IsDirtyFromPreset = false;
            CheckIfDirty();

            await _ttsService.SpeakAsync(_translationService.GetString("SettingsVM_Status_Saved"), true);
        }

        #region Voice & Speech Properties

        /// <summary>
        /// Also pushes the flag to the TTS service, so muting takes effect before saving. An
        /// unchanged value returns early without notifying.
        /// </summary>
        public bool IsAudioEnabled
        {
            get => Settings.IsAudioEnabled;
            set
            {
                if (Settings.IsAudioEnabled == value) return;
                Settings.IsAudioEnabled = value;
                _ttsService.IsAudioEnabled = value;
                OnPropertyChanged(nameof(IsAudioEnabled));
                CheckIfDirty();
            }
        }

        /// <summary>
        /// Rounds to one decimal before storing; for example, 1.26 becomes 1.3. There is no
        /// equality guard, so every set notifies and re-runs the dirty check.
        /// </summary>
        public double TtsSpeed
        {
            get => Settings.TtsSpeed;
            set
            {
                Settings.TtsSpeed = Math.Round(value, 1);
                OnPropertyChanged(nameof(TtsSpeed));
                CheckIfDirty();
            }
        }

        #endregion Voice & Speech Properties

        #region General Reading Properties

        /// <summary>
        /// Also re-announces PreviewLineHeight and the multiplier label, both of which are derived
        /// from the reading size.
        /// </summary>
        public double ReadingFontSize
        {
            get => Settings.ReadingFontSize;
            set
            {
                Settings.ReadingFontSize = value;
                OnPropertyChanged(nameof(ReadingFontSize));
                OnPropertyChanged(nameof(PreviewLineHeight));
                OnPropertyChanged(nameof(SelectedReadingFontMultiplierOption));
                CheckIfDirty();
            }
        }

        /// <summary>
        /// Reading snaps a stored value outside 1 to 4 to the nearest option without rewriting
        /// Settings: 0 shows 1 and 7 shows 4. Only a user selection writes the value.
        /// </summary>
        public int SelectedWordsPerLine
        {
            get
            {
                var v = Settings.WordsPerLine;
                if (AvailableWordsPerLine.Contains(v)) return v;
                return AvailableWordsPerLine.OrderBy(x => Math.Abs(x - v)).First();
            }
            set
            {
                if (Settings.WordsPerLine == value) return;
                Settings.WordsPerLine = value;
                OnPropertyChanged(nameof(SelectedWordsPerLine));
                CheckIfDirty();
            }
        }

        /// <summary>
        /// Same snapping over 1 and 2; for example, a stored 3 shows 2.
        /// </summary>
        public int SelectedLinesPerBlock
        {
            get
            {
                var v = Settings.LinesPerBlock;
                if (AvailableLinesPerBlock.Contains(v)) return v;
                return AvailableLinesPerBlock.OrderBy(x => Math.Abs(x - v)).First();
            }
            set
            {
                if (Settings.LinesPerBlock == value) return;
                Settings.LinesPerBlock = value;
                OnPropertyChanged(nameof(SelectedLinesPerBlock));
                CheckIfDirty();
            }
        }

        /// <summary>
        /// Spacing as a 3-step choice (Simples / Duplo / Triplo), backed by the numeric
        /// Settings.WordSpacing values 1.0 / 2.0 / 3.0.
        /// </summary>
        public string SelectedWordSpacing
        {
            get
            {
                var v = Settings.WordSpacing;
                // Thresholds map any stored spacing onto three labels: 1.5 or less is Simples, 2.5
                // or less is Duplo, anything above is Triplo. So 2.5 shows Duplo and 2.6 shows
                // Triplo.
                return v <= 1.5 ? "Simples" : (v <= 2.5 ? "Duplo" : "Triplo");
            }
            set
            {
                // Any other label, including null, falls back to 1.0, which is Simples.
                double target = value switch
                {
                    "Duplo" => 2.0,
                    "Triplo" => 3.0,
                    _ => 1.0,
                };
                // A value within 0.01 of the target counts as unchanged, so re-selecting the
                // current label fires nothing.
                if (Math.Abs(Settings.WordSpacing - target) < 0.01) return;
                Settings.WordSpacing = target;
                OnPropertyChanged(nameof(SelectedWordSpacing));
                // Character spacing is derived from the same stored value, so it is re-announced
                // with it.
                OnPropertyChanged(nameof(ReadingCharacterSpacing));
                CheckIfDirty();
            }
        }

        /// <summary>
        /// Character spacing mirrors the reading spacing preset so the preview letters
        /// widen and tighten in step with the Simples / Duplo / Triplo selection.
        /// </summary>
        public int ReadingCharacterSpacing
        {
            get
            {
                var ws = Settings?.WordSpacing ?? 1.0;
                // Uses the same 1.5 and 2.5 thresholds as SelectedWordSpacing and gives 0, 80 or
                // 160. A null Settings reads as 1.0, which gives 0.
                return ws <= 1.5 ? 0 : (ws <= 2.5 ? 80 : 160);
            }
        }

        /// <summary>
        /// Estimated rendered line height for the current reading font size and line-spacing
        /// multiplier, used to size the preview.
        /// </summary>
        public double PreviewLineHeight
        {
            get
            {
                var ls = Settings?.LineSpacing ?? 1.0;
                // For example, size 20 with line spacing 1.5 gives 30 times
                // BaseReadingLineHeightFactor. A null Settings uses a line spacing of 1.0.
                return ReadingFontSize * ls * UserSettings.BaseReadingLineHeightFactor;
            }
        }

        /// <summary>
        /// Has no equality guard. Every set notifies this property and its inverse
        /// IsTeleprompterMode, and re-checks dirtiness.
        /// </summary>
        public bool IsLineReadingEnabled
        {
            get => Settings.IsLineReadingEnabled;
            set
            {
                Settings.IsLineReadingEnabled = value;
                OnPropertyChanged(nameof(IsLineReadingEnabled));
                OnPropertyChanged(nameof(IsTeleprompterMode));
                CheckIfDirty();
            }
        }

        /// <summary>
        /// Inverse view of IsLineReadingEnabled. Writing it goes through that property, so only one
        /// flag is ever stored.
        /// </summary>
        public bool IsTeleprompterMode
        {
            get => !IsLineReadingEnabled;
            set => IsLineReadingEnabled = !value;
        }

        /// <summary>
        /// Word repetition and sentence repetition share one stored flag; IsRepetitionBySentence is
        /// its negation, so both are announced.
        /// </summary>
        public bool IsRepetitionByWord
        {
            get => Settings.TextRepetitionByWord;
            set
            {
                if (Settings.TextRepetitionByWord != value)
                {
                    Settings.TextRepetitionByWord = value;
                    OnPropertyChanged(nameof(IsRepetitionByWord));
                    OnPropertyChanged(nameof(IsRepetitionBySentence));
                    CheckIfDirty();
                }
            }
        }

        public bool IsRepetitionBySentence
        {
            get => !IsRepetitionByWord;
            set => IsRepetitionByWord = !value;
        }

        #endregion General Reading Properties

        #region Visuals & Contrast Properties

        // Menu (page-content) text-size scale mapped to three labels.
        public string SelectedMenuFontSize
        {
            // Only the exact scales 1.5 and 2.0 have their own labels; any other stored value,
            // such as 1.25, reads as Médio. The setter maps unknown labels to 1.0.
            get => Settings.UiFontSizeScale switch
            {
                1.5 => "Grande",
                2.0 => "Gigante",
                _ => "Médio",
            };
            set
            {
                Settings.UiFontSizeScale = value switch
                {
                    "Grande" => 1.5,
                    "Gigante" => 2.0,
                    _ => 1.0,
                };
                OnPropertyChanged(nameof(SelectedMenuFontSize));
                CheckIfDirty();
            }
        }

        public string SelectedAppTheme
        {
            // A null theme reads as "Padrão". The setter stores whatever label arrives and has no
            // equality guard.
            get => Settings.AppTheme ?? "Padrão";
            set
            {
                Settings.AppTheme = value;
                OnPropertyChanged(nameof(SelectedAppTheme));
                CheckIfDirty();
            }
        }

        public string SelectedInkPrinter
        {
            get => Settings.InkPrinterName ?? "";
            set
            {
                // Null or empty values are ignored, so clearing the picker never erases the stored
                // ink printer.
                if (!string.IsNullOrEmpty(value) && Settings.InkPrinterName != value)
                {
                    Settings.InkPrinterName = value;
                    OnPropertyChanged(nameof(SelectedInkPrinter));
                    CheckIfDirty();
                }
            }
        }

        // The braille printer is stored in the shared DefaultPrinterName slot.
        public string SelectedBraillePrinter
        {
            get => Settings.DefaultPrinterName ?? "";
            set
            {
                // Same null-or-empty guard as the ink printer.
                if (!string.IsNullOrEmpty(value) && Settings.DefaultPrinterName != value)
                {
                    Settings.DefaultPrinterName = value;
                    OnPropertyChanged(nameof(SelectedBraillePrinter));
                    CheckIfDirty();
                }
            }
        }

        public bool IsGuideLineEnabled
        {
            get => Settings.IsReferenceLineEnabled;
            set
            {
                if (Settings.IsReferenceLineEnabled != value)
                {
                    Settings.IsReferenceLineEnabled = value;
                    OnPropertyChanged(nameof(IsGuideLineEnabled));
                    CheckIfDirty();
                }
            }
        }

        public double GuideLineThickness
        {
            get => Settings.GuideLineThickness;
            set
            {
                // Only differences above 0.1 are applied. Moving from 2.0 to 2.05 is ignored,
                // while 2.0 to 2.2 is stored.
                if (Math.Abs(Settings.GuideLineThickness - value) > 0.1) // Evita notificações desnecessárias
                {
                    Settings.GuideLineThickness = value;
                    OnPropertyChanged(nameof(GuideLineThickness));
                    CheckIfDirty();
                }
            }
        }

        public double GuideLineVerticalPosition
        {
            // Stored as a fraction and exposed on a 0–100 scale; for example, a stored 0.35 reads
            // as 35.
            get => Settings.GuideLineVerticalPosition * 100.0;
            set
            {
                var frac = value / 100.0; // Converte de 0-100 para 0.0-1.0 antes de salvar
                // Differences smaller than one percentage point are ignored. A real change also
                // re-announces the percentage label.
                if (Math.Abs(Settings.GuideLineVerticalPosition - frac) > 0.01)
                {
                    Settings.GuideLineVerticalPosition = frac;
                    OnPropertyChanged(nameof(GuideLineVerticalPosition));
                    OnPropertyChanged(nameof(GuideLinePositionOption));
                    CheckIfDirty();
                }
            }
        }

        // Percentage label for the reference-line position, on the 10%–95% scale.
        public string GuideLinePositionOption
        {
            get
            {
                // Rounds to the nearest multiple of 5 and clamps to 10–95. For example, 37 gives
                // 7.4, then 35, shown as "35%", and 3 shows "10%". Math.Round sends halves to the
                // even number, so 37.5 shows "40%" and 32.5 shows "30%".
                var pct = (int)(Math.Round(GuideLineVerticalPosition / 5.0) * 5);
                return $"{Math.Clamp(pct, 10, 95)}%";
            }
            set
            {
                // Unparsable text is ignored. A parsed value is clamped to 10–95 before it becomes
                // the position, so "70%" stores 0.70.
                if (!TryParsePercent(value, out var pct)) return;
                GuideLineVerticalPosition = Math.Clamp(pct, 10, 95);
            }
        }

        public string GuideLineColor
        {
            get => Settings.GuideLineColor;
            set
            {
                if (Settings.GuideLineColor != value)
                {
                    Settings.GuideLineColor = value;
                    OnPropertyChanged(nameof(GuideLineColor));
                    CheckIfDirty();
                }
            }
        }

        private VoiceDetail? _selectedVoice;
        public VoiceDetail? SelectedVoice
        {
            get => _selectedVoice;
            set
            {
                // SetProperty returns false for the same voice, so nothing else runs. A null
                // selection is kept in the field but leaves Settings and the engine untouched. A
                // real change applies the voice to the engine immediately, before any save.
                if (SetProperty(ref _selectedVoice, value) && value != null)
                {
                    Settings.TtsVoiceId = value.Id;
                    _ttsService.SetVoice(value.Id);
                    UpdateVoiceDisplay();
                    CheckIfDirty();
                }
            }
        }

        private VoiceDetail? _selectedMenuVoice;
        public VoiceDetail? SelectedMenuVoice
        {
            get => _selectedMenuVoice;
            set
            {
                // Same pattern for the menu voice, which has no separate display text.
                if (SetProperty(ref _selectedMenuVoice, value) && value != null)
                {
                    Settings.MenuVoiceId = value.Id;
                    _ttsService.SetMenuVoice(value.Id);
                    CheckIfDirty();
                }
            }
        }

        /// <summary>
        /// Indexes ContrastCycle directly with EditingContrastIndex, so that index must stay inside
        /// the cycle for every reader of this property.
        /// </summary>
        public ColorContrastPreset SelectedContrastProfile => Settings.ContrastCycle[EditingContrastIndex];

        /// <summary>
        /// _subscribedContrastProfile records which preset currently carries
        /// OnContrastProfileChanged, so the handler can be moved when Settings or the index
        /// changes.
        /// </summary>
        private int _editingContrastIndex;
        private ColorContrastPreset? _subscribedContrastProfile;

        /// <summary>
        /// Detaches from the tracked preset, then removes and re-adds the handler on the current
        /// one, so it stays attached once even after repeated calls. This is needed because
        /// replacing Settings changes the object SelectedContrastProfile returns without going
        /// through EditingContrastIndex.
        /// </summary>
        private void AttachContrastProfileHandler()
        {
            var current = SelectedContrastProfile;
            if (_subscribedContrastProfile != null)
                _subscribedContrastProfile.PropertyChanged -= OnContrastProfileChanged;
            if (current != null)
            {
                current.PropertyChanged -= OnContrastProfileChanged;
                current.PropertyChanged += OnContrastProfileChanged;
            }
            _subscribedContrastProfile = current;
        }

        public int EditingContrastIndex
        {
            get => _editingContrastIndex;
            set
            {
                // Unsubscribes from the old preset before the index moves, because afterwards
                // SelectedContrastProfile returns the new preset. It then subscribes to the new
                // preset and refreshes the preview and the colour lists.
                if (_editingContrastIndex != value)
                {
                    if (SelectedContrastProfile != null)
                    {
                        SelectedContrastProfile.PropertyChanged -= OnContrastProfileChanged;
                    }

                    if (SetProperty(ref _editingContrastIndex, value))
                    {
                        if (SelectedContrastProfile != null)
                        {
                            SelectedContrastProfile.PropertyChanged += OnContrastProfileChanged;
                        }
                        RefreshPreviewColors();
                    }
                }
            }
        }

        [ObservableProperty] private bool _isContrastEditorVisible;

        [RelayCommand]
        private void OpenContrastEditor(string indexStr)
        {
            // A comparison with a nullable Count is false when Settings or ContrastCycle is null.
            // Non-numeric text, null collections and out-of-range indices therefore leave the
            // editor closed. For example, "2" with three presets opens preset 2.
            if (int.TryParse(indexStr, out var index) &&
                index >= 0 &&
                index < Settings?.ContrastCycle?.Count)
            {
                EditingContrastIndex = index;
                IsContrastEditorVisible = true;
            }
        }

        [RelayCommand]
        private void ToggleContrastInCycle(string indexStr)
        {
            if (!int.TryParse(indexStr, out var index)) return;
            // Preset 0 can never be toggled in or out of the cycle.
            if (index == 0) return;
            // The lifted comparison is false for a null cycle, so a missing cycle also returns
            // here.
            if (index < 0 || !(index < Settings?.ContrastCycle?.Count)) return;
            var profile = Settings.ContrastCycle[index];
            profile.IsEnabledInCycle = !profile.IsEnabledInCycle;
            // If the editor was open on this tile and it was disabled from the cycle, close the editor.
            if (!profile.IsEnabledInCycle && index == EditingContrastIndex)
            {
                IsContrastEditorVisible = false;
            }
            // Re-announcing Settings makes bindings that read the cycle through Settings pick up
            // the new enabled state.
            OnPropertyChanged(nameof(Settings));
            CheckIfDirty();
        }

        private void OnContrastProfileChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to these five properties of the edited preset; each one refreshes the
            // preview and the dirty state. The four colour properties also refilter the lists.
            // Refiltering may rewrite a colour and raise this event again, which the flag in
            // UpdateFilteredColors absorbs.
            if (e.PropertyName == nameof(SelectedContrastProfile.BackgroundColor) ||
                e.PropertyName == nameof(SelectedContrastProfile.TextColor) ||
                e.PropertyName == nameof(SelectedContrastProfile.HighlightOutlineColor) ||
                e.PropertyName == nameof(SelectedContrastProfile.HighlightTextColor) ||
                e.PropertyName == nameof(SelectedContrastProfile.IsHighlightEnabled))
            {
                OnPropertyChanged(nameof(PreviewHighlightBG));
                OnPropertyChanged(nameof(PreviewHighlightFG));
                CheckIfDirty();

                if (e.PropertyName == nameof(SelectedContrastProfile.BackgroundColor) ||
                    e.PropertyName == nameof(SelectedContrastProfile.TextColor) ||
                    e.PropertyName == nameof(SelectedContrastProfile.HighlightOutlineColor) ||
                    e.PropertyName == nameof(SelectedContrastProfile.HighlightTextColor))
                {
                    UpdateFilteredColors();
                }
            }
        }

        /// <summary>
        /// With word highlighting on, the preview uses the highlight outline and highlight text
        /// colours; otherwise it uses the plain background and text colours.
        /// </summary>
        public string PreviewHighlightBG => IsWordHighlightEnabled ? SelectedContrastProfile.HighlightOutlineColor : SelectedContrastProfile.BackgroundColor;
        public string PreviewHighlightFG => IsWordHighlightEnabled ? SelectedContrastProfile.HighlightTextColor : SelectedContrastProfile.TextColor;

        #endregion Visuals & Contrast Properties

        /// <summary>
        /// Unless the prompt returns null or empty, this creates a draft from the current Settings
        /// and finishes it at once. The new profile is saved and activated without going through
        /// the wizard steps.
        /// </summary>
        [RelayCommand]
        public async Task SaveAsNewProfileAsync()
        {
            var name = await _dialogService.ShowInputAsync("Novo Perfil", "Nome:", "", "OK", "Cancelar");
            if (!string.IsNullOrEmpty(name))
            {
                await StartCreateProfileWithDetailsAsync(name);
                await FinishProfileAsync();
            }
        }

        /// <summary>
        /// Builds a custom-type draft from the current Settings with opacity 1.0 and auto-start TTS
        /// switched on. The draft then becomes the Settings object, so all bound controls edit it,
        /// and the wizard opens at step 1. RefreshPreviewColors re-hooks the contrast handler onto
        /// the draft's presets.
        /// </summary>
        [RelayCommand]
        public async Task StartCreateProfileWithDetailsAsync(string name)
        {
            DraftProfile = UserProfile.FromSettings(Settings, name, ProfileType.Customizado);
            DraftProfile.FocusCurtainOpacity = 1.0;
            DraftProfile.AutoStartTtsAfterScan = true;

            EditingProfileName = name;
            SelectedProfileType = DraftProfile.Type;
            Settings = DraftProfile;
            CurrentWizardStep = 1;
            IsWizardMode = true;
            _isNewProfile = true;
            RefreshPreviewColors();
        }

        [RelayCommand]
        public async Task FinishProfileAsync()
        {
            // Without a draft the command does nothing. Otherwise it writes back the edited name
            // and type, saves and activates the draft, leaves the wizard and reloads. The reload
            // also takes a new baseline from the now-active profile.
            if (DraftProfile == null) return;

            DraftProfile.Name = EditingProfileName;
            DraftProfile.Type = SelectedProfileType;

            await _profileService.SaveProfileAsync(DraftProfile);
            await _profileService.SetActiveProfileAsync(DraftProfile);

            IsWizardMode = false;
            await LoadSettingsAsync();
        }

        [RelayCommand]
        public async Task CancelWizardAsync()
        {
            // Discard wizard edits by reloading the persisted settings, so the
            // Settings instance the rest of the page binds to matches what's persisted.
            Settings = await _settingsService.LoadSettingsAsync();
            IsWizardMode = false;
            // Re-hooks the contrast handler and rebuilds the colour lists for the reloaded
            // object's presets.
            RefreshPreviewColors();
        }

        [RelayCommand]
        public async Task GoBackAsync()
        {
            // Navigation goes ahead unless HandleUnsavedChangesAsync returns false. That happens
            // only when the user chose to save and the page is still dirty afterwards.
            if (await HandleUnsavedChangesAsync())
            {
                _navigationService.NavigateTo("dashboard");
            }
        }

        [RelayCommand]
        public async Task OpenLogFolderAsync()
        {
            try
            {
                // Opens the "Logs" folder under the app's local data folder. GetFolderAsync throws
                // when the folder is missing, and that or any launch failure is ignored.
                var logsFolder = await Windows.Storage.ApplicationData.Current.LocalFolder.GetFolderAsync("Logs");
                await Windows.System.Launcher.LaunchFolderAsync(logsFolder);
            }
            catch { }
        }

        /// <summary>
        /// Guides the export by voice: a spoken prompt, a folder pick, then zip creation in that
        /// folder. An empty pick means the user cancelled. An empty zip path means failure,
        /// reported by speech and a dialog. On success the folder is spoken and the dialog shows
        /// the full path and file name. Any exception ends in a spoken error with no dialog.
        /// </summary>
        [RelayCommand]
        public async Task DownloadLogsAsync()
        {
            try
            {
                await _ttsService.SpeakAsync(_translationService.GetString("Settings_TTS_ChooseLogFolder"), true);
                var folder = await _filePickerService.PickFolderAsync();

                if (string.IsNullOrEmpty(folder))
                {
                    await _ttsService.SpeakAsync(_translationService.GetString("Settings_TTS_LogExportCancelled"), true);
                    return;
                }

                await _ttsService.SpeakAsync(_translationService.GetString("Settings_TTS_PreparingLogs"), true);
                var zipPath = await _logArchiveService.CreateZipAsync(folder);
                if (string.IsNullOrEmpty(zipPath))
                {
                    await _ttsService.SpeakAsync(_translationService.GetString("Settings_TTS_LogCreateError"), true);
                    await _dialogService.ShowMessageAsync(
                        "Erro",
                        "Não foi possível criar o ficheiro de registos. Tente novamente.");
                    return;
                }

                // Only the file name is kept for the dialog text, which shows the full path
                // separately.
                var fileName = Path.GetFileName(zipPath);

                await _ttsService.SpeakAsync(
                    string.Format(_translationService.GetString("Settings_TTS_LogsSaved"), folder), true);
                await _dialogService.ShowMessageAsync(
                    "Registos exportados",
                    $"O ficheiro foi guardado em:\n{zipPath}\n\nPode enviar '{fileName}' para o suporte técnico.");
            }
            catch (Exception)
            {
                await _ttsService.SpeakAsync(_translationService.GetString("Settings_TTS_LogExportError"), true);
            }
        }

        [RelayCommand]
        public async Task OpenWebsiteAsync()
        {
            // Launch failures are ignored, so the command never throws.
            try { await Windows.System.Launcher.LaunchUriAsync(new Uri("https://renvivia.example")); } catch { }
        }

        [RelayCommand]
        public async Task BrowseSavePathAsync()
        {
            // A cancelled pick leaves the save path unchanged. A chosen folder is stored, and
            // Settings is re-announced so bindings that read DefaultSavePath refresh.
            var folder = await _filePickerService.PickFolderAsync();
            if (!string.IsNullOrEmpty(folder))
            {
                Settings.DefaultSavePath = folder;
                OnPropertyChanged(nameof(Settings));
                CheckIfDirty();
            }
        }

        /// <summary>
        /// Only custom profiles can be edited. Unlike creation, the draft is the active profile
        /// object itself, so wizard edits change that instance directly, and CurrentWizardStep
        /// keeps its current value.
        /// </summary>
        [RelayCommand]
        public async Task StartEditProfileAsync()
        {
            var activeProfile = await _profileService.GetActiveProfileAsync();
            if (activeProfile != null && !activeProfile.IsFactoryPreset)
            {
                DraftProfile = activeProfile;
                EditingProfileName = activeProfile.Name;
                SelectedProfileType = activeProfile.Type;
                Settings = DraftProfile;
                IsWizardMode = true;
                _isNewProfile = false;
                RefreshPreviewColors();
            }
        }

        /// <summary>
        /// Factory presets cannot be deleted. For a custom profile, this records the Id and shows a
        /// message built from the translated format string and the profile's name.
        /// </summary>
        [RelayCommand]
        public async Task StartDeleteProfileAsync()
        {
            var active = await _profileService.GetActiveProfileAsync();
            if (active != null && !active.IsFactoryPreset)
            {
                _profileIdToDelete = active.Id;
                DeleteProfileMessage = string.Format(_translationService.GetString("Settings_DeleteProfile_Message"), active.Name);
                IsDeleteProfileModalVisible = true;
            }
        }

        [RelayCommand]
        private void CancelDeleteProfile()
        {
            _profileIdToDelete = null;
            IsDeleteProfileModalVisible = false;
        }

        [RelayCommand]
        private async Task ConfirmDeleteProfile()
        {
            // Closes the modal first, then takes and clears the pending Id, so a repeated
            // confirmation does nothing.
            IsDeleteProfileModalVisible = false;
            if (!_profileIdToDelete.HasValue) return;
            int id = _profileIdToDelete.Value;
            _profileIdToDelete = null;

            await _profileService.DeleteProfileAsync(id);
            var profiles = await _profileService.GetProfilesAsync();
            // After deletion the first remaining profile becomes active. The reload then rebuilds
            // the lists, the settings and the baseline from it.
            if (profiles.Any())
            {
                await _profileService.SetActiveProfileAsync(profiles.First());
            }

            await LoadSettingsAsync();
        }

        /// <summary>
        /// Returns true when the caller may leave: nothing is dirty, the user declined to save, or
        /// saving cleared the dirty flag. It returns false only when saving left the page dirty,
        /// such as an edited factory preset whose new-name prompt was cancelled.
        /// </summary>
        public async Task<bool> HandleUnsavedChangesAsync()
        {
            if (!IsDirtyFromPreset) return true;

            if (await _dialogService.ShowConfirmAsync("Alterações", "Guardar?", "Sim", "Não"))
            {
                await SaveAsync();
                return !IsDirtyFromPreset;
            }
            return true;
        }

        /// <summary>
        /// Runs whenever Settings or the edited preset may have changed. It re-attaches the preset
        /// handler, announces the preset and preview colours, and refilters the colour lists.
        /// </summary>
        private void RefreshPreviewColors()
        {
            AttachContrastProfileHandler();
            OnPropertyChanged(nameof(SelectedContrastProfile));
            OnPropertyChanged(nameof(PreviewHighlightBG));
            OnPropertyChanged(nameof(PreviewHighlightFG));
            UpdateFilteredColors();
        }

        private void UpdateVoiceDisplay()
        {
            var selectedVoice = AvailableVoices.FirstOrDefault(x => x.Id == Settings.TtsVoiceId);
            // Looks up the stored Id among the loaded voices. An unknown Id or an empty voice list
            // shows "Nenhuma".
            CurrentVoiceName = selectedVoice?.DisplayName ?? "Nenhuma";
        }

        /// <summary>
        /// Re-announces both printer selections, which matters after the background loader refills
        /// the lists. The summary text shows only the ink printer.
        /// </summary>
        private void UpdatePrinterDisplay()
        {
            OnPropertyChanged(nameof(SelectedInkPrinter));
            OnPropertyChanged(nameof(SelectedBraillePrinter));
            CurrentPrinterDisplay = Settings.InkPrinterName ?? "Nenhuma";
        }

        private void UpdateFontSizeDisplay()
        {
            CurrentFontSizeName = SelectedMenuFontSize;
        }

        /// <summary>
        /// Generated hook that runs after Settings is replaced. A null value is ignored. Otherwise
        /// the font selection is resynced and the listed wrapper properties, which now read from a
        /// new object, are re-announced.
        /// </summary>
        partial void OnSettingsChanged(UserSettings value)
        {
            if (value is null) return;
            SyncSelectedFontFromSettings();
            OnPropertyChanged(nameof(SelectedFontSize));
            OnPropertyChanged(nameof(SelectedReadingFontMultiplierOption));
            OnPropertyChanged(nameof(LineSpacing));
            OnPropertyChanged(nameof(PreviewLineHeight));
            OnPropertyChanged(nameof(SelectedWordSpacing));
            OnPropertyChanged(nameof(ReadingCharacterSpacing));
            OnPropertyChanged(nameof(SelectedWordsPerLine));
            OnPropertyChanged(nameof(SelectedLinesPerBlock));
            OnPropertyChanged(nameof(SelectedMenuFontSize));
            OnPropertyChanged(nameof(SelectedAppTheme));
            OnPropertyChanged(nameof(IsLineReadingEnabled));
            OnPropertyChanged(nameof(IsTeleprompterMode));
            OnPropertyChanged(nameof(IsRepetitionBySentence));
            OnPropertyChanged(nameof(IsRepetitionByWord));
            OnPropertyChanged(nameof(IsGuideLineEnabled));
            OnPropertyChanged(nameof(GuideLineThickness));
            OnPropertyChanged(nameof(GuideLineVerticalPosition));
            OnPropertyChanged(nameof(GuideLinePositionOption));
            OnPropertyChanged(nameof(GuideLineColor));
            OnPropertyChanged(nameof(SelectedInkPrinter));
            OnPropertyChanged(nameof(SelectedBraillePrinter));
        }

        #region Font family (recommended list + escape hatch)

        /// <summary>
        /// FontName of the "Outras…" entry. SelectedFontOption never writes it into Settings,
        /// because it skips custom entries.
        /// </summary>
        private const string CustomFontMarker = "__custom__";
        private FontOption? _selectedFontOption;

        /// <summary>Selected entry of the recommended font list; the "Outras..." entry swaps the combo to free-text mode.</summary>
        public FontOption? SelectedFontOption
        {
            get => _selectedFontOption;
            set
            {
                // Compares by reference, since the options are the FontOption instances held in
                // AvailableFontOptions. Picking "Outras…" only switches to free-text mode and
                // keeps FontFamily. A recommended entry writes its name, even one marked as not
                // installed.
                if (ReferenceEquals(_selectedFontOption, value)) return;
                _selectedFontOption = value;
                OnPropertyChanged(nameof(SelectedFontOption));
                OnPropertyChanged(nameof(IsCustomFontMode));
                if (value != null && Settings != null && !value.IsCustomEntry)
                {
                    Settings.FontFamily = value.FontName;
                    OnPropertyChanged(nameof(SelectedFontName));
                    CheckIfDirty();
                }
            }
        }

        /// <summary>True when the user has picked "Outras..." and is editing the free-text font name.</summary>
        public bool IsCustomFontMode => SelectedFontOption?.IsCustomEntry ?? false;

        /// <summary>Bound by the free-text ComboBox in "Outras..." mode.</summary>
        public string? SelectedCustomFontName
        {
            get => Settings?.FontFamily;
            set
            {
                // Null input is ignored, and an unchanged name returns early without notifying.
                if (Settings is null || value is null) return;
                if (Settings.FontFamily == value) return;
                Settings.FontFamily = value;
                OnPropertyChanged(nameof(SelectedCustomFontName));
                OnPropertyChanged(nameof(SelectedFontName));
                CheckIfDirty();
            }
        }

        /// <summary>
        /// A null Settings or a null FontFamily both read as "Arial".
        /// </summary>
        public string SelectedFontName => Settings?.FontFamily ?? "Arial";

        /// <summary>
        /// Checks each recommended name with the font service. Missing fonts stay selectable, with
        /// a "(não instalada)" suffix in DisplayName only, and "Outras…" is appended last.
        /// </summary>
        private void BuildFontOptions()
        {
            AvailableFontOptions.Clear();
            foreach (var name in RecommendedFontNames)
            {
                var isInstalled = _fontService.IsFontInstalled(name);
                AvailableFontOptions.Add(new FontOption
                {
                    FontName = name,
                    DisplayName = isInstalled ? name : $"{name} (não instalada)",
                    IsInstalled = isInstalled,
                    IsCustomEntry = false,
                });
            }
            AvailableFontOptions.Add(new FontOption
            {
                FontName = CustomFontMarker,
                DisplayName = "Outras…",
                IsInstalled = true,
                IsCustomEntry = true,
            });
        }

        /// <summary>
        /// Picks the option whose FontName matches Settings.FontFamily among the recommended
        /// list (case-insensitive); anything else lands in "Outras...".
        /// </summary>
        public void SyncSelectedFontFromSettings()
        {
            if (Settings is null) return;
            var current = Settings.FontFamily;
            var match = AvailableFontOptions.FirstOrDefault(o =>
                !o.IsCustomEntry && string.Equals(o.FontName, current, StringComparison.OrdinalIgnoreCase));
            // Writes the field directly, so Settings is not rewritten and no dirty check runs.
            // "arial" selects Arial, while an unlisted or null name selects "Outras…". Before the
            // options are built, the selection is null.
            _selectedFontOption = match ?? AvailableFontOptions.FirstOrDefault(o => o.IsCustomEntry);
            OnPropertyChanged(nameof(SelectedFontOption));
            OnPropertyChanged(nameof(IsCustomFontMode));
            OnPropertyChanged(nameof(SelectedCustomFontName));
            OnPropertyChanged(nameof(SelectedFontName));
        }

        #endregion Font family (recommended list + escape hatch)

        public int SelectedFontSize
        {
            get
            {
                // For example, 30 is equally close to 28 and 32 and shows 28, the first in list
                // order; 100 shows 72.
                var v = (int)Math.Round(ReadingFontSize);
                if (AvailableFontSizes.Contains(v)) return v;
                return AvailableFontSizes.OrderBy(s => Math.Abs(s - v)).First();
            }
            set
            {
                // Compares the rounded size, so a stored 15.6 and a selected 16 count as equal. A
                // real change goes through ReadingFontSize, which notifies and checks dirtiness.
                if ((int)Math.Round(ReadingFontSize) == value) return;
                ReadingFontSize = value;
                OnPropertyChanged(nameof(SelectedFontSize));
            }
        }

        public string SelectedReadingFontMultiplierOption
        {
            get
            {
                // Divides the size by BaseReadingFontSize and labels the closest ReadingFontScale
                // entry, so a size between steps shows the nearest multiplier.
                var current = ReadingFontSize / UserSettings.BaseReadingFontSize;
                return FormatMultiplierLabel(UserSettings.ReadingFontScale
                    .OrderBy(m => Math.Abs(m - current))
                    .First());
            }
            set
            {
                // Finds the label's position in ReadingFontMultiplierOptions and uses that index
                // into ReadingFontScale. Unknown labels do nothing, and a target within 0.01 of
                // the current size is ignored.
                var idx = -1;
                for (var i = 0; i < ReadingFontMultiplierOptions.Count; i++)
                {
                    if (ReadingFontMultiplierOptions[i] == value)
                    {
                        idx = i;
                        break;
                    }
                }
                if (idx < 0) return;
                var target = UserSettings.ReadingFontScale[idx] * UserSettings.BaseReadingFontSize;
                if (Math.Abs(ReadingFontSize - target) < 0.01) return;
                ReadingFontSize = target;
            }
        }

        private static string FormatMultiplierLabel(double multiplier)
        {
            // "0.##" keeps up to two decimals, drops trailing zeros and uses the current culture's
            // separator. So 1.5 gives "1.5x" or "1,5x", and 1.0 gives "1x (base)".
            var label = multiplier.ToString("0.##");
            return multiplier == 1.0 ? $"{label}x (base)" : $"{label}x";
        }

        public double LineSpacing
        {
            get => Settings.LineSpacing;
            set
            {
                // Exact equality guard. A change also re-announces PreviewLineHeight, which
                // multiplies by this value.
                if (Settings.LineSpacing == value) return;
                Settings.LineSpacing = value;
                OnPropertyChanged(nameof(LineSpacing));
                OnPropertyChanged(nameof(PreviewLineHeight));
                CheckIfDirty();
            }
        }

        public bool IsFocusCurtainEnabled
        {
            get => Settings.IsFocusCurtainEnabled;
            set
            {
                if (Settings.IsFocusCurtainEnabled != value)
                {
                    Settings.IsFocusCurtainEnabled = value;
                    OnPropertyChanged(nameof(IsFocusCurtainEnabled));
                    CheckIfDirty();
                }
            }
        }

        #region Focus curtain (percentage pickers)

        /// <summary>Rótulos "NN%" de <paramref name="from"/> a <paramref name="to"/> no passo indicado.</summary>
        private static List<string> BuildPercentOptions(int from, int to, int step)
        {
            // (10, 95, 5) yields 18 labels and (10, 100, 10) yields 10. The end value is included
            // when it falls on a step.
            var list = new List<string>();
            for (var v = from; v <= to; v += step) list.Add($"{v}%");
            return list;
        }

        /// <summary>Converte "70%" (ou "70") em inteiro; retorna false quando não consegue interpretar.</summary>
        private static bool TryParsePercent(string? text, out int pct)
        {
            pct = 0;
            if (string.IsNullOrEmpty(text)) return false;
            // Removes every "%" and then trims, so "70%" and " 70 " both give 70. Non-integer text
            // such as "7.5%" returns false with pct set to 0.
            return int.TryParse(text.Replace("%", "").Trim(), out pct);
        }

        /// <summary>Fração (0,10..0,95) → rótulo arredondado a 5%.</summary>
        private static string MaskFractionToOption(double frac)
        {
            // Rounds to the nearest 5% and clamps to 10–95. For example, 0.33 gives 6.6, then 35,
            // shown as "35%", and 0 reads as "10%".
            int pct = (int)(Math.Round(frac * 100.0 / 5.0) * 5);
            return $"{Math.Clamp(pct, 10, 95)}%";
        }

        /// <summary>Máscara inicial da orientação atual ("70%" = 70%); empurra a final para trás do mínimo de 5%.</summary>
        public string FocusCurtainMaskStartOption
        {
            get => MaskFractionToOption(Settings.FocusCurtainMaskStart);
            set => SetCurtainMask(value, isStart: true);
        }

        /// <summary>Máscara final da orientação atual; empurra a inicial para trás do mínimo de 5%.</summary>
        public string FocusCurtainMaskEndOption
        {
            get => MaskFractionToOption(Settings.FocusCurtainMaskEnd);
            set => SetCurtainMask(value, isStart: false);
        }

        /// <summary>
        /// Aplica o rótulo de máscara ao lado editado e reserva o mínimo de 5% ao outro lado.
        /// Quando sobra menos de 5% (máscaras somando mais de 95%), o lado oposto é reduzido e
        /// o texto do ajuste é guardado em LastCurtainAdjustmentText.
        /// </summary>
        private void SetCurtainMask(string? optionText, bool isStart)
        {
            if (!TryParsePercent(optionText, out var pct)) return;
            // The chosen value is clamped to 10–95% first, so "5%" becomes 0.10. The other side is
            // the one that may move.
            var frac = Math.Clamp(pct, 10, 95) / 100.0;
            double other = isStart ? Settings.FocusCurtainMaskEnd : Settings.FocusCurtainMaskStart;
            const double minVisible = 0.05;
            const double maxSum = 1.0 - minVisible;
            // Cleared on every call, so it only ever describes the adjustment made by the latest
            // edit.
            LastCurtainAdjustmentText = string.Empty;
            // Example: start "70%" with end at 0.30 totals 1.00, which is above 0.95. End then
            // becomes max(0.10, 0.25) = 0.25, rounded to 5%, and the text reports 25.
            if (frac + other > maxSum)
            {
                var adjusted = Math.Max(0.1, maxSum - frac);
                adjusted = Math.Round(adjusted * 100.0 / 5.0) * 5.0 / 100.0;
                // When the 10% floor still leaves too little room, the edited side gives way.
                // Start "95%" with end 0.30 sets end to 0.10 and start to 0.85.
                if (frac + adjusted > maxSum) frac = Math.Round((maxSum - adjusted) * 100.0 / 5.0) * 5.0 / 100.0;
                if (isStart) Settings.FocusCurtainMaskEnd = adjusted;
                else Settings.FocusCurtainMaskStart = adjusted;
                var shown = (int)Math.Round(adjusted * 100.0);
                LastCurtainAdjustmentText = isStart
                    ? $"Máscara de fundo ou direita ajustada para {shown} por cento"
                    : $"Máscara de topo ou esquerda ajustada para {shown} por cento";
            }
            if (isStart) Settings.FocusCurtainMaskStart = frac;
            else Settings.FocusCurtainMaskEnd = frac;
            // Both labels are re-announced because either side may have changed.
            OnPropertyChanged(nameof(FocusCurtainMaskStartOption));
            OnPropertyChanged(nameof(FocusCurtainMaskEndOption));
            CheckIfDirty();
        }

        /// <summary>Intensidade da máscara ("70%" ⇒ opacidade 0,70).</summary>
        public string FocusCurtainOpacityOption
        {
            get
            {
                // Rounds to the nearest 10% and clamps to 10–100, so 0.73 reads "70%" and 0.04
                // reads "10%".
                int pct = (int)(Math.Round(Settings.FocusCurtainOpacity * 100.0 / 10.0) * 10);
                return $"{Math.Clamp(pct, 10, 100)}%";
            }
            set
            {
                if (!TryParsePercent(value, out var pct)) return;
                // "70%" stores 0.70. Values outside 10–100 are clamped, and differences of 0.001
                // or less are ignored.
                var op = Math.Clamp(pct, 10, 100) / 100.0;
                if (Math.Abs(Settings.FocusCurtainOpacity - op) > 0.001)
                {
                    Settings.FocusCurtainOpacity = op;
                    OnPropertyChanged(nameof(FocusCurtainOpacityOption));
                    CheckIfDirty();
                }
            }
        }

        #endregion Focus curtain (percentage pickers)

        public bool IsBlockModeEnabled
        {
            get => Settings.IsBlockModeEnabled;
            set
            {
                if (Settings.IsBlockModeEnabled != value)
                {
                    Settings.IsBlockModeEnabled = value;
                    OnPropertyChanged(nameof(IsBlockModeEnabled));
                    CheckIfDirty();
                }
            }
        }

        public bool IsWordHighlightEnabled
        {
            get => Settings.IsWordHighlightEnabled;
            set
            {
                if (Settings.IsWordHighlightEnabled != value)
                {
                    Settings.IsWordHighlightEnabled = value;
                    OnPropertyChanged(nameof(IsWordHighlightEnabled));
                    // The preview colours depend on this flag, so they are re-announced together
                    // with it.
                    OnPropertyChanged(nameof(PreviewHighlightBG));
                    OnPropertyChanged(nameof(PreviewHighlightFG));
                    CheckIfDirty();
                }
            }
        }

        /// <summary>
        /// Unsnapped view of the same Settings.WordsPerLine that SelectedWordsPerLine reads; each
        /// setter announces only its own name.
        /// </summary>
        public int WordsPerLine
        {
            get => Settings.WordsPerLine;
            set
            {
                if (Settings.WordsPerLine != value)
                {
                    Settings.WordsPerLine = value;
                    OnPropertyChanged(nameof(WordsPerLine));
                    CheckIfDirty();
                }
            }
        }

        /// <summary>
        /// Unsnapped view of Settings.LinesPerBlock, shared with SelectedLinesPerBlock.
        /// </summary>
        public int LinesPerBlock
        {
            get => Settings.LinesPerBlock;
            set
            {
                if (Settings.LinesPerBlock != value)
                {
                    Settings.LinesPerBlock = value;
                    OnPropertyChanged(nameof(LinesPerBlock));
                    CheckIfDirty();
                }
            }
        }

        public bool IsSyllabicReadingEnabled
        {
            get => Settings.IsSyllabicReadingEnabled;
            set
            {
                if (Settings.IsSyllabicReadingEnabled != value)
                {
                    Settings.IsSyllabicReadingEnabled = value;
                    OnPropertyChanged(nameof(IsSyllabicReadingEnabled));
                    CheckIfDirty();
                }
            }
        }

        public double SyllableDelay
        {
            get => Settings.SyllableDelay;
            set
            {
                // Exact comparison. A change also re-announces the label picker, which rounds this
                // value to the nearest option.
                if (Settings.SyllableDelay != value)
                {
                    Settings.SyllableDelay = value;
                    OnPropertyChanged(nameof(SyllableDelay));
                    OnPropertyChanged(nameof(SelectedSyllableDelay));
                    CheckIfDirty();
                }
            }
        }

        public int MinSyllablesForSplit
        {
            get => Settings.MinSyllablesForSplit;
            set
            {
                // Also re-announces the complexity label derived from this count.
                if (Settings.MinSyllablesForSplit != value)
                {
                    Settings.MinSyllablesForSplit = value;
                    OnPropertyChanged(nameof(MinSyllablesForSplit));
                    OnPropertyChanged(nameof(SelectedSyllableComplexity));
                    CheckIfDirty();
                }
            }
        }

        public bool IsWordDelayEnabled
        {
            get => Settings.IsWordDelayEnabled;
            set
            {
                if (Settings.IsWordDelayEnabled != value)
                {
                    Settings.IsWordDelayEnabled = value;
                    OnPropertyChanged(nameof(IsWordDelayEnabled));
                    CheckIfDirty();
                }
            }
        }

        public double WordDelay
        {
            get => Settings.WordDelay;
            set
            {
                if (Settings.WordDelay != value)
                {
                    Settings.WordDelay = value;
                    OnPropertyChanged(nameof(WordDelay));
                    OnPropertyChanged(nameof(SelectedWordDelay));
                    CheckIfDirty();
                }
            }
        }

        public bool IsSentenceDelayEnabled
        {
            get => Settings.IsSentenceDelayEnabled;
            set
            {
                if (Settings.IsSentenceDelayEnabled != value)
                {
                    Settings.IsSentenceDelayEnabled = value;
                    OnPropertyChanged(nameof(IsSentenceDelayEnabled));
                    CheckIfDirty();
                }
            }
        }

        /// <summary>
        /// Exposes the stored AutoStartTtsAfterScan field, which StartCreateProfileWithDetailsAsync
        /// switches on for new drafts.
        /// </summary>
        public bool IsAutoStartTtsEnabled
        {
            get => Settings.AutoStartTtsAfterScan;
            set
            {
                if (Settings.AutoStartTtsAfterScan != value)
                {
                    Settings.AutoStartTtsAfterScan = value;
                    OnPropertyChanged(nameof(IsAutoStartTtsEnabled));
                    CheckIfDirty();
                }
            }
        }

        public double SentenceDelay
        {
            get => Settings.SentenceDelay;
            set
            {
                if (Settings.SentenceDelay != value)
                {
                    Settings.SentenceDelay = value;
                    OnPropertyChanged(nameof(SentenceDelay));
                    OnPropertyChanged(nameof(SelectedSentenceDelay));
                    CheckIfDirty();
                }
            }
        }

        /// <summary>Pickers expose human-readable options; round-trip them back to engine numeric values.</summary>
        private static readonly (string Label, int Value)[] _syllableComplexityMap = new[]
        {
            ("2 ou mais sílabas", 2),
            ("3 ou mais sílabas", 3),
            ("4 ou mais sílabas", 4),
            ("5 ou mais sílabas", 5)
        };
        /// <summary>
        /// Labels must match AvailableSyllableDelayOptions character for character, because the
        /// setter looks them up by exact string.
        /// </summary>
        private static readonly (string Label, double Value)[] _syllableDelayMap = new[]
        {
            ("0,1 segundo", 0.1),
            ("0,2 segundo", 0.2),
            ("0,3 segundo", 0.3)
        };
        /// <summary>
        /// Labels must stay identical to AvailableWordDelayOptions for the same exact-string
        /// lookup.
        /// </summary>
        private static readonly (string Label, double Value)[] _wordDelayMap = new[]
        {
            ("1 segundo", 1.0),
            ("2 segundos", 2.0),
            ("3 segundos", 3.0)
        };
        private static readonly (string Label, double Value)[] _sentenceDelayMap = new[]
        {
            ("1 segundo", 1.0),
            ("2 segundos", 2.0),
            ("3 segundos", 3.0)
        };

        public string SelectedSyllableComplexity
        {
            get
            {
                var v = Settings.MinSyllablesForSplit;
                var match = _syllableComplexityMap.FirstOrDefault(o => o.Value == v);
                // FirstOrDefault on a tuple array returns (null, 0) when nothing matches, so a
                // null Label means no exact hit. The nearest entry is then used: 7 shows "5 ou
                // mais sílabas" and 1 shows "2 ou mais sílabas".
                if (match.Label != null) return match.Label;
                return _syllableComplexityMap.OrderBy(o => Math.Abs(o.Value - v)).First().Label;
            }
            set
            {
                // Null and unknown labels are ignored. A match goes through MinSyllablesForSplit,
                // so it is notified and checked.
                if (value == null) return;
                var match = _syllableComplexityMap.FirstOrDefault(o => o.Label == value);
                if (match.Label != null) MinSyllablesForSplit = match.Value;
            }
        }

        public string SelectedSyllableDelay
        {
            get
            {
                var v = Settings.SyllableDelay;
                // Always picks the nearest entry, so any stored delay gets a label.
                return _syllableDelayMap.OrderBy(o => Math.Abs(o.Value - v)).First().Label;
            }
            set
            {
                if (value == null) return;
                var match = _syllableDelayMap.FirstOrDefault(o => o.Label == value);
                if (match.Label != null) SyllableDelay = match.Value;
            }
        }

        public string SelectedWordDelay
        {
            get
            {
                var v = Settings.WordDelay;
                // For example, 1.5 is equally close to 1 and 2 and shows "1 segundo", the first in
                // the map; 5 shows "3 segundos".
                return _wordDelayMap.OrderBy(o => Math.Abs(o.Value - v)).First().Label;
            }
            set
            {
                if (value == null) return;
                var match = _wordDelayMap.FirstOrDefault(o => o.Label == value);
                // Goes through WordDelay, so the raw value, the label and the dirty state update
                // together.
                if (match.Label != null) WordDelay = match.Value;
            }
        }

        public string SelectedSentenceDelay
        {
            get
            {
                var v = Settings.SentenceDelay;
                // Same nearest-label rule as the word delay.
                return _sentenceDelayMap.OrderBy(o => Math.Abs(o.Value - v)).First().Label;
            }
            set
            {
                if (value == null) return;
                var match = _sentenceDelayMap.FirstOrDefault(o => o.Label == value);
                if (match.Label != null) SentenceDelay = match.Value;
            }
        }

        public NavigationUnit NavigationUnit
        {
            get => Settings.NavigationUnit;
            set
            {
                if (Settings.NavigationUnit != value)
                {
                    Settings.NavigationUnit = value;
                    OnPropertyChanged(nameof(NavigationUnit));
                    CheckIfDirty();
                }
            }
        }

        /// <summary>
        /// IsManualVisualSpeedEnabled is the negation of this flag, so both are re-announced on a
        /// change.
        /// </summary>
        public bool IsVisualSpeedSyncedWithVoice
        {
            get => Settings.IsVisualSpeedSyncedWithVoice;
            set
            {
                if (Settings.IsVisualSpeedSyncedWithVoice != value)
                {
                    Settings.IsVisualSpeedSyncedWithVoice = value;
                    OnPropertyChanged(nameof(IsVisualSpeedSyncedWithVoice));
                    OnPropertyChanged(nameof(IsManualVisualSpeedEnabled));
                    CheckIfDirty();
                }
            }
        }

        public bool IsManualVisualSpeedEnabled
        {
            get => !IsVisualSpeedSyncedWithVoice;
            set => IsVisualSpeedSyncedWithVoice = !value;
        }

        public double ManualVisualSpeed
        {
            get => Settings.ManualVisualSpeed;
            set
            {
                // Changes of 0.01 or less are ignored.
                if (Math.Abs(Settings.ManualVisualSpeed - value) > 0.01)
                {
                    Settings.ManualVisualSpeed = value;
                    OnPropertyChanged(nameof(ManualVisualSpeed));
                    CheckIfDirty();
                }
            }
        }

        public BrailleLanguage BrailleLanguage
        {
            get => Settings.BrailleLanguage;
            set
            {
                if (Settings.BrailleLanguage != value)
                {
                    Settings.BrailleLanguage = value;
                    OnPropertyChanged(nameof(BrailleLanguage));
                    CheckIfDirty();
                }
            }
        }

        public BrailleDotMode BrailleDotMode
        {
            get => Settings.BrailleDotMode;
            set
            {
                if (Settings.BrailleDotMode != value)
                {
                    Settings.BrailleDotMode = value;
                    OnPropertyChanged(nameof(BrailleDotMode));
                    CheckIfDirty();
                }
            }
        }

        public string AppVersion => "3.0.0";

        /// <summary>
        /// Computed on every read by the licensing service.
        /// </summary>
        public string SerialNumber => _licensingService.GetHardwareHash();

        public string IaPlan => "Premium";
        public string SupportEmail => "suporte@renvivia.example";
        public string SupportPhone => "0800 123 4567";

        [RelayCommand]
        public async Task ChangeProfileAsync(UserProfile? p)
        {
            // A null profile is ignored. The profile's audio flag goes to the TTS service before
            // the reload, because LoadSettingsAsync does not push it.
            if (p == null) return;
            await _profileService.SetActiveProfileAsync(p);
            _ttsService.IsAudioEnabled = p.IsAudioEnabled;
            // Reload to sync controls
            await LoadSettingsAsync();
        }

        [RelayCommand]
        private void SelectContrastToEdit(string i)
        {
            // Non-numeric text is ignored. Otherwise EditingContrastIndex moves the handler and
            // refreshes the colours.
            if (int.TryParse(i, out var idx))
            {
                EditingContrastIndex = idx;
            }
        }

        /// <summary>
        /// Without a baseline nothing is dirty and the label stays "GUARDAR". Otherwise Settings is
        /// compared with the baseline through IsEqualTo. An edited factory preset switches the
        /// label to "SALVAR COMO NOVO" and marks its name, so a preset "Base" shows "BASE
        /// (ALTERADO)". A custom profile keeps "GUARDAR" and its plain name.
        /// </summary>
        private void CheckIfDirty()
        {
            if (_originalProfileSnapshot == null)
            {
                IsDirtyFromPreset = false;
                SaveActionLabel = "GUARDAR";
                return;
            }

            var isSame = Settings.IsEqualTo(_originalProfileSnapshot);

            IsDirtyFromPreset = !isSame;

            if (_originalProfileSnapshot.IsFactoryPreset && IsDirtyFromPreset)
            {
                SaveActionLabel = "SALVAR COMO NOVO";
                ActiveProfileName = _originalProfileSnapshot.Name.ToUpper() + " (ALTERADO)";
            }
            else
            {
                SaveActionLabel = "GUARDAR";
                ActiveProfileName = _originalProfileSnapshot.Name.ToUpper();
            }
        }

        /// <summary>
        /// Re-entry guard: UpdateFilteredColors may set preset colours, which raises
        /// OnContrastProfileChanged and would otherwise call it again.
        /// </summary>
        private bool _isUpdatingFilteredColors = false;

        /// <summary>
        /// Enforces two pairs: text against background, and highlight text against highlight
        /// outline. A clash is fixed by replacing the text-side colour, then each list is
        /// refiltered to exclude its partner. The final dirty check counts such automatic fixes as
        /// edits.
        /// </summary>
        private void UpdateFilteredColors()
        {
            if (SelectedContrastProfile == null) return;
            if (_isUpdatingFilteredColors) return;

            _isUpdatingFilteredColors = true;

            try
            {
                // Se a cor do texto for igual à do fundo, escolhe uma cor distinta.
                if (SameColor(SelectedContrastProfile.TextColor, SelectedContrastProfile.BackgroundColor))
                {
                    // Black text on a black background becomes "#FFFFFF". Any other background
                    // clash gets black text.
                    SelectedContrastProfile.TextColor = FirstColorDifferentFrom(SelectedContrastProfile.BackgroundColor);
                }

                if (SameColor(SelectedContrastProfile.HighlightTextColor, SelectedContrastProfile.HighlightOutlineColor))
                {
                    SelectedContrastProfile.HighlightTextColor = FirstColorDifferentFrom(SelectedContrastProfile.HighlightOutlineColor);
                }

                var bg = SelectedContrastProfile.BackgroundColor;
                var text = SelectedContrastProfile.TextColor;

                var outline = SelectedContrastProfile.HighlightOutlineColor;
                var hText = SelectedContrastProfile.HighlightTextColor;

                SyncColorList(AvailableBackgroundColors, text);
                SyncColorList(AvailableTextColors, bg);
                SyncColorList(AvailableHighlightOutlineColors, hText);
                SyncColorList(AvailableHighlightTextColors, outline);

                CheckIfDirty();
            }
            finally
            {
                _isUpdatingFilteredColors = false;
            }
        }

        /// <summary>
        /// Edits the bound collection in place instead of clearing it. It first removes entries
        /// missing from the filtered palette, then walks the filtered order, appending at the end
        /// or inserting where the item differs. Example: with the list holding the palette minus
        /// black and white now excluded, white is removed and black is inserted at position 0,
        /// giving the palette minus white in palette order.
        /// </summary>
        private void SyncColorList(ObservableCollection<string> target, string excluded)
        {
            var filtered = PaletteColors.Where(c => !SameColor(c, excluded)).ToList();

            for (var i = target.Count - 1; i >= 0; i--)
            {
                if (!filtered.Any(w => SameColor(w, target[i])))
                    target.RemoveAt(i);
            }

            for (var i = 0; i < filtered.Count; i++)
            {
                if (i >= target.Count)
                {
                    target.Add(filtered[i]);
                    continue;
                }

                if (!SameColor(target[i], filtered[i]))
                    target.Insert(i, filtered[i]);
            }
        }

        private static bool SameColor(string a, string b)
        {
            // Ignores case, and a null or empty value never equals anything, so two empty colours
            // do not count as a clash.
            return !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Prefers black, and returns white when the colour to avoid is black.
        /// </summary>
        private string FirstColorDifferentFrom(string other)
        {
            if (!SameColor("#000000", other)) return "#000000";
            if (!SameColor("#FFFFFF", other)) return "#FFFFFF";
            return PaletteColors.FirstOrDefault(c => !SameColor(c, other)) ?? "#000000";
        }
    }
}
