/*
 * Reading modes Normal, Line and Teleprompter, pinned to explicit numbers 0 to 2.
 */
namespace ZendeRio.Core.Enums;

public enum ReadingMode
{
    Normal = 0,
    Line = 1,
    Teleprompter = 2,
}
