namespace EvreNor;

/// <summary>
/// Bits of BarProfileXY.CustomizationDisabledFlags (FixLeft 1, FixRight 2, FixTop 4, FixBottom 8).
/// </summary>
public static partial class CustomizationFlags
{
    public const int Left = 1;
    public const int Right = 2;
    public const int Top = 4;
    public const int Bottom = 8;
    public const int AllSides = Left | Right | Top;
}
