using System;
using System.ComponentModel;
using System.Threading.Tasks;
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Interfaces;
using ZendeRio.Infrastructure.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Windows.ApplicationModel.Resources;

namespace ZendeRio.Views
{
    /// <summary>
    /// Tela de gerenciamento das contas de biblioteca — um cartão por biblioteca, com confirmação
    /// modal textual antes de esquecer a sessão.
    /// </summary>
    public sealed partial class LibrariesSettingsView : Page
    {
        private readonly ITtsService _ttsService;
        private readonly IAccessibilityService _accessibility;

        public LibrariesSettingsViewModel ViewModel { get; }

        public string ForgetSessionTooltip => _resourceLoader.GetString("Library_Btn_ForgetSession_Tooltip");
        private readonly ResourceLoader _resourceLoader = new ResourceLoader();

        public LibrariesSettingsView()
        {
            InitializeComponent();

            ViewModel = App.GetService<LibrariesSettingsViewModel>();
            _ttsService = App.GetService<ITtsService>();
            _accessibility = App.GetService<IAccessibilityService>();

            DataContext = ViewModel;

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Tooltips dos botões de navegação e do modal de confirmação, definidos no código-fonte.
            LocalizeButtonTooltips();
        }

        private void LocalizeButtonTooltips()
        {
            void Tip(Microsoft.UI.Xaml.DependencyObject btn, string key) =>
                ToolTipService.SetToolTip(btn, _resourceLoader.GetString(key));

            Tip(GoBackButton, "Library_Btn_BackToLibraries_Tooltip");
            Tip(CancelForgetButton, "Library_Modal_ForgetNo_Tooltip");
            Tip(ConfirmForgetButton, "Library_Modal_ForgetYes_Tooltip");
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(LibrariesSettingsViewModel.IsForgetConfirmVisible)) return;
            // Only the modal opening is handled; closing it changes neither focus nor speech.
            if (!ViewModel.IsForgetConfirmVisible) return;

            // Deferred to the dispatcher and delayed so the modal grid has finished becoming
            // visible; focusing a control that is still collapsed does not take effect.
            DispatcherQueue.TryEnqueue(async () =>
            {
                await Task.Delay(200); // deixa o Visibility mudar e a Grid aparecer

                // Programmatic focus lands on Cancel, so SpeakOnUserFocus ignores it and the "no"
                // hint does not talk over the opening announcement below.
                CancelForgetButton.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);

                // Leitura única do texto persistente do modal na abertura.
                string announce = string.Format(_resourceLoader.GetString("LibSettings_TTS_ForgetConfirm"), ViewModel.ForgetConfirmMessage);
                if (!_accessibility.IsScreenReaderActive)
                {
                    await _ttsService.SpeakAsync(announce);
                }
                else
                {
                    // O leitor de tela já anuncia o nome do botão focado; o Peer entrega apenas a
                    // mensagem persistente, complementar.
                    try
                    {
                        // FromElement gives null until a peer has been created, so one is created
                        // on demand; the null check on the result still guards the raise.
                        var peer = FrameworkElementAutomationPeer.FromElement(CancelForgetButton)
                            ?? FrameworkElementAutomationPeer.CreatePeerForElement(CancelForgetButton);

                        peer?.RaiseNotificationEvent(
                            Microsoft.UI.Xaml.Automation.Peers.AutomationNotificationKind.Other,
                            Microsoft.UI.Xaml.Automation.Peers.AutomationNotificationProcessing.ImportantAll,
                            announce,
                            "ZendeRioModalOpen");
                    }
                    catch { }
                }
            });
        }

        // O leitor de tela já gerencia o foco — duplicar a leitura manual causa vocalização dupla.
        // O TTS manual só é usado com o screen reader desativado e foco vindo do teclado ou ponteiro.
        private async void SpeakOnUserFocus(object sender, string text)
        {
            if (_accessibility.IsScreenReaderActive) return;

            // Programmatic focus is excluded, so only focus moved by the user is spoken.
            if (sender is Control control && (control.FocusState == FocusState.Keyboard || control.FocusState == FocusState.Pointer))
            {
                await _ttsService.SpeakAsync(text);
            }
        }

        // Cada botão do modal descreve a ação que executa; o texto da confirmação é lido uma única
        // vez, na abertura do modal.
        private void OnConfirmForgetGotFocus(object sender, RoutedEventArgs e) => SpeakOnUserFocus(sender, _resourceLoader.GetString("LibSettings_TTS_ForgetYes"));
        private void OnCancelForgetGotFocus(object sender, RoutedEventArgs e) => SpeakOnUserFocus(sender, _resourceLoader.GetString("LibSettings_TTS_ForgetNo"));

        // Hint descritivo dos comandos de voltar, esquecer e cada linha da lista — só fala com o
        // screen reader desativado (evita a leitura dupla do leitor de tela + TTS próprio).
        private async void SpeakHint(string text)
        {
            // Unlike SpeakOnUserFocus, this does not check FocusState, so programmatic focus on a
            // row or button is also spoken.
            if (_accessibility.IsScreenReaderActive) return;
            if (!string.IsNullOrEmpty(text)) await _ttsService.SpeakAsync(text);
        }

        private void OnGoBackGotFocus(object sender, RoutedEventArgs e) => SpeakHint(_resourceLoader.GetString("LibSettings_TTS_BackFocus"));

        private void OnRowGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.DataContext is LibraryAccountItem item)
            {
                SpeakHint(string.Format(_resourceLoader.GetString("LibSettings_TTS_RowFocus"), item.Info.DisplayName));
            }
        }

        private void OnForgetGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.DataContext is LibraryAccountItem item)
            {
                SpeakHint(string.Format(_resourceLoader.GetString("LibSettings_TTS_ForgetFocus"), item.Info.DisplayName));
            }
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            await ViewModel.ReloadAsync();

            // Checked after the reload, so the count reflects the current accounts.
            if (ViewModel.Items.Count == 0)
            {
                // Sem lista para o foco cair, o estado vazio precisa vocalizar a si mesmo.
                await _ttsService.SpeakAsync(_resourceLoader.GetString("LibSettings_TTS_NoLibraries"));
                return;
            }

            // Foca o primeiro elemento focável da lista, não o botão Voltar.
            DispatcherQueue.TryEnqueue(async () =>
            {
                // Gives the list time to render its items, otherwise there may be nothing
                // focusable yet.
                await Task.Delay(300);

                // If AccountsScroller is null, the search runs over the whole page and can land on
                // the Back button.
                var firstFocusable = FocusManager.FindFirstFocusableElement(AccountsScroller ?? (DependencyObject)this);
                if (firstFocusable is Control control)
                {
                    // Keyboard focus state shows the focus visual, unlike Programmatic; a first
                    // element that is not a Control gets no focus.
                    control.Focus(Microsoft.UI.Xaml.FocusState.Keyboard);
                }
            });
        }
    }
}
