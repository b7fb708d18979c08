namespace ZendeRio.Core.Enums;

public enum BrailleKey
{
    None = 0,
    Dot1 = 1,
    Dot2 = 2,
    Dot3 = 3,
    Dot4 = 4,
    Dot5 = 5,
    Dot6 = 6,
    Dot7 = 7,
    Dot8 = 8,
    Space = 9,
    PanLeft = 10,
    PanRight = 11,
    RockerUp = 12,
    RockerDown = 13,
    SelectorLeft = 14,
    SelectorRight = 15,
    Menu = 16,
    LeftShift = 17,
    RightShift = 18,
    CursorRouter = 19,
}
