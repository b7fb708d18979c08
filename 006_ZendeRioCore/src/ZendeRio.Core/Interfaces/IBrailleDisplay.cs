using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public interface IBrailleDisplay
{
    public event EventHandler<BrailleInputEventArgs>? InputReceived;
    public event EventHandler<bool>? ConnectionChanged;

    public string DeviceModel { get; }

    /// <summary>
    /// Número de células. Um display BLE deve fixar o próprio <see cref="CellCount"/> como uma
    /// <c>readonly int</c> (ou inicializador) dentro de <see cref="ConnectAsync"/> — não como propriedade
    /// com getter condicional. Forasteiros (VM, sessão) leem esta propriedade imediatamente no
    /// <c>NotifyConnectionChanged(connected: true)</c>, e um getter que lê estado interno ainda não
    /// atribuído captura silenciosamente o placeholder (10) em vez do valor real.
    /// </summary>
    public int CellCount { get; }

    public Task<bool> ConnectAsync();
    public Task DisconnectAsync();
    public bool IsConnected { get; }

    public Task DisplayTextAsync(string text);
    public Task ClearAsync();
}
