/*
 * Hosts a retro-style player page in a borderless, fixed-size WebView2 window that can be shown
 * and hidden without being destroyed. The page is served from a virtual host mapped to the app's
 * "retro" folder, and skins are served from a second host mapped to the skin store's directory.
 * The page sends JSON commands that Handle turns into model calls or window changes. The window
 * answers with posted messages, but only after the page has sent "ready". While the window is open
 * it listens to the shared model and pushes group, state and queue updates, skipping repeats by
 * comparing string keys. It also drags the window itself by polling the cursor on a timer, shows
 * native popup menus, and accepts dropped skin archives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;

namespace LocoSonos.Desktop;

sealed class RetroWindow : Window
{
    readonly AppModel model;
    readonly AppSettings settings;
    readonly WebView2 web = new();
    readonly OverlappedPresenter presenter;
    readonly DispatcherQueueTimer dragTimer;
    /// <summary>
    /// Cursor and window positions captured when a drag starts; DragTick moves the window by how
    /// far the cursor has moved since.
    /// </summary>
    Win32.POINT dragStart;
    Windows.Graphics.PointInt32 windowStart;
    CoreWebView2? core;
    /// <summary>
    /// initialised is set before the first await, so a second Open during setup does not start
    /// another initialisation; observing keeps model handlers from being attached twice.
    /// </summary>
    bool initialised, observing;
    /// <summary>
    /// Page size in unscaled CSS pixels, replaced whenever the page sends "resize"; ApplySize
    /// multiplies it by scale and DPI.
    /// </summary>
    double cssWidth = 275, cssHeight = 232;
    /// <summary>
    /// Keys of what was last posted; an empty string means nothing has been sent, so clearing a key
    /// forces the next Push to resend.
    /// </summary>
    string lastStateKey = "", sentQueueKey = "";

    public RetroSkinStore Skins { get; } = new(RetroSkinStore.DefaultDirectory);
    public bool IsReady { get; private set; }
    /// <summary>
    /// Every command that parses is recorded here in arrival order, including synthetic ones from
    /// the menu.
    /// </summary>
    public List<RetroCommand> Handled { get; } = new();

    public event Action? OpenMainRequested;
    public bool HidMain { get; set; }

    public RetroWindow(AppModel model, AppSettings settings)
    {
        this.model = model;
        this.settings = settings;
        Title = "LocoSonos Retro";
        presenter = OverlappedPresenter.Create();
        presenter.SetBorderAndTitleBar(false, false);
        presenter.IsResizable = false;
        presenter.IsMaximizable = false;
        presenter.IsMinimizable = true;
        AppWindow.SetPresenter(presenter);
        web.DefaultBackgroundColor = Microsoft.UI.Colors.Black;
        web.AllowDrop = true;
        web.AddHandler(UIElement.DragOverEvent, new DragEventHandler(OnDragOver), true);
        web.AddHandler(UIElement.DropEvent, new DragEventHandler(OnDrop), true);
        Content = web;
        // Closing is cancelled and routed to Close, which hides the window, so the WebView and its
        // loaded page survive between openings.
        AppWindow.Closing += (_, e) => { e.Cancel = true; Close(); };
        // Remember where the user put it.
        AppWindow.Changed += (_, e) =>
        {
            // A position is recorded only while the window is visible.
            if (e.DidPositionChange && AppWindow.IsVisible)
                settings.RetroPosition = new[] { AppWindow.Position.X, AppWindow.Position.Y };
        };
        // Manual dragging, started by the page.
        dragTimer = DispatcherQueue.CreateTimer();
        // Drag polling runs every 10 ms until the left mouse button is released.
        dragTimer.Interval = TimeSpan.FromMilliseconds(10);
        dragTimer.Tick += (_, _) => DragTick();
    }

    nint Hwnd => WinRT.Interop.WindowNative.GetWindowHandle(this);
    /// <summary>
    /// Ratio to the 96-DPI baseline; for example, 144 DPI gives 1.5, which makes EffectiveScale
    /// pick 2 when no scale is chosen.
    /// </summary>
    double Dpi => Win32.GetDpiForWindow(Hwnd) / 96.0;

    /// <summary>1 to 3 when the user chose one, otherwise 1 or 2 by Hi-DPI.</summary>
    public int EffectiveScale =>
        settings.RetroScale is >= 1 and <= 3 ? settings.RetroScale
        : Dpi >= 1.5 ? 2 : 1;

    public void Toggle()
    {
        if (IsOpen) Close(); else Open();
    }

    public bool IsOpen => AppWindow.IsVisible;
    public CoreWebView2? Core => core;

    public async void Open()
    {
        // Only the first Open waits for WebView setup; later calls go straight to sizing and
        // showing.
        if (!initialised) await Initialise();
        ApplySize();
        // The saved position is used only if it lies on a connected display; with fallback None,
        // an off-screen point yields null and the window is not moved.
        if (settings.RetroPosition is [var x, var y]
            && DisplayArea.GetFromPoint(new Windows.Graphics.PointInt32(x, y),
                DisplayAreaFallback.None) is not null)
            AppWindow.Move(new Windows.Graphics.PointInt32(x, y));
        presenter.IsAlwaysOnTop = settings.RetroAlwaysOnTop;
        AppWindow.Show();
        Activate();
        Win32.SetForegroundWindow(Hwnd);
        // Push inside StartObserving does nothing until the page reports ready, so the first full
        // sync comes from SendAll.
        StartObserving();
    }

    public void Close()
    {
        // Hiding an already hidden window does nothing, so the saved position is not overwritten
        // and the main window is not requested twice.
        if (!AppWindow.IsVisible) return;
        settings.RetroPosition = new[] { AppWindow.Position.X, AppWindow.Position.Y };
        settings.Save();
        AppWindow.Hide();
        StopObserving();
        // The main window is brought back when retro mode hid it or replaces it by setting;
        // HidMain is then reset for the next opening.
        if (HidMain || settings.RetroReplacesMain)
            OpenMainRequested?.Invoke();
        HidMain = false;
    }

    async Task Initialise()
    {
        initialised = true;
        await web.EnsureCoreWebView2Async();
        core = web.CoreWebView2;
        var html = Path.Combine(AppContext.BaseDirectory, "retro");
        Directory.CreateDirectory(Skins.Directory);
        // The app folder denies CORS, while the skins folder allows it, so the app page can fetch
        // skin files from the other host.
        core.SetVirtualHostNameToFolderMapping(
            RetroSkin.AppHost, html,
            CoreWebView2HostResourceAccessKind.DenyCors);
        core.SetVirtualHostNameToFolderMapping(
            RetroSkin.SkinsHost, Skins.Directory,
            CoreWebView2HostResourceAccessKind.Allow);
        var s = core.Settings;
        s.AreDefaultContextMenusEnabled = false;
        s.AreBrowserAcceleratorKeysEnabled = false;
        s.IsStatusBarEnabled = false;
        s.IsZoomControlEnabled = false;
        s.IsGeneralAutofillEnabled = false;
        s.IsPasswordAutosaveEnabled = false;
        s.AreDevToolsEnabled = false;
        core.WebMessageReceived += (_, e) => Handle(e.WebMessageAsJson);
        // Any navigation outside the app host is cancelled, and new-window requests are swallowed
        // so no popups open.
        core.NavigationStarting += (_, e) =>
        {
            if (!e.Uri.StartsWith($"https://{RetroSkin.AppHost}/",
                StringComparison.OrdinalIgnoreCase)) e.Cancel = true;
        };
        core.NewWindowRequested += (_, e) => e.Handled = true;
        // After a browser process failure, sends are dropped until the reloaded page sends "ready"
        // again, which triggers a full resend.
        core.ProcessFailed += (_, _) => { IsReady = false; core.Reload(); };
        core.Navigate($"https://{RetroSkin.AppHost}/index.html");
    }

    void ApplySize()
    {
        // Example: a chosen scale of 2 at 1.5 DPI gives 3, so the default 275×232 page becomes
        // 825×696 physical pixels.
        var pixelScale = EffectiveScale * Dpi;
        AppWindow.Resize(new Windows.Graphics.SizeInt32(
            (int)Math.Round(cssWidth * pixelScale),
            (int)Math.Round(cssHeight * pixelScale)));
    }

    /// <summary>Settings page fields pushed at us: re-read them and resync.</summary>
    public void SettingsChanged()
    {
        // Before the first Open there is no page to resync, and Open applies the settings itself.
        if (!initialised) return;
        presenter.IsAlwaysOnTop = settings.RetroAlwaysOnTop;
        ApplySize();
        SendSkin();
        SendWindow();
    }

    // -- Sending

    void Send(string json)
    {
        // Messages sent before "ready" are discarded, not queued; SendAll makes up for them once
        // the page is ready.
        if (IsReady && core is not null) core.PostWebMessageAsJson(json);
    }

    /// <summary>
    /// An unknown or missing skin id falls back to the built-in Classic skin.
    /// </summary>
    public void SendSkin() =>
        Send(RetroMessage.Skin(Skins.Find(settings.RetroSkin) ?? RetroSkin.Classic));

    void SendWindow() => Send(RetroMessage.Window(
        settings.RetroAlwaysOnTop, EffectiveScale, EffectiveScale));

    void SendAll()
    {
        SendSkin();
        SendWindow();
        // Clearing both keys makes the following Push send groups, state and queue again even if
        // nothing changed.
        lastStateKey = sentQueueKey = "";
        Push();
    }

    // -- Observing the shared model

    void OnModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only household or selection changes matter here; queue edits arrive through
        // QueueChanged.
        if (e.PropertyName is "Households" or "SelectedCoordinatorId")
            Push();
    }

    void OnQueueChanged(object? sender, string coordinator) => Push();

    void StartObserving()
    {
        if (observing) return;
        observing = true;
        model.PropertyChanged += OnModelChanged;
        model.QueueChanged += OnQueueChanged;
        Push();
    }

    void StopObserving()
    {
        if (!observing) return;
        observing = false;
        model.PropertyChanged -= OnModelChanged;
        model.QueueChanged -= OnQueueChanged;
    }

    void Push()
    {
        if (!IsReady) return;
        var group = model.FocusedGroup;
        var groups = model.OrderedGroups;
        // The key joins each group's id, name and a playing marker with the selected id and the
        // focused group, so a rename, a play/pause or a focus change resends both groups and
        // state.
        var stateKey = string.Join("|",
            groups.Select(g => $"{g.CoordinatorId}={g.DisplayName}{(CoreTypes.IsPlaying(g) ? ">" : "")}"))
            + "@" + model.SelectedCoordinatorId + "#" + group;
        if (stateKey != lastStateKey)
        {
            lastStateKey = stateKey;
            Send(RetroMessage.Groups(groups, model.SelectedCoordinatorId));
            Send(RetroMessage.State(group, (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
        }
        if (group is null)
        {
            // With no focused group, an empty queue is posted once; later pushes send nothing
            // until a group is focused.
            if (sentQueueKey != "") { sentQueueKey = ""; Send(RetroMessage.Queue(Array.Empty<QueueItem>(), null)); }
            return;
        }
        // A current queue position is reported only for groups that play from the queue.
        var current = CoreTypes.UsesQueue(group) ? group.NowPlaying?.QueuePosition : null;
        // Example key "X#4#7": coordinator X, model queue revision 4, current item 7; any change
        // of the three triggers a fresh read.
        var queueKey = $"{group.CoordinatorId}#{model.QueueRevision(group.CoordinatorId)}#"
            + $"{current}";
        if (queueKey == sentQueueKey) return;
        sentQueueKey = queueKey;
        // The key is stored before the asynchronous read, so pushes that arrive while it runs do
        // not start duplicate reads.
        _ = SendQueue(group.CoordinatorId, current, queueKey);
    }

    async Task SendQueue(string id, uint? current, string key)
    {
        QueueItem[] items;
        // Reads at most the first 500 items; a failed read is shown to the page as an empty queue.
        try { items = (await model.ReadAsync(c => c.Queue(id, 0, 500))).Items; }
        catch { items = Array.Empty<QueueItem>(); }
        // A read that finishes after a newer key was stored is dropped, so an older queue never
        // replaces a newer one.
        if (sentQueueKey == key)
            Send(RetroMessage.Queue(items, current));
    }

    // -- Commands from the page

    void Handle(string json)
    {
        // Messages that fail to parse are ignored without being recorded.
        var c = RetroCommand.Parse(json);
        if (c is null) return;
        Handled.Add(c);
        switch (c.Cmd)
        {
            case "ready":
                IsReady = true;
                SendAll();
                break;
            case "play":              model.Play(); break;
            case "pause": case "stop": model.Pause(); break;
            case "next":              model.Next(); break;
            case "previous":          model.Previous(); break;
            case "seek":              model.Seek(c.PositionMs); break;
            case "volume":            model.SetGroupVolume(c.Value); break;
            case "setPlayMode":       model.SetPlayMode(c.Shuffle, c.Repeat); break;
            case "queuePlay":         model.QueuePlayAt(c.Position); break;
            // ResendQueue is handed to the model as a callback; it clears the queue key so the
            // queue is reread.
            case "queueRemove":       model.QueueRemove(c.Position, ResendQueue); break;
            case "queueMove":         model.QueueMove(c.From, c.To, ResendQueue); break;
            case "queueClear":        model.QueueClear(ResendQueue); break;
            case "focusGroup":        model.SelectedCoordinatorId = c.Id; break;
            case "openFavourites":    _ = ShowFavourites(); break;
            case "contextMenu":
                ShowMenu(c.Equalizer, c.Playlist, c.Rooms);
                break;
            case "windowDrag":
                StartDrag();
                break;
            case "openMain":          OpenMainRequested?.Invoke(); break;
            case "close":             Close(); break;
            case "resize":
                // The page reports its own size, for example when panels open or close, and the
                // window is resized to match.
                cssWidth = c.Width; cssHeight = c.Height;
                ApplySize();
                break;
            case "setAlwaysOnTop":
                settings.RetroAlwaysOnTop = c.Flag;
                settings.Save();
                presenter.IsAlwaysOnTop = c.Flag;
                SendWindow();
                break;
            case "setScale":
                // Values outside 1 to 3 are saved as given, but EffectiveScale then falls back to
                // the DPI-based choice.
                settings.RetroScale = c.Value;
                settings.Save();
                ApplySize();
                SendWindow();
                break;
            case "addSkin":           AddSkin(c.Name, c.Data); break;
        }
    }

    /// <summary>
    /// A successfully added skin becomes the current one and is saved and posted; store failures
    /// are reported through the model rather than thrown.
    /// </summary>
    void AddSkin(string name, byte[] data)
    {
        try
        {
            var skin = Skins.Add(name, data);
            settings.RetroSkin = skin.Id;
            settings.Save();
            SendSkin();
        }
        catch (Exception ex) { model.ShowError(ex); }
    }

    // -- Drag and drop of .wsz files onto the window

    static bool IsSkinFile(Windows.Storage.IStorageItem item) =>
        item is Windows.Storage.StorageFile && Path.GetExtension(item.Name)
            .ToLowerInvariant() is ".wsz" or ".zip";

    /// <summary>
    /// Only the presence of storage items is checked while dragging; the extension filter runs on
    /// drop.
    /// </summary>
    void OnDragOver(object sender, DragEventArgs e)
    {
        if (!e.DataView.Contains(Windows.ApplicationModel.DataTransfer
            .StandardDataFormats.StorageItems))
            return;
        e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy;
        e.DragUIOverride.Caption = "Add skin";
    }

    async void OnDrop(object sender, DragEventArgs e)
    {
        if (!e.DataView.Contains(Windows.ApplicationModel.DataTransfer
            .StandardDataFormats.StorageItems))
            return;
        // The deferral is completed in finally once the item list is read, so the drop finishes
        // even if listing fails and before any file is read.
        var deferral = e.GetDeferral();
        List<(string Name, string Path)> files;
        try
        {
            var items = await e.DataView.GetStorageItemsAsync();
            files = items.Where(IsSkinFile).Select(i => (i.Name, i.Path)).ToList();
        }
        finally { deferral.Complete(); }
        foreach (var file in files)
        {
            byte[] bytes;
            // Files are read off the UI thread; a file that cannot be read is reported and
            // skipped, and because each added skin is selected, the last good file ends up
            // current.
            try { bytes = await Task.Run(() => File.ReadAllBytes(file.Path)); }
            catch (Exception ex) { model.ShowError(ex); continue; }
            AddSkin(file.Name, bytes);
        }
    }

    // -- Window menu

    void ResendQueue()
    {
        sentQueueKey = "";
        Push();
    }

    void StartDrag()
    {
        // The starting points are taken once; moves are offsets from them, not from the previous
        // tick.
        Win32.GetCursorPos(out dragStart);
        windowStart = AppWindow.Position;
        dragTimer.Start();
    }

    void DragTick()
    {
        // The high bit of GetAsyncKeyState is set while the key is held, so a cleared bit means
        // the button was released, which ends the drag and saves the position.
        if ((GetAsyncKeyState(Win32.VK_LBUTTON) & 0x8000) == 0)
        {
            dragTimer.Stop();
            settings.RetroPosition = new[] { AppWindow.Position.X, AppWindow.Position.Y };
            settings.Save();
            return;
        }
        Win32.GetCursorPos(out var p);
        // Example: window at (100,100), cursor moved from (500,300) to (520,310), so the window
        // goes to (120,110).
        AppWindow.Move(new Windows.Graphics.PointInt32(
            windowStart.X + p.X - dragStart.X, windowStart.Y + p.Y - dragStart.Y));
    }

    void ShowMenu(bool equalizer, bool playlist, bool roomList)
    {
        var actions = new List<Action>();
        // Command ids are list positions plus one, leaving 0 for the value TrackPopupMenuEx
        // returns with TPM_RETURNCMD when nothing is chosen.
        uint Add(Action a)
        {
            actions.Add(a);
            return (uint)actions.Count;
        }
        // Ampersands are doubled so they show literally instead of marking a mnemonic.
        void Item(nint menu, string text, Action action, bool check = false,
            bool enabled = true)
            => Win32.AppendMenu(menu,
                Win32.MF_STRING
                | (check ? Win32.MF_CHECKED : Win32.MF_UNCHECKED)
                | (enabled ? 0 : Win32.MF_GRAYED),
                Add(action), text.Replace("&", "&&"));
        void Sub(nint menu, string text, nint sub)
            => Win32.AppendMenu(menu, Win32.MF_POPUP, (nuint)sub, text);
        void Separator(nint menu)
            => Win32.AppendMenu(menu, Win32.MF_SEPARATOR, 0, null);

        var menu = Win32.CreatePopupMenu();

        var rooms = Win32.CreatePopupMenu();
        foreach (var g in model.OrderedGroups)
        {
            var id = g.CoordinatorId;
            // The id is copied to a local so each room item keeps its own coordinator.
            Item(rooms, g.DisplayName, () => model.SelectedCoordinatorId = id,
                check: id == model.SelectedCoordinatorId);
        }
        if (model.OrderedGroups.Count == 0)
            Item(rooms, "No rooms found", () => { }, enabled: false);
        Sub(menu, "Rooms", rooms);
        Separator(menu);
        Item(menu, "Equalizer", () => Send(RetroMessage.ToggleWindow("equalizer")),
            check: equalizer);
        Item(menu, "Playlist", () => Send(RetroMessage.ToggleWindow("playlist")),
            check: playlist);
        Item(menu, "Room List", () => Send(RetroMessage.ToggleWindow("rooms")),
            check: roomList);
        Separator(menu);
        // Menu toggles go through Handle with built JSON, so they follow the same save, apply and
        // resend path as page commands.
        Item(menu, "Always on Top", () =>
            Handle($"{{\"cmd\":\"setAlwaysOnTop\",\"value\":{(!settings.RetroAlwaysOnTop).ToString().ToLowerInvariant()}}}"),
            check: settings.RetroAlwaysOnTop);
        var sizes = Win32.CreatePopupMenu();
        for (var n = 1; n <= 3; n++)
        {
            // The loop variable is copied because all iterations share it; without the copy every
            // size item would use the final value.
            var scale = n;
            Item(sizes, $"{scale}×", () => Handle($"{{\"cmd\":\"setScale\",\"value\":{scale}}}"),
                check: EffectiveScale == scale);
        }
        Sub(menu, "Size", sizes);

        var playback = Win32.CreatePopupMenu();
        var focused = model.FocusedGroup;
        Item(playback, focused is not null && CoreTypes.IsPlaying(focused) ? "Pause" : "Play",
            () => model.TogglePlayPause(), enabled: focused is not null);
        Item(playback, "Next", model.Next, enabled: focused is not null && CoreTypes.UsesQueue(focused));
        Item(playback, "Previous", model.Previous, enabled: focused is not null && CoreTypes.UsesQueue(focused));
        Sub(menu, "Playback", playback);
        Separator(menu);

        Item(menu, "Open LocoSonos", () => OpenMainRequested?.Invoke());
        Item(menu, "Close Retro Mode", Close);

        // The window is brought to the foreground before tracking so the popup menu closes when
        // the user clicks elsewhere.
        Win32.GetCursorPos(out var p);
        Win32.SetForegroundWindow(Hwnd);
        var choice = Win32.TrackPopupMenuEx(menu,
            Win32.TPM_RETURNCMD | Win32.TPM_RIGHTBUTTON, p.X, p.Y, Hwnd, 0);
        // Destroying the top menu also destroys the attached submenus; the chosen action runs
        // after that.
        Win32.DestroyMenu(menu);
        // Zero from a dismissed menu and any out-of-range id do nothing.
        if (choice >= 1 && choice <= actions.Count) actions[(int)choice - 1]();
    }

    [DllImport("user32.dll")]
    static extern short GetAsyncKeyState(int key);

    async Task ShowFavourites()
    {
        // Without a household to browse, no menu is shown.
        if (model.BrowseHouseholdId is not { } hid) return;
        BrowseItem[] items;
        // Reads up to 200 favourites; a failed read shows the empty-list item instead.
        try { items = (await model.ReadAsync(c => c.Browse(hid, ObjectIds.Favourites, 0, 200))).Items; }
        catch { items = Array.Empty<BrowseItem>(); }
        var menu = Win32.CreatePopupMenu();
        if (items.Length == 0)
            Win32.AppendMenu(menu, Win32.MF_STRING | Win32.MF_GRAYED, 0, "No Sonos Favourites");
        for (var i = 0; i < items.Length; i++)
            Win32.AppendMenu(menu,
                Win32.MF_STRING | (items[i].Playable && !BrowseTypes.IsShortcut(items[i]) ? 0 : Win32.MF_GRAYED),
                (nuint)(i + 1), items[i].Title.Replace("&", "&&"));
        Win32.GetCursorPos(out var p);
        Win32.SetForegroundWindow(Hwnd);
        var id = Win32.TrackPopupMenuEx(menu,
            Win32.TPM_RETURNCMD | Win32.TPM_RIGHTBUTTON, p.X, p.Y, Hwnd, 0);
        Win32.DestroyMenu(menu);
        if (id >= 1 && id <= items.Length)
            model.PlayItem(items[(int)id - 1]);
    }
}
