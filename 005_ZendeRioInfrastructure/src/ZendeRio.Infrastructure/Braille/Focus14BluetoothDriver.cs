/*
 * Drives a Focus braille display over a Bluetooth serial (COM) link. A DeviceWatcher on paired
 * Bluetooth devices looks for a name matching one of the Focus prefixes, stores that device's MAC
 * and id, and starts a background loop that keeps opening the outgoing COM port for that MAC until
 * it succeeds. Once the port is open, a dedicated thread reads bytes, reassembles packets through
 * FocusPacketParser, raises InputReceived, and applies model and cell count from info packets.
 * Display writes go through SendPacket. Connect and Cleanup serialize on _lock, and
 * ConnectionChanged fires only when _isConnected actually flips.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;

namespace ZendeRio.Infrastructure.Braille
{
    public partial class Focus14BluetoothDriver : IBrailleDisplay, IDisposable
    {
        // RFCOMM COM serial (valores típicos: 9600, 19200, 57600, 115200).
        private const int BaudRate = 57600;

        /// <summary>
        /// Null while disconnected; set only in TryConnectViaComPort and cleared by Cleanup or a
        /// failed open.
        /// </summary>
        private SerialPort? _port;
        private Thread? _readThread;
        /// <summary>
        /// Cancelled by Cleanup so that ReadLoop leaves its while loop.
        /// </summary>
        private CancellationTokenSource? _readCts;
        private CancellationTokenSource? _reconnectCts;
        /// <summary>
        /// Checked with IsCompleted before a new loop is started, so normally only one reconnect
        /// loop runs at a time.
        /// </summary>
        private Task? _reconnectTask;
        private DeviceWatcher? _watcher;
        /// <summary>
        /// Volatile because the reconnect loop reads it on a pool thread while SetReconnectEnabled
        /// writes it from the caller's thread; starts true, so the loop runs as soon as a target is
        /// found.
        /// </summary>
        private volatile bool _reconnectEnabled = true;
        /// <summary>
        /// Changed only through UpdateConnectionState; ReadLoop's loop condition and the reconnect
        /// loop both poll it.
        /// </summary>
        private bool _isConnected;
        private readonly object _lock = new();
        /// <summary>
        /// Kept until an info packet reports a non-empty model name.
        /// </summary>
        private string _detectedModel = "Focus 14 Blue";
        /// <summary>
        /// Every write packet uses this as its payload length and as arg1, so it must match the
        /// display; an info packet with a different positive count replaces it.
        /// </summary>
        private int _cellCount = 14;
        /// <summary>
        /// MAC as 12 uppercase hex digits, e.g. address 0x1122AABBCC becomes "001122AABBCC". Null
        /// means no target, which also stops the reconnect loop at its next check.
        /// </summary>
        private string? _targetBluetoothAddressHex;
        /// <summary>
        /// Compared with the id in watcher Removed events to decide whether the lost device is the
        /// connected one.
        /// </summary>
        private string? _targetDeviceId;
        private readonly IBrailleTranslator _translator;

        /// <summary>
        /// Raised on the read thread, so subscribers must marshal to their own thread if needed.
        /// </summary>
        public event EventHandler<BrailleInputEventArgs>? InputReceived;
        public event EventHandler<bool>? ConnectionChanged;

        public string DeviceModel => _detectedModel;
        public bool IsConnected => _isConnected;
        public int CellCount => _cellCount;

        /// <summary>
        /// The watcher starts inside the constructor, so discovery and connection attempts can
        /// begin before the caller subscribes to the events.
        /// </summary>
        public Focus14BluetoothDriver(IBrailleTranslator translator)
        {
            _translator = translator ?? throw new ArgumentNullException(nameof(translator));
            InitializeWatcher();
        }

        /// <summary>Inicia o DeviceWatcher Bluetooth para detetar (e re-detetar) a Focus BT emparelhada assim que
        /// fica visível ao SO.</summary>
        private void InitializeWatcher()
        {
            try
            {
                // Restricts the watcher to paired devices; unpaired displays are never reported.
                var selector = BluetoothDevice.GetDeviceSelectorFromPairingState(pairingState: true);
                BrailleLog.Log($"[Focus14BT] InitializeWatcher (COM). Prefixos: [{string.Join(", ", NamePrefixes)}]");
                _watcher = DeviceInformation.CreateWatcher(selector);
                _watcher.Added += OnDeviceAdded;
                _watcher.Removed += OnDeviceRemoved;
                _watcher.EnumerationCompleted += (s, e) => BrailleLog.Log("[Focus14BT] Watcher: enumeração inicial completa.");
                _watcher.Stopped += (s, e) => BrailleLog.Log("[Focus14BT] Watcher: parado.");
                // Started only after all handlers are attached, so no early Added event is lost.
                _watcher.Start();
                BrailleLog.Log("[Focus14BT] Watcher: started.");
            }
            catch (Exception ex)
            {
                // A watcher failure is only logged; ConnectAsync can still find the device with
                // its one-shot scan.
                BrailleLog.Log($"[Focus14BT] Falha a iniciar watcher: {ex.Message}");
            }
        }

        /// <summary>
        /// Since IsFocusName also accepts Contains, the order of this list does not matter and a
        /// prefix anywhere in the name matches.
        /// </summary>
        private static readonly string[] NamePrefixes =
            { "Focus 14 BT", "Focus 14", "F14", "Focus 40 BT", "Focus 40", "Focus 80 BT", "Focus 80" };

        /// <summary>
        /// Example: "My Focus 40 BT" matches through Contains even though it does not start with a
        /// prefix; null or empty names never match.
        /// </summary>
        private bool IsFocusName(string? name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            return NamePrefixes.Any(p =>
                name.StartsWith(p, StringComparison.OrdinalIgnoreCase)
                || name.Contains(p, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Async void watcher callback: it filters by name, resolves the MAC, records the target
        /// and starts the reconnect loop. Failures to resolve the device are logged and end the
        /// handler early.
        /// </summary>
        private async void OnDeviceAdded(DeviceWatcher sender, DeviceInformation args)
        {
            bool match = IsFocusName(args.Name);
            BrailleLog.Log($"[Focus14BT] Watcher.Added: name='{args.Name}' id='{args.Id}' match={match}");
            if (!match) return;

            string addrHex;
            try
            {
                var device = await BluetoothDevice.FromIdAsync(args.Id);
                if (device == null)
                {
                    BrailleLog.Log("[Focus14BT] FromIdAsync devolveu null — sem permissão ou device sumiu.");
                    return;
                }
                // X12 pads to 12 hex digits, matching the format that FindComPortForBluetoothMac
                // receives.
                addrHex = device.BluetoothAddress.ToString("X12");
                // Only the address is kept, so the BluetoothDevice is released right away.
                device.Dispose();
            }
            catch (Exception ex)
            {
                BrailleLog.Log($"[Focus14BT] FromIdAsync excepção: {ex.Message}");
                return;
            }

            BrailleLog.Log($"[Focus14BT] >>> FOCUS BT DETETADA: '{args.Name}' MAC={addrHex}");
            // Each matching Added event overwrites the target, so the most recently reported Focus
            // wins.
            _targetBluetoothAddressHex = addrHex;
            _targetDeviceId = args.Id;

            // Arranca o loop de persistência se ainda não está. Ele tenta conectar até conseguir.
            if (_reconnectTask == null || _reconnectTask.IsCompleted)
            {
                _reconnectCts = new CancellationTokenSource();
                _reconnectTask = KeepTryingToConnectAsync(_reconnectCts.Token);
            }
        }

        /// <summary>
        /// Acts only when the removed id is the connected target; otherwise the event is just
        /// logged.
        /// </summary>
        private async void OnDeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            try
            {
                BrailleLog.Log($"[Focus14BT] Watcher.Removed: id='{args.Id}'");
                if (_targetBluetoothAddressHex != null && _isConnected && args.Id == _targetDeviceId)
                {
                    await DisconnectAsync();
                    // Clearing the target makes the loop's while condition false even if it is
                    // between checks, and cancellation also wakes it from Task.Delay.
                    _targetBluetoothAddressHex = null;
                    _reconnectCts?.Cancel();
                }
            }
            catch (Exception ex)
            {
                BrailleLog.Log($"[Focus14BT] OnDeviceRemoved excepção: {ex.Message}");
            }
        }

        /// <summary>
        /// Repeated calls with the same value do nothing.
        /// </summary>
        public void SetReconnectEnabled(bool enabled)
        {
            if (_reconnectEnabled == enabled) return;
            _reconnectEnabled = enabled;
            BrailleLog.Log($"[Focus14BT] Reconnect enabled = {enabled}.");
            if (!enabled)
            {
                // Desligar o reconnect agressivo: parar o loop e fechar a COM.
                DisconnectAsync();
            }
            else
            {
                EnsureReconnectLoop();
            }
        }

        /// <summary>
        /// Restarts the persistence loop only when a target is known and no loop is active.
        /// </summary>
        private void EnsureReconnectLoop()
        {
            if (_targetBluetoothAddressHex == null) return;
            if (_reconnectTask != null && !_reconnectTask.IsCompleted) return;
            _reconnectCts?.Cancel();
            _reconnectCts = new CancellationTokenSource();
            _reconnectTask = KeepTryingToConnectAsync(_reconnectCts.Token);
        }

        /// <summary>Loop em background que tenta reconectar enquanto há uma Focus alvo. Backoff: 2s nas
        /// primeiras 2 falhas, depois 10s. Termina quando o token é cancelado, o alvo deixa de existir ou o
        /// reconnect é desativado.</summary>
        private async Task KeepTryingToConnectAsync(CancellationToken token)
        {
            BrailleLog.Log("[Focus14BT] Loop de persistência INICIADO.");
            int consecutiveFailures = 0;
            while (!token.IsCancellationRequested && _targetBluetoothAddressHex != null && _reconnectEnabled)
            {
                // While connected, the loop only polls every 2 s, so a drop is noticed within
                // about that interval.
                if (_isConnected)
                {
                    consecutiveFailures = 0;
                    try { await Task.Delay(2000, token); }
                    catch (TaskCanceledException) { break; }
                    continue;
                }

                try
                {
                    BrailleLog.Log("[Focus14BT] Loop: a tentar conectar...");
                    // Runs synchronously on the loop's thread and takes _lock, so it cannot
                    // overlap a Cleanup.
                    bool ok = TryConnectViaComPort(_targetBluetoothAddressHex);
                    if (ok)
                    {
                        BrailleLog.Log("[Focus14BT] Loop: CONECTADO.");
                        consecutiveFailures = 0;
                        // No delay after a success; the next pass sees _isConnected and enters the
                        // 2 s poll.
                        continue;
                    }
                    consecutiveFailures++;
                    int delayMs = consecutiveFailures >= 3 ? 10000 : 2000;
                    // The equality test logs the firmware warning only once per streak of
                    // failures.
                    if (consecutiveFailures == 3)
                    {
                        BrailleLog.Log("[Focus14BT] AVISO: 3 falhas seguidas a abrir COM3. A Focus 14 desliga o serviço Bluetooth SPP quando entra em modo USB (comportamento de firmware). Para retomar BT, desliga e volta a ligar a linha. A continuar a tentar a cada 10 s.");
                    }
                    BrailleLog.Log($"[Focus14BT] Loop: falha; retry em {delayMs / 1000} s.");
                    await Task.Delay(delayMs, token);
                }
                catch (TaskCanceledException)
                {
                    // Cancellation during Task.Delay ends the loop instead of being counted as a
                    // failure.
                    break;
                }
                catch (Exception ex)
                {
                    // Other exceptions still advance the counter, so they affect the length of
                    // later waits, but this retry always waits 2 s.
                    consecutiveFailures++;
                    BrailleLog.Log($"[Focus14BT] Loop excepção: {ex.Message}. Retry em 2 s.");
                    try { await Task.Delay(2000, token); }
                    catch (TaskCanceledException) { break; }
                }
            }
            BrailleLog.Log("[Focus14BT] Loop de persistência TERMINADO.");
        }

        /// <summary>Tenta fazer a ligação BT com a Focus. Se o watcher ainda não a viu, procura-a entre os
        /// dispositivos BT emparelhados → BluetoothDevice.FromIdAsync; depois chama TryConnectViaComPort.</summary>
        /// <returns>true se a porta COM foi aberta; false se não encontrou ou falhou.</returns>
        public async Task<bool> ConnectAsync()
        {
            // The scan runs only when no target is known yet; otherwise the stored MAC is used
            // directly. Exceptions from the scan are not caught here and reach the caller. This
            // method does not start the reconnect loop.
            if (_targetBluetoothAddressHex == null)
            {
                // Watcher ainda não viu a Focus, scan ad-hoc como fallback.
                BrailleLog.Log("[Focus14BT] ConnectAsync: watcher ainda não viu Focus, scan one-shot...");
                var allDevices = await DeviceInformation.FindAllAsync(
                    BluetoothDevice.GetDeviceSelectorFromPairingState(pairingState: true));
                BrailleLog.Log($"[Focus14BT] ConnectAsync: scan devolveu {allDevices.Count} dispositivos BT emparelhados.");
                // Takes the first matching device in enumeration order.
                var device = allDevices.FirstOrDefault(d => IsFocusName(d.Name));
                if (device == null)
                {
                    BrailleLog.Log("[Focus14BT] ConnectAsync: nenhuma Focus BT emparelhada encontrada.");
                    return false;
                }
                var bThDevice = await BluetoothDevice.FromIdAsync(device.Id);
                if (bThDevice == null) return false;
                _targetBluetoothAddressHex = bThDevice.BluetoothAddress.ToString("X12");
                _targetDeviceId = device.Id;
                bThDevice.Dispose();
            }

            // Task.Run keeps the blocking port open off the caller's thread.
            return await Task.Run(() => TryConnectViaComPort(_targetBluetoothAddressHex));
        }

        /// <summary>Tenta abrir a porta COM Bluetooth 'Outgoing' associada ao MAC indicado, arranca a thread de
        /// leitura e envia o handshake inicial.</summary>
        private bool TryConnectViaComPort(string macHex)
        {
            // The lock keeps connect and Cleanup from interleaving; an existing connection returns
            // true without reopening.
            lock (_lock)
            {
                if (_isConnected) return true;

                var portName = FindComPortForBluetoothMac(macHex);
                // A null port name means no outgoing COM port was resolved for this MAC, which
                // counts as a normal failure for the retry loop.
                if (portName == null)
                {
                    BrailleLog.Log($"[Focus14BT] Nenhuma COM 'Outgoing' encontrada para MAC {macHex}. Verifica em 'control bthprops.cpl' → Portas COM se existe uma entrada Outgoing.");
                    return false;
                }

                BrailleLog.Log($"[Focus14BT] COM resolvida: {portName} (MAC {macHex}). A abrir a {BaudRate} 8N1...");
                try
                {
                    // The 500 ms read timeout makes Read return regularly, so ReadLoop can recheck
                    // cancellation and connection state.
                    _port = new SerialPort(portName, BaudRate, Parity.None, 8, StopBits.One)
                    {
                        ReadTimeout = 500,
                        WriteTimeout = 1000,
                        Handshake = Handshake.None,
                        DtrEnable = false,
                        RtsEnable = false
                    };
                    _port.Open();
                }
                catch (Exception ex)
                {
                    BrailleLog.Log($"[Focus14BT] Falha a abrir {portName}: HRESULT=0x{ex.HResult:X8} msg={ex.Message}");
                    // The half-built port is disposed and _port set back to null, so SendPacket
                    // treats the link as closed.
                    try { _port?.Dispose(); } catch { }
                    _port = null;
                    return false;
                }

                _readCts = new CancellationTokenSource();
                // State must be true before the thread starts, because ReadLoop's while condition
                // requires _isConnected. ConnectionChanged subscribers run here while _lock is
                // held.
                UpdateConnectionState(true);

                _readThread = new Thread(() => ReadLoop(_readCts.Token)) { IsBackground = true, Name = "Focus14BT.Read" };
                _readThread.Start();

                try
                {
                    // Reset de display + pedido de informação.
                    SendPacket(FocusPacketParser.PKT_QUERY);
                    // Query, extended-key config, then a write of _cellCount zero bytes (14 by
                    // default) that blanks every cell.
                    SendPacket(FocusPacketParser.PKT_CONFIG, FocusPacketParser.CFG_EXTKEY);
                    byte[] clear = new byte[_cellCount];
                    SendPacket(FocusPacketParser.PKT_WRITE, (byte)_cellCount, 0, 0, clear);
                }
                catch (Exception ex)
                {
                    // A handshake failure is only logged; the method still reports a successful
                    // connection.
                    BrailleLog.Log($"[Focus14BT] Handshake falhou: {ex.Message}");
                }

                BrailleLog.Log($"[Focus14BT] Conectado via porta COM Bluetooth.");
                return true;
            }
        }

        /// <summary>Lê a porta serial em loop, acumula bytes entre chamadas (pacotes Braille podem fragmentar)
        /// e despacha cada pacote completo ao parser.</summary>
        private void ReadLoop(CancellationToken token)
        {
            // Holds trailing bytes of a partial packet between reads.
            var accum = new System.IO.MemoryStream();
            byte[] readBuffer = new byte[256];
            try
            {
                // The loop ends on cancellation, when the state drops to disconnected, or when the
                // port is gone or closed.
                while (!token.IsCancellationRequested && _isConnected && _port != null && _port.IsOpen)
                {
                    int n;
                    try
                    {
                        n = _port.Read(readBuffer, 0, readBuffer.Length);
                    }
                    catch (TimeoutException)
                    {
                        // A timeout is routine; it just returns control to the loop condition.
                        continue;
                    }
                    if (n <= 0) continue;

                    byte[] combined;
                    // Example: with 3 leftover bytes stored and a read of n = 10, combined holds
                    // 13 bytes, the old 3 first.
                    if (accum.Length == 0)
                    {
                        combined = new byte[n];
                        Buffer.BlockCopy(readBuffer, 0, combined, 0, n);
                    }
                    else
                    {
                        combined = new byte[accum.Length + n];
                        // GetBuffer can return an array longer than the data, so only accum.Length
                        // bytes are copied.
                        Buffer.BlockCopy(accum.GetBuffer(), 0, combined, 0, (int)accum.Length);
                        Buffer.BlockCopy(readBuffer, 0, combined, (int)accum.Length, n);
                        // The accumulator is emptied before SplitPackets reports the new leftover.
                        accum.SetLength(0);
                    }

                    FocusPacketParser.SplitPackets(combined, combined.Length,
                        onPacket: packet =>
                        {
                            FocusPacketParser.ProcessSinglePacket(
                                packet,
                                onInput: args =>
                                {
                                    // Chord presses are labelled like "A+B"; single keys use the
                                    // key name.
                                    string label = args.Chords != null && args.Chords.Length > 0
                                        ? string.Join("+", args.Chords)
                                        : args.Key.ToString();
                                    BrailleLog.Log($"[Focus14BT] INPUT: {label} cell={args.CellIndex} pressed={args.IsPressed}");
                                    InputReceived?.Invoke(this, args);
                                },
                                onInfo: info =>
                                {
                                    // An empty model keeps the previous name.
                                    if (!string.IsNullOrEmpty(info.Model)) _detectedModel = info.Model;
                                    BrailleLog.Log($"[Focus14BT] INFO: manuf='{info.Manufacturer}' model='{info.Model}' fw='{info.Firmware}' cells={info.CellCount}");
                                    // Se o firmware declara uma largura diferente da atual, aplica-a e limpa o
                                    // display com o número correto de células.
                                    if (info.CellCount > 0 && info.CellCount != _cellCount)
                                    {
                                        int old = _cellCount;
                                        _cellCount = info.CellCount;
                                        BrailleLog.Log($"[Focus14BT] Largura do visor: {old} → {_cellCount} células.");
                                        try
                                        {
                                            byte[] clear = new byte[_cellCount];
                                            SendPacket(FocusPacketParser.PKT_WRITE, (byte)_cellCount, 0, 0, clear);
                                        }
                                        catch (Exception ex)
                                        {
                                            BrailleLog.Log($"[Focus14BT] Falha no clear pós-INFO: {ex.Message}");
                                        }
                                    }
                                },
                                null,
                                null);
                        },
                        leftover: out var leftover);

                    // An incomplete trailing packet is saved and prepended to the next read.
                    if (leftover.Length > 0) accum.Write(leftover, 0, leftover.Length);
                }
            }
            catch (Exception ex)
            {
                BrailleLog.Log($"[Focus14BT] ReadLoop excepção: HRESULT=0x{ex.HResult:X8} msg={ex.Message}");
            }
            finally
            {
                accum.Dispose();
                // Disparar a desconexão via Task.Run para não bloquear a thread de leitura.
                if (_isConnected)
                {
                    _ = Task.Run(() => DisconnectAsync());
                }
            }
        }

        /// <summary>
        /// Silently drops the packet when no port is open; write exceptions propagate to the
        /// caller.
        /// </summary>
        private void SendPacket(byte opCode, byte arg1 = 0, byte arg2 = 0, byte arg3 = 0, byte[]? payload = null)
        {
            if (_port == null || !_port.IsOpen) return;
            byte[] packet = FocusPacketParser.BuildPacket(opCode, arg1, arg2, arg3, payload);
            _port.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// Unlike the display methods, this one does not catch errors, so a failed write faults the
        /// returned task.
        /// </summary>
        public Task SendPacketAsync(byte opCode, byte arg1 = 0, byte arg2 = 0, byte arg3 = 0, byte[]? payload = null)
        {
            return Task.Run(() => SendPacket(opCode, arg1, arg2, arg3, payload));
        }

        /// <summary>
        /// Null text becomes empty; the translated cells are fitted to _cellCount and sent with
        /// that width. Errors are logged, not thrown.
        /// </summary>
        public Task DisplayTextAsync(string text)
        {
            return Task.Run(() =>
            {
                try
                {
                    byte[] cells = SimpleBrailleTranslator.FitToCells(_translator.Translate(text ?? string.Empty), _cellCount);
                    SendPacket(FocusPacketParser.PKT_WRITE, (byte)_cellCount, 0, 0, cells);
                }
                catch (Exception ex)
                {
                    BrailleLog.Log($"[Focus14BT] DisplayTextAsync excepção: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Sends the same all-zero write as the handshake; any exception is swallowed.
        /// </summary>
        public Task ClearAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    byte[] empty = new byte[_cellCount];
                    SendPacket(FocusPacketParser.PKT_WRITE, (byte)_cellCount, 0, 0, empty);
                }
                catch { }
            });
        }

        /// <summary>
        /// Only closes the link. If reconnect is enabled and a target is known, the persistence
        /// loop will reopen it at its next pass.
        /// </summary>
        public Task DisconnectAsync()
        {
            return Task.Run(() =>
            {
                lock (_lock)
                {
                    Cleanup();
                }
            });
        }

        private void Cleanup()
        {
            // Cancels first so ReadLoop stops; closing the port also ends any Read that is in
            // progress.
            _readCts?.Cancel();

            try { _port?.Close(); } catch { }
            try { _port?.Dispose(); } catch { }
            _port = null;

            // Subscribers get false only if the state was connected.
            UpdateConnectionState(false);
        }

        private void UpdateConnectionState(bool connected)
        {
            // Only a real transition raises the event; a second Cleanup while already disconnected
            // raises nothing.
            if (_isConnected != connected)
            {
                _isConnected = connected;
                ConnectionChanged?.Invoke(this, _isConnected);
            }
        }

        public void Dispose()
        {
            // Stops the reconnect loop and the watcher before closing the port, so neither can
            // reopen it afterwards.
            _reconnectCts?.Cancel();
            try { _watcher?.Stop(); } catch { }
            try { Cleanup(); } catch { }
        }
    }
}
