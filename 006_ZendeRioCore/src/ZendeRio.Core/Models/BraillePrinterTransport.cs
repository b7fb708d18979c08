namespace ZendeRio.Core.Models;

/// <summary>Como a impressora aceita bytes brutos do app.</summary>
public enum BraillePrinterTransport
{
    /// <summary>Não deu para determinar com confiança.</summary>
    Unknown = 0,

    /// <summary>Porta USB / USBPRINT.</summary>
    Usb = 1,

    /// <summary>Impressão via rede.</summary>
    Network = 2,
}
