/*
 * Reason codes read from LastFailureReason after ScanAsync returns null; None is 0.
 */
namespace ZendeRio.Core.Enums;

public enum ScanFailureReason
{
    None = 0,
    DeviceNotFound = 1,
    TransferFailed = 2,
    Unknown = 3,
}
