/*
 * Actions a global hotkey can trigger and the modifier keys it uses.
 */
namespace LocoSonos.Shell;

public enum HotkeyAction
{
    PlayPause,
    Next,
    Previous,
    VolumeUp,
    VolumeDown,
}

[Flags]
public enum HotkeyModifiers : uint
{
    None = 0,
    /// <summary>
    /// Flags combine by bitwise OR; for example Control with Shift is 6.
    /// </summary>
    Alt = 1,
    Control = 2,
    Shift = 4,
    Win = 8,
}
