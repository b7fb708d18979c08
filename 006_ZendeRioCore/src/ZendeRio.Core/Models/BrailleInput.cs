/*
 * Carries one braille key event: the key, a pressed flag, a cell index that defaults to -1, and
 * chord keys, never null.
 */
using ZendeRio.Core.Enums;

namespace ZendeRio.Core.Models;

public class BrailleInputEventArgs : EventArgs
{
    public BrailleKey Key { get; }
    public int CellIndex { get; }
    public bool IsPressed { get; }
    public BrailleKey[] Chords { get; }

    public BrailleInputEventArgs(BrailleKey key, bool isPressed = true, int cellIndex = -1, BrailleKey[]? chords = null)
    {
        Key = key;
        IsPressed = isPressed;
        CellIndex = cellIndex;
        Chords = chords ?? Array.Empty<BrailleKey>();
    }
}
