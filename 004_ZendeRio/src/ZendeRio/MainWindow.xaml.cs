using CommunityToolkit.Mvvm.Input;
using ZendeRio.Application.ViewModels;
using ZendeRio.Controls;
using ZendeRio.Core;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using ZendeRio.Infrastructure.Braille;
using ZendeRio.Infrastructure.Braille.Liblouis;
using ZendeRio.Infrastructure.Services;
using ZendeRio.Views;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI;
using WinRT.Interop;

namespace ZendeRio;

public sealed partial class MainWindow : Microsoft.UI.Xaml.Window
{
    // Variáveis para Gerenciamento de Hardware (Scanner)
    private readonly WindowsTtsService _ttsService;
    private readonly IAccessibilityService _accessibility;
    private readonly ITranslationService _translationService;
    private readonly IScannerService _scannerService;
    private readonly IScannerEventService _scannerEventService;

    // Leitor Braille: driver de conexão, processador de comandos, controller de exibição e tradutor.
    private readonly IBrailleDisplay _brailleDriver;
    private readonly BrailleCommandProcessor _brailleProcessor;
    private BrailleDisplayController _brailleDisplayController;
    private SwitchableBrailleTranslator _brailleTranslator;
    private bool _welcomeMessageSpoken = false;

    // Timer com debounce para persistir mudanças nas configurações (TTS, fonte, tema) no disco
    private readonly DispatcherTimer _saveTimer;

    // Timer que limpa o indicador de input Braille ("BRAILLE: F") algum tempo depois de exibido.
    private DispatcherTimer _brailleInputClearTimer;

    // Offset do chunk atualmente falado pelo TTS (reportado em SpeechStarted), usado para traduzir
    // índices do texto inteiro em índices dentro do chunk exibido no Braille e vice-versa.
    private int _currentTtsOffset = 0;

    // Tamanho mínimo da janela, em DIPs.
    private const int MinWidthDips = 1280;
    private const int MinHeightDips = 720;

    public MediaPlayerElement TtsMediaElement => TtsPlayer;

    private UserSettings _currentSettings = new UserSettings();
    private bool _brailleDrivingReading; // true quando o leitor do Braille é quem está dirigindo a fala (modo leitura contínua)
    private bool _scannerStartupDone;    // evita falar "scanner conectado" na carga inicial, só em mudança real de estado

    // Guarda contra uma segunda execução do fluxo de saída enquanto o modal já está aberto.
    private bool _isExitFlowRunning;

