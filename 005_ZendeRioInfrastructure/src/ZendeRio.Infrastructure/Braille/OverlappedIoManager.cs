/*
 * Runs a background thread that keeps one asynchronous 64-byte read pending on a device handle and
 * raises DataReceived with each completed chunk. The worker queues the first read, then waits
 * alertably so the completion routine runs on that same thread. Each successful completion copies
 * the data, unpins its memory and queues the next read. An error or zero-byte completion stops the
 * loop and raises ErrorOccurred.
 */
namespace ZendeRio.Infrastructure.Braille;

using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

/// <summary>
/// Gerencia leituras USB continuas e não-bloqueantes reais via ReadFileEx no Windows.
/// Garante que o buffer de leitura e a estrutura OVERLAPPED continuem alocados e fixados
/// até que a leitura seja concluída pelo kernel.
/// </summary>
public class OverlappedIoManager : IDisposable
{
    private SafeFileHandle _handle;
    private Thread _workerThread;
    private bool _isRunning;
    /// <summary>
    /// Kept in a field so the delegate stays reachable while native code holds a pointer to it
    /// across pending reads.
    /// </summary>
    private readonly IOCompletionCallback _onReadCompleted;
    private byte[] _currentBuffer;
    private GCHandle _bufferHandle;
    private GCHandle _overlappedHandle;

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void IOCompletionCallback(uint errorCode, uint numBytes, nint lpOverlapped);

    [DllImport("kernel32.dll", EntryPoint = "ReadFileEx", SetLastError = true)]
    private static extern bool ReadFileEx(
        SafeFileHandle hFile,
        [Out] byte[] lpBuffer,
        uint nNumberOfBytesToRead,
        nint lpOverlapped,
        IOCompletionCallback lpCompletionRoutine);

    [DllImport("kernel32.dll", EntryPoint = "CancelIoEx", SetLastError = true)]
    private static extern bool CancelIoEx(SafeFileHandle hFile, nint lpOverlapped);

    [DllImport("kernel32.dll", EntryPoint = "SleepEx", SetLastError = true)]
    private static extern uint SleepEx(uint dwMilliseconds, bool bAlertable);

    public event Action<byte[]>? DataReceived;
    public event Action<int>? ErrorOccurred;

    public OverlappedIoManager(SafeFileHandle handle)
    {
        _handle = handle;
        _onReadCompleted = new IOCompletionCallback(ReadCompleted);
    }

    public void Start()
    {
        if (_isRunning) return;
        _isRunning = true;
        _workerThread = new Thread(WorkerLoop)
        {
            IsBackground = true,
            Name = "Focus14_IO"
        };
        _workerThread.Start();
    }

    public void Stop()
    {
        _isRunning = false;
        if (_handle != null && !_handle.IsClosed)
        {
            // A zero overlapped pointer cancels all pending I/O on this handle from this process,
            // so the outstanding read completes and the alertable wait returns.
            CancelIoEx(_handle, 0);
        }
        // Aguarda a thread de alertable IO encerrar (timeout de 500ms para segurança)
        if (_workerThread != null && _workerThread.IsAlive)
        {
            // If the join times out, the method returns here and the pinned handles are left
            // allocated.
            if (!_workerThread.Join(500)) return;
        }
        FreeHandles();
    }

    private void WorkerLoop()
    {
        try
        {
            // With no read queued, no completion can ever run, so the thread reports and exits.
            if (!QueueRead())
            {
                ErrorOccurred?.Invoke(Marshal.GetLastWin32Error());
                return;
            }

            // The 1000 ms timeout bounds how long the loop takes to notice _isRunning turning
            // false when no completion arrives.
            while (_isRunning)
            {
                // SleepEx alertable suspende a thread e permite que o kernel dispare
                // o callback ReadCompleted no mesmo thread antes de retornar.
                SleepEx(1000, true);
            }
        }
        catch (Exception)
        {
            ErrorOccurred?.Invoke(-1);
        }
    }

    private bool QueueRead()
    {
        if (!_isRunning) return false;

        _currentBuffer = new byte[64];
        _bufferHandle = GCHandle.Alloc(_currentBuffer, GCHandleType.Pinned);
        _overlappedHandle = GCHandle.Alloc(new NativeOverlapped(), GCHandleType.Pinned);

        bool success = ReadFileEx(
            _handle,
            _currentBuffer,
            (uint)_currentBuffer.Length,
            _overlappedHandle.AddrOfPinnedObject(),
            _onReadCompleted);

        if (!success)
        {
            FreeHandles();
            return false;
        }

        return true;
    }

    private void ReadCompleted(uint errorCode, uint numBytes, IntPtr lpOverlapped)
    {
        // After Stop, a completion from the cancelled read only releases its pinned memory and
        // raises no event.
        if (!_isRunning)
        {
            FreeHandles();
            return;
        }

        if (errorCode == 0 && numBytes > 0)
        {
            byte[] received = new byte[numBytes];
            // The copy is needed because the next QueueRead replaces _currentBuffer; for example,
            // numBytes 12 yields a 12-byte array taken from the 64-byte buffer.
            Array.Copy(_currentBuffer, received, numBytes);
            DataReceived?.Invoke(received);

            // Libera os handles desta leitura e enfileira a próxima imediatamente
            FreeHandles();
            // Handles are freed first because QueueRead overwrites both GCHandle fields, and the
            // old pins could not be released afterwards.
            if (!QueueRead())
            {
                ErrorOccurred?.Invoke(Marshal.GetLastWin32Error());
            }
        }
        else
        {
            FreeHandles();
            _isRunning = false;
            ErrorOccurred?.Invoke((int)errorCode);
        }
    }

    private void FreeHandles()
    {
        // The IsAllocated checks let Stop, ReadCompleted and QueueRead all call this without
        // double-freeing.
        if (_bufferHandle.IsAllocated)
            _bufferHandle.Free();
        if (_overlappedHandle.IsAllocated)
            _overlappedHandle.Free();
    }

    public void Dispose()
    {
        Stop();
    }
}
