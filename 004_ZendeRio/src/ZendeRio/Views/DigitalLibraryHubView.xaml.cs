using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Core;

namespace ZendeRio.Views
{
    public sealed partial class DigitalLibraryHubView : Page
    {
        public DigitalLibraryHubViewModel ViewModel { get; }

        private readonly Microsoft.Windows.ApplicationModel.Resources.ResourceLoader _resourceLoader = new();

        private readonly ITtsService _ttsService;
        private readonly IAccessibilityService _accessibility;

        public DigitalLibraryHubView()
        {
            this.InitializeComponent();

            // Injeção de Dependência
            ViewModel = App.GetService<DigitalLibraryHubViewModel>();
            _ttsService = App.GetService<ITtsService>();
            _accessibility = App.GetService<IAccessibilityService>();

            // Define DataContext
            this.DataContext = ViewModel;

            // Localizar Tooltips via Código
            // Usa a mesma lógica robusta do ResourceLoader para garantir que pegue o .pri correto
            var rl = new Microsoft.Windows.ApplicationModel.Resources.ResourceLoader();

            ToolTipService.SetToolTip(HubBackButton, rl.GetString("Library_Btn_BackToMain_Tooltip"));
            ToolTipService.SetToolTip(HubSettingsButton, rl.GetString("Library_Btn_ManageLibraries_Tooltip"));
        }

        // =========================================================================
        // HELPER DE VOZ CONTEXTUAL
        // (Consistente com MainPageLogic)
        // =========================================================================
        private async void SpeakHint(string text)
        {
            // Regra de Ouro: Se tiver Leitor de Tela (Narrator), silêncio total.
            if (_accessibility.IsScreenReaderActive) return;

            if (!string.IsNullOrEmpty(text))
            {
                // 'true' para interromper a fala anterior imediatamente ao mudar o foco
                await _ttsService.SpeakAsync(text, true);
            }
        }

        // =========================================================================
        // EVENTOS DE FOCO (A "Voz" do Mouse)
        // =========================================================================

        // Evento de Foco na Biblioteca
        private void OnLibraryGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.DataContext is LibraryInfo lib)
            {
                // Ex: "Biblioteca: RNC"
                SpeakHint(string.Format(_resourceLoader.GetString("DigLibHub_TTS_LibFocus"), lib.DisplayName));
            }
        }

        // Evento de Foco no Botão Voltar
        private void OnGoBackGotFocus(object sender, RoutedEventArgs e)
        {
            SpeakHint(_resourceLoader.GetString("DigLibHub_TTS_BackFocus"));
        }

        private void OnSettingsGotFocus(object sender, RoutedEventArgs e)
        {
            SpeakHint(_resourceLoader.GetString("DigLibHub_TTS_SettingsFocus"));
        }

        // =========================================================================
        // EVENTOS DE INICIALIZAÇÃO E NAVEGAÇÃO
        // =========================================================================
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // 1. DEFINIÇÃO DE CENÁRIO
            int count = ViewModel.Libraries.Count;
            string textToSpeak;

            if (count == 0)
            {
                textToSpeak = _resourceLoader.GetString("DigLibHub_TTS_NoLibraries");
            }
            else
            {
                // Ex: "Meus Audiolivros. Primeira biblioteca: Rede Nacional. ..."
                textToSpeak = string.Format(_resourceLoader.GetString("DigLibHub_TTS_FirstLibrary"), ViewModel.Libraries[0].DisplayName);
            }

            // Fala o aviso
            if (!_accessibility.IsScreenReaderActive)
                await _ttsService.SpeakAsync(textToSpeak, true);

            // 2. FOCO AUTOMÁTICO NA LISTA
            if (count > 0)
            {
                // Usa DispatcherQueue para garantir que a UI já desenhou o item
                this.DispatcherQueue.TryEnqueue(async () =>
                {
                    // Pequeno delay extra para garantir que o scroll foi reestabelecido
                    await Task.Delay(300);

                    // Tenta focar o scroller (se ele existir).
                    // Se for null (pode acontecer se o layout mudar), usa a raiz da página (this).
                    DependencyObject searchRoot = LibrariesScroller ?? (DependencyObject)this;

                    if (FocusManager.FindFirstFocusableElement(searchRoot) is Control firstBtn)
                    {
                        firstBtn.Focus(FocusState.Keyboard);
                    }
                });
            }
        }
    }

    // --- CONVERSOR LOCAL DE CORES ---
    public class HexToBrushConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is string hex && !string.IsNullOrEmpty(hex))
            {
                try
                {
                    hex = hex.Replace("#", "");
                    byte a = 255; int offset = 0;

                    // Suporta AARRGGBB
                    if (hex.Length == 8) { a = System.Convert.ToByte(hex.Substring(0, 2), 16); offset = 2; }

                    byte r = System.Convert.ToByte(hex.Substring(offset + 0, 2), 16);
                    byte g = System.Convert.ToByte(hex.Substring(offset + 2, 2), 16);
                    byte b = System.Convert.ToByte(hex.Substring(offset + 4, 2), 16);

                    return new SolidColorBrush(Windows.UI.Color.FromArgb(a, r, g, b));
                }
                catch { return new SolidColorBrush(Microsoft.UI.Colors.Yellow); } // Cor de erro visível
            }
            return new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
