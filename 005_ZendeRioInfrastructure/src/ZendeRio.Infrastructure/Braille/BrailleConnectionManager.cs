/*
 * Presents one braille display to the app while a USB driver and a Bluetooth driver run side by
 * side. The constructor wires both drivers' events, and their ConnectionChanged handlers decide
 * which driver _active points to. USB takes over whenever it connects and switches Bluetooth
 * retries off, while Bluetooth is promoted only when USB is not connected. Properties, output
 * calls and input forwarding read _active under _activeLock and then act outside the lock, so
 * subscribers only get input from the active transport.
 */
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Braille;

/// <summary>
/// Single IBrailleDisplay the app consumes. Runs USB and Bluetooth drivers in parallel:
/// whichever connects first becomes active; if both, USB wins. When USB detaches, the
/// BT driver is allowed to reconnect and on success becomes active. When BT drops, USB's
/// own retry loop will reclaim quickly when the cable is plugged back.
/// </summary>
public class BrailleConnectionManager : IBrailleDisplay, IDisposable
{
    private readonly object _activeLock = new();
    private readonly Focus14Driver _usb;
    private readonly Focus14BluetoothDriver _bt;
    private IBrailleDisplay? _active;

    public event EventHandler<BrailleInputEventArgs>? InputReceived;
    public event EventHandler<bool>? ConnectionChanged;

    public string DeviceModel
    {
        get
        {
            IBrailleDisplay? current;
            lock (_activeLock) current = _active;
            // With nothing active, the name falls back to a fixed model string.
            if (current is null) return "Focus 14 Blue";
            // Drivers already append their transport suffix; strip and unify.
            string? suffix = ReferenceEquals(current, _usb) ? "USB"
                          : ReferenceEquals(current, _bt)  ? "Bluetooth"
                          : null;
            string baseModel = current.DeviceModel ?? string.Empty;
            // Example: with Bluetooth active and the driver reporting "X (Bluetooth)", the suffix
            // is cut to "X" and then added back as "X (Bluetooth)". The i > 0 check leaves a name
            // that starts with the suffix unchanged.
            int i = baseModel.IndexOf(" (Bluetooth)", StringComparison.OrdinalIgnoreCase);
            if (i > 0) baseModel = baseModel[..i];
            i = baseModel.IndexOf(" (USB)", StringComparison.OrdinalIgnoreCase);
            if (i > 0) baseModel = baseModel[..i];
            return suffix is null ? baseModel : $"{baseModel} ({suffix})";
        }
    }

    public bool IsConnected
    {
        get { lock (_activeLock) return _active?.IsConnected ?? false; }
    }

    public int CellCount
    {
        // 14 cells is reported when no transport is active.
        get { lock (_activeLock) return _active?.CellCount ?? 14; }
    }

    public BrailleConnectionManager(IBrailleTranslator translator)
    {
        if (translator is null) throw new ArgumentNullException(nameof(translator));
        BrailleLog.Log($"[Manager] Inicialização. Tradutor='{translator.TableName}'. Log path: {BrailleLog.Path}");

        _usb = new Focus14Driver(translator);
        _bt  = new Focus14BluetoothDriver(translator);

        _usb.InputReceived       += OnUsbInput;
        _usb.ConnectionChanged   += OnUsbConnectionChanged;
        _bt.InputReceived        += OnBtInput;
        _bt.ConnectionChanged    += OnBtConnectionChanged;
    }

    public async Task<bool> ConnectAsync()
    {
        BrailleLog.Log("[Manager] ConnectAsync: a iniciar USB + BT em paralelo.");
        var usbTask = _usb.ConnectAsync();
        var btTask  = _bt.ConnectAsync();
        // Returns as soon as either driver's connect task finishes, while the other keeps running
        // and can still take over later through its ConnectionChanged handler. The result reads
        // _active, which only those handlers set.
        try { await Task.WhenAny(usbTask, btTask); } catch { /* swallow */ }
        BrailleLog.Log($"[Manager] ConnectAsync: terminou. IsConnected={IsConnected}, modelo={DeviceModel}.");
        return IsConnected;
    }

    public async Task DisconnectAsync()
    {
        await _usb.DisconnectAsync();
        await _bt.DisconnectAsync();
        // _active is cleared after both disconnects complete, and no ConnectionChanged is raised
        // here.
        lock (_activeLock) _active = null;
    }

    public async Task DisplayTextAsync(string text)
    {
        IBrailleDisplay? target;
        // The target is taken under the lock and awaited outside it, since await is not allowed
        // inside a lock block; with nothing active the text is dropped.
        lock (_activeLock) target = _active;
        if (target is not null) await target.DisplayTextAsync(text);
    }

    public async Task ClearAsync()
    {
        IBrailleDisplay? target;
        lock (_activeLock) target = _active;
        if (target is not null) await target.ClearAsync();
    }

    private void OnUsbConnectionChanged(object? sender, bool isConnected)
    {
        if (isConnected)
        {
            PromoteActive(_usb, "USB");
            // While USB is alive, no need for BT to keep retrying.
            _bt.SetReconnectEnabled(false);
            return;
        }

        // USB lost — clear active if it was us, and tell BT to start hunting.
        lock (_activeLock)
        {
            if (ReferenceEquals(_active, _usb)) _active = null;
        }
        // Reported as a disconnect even while Bluetooth is up, because _active is now null until a
        // Bluetooth connect event promotes it.
        ConnectionChanged?.Invoke(this, false);
        _bt.SetReconnectEnabled(true);
    }

    private void OnBtConnectionChanged(object? sender, bool isConnected)
    {
        if (isConnected)
        {
            // USB always takes precedence when it is connected.
            if (_usb.IsConnected) return;
            PromoteActive(_bt, "Bluetooth");
            return;
        }

        lock (_activeLock)
        {
            if (ReferenceEquals(_active, _bt)) _active = null;
        }
        // A Bluetooth drop is reported only when USB is not connected, since otherwise the app is
        // still served over USB.
        if (!_usb.IsConnected)
            ConnectionChanged?.Invoke(this, false);
    }

    private void PromoteActive(IBrailleDisplay driver, string label)
    {
        bool changed;
        lock (_activeLock)
        {
            // ConnectionChanged(true) fires only when the active driver actually changes, so a
            // repeated connect report from the same driver stays silent; the event is raised after
            // leaving the lock.
            changed = !ReferenceEquals(_active, driver);
            _active = driver;
        }
        if (changed)
        {
            BrailleLog.Log($"[Manager] Transporte activo: {label} ({driver.DeviceModel}).");
            ConnectionChanged?.Invoke(this, true);
        }
    }

    private void OnUsbInput(object? sender, BrailleInputEventArgs e)
    {
        IBrailleDisplay? active;
        lock (_activeLock) active = _active;
        // Input from the standby transport is discarded, so subscribers see keys from one
        // transport only.
        if (ReferenceEquals(active, _usb)) InputReceived?.Invoke(this, e);
    }

    private void OnBtInput(object? sender, BrailleInputEventArgs e)
    {
        IBrailleDisplay? active;
        lock (_activeLock) active = _active;
        if (ReferenceEquals(active, _bt)) InputReceived?.Invoke(this, e);
    }

    public void Dispose()
    {
        // Each driver is disposed in its own try, so a failure in USB does not skip Bluetooth.
        try { _usb.Dispose(); } catch { }
        try { _bt.Dispose();  } catch { }
    }
}
