/*
 * Printing and navigation commands for the dashboard. Ink printing prints the session's page
 * images only when every page has an image file on disk, and otherwise prints the joined page
 * texts. Braille printing sends the recognized text to the printer service, tells the user by
 * speech when the service used a fallback transport, and turns known error messages into spoken
 * translations. Both print paths set StatusMessage while working and clear it when they finish.
 * The navigation commands start a spoken announcement without waiting for it and then navigate by
 * route key.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Models;

namespace ZendeRio.Application.ViewModels
{
    public partial class MainDashboardViewModel : ObservableObject
    {
        private async Task DoPrintInkToAsync(string printerName)
        {
            try
            {
                StatusMessage = _translationService.GetString("Dashboard_Status_PrintingInk");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_PrintingInk"), isPriority: true);

                // Keeps only paths that are non-empty and point to an existing file, so missing or
                // deleted images drop out of the count.
                var imagePaths = SessionPages
                    .Select(p => p.ImagePath)
                    .Where(p => !string.IsNullOrEmpty(p) && File.Exists(p))
                    .ToList();

                // Images are used only when every page has one; for example, 3 pages with 2 valid
                // images gives 2 != 3, so the whole document goes out as text rather than with
                // pages missing. Pages are joined with a blank line between them.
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
                // The error is logged and spoken but not rethrown, so the caller's await always
                // completes normally.
                _logger.LogError("[Print Ink] Erro", ex);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_PrintInkError"), isPriority: true);
            }
            finally
            {
                // Runs after success or failure and also overwrites the done message just set.
                StatusMessage = string.Empty;
            }
        }

        private async Task DoPrintBrailleToAsync(string printerName)
        {
            try
            {
                StatusMessage = _translationService.GetString("Dashboard_Status_PrintingBraille");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_PrintingBraille"), isPriority: true);
                // Sends the single RecognizedText string, not the per-page SessionPages texts that
                // ink printing uses.
                var result = await _printerService.PrintRawTextAsync(printerName, RecognizedText);
                StatusMessage = _translationService.GetString("Dashboard_Status_SentBraille");
                // Speech is added only when the service reports a fallback, and the spoken key
                // depends on result.Transport.
                if (result.UsedFallback)
                {
                    var key = result.Transport == BraillePrinterTransport.Network
                        ? "PrintBraille_TTS_FallbackUsb"
                        : "PrintBraille_TTS_FallbackNetwork";
                    await _ttsService.SpeakAsync(_translationService.GetString(key), isPriority: true);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[Print Braille] Erro", ex);
                // Matches the exception message exactly, so any other text, including a different
                // casing, gets the generic message.
                var key = ex.Message switch
                {
                    "IP_NOT_FOUND"    => "PrintBraille_Error_IpNotFound",
                    "PRINTER_NOT_FOUND" => "PrintBraille_Error_NotFound",
                    "PRINTER_OFFLINE"   => "PrintBraille_Error_Offline",
                    "HTTP_FAILED"       => "PrintBraille_Error_HttpFailed",
                    "SPOOL_FAILED"      => "PrintBraille_Error_SpoolFailed",
                    _                   => "PrintBraille_Error_Generic"
                };
                await _ttsService.SpeakAsync(_translationService.GetString(key), isPriority: true);
            }
            finally
            {
                StatusMessage = string.Empty;
            }
        }

        [RelayCommand]
        private void OpenDigitalLibraries()
        {
            // The speech task is discarded, so navigation happens at once without waiting for the
            // announcement, and any failure inside that task is not seen here.
            _ = Task.Run(() => _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_DigitalLibraries"), isPriority: true));
            _navigationService.NavigateTo("library_hub");
        }

        [RelayCommand]
        private void OpenSettings()
        {
            // The handle returned here is passed to Mark and EndSection, which time the speech
            // dispatch and the navigation step.
            var sw = Core.Diagnostics.PerfLog.BeginSection("OpenSettings (click → navigate)");
            _ = Task.Run(() => _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SettingsPage"), isPriority: true));
            Core.Diagnostics.PerfLog.Mark("SpeakAsync dispatched via Task.Run", sw);
            _navigationService.NavigateTo("settings");
            Core.Diagnostics.PerfLog.EndSection("OpenSettings (click → navigate)", sw);
        }

        [RelayCommand]
        private void OpenUserSelection()
        {
            // Unlike the other two commands, this one navigates without a spoken announcement.
            _navigationService.NavigateTo("initial_profile");
        }
    }
}
