/*
 * Models a system-wide shortcut as a virtual-key code plus modifier flags, with a validity check
 * and "Ctrl+Alt+Space"-style display text, and maps each hotkey action to a label, a default
 * shortcut and a call on the app model. HotkeyActions.All lists every declared action so a
 * settings view can offer each one, and Perform is where a fired hotkey ends up.
 */
namespace LocoSonos.Shell;

/// System-wide shortcut: a Win32 virtual key plus modifier flags. Platform-neutral
/// (plain fields), so unit tests can exercise it without COM.
public sealed record Shortcut(uint Key, HotkeyModifiers Modifiers)
{
    // Virtual-key codes the recorder can report (subset — Win32 VK_*).
    public const uint VkSpace = 0x20, VkLeft = 0x25, VkUp = 0x26, VkRight = 0x27, VkDown = 0x28;

    /// <summary>
    /// Valid needs at least one of Alt, Control or Win, so Shift+A fails while Ctrl+A passes; keys
    /// 0x10–0x12 and 0x5B–0x5C are refused whatever the modifiers.
    /// </summary>
    public bool IsValid =>
        (Modifiers & (HotkeyModifiers.Alt | HotkeyModifiers.Control | HotkeyModifiers.Win)) != 0 &&
        !(Key is (>= 0x10 and <= 0x12) or (>= 0x5B and <= 0x5C)); // lone modifiers never bind

    public string Display
    {
        get
        {
            // Parts always come out in the order Ctrl, Alt, Shift, Win, then the key, so
            // Control|Alt with VkSpace reads "Ctrl+Alt+Space".
            var parts = new List<string>();
            if (Modifiers.HasFlag(HotkeyModifiers.Control)) parts.Add("Ctrl");
            if (Modifiers.HasFlag(HotkeyModifiers.Alt)) parts.Add("Alt");
            if (Modifiers.HasFlag(HotkeyModifiers.Shift)) parts.Add("Shift");
            if (Modifiers.HasFlag(HotkeyModifiers.Win)) parts.Add("Win");
            parts.Add(KeyName(Key));
            return string.Join("+", parts);
        }
    }

    /// <summary>
    /// Digits and letters reuse the code as its own character; 0x70 gives F1 and 0x87 gives F24,
    /// 0x60 gives Num0, and any unlisted code falls back to its decimal value, e.g. 0x90 gives "Key
    /// 144".
    /// </summary>
    public static string KeyName(uint vk) => vk switch
    {
        >= 0x30 and <= 0x39 => ((char)vk).ToString(), // 0-9
        >= 0x41 and <= 0x5A => ((char)vk).ToString(), // A-Z
        VkSpace => "Space",
        VkLeft => "Left",
        VkRight => "Right",
        VkUp => "Up",
        VkDown => "Down",
        >= 0x70 and <= 0x87 => $"F{vk - 0x70 + 1}",
        0x0D => "Enter",
        0x09 => "Tab",
        0x21 => "PgUp",
        0x22 => "PgDn",
        0x23 => "End",
        0x24 => "Home",
        0x2D => "Ins",
        0x2E => "Del",
        >= 0x60 and <= 0x69 => $"Num{vk - 0x60}",
        0xBA => ";",
        0xBB => "=",
        0xBC => ",",
        0xBD => "-",
        0xBE => ".",
        0xBF => "/",
        0xC0 => "`",
        0xDB => "[",
        0xDC => "\\",
        0xDD => "]",
        0xDE => "'",
        _ => $"Key {vk}",
    };
}

public static class HotkeyActions
{
    /// <summary>
    /// Every value the enum declares, computed once when the class is first used.
    /// </summary>
    public static readonly HotkeyAction[] All = Enum.GetValues<HotkeyAction>();

    /// <summary>
    /// The default arm covers VolumeDown and any value not named above.
    /// </summary>
    public static string Label(this HotkeyAction action) => action switch
    {
        HotkeyAction.PlayPause => "Play / Pause",
        HotkeyAction.Next => "Next",
        HotkeyAction.Previous => "Previous",
        HotkeyAction.VolumeUp => "Volume up",
        _ => "Volume down",
    };

    /// Defaults: none collide between actions.
    public static Shortcut Suggested(this HotkeyAction action) => new(
        Key: action switch
        {
            HotkeyAction.PlayPause => Shortcut.VkSpace,
            HotkeyAction.Next => Shortcut.VkRight,
            HotkeyAction.Previous => Shortcut.VkLeft,
            HotkeyAction.VolumeUp => Shortcut.VkUp,
            _ => Shortcut.VkDown,
        },
        Modifiers: HotkeyModifiers.Control | HotkeyModifiers.Alt);

    /// <summary>
    /// An action outside the five cases does nothing.
    /// </summary>
    public static void Perform(this AppModel model, HotkeyAction action)
    {
        switch (action)
        {
            case HotkeyAction.PlayPause: model.TogglePlayPause(); break;
            case HotkeyAction.Next: model.Next(); break;
            case HotkeyAction.Previous: model.Previous(); break;
            case HotkeyAction.VolumeUp: model.AdjustVolume(up: true); break;
            case HotkeyAction.VolumeDown: model.AdjustVolume(up: false); break;
        }
    }
}
