using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using H.NotifyIcon.Core;
using LocoSonos.Shell;
using Microsoft.UI.Dispatching;
using Windows.Media;
using Windows.Media.Playback;
using Windows.Storage.Streams;

namespace LocoSonos.Desktop;

/// <summary>
/// The app's place on the desktop outside its window, each part following its setting: the tray
/// icon (TrayIcon) with its menu and notifications, the global hotkeys (Hotkeys), the media keys and
/// the system media controls (MediaKeys), and a notification when the track changes
/// (TrackNotifications). <see cref="Apply"/> reads the settings again.
/// </summary>
internal sealed class DesktopIntegration : IDisposable
{
    const uint WM_HOTKEY = 0x0312;
    const uint MOD_NOREPEAT = 0x4000;
    const int IDI_APPLICATION = 32512;

    readonly nint hwnd;
    readonly AppModel model;
    readonly AppSettings settings;
    readonly DispatcherQueue dispatcher;
    readonly TrayIconWithContextMenu tray;
    readonly MediaPlayer media = new();
    readonly SystemMediaTransportControls controls;
    readonly SubclassProc subclass;
    readonly Dictionary<int, HotkeyAction> registered = [];
    readonly HashSet<HotkeyAction> conflicts = [];
    TrackKey? lastTrack;
    string? shownArt;
    bool disposed;

    public DesktopIntegration(nint hwnd, AppModel model, AppSettings settings, DispatcherQueue dispatcher)
    {
        this.hwnd = hwnd;
        this.model = model;
        this.settings = settings;
        this.dispatcher = dispatcher;

        tray = new TrayIconWithContextMenu("LocoSonos")
        {
            Icon = LoadIcon(0, IDI_APPLICATION),
            ToolTip = "LocoSonos",
            ContextMenu = new PopupMenu
            {
                Items =
                {
                    new PopupMenuItem("Open LocoSonos", (_, _) => Raise(OpenRequested)),
                    new PopupMenuItem("Retro Mode", (_, _) => Raise(RetroRequested)),
                    new PopupMenuSeparator(),
                    new PopupMenuItem("Quit", (_, _) => Raise(QuitRequested)),
                },
            },
        };
        tray.MessageWindow.MouseEventReceived += (_, e) =>
        {
            if (e.MouseEvent == MouseEvent.IconLeftMouseUp) Raise(TrayClicked);
        };

        // The media session is a player that never plays: the speakers do. Its buttons, and the
        // keyboard's media keys with them, drive the focused room.
        media.CommandManager.IsEnabled = false;
        controls = media.SystemMediaTransportControls;
        controls.IsPlayEnabled = controls.IsPauseEnabled = controls.IsStopEnabled = true;
        controls.ButtonPressed += (_, e) => dispatcher.TryEnqueue(() => Press(e.Button));
        controls.PlaybackPositionChangeRequested += (_, e) =>
            dispatcher.TryEnqueue(() => model.Seek((ulong)e.RequestedPlaybackPosition.TotalMilliseconds));

        // WM_HOTKEY arrives at the main window, so its messages pass through here first.
        subclass = WindowProc;
        SetWindowSubclass(hwnd, subclass, 1, 0);
        model.PropertyChanged += OnModelChanged;
        Apply();
    }

    public event Action? TrayClicked;
    public event Action? OpenRequested;
    public event Action? RetroRequested;
    public event Action? QuitRequested;

    /// <summary>Whether the tray icon is there, so the window can hide to it.</summary>
    public bool TrayShown => settings.TrayIcon && tray.IsCreated;

    /// <summary>The actions whose shortcut another app had already taken at the last registration.</summary>
    public IReadOnlyCollection<HotkeyAction> HotkeyConflicts => conflicts;

    /// <summary>Reads the settings again: the icon shown or not, the hotkeys registered anew, the
    /// media controls on or off.</summary>
    public void Apply()
    {
        if (disposed) return;
        if (settings.TrayIcon && !tray.IsCreated) tray.Create();
        else if (!settings.TrayIcon && tray.IsCreated) tray.Remove();

        UnregisterHotkeys();
        conflicts.Clear();
        var id = 1;
        foreach (var (action, shortcut) in settings.Hotkeys)
        {
            if (!shortcut.IsValid) continue;
            if (RegisterHotKey(hwnd, id, (uint)shortcut.Modifiers | MOD_NOREPEAT, shortcut.Key)) registered[id++] = action;
            else conflicts.Add(action);
        }

        controls.IsEnabled = settings.MediaKeys;
        UpdateMedia();
    }

    /// <summary>Frees every registered shortcut, so the recorder can take the keys.</summary>
    public void UnregisterHotkeys()
    {
        foreach (var id in registered.Keys) UnregisterHotKey(hwnd, id);
        registered.Clear();
    }

    /// <summary>The tray icon's bounds on screen, or null when it isn't shown.</summary>
    public Win32.RECT? TrayRect()
    {
        if (!tray.IsCreated) return null;
        var icon = new NOTIFYICONIDENTIFIER { cbSize = (uint)Marshal.SizeOf<NOTIFYICONIDENTIFIER>(), guidItem = tray.Id };
        return Shell_NotifyIconGetRect(ref icon, out var rect) == 0 ? rect : null;
    }

