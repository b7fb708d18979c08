using ZendeRio.Core.Enums;

namespace ZendeRio.Core.Interfaces;

public interface IScannerService
{
    public event Func<ScannerButton, Task>? ButtonPressed;

    public Task<string?> ScanAsync();

    /// <summary>
    /// Motivo da última falha de varredura, consultado pelo chamador logo após um <c>ScanAsync</c>
    /// que retornou <c>null</c>. Distingue "scanner ausente" de "scanner presente, transferência falhou".
    /// </summary>
    public ScanFailureReason LastFailureReason { get; }
    public Task<string?> GetSerialNumberAsync();
    public Task<bool> InitializeAsync(IntPtr windowHandle);

    public bool IsAvailable { get; }
    public Task<bool> IsAvailableAsync();

    public event EventHandler<bool>? AvailabilityChanged;
}
