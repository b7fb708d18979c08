/*
 * Backs a Braille printing screen. One command fills the printer-name list from the printer
 * service and selects the first entry. Another sends the entered text to the selected printer.
 * Each outcome sets a translated status message, and most outcomes are also spoken through the
 * text-to-speech service. Failures are logged and turned into status text instead of being
 * rethrown.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Application.ViewModels;

public partial class PrinterViewModel : ObservableObject
{
    private readonly IPrinterService _printerService;
    private readonly ITtsService _ttsService;
    private readonly ILoggerService _logger;
    private readonly ITranslationService _translationService;

    [ObservableProperty]
    private ObservableCollection<string> _printers;

    [ObservableProperty]
    private string _selectedPrinter;

    [ObservableProperty]
    private string _textToPrint;

    [ObservableProperty]
    private string _statusMessage;

    public PrinterViewModel(IPrinterService printerService, ITtsService ttsService, ILoggerService logger, ITranslationService translationService)
    {
        _printerService = printerService;
        _ttsService = ttsService;
        _logger = logger;
        _translationService = translationService;

        _printers = new();
        _textToPrint = "Escreva aqui o texto para imprimir em Braille...";
    }

    [RelayCommand]
    private async Task LoadPrintersAsync()
    {
        try
        {
            var list = await _printerService.GetBraillePrintersAsync();
            // The list is cleared only after the service call returns, so if that call throws, the
            // previous names stay shown. Only each printer's Name is kept.
            Printers.Clear();
            foreach (var p in list)
            {
                Printers.Add(p.Name);
            }

            // Selecting the first printer lets PrintAsync run without a manual choice. The count
            // is passed as the format argument, so three printers pass 3.
            if (Printers.Count > 0)
            {
                SelectedPrinter = Printers.First();
                StatusMessage = string.Format(_translationService.GetString("Printer_Status_Found"), Printers.Count);
                await _ttsService.SpeakAsync(string.Format(_translationService.GetString("Printer_TTS_Found"), Printers.Count));
            }
            else
            {
                StatusMessage = _translationService.GetString("Printer_Status_NoneIndex");
                await _ttsService.SpeakAsync(_translationService.GetString("Printer_TTS_NoneDetected"));
            }
        }
        catch (Exception ex)
        {
            // This path updates the status but speaks nothing.
            _logger.LogError("[PrinterVM] Falha ao listar impressoras", ex);
            StatusMessage = _translationService.GetString("Printer_Status_ListError");
        }
    }

    [RelayCommand]
    private async Task PrintAsync()
    {
        // The printer is checked before the text. Only a missing printer is announced by speech,
        // while empty text just sets the status.
        if (string.IsNullOrEmpty(SelectedPrinter))
        {
            StatusMessage = _translationService.GetString("Printer_Status_SelectFirst");
            await _ttsService.SpeakAsync(_translationService.GetString("Printer_TTS_NoneSelected"));
            return;
        }

        if (string.IsNullOrEmpty(TextToPrint))
        {
            StatusMessage = _translationService.GetString("Printer_Status_EmptyText");
            return;
        }

        try
        {
            // The status is set and spoken before the print call, so the user hears it before
            // waiting on the printer.
            StatusMessage = _translationService.GetString("Printer_Status_Sending");
            await _ttsService.SpeakAsync(_translationService.GetString("Printer_TTS_Printing"));
            await _printerService.PrintRawTextAsync(SelectedPrinter, TextToPrint);
            StatusMessage = _translationService.GetString("Printer_Status_Sent");
            await _ttsService.SpeakAsync(_translationService.GetString("Printer_TTS_Sent"));
        }
        catch (Exception ex)
        {
            _logger.LogError("[PrinterVM] Falha ao imprimir em braille", ex);
            // The exception message is matched exactly against fixed codes, and any other message
            // falls to the generic text. These strings are not looked up through the translation
            // service.
            StatusMessage = ex.Message switch
            {
                "IP_NOT_FOUND" or "PRINTER_NOT_FOUND" => "Impressora não encontrada.",
                "PRINTER_OFFLINE" => "Impressora offline.",
                "HTTP_FAILED" => "Falha no envio para a impressora.",
                "SPOOL_FAILED" => "Falha no envio pela ligação USB.",
                _ => "Erro ao imprimir."
            };
            // The same spoken message follows every print failure, whatever its code.
            await _ttsService.SpeakAsync(_translationService.GetString("Printer_TTS_NotDetected"));
        }
    }
}