    /// <summary>A notification from the tray icon; without the icon there is nowhere to show it.</summary>
    public void Notify(string title, string message)
    {
        if (TrayShown) tray.ShowNotification(title, message);
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        model.PropertyChanged -= OnModelChanged;
        UnregisterHotkeys();
        RemoveWindowSubclass(hwnd, subclass, 1);
        controls.IsEnabled = false;
        media.Dispose();
        tray.Dispose();
    }

    void Raise(Action? handler) => dispatcher.TryEnqueue(() => handler?.Invoke());

    void Press(SystemMediaTransportControlsButton button)
    {
        switch (button)
        {
            case SystemMediaTransportControlsButton.Play: model.Play(); break;
            case SystemMediaTransportControlsButton.Pause:
            case SystemMediaTransportControlsButton.Stop: model.Pause(); break;
            case SystemMediaTransportControlsButton.Next: model.Next(); break;
            case SystemMediaTransportControlsButton.Previous: model.Previous(); break;
        }
    }

    nint WindowProc(nint window, uint message, nint wParam, nint lParam, nuint id, nuint data)
    {
        if (message == WM_HOTKEY && registered.TryGetValue((int)wParam, out var action))
        {
            model.Perform(action);
            return 0;
        }
        return DefSubclassProc(window, message, wParam, lParam);
    }

    void OnModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is not (nameof(AppModel.Households) or nameof(AppModel.SelectedCoordinatorId))) return;
        UpdateMedia();

        var group = model.FocusedGroup;
        var track = TrackKey.Of(group);
        if (settings.TrackNotifications && !App.MainWindowActive
            && TrackKey.ShouldNotify(lastTrack, track, group is not null && CoreTypes.IsPlaying(group)))
        {
            Notify(track!.Title, string.Join(" — ", new[] { track.Artist, group!.DisplayName }.Where(s => !string.IsNullOrEmpty(s))));
        }
        lastTrack = track;
    }

    /// <summary>Feeds the system media controls from the focused room.</summary>
    void UpdateMedia()
    {
        if (!settings.MediaKeys) return;
        var now = MediaSnapshot.Of(model.FocusedGroup, CoreTypes.NowMs(model.Clock));
        controls.PlaybackStatus = now.Status switch
        {
            MediaStatus.Playing => MediaPlaybackStatus.Playing,
            MediaStatus.Paused => MediaPlaybackStatus.Paused,
            MediaStatus.Stopped => MediaPlaybackStatus.Stopped,
            _ => MediaPlaybackStatus.Closed,
        };
        controls.IsNextEnabled = controls.IsPreviousEnabled = now.CanSkip;
        var display = controls.DisplayUpdater;
        display.Type = MediaPlaybackType.Music;
        display.MusicProperties.Title = now.Title;
        display.MusicProperties.Artist = now.Artist;
        display.MusicProperties.AlbumTitle = now.Album ?? "";
        display.Update();
        controls.UpdateTimelineProperties(new SystemMediaTransportControlsTimelineProperties
        {
            StartTime = TimeSpan.Zero,
            MinSeekTime = TimeSpan.Zero,
            Position = TimeSpan.FromMilliseconds(now.PositionMs),
            EndTime = TimeSpan.FromMilliseconds(now.DurationMs ?? 0),
            MaxSeekTime = TimeSpan.FromMilliseconds(now.CanSeek ? now.DurationMs ?? 0 : 0),
        });
        if (now.ArtKey != shownArt) _ = ShowArt(shownArt = now.ArtKey);
    }

    async Task ShowArt(string? key)
    {
        var bytes = key is null ? null : await model.FetchArtAsync(key, 300);
        // A newer track's art may have been asked for meanwhile.
        if (disposed || key != shownArt) return;
        var display = controls.DisplayUpdater;
        if (bytes is { Length: > 0 })
        {
            var stream = new InMemoryRandomAccessStream();
            await stream.WriteAsync(bytes.AsBuffer());
            stream.Seek(0);
            display.Thumbnail = RandomAccessStreamReference.CreateFromStream(stream);
        }
        else display.Thumbnail = null;
        display.Update();
    }

    delegate nint SubclassProc(nint hwnd, uint message, nint wParam, nint lParam, nuint id, nuint data);

    [StructLayout(LayoutKind.Sequential)]
    struct NOTIFYICONIDENTIFIER
    {
        public uint cbSize;
        public nint hWnd;
        public uint uID;
        public Guid guidItem;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool RegisterHotKey(nint hwnd, int id, uint modifiers, uint key);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool UnregisterHotKey(nint hwnd, int id);

    [DllImport("user32.dll")]
    static extern nint LoadIcon(nint instance, nint name);

    [DllImport("shell32.dll")]
    static extern int Shell_NotifyIconGetRect(ref NOTIFYICONIDENTIFIER identifier, out Win32.RECT location);

    [DllImport("comctl32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool SetWindowSubclass(nint hwnd, SubclassProc proc, nuint id, nuint data);

    [DllImport("comctl32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool RemoveWindowSubclass(nint hwnd, SubclassProc proc, nuint id);

    [DllImport("comctl32.dll")]
    static extern nint DefSubclassProc(nint hwnd, uint message, nint wParam, nint lParam);
}
