/*
 * Scanner buttons numbered 1 to 5 as raised by ButtonPressed, with Unknown as 0.
 */
namespace ZendeRio.Core.Enums;

public enum ScannerButton
{
    Unknown = 0,
    Button1_ScanAndRead = 1,
    Button2_PausePlay = 2,
    Button3_Save = 3,
    Button4_Print = 4,
    Button5_Custom = 5,
}
