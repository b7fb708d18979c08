/*
 * Describes one braille printer: names, port, driver, transport and offline state.
 */
namespace ZendeRio.Core.Models;

public sealed record BraillePrinterInfo(string Name, string PortName, string DriverName, BraillePrinterTransport Transport, bool IsOffline);
