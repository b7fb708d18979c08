using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Application.ViewModels
{
    /// <summary>
    /// ViewModel da janela de Ativação do LeiaFácil.
    /// <para>
    /// Responsabilidades:
    /// <list type="bullet">
    /// <item><description>Exibir o Hardware ID (iD do Equipamento) único da máquina a partir do LicensingService.</description></item>
    /// <item><description>Permitir a cópia do ID com feedback TTS.</description></item>
    /// <item><description>Recolher o ficheiro de licença local (.lic) via IFilePickerService e validá-lo.</description></item>
    /// <item><description>Ler as mensagens de estado em voz alta.</description></item>
    /// </list>
    /// </para>
    /// </summary>
    public partial class ActivationViewModel : ObservableObject
    {
        private readonly ILicensingService _licensingService;
        private readonly ITtsService _ttsService;
        private readonly ITranslationService _translationService;
        private readonly IFilePickerService _filePickerService;
        private readonly ILoggerService _logger;

        // ========================================================
        // Propriedades observáveis
        // ========================================================

        /// <summary>Hardware ID único da máquina.</summary>
        [ObservableProperty]
        private string _hardwareId = string.Empty;

        /// <summary>Mensagem de estado actual da janela (ex.: instruções, sucesso, erro).</summary>
        [ObservableProperty]
        private string _statusMessage = string.Empty;

        /// <summary>Caminho do recurso do ícone do botão de cópia (alterna para o ícone de "copiado").</summary>
        [ObservableProperty]
        private string _copyIconPath = "ms-appx:///Assets/Icons/clipboard_copy.svg";

        /// <summary>Cor hexadecimal da mensagem de estado (azul em sucesso, vinho em erro).</summary>
        [ObservableProperty]
        private string _statusColorHex = "#8B0000";

        /// <summary>Evento disparado quando a activação for validada com sucesso.</summary>
        public event EventHandler? ActivationSuccess;

        // ========================================================
        // Construtor
        // ========================================================

        /// <summary>
        /// Inicializa o ViewModel com os serviços de licenciamento, TTS, tradução, seletor de ficheiros e logging.
        /// </summary>
        public ActivationViewModel(
            ILicensingService licensingService,
            ITtsService ttsService,
            ITranslationService translationService,
            IFilePickerService filePickerService,
            ILoggerService logger)
        {
            _licensingService = licensingService;
            _ttsService = ttsService;
            _translationService = translationService;
            _filePickerService = filePickerService;
            _logger = logger;

            // Obtém o Hardware ID único do equipamento via LicensingService.
            HardwareId = _licensingService.GetHardwareHash();
            StatusMessage = _translationService.GetString("Activation_Status_NotActivated");
        }

        // ========================================================
        // Comandos
        // ========================================================

        /// <summary>
        /// Copia o Hardware ID para a área de transferência com feedback visual e TTS de acessibilidade.
        /// </summary>
        [RelayCommand]
        private async Task CopyId()
        {
            var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
            dataPackage.SetText(HardwareId);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);

            var copiedMessage = _translationService.GetString("Activation_Msg_Copied");
            _ttsService.SpeakAsync(copiedMessage, isPriority: true);

            // Feedback de transição de ícone.
            CopyIconPath = "ms-appx:///Assets/Icons/clipboard_copied.svg";
            await Task.Delay(2000);
            CopyIconPath = "ms-appx:///Assets/Icons/clipboard_copy.svg";
        }

        /// <summary>
        /// Aciona a leitura em voz alta do iD do Equipamento.
        /// </summary>
        [RelayCommand]
        private async Task SpeakHardwareId()
        {
            var prefix = _translationService.GetString("Activation_ReadID_Prefix");
            await _ttsService.SpeakAsync($"{prefix} {HardwareId}", isPriority: true);
        }

        /// <summary>
        /// Abre o seletor de ficheiros, importa a licença .lic
        /// e a valida via LicensingService.
        /// </summary>
        [RelayCommand]
        private async Task ImportLicense()
        {
            try
            {
                var filePath = await _filePickerService.PickOpenFileAsync(new[] { ".lic" });
                if (string.IsNullOrEmpty(filePath))
                {
                    // Operação de importação cancelada pelo utilizador.
                    return;
                }

                var licenseInfo = await _licensingService.ActivateAsync(filePath);

                if (licenseInfo.IsValid)
                {
                    StatusColorHex = "#0056B3";
                    StatusMessage = _translationService.GetString("Activation_Status_Success");
                    await _ttsService.SpeakAsync(StatusMessage, isPriority: true);
                    ActivationSuccess?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    StatusColorHex = "#8B0000";
                    StatusMessage = _translationService.GetString("Activation_Status_Error");
                    await _ttsService.SpeakAsync(StatusMessage, isPriority: true);
                    _logger?.LogWarning($"Ativação recusada: ficheiro de licença inválido ('{filePath}').");
                }
            }
            catch (Exception ex)
            {
                StatusColorHex = "#8B0000";
                StatusMessage = string.Format(_translationService.GetString("Activation_Msg_ImportError"), ex.Message);
                await _ttsService.SpeakAsync(StatusMessage, isPriority: true);
                _logger?.LogError("Falha ao importar/activar a licença.", ex);
            }
        }

        // ========================================================
        // Acessibilidade
        // ========================================================

        /// <summary>
        /// Anuncia em voz alta a mensagem de boas-vindas desta janela.
        /// </summary>
        public async Task AnnounceStatus()
        {
            var welcomeMessage = _translationService.GetString("Activation_Welcome_TTS");
            await _ttsService.SpeakAsync(welcomeMessage, isPriority: true);
        }
    }
}
