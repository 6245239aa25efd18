/*
 * Builds the whole settings page as one vertical stack. The constructor creates a single
 * StackPanel and hands it to eight section builders in a fixed order; each appends its own header
 * and controls, and the stack is then wrapped in a ScrollViewer. Nearly every control writes
 * straight into the shared AppSettings object and saves at once. Some also push the value into
 * AppModel, call the applyDesktop callback, or notify the retro window, so the change takes effect
 * while running. Hotkey capture is a small state machine around the recording field: starting it
 * unregisters the global hotkeys, and stopping or saving re-applies them through applyDesktop and
 * redraws every shortcut button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using LocoSonos.Desktop;
using Windows.System;
using Windows.UI.Core;

namespace LocoSonos.Views;

/// <summary>The important settings in one place, scrolling vertically. Everything here works on and offline;
/// the artwork cache is a local convenience and there's no telemetry.</summary>
internal sealed class SettingsView : UserControl
{
    /// <summary>
    /// Receives the play action, volume step and internet-art choice as they change, and serves the
    /// art cache size, rescans and error display.
    /// </summary>
    private readonly AppModel model;
    private readonly AppSettings settings;
    /// <summary>
    /// Invoked by "Apply &amp; Reconnect" and after "Reset Cache".
    /// </summary>
    private readonly Action reconnect;
    /// <summary>
    /// Called after saving any setting the desktop integration reads (media keys, tray icon,
    /// hotkeys), so it can pick up the saved values.
    /// </summary>
    private readonly Action applyDesktop;
    /// <summary>
    /// A factory rather than a value because the integration can be absent; every use goes through
    /// ?. so a null result skips unregistering and reports no conflicts.
    /// </summary>
    private readonly Func<DesktopIntegration?> desktop;
    private readonly UpdateService updates;
    /// <summary>
    /// Filled once by Keyboard; RefreshHotkeys relabels every entry, and StartRecording swaps one
    /// entry's label for the prompt.
    /// </summary>
    private readonly Dictionary<HotkeyAction, Button> hotkeyButtons = new Dictionary<HotkeyAction, Button>();
    /// <summary>
    /// Built in a field initializer through Note, which reads application resources, so those
    /// resources must already be loaded when this view is constructed.
    /// </summary>
    private readonly TextBlock hotkeyStatus = Note("");
    /// <summary>
    /// The action whose button is waiting for a key press, or null when none is; at most one row
    /// records at a time.
    /// </summary>
    private HotkeyAction? recording;

    public const string NonAffiliation =
        "LocoSonos is an independent project and is not affiliated with, endorsed by, or sponsored by Sonos, Inc. or Nullsoft/Llama Group.";

    /// <summary>
    /// Holds the preset rows; ShowPresets clears and refills it after every edit.
    /// </summary>
    private readonly StackPanel presets = new() { Spacing = 6 };
    /// <summary>
    /// Assigned by Appearance during construction, so the null-forgiving default is never seen once
    /// the constructor returns.
    /// </summary>
    public Button RetroButton { get; private set; } = null!;
    /// <summary>
    /// Holds one row per manual IP; ShowIps clears and rebuilds it.
    /// </summary>
    private readonly StackPanel ips = new() { Spacing = 4 };
    /// <summary>
    /// Starts empty and is filled after Loaded; it is reset to "0 bytes" when the art cache is
    /// cleared.
    /// </summary>
    private readonly TextBlock artSize = new();

    public SettingsView(AppModel model, AppSettings settings, Action reconnect, Action applyDesktop,
                        Func<DesktopIntegration?> desktop, UpdateService updates)
    {
        this.updates = updates;
        this.model = model; this.settings = settings; this.reconnect = reconnect;
        this.applyDesktop = applyDesktop; this.desktop = desktop;

        // Left-aligned and capped at 720 pixels wide, so on a wide window the controls stay in a
        // readable column instead of stretching.
        var page = new StackPanel { Spacing = 8, Padding = new Thickness(32, 20, 32, 32), MaxWidth = 720, HorizontalAlignment = HorizontalAlignment.Left };
        page.Children.Add(new TextBlock { Text = "Settings", Style = Res<Style>("TitleTextBlockStyle"), Margin = new Thickness(0, 0, 0, 8) });

        // The call order is the on-page order of the sections; each builder only appends to the
        // page.
        General(page);
        Rooms(page);
        Keyboard(page);
        Appearance(page);
        Network(page);
        Updates(page);
        Advanced(page);
        About(page);

        // The ScrollViewer provides the vertical scrolling, since the stack is taller than most
        // windows.
        Content = new ScrollViewer { Content = page };

        // The cache size is measured asynchronously after the control is in the tree, so building
        // the view does not wait on disk I/O; the label stays empty until the measurement returns.
        Loaded += async (_, _) => artSize.Text = FormatBytes(await model.ArtCacheBytesAsync());
    }
    /// <summary>
    /// Adds the media-keys switch, then a three-column grid (label, record button, clear button)
    /// with one row per hotkey action, then the bulk buttons and the status line.
    /// </summary>
    private void Keyboard(StackPanel page)
    {
        Header(page, "Keyboard");
        var media = new ToggleSwitch { Header = "Media keys control Sonos", IsOn = settings.MediaKeys };
        // Saves before calling applyDesktop so the integration sees the new value when it re-reads
        // settings.
        media.Toggled += (_, _) => { settings.MediaKeys = media.IsOn; settings.Save(); applyDesktop(); };
        page.Children.Add(media);
        page.Children.Add(Note("Play/pause, next and previous keys control the selected room, and it shows in the Windows media controls. The volume keys keep controlling this PC."));

        page.Children.Add(new TextBlock { Text = "Global hotkeys", Margin = new Thickness(0, 12, 0, 0) });
        var grid = new Grid { ColumnSpacing = 12, RowSpacing = 6 };
        // A fixed 140-pixel label column keeps the record buttons aligned whatever the label
        // lengths are.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var row = 0;
        // row tracks the grid row index alongside the enumeration; a RowDefinition is added per
        // action before the row's cells are placed in it.
        foreach (var action in HotkeyActions.All)
        {
            grid.RowDefinitions.Add(new RowDefinition());
            var label = new TextBlock { Text = HotkeyActions.Label(action), VerticalAlignment = VerticalAlignment.Center };

            var button = new Button { MinWidth = 170 };
            AutomationProperties.SetName(button, HotkeyActions.Label(action) + " shortcut");
            // Clicking a row's button puts only that row into recording; its KeyDown handler below
            // ignores keys unless this row is the one recording.
            button.Click += (_, _) => StartRecording(action);
            // Registered with handledEventsToo: the button marks some keys handled before this sees them.
            button.AddHandler(UIElement.KeyDownEvent, new Microsoft.UI.Xaml.Input.KeyEventHandler((_, e) => Recorded(action, e)), true);
            // Moving focus away mid-recording cancels it, which restores the old label and
            // re-registers the hotkeys.
            button.LostFocus += (_, _) => { if (recording == action) StopRecording(); };

            var clear = new Button { Content = new FontIcon { Glyph = "\uE738", FontSize = 12 } };
            AutomationProperties.SetName(clear, "Clear " + HotkeyActions.Label(action) + " shortcut");
            // Clearing goes through SetHotkey with null, which removes the binding, saves,
            // re-applies and relabels.
            clear.Click += (_, _) => SetHotkey(action, null);

            hotkeyButtons[action] = button;
            Grid.SetRow(label, row); Grid.SetRow(button, row); Grid.SetColumn(button, 1);
            Grid.SetRow(clear, row); Grid.SetColumn(clear, 2);
            grid.Children.Add(label); grid.Children.Add(button); grid.Children.Add(clear);
            row++;
        }
        page.Children.Add(grid);
        // Both bulk buttons replace the whole hotkey map, then go through SaveHotkeys so
        // registration and labels follow.
        page.Children.Add(Row([
            Button("Use suggested", () => { settings.Hotkeys = HotkeyActions.All.ToDictionary(a => a, a => HotkeyActions.Suggested(a))!; SaveHotkeys(); }),
            Button("Clear all", () => { settings.Hotkeys = new Dictionary<HotkeyAction, Shortcut>(); SaveHotkeys(); }),
        ]));

        page.Children.Add(hotkeyStatus);
        // Gives the buttons their initial labels and the status line its text, now that every
        // button is in hotkeyButtons.
        RefreshHotkeys();
    }
    /// <summary>
    /// Stops any recording already running first, so a previously recording button gets its label
    /// back before this one shows the prompt.
    /// </summary>
    private void StartRecording(HotkeyAction action)
    {
        StopRecording();
        recording = action;
        // Otherwise pressing the key we're trying to record runs the action we're replacing.
        desktop()?.UnregisterHotkeys();
        hotkeyButtons[action].Content = "Type a shortcut…";
    }
    /// <summary>
    /// Returns early when nothing is recording, so a LostFocus after a shortcut has already been
    /// captured does no extra work. Otherwise it re-registers the hotkeys from settings and
    /// relabels the buttons.
    /// </summary>
    private void StopRecording()
    {
        if (recording is null) return;
        recording = null;
        applyDesktop();
        RefreshHotkeys();
    }
    /// <summary>
    /// Runs for every key press on a row's button but acts only for the row that is recording. It
    /// marks the key handled so the button does not also react to it.
    /// </summary>
    private void Recorded(HotkeyAction action, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        if (recording != action) return;
        // The raw virtual-key code is kept, because it is what Shortcut stores.
        var key = (uint)e.Key;
        e.Handled = true;

        // Escape backs out without changing anything, which is what people expect from this control.
        if (e.Key == VirtualKey.Escape) { StopRecording(); return; }

        // Backspace and Delete unbind the action instead of recording. recording is cleared before
        // SetHotkey so the re-registration and relabel run in the non-recording state.
        if (e.Key is VirtualKey.Back or VirtualKey.Delete) { recording = null; SetHotkey(action, null); return; }

        // Modifier state is read from the keyboard at the moment of the press. For example,
        // holding Ctrl and Alt while pressing Space yields the Space key with Control|Alt.
        bool Down(VirtualKey k) => Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(k).HasFlag(CoreVirtualKeyStates.Down);
        var mods = HotkeyModifiers.None;
        if (Down(VirtualKey.Control)) mods |= HotkeyModifiers.Control;
        if (Down(VirtualKey.Menu)) mods |= HotkeyModifiers.Alt;
        if (Down(VirtualKey.Shift)) mods |= HotkeyModifiers.Shift;
        if (Down(VirtualKey.LeftWindows) || Down(VirtualKey.RightWindows)) mods |= HotkeyModifiers.Win;

        var shortcut = new Shortcut(key, mods);
        // An invalid combination leaves recording active, so the user can keep pressing keys until
        // a valid one arrives.
        if (!shortcut.IsValid) return;
        recording = null;
        SetHotkey(action, shortcut);
    }
    /// <summary>
    /// A null shortcut removes the binding; any other value overwrites the action's entry. Both
    /// paths end in SaveHotkeys.
    /// </summary>
    private void SetHotkey(HotkeyAction action, Shortcut? shortcut)
    {
        if (shortcut is null) settings.Hotkeys.Remove(action);
        else settings.Hotkeys[action] = shortcut;
        SaveHotkeys();
    }
    /// <summary>
    /// The order matters: save first, then applyDesktop registers from the saved map, then the
    /// refresh reads the conflicts produced by that registration.
    /// </summary>
    private void SaveHotkeys()
    {
        settings.Save();
        applyDesktop();
        RefreshHotkeys();
    }
    /// <summary>
    /// Each button shows the bound shortcut's Display text, with a warning mark if the integration
    /// reports a conflict, or "Record shortcut" when unbound. The conflict list is empty when there
    /// is no integration.
    /// </summary>
    private void RefreshHotkeys()
    {
        var conflicts = desktop()?.HotkeyConflicts ?? [];
        foreach (var (action, button) in hotkeyButtons)
            button.Content = settings.Hotkeys.TryGetValue(action, out var s) ? s.Display + (conflicts.Contains(action) ? "  ⚠" : "") : "Record shortcut";
        hotkeyStatus.Text = conflicts.Count > 0
            ? "Another app already uses the shortcut for " + string.Join(", ", conflicts.Select(HotkeyActions.Label)) + ". Pick a different one."
            : "They work while another app is in front. Suggested: Ctrl+Alt+Space, Ctrl+Alt+Right / Left, Ctrl+Alt+Up / Down.";
    }

    /// <summary>
    /// Builds the skin picker with add and remove buttons, the scale choice, and three window
    /// switches. Changes that affect an open retro window go through the Changed helper.
    /// </summary>
    private void Appearance(StackPanel page)
    {
        Header(page, "Retro Mode");
        // Uses the open retro window's skin store when there is one, so additions and removals
        // here act on the same store that window reads; otherwise it opens a store on the default
        // directory.
        var store = RetroMode.Window?.Skins ?? new RetroSkinStore(RetroSkinStore.DefaultDirectory);
        var skin = new ComboBox { Header = "Skin", MinWidth = 260 };
        var remove = new Button { Content = "Remove" };

        // Rebuilds the skin list from the store and selects the saved skin. If that skin is not
        // listed, the first item is selected instead. Remove is disabled while the classic skin is
        // the saved one.
        void Skins()
        {
            skin.Items.Clear();
            foreach (var s in store.List())
            {
                var item = new ComboBoxItem { Content = s.Name, Tag = s.Id };
                skin.Items.Add(item);
                if (s.Id == settings.RetroSkin) skin.SelectedItem = item;
            }
            skin.SelectedItem ??= skin.Items.FirstOrDefault();
            remove.IsEnabled = settings.RetroSkin != RetroSkin.ClassicId;
        }

        // Saves and then tells an open retro window to reread settings; with no window open,
        // saving is all that happens.
        void Changed() { settings.Save(); RetroMode.Window?.SettingsChanged(); }

        skin.SelectionChanged += (_, _) =>
        {
            // The comparison with the saved id stops the rebuild in Skins from saving again when
            // it reselects the skin that is already saved.
            if (skin.SelectedItem is ComboBoxItem { Tag: string id } && id != settings.RetroSkin)
            {
                settings.RetroSkin = id;
                remove.IsEnabled = id != RetroSkin.ClassicId;
                Changed();
            }
        };
        remove.Click += (_, _) =>
        {
            // Deletes the saved skin from the store if it is found there, falls back to the
            // classic skin, then rebuilds the list and notifies the window.
            if (store.Find(settings.RetroSkin) is { } current) store.Remove(current);
            settings.RetroSkin = RetroSkin.ClassicId;
            Skins(); Changed();
        };

        Skins();

        // The picker needs the main window handle before it can be shown from a desktop WinUI app.
        // Several files can be picked; each is added on its own, a failing file reports its error
        // without stopping the rest, and the last one added becomes the saved skin.
        var add = Button("Add Skin…", async () =>
        {
            var picker = new Windows.Storage.Pickers.FileOpenPicker();
            WinRT.Interop.InitializeWithWindow.Initialize(picker, RetroMode.MainHwnd);
            picker.FileTypeFilter.Add(".wsz");
            picker.FileTypeFilter.Add(".zip");
            RetroSkin? added = null;
            foreach (var file in await picker.PickMultipleFilesAsync())
                try { added = store.Add(file.Name, await File.ReadAllBytesAsync(file.Path)); }
                catch (Exception ex) { model.ShowError(ex); }
            if (added is not null)
            {
                settings.RetroSkin = added.Id;
                Skins(); Changed();
            }
        });

        page.Children.Add(skin);
        page.Children.Add(Row([add, remove]));
        page.Children.Add(Note("Or drop a .wsz file on the Retro Mode window."));

        // Tag 0 means Automatic and 1 to 3 are fixed multipliers; the entry whose tag equals the
        // saved scale is preselected.
        var size = new ComboBox { Header = "Size", MinWidth = 260 };
        foreach (var (label, value) in new[] { ("Automatic", 0), ("1×", 1), ("2×", 2), ("3×", 3) })
        {
            var item = new ComboBoxItem { Content = label, Tag = value };
            size.Items.Add(item);
            if (value == settings.RetroScale) size.SelectedItem = item;
        }
        size.SelectionChanged += (_, _) =>
        {
            if (size.SelectedItem is ComboBoxItem { Tag: int scale })
            {
                settings.RetroScale = scale;
                Changed();
            }
        };
        page.Children.Add(size);

        var top = new ToggleSwitch { Header = "Always on top", IsOn = settings.RetroAlwaysOnTop };
        top.Toggled += (_, _) => { settings.RetroAlwaysOnTop = top.IsOn; Changed(); };

        var onLaunch = new ToggleSwitch { Header = "Open Retro Mode on launch", IsOn = settings.RetroOnLaunch };
        // Only saved, because this setting matters at the next launch, not to the current window.
        onLaunch.Toggled += (_, _) => { settings.RetroOnLaunch = onLaunch.IsOn; settings.Save(); };

        var replaces = new ToggleSwitch { Header = "Retro Mode replaces the main window", IsOn = settings.RetroReplacesMain };
        // Raises ReplacesMainChanged after saving, if anything is subscribed, so a listener can
        // read the new value.
        replaces.Toggled += (_, _) => { settings.RetroReplacesMain = replaces.IsOn; settings.Save(); RetroMode.ReplacesMainChanged?.Invoke(); };

        page.Children.Add(top);
        page.Children.Add(onLaunch);
        page.Children.Add(replaces);
        // Kept in a public property so code outside this view can reach the button.
        RetroButton = Button("Open Retro Mode (Ctrl+Shift+R)", () => RetroMode.Toggle?.Invoke());
        page.Children.Add(RetroButton);
    }

    /// <summary>
    /// Looks up a resource from the application dictionary and casts it to the requested type.
    /// </summary>
    private static T Res<T>(string key) => (T)Application.Current.Resources[key];
    /// <summary>
    /// The 16-pixel top margin is what separates one section from the next.
    /// </summary>
    private static void Header(StackPanel page, string text)
        => page.Children.Add(new TextBlock { Text = text, Style = Res<Style>("SubtitleTextBlockStyle"), Margin = new Thickness(0, 16, 0, 2) });
    private static TextBlock Note(string text)
        => new() { Text = text, TextWrapping = TextWrapping.Wrap, Style = Res<Style>("CaptionTextBlockStyle"), Foreground = Res<Brush>("TextFillColorSecondaryBrush") };
    /// <summary>
    /// Wraps a plain callback as the button's Click handler.
    /// </summary>
    private static Button Button(string text, Action action)
    {
        var b = new Button { Content = text };
        b.Click += (_, _) => action();
        return b;
    }
    /// <summary>
    /// Lays out the given elements left to right with 8 pixels between them.
    /// </summary>
    private static StackPanel Row(params UIElement[] children)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        foreach (var child in children) row.Children.Add(child);
        return row;
    }

    /// <summary>
    /// Builds the default play action, volume step, confirmation, launch-at-login, tray and
    /// album-art controls.
    /// </summary>
    private void General(StackPanel page)
    {
        Header(page, "General");

        var action = new ComboBox { Header = "Default play action", MinWidth = 260 };
        // The item order must match the DefaultPlayAction values, because SelectedIndex is cast
        // directly to and from that enum.
        foreach (var t in new[] { "Play now & replace queue", "Play next", "Add to end of queue" }) action.Items.Add(t);
        action.SelectedIndex = (int)settings.DefaultPlayAction;
        action.SelectionChanged += (_, _) =>
        {
            // Math.Max maps the -1 of an empty selection to the first option.
            settings.DefaultPlayAction = (DefaultPlayAction)Math.Max(0, action.SelectedIndex);
            model.DefaultPlayAction = settings.PlayAction;
            settings.Save();
        };
        ToolTipService.SetToolTip(action, "Double-click or Enter in Favourites, Playlists and Library. Stations always play directly.");
        page.Children.Add(action);

        var step = new NumberBox
        {
            Header = "Volume step (Ctrl+Up / Ctrl+Down)", Minimum = 1, Maximum = 10, Value = settings.VolumeStep,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact, HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 160,
        };
        // NumberBox reports NaN when the text is cleared, and that case is ignored. Otherwise the
        // value is clamped and truncated: 12 becomes 10, and 2.7 becomes 2.
        step.ValueChanged += (_, e) =>
        {
            if (double.IsNaN(e.NewValue)) return;
            settings.VolumeStep = (int)Math.Clamp(e.NewValue, 1, 10);
            model.VolumeStep = settings.VolumeStep;
            settings.Save();
        };
        page.Children.Add(step);

        var confirm = new ToggleSwitch { Header = "Confirm before clearing the queue", IsOn = settings.ConfirmClearQueue };
        confirm.Toggled += (_, _) => { settings.ConfirmClearQueue = confirm.IsOn; settings.Save(); };
        page.Children.Add(confirm);

        // The state comes from LoginItem rather than from settings, and toggling calls
        // LoginItem.Set without saving anything.
        var login = new ToggleSwitch { Header = "Launch at login", IsOn = LoginItem.IsEnabled };
        login.Toggled += (_, _) => LoginItem.Set(login.IsOn);
        page.Children.Add(login);

        // Keep running in the tray and desktop notifications are consequences of the tray being
        // there at all: both are about what happens when the window isn't.
        var tray = new ToggleSwitch { Header = "Show the icon in the notification area", IsOn = settings.TrayIcon };
        // Both switches start disabled when the tray icon is off; their stored values are kept
        // either way.
        var keep = new ToggleSwitch { Header = "Keep running in the notification area when the window closes", IsOn = settings.KeepRunningInTray, IsEnabled = settings.TrayIcon };
        var notify = new ToggleSwitch { Header = "Notify when the track changes", IsOn = settings.TrackNotifications, IsEnabled = settings.TrayIcon };
        ToolTipService.SetToolTip(notify, "For the selected room, while the LocoSonos window isn't in front.");
        tray.Toggled += (_, _) =>
        {
            settings.TrayIcon = tray.IsOn;
            // Enables or disables both dependent switches together with the tray switch.
            keep.IsEnabled = notify.IsEnabled = tray.IsOn;
            settings.Save();
            // applyDesktop runs after Save so the integration reads the new tray setting.
            applyDesktop();
        };
        keep.Toggled += (_, _) =>
        {
            settings.KeepRunningInTray = keep.IsOn;
            settings.Save();
        };
        notify.Toggled += (_, _) =>
        {
            settings.TrackNotifications = notify.IsOn;
            settings.Save();
        };
        page.Children.Add(tray);
        page.Children.Add(keep);
        page.Children.Add(notify);

        var internetArt = new ToggleSwitch { Header = "Download album art from the internet", IsOn = settings.InternetArt };
        ToolTipService.SetToolTip(internetArt,
            "Streaming services such as Spotify only provide art from their own servers. Only the image is requested; no account or listening data is sent.");
        internetArt.Toggled += (_, _) =>
        {
            settings.InternetArt = internetArt.IsOn;
            settings.Save();
            // Turning internet art off also clears internet-sourced images from the art cache.
            model.SetInternetArt(internetArt.IsOn);
            if (!internetArt.IsOn) LocoSonos.Controls.ArtCache.ClearInternet();
        };
        page.Children.Add(internetArt);
    }
    /// <summary>
    /// Adds the preset header and container, then fills the container from settings.
    /// </summary>
    private void Rooms(StackPanel page)
    {
        Header(page, "Group presets");
        page.Children.Add(presets);
        ShowPresets();
    }
    /// <summary>
    /// Clears and rebuilds every row, or shows only a hint when there are no presets. Rebuilding
    /// after each change keeps the captured indexes and arrow states in step with the list.
    /// </summary>
    private void ShowPresets()
    {
        presets.Children.Clear();
        if (settings.Presets.Count == 0) { presets.Children.Add(Note("Save a preset from the grouping dialog (Ctrl+G).")); return; }
        for (var i = 0; i < settings.Presets.Count; i++)
        {
            var preset = settings.Presets[i];
            // Copied per iteration because the for-loop variable is shared across iterations, so
            // lambdas capturing i would all see its final value.
            var index = i;
            var name = new TextBox { Text = preset.Name, Width = 220 };
            AutomationProperties.SetName(name, "Preset name");
            // The name is committed when the box loses focus; blank or unchanged text is ignored.
            name.LostFocus += (_, _) =>
            {
                var text = name.Text.Trim();
                if (text.Length == 0 || text == preset.Name) return;
                preset.Name = text;
                settings.Save();
            };
            var count = new TextBlock { Text = $"{preset.MemberIds.Count} rooms", VerticalAlignment = VerticalAlignment.Center, Foreground = Res<Brush>("TextFillColorSecondaryBrush") };
            // The up arrow is disabled on the first row and the down arrow on the last.
            var up = Button("↑", () => Move(index, -1)); up.IsEnabled = index > 0;
            AutomationProperties.SetName(up, "Move " + preset.Name + " up");
            var down = Button("↓", () => Move(index, 1)); down.IsEnabled = index < settings.Presets.Count - 1;
            AutomationProperties.SetName(down, "Move " + preset.Name + " down");
            // The preset is removed by reference, and the rebuild gives the remaining rows fresh
            // indexes.
            var drop = Button("Delete", () => { settings.Presets.Remove(preset); settings.Save(); ShowPresets(); });
            AutomationProperties.SetName(drop, "Delete " + preset.Name);
            presets.Children.Add(Row(name, count, up, down, drop));
        }
    }
    /// <summary>
    /// Swaps the preset with its neighbour and rebuilds. A target outside the list is ignored: for
    /// example, index 0 with by -1 gives target -1 and returns.
    /// </summary>
    private void Move(int index, int by)
    {
        var target = index + by;
        if (target < 0 || target >= settings.Presets.Count) return;
        (settings.Presets[index], settings.Presets[target]) = (settings.Presets[target], settings.Presets[index]);
        settings.Save();
        ShowPresets();
    }

    /// <summary>
    /// Builds the interface box, the manual IP list with its add box, the polling switch, and the
    /// reconnect and rescan buttons.
    /// </summary>
    private void Network(StackPanel page)
    {
        Header(page, "Network");
        var iface = new TextBox { Header = "Preferred network interface", PlaceholderText = "All (e.g. Ethernet)", Text = settings.PreferredInterface, Width = 260, HorizontalAlignment = HorizontalAlignment.Left };
        // Stored trimmed when the box loses focus; an empty box stores an empty string.
        iface.LostFocus += (_, _) => { settings.PreferredInterface = iface.Text.Trim(); settings.Save(); };
        page.Children.Add(iface);

        page.Children.Add(new TextBlock { Text = "Speakers by IP", Margin = new Thickness(0, 8, 0, 0) });
        page.Children.Add(ips);
        ShowIps();

        var add = new TextBox { PlaceholderText = "Add IP address", Width = 200 };
        // Enter in the box does the same as the Add button.
        add.KeyDown += (_, e) => { if (e.Key == VirtualKey.Enter) Add(); };
        void Add()
        {
            var value = add.Text.Trim();
            // Empty input and exact duplicates are skipped; the box is cleared in every case.
            if (value.Length > 0 && !settings.ManualIps.Contains(value))
            {
                settings.ManualIps.Add(value);
                settings.Save();
                ShowIps();
            }
            add.Text = "";
        }
        page.Children.Add(Row(add, Button("Add", Add)));

        var polling = new ToggleSwitch { Header = "Force polling mode", IsOn = settings.ForcePolling };
        // Only saved here; the reconnect callback is wired to the button below.
        polling.Toggled += (_, _) => { settings.ForcePolling = polling.IsOn; settings.Save(); };
        page.Children.Add(polling);
        // Rescan is passed as a method group, so it runs directly on click.
        page.Children.Add(Row(Button("Apply & Reconnect", reconnect), Button("Rescan Now", model.Rescan)));
    }
    private void ShowIps()
    {
        ips.Children.Clear();
        // Iterates a copy of the list; each Remove button captures its own address string and
        // removes it by value.
        foreach (var ip in settings.ManualIps.ToList())
        {
            var remove = Button("Remove", () => { settings.ManualIps.Remove(ip); settings.Save(); ShowIps(); });
            AutomationProperties.SetName(remove, "Remove " + ip);
            ips.Children.Add(Row(new TextBlock { Text = ip, FontFamily = new FontFamily("Consolas"), VerticalAlignment = VerticalAlignment.Center, MinWidth = 160 }, remove));
        }
    }
    /// <summary>
    /// Builds the cache controls and a collapsed Developer expander holding the experimental
    /// option.
    /// </summary>
    private void Advanced(StackPanel page)
    {
        Header(page, "Advanced");
        page.Children.Add(Row(
            new TextBlock { Text = "Album art cache:", VerticalAlignment = VerticalAlignment.Center }, artSize,
            Button("Clear Album Art", () => { model.ClearArtCache(); LocoSonos.Controls.ArtCache.Clear(); artSize.Text = FormatBytes(0); })));
        // Reset Cache deletes the cache directory recursively, logs an IOException, and reconnects
        // either way. Open Data Folder creates the folder first so the file explorer always has a
        // folder to open.
        page.Children.Add(Row(
            Button("Reset Cache", () => { try { if (Directory.Exists(AppSettings.CacheDirectory)) Directory.Delete(AppSettings.CacheDirectory, true); } catch (IOException e) { Log.Error("reset cache", e); } reconnect(); }),
            Button("Open Data Folder", () => { Directory.CreateDirectory(AppSettings.DataDirectory); System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", AppSettings.DataDirectory) { UseShellExecute = true }); })));
        page.Children.Add(Note("Reset Cache clears the saved speaker list and album art, then reconnects."));

        var s1 = new CheckBox { Content = "Enable S1 (experimental)", IsChecked = settings.EnableS1Experimental };
        // IsChecked is nullable, so comparing with true turns an unset state into false.
        s1.Click += (_, _) => { settings.EnableS1Experimental = s1.IsChecked == true; settings.Save(); };
        var developer = new Expander { Header = "Developer" };
        var options = new StackPanel { Spacing = 6 };
        options.Children.Add(s1);
        options.Children.Add(Note("Takes effect after Apply & Reconnect."));
        developer.Content = options;
        page.Children.Add(developer);
    }

    /// <summary>
    /// Builds the update switch, channel choice, check button and status line, all driven by the
    /// UpdateService state.
    /// </summary>
    private void Updates(StackPanel page)
    {
        Header(page, "Updates");
        // No manifest in development builds, so everything below would be switches that do nothing.
        var installed = updates.State != UpdateState.Disabled;
        var auto = new ToggleSwitch { Header = "Check for and install updates automatically", IsOn = settings.AutoUpdate, IsEnabled = installed };
        auto.Toggled += (_, _) => { settings.AutoUpdate = auto.IsOn; settings.Save(); updates.ApplySettings(); };

        var channel = new ComboBox { Header = "Channel", MinWidth = 260, IsEnabled = installed, ItemsSource = new[] { "Stable", "Beta" } };
        // The channel items must match the UpdateChannel values, because the index is cast both
        // ways. The handler is attached after this assignment, so the initial selection does not
        // fire it.
        channel.SelectedIndex = (int)updates.EffectiveChannel;
        channel.SelectionChanged += (_, _) =>
        {
            var chosen = (UpdateChannel)Math.Max(0, channel.SelectedIndex);
            // Choosing the channel already in effect saves nothing.
            if (chosen == updates.EffectiveChannel) return;
            settings.UpdateChannel = chosen;
            settings.Save();
        };

        var status = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
        var check = Button("Check Now", () => updates.CheckAsync());
        check.IsEnabled = installed;

        // Maps the current state to status text; any other state shows the last check time in
        // short general format, or nothing before the first check.
        void Show()
        {
            status.Text = updates.State switch
            {
                UpdateState.Disabled => "",
                UpdateState.Checking => "Checking…",
                UpdateState.Downloading => $"Downloading… {updates.Progress}%",
                UpdateState.UpToDate => "LocoSonos is up to date.",
                UpdateState.Ready => "LocoSonos " + updates.ReadyVersion + " is ready. It installs the next time LocoSonos starts.",
                UpdateState.Failed => "Couldn't check for updates: " + updates.Error,
                _ => updates.LastCheck is { } at ? $"Last checked {at:g}." : "",
            };
            // The button is disabled while a check or download runs and once an update is ready.
            check.IsEnabled = installed && updates.State is not (UpdateState.Checking or UpdateState.Downloading or UpdateState.Ready);
        }
        // Show reruns on every property change the service raises, so progress and state updates
        // reach the page.
        updates.PropertyChanged += (_, _) => Show();
        Show();

        page.Children.Add(auto);
        page.Children.Add(channel);
        page.Children.Add(Row(check, status));
        page.Children.Add(Note(installed
            ? "Checks updates.example once a day. Only the version check and the update itself are downloaded; nothing about you or your speakers is sent."
            : "Updates are off in development builds. Install LocoSonos with its installer to get them."));
    }

    private void About(StackPanel page)
    {
        Header(page, "About");
        // ToString(3) gives major.minor.build; the dash appears when the assembly has no version.
        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "–";
        page.Children.Add(new TextBlock { Text = "LocoSonos " + version, Style = Res<Style>("BodyStrongTextBlockStyle"), IsTextSelectionEnabled = true });
        page.Children.Add(new TextBlock { Text = NonAffiliation, TextWrapping = TextWrapping.Wrap });
        page.Children.Add(Note("Fully local: no account, no cloud, no telemetry."));
        page.Children.Add(Note("Retro Mode is built on Webamp (MIT). Installs and updates use Velopack (MIT)."));
        // This is what the app ships; the prose above is what we say about how.
        page.Children.Add(Button("Licences…", () => ShowNotices()));
    }

    /// <summary>
    /// Reads the notices file from the app's base directory, or shows a message in its place if the
    /// file is absent. The dialog needs this view's XamlRoot to know where to appear.
    /// </summary>
    private async Task ShowNotices()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "ThirdPartyNotices.txt");
        var text = File.Exists(path) ? await File.ReadAllTextAsync(path) : "The licence file is missing from this build.";
        // Fixed width on purpose: the NOTICE inside it lays out its tables with spaces, and a
        // proportional font puts the columns out of line with each other.
        await new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Licences",
            CloseButtonText = "Close",
            DefaultButton = ContentDialogButton.Close,
            Content = new ScrollViewer
            {
                MaxHeight = 480,
                Content = new TextBlock { Text = text, FontFamily = new FontFamily("Consolas"), FontSize = 11, IsTextSelectionEnabled = true, TextWrapping = TextWrapping.Wrap },
            },
            // ContentDialog stops at 548 by default.
            Resources = { ["ContentDialogMaxWidth"] = 760d },
        }.ShowAsync();
    }

    /// <summary>
    /// Uses 1024-based thresholds: 1,572,864 bytes gives "1.5 MB", 3,000 gives "3 KB", and 500
    /// gives "500 bytes". The gigabyte threshold is computed as ulong from the start; the smaller
    /// constants fit in int and are widened for the comparison.
    /// </summary>
    private static string FormatBytes(ulong bytes) =>
        bytes >= 1024UL * 1024 * 1024 ? $"{bytes / (1024.0 * 1024 * 1024):F1} GB" :
        bytes >= 1024 * 1024 ? $"{bytes / (1024.0 * 1024):F1} MB" :
        bytes >= 1024 ? $"{bytes / 1024.0:F0} KB" : $"{bytes} bytes";
}
