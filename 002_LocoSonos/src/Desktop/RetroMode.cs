namespace LocoSonos.Desktop;

/// <summary>
/// The retro player as the rest of the app reaches it: the main window registers how to toggle it,
/// what to do when "replaces the main window" changes, its own window handle (for pickers the
/// settings page opens) and, once made, the retro window itself.
/// </summary>
internal static class RetroMode
{
    public static Action? Toggle { get; set; }
    public static Action? ReplacesMainChanged { get; set; }
    public static nint MainHwnd { get; set; }
    public static RetroWindow? Window { get; set; }
}
