/*
 * Code-behind for a settings page that binds to a SettingsViewModel and adds layout fitting,
 * spoken feedback and accessibility handling on top of the XAML. The constructor gets its
 * services, inflates the XAML and builds a map from controls to resource keys, then hooks Loaded
 * and SizeChanged so the profile name, sidebar labels and wizard buttons follow the page size.
 * Focus and curtain-combo changes become speech through WindowsTtsService, gated by two
 * suppression flags that OnNavigatedTo keeps set until the deferred settings load finishes.
 * View-model property changes drive the delete-profile modal, and sidebar buttons scroll to
 * sections and are repainted when the App theme changes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI;
using Windows.UI;
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using ZendeRio.Infrastructure.Services;
using Microsoft.Windows.ApplicationModel.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;

using System.ComponentModel;
using System.Collections.Generic;

namespace ZendeRio.Views;

public sealed partial class SettingsHubView : Page
{
    /// <summary>
    /// Resolved from the App service container in the constructor and used as the page DataContext.
    /// </summary>
    public SettingsViewModel ViewModel { get; }
    private readonly WindowsTtsService _ttsService;
    private readonly IAccessibilityService _accessibility;
    private readonly ResourceLoader _resourceLoader;
    /// <summary>
    /// Maps each registered control to the resource key of its spoken description. It is filled
    /// once by RegisterTtsControls and read in two places: the constructor turns the strings into
    /// automation names, and OnControlGotFocus speaks them. Controls missing from this map are
    /// never spoken on focus.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<FrameworkElement, string> _ttsKeys = new();
    /// <summary>
    /// Incremented on every handled focus event; a focus handler speaks only if its token is still
    /// the latest after its delay, so quick tabbing speaks just the last control.
    /// </summary>
    private int _focusTtsToken = 0;
    /// <summary>
    /// Starts true so focus events raised during construction and loading make no speech;
    /// OnNavigatedTo sets it again and clears it only after loading.
    /// </summary>
    private bool _suppressFocusTts = true;
    /// <summary>
    /// Blocks AppThemeCombo from applying a theme while LoadSettingsAsync fills the combo, so
    /// loading a saved selection does not re-apply it.
    /// </summary>
    private bool _suppressThemeApply = true;

    public SettingsHubView()
    {
        var viewCtorSw = ZendeRio.Core.Diagnostics.PerfLog.BeginSection("SettingsHubView ctor");

        ZendeRio.Core.Diagnostics.PerfLog.Mark("App.GetService<SettingsViewModel>() start", viewCtorSw);
        ViewModel = App.GetService<SettingsViewModel>();
        ZendeRio.Core.Diagnostics.PerfLog.Mark("App.GetService<SettingsViewModel>() done", viewCtorSw);

        // The DataContext is set before InitializeComponent so bindings in the XAML resolve
        // against the view model as the elements are created.
        this.DataContext = ViewModel;
        _ttsService = App.GetService<WindowsTtsService>();
        _accessibility = App.GetService<IAccessibilityService>();
        _resourceLoader = new ResourceLoader();

        ZendeRio.Core.Diagnostics.PerfLog.Mark("about to InitializeComponent (XAML inflate)", viewCtorSw);
        this.InitializeComponent();
        ZendeRio.Core.Diagnostics.PerfLog.Mark("InitializeComponent done", viewCtorSw);

        // These helpers reference named XAML elements, which are only assigned by
        // InitializeComponent, so they must run after it.
        SetupNumberBox();
        ZendeRio.Core.Diagnostics.PerfLog.Mark("SetupNumberBox done", viewCtorSw);
        RegisterTtsControls();
        ZendeRio.Core.Diagnostics.PerfLog.Mark("RegisterTtsControls done", viewCtorSw);
        LocalizeButtonTooltips();
        // Each registered control also gets its TTS string as its automation name, but only where
        // the XAML left the name empty, so explicit names are kept. Keys that resolve to an empty
        // string are skipped.
        foreach (var kv in _ttsKeys)
        {
            var s = _resourceLoader.GetString(kv.Value);
            if (!string.IsNullOrEmpty(s) && string.IsNullOrEmpty(AutomationProperties.GetName(kv.Key)))
            {
                AutomationProperties.SetName(kv.Key, s);
            }
        }

        Loaded += (s, e) =>
{
    ZendeRio.Core.Diagnostics.PerfLog.Log("SettingsHubView.Loaded fired (visual tree ready)");
};

// The fitting methods rely on ActualWidth and ActualHeight, which are zero before layout, so they
// run on Loaded and again on every SizeChanged.
Loaded += (s, e) =>
{
    FitProfileNameToAvailableSpace();
    UpdateSidebarFontSize();
    UpdateWizardButtonSizes();
};
        SizeChanged += (s, e) =>
        {
            FitProfileNameToAvailableSpace();
            UpdateSidebarFontSize();
            UpdateWizardButtonSizes();
        };
        ((INotifyPropertyChanged)ViewModel).PropertyChanged += ViewModel_PropertyChanged;
        // Restores the highlight of the last active sidebar button when the page loads again; on
        // the first load BtnNavAudio is highlighted.
        Loaded += (s, e) => UpdateSidebarVisual(_activeSidebarBtn ?? BtnNavAudio);

        // Subscribing on Loaded and removing on Unloaded means the static App event only calls
        // this page while it is in the visual tree.
        Loaded += (s, e) => App.ThemeChanged += OnThemeChangedSidebar;
        Unloaded += (s, e) => App.ThemeChanged -= OnThemeChangedSidebar;

        ZendeRio.Core.Diagnostics.PerfLog.EndSection("SettingsHubView ctor", viewCtorSw);
    }

    /// <summary>
    /// Holds the delete message while the modal opens; the next spoken focus event puts it in front
    /// of the control's text and clears it.
    /// </summary>
    private string? _pendingModalTtsPrefix;

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SettingsViewModel.ActiveProfileName))
        {
            FitProfileNameToAvailableSpace();
        }

        if (e.PropertyName == nameof(SettingsViewModel.CurrentWizardStep))
        {
            // Queued at low priority so the scroll reset runs after the new step's content is laid
            // out; the final true turns off the scroll animation.
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                WizardScrollViewer?.ChangeView(null, 0, null, true);
            });
        }
        
        if (e.PropertyName == nameof(SettingsViewModel.IsDeleteProfileModalVisible))
        {
            // Hides the header and main content from automation while the modal is open so screen
            // readers stay inside it.
            UpdateDeleteModalBackgroundAccessibility(ViewModel.IsDeleteProfileModalVisible);
            
            if (ViewModel.IsDeleteProfileModalVisible)
            {
                // Set before Cancel gets focus so that focus event speaks the message together
                // with the Cancel label, even though programmatic focus is normally not spoken.
                _pendingModalTtsPrefix = ViewModel.DeleteProfileMessage;
                AutomationProperties.SetName(ModalDeleteProfile, $"Excluir perfil. {ViewModel.DeleteProfileMessage}");

                // Deferred to the dispatcher so focus is requested after the visibility change has
                // gone through the tree.
                DispatcherQueue.TryEnqueue(() =>
                {
                    BtnDeleteProfileCancel.Focus(FocusState.Programmatic);
                });
            }
        }
    }

    /// <summary>
    /// Shows the active profile name in upper case, without any parenthesized suffix, cut to the
    /// header space. Example: "Work (default)" has '(' at index 5, gives "Work", shown as "WORK". A
    /// '(' at index 0 keeps the whole string.
    /// </summary>
    private void FitProfileNameToAvailableSpace()
    {
        if (ProfileNameText == null || SettingsHeaderGrid == null || SettingsHeaderTitlePanel == null || SettingsHeaderProfileGroup == null)
        {
            return;
        }

        var fullName = ViewModel?.ActiveProfileName ?? string.Empty;
        var parenIdx = fullName.IndexOf('(');
        var nameOnly = parenIdx > 0 ? fullName.Substring(0, parenIdx).Trim() : fullName;
        var upper = nameOnly.ToUpperInvariant();

        // The automation name always carries the full, uncut name and is set before the width
        // checks, so it is right even before layout.
        AutomationProperties.SetName(ProfileNameText, fullName);

        // Zero width means layout has not run yet; the Loaded and SizeChanged handlers call this
        // again later.
        if (SettingsHeaderProfileGroup.ActualWidth <= 0)
        {
            return;
        }

        if (upper.Length == 0)
        {
            ProfileNameText.Text = upper;
            return;
        }

        // Example: grid 800, title panel 300 gives available 500; group 260 with text 200 gives
        // other elements 60; maxWidth is 500 - 24 - 60 = 416.
        var available = SettingsHeaderGrid.ActualWidth - SettingsHeaderTitlePanel.ActualWidth;
        var otherElementsWidth = Math.Max(0, SettingsHeaderProfileGroup.ActualWidth - ProfileNameText.ActualWidth);
        var maxWidth = available - ProfileNameGap - otherElementsWidth;

        var fontFamily = ProfileNameText.FontFamily;
        var fontWeight = ProfileNameText.FontWeight;
        var fontSize   = ProfileNameText.FontSize;

        // With no room at all the first ProfileNameMinChars (2) letters are still shown.
        if (maxWidth <= 0)
        {
            ProfileNameText.Text = upper.Substring(0, Math.Min(ProfileNameMinChars, upper.Length));
            return;
        }

        if (MeasureTextWidth(upper, fontSize, fontFamily, fontWeight) <= maxWidth)
        {
            ProfileNameText.Text = upper;
            return;
        }

        // Drops one character at a time and measures each prefix, stopping at two characters even
        // if that is still too wide; each step builds a new probe TextBlock.
        int fitLen = upper.Length;
        while (fitLen > ProfileNameMinChars && MeasureTextWidth(upper.Substring(0, fitLen), fontSize, fontFamily, fontWeight) > maxWidth)
        {
            fitLen--;
        }

        ProfileNameText.Text = upper.Substring(0, fitLen);
    }

    /// <summary>
    /// Measures text in a detached TextBlock with the same font settings under unbounded size,
    /// returning its desired width; the probe is never added to the tree.
    /// </summary>
    private static double MeasureTextWidth(string text, double fontSize,
        Microsoft.UI.Xaml.Media.FontFamily ff, Windows.UI.Text.FontWeight fw)
    {
        var probe = new TextBlock { Text = text, FontSize = fontSize, FontFamily = ff, FontWeight = fw };
        probe.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
        return probe.DesiredSize.Width;
    }

    /// <summary>
    /// Scales the sidebar labels linearly with page height between 720 and 900. Example: base 18
    /// gives minimum 18 × 20/22.5 = 16; a height of 810 gives t = 0.5 and a size of 17. At 720 or
    /// below it is 16, at 900 or above 18.
    /// </summary>
    private void UpdateSidebarFontSize()
    {
        if (SideLblAudio == null) return;

        double baseSize = 18.0;
        // The base comes from the AppFontSizeNormal resource when it is a positive double,
        // otherwise 18.
        if (Microsoft.UI.Xaml.Application.Current.Resources.TryGetValue("AppFontSizeNormal", out var val) && val is double dVal)
        {
            if (dVal > 0) baseSize = dVal;
        }

        double minSize = baseSize * SidebarFontMinFactor;

        double t = (this.ActualHeight - SidebarFontMinHeight) / (SidebarFontMaxHeight - SidebarFontMinHeight);
        if (t < 0) t = 0;
        if (t > 1) t = 1;

        double newFontSize = minSize + (t * (baseSize - minSize));

        SideLblAudio.FontSize = newFontSize;
        SideLblVisual.FontSize = newFontSize;
        SideLblComunicacao.FontSize = newFontSize;
        SideLblAjuda.FontSize = newFontSize;
        SideLblPerfil.FontSize = newFontSize;
    }

    /// <summary>
    /// Uses the same height factor as the sidebar font. At 900 or above: nav buttons 110, cancel
    /// 80, arrows 110 × 36/82 ≈ 48.3, save icon 110 × 30/55 = 60. At 720 or below: 80, 64, ≈ 35.1
    /// and ≈ 43.6.
    /// </summary>
    private void UpdateWizardButtonSizes()
    {
        if (BtnWizardPrev == null) return;

        double t = (this.ActualHeight - SidebarFontMinHeight) / (SidebarFontMaxHeight - SidebarFontMinHeight);
        if (t < 0) t = 0;
        if (t > 1) t = 1;

        double navSize    = WizardNavBtnMinSize    + t * (WizardNavBtnMaxSize    - WizardNavBtnMinSize);
        double cancelSize = WizardCancelBtnMinSize + t * (WizardCancelBtnMaxSize - WizardCancelBtnMinSize);
        double arrowSize  = navSize * WizardArrowIconRatio;
        double saveSize   = navSize * WizardSaveIconRatio;

        BtnWizardPrev.Width  = navSize;  BtnWizardPrev.Height  = navSize;
        BtnWizardNext.Width  = navSize;  BtnWizardNext.Height  = navSize;
        BtnWizardFinish.Width = navSize; BtnWizardFinish.Height = navSize;
        BtnWizardCancel.Width  = cancelSize;
        BtnWizardCancel.Height = cancelSize;

        if (ImgWizPrev != null)   { ImgWizPrev.Width   = arrowSize; ImgWizPrev.Height   = arrowSize; }
        if (ImgWizNext != null)   { ImgWizNext.Width   = arrowSize; ImgWizNext.Height   = arrowSize; }
        if (ImgWizFinish != null) { ImgWizFinish.Width = saveSize;  ImgWizFinish.Height = saveSize;  }
    }

    /// <summary>
    /// Tooltips come from resource strings; the five cycle-slot buttons share one key, as do the
    /// five contrast edit buttons.
    /// </summary>
    private void LocalizeButtonTooltips()
    {
        SetLocalizedToolTip(BtnUserProfile, "Settings_Btn_UserProfile_Tooltip");
        SetLocalizedToolTip(BtnCloseApp,    "Settings_Btn_CloseApp_Tooltip");
        SetLocalizedToolTip(BtnNavAudio,         "Settings_Btn_NavAudio_Tooltip");
        SetLocalizedToolTip(BtnNavVisual,        "Settings_Btn_NavVisual_Tooltip");
        SetLocalizedToolTip(BtnNavComunicacao,   "Settings_Btn_NavComunicacao_Tooltip");
        SetLocalizedToolTip(BtnNavAjuda,         "Settings_Btn_NavAjuda_Tooltip");
        SetLocalizedToolTip(BtnNavPerfil,        "Settings_Btn_NavPerfil_Tooltip");
        SetLocalizedToolTip(CycleSlot0Btn,       "Settings_Btn_CustomizeContrast_Tooltip");
        SetLocalizedToolTip(CycleSlot1Btn,       "Settings_Btn_CustomizeContrast_Tooltip");
        SetLocalizedToolTip(CycleSlot2Btn,       "Settings_Btn_CustomizeContrast_Tooltip");
        SetLocalizedToolTip(CycleSlot3Btn,       "Settings_Btn_CustomizeContrast_Tooltip");
        SetLocalizedToolTip(CycleSlot4Btn,       "Settings_Btn_CustomizeContrast_Tooltip");
        SetLocalizedToolTip(ContrastEditBtn0,    "Settings_Btn_ContrastEdit_Tooltip");
        SetLocalizedToolTip(ContrastEditBtn1,    "Settings_Btn_ContrastEdit_Tooltip");
        SetLocalizedToolTip(ContrastEditBtn2,    "Settings_Btn_ContrastEdit_Tooltip");
        SetLocalizedToolTip(ContrastEditBtn3,    "Settings_Btn_ContrastEdit_Tooltip");
        SetLocalizedToolTip(ContrastEditBtn4,    "Settings_Btn_ContrastEdit_Tooltip");
        SetLocalizedToolTip(BrowsePathButton,    "Settings_Btn_BrowsePath_Tooltip");
        SetLocalizedToolTip(BtnChangeSavePath,   "Settings_Btn_ChangeSavePath_Tooltip");
        SetLocalizedToolTip(BtnHelpManual,       "Settings_Btn_HelpManual_Tooltip");
        SetLocalizedToolTip(BtnHelpShortcuts,    "Settings_Btn_HelpShortcuts_Tooltip");
        SetLocalizedToolTip(BtnHelpLogs,         "Settings_Btn_HelpLogs_Tooltip");
        SetLocalizedToolTip(BtnHelpWebsite,      "Settings_Btn_HelpWebsite_Tooltip");
        SetLocalizedToolTip(BtnDownloadLogs,     "Settings_Btn_DownloadLogs_Tooltip");
        SetLocalizedToolTip(BtnProfileCreate,    "Settings_Btn_ProfileCreate_Tooltip");
        SetLocalizedToolTip(BtnProfileEdit,      "Settings_Btn_ProfileEdit_Tooltip");
        SetLocalizedToolTip(BtnProfileDelete,    "Settings_Btn_ProfileDelete_Tooltip");
        SetLocalizedToolTip(BtnWizardCancel,     "Settings_Btn_WizardCancel_Tooltip");
        SetLocalizedToolTip(BtnWizardPrev,       "Settings_Btn_WizardPrev_Tooltip");
        SetLocalizedToolTip(BtnWizardNext,       "Settings_Btn_WizardNext_Tooltip");
        SetLocalizedToolTip(BtnWizardFinish,     "Settings_Btn_WizardFinish_Tooltip");
        SetLocalizedToolTip(BtnGoBack,           "Settings_Btn_GoBack_Tooltip");
    }

    private void SetLocalizedToolTip(DependencyObject btn, string key)
    {
        ToolTipService.SetToolTip(btn, _resourceLoader.GetString(key));
    }

    /// <summary>
    /// Entries are set by indexer, so registering a control twice keeps the last key. Only controls
    /// listed here can be spoken by OnControlGotFocus or get their automation name from the
    /// constructor loop.
    /// </summary>
    void RegisterTtsControls()
    {
        // Sidebar navigation
        _ttsKeys[BtnNavAudio]         = "Settings_Nav_Audio_TTS";
        _ttsKeys[BtnNavVisual]        = "Settings_Nav_Visual_TTS";
        _ttsKeys[BtnNavComunicacao]   = "Settings_Nav_Comunicacao_TTS";
        _ttsKeys[BtnNavAjuda]         = "Settings_Nav_Ajuda_TTS";
        _ttsKeys[BtnNavPerfil]        = "Settings_Nav_Perfil_TTS";

        // Áudio
        _ttsKeys[MasterVoiceToggle]  = "Settings_Audio_Master_TTS";
        _ttsKeys[SpeedNumberBox]     = "Settings_Audio_Speed_TTS";
        _ttsKeys[MenuVoiceCombo]     = "Settings_Audio_MenuVoice_TTS";
        _ttsKeys[ReadingVoiceCombo]  = "Settings_Audio_ReadingVoice_TTS";
        _ttsKeys[RepetitionToggle]   = "Settings_Audio_Repetition_TTS";
        _ttsKeys[RepetitionCountBox] = "Settings_Audio_RepetitionCount_TTS";
        _ttsKeys[RadioRepetitionSentence] = "Settings_Audio_RepetitionBySentence_TTS";
        _ttsKeys[RadioRepetitionWord]     = "Settings_Audio_RepetitionByWord_TTS";
        _ttsKeys[RepetitionGuideBox] = "Settings_Audio_RepetitionGuide_TTS";
        _ttsKeys[SyllabicToggle]         = "Settings_Audio_Syllabic_TTS";
        _ttsKeys[SyllabicComplexityCombo]  = "Settings_Audio_SyllabicComplexity_TTS";
        _ttsKeys[SyllabicDelayCombo]     = "Settings_Audio_SyllabicDelay_TTS";
        _ttsKeys[WordPauseToggle]    = "Settings_Audio_WordPause_TTS";
        _ttsKeys[WordDelayCombo]     = "Settings_Audio_WordPauseDelay_TTS";
        _ttsKeys[SentencePauseToggle]= "Settings_Audio_SentencePause_TTS";
        _ttsKeys[SentenceDelayCombo] = "Settings_Audio_SentencePauseDelay_TTS";

        // Comunicação
        _ttsKeys[SavePathBox]         = "Settings_Com_SavePath_TTS";
        _ttsKeys[BrowsePathButton]    = "Settings_Com_BrowsePath_TTS";
        _ttsKeys[InkPrinterCombo]     = "Settings_Com_InkPrinter_TTS";
        _ttsKeys[BraillePrinterCombo] = "Settings_Com_BraillePrinter_TTS";
        _ttsKeys[BrailleLanguageCombo]= "Settings_Com_BrailleLanguage_TTS";
        _ttsKeys[BrailleDotsCombo]    = "Settings_Com_BrailleDots_TTS";

        // Ajuda
        _ttsKeys[BtnHelpManual]    = "Settings_Help_Manual_TTS";
        _ttsKeys[BtnHelpShortcuts] = "Settings_Help_Shortcuts_TTS";
        _ttsKeys[BtnHelpLogs]      = "Settings_Help_Logs_TTS";
        _ttsKeys[BtnHelpWebsite]   = "Settings_Help_Website_TTS";

        // Visual - Fontes
       _ttsKeys[FontTypeCombo] = "Settings_Vis_FontType_TTS";
      _ttsKeys[CustomFontCombo] = "Settings_Vis_CustomFont_TTS";
        _ttsKeys[FontSizeCombo]   = "Settings_Vis_FontSize_TTS";
        _ttsKeys[LineSpacingCombo]= "Settings_Vis_LineSpacing_TTS";

        // Visual - Cortina
        _ttsKeys[CurtainMaskStartCombo]   = "Settings_Vis_CurtainMaskStart_TTS";
        _ttsKeys[CurtainMaskEndCombo]     = "Settings_Vis_CurtainMaskEnd_TTS";
        _ttsKeys[CurtainOpacityCombo]     = "Settings_Vis_CurtainOpacity_TTS";
        _ttsKeys[BlockModeToggle]         = "Settings_Vis_BlockMode_TTS";
        _ttsKeys[WordsPerLineCombo]       = "Settings_Vis_WordsPerLine_TTS";
        _ttsKeys[LinesPerBlockCombo]      = "Settings_Vis_LinesPerBlock_TTS";
        _ttsKeys[NavigationUnitCombo]     = "Settings_Vis_NavUnit_TTS";
        _ttsKeys[SpeedSyncToggle]         = "Settings_Vis_SpeedSync_TTS";
        _ttsKeys[ManualVisualSpeedBox]    = "Settings_Vis_ManualSpeed_TTS";

        // Visual - Ciclo de contraste
        _ttsKeys[CycleSlot1Toggle] = "Settings_Vis_CycleSlot1Toggle_TTS";
        _ttsKeys[CycleSlot2Toggle] = "Settings_Vis_CycleSlot2Toggle_TTS";
        _ttsKeys[CycleSlot3Toggle] = "Settings_Vis_CycleSlot3Toggle_TTS";
        _ttsKeys[CycleSlot4Toggle] = "Settings_Vis_CycleSlot4Toggle_TTS";
        _ttsKeys[CycleSlot0Btn] = "Settings_Vis_CycleSlot0Btn_TTS";
        _ttsKeys[CycleSlot1Btn] = "Settings_Vis_CycleSlot1Btn_TTS";
        _ttsKeys[CycleSlot2Btn] = "Settings_Vis_CycleSlot2Btn_TTS";
        _ttsKeys[CycleSlot3Btn] = "Settings_Vis_CycleSlot3Btn_TTS";
        _ttsKeys[CycleSlot4Btn] = "Settings_Vis_CycleSlot4Btn_TTS";

        // Visual - Cores
        _ttsKeys[BgColorCombo]            = "Settings_Vis_BgColor_TTS";
        _ttsKeys[TextColorCombo]          = "Settings_Vis_TextColor_TTS";
        _ttsKeys[WordHighlightToggle]    = "Settings_Vis_Highlight_TTS";
        _ttsKeys[OutlineColorCombo]      = "Settings_Vis_OutlineColor_TTS";
        _ttsKeys[HighlightTextColorCombo]= "Settings_Vis_HighlightTextColor_TTS";

        // Visual - Modo
        _ttsKeys[RadioTeleprompter]    = "Settings_Vis_RadioTeleprompter_TTS";
        _ttsKeys[RadioLineReading]     = "Settings_Vis_RadioLineReading_TTS";
        _ttsKeys[FocusCurtainEnableToggle] = "Settings_Vis_CurtainEnable_TTS";
        _ttsKeys[GuideLineEnableToggle]    = "Settings_Vis_GuideLineEnable_TTS";
        _ttsKeys[GuideLineThicknessBox]    = "Settings_Vis_GuideLineThickness_TTS";
        _ttsKeys[GuideLinePositionCombo]   = "Settings_Vis_GuideLinePosition_TTS";
        _ttsKeys[GuideLineColorCombo]      = "Settings_Vis_GuideLineColor_TTS";

        // Visual - Painel menor
        _ttsKeys[MenuFontSizeCombo] = "Settings_Vis_MenuFontSize_TTS";
        _ttsKeys[AppThemeCombo]     = "Settings_Vis_AppTheme_TTS";

        // Perfil
        _ttsKeys[BtnProfileCreate] = "Settings_Profile_Create_TTS";
        _ttsKeys[BtnProfileEdit]   = "Settings_Profile_Edit_TTS";
        _ttsKeys[BtnProfileDelete] = "Settings_Profile_Delete_TTS";
        _ttsKeys[BtnDeleteProfileCancel]  = "Settings_DeleteProfile_Cancel_TTS";
        _ttsKeys[BtnDeleteProfileConfirm] = "Settings_DeleteProfile_Confirm_TTS";

        // Rodapé
        _ttsKeys[BtnGoBack] = "Settings_Btn_GoBack_TTS";
        _ttsKeys[BtnSave]   = "Settings_Btn_Save_TTS";
    }

    /// <summary>
    /// The selected item must be a string tag; changes are ignored while loading is suppressed, so
    /// only later user choices call UpdateThemeResources.
    /// </summary>
    private void AppThemeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not ComboBox cb) return;

        var tag = cb.SelectedItem as string;
        if (tag == null) return;

        if (_suppressThemeApply) return;

        App.UpdateThemeResources(tag);
    }

    /// <summary>
    /// Speaks the new curtain value only after loading, with no screen reader active, and only
    /// while focus is inside this combo, so changes made by the view model stay silent.
    /// </summary>
    private async void OnCurtainComboChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_suppressFocusTts) return;
        if (_accessibility.IsScreenReaderActive) return;
        if (sender is not ComboBox cb) return;

        if (!ContainsFocus(cb)) return;

        var newValue = cb.SelectedItem as string;
        if (newValue == null) return;

        // The adjustment text is read and then cleared so it is spoken once. Example: value "40"
        // with context "C" is spoken as "40. C".
        var adjustmentContext = ViewModel.LastCurtainAdjustmentText;
        ViewModel.LastCurtainAdjustmentText = string.Empty;

        var ttsText = string.IsNullOrEmpty(adjustmentContext)
            ? newValue
            : $"{newValue}. {adjustmentContext}";

        await _ttsService.SpeakAsync(ttsText);
    }

    /// <summary>
    /// Walks from the focused element up through its visual parents and returns true if root is on
    /// that path. Any exception is treated as not focused.
    /// </summary>
    private bool ContainsFocus(DependencyObject? root)
    {
        try
        {
            var focused = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(this.XamlRoot) as DependencyObject;
            for (var node = focused; node != null; node = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(node))
            {
                if (node == root) return true;
            }
        }
        catch { }
        return false;
    }

    private async void OnControlGotFocus(object sender, RoutedEventArgs e)
    {
        if (_suppressFocusTts) return;
        if (sender is not FrameworkElement fe) return;
        if (!_ttsKeys.TryGetValue(fe, out var key)) return;
        if (_accessibility.IsScreenReaderActive) return;

        bool hasModalPrefix = !string.IsNullOrEmpty(_pendingModalTtsPrefix);

        // Programmatic focus is not spoken unless a modal prefix is waiting.
        if (!hasModalPrefix && !IsKeyboardOrPointerFocused()) return;

        // Debounce of 60 ms: if focus moves from A (token 1) to B (token 2) within the delay, A
        // then reads 2, which does not match, so only B is spoken.
        var myToken = System.Threading.Interlocked.Increment(ref _focusTtsToken);
        await System.Threading.Tasks.Task.Delay(60);
        if (myToken != System.Threading.Volatile.Read(ref _focusTtsToken)) return;

        // Checked again because the focus state can change during the delay.
        if (!hasModalPrefix && !IsKeyboardOrPointerFocused()) return;

        var text = _resourceLoader.GetString(key);
        if (string.IsNullOrEmpty(text)) return;

        // Appends the control's current state, then passes the text and control to
        // ControlTypeAbbreviation.Append, whose result is spoken.
        var stateAppendix = DescribeState(fe);
        var ttsText = string.IsNullOrEmpty(stateAppendix) ? text : $"{text} {stateAppendix}";
        ttsText = ZendeRio.Accessibility.ControlTypeAbbreviation.Append(ttsText, fe);

        // The prefix is cleared only when speech is reached; an early return, such as a key with
        // no string, leaves it for the next focus event.
        if (hasModalPrefix)
        {
            ttsText = $"{_pendingModalTtsPrefix} {ttsText}";
            _pendingModalTtsPrefix = null;
        }

        await _ttsService.SpeakAsync(ttsText);
    }

    /// <summary>
    /// Returns false only when the focused element is a Control whose focus state is neither
    /// Keyboard nor Pointer; non-Control targets and any exception return true so speech is not
    /// blocked.
    /// </summary>
    private bool IsKeyboardOrPointerFocused()
    {
        try
        {
            var focused = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(this.XamlRoot);
            if (focused is Microsoft.UI.Xaml.Controls.Control c)
            {
                return c.FocusState == Microsoft.UI.Xaml.FocusState.Keyboard
                    || c.FocusState == Microsoft.UI.Xaml.FocusState.Pointer;
            }
            return true;
        }
        catch { return true; }
    }

    /// <summary>
    /// Builds a spoken state suffix from the control type. A ComboBox without a selection and an
    /// unchecked RadioButton fall to the default and add nothing. Slider and NumberBox values use
    /// "0.##": 1.0 becomes "1", 1.256 becomes "1.26".
    /// </summary>
    private string DescribeState(FrameworkElement fe)
    {
        switch (fe)
        {
            case ToggleSwitch t:
                return t.IsOn ? _resourceLoader.GetString("Settings_State_On") : _resourceLoader.GetString("Settings_State_Off");
            case ComboBox cb when cb.SelectedItem != null:
                {
                    // The selected text comes from a ComboBoxItem's content, a plain string item,
                    // or otherwise the item's ToString.
                    var selectedText = cb.SelectedItem is ComboBoxItem cbi
                        ? cbi.Content?.ToString() ?? string.Empty
                        : cb.SelectedItem is string s ? s
                        : cb.SelectedItem.ToString() ?? string.Empty;
                    var prefix = _resourceLoader.GetString("Settings_State_Current");
                    return string.IsNullOrEmpty(selectedText) ? string.Empty : $"{prefix}: {selectedText}";
                }
            case Microsoft.UI.Xaml.Controls.Slider s:
                {
                    var prefix = _resourceLoader.GetString("Settings_State_Current");
                    return $"{prefix}: {s.Value:0.##}";
                }
            case NumberBox nb:
                {
                    var prefix = _resourceLoader.GetString("Settings_State_Current");
                    return $"{prefix}: {nb.Value:0.##}";
                }
            case TextBox tb:
                {
                    var prefix = _resourceLoader.GetString("Settings_State_Current");
                    var val = tb.Text ?? string.Empty;
                    return string.IsNullOrWhiteSpace(val) ? _resourceLoader.GetString("Settings_State_Empty") : $"{prefix}: {val}";
                }
            case RadioButton rb when rb.IsChecked == true:
                return _resourceLoader.GetString("Settings_State_Selected");
            case CheckBox chk:
                return chk.IsChecked == true ? _resourceLoader.GetString("Settings_State_On") : _resourceLoader.GetString("Settings_State_Off");
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Starts profile creation with an empty argument, then scrolls the main view back to the top.
    /// </summary>
    private async void StartCreateProfile_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.StartCreateProfileWithDetailsAsync("");
        MainScrollViewer.ChangeView(null, 0, null);
    }

/// <summary>
/// One formatter is shared by the four speed boxes, two of them in the wizard: one decimal place,
/// rounding half-up to steps of 0.1, so 1.25 shows as 1.3 and 1.24 as 1.2.
/// </summary>
private void SetupNumberBox()
{
    var formatter = new Windows.Globalization.NumberFormatting.DecimalFormatter
    {
        FractionDigits = 1,
        NumberRounder = new Windows.Globalization.NumberFormatting.IncrementNumberRounder
        {
            Increment = 0.1,
            RoundingAlgorithm = Windows.Globalization.NumberFormatting.RoundingAlgorithm.RoundHalfUp
        }
    };

    SpeedNumberBox.NumberFormatter = formatter;
    ManualVisualSpeedBox.NumberFormatter = formatter;
    WizSpeedNumberBox.NumberFormatter = formatter;
    WizManualVisualSpeedBox.NumberFormatter = formatter;
}
    
    /// <summary>
    /// The synchronous part only raises both suppression flags; loading is queued at low priority
    /// so the page can render first.
    /// </summary>
    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        var __sw = ZendeRio.Core.Diagnostics.PerfLog.BeginSection("SettingsHubView.OnNavigatedTo");
        base.OnNavigatedTo(e);

        _suppressFocusTts = true;
        _suppressThemeApply = true;
        ZendeRio.Core.Diagnostics.PerfLog.EndSection("SettingsHubView.OnNavigatedTo (sync part)", __sw);

        // The navigation parameter is read as a string; "create" sends the page straight into
        // profile creation after loading.
        var param = e.Parameter?.ToString();
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, async () =>
        {
            var __sw2 = ZendeRio.Core.Diagnostics.PerfLog.BeginSection("Deferred LoadSettingsAsync (after first render)");
            try { await ViewModel.LoadSettingsAsync();
            ZendeRio.Core.Diagnostics.PerfLog.Mark("ViewModel.LoadSettingsAsync returned", __sw2);
 // Theme changes are allowed as soon as loading returns. On the create path focus speech is
 // enabled at once and StartCreateProfile_Click runs without being awaited, skipping the delay and
 // the BtnNavAudio focus below.
 _suppressThemeApply = false;
                if (param == "create")
                {
                    _suppressFocusTts = false;
                    StartCreateProfile_Click(this, new RoutedEventArgs()); ZendeRio.Core.Diagnostics.PerfLog.EndSection("Deferred LoadSettingsAsync (create path)", __sw2);
                    return;
                }
            } catch { }

            // Reached after a normal load or after a load exception. The 300 ms wait lets focus
            // and selection events from freshly filled controls pass silently before speech is
            // enabled.
            await System.Threading.Tasks.Task.Delay(300);

            _suppressFocusTts = false;
            _suppressThemeApply = false;

            // Keyboard focus state lets IsKeyboardOrPointerFocused pass, so the first sidebar
            // button is spoken.
            BtnNavAudio?.Focus(FocusState.Keyboard);
            ZendeRio.Core.Diagnostics.PerfLog.Log("BtnNavAudio focus requested"); ZendeRio.Core.Diagnostics.PerfLog.EndSection("Deferred LoadSettingsAsync (after first render)", __sw2);
        });
    }

    /// <summary>
    /// Sidebar buttons carry their section name in Tag as a string; the highlight moves first, then
    /// the view scrolls.
    /// </summary>
    private void Sidebar_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is string target)
        {
            UpdateSidebarVisual(btn);
            ScrollToSection(target);
        }
    }

    /// <summary>
    /// Asks the main window to open the manual with the "settings" argument.
    /// </summary>
    private void BtnHelpManual_Click(object sender, RoutedEventArgs e)
    {
        (App.MainWindow as MainWindow)?.OpenManual("settings");
    }

    // "Atalhos": a mesma ajuda que Ctrl+Shift+H fala.
    private void BtnHelpShortcuts_Click(object sender, RoutedEventArgs e)
    {
        // The returned task is discarded, so the click handler does not wait for the speech.
        _ = (App.MainWindow as MainWindow)?.AnnounceShortcutsHelpAsync();
    }

    /// <summary>
    /// Remembered so a theme change or a reload can repaint the same button.
    /// </summary>
    private Button? _activeSidebarBtn;
    private const double ProfileNameGap = 24;
    private const int ProfileNameMinChars = 2;
    private const double SidebarFontMinHeight = 720.0;
    private const double SidebarFontMaxHeight = 900.0;
    /// <summary>
    /// About 0.889, so the smallest sidebar label size is that fraction of the base size.
    /// </summary>
    private const double SidebarFontMinFactor = 20.0 / 22.5;
    private const double WizardNavBtnMinSize    = 80.0;
    private const double WizardNavBtnMaxSize    = 110.0;
    private const double WizardCancelBtnMinSize = 64.0;
    private const double WizardCancelBtnMaxSize = 80.0;
    /// <summary>
    /// Icon sizes as fractions of the nav button size; the save icon ratio is 30/55 ≈ 0.545.
    /// </summary>
    private const double WizardArrowIconRatio   = 36.0 / 82.0;
    private const double WizardSaveIconRatio    = 30.0 / 55.0;

    /// <summary>
    /// The brushes are taken from resources at paint time, so a theme change needs the active
    /// button painted again.
    /// </summary>
    private void OnThemeChangedSidebar()
    {
        if (_activeSidebarBtn != null)
        {
            UpdateSidebarVisual(_activeSidebarBtn);
        }
    }

    /// <summary>
    /// The active button is stored even when its parent is not a StackPanel, in which case nothing
    /// is painted. The active button gets the V3BlueBgHover resource, which must be a
    /// SolidColorBrush, and the others are transparent.
    /// </summary>
    private void UpdateSidebarVisual(Button? activeBtn)
    {
        _activeSidebarBtn = activeBtn;
        if (activeBtn?.Parent is not StackPanel sidebarPanel) return;

        var transparentBrush = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        var activeBrush      = (SolidColorBrush)Microsoft.UI.Xaml.Application.Current.Resources["V3BlueBgHover"];

        foreach (var child in sidebarPanel.Children.OfType<Button>())
        {
            bool isActive = child == activeBtn;
            child.Background = isActive ? activeBrush : transparentBrush;
            StyleSidebarContent(child, isActive);
        }
    }

    /// <summary>
    /// Only on the "Escuro" theme does the active button's content turn black; otherwise
    /// AppForegroundBrush is used. Images get the ThemedImage manual-black flag in just that case,
    /// and only direct children of a StackPanel content are styled.
    /// </summary>
    private void StyleSidebarContent(Button btn, bool active)
    {
        bool isEscuro = App.CurrentAppTheme == "Escuro";
        bool activeOnDark = active && isEscuro;

        var fg = activeOnDark
            ? (Brush)new SolidColorBrush(Microsoft.UI.Colors.Black)
            : (Brush)Microsoft.UI.Xaml.Application.Current.Resources["AppForegroundBrush"];

        if (btn.Content is StackPanel sp)
        {
            foreach (var child in sp.Children)
            {
                if (child is TextBlock tb)
                    tb.Foreground = fg;
                else if (child is SymbolIcon icon)
                    icon.Foreground = fg;
                else if (child is Image img)
                    ZendeRio.Controls.ThemedImage.SetManualBlack(img, activeOnDark);
            }
        }
    }
    /// <summary>
    /// Maps the Tag to its block; an unknown tag does nothing. StartBringIntoView asks the
    /// scrolling ancestors to show the block.
    /// </summary>
    private void ScrollToSection(string target)
    {
        Microsoft.UI.Xaml.FrameworkElement? targetBlock = target switch
        {
            "Audio"       => BlockAudio,
            "Visual"      => BlockVisual,
            "Comunicacao" => BlockComunicacao,
            "Ajuda"       => BlockAjuda,
            "Perfil"      => BlockPerfil,
            _ => null
        };

        if (targetBlock != null)
        {
            targetBlock.StartBringIntoView();
        }
    }

    // Métodos de Perfis
    private void SelectProfile_Click(object sender, RoutedEventArgs e)
    {
        // The button's DataContext is the profile of its list item, passed to
        // ChangeProfileCommand.
        if (sender is Button btn && btn.DataContext is UserProfile profile)
        {
            ViewModel.ChangeProfileCommand.Execute(profile);
        }
    }

    /// <summary>
    /// Exits only when HandleUnsavedChangesAsync returns true; the exit request itself is not
    /// awaited.
    /// </summary>
    private async void CloseApp_Click(object sender, RoutedEventArgs e)
    {
        if (!await ViewModel.HandleUnsavedChangesAsync()) return;
        (App.MainWindow as MainWindow)?.RequestExitAsync();
    }

    /// <summary>
    /// Escape cancels the deletion, and marking it handled stops the key from reaching other
    /// handlers.
    /// </summary>
    private void DeleteProfileEscape_Invoked(
        Microsoft.UI.Xaml.Input.KeyboardAccelerator sender,
        Microsoft.UI.Xaml.Input.KeyboardAcceleratorInvokedEventArgs args)
    {
        ViewModel.CancelDeleteProfileCommand.Execute(null);
        args.Handled = true;
    }

    /// <summary>
    /// Raw removes the header and content from the control and content automation views while the
    /// modal is open; Content restores them. Any exception here is ignored.
    /// </summary>
    private void UpdateDeleteModalBackgroundAccessibility(bool modalOpen)
    {
        var view = modalOpen
            ? Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw
            : Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Content;
        try
        {
            AutomationProperties.SetAccessibilityView(SettingsHeaderBorder, view);
            AutomationProperties.SetAccessibilityView(SettingsContentGrid, view);
        }
        catch { }
    }
}
