/*
 * Shows the activation page and gives its buttons spoken feedback. The constructor takes its view
 * model and services from App.GetService and sets each button's accessible name and tooltip from
 * translation keys. When the view model raises ActivationSuccess, the page navigates to
 * "initial_profile". When a button gains focus, it speaks that button's translated label through
 * TTS, but not while the page is loading or a screen reader is active. OnNavigatedTo keeps that
 * speech off until the status announcement and a short delay have finished.
 */
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Interfaces;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Threading.Tasks;

namespace ZendeRio.Views;
public sealed partial class ActivationView : Page
{
    private readonly ITtsService _ttsService;
    private readonly ITranslationService _translationService;
    private readonly IAccessibilityService _accessibility;

    public ActivationViewModel ViewModel { get; }

    /// <summary>
    /// Starts true so that focus changes while the page first appears speak nothing. OnNavigatedTo
    /// clears it.
    /// </summary>
    private bool _isInitialLoading = true;

    public ActivationView()
    {
        this.InitializeComponent();
        ViewModel = App.GetService<ActivationViewModel>();
        _ttsService = App.GetService<ITtsService>();
        _translationService = App.GetService<ITranslationService>();
        _accessibility = App.GetService<IAccessibilityService>();

        // These keys are the same ones OnButtonGotFocus speaks, so TTS says the same words as the
        // accessible names.
        AutomationProperties.SetName(BtnCopyId, _translationService.GetString("Activation_Btn_Copy_TTS"));
        AutomationProperties.SetName(BtnSpeakId, _translationService.GetString("Activation_Btn_Read_TTS"));
        AutomationProperties.SetName(BtnImportLicense, _translationService.GetString("Activation_Btn_Import_TTS"));

        ToolTipService.SetToolTip(BtnSpeakId, _translationService.GetString("Activation_Btn_SpeakId_Tooltip"));
        ToolTipService.SetToolTip(BtnCopyId, _translationService.GetString("Activation_Btn_CopyId_Tooltip"));
        ToolTipService.SetToolTip(BtnImportLicense, _translationService.GetString("Activation_Btn_ImportLicense_Tooltip"));
        ToolTipService.SetToolTip(BtnClose, _translationService.GetString("Common_Btn_CloseApp_Tooltip"));

        ViewModel.ActivationSuccess += (s, e) =>
        {
            App.NavigationService.NavigateTo("initial_profile");
        };
    }

    private async void OnButtonGotFocus(object sender, RoutedEventArgs e)
    {
        if (_isInitialLoading)
            return;

        // When a screen reader is active, no TTS is spoken, so its own reading of the button is
        // not doubled.
        if (_accessibility.IsScreenReaderActive)
            return;

        if (sender is Button b)
        {
            if (b == BtnClose)
            {
                string text = _translationService.GetString("Activation_TTS_CloseAppFocus");
                await _ttsService.SpeakAsync(text, true);
            }
            else
            {
                // A button not matched below keeps the empty key and speaks nothing.
                string nameKey = string.Empty;
                if (b == BtnCopyId) nameKey = "Activation_Btn_Copy_TTS";
                else if (b == BtnSpeakId) nameKey = "Activation_Btn_Read_TTS";
                else if (b == BtnImportLicense) nameKey = "Activation_Btn_Import_TTS";

                if (!string.IsNullOrEmpty(nameKey))
                {
                    string fullText = _translationService.GetString(nameKey);
                    await _ttsService.SpeakAsync(fullText, true);
                }
            }
        }
    }

    private void CloseApp_Click(object sender, RoutedEventArgs e)
    {
        (App.MainWindow as MainWindow)?.RequestExitAsync();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // Set again on every navigation, because each visit repeats the programmatic focus below.
        _isInitialLoading = true;

        // The flag is still set, so this focus does not speak over the status announcement.
        BtnSpeakId.Focus(FocusState.Programmatic);
        await ViewModel.AnnounceStatus();
        // Speech stays suppressed for 500 ms after the announcement ends, and only then do focus
        // changes speak.
        await Task.Delay(500);

        _isInitialLoading = false;
    }
}
