/*
 * Carries the outcome of a braille print request: the printer asked for, the printer used, the
 * transport and whether a fallback was used.
 */
namespace ZendeRio.Core.Models;

public sealed record BraillePrintResult(
    string RequestedPrinter,
    string PrinterUsed,
    BraillePrinterTransport Transport,
    bool UsedFallback);
