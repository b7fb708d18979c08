/*
 * Turns raw braille keyboard events into single app commands. ProcessInput gathers pressed keys
 * into a shared set under _lock. The first key after an idle period starts a 50 ms timer, and keys
 * that arrive before it fires join the same batch. When the timer fires, ExecuteAggregatedCommand
 * takes and clears the batch and first tries a Space-plus-dots chord lookup. If that gives
 * nothing, it falls back to the panning, panel and Dot8 keys, then raises CommandExecuted on a
 * thread-pool thread. Cursor-router presses skip the batching and fire at once.
 */
using ZendeRio.Core.Enums;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Braille;

public class BrailleCommandProcessor
{
    /// <summary>
    /// A set, so a key reported twice within one window counts once; it is read and cleared only
    /// under _lock.
    /// </summary>
    private readonly HashSet<BrailleKey> _accumulatedKeys = [];
    private readonly object _lock = new();
    /// <summary>
    /// Non-null while a batch window is open, and its presence is what stops later inputs from
    /// starting a second timer.
    /// </summary>
    private CancellationTokenSource? _debounceCts;
    private const int DebounceMs = 50;

    public event EventHandler<BrailleCommand>? CommandExecuted;

    public void ProcessInput(BrailleInputEventArgs e)
    {
        // Routing presses are acted on immediately, and their chords are never added to the
        // pending batch.
        if (e.Key == BrailleKey.CursorRouter)
        {
            CommandExecuted?.Invoke(this, BrailleCommand.ActivateRouting);
            return;
        }

        lock (_lock)
        {
            if (e.Chords != null && e.Chords.Length > 0)
            {
                foreach (var chord in e.Chords)
                {
                    _accumulatedKeys.Add(chord);
                }
            }

            if (e.Key != BrailleKey.None)
            {
                _accumulatedKeys.Add(e.Key);
            }

            // Later keys do not restart the timer, so the window is a fixed 50 ms from the first
            // key, not from the last.
            if (_debounceCts == null)
            {
                _debounceCts = new CancellationTokenSource();
                var token = _debounceCts.Token;
                Task.Delay(DebounceMs, token).ContinueWith(t =>
                {
                    if (t.IsCanceled) return;
                    ExecuteAggregatedCommand();
                }, TaskScheduler.Default);
            }
        }
    }

    private void ExecuteAggregatedCommand()
    {
        List<BrailleKey> activeKeys;
        lock (_lock)
        {
            // Snapshot and reset happen together under the lock, so keys arriving afterwards open
            // a fresh window instead of being lost or counted twice.
            activeKeys = [.. _accumulatedKeys];
            _accumulatedKeys.Clear();
            _debounceCts = null;
        }

        if (activeKeys.Count == 0) return;

        bool hasSpace = activeKeys.Contains(BrailleKey.Space);
        var dots = activeKeys.Where(k => k >= BrailleKey.Dot1 && k <= BrailleKey.Dot8).ToList();

        BrailleCommand command = BrailleCommand.None;

        // Space with no dots gives mask 0, which maps to None and so falls through to the
        // single-key rules.
        if (hasSpace)
        {
            command = MapChordToCommand(dots);
        }

        if (command == BrailleCommand.None)
        {
            command = MapSingleKeyToCommand(activeKeys);
        }

        if (command != BrailleCommand.None)
        {
            CommandExecuted?.Invoke(this, command);
        }
    }

    /// <summary>
    /// Sets one bit per dot, dot n as bit n-1, and looks up the exact combination; for example
    /// Space with dots 1 and 3 gives 1|4 = 5, ReadCurrentLine. Any extra dot changes the mask, so
    /// 1-3 plus 4 becomes 13, OpenSettings, and a combination not listed yields None.
    /// </summary>
    private BrailleCommand MapChordToCommand(List<BrailleKey> dots)
    {
        // Convert to a bitmask for easier chord reading
        int mask = 0;
        foreach (var d in dots)
        {
            switch (d)
            {
                case BrailleKey.Dot1: mask |= 1; break;
                case BrailleKey.Dot2: mask |= 2; break;
                case BrailleKey.Dot3: mask |= 4; break;
                case BrailleKey.Dot4: mask |= 8; break;
                case BrailleKey.Dot5: mask |= 16; break;
                case BrailleKey.Dot6: mask |= 32; break;
                case BrailleKey.Dot7: mask |= 64; break;
                case BrailleKey.Dot8: mask |= 128; break;
            }
        }

        return mask switch
        {
            5 => BrailleCommand.ReadCurrentLine,          // 1-3
            3 => BrailleCommand.StopRead,                 // 1-2
            19 => BrailleCommand.Fingerprint,             // 1-2-5
            30 => BrailleCommand.TimeRemaining,           // 2-3-4-5
            7 => BrailleCommand.SetBookmark,              // 1-2-3
            53 => BrailleCommand.OpenLibrary,             // 1-3-5-6
            13 => BrailleCommand.OpenSettings,            // 1-3-4
            28 => BrailleCommand.GoToPage,                // 3-4-5
            35 => BrailleCommand.OpenHistory,             // 1-2-6
            29 => BrailleCommand.GoToPercentage,          // 1-3-4-5
            14 => BrailleCommand.CycleContrast,           // 2-3-4
            25 => BrailleCommand.ToggleInvertColors,      // 1-4-5
            1 => BrailleCommand.ToggleAudiobookMode,      // 1
            11 => BrailleCommand.CopyText,                // 1-2-4
            21 => BrailleCommand.CreateMarkerAtCurrentPosition, // 1-3-5
            37 => BrailleCommand.ShowClockAndContext,      // 1-3-6
            10 => BrailleCommand.ToggleBidirectionalLight,// 2-4
            73 => BrailleCommand.SystemReset,             // 1-4-7
            39 => BrailleCommand.Help,                    // 1-2-3-6
            22 => BrailleCommand.QuickSaveToBookmark,     // 2-3-5
            75 => BrailleCommand.ToggleExitWithoutSaving, // 1-2-4-7
            _ => BrailleCommand.None
        };
    }

    /// <summary>
    /// Checks keys in a fixed priority, so when several are held the earliest rule wins; for
    /// example PanLeft with PanRight yields PreviousTextUnit. Dot8 reaches this method both when
    /// pressed alone and when a Space chord containing it matched nothing.
    /// </summary>
    private BrailleCommand MapSingleKeyToCommand(List<BrailleKey> keys)
    {
        if (keys.Contains(BrailleKey.PanLeft))
            return BrailleCommand.PreviousTextUnit;
        if (keys.Contains(BrailleKey.PanRight))
            return BrailleCommand.NextTextUnit;

        if (keys.Contains(BrailleKey.LeftTouch))
            return BrailleCommand.PreviousTextUnit;
        if (keys.Contains(BrailleKey.RightTouch))
            return BrailleCommand.NextTextUnit;

        if (keys.Contains(BrailleKey.Panel0)) // Touch 0 (Up)
            return BrailleCommand.PreviousPage;
        if (keys.Contains(BrailleKey.Panel5)) // Touch 5 (Down)
            return BrailleCommand.NextPage;

        if (keys.Contains(BrailleKey.Panel7)) // Touch 7 (Left)
            return BrailleCommand.PreviousLine;
        if (keys.Contains(BrailleKey.Panel6)) // Touch 6 (Right)
            return BrailleCommand.NextLine;

        if (keys.Contains(BrailleKey.Dot8))
            return BrailleCommand.NextPage;

        return BrailleCommand.None;
    }
}
