using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Application.Services;
using ZendeRio.Application.Services.Interfaces;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Models;
using ZendeRio.Core.Models.Science;

namespace ZendeRio.Application.ViewModels
{
    public partial class MainDashboardViewModel : ObservableObject
    {
        private async Task DoPrintInkToAsync(string printerName)
        {
            try
            {
                StatusMessage = _translationService.GetString("Dashboard_Status_PrintingInk");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_PrintingInk"), interrupt: true);

                var imagePaths = SessionPages
                    .Select(p => p.ImagePath)
                    .Where(p => !string.IsNullOrEmpty(p) && File.Exists(p))
                    .ToList();

                if (imagePaths.Count > 0 && imagePaths.Count == SessionPages.Count)
                {
                    await _printerService.PrintImagesToPrinterAsync(printerName, imagePaths!, "ZendeRio_V3_Doc");
                }
                else
                {
                    // Fallback for documents that don't have images generated (Raw Text)
                    var combinedText = string.Join("\r\n\r\n", SessionPages.Select(p => p.PageText));
                    await _printerService.PrintTextToPrinterAsync(printerName, combinedText, "ZendeRio_V3_Doc");
                }

                StatusMessage = _translationService.GetString("Dashboard_Status_PrintDone");
            }
            catch (Exception ex)
            {
                _logger.LogError("[Print Ink] Erro", ex);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_PrintInkError"), interrupt: true);
            }
            finally
            {
                StatusMessage = string.Empty;
            }
        }

        private async Task DoPrintBrailleToAsync(string printerName)
        {
            try
            {
                StatusMessage = _translationService.GetString("Dashboard_Status_PrintingBraille");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_PrintingBraille"), interrupt: true);
                var result = await _printerService.PrintRawTextAsync(printerName, RecognizedText);
                StatusMessage = _translationService.GetString("Dashboard_Status_SentBraille");
                if (result.UsedFallback)
                {
                    var key = result.Transport == BraillePrinterTransport.Network
                        ? "PrintBraille_TTS_FallbackUsb"
                        : "PrintBraille_TTS_FallbackNetwork";
                    await _ttsService.SpeakAsync(_translationService.GetString(key), interrupt: true);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[Print Braille] Erro", ex);
                var key = ex.Message switch
                {
                    "IP_NOT_FOUND"    => "PrintBraille_Error_IpNotFound",
                    "PRINTER_NOT_FOUND" => "PrintBraille_Error_NotFound",
                    "PRINTER_OFFLINE"   => "PrintBraille_Error_Offline",
                    "HTTP_FAILED"       => "PrintBraille_Error_HttpFailed",
                    "SPOOL_FAILED"      => "PrintBraille_Error_SpoolFailed",
                    _                   => "PrintBraille_Error_Generic"
                };
                await _ttsService.SpeakAsync(_translationService.GetString(key), interrupt: true);
            }
            finally
            {
                StatusMessage = string.Empty;
            }
        }

        [RelayCommand]
        private void OpenDigitalLibraries()
        {
            _ = Task.Run(() => _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_DigitalLibraries"), interrupt: true));
            _navigationService.NavigateTo("library_hub");
        }

        [RelayCommand]
        private void OpenSettings()
        {
            var sw = Core.Diagnostics.PerfLog.BeginSection("OpenSettings (click → navigate)");
            _ = Task.Run(() => _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SettingsPage"), interrupt: true));
            Core.Diagnostics.PerfLog.Mark("SpeakAsync dispatched via Task.Run", sw);
            _navigationService.NavigateTo("settings");
            Core.Diagnostics.PerfLog.EndSection("OpenSettings (click → navigate)", sw);
        }

        [RelayCommand]
        private void OpenUserSelection()
        {
            _navigationService.NavigateTo("initial_profile");
        }

        [ObservableProperty]
        private int _activeWordIndex = -1;

        [ObservableProperty]
        private int _highlightWordStart = 0;

        [ObservableProperty]
        private int _highlightWordLength = 0;

        [ObservableProperty]
        private WordBox? _currentImageHighlightBox;

        [ObservableProperty]
        private bool _hasImageHighlight = false;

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
        private int _currentPageIndex = 0;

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
        private UserProfile _activeProfile = default!;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanToggleMute))]
        private bool _isBrailleConnected = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ScannerIconOpacity))]
        private bool _isScannerConnected = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsLineReadingActive))]
        [NotifyPropertyChangedFor(nameof(IsTeleprompterActive))]
        [NotifyPropertyChangedFor(nameof(IsNormalReadingActive))]
        [NotifyPropertyChangedFor(nameof(IsReadingBlockModeEnabled))]
        private ReadingMode _activeReadingMode = ReadingMode.NormalReading;

        [ObservableProperty]
        private string _activeProfileName = default!;

        [ObservableProperty]
        private string _activeProfileFullName = default!;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HeaderTitle))]
        private string _documentTitle = default!;

        [ObservableProperty]
        private bool _isAiEnabled = false;

        [ObservableProperty]
        private bool _hasAiSubscription = false;
        
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(BlankWarningVisible))]
        [NotifyPropertyChangedFor(nameof(EmptyDocPromptVisible))]
        [NotifyPropertyChangedFor(nameof(IsProcessingOverEmpty))]
        [NotifyPropertyChangedFor(nameof(IsProcessingOverText))]
        private bool _isProcessing = false;

        [ObservableProperty]
        private string _statusMessage = default!;
    }
}
