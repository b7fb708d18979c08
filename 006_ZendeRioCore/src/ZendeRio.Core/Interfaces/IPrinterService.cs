using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public interface IPrinterService
{
    /// <summary>
    /// Registra o app para impressão com o HWND da janela.
    /// </summary>
    public void RegisterForPrinting(IntPtr windowHandle, object printPreviewHost);

    /// <summary>Cancela o registro de impressão.</summary>
    public void UnregisterForPrinting();

    /// <summary>Lista as impressoras instaladas no Windows.</summary>
    public Task<IEnumerable<string>> GetInstalledPrintersAsync();

    /// <summary>Impressoras reconhecidas como braille.</summary>
    public Task<IReadOnlyList<BraillePrinterInfo>> GetBraillePrintersAsync();

    /// <summary>Envia o texto para a impressora braille em modo RAW.</summary>
    public Task<BraillePrintResult> PrintRawTextAsync(string printerName, string content);

    /// <summary>Imprime texto.</summary>
    public Task PrintTextAsync(string text, string documentName);

    /// <summary>Imprime texto em impressora específica.</summary>
    public Task PrintTextToPrinterAsync(string printerName, string text, string documentName);

    /// <summary>Imprime páginas por imagem, respeitando a ordem da lista.</summary>
    public Task PrintImagesToPrinterAsync(string printerName, IReadOnlyList<string> imagePaths, string documentName);

    /// <summary>Confere se a impressora está online antes de imprimir.</summary>
    public Task<bool> IsPrinterOnlineAsync(string printerName);
}