    public MainWindow()
    {
        InitializeComponent();

        _saveTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _saveTimer.Tick += async (s, e) =>
        {
            _saveTimer.Stop();
            try
            {
                var settingsService = App.GetService<ISettingsService>();
                await settingsService.SaveSettingsAsync(_currentSettings);
            }
            catch { }
        };

        // 1. Título e Ícone da janela
        _translationService = App.GetService<ITranslationService>();
        Title = _translationService.GetString("AppTitle");

        var hwnd = WindowNative.GetWindowHandle(this);
        var windowId = Win32Interop.GetWindowIdFromWindow(hwnd);
        var appWindow = AppWindow.GetFromWindowId(windowId);
        appWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Assets/app_icon.ico"));

        ApplyMinimumWindowSize(appWindow, hwnd);
        // Closing (e não Closed) porque precisamos CANCELAR o fechamento para exibir o modal de saída —
        // Closed não tem como cancelar.
        appWindow.Closing += OnAppWindowClosing;
        // Reaplica o tamanho mínimo quando a janela muda de posição (o DPI pode ser outro).
        appWindow.Changed += (s, e) =>
        {
            if (e.DidPositionChange) ApplyMinimumWindowSize(s, hwnd);
        };

        // 2. Configuração de Serviços Essenciais
        _ttsService = App.GetService<WindowsTtsService>();
        _accessibility = App.GetService<IAccessibilityService>();

        // 3. Inicialização Controle de Scanner
        _scannerService = App.GetService<IScannerService>();

        // Reage a mudanças FUTURAS de conexão do scanner (perda/retorno do cabo) com o app já aberto.
        _scannerService.AvailabilityChanged += ScannerService_AvailabilityChanged;

        // Botões de hardware do scanner.
        _scannerEventService = App.GetService<IScannerEventService>();
        if (_scannerEventService != null)
        {
            _scannerEventService.ButtonPressed += (s, button) =>
            {
                if (button == ScannerButton.Button1_ScanAndRead)
                {
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        _ = _ttsService.SpeakAsync(_translationService.GetString("Main_TTS_OpeningScan"), isPriority: true);
                        ContentFrame.Navigate(typeof(MainDashboardView), "HardwareScan", new EntranceNavigationTransitionInfo());
                        this.Activate();
                    });
                }
                else if (button == ScannerButton.Button2_PausePlay)
                {
                    DispatcherQueue.TryEnqueue(() => _ttsService.TogglePause());
                }
                else if (button == ScannerButton.Button3_Save)
                {
                    DispatcherQueue.TryEnqueue(() => HandleHardwareSaveFromDashboard());
                }
                else if (button == ScannerButton.Button4_Print)
                {
                    DispatcherQueue.TryEnqueue(() => HandleHardwareImportFromDashboard());
                }
                else if (button == ScannerButton.Button5_Custom)
                {
                    DispatcherQueue.TryEnqueue(() => HandleHardwarePrintBrailleFromDashboard());
                }
            };
        }

        // 4. Ouvintes de Configurações iniciais (Salvos e reativos)
        var settingsService = App.GetService<ISettingsService>();
        settingsService.SettingsChanged += (s, settings) =>
        {
            _currentSettings = settings;

            DispatcherQueue.TryEnqueue(() =>
            {
                App.UpdateFontSizeResources(settings.UiFontSizeScale);
                App.UpdateThemeResources(settings.AppTheme);
            });

            _ttsService.SetRate(settings.TtsSpeed);
            if (!string.IsNullOrEmpty(settings.TtsVoiceId))
            {
                _ttsService.SetVoice(settings.TtsVoiceId);
            }
            if (!string.IsNullOrEmpty(settings.MenuVoiceId))
            {
                _ttsService.SetMenuVoice(settings.MenuVoiceId);
            }

            try
            {
                App.GetService<ZendeRio.Core.Interfaces.IOcrService>()?.SetLanguage(settings.OcrLanguage);
            }
            catch { }

            if (_brailleTranslator != null && _brailleTranslator.SetTable(settings.BrailleLanguage, settings.BrailleDotMode))
            {
                _brailleDisplayController?.RedisplayAsync();
            }
        };

        // Constantes de Interface Iniciais e de Permissão do FilePicker singleton
        App.UpdateFontSizeResources(_currentSettings.UiFontSizeScale);
        App.UpdateThemeResources(_currentSettings.AppTheme);

        var filePickerService = App.GetService<IFilePickerService>();
        var initHwnd = WindowNative.GetWindowHandle(this);
        filePickerService.Initialize(initHwnd);

        // 5. Inicialização do Leitor Braille
        try
        {
            _brailleTranslator = App.GetService<SwitchableBrailleTranslator>();
            _brailleTranslator.SetTable(_currentSettings.BrailleLanguage, _currentSettings.BrailleDotMode);
            _brailleDriver = new BrailleConnectionManager(
                _brailleTranslator);
            _brailleProcessor = new BrailleCommandProcessor();
            _brailleDisplayController = new BrailleDisplayController(_brailleDriver, _brailleTranslator, _currentSettings.BraillePagingMode);

            _brailleDriver.ConnectionChanged += BrailleDriver_ConnectionChanged;
            _brailleDriver.InputReceived += BrailleDriver_InputReceived;
            _brailleProcessor.CommandExecuted += BrailleCommandProcessor_CommandExecuted;

            // Estado inicial para a view já aberta (Dashboard).
            PropagateBrailleConnectionToDashboard(_brailleDriver.IsConnected);

            // TTS → Braille: todo texto novo falado é exibido no display.
            _ttsService.SpeechStarted += (s, e) =>
            {
                if (_brailleDisplayController == null || e == null || string.IsNullOrEmpty(e.Text)) return;
                _brailleDrivingReading = false; // conteúdo novo de outro emissor: volta a modo pan
                _currentTtsOffset = e.IndexOffset;
                _ = _brailleDisplayController.DisplayTextAsync(e.Text);
            };

            // Palavra falada → posição no display Braille.
            _ttsService.WordReached += (s, args) =>
            {
                if (_brailleDisplayController == null || args == null) return;
                if (_brailleDrivingReading) return; // leitor Braille dirige a fala

                // Traduz o índice no texto completo para o índice dentro do chunk exibido.
                int lineIndex = args.StartIndex - _currentTtsOffset;
                if (lineIndex < 0) lineIndex = 0;
                _ = _brailleDisplayController.GoToCharIndexAsync(lineIndex);
            };

            // Anúncios/notificações → exibidos como anúncio no display.
            _ttsService.AnnouncementStarted += (s, e) =>
            {
                if (_brailleDisplayController == null || e == null) return;
                _ = _brailleDisplayController.ShowAnnouncementAsync(e.Text);
            };
        }
        catch { }

        this.Closed += MainWindow_Closed;

        // Atalhos globais de teclado: F1 (manual), CTRL+SHIFT+T (tela atual), CTRL+SHIFT+Espaço (Play/Pause),
        // CTRL+SHIFT+H (ajuda de atalhos), CTRL+SHIFT+S (Configurações), CTRL+SHIFT+M (Mudo),
        // atalhos do Dashboard e +/- (velocidade TTS). Tratados no PreviewKeyDown da raiz para valer
        // em todas as views.
        var contentRoot = this.Content;
        if (contentRoot != null)
        {
            contentRoot.PreviewKeyDown += Root_PreviewKeyDown;
            contentRoot.PointerMoved += Root_PointerMoved;
        }

        // Carregar configurações em background
        Task.Run(async () =>
        {
            var settings = await App.GetService<ISettingsService>().LoadSettingsAsync();
            DispatcherQueue.TryEnqueue(() =>
            {
                _currentSettings = settings;
            });
        });

        _ = StartStartupSequenceAsync();
    }

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);

    // PreferredMinimumWidth/Height são pixels físicos, não DIPs: converte com o DPI da janela.
    private static void ApplyMinimumWindowSize(AppWindow appWindow, nint hwnd)
    {
        if (appWindow?.Presenter is not OverlappedPresenter presenter) return;
        uint dpi = GetDpiForWindow(hwnd);
        double scale = dpi <= 0 ? 1.0 : dpi / 96.0;
        presenter.PreferredMinimumWidth = (int)Math.Round(MinWidthDips * scale);
        presenter.PreferredMinimumHeight = (int)Math.Round(MinHeightDips * scale);
    }

    private void Root_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
    }

    // Tunelamento de teclado global: PreviewKeyDown pega a tecla antes dos controles consumirem o evento.
    private async void Root_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Overlay de manual de comandos (F1): tem prioridade total sobre os demais atalhos
        // enquanto estiver aberto — teclas são destinadas à leitura do manual, não à tela.
        if (ManualOverlayControl.IsOpen)
        {
            HandleManualKey(e);
            return;
        }

        // Modal de saída compartilhado: com ele visível, ESC = Cancelar; demais teclas
        // seguem o foco dos botões do próprio overlay.
        if (SharedExitModal.Visibility == Visibility.Visible)
        {
            if (e.Key == Windows.System.VirtualKey.Escape)
            {
                _sharedExitModalTcs?.TrySetResult(SharedExitChoice.Cancel);
                e.Handled = true;
            }
            return;
        }

        // F1 abre o manual de comandos desta TELA.
        if (e.Key == Windows.System.VirtualKey.F1)
        {
            ManualOverlayControl.Open(AnchorForCurrentView());
            e.Handled = true;
            return;
        }

        // Não rouba teclas de campos de texto.
        var focused = FocusManager.GetFocusedElement(Content?.XamlRoot);
        if (focused is TextBox || focused is PasswordBox || focused is AutoSuggestBox)
        {
            return;
        }

        // Atalhos globais com CTRL+SHIFT.
        bool shiftDown = IsKeyDown(Windows.System.VirtualKey.Shift);
        bool controlDown = IsKeyDown(Windows.System.VirtualKey.Control);
        bool ctrlShift = controlDown && shiftDown;

        // CTRL+SHIFT+T: fala o nome da tela atual.
        if (ctrlShift && e.Key == Windows.System.VirtualKey.T)
        {
            await AnnounceCurrentPageAsync();
            e.Handled = true;
            return;
        }

        // Play/Pause da Leitura (CTRL+SHIFT+Espaço).
        if (ctrlShift && e.Key == Windows.System.VirtualKey.Space)
        {
            var audioVm = App.GetService<ZendeRio.Application.ViewModels.MainDashboardViewModel>();
            if (audioVm != null && audioVm.TogglePlayPauseCommand.CanExecute(null))
            {
                audioVm.TogglePlayPauseCommand.Execute(null);
            }
            else
            {
                _ttsService.TogglePause();
            }
            e.Handled = true;
            return;
        }

        if (ctrlShift && e.Key == Windows.System.VirtualKey.H)
        {
            await AnnounceShortcutsHelpAsync();
            e.Handled = true;
            return;
        }

        if (ctrlShift && e.Key == Windows.System.VirtualKey.S)
        {
            App.GetService<INavigationService>().NavigateTo("settings", null);
            e.Handled = true;
            return;
        }

        // CTRL+SHIFT+M (Mute) — delega ao ToggleMuteCommand do MainDashboardViewModel.
        if (ctrlShift && e.Key == Windows.System.VirtualKey.M)
        {
            var vmMute = App.GetService<MainDashboardViewModel>();
            if (vmMute != null && vmMute.ToggleMuteCommand.CanExecute(null))
            {
                vmMute.ToggleMuteCommand.Execute(null);
                e.Handled = true;
                return;
            }
        }

        if (ctrlShift && ContentFrame.Content is ZendeRio.Views.MainDashboardView activeView)
        {
            var vm = App.GetService<MainDashboardViewModel>();
            if (vm == null) return;

            if (ctrlShift && e.Key == Windows.System.VirtualKey.C && vm.HasText)
            {
                vm.CycleContrastCommand.Execute(null);
                e.Handled = true;
            }
            else if (ctrlShift && e.Key == Windows.System.VirtualKey.N)
            {
                vm.OpenScannerCommand.Execute(null);
                e.Handled = true;
            }
            else if (ctrlShift && e.Key == Windows.System.VirtualKey.G)
            {
                vm.GoBackCommand.Execute(null);
                e.Handled = true;
            }
            else if (ctrlShift && e.Key == Windows.System.VirtualKey.U)
            {
                activeView.OpenProfileFlyout();
                e.Handled = true;
            }
            else if (ctrlShift && e.Key == Windows.System.VirtualKey.I && vm.CanToggleView)
            {
                vm.ToggleViewModeCommand.Execute(null);
                e.Handled = true;
            }
            else if (ctrlShift && e.Key == Windows.System.VirtualKey.A && vm.HasText)
            {
                vm.OpenAddPageModalCommand.Execute(null);
                e.Handled = true;
            }
            else if (ctrlShift && e.Key == Windows.System.VirtualKey.L && vm.HasText)
            {
                vm.ToggleLineReadingCommand.Execute(null);
                e.Handled = true;
            }
            else if (ctrlShift && e.Key == Windows.System.VirtualKey.R && vm.HasText)
            {
                vm.ToggleGuideLineCommand.Execute(null);
                e.Handled = true;
            }
            else if (ctrlShift && e.Key == Windows.System.VirtualKey.F && vm.HasText)
            {
                vm.ToggleFocusCurtainCommand.Execute(null);
                e.Handled = true;
            }
        }

        // Atalhos de velocidade TTS.
        bool key_plus = e.Key == Windows.System.VirtualKey.Add || (int)e.Key == 187; // '+' numpad / '+'
        bool key_minus = e.Key == Windows.System.VirtualKey.Subtract || (int)e.Key == 189; // '-' numpad / '-'

        if (key_plus || key_minus)
        {
            await AdjustTtsSpeedAsync(increase: key_plus);
            e.Handled = true;
        }
    }

    // Navegação do manual de comandos (F1) enquanto o overlay está aberto: setas, Espaço,
    // R, Home/End controlam a leitura do manual; F1/Esc fecham.
    private void HandleManualKey(KeyRoutedEventArgs e)
    {
        switch (e.Key)
        {
            case Windows.System.VirtualKey.F1:
            case Windows.System.VirtualKey.Escape:
                ManualOverlayControl.Close();
                break;
            case Windows.System.VirtualKey.Right:
            case Windows.System.VirtualKey.Down:
                ManualOverlayControl.Next();
                break;
            case Windows.System.VirtualKey.Left:
            case Windows.System.VirtualKey.Up:
                ManualOverlayControl.Previous();
                break;
            case Windows.System.VirtualKey.Space:
                ManualOverlayControl.TogglePauseReading();
                break;
            case Windows.System.VirtualKey.R:
                ManualOverlayControl.Repeat();
                break;
            case Windows.System.VirtualKey.Home:
                ManualOverlayControl.First();
                break;
            case Windows.System.VirtualKey.End:
                ManualOverlayControl.Last();
                break;
        }
        e.Handled = true;
    }

    public void OpenManual(string? anchor = null) => ManualOverlayControl.Open(anchor);

    // Âncora do manual correspondente à view ativa.
    private string? AnchorForCurrentView()
    {
        return ContentFrame.Content switch
        {
            ZendeRio.Views.MainDashboardView => "dashboard",
            ZendeRio.Views.SettingsHubView => "settings",
            ZendeRio.Views.InitialProfileView => "inicio",
            ZendeRio.Views.ActivationView => "ativacao",
            ZendeRio.Views.DigitalLibraryHubView => "bibliotecas",
            ZendeRio.Views.DigitalLibraryBrowserView => "bibliotecas",
            _ => null,
        };
    }

    // Lê o estado físico das teclas diretamente do Windows (GetAsyncKeyState).
    private static bool IsKeyDown(Windows.System.VirtualKey key) => (GetAsyncKeyState((int)key) & 0x8000) != 0;

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    // Fala o nome da tela atual, precedido do prefixo "onde estou".
    private async Task AnnounceCurrentPageAsync()
    {
        string entryKey = ContentFrame.Content switch
        {
            MainDashboardView =>
                "Nav_To_Home",
            SettingsHubView =>
                "Nav_To_Settings",
            InitialProfileView =>
                "Nav_To_InitialProfile",
            ActivationView =>
                "Nav_To_Activation",
            _ => "Nav_To_Unknown",
        };

        string prefix = _translationService.GetString("WhereAmI_Prefix");
        string screenName = _translationService.GetString(entryKey);
        await _ttsService.SpeakAsync($"{prefix} {screenName}", isPriority: true);
    }

    public async Task AnnounceShortcutsHelpAsync()
    {
        string entryKey = ContentFrame.Content switch
        {
            MainDashboardView =>
                "Shortcuts_Help_Dashboard",
            SettingsHubView =>
                "Shortcuts_Help_Settings",
            InitialProfileView =>
                "Shortcuts_Help_InitialProfile",
            ActivationView =>
                "Shortcuts_Help_Activation",
            _ => string.Empty,
        };

        string? header = _translationService.GetString("Shortcuts_Help_Header");
        string global = _translationService.GetString("Shortcuts_Help_Global");
        string context = string.IsNullOrEmpty(entryKey)
            ? string.Empty
            : _translationService.GetString(entryKey);
        string navigation = _translationService.GetString("Shortcuts_Help_Navigation");

        List<string> parts = new List<string>(4) { header, global };
        if (!string.IsNullOrEmpty(context))
        {
            parts.Add(context);
        }
        parts.Add(navigation);

        await _ttsService.SpeakAsync(string.Join(" ", parts), isPriority: true);
    }

    // Persistência de Settings com debounce
    private void ScheduleSaveSettings()
    {
        _saveTimer.Stop();
        _saveTimer.Start();
    }

    // Lógica de Velocidade de TTS
    private async Task AdjustTtsSpeedAsync(bool increase)
    {
        const double step = 0.1;
        if (increase)
        {
            _currentSettings.TtsSpeed = Math.Min(3.0, _currentSettings.TtsSpeed + step);
        }
        else
        {
            _currentSettings.TtsSpeed = Math.Max(0.5, _currentSettings.TtsSpeed - step);
        }

        _ttsService.SetRate(_currentSettings.TtsSpeed);
        ScheduleSaveSettings();

        // A velocidade fica também no perfil ativo (como a letra e o contraste do painel), senão volta no arranque.
        var profileService = App.GetService<IProfileService>();
        var activeProfile = await profileService.GetActiveProfileAsync();
        if (activeProfile != null)
        {
            activeProfile.TtsSpeed = _currentSettings.TtsSpeed;
            await profileService.SaveProfileAsync(activeProfile);
        }

        string msgFormat = _translationService.GetString("SettingsVM_TTS_Speed");
        await _ttsService.SpeakAsync(string.Format(msgFormat, _currentSettings.TtsSpeed.ToString("F1")), isPriority: true);
    }

    // Ajuda Contextualizada
    private async Task ProvideContextualHelpAsync()
    {
        if (ContentFrame.Content is Microsoft.UI.Xaml.Controls.Page page)
        {
            string helpKey = string.Empty;
            if (page is MainDashboardView)
            {
                helpKey = "Home_Help_TTS";
            }
            else if (page is SettingsHubView)
            {
                helpKey = "Settings_Help_TTS";
            }

            if (!string.IsNullOrEmpty(helpKey))
            {
                string helpText = _translationService.GetString(helpKey);
                if (!string.IsNullOrEmpty(helpText) && helpText != helpKey)
                {
                    _ttsService.Stop();
                    await _ttsService.SpeakAsync(helpText, isPriority: true);
                }
            }
        }
    }

    // Sequência de inicialização: TTS, configurações, boas-vindas, conexão do Braille
    // em segundo plano e, por fim, a verificação do scanner.
    private async Task StartStartupSequenceAsync()
    {
        _ttsService.Initialize(TtsPlayer);

        await LoadUserSettingsAsync();

        // Boas-vindas inicial (somente com o app ativado)
        bool activated = await App.GetService<ILicensingService>().IsActivatedAsync();
        if (activated && !_welcomeMessageSpoken)
        {
            _welcomeMessageSpoken = true;
            var welcomeTemplate = _translationService.GetString("Main_Welcome_Startup");
            await _ttsService.SpeakAsync(welcomeTemplate, isPriority: true);
        }

        // Conecta o leitor Braille em segundo plano.
        _ = InitializeBrailleAsync();

        await CheckScannerConnectionAsync();
    }

    // Inicializa a comunicação com o leitor Braille
    private async Task InitializeBrailleAsync()
    {
        bool connected = await _brailleDriver.ConnectAsync();
        UpdateBrailleUI(connected);
    }

    // Atualiza a UI e o Dashboard quando a conexão do leitor Braille muda.
    private void BrailleDriver_ConnectionChanged(object sender, bool isConnected)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            UpdateBrailleUI(isConnected);
            PropagateBrailleConnectionToDashboard(isConnected);
        });
    }

    // Repassa o estado de conexão do Braille ao ViewModel do Dashboard.
    private void PropagateBrailleConnectionToDashboard(bool isConnected)
    {
        try
        {
            var dashboardVm = App.GetService<MainDashboardViewModel>();
            if (dashboardVm != null) dashboardVm.IsBrailleConnected = isConnected;
        }
        catch
        {
            // best-effort
        }
    }

    // Página anterior/próxima do leitor Braille: pagina o controller e, se houver leitura carregada
    // ou o Braille já estiver dirigindo a fala, pausa a leitura para retomá-la no início da
    // página Braille recém-exibida.
    private async Task PanAndPauseReadingAsync(bool forward)
    {
        if (_brailleDisplayController == null) return;
        bool moved = forward ? await _brailleDisplayController.NextPageAsync() : await _brailleDisplayController.PreviousPageAsync();
        if (!moved) return;

        if (!_ttsService.IsReadingLoaded && !_brailleDrivingReading) return;

        _brailleDrivingReading = true;
        int pageStartInChunk = _brailleDisplayController.CurrentPageStartOffset;
        if (pageStartInChunk < 0) return;
        int offsetInPage = _currentTtsOffset + pageStartInChunk;

        ZendeRio.Infrastructure.Braille.BrailleLog.Log($"[Pan] leitura pausada; retoma em {offsetInPage} (página braille {pageStartInChunk} + chunk {_currentTtsOffset}).");

        DispatcherQueue.TryEnqueue(() =>
        {
            var dashboardVm = App.GetService<MainDashboardViewModel>();
            if (dashboardVm != null && dashboardVm.PauseForBrailleNavigationCommand.CanExecute(offsetInPage))
            {
                dashboardVm.PauseForBrailleNavigationCommand.Execute(offsetInPage);
            }
        });
    }

    // Processa a entrada do leitor Braille: paginação, roteamento de célula e demais comandos.
    private void BrailleDriver_InputReceived(object sender, BrailleInputEventArgs e)
    {
        // Com várias páginas no display, Esquerda/Direita paginam (e pausam a leitura).
        if (_brailleDisplayController != null && _brailleDisplayController.HasMultiplePages)
        {
            if (e.Key == BrailleKey.PanLeft || e.Key == BrailleKey.PanRight
                || (e.Chords != null && (Array.IndexOf(e.Chords, BrailleKey.PanLeft) >= 0
                                         || Array.IndexOf(e.Chords, BrailleKey.PanRight) >= 0)))
            {
                bool fwd = e.Key == BrailleKey.PanRight
                    || (e.Chords != null && Array.IndexOf(e.Chords, BrailleKey.PanRight) >= 0);
                _ = PanAndPauseReadingAsync(fwd);
                return;
            }
        }

        // Roteamento de célula: inicia a leitura a partir do caractere da célula tocada.
        if (e.Key == BrailleKey.CursorRouter && e.CellIndex >= 0 && _brailleDisplayController != null)
        {
            int offsetInChunk = _brailleDisplayController.GetTextOffsetForCell(e.CellIndex);
            if (offsetInChunk >= 0)
            {
                int offsetInPage = _currentTtsOffset + offsetInChunk;
                ZendeRio.Infrastructure.Braille.BrailleLog.Log($"[Router] célula {e.CellIndex} → offset {offsetInPage} (local {offsetInChunk} + chunk {_currentTtsOffset}).");
                DispatcherQueue.TryEnqueue(() =>
                {
                    var dashboardVm = App.GetService<MainDashboardViewModel>();
                    if (dashboardVm != null && dashboardVm.StartReadingAtOffsetCommand.CanExecute(offsetInPage))
                    {
                        dashboardVm.StartReadingAtOffsetCommand.Execute(offsetInPage);
                    }
                });
                return;
            }
        }

        _brailleProcessor.ProcessInput(e);

        // Indicador visual das teclas pressionadas, limpo automaticamente depois de 1,5 s.
        DispatcherQueue.TryEnqueue(() =>
        {
            string keysPressed = string.Join("+", e.Chords).ToUpper();
            var connectedText = GetBrailleConnectedText();
            BrailleStatus.Text = string.IsNullOrEmpty(connectedText)
                ? $"BRAILLE: {keysPressed}"
                : $"{connectedText} · {keysPressed}";

            if (_brailleInputClearTimer == null)
            {
                _brailleInputClearTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1500) };
                _brailleInputClearTimer.Tick += (s, _) =>
                {
                    _brailleInputClearTimer.Stop();
                    // Volta para o texto de status normal
                    UpdateBrailleUI(_brailleDriver.IsConnected);
                };
            }
            _brailleInputClearTimer.Stop();
            _brailleInputClearTimer.Start();
        });
    }

    // Texto de "Braille conectado" com o modelo do dispositivo, ou vazio se desconectado.
    private string GetBrailleConnectedText()
    {
        if (_translationService == null || !_brailleDriver.IsConnected) return string.Empty;
        string fallback = _translationService.GetString("Main_Braille_Connected");
        return fallback.Contains("{0}") ? string.Format(fallback, _brailleDriver.DeviceModel) : fallback;
    }

    // Executa na thread de UI os comandos reconhecidos pelo processador Braille.
    private void BrailleCommandProcessor_CommandExecuted(object sender, BrailleCommand cmd)
    {
        DispatcherQueue.TryEnqueue(async () =>
        {
            switch (cmd)
            {
                case BrailleCommand.ToggleReadPause:
                    _ttsService.TogglePause();
                    break;

                case BrailleCommand.RepeatPage:
                    await _ttsService.RepeatPageAsync();
                    break;

                case BrailleCommand.NextTextUnit:
                    _ = PanAndPauseReadingAsync(forward: true);
                    break;

                case BrailleCommand.PreviousTextUnit:
                    _ = PanAndPauseReadingAsync(forward: false);
                    break;

                // Páginas do documento: a navegação de páginas do painel.
                case BrailleCommand.NextPage:
                    App.GetService<MainDashboardViewModel>()?.NextPageCommand.Execute(null);
                    break;

                case BrailleCommand.PreviousPage:
                    App.GetService<MainDashboardViewModel>()?.PreviousPageCommand.Execute(null);
                    break;
            }
        });
    }

    // Funções Auxiliares de UI para os Aparelhos Scanner / Braille
    private void UpdateBrailleUI(bool isConnected)
    {
        if (_translationService == null) return;

        if (isConnected)
        {
            var text = _translationService.GetString("Main_Braille_Connected");
            BrailleStatus.Text = text.Contains("{0}") ? string.Format(text, _brailleDriver.DeviceModel) : text;
            BrailleStatus.Foreground = BrailleIcon.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 255, 0));
        }
        else
        {
            BrailleStatus.Text = _translationService.GetString("Main_Braille_Disconnected");
            BrailleStatus.Foreground = BrailleIcon.Foreground = new SolidColorBrush(Colors.Gray);
        }
    }

    private async Task CheckScannerConnectionAsync()
    {
        StatusText.Text = _translationService.GetString("Main_Scanner_Searching");
        ScannerSpinner.IsActive = true;
        ScannerSpinner.Visibility = Visibility.Visible;

        // Aguarda ~2 s antes da varredura do scanner; a navegação só é configurada depois dela.
        await Task.Delay(2000);

        var hwnd = WindowNative.GetWindowHandle(this);
        bool isConnected = await _scannerService.InitializeAsync(hwnd);

        ScannerSpinner.IsActive = false;
        ScannerOverlay.Visibility = Visibility.Collapsed;

        UpdateScannerUI(isConnected);

        // Agora navega para o app
        _ = SetupNavigation();

        if (!isConnected)
        {
            await _ttsService.SpeakAsync(_translationService.GetString("Main_Scanner_NotFound_TTS"), isPriority: true);
        }

        _scannerStartupDone = true;
    }

    // Reage a conectar/desconectar o scanner com o app aberto — só fala depois da
    // verificação inicial (_scannerStartupDone).
    private void ScannerService_AvailabilityChanged(object sender, bool isAvailable)
    {
        DispatcherQueue.TryEnqueue(async () =>
        {
            UpdateScannerUI(isAvailable);

            if (!_scannerStartupDone) return;

            string key = isAvailable ? "Main_Scanner_Connected_TTS" : "Main_Scanner_Disconnected_TTS";
            await _ttsService.SpeakAsync(_translationService.GetString(key), isPriority: true);
        });
    }

    private void UpdateScannerUI(bool isConnected)
    {
        if (_translationService == null) return;

        if (isConnected)
        {
            ScannerStatus.Text = _translationService.GetString("Main_Scanner_Connected");
            ScannerStatus.Foreground = ScannerIcon.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 255, 0));
        }
        else
        {
            ScannerStatus.Text = _translationService.GetString("Main_Scanner_Disconnected");
            ScannerStatus.Foreground = ScannerIcon.Foreground = new SolidColorBrush(Colors.Gray);
        }
    }

    // Configuração de Dados do Usuário, Synthesizer (TTS) e Locais
    private async Task LoadUserSettingsAsync()
    {
        try
        {
            var settingsService = App.GetService<ISettingsService>();
            _currentSettings = await settingsService.LoadSettingsAsync();

            if (_currentSettings != null)
            {
                // Configura as configurações de frequência e voz iniciais do TTS
                _ttsService.SetRate(_currentSettings.TtsSpeed);
                _ttsService.SetVoice(_currentSettings.TtsVoiceId);
                _ttsService.SetMenuVoice(_currentSettings.MenuVoiceId);

                try
                {
                    var ocrService = App.GetService<ZendeRio.Core.Interfaces.IOcrService>();
                    ocrService?.SetLanguage(_currentSettings.OcrLanguage);
                }
                catch { }
            }
        }
        catch
        {
            // Manter valores defaults
        }
    }

    // Registro das rotas e navegação inicial
    private async Task SetupNavigation()
    {
        var navService = App.NavigationService as WindowsNavigationService;
        if (navService != null)
        {
            navService.Initialize(ContentFrame);

            // Registrar todas as rotas do aplicativo
            navService.Configure("initial_profile", typeof(ZendeRio.Views.InitialProfileView));
            navService.Configure("dashboard", typeof(ZendeRio.Views.MainDashboardView));
            navService.Configure("settings", typeof(ZendeRio.Views.SettingsHubView));
            navService.Configure("activation", typeof(ZendeRio.Views.ActivationView));
            // Biblioteca Digital
            navService.Configure("library_hub", typeof(ZendeRio.Views.DigitalLibraryHubView));
            navService.Configure("library_browser", typeof(ZendeRio.Views.DigitalLibraryBrowserView));
            navService.Configure("library_settings", typeof(ZendeRio.Views.LibrariesSettingsView));

            // Verifica licença local e de criação de perfil
            var licensingService = App.GetService<ILicensingService>();
            bool isActivated = await licensingService.IsActivatedAsync();

            if (!isActivated)
            {
                // Leva direto para a página de ativação do aplicativo
                navService.NavigateTo("activation", null);
            }
            else
            {
                var persistenceService = App.GetService<IPersistenceService>();
                var activeId = await persistenceService.GetActiveProfileIdAsync();
                if (activeId.HasValue)
                {
                    // Reativa o perfil ativo
                    var profileService = App.GetService<IProfileService>();
                    var activeProfile = await profileService.GetActiveProfileAsync();
                    await profileService.SetActiveProfileAsync(activeProfile);

                    navService.NavigateTo("dashboard", null);
                }
                else
                {
                    navService.NavigateTo("initial_profile", null);
                }
            }
        }
    }

    /// <summary>
    /// Navega para uma view específica do sistema.
    /// </summary>
    public async void NavigateToView(string navItemTag, NavigationTransitionInfo? transitionInfo = null)
    {
        Type? pageType = null;
        string announcementMessage = _translationService.GetString("Nav_To_Unknown");

        switch (navItemTag)
        {
            case "dashboard":
                pageType = typeof(MainDashboardView);
                announcementMessage = _translationService.GetString("Nav_To_Home");
                break;
            case "settings":
                pageType = typeof(SettingsHubView);
                announcementMessage = _translationService.GetString("Nav_To_Settings");
                break;
        }

        if (pageType != null && pageType != ContentFrame.CurrentSourcePageType)
        {
            // Navegação com transição animada
            ContentFrame.Navigate(pageType, null, transitionInfo ?? new EntranceNavigationTransitionInfo());

            // Interrompe falas antigas e anuncia que a tela foi alterada
            _ttsService.Stop();
            await _ttsService.SpeakAsync(announcementMessage, isPriority: true);
        }
    }

    // Botão "Salvar" do scanner: abre o modal de salvar do documento aberto, ou navega ao
    // Dashboard com o token correspondente.
    public void HandleHardwareSaveFromDashboard()
    {
        DispatcherQueue.TryEnqueue(async () =>
        {
            var vm = App.GetService<MainDashboardViewModel>();
            if (vm == null || !vm.HasText)
            {
                await _ttsService.SpeakAsync(_translationService.GetString("Hardware_Msg_NoDocumentToSave"), isPriority: true);
                return;
            }

            if (ContentFrame.Content is ZendeRio.Views.MainDashboardView)
            {
                if (vm.OpenSaveModalCommand.CanExecute(null))
                {
                    vm.OpenSaveModalCommand.Execute(null);
                }
            }
            else
            {
                ContentFrame.Navigate(typeof(ZendeRio.Views.MainDashboardView), "HardwareSave", new EntranceNavigationTransitionInfo());
                this.Activate();
            }
        });
    }

    // Botão "Imprimir Braille" do scanner: exige documento aberto e impressora Braille configurada.
    public void HandleHardwarePrintBrailleFromDashboard()
    {
        DispatcherQueue.TryEnqueue(async () =>
        {
            var vm = App.GetService<MainDashboardViewModel>();
            if (vm == null || !vm.HasText)
            {
                await _ttsService.SpeakAsync(_translationService.GetString("Hardware_Msg_NoDocumentToPrintBraille"), isPriority: true);
                return;
            }

            if (string.IsNullOrWhiteSpace(vm.ActiveProfile?.DefaultPrinterName))
            {
                await _ttsService.SpeakAsync(_translationService.GetString("Hardware_Msg_NoBraillePrinterConfigured"), isPriority: true);
                return;
            }

            if (ContentFrame.Content is ZendeRio.Views.MainDashboardView)
            {
                if (vm.PrintBrailleCommand.CanExecute(null))
                {
                    vm.PrintBrailleCommand.Execute(null);
                }
            }
            else
            {
                ContentFrame.Navigate(typeof(ZendeRio.Views.MainDashboardView), "HardwarePrintBraille", new EntranceNavigationTransitionInfo());
                this.Activate();
            }
        });
    }

    // Botão "Importar" do scanner: no Dashboard abre a entrada de importação; em outra view,
    // anuncia e navega ao Dashboard com o token correspondente.
    public void HandleHardwareImportFromDashboard()
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (ContentFrame.Content is ZendeRio.Views.MainDashboardView)
            {
                var vm = App.GetService<MainDashboardViewModel>();
                if (vm?.OpenImportEntryCommand.CanExecute(null) == true)
                {
                    vm.OpenImportEntryCommand.Execute(null);
                }
            }
            else
            {
                _ = _ttsService.SpeakAsync(_translationService.GetString("Main_TTS_OpeningImport"), isPriority: true);
                ContentFrame.Navigate(typeof(ZendeRio.Views.MainDashboardView), "HardwareImport", new EntranceNavigationTransitionInfo());
                this.Activate();
            }
        });
    }

    // Suporte a Conversão de cores HEX para WinUI
    private Color HexToColor(string hex)
    {
        try
        {
            hex = hex.Replace("#", "");
            if (hex.Length == 8) hex = hex.Substring(2); // Remove alpha antigo do XAML
            byte r = Convert.ToByte(hex.Substring(0, 2), 16);
            byte g = Convert.ToByte(hex.Substring(2, 2), 16);
            byte b = Convert.ToByte(hex.Substring(4, 2), 16);
            return Color.FromArgb(255, r, g, b);
        }
        catch
        {
            return Microsoft.UI.Colors.Yellow;
        }
    }

    private void MainWindow_Closed(object sender, WindowEventArgs args)
    {
    }

    // Fechar a janela (X / Alt+F4) passa por aqui: cancela o fechamento e delega ao modal de
    // saída, exceto quando a saída já foi aprovada.
    private void OnAppWindowClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (ZendeRio.Core.AppLifecycle.IsExitApproved)
        {
            return;
        }

        args.Cancel = true;
        _ = RequestExitAsync();
    }

    // Ponto único para encerrar o app: exibe o modal de saída compartilhado e aplica a escolha do usuário.
    public async Task RequestExitAsync()
    {
        // Guarda contra uma segunda execução enquanto o fluxo já está em andamento
        // (ver comentário em _isExitFlowRunning).
        if (ZendeRio.Core.AppLifecycle.IsExitApproved || _isExitFlowRunning) return;
        _isExitFlowRunning = true;
        try
        {
            var exitVm = (ContentFrame?.Content as MainDashboardView)?.ViewModel;
            bool hasContent = exitVm?.HasContent ?? false;

            string title = _translationService.GetString("Dashboard_Modal_Exit_Title");
            string message = _translationService.GetString(
                hasContent ? "Dashboard_Modal_Exit_Message_Save" : "Dashboard_Modal_Exit_Message_Plain");
            SharedExitModalTitle.Text = title;
            SharedExitModalMessage.Text = message;
            BtnSharedExitSave.Visibility = hasContent ? Visibility.Visible : Visibility.Collapsed;
            BtnSharedExitCancel.Tag = _translationService.GetString("Dashboard_Modal_Exit_Cancel_TTS");
            BtnSharedExitSave.Tag = _translationService.GetString("Dashboard_Modal_Exit_Save_TTS");
            BtnSharedExitConfirm.Tag = _translationService.GetString("Dashboard_Modal_Exit_Confirm_TTS");

            // Conteúdo de fundo bloqueado enquanto o modal estiver aberto.
            if (ContentFrame != null) ContentFrame.IsEnabled = false;

            AutomationProperties.SetName(SharedExitModal, $"{title}. {message}");
            _sharedExitModalTcs = new TaskCompletionSource<SharedExitChoice>();
            SharedExitModal.Visibility = Visibility.Visible;
            _sharedExitAnnouncementPrefix = _translationService.GetString("Dashboard_Modal_Exit_Open_TTS");
            BtnSharedExitCancel.Focus(FocusState.Programmatic);

            var choice = await _sharedExitModalTcs.Task;

            SharedExitModal.Visibility = Visibility.Collapsed;
            if (ContentFrame != null) ContentFrame.IsEnabled = true;
            _sharedExitModalTcs = null;

            switch (choice)
            {
                case SharedExitChoice.Confirm:
                    App.GetService<IDispatcherService>().ExitApp();
                    break;

                case SharedExitChoice.Save:
                    exitVm?.SaveBeforeExitCommand.Execute(null);
                    break;

                case SharedExitChoice.Cancel:
                    break; // permanece aberto, não faz nada
            }
        }
        finally
        {
            _isExitFlowRunning = false;
        }
    }

    private void SharedExitCancel_Click(object sender, RoutedEventArgs e)
    {
        _sharedExitModalTcs?.TrySetResult(SharedExitChoice.Cancel);
    }

    private void SharedExitSave_Click(object sender, RoutedEventArgs e)
    {
        _sharedExitModalTcs?.TrySetResult(SharedExitChoice.Save);
    }

    private void SharedExitConfirm_Click(object sender, RoutedEventArgs e)
    {
        _sharedExitModalTcs?.TrySetResult(SharedExitChoice.Confirm);
    }

    private enum SharedExitChoice { Cancel, Save, Confirm }

    /// <summary>
    /// Fala o texto do Tag do botão focado no modal de saída; no primeiro foco, precedido do
    /// anúncio de abertura do modal.
    /// </summary>
    private async void SharedExitButton_GotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is not Control control) return;
        // Com leitor de tela ativo, o próprio leitor anuncia o foco via AutomationProperties.
        if (_accessibility.IsScreenReaderActive) return;
        if (control.FocusState != FocusState.Keyboard && control.FocusState != FocusState.Programmatic && control.FocusState != FocusState.Pointer) return;

        if (control.Tag is not string text || string.IsNullOrEmpty(text)) return;

        // Primeiro foco: prefixo de abertura do modal antes da primeira fala
        if (!string.IsNullOrEmpty(_sharedExitAnnouncementPrefix))
        {
            text = $"{_sharedExitAnnouncementPrefix} {text}";
            _sharedExitAnnouncementPrefix = null;
        }

        await _ttsService.SpeakAsync(text, isPriority: true);
    }

    private TaskCompletionSource<SharedExitChoice>? _sharedExitModalTcs;

    // Prefixo de abertura do modal, falado uma única vez no primeiro foco.
    private string? _sharedExitAnnouncementPrefix;
}
