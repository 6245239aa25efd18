/*
 * Connects the app model, the shell view model and the settings to the window's XAML. It rebuilds
 * the sidebar from the shell's room sections, swaps the body and queue pane when state changes,
 * and handles drag-and-drop grouping, keyboard shortcuts, toasts, updates and shutdown. Most
 * control arrives as model or shell PropertyChanged events and flows into SyncNav and
 * UpdateScreen. Those two compare cache keys (shownScreen, shownQueue) and reuse navigation items,
 * so views are rebuilt only when what they show changes. The syncingNav and syncingSearch flags
 * keep the window's own writes from coming back as user input. The core starts once, after Loaded.
 * Quit, RestartToUpdate_Click and a close that does not hide to the tray all stop the ticker,
 * dispose desktop integration and wait at most two seconds for the model.
 */
namespace LocoSonos;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using LocoSonos.Controls;
using LocoSonos.Desktop;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using LocoSonos.Views;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Windows.UI.Core;
using WinRT.Interop;

/// <summary>
/// The main window: your rooms and the browse sections in the sidebar, the current screen,
/// the player bar and the queue.
/// </summary>
public sealed partial class MainWindow : Microsoft.UI.Xaml.Window
{
    /// <summary>
    /// Marks drag text as a player id from this sidebar, and DroppedPlayer ignores any text without
    /// it. Dragging player "abc" carries "locosonos-player:abc".
    /// </summary>
    const string DragPrefix = "locosonos-player:";

    readonly AppModel model;
    readonly AppSettings settings;
    readonly ShellViewModel shell;
    readonly NowPlayingView nowPlaying = new();
    LocoSonos.Views.SettingsView? settingsView;
    /// <summary>
    /// Drives shell.Tick twice a second on the UI thread. Every shutdown path stops it.
    /// </summary>
    readonly DispatcherTimer ticker = new() { Interval = TimeSpan.FromMilliseconds(500) };
    readonly UpdateService updates;
    /// <summary>
    /// True while SyncNav writes Nav.SelectedItem, so Nav_SelectionChanged ignores the selection
    /// events that SyncNav causes itself.
    /// </summary>
    bool syncingNav;
    /// <summary>
    /// Overrides the route. UpdateScreen shows the settings view and hides the queue, and SyncNav
    /// leaves the selection alone.
    /// </summary>
    bool showingSettings;
    /// <summary>
    /// Once set, OnClosing returns without cancelling, so the close that follows goes through.
    /// </summary>
    bool closing;
    bool started;
    readonly DispatcherTimer toastTimer = new() { Interval = TimeSpan.FromSeconds(4) };
    bool syncingSearch;
    DesktopIntegration? desktop;
    TrayPanel? trayPanel;
    /// <summary>
    /// Key of the body content last shown. UpdateScreen skips rebuilding while the key is
    /// unchanged.
    /// </summary>
    string? shownScreen;
    /// <summary>
    /// Coordinator id whose queue is in QueueHost, or null when the pane is empty.
    /// </summary>
    string? shownQueue;
    /// <summary>
    /// Id of the toast on screen. The timer and the close button clear model.Toast only while it
    /// still has this id, so a newer toast is not dismissed early.
    /// </summary>
    Guid? toastId;
    RetroWindow? retro;

    /// <summary>
    /// Items are cached per row view model, so each SyncNav reuses the same NavigationViewItem
    /// objects. Rows that disappear are pruned at the end of SyncNav.
    /// </summary>
    readonly Dictionary<GroupRowViewModel, NavigationViewItem> groupItems = [];
    readonly Dictionary<MemberRowViewModel, NavigationViewItem> memberItems = [];
    /// <summary>
    /// Headers are keyed by section id, so a renamed section keeps its header object and only its
    /// Content changes.
    /// </summary>
    readonly Dictionary<string, NavigationViewItemHeader> headers = [];
    readonly NavigationViewItemHeader unsupportedHeader = new() { Content = "Unsupported (S1)" };
    readonly Dictionary<string, NavigationViewItem> unsupportedItems = [];
    readonly NavigationViewItemHeader browseHeader = new() { Content = "Browse" };
    readonly Dictionary<Route, NavigationViewItem> browseItems = [];

    public MainWindow(AppModel model, AppSettings settings)
    {
        this.model = model;
        this.settings = settings;
        // Must run before AppTitleBar, Bar and the other named elements below are used.
        this.InitializeComponent();
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(AppTitleBar);
        SizeWindow();
        ArtCache.Initialize(model);

        shell = new ShellViewModel(model);
        // The now-playing view and the player bar share the focused-group view model, so both
        // follow the same group.
        nowPlaying.ViewModel = shell.Focused;
        Bar.ViewModel = shell.Focused;
        // The bar's room and queue buttons ask the window to do the deciding.
        Bar.RoomsRequested += (_, _) => ShowGrouping();
        // Toggling ShowQueue raises the model's PropertyChanged, and that handler runs SyncNav and
        // UpdateScreen.
        Bar.QueueRequested += (_, _) => model.ShowQueue = !model.ShowQueue;
        nowPlaying.AttachUpNext(model);

        model.DefaultPlayAction = settings.PlayAction;
        // Browse items carry a Route in Tag. Group items carry a coordinator string, and
        // Nav_SelectionChanged tells the two apart by that type.
        browseItems[Route.Favourites] = new NavigationViewItem { Content = "Favourites", Tag = Route.Favourites, Icon = new FontIcon { Glyph = "\uE734" } };
        browseItems[Route.Playlists] = new NavigationViewItem { Content = "Playlists", Tag = Route.Playlists, Icon = new FontIcon { Glyph = "\uE8FD" } };
        browseItems[Route.Radio] = new NavigationViewItem { Content = "Radio", Tag = Route.Radio, Icon = new FontIcon { Glyph = "\uE701" } };
        browseItems[Route.Library] = new NavigationViewItem { Content = "Library", Tag = Route.Library, Icon = new FontIcon { Glyph = "\uE93C" } };
        browseItems[Route.Alarms] = new NavigationViewItem { Content = "Alarms", Tag = Route.Alarms, Icon = new FontIcon { Glyph = "\uE917" } };
        // Any shell change rechecks the screen. The cache keys in UpdateScreen keep repeated calls
        // cheap.
        shell.PropertyChanged += (_, _) => UpdateScreen();
        // Of the focused group's properties, only HasGroup matters here, because it decides
        // whether the player bar shows.
        shell.Focused.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(shell.Focused.HasGroup)) UpdateScreen(); };
        model.PropertyChanged += (_, e) =>
        {
            switch (e.PropertyName)
            {
                case nameof(AppModel.Toast): ShowToast(); break;
                case nameof(AppModel.SearchText): SyncSearchBox(); break;
                case nameof(AppModel.Route):
                // Route, ShowQueue and SelectedCoordinatorId each change both the sidebar
                // selection and the body or queue pane.
                case nameof(AppModel.ShowQueue): SyncNav(); UpdateScreen(); break;
                case nameof(AppModel.SelectedCoordinatorId): SyncNav(); UpdateScreen(); break;
                case nameof(AppModel.Households):
                    SyncNav();
                    // On the Rooms route the screen key does not contain the household id, so a
                    // household change cannot alter what is shown there.
                    if (model.Route != Route.Rooms) UpdateScreen();
                    break;
                // Every other model property may change the room rows or the library state, so
                // only the sidebar is rebuilt.
                default: SyncNav(); break;
            }
        };
        ticker.Tick += (_, _) => shell.Tick();
        ticker.Start();
        toastTimer.Tick += (_, _) =>
        {
            // The timer is one-shot: it stops itself, and ShowToast restarts it for the next
            // toast.
            toastTimer.Stop();
            if (model.Toast?.Id == toastId) model.Toast = null;
        };
        // The service gets a dispatcher wrapping this window's queue and a callback that logs its
        // errors.
        updates = new UpdateService(new VelopackUpdates(), settings, new WinUiDispatcher(DispatcherQueue),
            (m, e) => Log.Error(m, e));
        updates.PropertyChanged += (_, e) =>
        {
            // Only State changes matter. The bar opens only in the Ready state, and the title is
            // refreshed on every State change.
            if (e.PropertyName != nameof(UpdateService.State)) return;
            UpdateBar.Title = "LocoSonos " + updates.ReadyVersion + " is ready";
            UpdateBar.IsOpen = updates.State == UpdateState.Ready;
        };
        // With the UpdateNow option, an update check runs right away and, if the update is ready,
        // restarts into it. Otherwise, unless this is a smoke test, the saved update settings are
        // applied.
        if (App.Options.UpdateNow)
        {
            Log.Info($"update test: {updates.State}, channel {updates.Channel}, feed {App.Options.UpdateUrl ?? "https://updates.example/locosonos/win/"}");
            // The check runs off the UI thread. The restart goes back through DispatcherQueue
            // because it touches the window and its timers.
            _ = Task.Run(async () =>
            {
                await updates.CheckAsync();
                Log.Info($"update test: {updates.State} {updates.ReadyVersion} {updates.Error}");
                if (updates.State == UpdateState.Ready)
                    DispatcherQueue.TryEnqueue(() => RestartToUpdate_Click(this, new RoutedEventArgs()));
            });
        }
        else if (!App.Options.SmokeTest)
        {
            updates.ApplySettings();
        }


        AddAccelerators();
        RetroMode.Toggle = ToggleRetro;
        // Runs when the "replaces main" setting changes while the retro window is open. Main is
        // hidden (HidMain records that it was visible) or shown again.
        RetroMode.ReplacesMainChanged = () =>
        {
            if (retro?.IsOpen != true) return;
            if (settings.RetroReplacesMain) { if (AppWindow.IsVisible) retro.HidMain = true; AppWindow.Hide(); }
            else ShowMain();
        };
        RetroMode.MainHwnd = WindowNative.GetWindowHandle(this);
        // PreviewKeyDown on Root sees Space before the focused child handles it.
        Root.PreviewKeyDown += SpaceToggles;
        Windows.Networking.Connectivity.NetworkInformation.NetworkStatusChanged += _ =>
            DispatcherQueue.TryEnqueue(model.NetworkChanged);
        AppWindow.Closing += OnClosing;
        // Every activation state except Deactivated counts as active.
        Activated += (_, e) => App.MainWindowActive = e.WindowActivationState != WindowActivationState.Deactivated;
        // The core waits for Loaded because the firewall dialog in StartAsync needs Root.XamlRoot.
        Root.Loaded += async (_, _) => await StartAsync();
        // Desktop integration and the tray exist from construction, before the core starts, so a
        // hidden launch still has its tray icon.
        StartDesktop();
        UpdateScreen();
    }

    [DllImport("user32.dll")]
    static extern uint GetDpiForWindow(nint hwnd);

    void SizeWindow()
    {
        // Scale factor against the 96-DPI baseline. At 144 DPI it is 1.5, giving a 1770×1140
        // window with a 1140×810 minimum.
        var dpi = GetDpiForWindow(WindowNative.GetWindowHandle(this)) / 96.0;
        AppWindow.Resize(new Windows.Graphics.SizeInt32((int)(1180 * dpi), (int)(760 * dpi)));
        if (AppWindow.Presenter is OverlappedPresenter p)
        {
            p.PreferredMinimumWidth = (int)(760 * dpi);
            p.PreferredMinimumHeight = (int)(540 * dpi);
        }
    }

    public UIElement RootElement => Root;
    internal DesktopIntegration? Desktop => desktop;
    /// <summary>
    /// Created on first use. That first access wires OpenMainRequested and publishes the window to
    /// RetroMode.Window.
    /// </summary>
    internal RetroWindow Retro
    {
        get
        {
            if (retro is null)
            {
                retro = new RetroWindow(model, settings);
                retro.OpenMainRequested += ShowMain;
                RetroMode.Window = retro;
            }
            return retro;
        }
    }

    internal void ToggleRetro() => ToggleRetro(swap: true);

    /// <summary>
    /// Closes retro if it is open. Otherwise opens it and hides main when swapping or when the
    /// setting asks, setting HidMain only if main was actually visible. The parameterless overload
    /// always swaps.
    /// </summary>
    internal void ToggleRetro(bool swap)
    {
        if (Retro.IsOpen) { Retro.Close(); return; }
        Retro.Open();
        if (swap || settings.RetroReplacesMain)
        {
            if (AppWindow.IsVisible) { Retro.HidMain = true; AppWindow.Hide(); }
        }
    }
    internal AppSettings Settings => settings;
    internal TrayPanel? Tray => trayPanel;

    public ShellViewModel Shell => shell;
    public bool PlayerBarVisible => Bar.Visibility == Visibility.Visible;
    public FrameworkElement PollingBanner => PollingBar;
    public object BodyContent => Body.Content;

    public void OpenSettings() => ShowSettings();

    /// <summary>
    /// Clearing the flag before SyncNav lets the current route's item be selected again.
    /// UpdateScreen then replaces the settings view.
    /// </summary>
    public void CloseSettings()
    {
        showingSettings = false;
        SyncNav();
        UpdateScreen();
    }

    public object CurrentView => Body.Content;
    internal QueueView? CurrentQueue => QueueHost.Content as QueueView;

    async Task StartAsync()
    {
        // The firewall note is shown once and saved before the core starts (unless a hidden launch
        // started it already), so discovery begins after the user has read it; smoke tests skip it.
        if (!App.Options.SmokeTest && !settings.FirewallExplained)
        {
            await Dialogs.ExplainFirewall(Root.XamlRoot);
            settings.FirewallExplained = true;
            settings.Save();
        }
        StartCore();
        // The smoke test starts only after the core, and runs without being awaited.
        if (App.Options.SmokeTest) _ = SmokeTest.RunAsync(this, model, App.Options);
    }

    /// <summary>Starts the core once: from the first Loaded, or at a launch that leaves the window hidden.</summary>
    internal void StartCore()
    {
        // Loaded can fire more than once, and a hidden launch may already have called this. The
        // flag keeps model.Start to one call.
        if (started) return;
        started = true;
        Reconnect();
        Log.Info("core started");
    }

    /// <summary>
    /// Saved config plus command-line options. Manual IPs are joined with the saved ones first,
    /// e.g. saved [a] and option [b] give [a, b]. The flags are OR'd, so the command line can only
    /// add to the saved settings.
    /// </summary>
    CoreConfig Config()
    {
        var saved = settings.CoreConfig();
        return saved with
        {
            ManualIps = [.. saved.ManualIps, .. App.Options.ManualIps],
            DisableSsdp = saved.DisableSsdp || App.Options.NoSsdp,
            ForcePolling = saved.ForcePolling || App.Options.ForcePolling,
        };
    }

    /// <summary>
    /// Builds a fresh config each time, so IPs added since the last start are included. AddSpeaker
    /// and the settings view use this.
    /// </summary>
    void Reconnect() => model.Start(Config());

    void StartDesktop()
    {
        var hwnd = WindowNative.GetWindowHandle(this);
        desktop = new DesktopIntegration(hwnd, model, settings, DispatcherQueue);
        trayPanel = new TrayPanel(model, shell.Focused);
        // The panel opens or closes at the tray icon's rectangle.
        desktop.TrayClicked += () => trayPanel.Toggle(desktop.TrayRect()!);
        desktop.OpenRequested += ShowMain;
        desktop.RetroRequested += ToggleRetro;
        desktop.QuitRequested += () => _ = Quit(0);
        // The tray panel hides itself before main is shown, so the two do not overlap.
        trayPanel.OpenRequested += () => { trayPanel.AppWindow.Hide(); ShowMain(); };
        trayPanel.QuitRequested += () => _ = Quit(0);
    }

    /// <summary>Reapplies the desktop settings after they change.</summary>
    internal void ApplyDesktopSettings()
    {
        desktop?.Apply();
        // Writes the current login-item state back through LoginItem.Set.
        LoginItem.Set(LoginItem.IsEnabled);
    }

    public void ShowMain()
    {
        AppWindow.Show();
        // A minimized window is restored so it comes up at its normal size before it is brought to
        // the foreground.
        if (AppWindow.Presenter is OverlappedPresenter p && p.State == OverlappedPresenterState.Minimized) p.Restore();
        Activate();
        Win32.SetForegroundWindow(WindowNative.GetWindowHandle(this));
    }

    /// <summary>
    /// Cancel must be set before the first await, because the close decision is read when the
    /// handler first returns.
    /// </summary>
    async void OnClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (closing) return;
        args.Cancel = true;
        // Closing hides to the tray only when the tray icon and keep-running settings are on and
        // the icon is actually shown. Smoke tests always exit.
        if (settings.TrayIcon && settings.KeepRunningInTray && desktop?.TrayShown == true && !App.Options.SmokeTest)
        {
            AppWindow.Hide();
            // The notice is shown once, and the saved flag keeps it from returning.
            if (!settings.TrayNoticeShown)
            {
                desktop.Notify("LocoSonos is still running", "It keeps your rooms connected from the notification area. Quit from its menu, or turn this off in Settings.");
                settings.TrayNoticeShown = true;
                settings.Save();
            }
            return;
        }
        closing = true;
        ticker.Stop();
        desktop?.Dispose();
        // Waits for model.Stop for at most two seconds, then exits either way.
        await Task.WhenAny(model.Stop(), Task.Delay(2000));
        Environment.Exit(0);
    }

    /// <summary>
    /// Follows the same shutdown as Quit, but also stops the update service and ends in
    /// updates.RestartToUpdate instead of Environment.Exit.
    /// </summary>
    async void RestartToUpdate_Click(object sender, RoutedEventArgs e)
    {
        closing = true;
        ticker.Stop();
        updates.Stop();
        desktop?.Dispose();
        await Task.WhenAny(model.Stop(), Task.Delay(2000));
        updates.RestartToUpdate();
    }

    internal UpdateService Updates => updates;

    public async Task Quit(int exitCode)
    {
        closing = true;
        ticker.Stop();
        desktop?.Dispose();
        await Task.WhenAny(model.Stop(), Task.Delay(2000));
        Environment.Exit(exitCode);
    }

    void UpdateScreen()
    {
        // Rooms is the screen on which speakers are usable. Every other shell screen is a status
        // view.
        var playing = shell.Screen == ShellScreen.Rooms;
        PollingBar.IsOpen = shell.Polling && playing;
        Bar.Visibility = Ui.Visible(playing && shell.Focused.HasGroup);
        UpdateQueuePane(playing);
        // Key examples: "settings"; the shell screen name when not on Rooms; "Radio|h1" for the
        // Radio route in household h1; and "Rooms|" for the Rooms route, which ignores the
        // household.
        var key = showingSettings ? "settings"
            : !playing ? shell.Screen.ToString()
            : $"{model.Route}|{(model.Route == Route.Rooms ? "" : model.BrowseHouseholdId)}";
        if (key == shownScreen) return;
        shownScreen = key;
        // The settings view is created once and reused. It gets Reconnect, ApplyDesktopSettings, a
        // getter for the desktop integration, and the update service.
        Body.Content = showingSettings ? settingsView ??= new SettingsView(model, settings, Reconnect, ApplyDesktopSettings, () => desktop, updates)
            : shell.Screen is ShellScreen.LocalNetworkDenied or ShellScreen.NoSpeakers
            ? StatusViews.NoSpeakers(() => Dialogs.FirewallHelp(Root.XamlRoot), () => AddSpeaker(), model.Rescan)
            : playing ? RouteView()
            : StatusViews.Discovering();
    }

    /// <summary>
    /// Browse routes get a new view each time the key changes. Rooms and any other route reuse the
    /// single now-playing view.
    /// </summary>
    UIElement RouteView() => model.Route switch
    {
        Route.Favourites => new FavouritesView(model, settings),
        Route.Playlists => new PlaylistsView(model),
        Route.Radio => new RadioView(model),
        Route.Library => new LibraryView(model),
        Route.Search => new SearchResultsView(model),
        Route.Alarms => new AlarmsView(model),
        _ => nowPlaying,
    };

    void UpdateQueuePane(bool playing)
    {
        // The queue shows only on the main screen, with the queue toggled on, a coordinator
        // selected and settings closed. The column is then 360 wide, otherwise 0.
        var show = playing && model.ShowQueue && model.SelectedCoordinatorId is not null && !showingSettings;
        QueueColumn.Width = new GridLength(show ? 360 : 0);
        var id = show ? model.SelectedCoordinatorId : null;
        // A QueueView is built only when the coordinator changes. Switching from A to B builds a
        // new one, and hiding the pane empties the host.
        if (id == shownQueue) return;
        shownQueue = id;
        QueueHost.Content = id is null ? null : new QueueView(model, settings, id);
    }

    void Search_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // Programmatic changes from SyncSearchBox and suggestion picks are ignored. Typing leaves
        // settings, and the model's SearchText change then updates navigation.
        if (syncingSearch || args.Reason != AutoSuggestionBoxTextChangeReason.UserInput) return;
        showingSettings = false;
        model.SearchText = sender.Text;
    }

    void Search_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Escape) return;
        // Clearing goes through the model, and SyncSearchBox then empties the box.
        model.SearchText = "";
        e.Handled = true;
    }

    void SyncSearchBox()
    {
        // Skipping equal text stops a user's own typing from being written back into the box.
        if (Search.Text == model.SearchText) return;
        syncingSearch = true;
        Search.Text = model.SearchText;
        syncingSearch = false;
    }

    public void FocusSearch() => Search.Focus(FocusState.Keyboard);

    async Task AddSpeaker()
    {
        var ip = await Dialogs.AskText(Root.XamlRoot, "Add Speaker by IP",
            "LocoSonos will also find the rest of that speaker's system.", "192.168.1.20", "Add");
        // A cancelled dialog returns null, and an address that is already saved is ignored.
        if (ip is null || settings.ManualIps.Contains(ip)) return;
        settings.ManualIps.Add(ip);
        settings.Save();
        // The new address is saved before reconnecting, so the rebuilt config sees it.
        Reconnect();
    }

    /// <summary>
    /// Selecting the settings item raises Nav_SelectionChanged, which sets showingSettings and
    /// updates the screen.
    /// </summary>
    void ShowSettings() => Nav.SelectedItem = Nav.SettingsItem;

    void FirewallHelp_Click(object sender, RoutedEventArgs e) => Dialogs.FirewallHelp(Root.XamlRoot);

    async Task ShowGrouping()
    {
        // Returns quietly when no group is focused or the window has no XamlRoot yet.
        if (model.FocusedGroup is null || Root.XamlRoot is null) return;
        try
        {
            await GroupingDialog.Show(Root.XamlRoot, model, settings);
        }
        catch (COMException ex)
        {
            Log.Error("grouping dialog", ex);
        }
    }

    void TitleBar_PaneToggleRequested(TitleBar sender, object args) => Nav.IsPaneOpen = !Nav.IsPaneOpen;

    void ShowToast()
    {
        if (model.Toast is { } t)
        {
            ToastBar.Message = t.Message;
            ToastBar.IsOpen = true;
            toastId = t.Id;
            // Restarting the timer gives each new toast the full four seconds.
            toastTimer.Stop();
            toastTimer.Start();
        }
        else ToastBar.IsOpen = false;
    }

    void ToastBar_Closed(InfoBar sender, InfoBarClosedEventArgs args)
    {
        // The close button clears the toast only if it is still the one that was shown.
        if (model.Toast?.Id == toastId) model.Toast = null;
    }

    /// <summary>
    /// Builds the wanted sidebar list in order: each room section with its header, then Browse when
    /// rooms exist, then unsupported systems. Cached items are reused, and Nav.MenuItems is
    /// replaced only when that list differs by reference. The selection is then matched to the
    /// route.
    /// </summary>
    void SyncNav()
    {
        syncingNav = true;
        try
        {
            var items = new List<object>();
            var liveGroups = new HashSet<GroupRowViewModel>();
            var liveMembers = new HashSet<MemberRowViewModel>();
            foreach (var section in shell.Rooms.Sections)
            {
                if (!headers.TryGetValue(section.Id, out var header)) headers[section.Id] = header = new NavigationViewItemHeader();
                header.Content = section.Title;
                items.Add(header);
                foreach (var row in section.Groups)
                {
                    liveGroups.Add(row);
                    if (!groupItems.TryGetValue(row, out var item)) groupItems[row] = item = CreateGroupItem(row);
                    AutomationProperties.SetName(item, row.AccessibleName);
                    // Materialized with ToList so each member is recorded as live while its item
                    // is looked up or created.
                    var kids = row.Members.Select(m =>
                    {
                        liveMembers.Add(m);
                        return memberItems.TryGetValue(m, out var child) ? child : memberItems[m] = CreateMemberItem(m);
                    }).ToList();
                    // Children are replaced only when they differ, so the same items are not
                    // removed and re-added on every sync.
                    if (!item.MenuItems.SequenceEqual(kids))
                    {
                        item.MenuItems.Clear();
                        foreach (var kid in kids) item.MenuItems.Add(kid);
                    }
                    items.Add(item);
                }
            }
            if (model.HasRooms)
            {
                items.Add(browseHeader);
                foreach (var item in browseItems.Values)
                {
                    items.Add(item);
                    // Unavailable while the library is gone, but still there to explain it.
                    if (item.Tag is Route r && r == Route.Library) item.Opacity = model.FocusedLibraryAvailable == false ? 0.6 : 1.0;
                }
            }
            if (shell.Rooms.Unsupported.Count > 0)
            {
                items.Add(unsupportedHeader);
                foreach (var name in shell.Rooms.Unsupported)
                {
                    if (!unsupportedItems.TryGetValue(name, out var item))
                    {
                        unsupportedItems[name] = item = new NavigationViewItem { Content = name, IsEnabled = false, Icon = new FontIcon { Glyph = "\uE7F5" } };
                        ToolTipService.SetToolTip(item, "S1 systems aren't supported in this version of LocoSonos.");
                    }
                    items.Add(item);
                }
            }
            // Rows no longer shown are dropped from the caches, so a returning row gets a fresh
            // item.
            foreach (var stale in groupItems.Keys.Where(k => !liveGroups.Contains(k)).ToList()) groupItems.Remove(stale);
            foreach (var stale in memberItems.Keys.Where(k => !liveMembers.Contains(k)).ToList()) memberItems.Remove(stale);
            if (!Nav.MenuItems.SequenceEqual(items))
            {
                Nav.MenuItems.Clear();
                foreach (var item in items) Nav.MenuItems.Add(item);
            }
            if (!showingSettings)
            {
                // On Rooms, the selection is the selected coordinator's group item when its row
                // exists. Search selects nothing, and other routes select their browse item, or
                // null.
                object? selected = model.Route switch
                {
                    Route.Rooms when model.SelectedCoordinatorId is { } id && shell.Rooms.Row(id) is { } r && groupItems.TryGetValue(r, out var item) => item,
                    Route.Search => null,
                    var r => browseItems.GetValueOrDefault(r),
                };
                if (Nav.SelectedItem != selected)
                {
                    var previous = Nav.SelectedItem as NavigationViewItem;
                    Nav.SelectedItem = selected;
                    // WinUI keeps a highlighted row highlighted even after SelectedItem is
                    // cleared.
                    if (selected is null && previous is not null)
                        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () =>
                        {
                            if (Nav.SelectedItem is null) previous.IsSelected = false;
                        });
                }
            }
        }
        finally
        {
            syncingNav = false;
        }
    }

    /// <summary>
    /// The Tag holds the coordinator id that Nav_SelectionChanged reads. The item is both a drag
    /// source and a drop target, and dropping a player on it joins that player to this group.
    /// </summary>
    NavigationViewItem CreateGroupItem(GroupRowViewModel row)
    {
        var item = new NavigationViewItem
        {
            Content = new GroupRowView(row),
            Tag = row.CoordinatorId,
            CanDrag = true,
            AllowDrop = true,
            SelectsOnInvoked = true,
        };
        item.DragStarting += (_, e) => StartDrag(e, row.CoordinatorId);
        // The ungroup target hides when the drag ends, whatever its outcome.
        item.DropCompleted += (_, _) => UngroupTarget.Visibility = Visibility.Collapsed;
        item.DragOver += AcceptPlayer;
        item.Drop += async (_, e) =>
        {
            if (await DroppedPlayer(e) is { } id) model.Join(id, row.CoordinatorId);
        };
        var menu = new MenuFlyout();
        menu.Opening += (_, _) => FillGroupMenu(menu, row);
        item.ContextFlyout = menu;
        return item;
    }

    /// <summary>A group row's context menu, built as it opens so it matches the group then.</summary>
    void FillGroupMenu(MenuFlyout menu, GroupRowViewModel row)
    {
        // Clearing first keeps repeated openings from adding items twice. If the group is gone,
        // the menu stays empty.
        menu.Items.Clear();
        var id = row.CoordinatorId;
        if (model.FindGroup(id) is not { } group) return;
        menu.Items.Add(MenuItem(row.IsPlaying ? "Pause" : "Play", () => model.TogglePlayPause(id)));
        menu.Items.Add(MenuItem(row.Muted ? "Unmute" : "Mute", () => model.ToggleGroupMute(id)));
        var sleep = new MenuFlyoutSubItem { Text = "Sleep Timer" };
        // SleepMenus is told whether a timer is running. The chosen minutes are set on this group.
        foreach (var item in SleepMenus.Items(group.SleepTimerRemainingS is not null, minutes => model.SetSleepTimer(minutes, id), null))
            sleep.Items.Add(item);
        menu.Items.Add(sleep);
        var sources = model.LineInSources(group);
        var tvs = model.TvPlayers(group);
        // The separator appears only when there is at least one line-in or TV source.
        if (sources.Count + tvs.Count > 0) menu.Items.Add(new MenuFlyoutSeparator());
        foreach (var source in sources)
            menu.Items.Add(MenuItem("Line-In: " + source.RoomName, () => model.PlayLineIn(source.Id, id)));
        foreach (var tv in tvs)
            menu.Items.Add(MenuItem("TV: " + tv.RoomName, () => model.PlayTv(tv.Id, id)));
        menu.Items.Add(new MenuFlyoutSeparator());
        menu.Items.Add(MenuItem("Group Rooms…", () =>
        {
            // Selects this group before opening the grouping dialog.
            model.SelectedCoordinatorId = id;
            _ = ShowGrouping();
        }));
        // Disabled for a single-room group.
        menu.Items.Add(MenuItem("Ungroup", () => model.Ungroup(id), enabled: row.MemberCount > 1));
    }

    internal static MenuFlyoutItem MenuItem(string text, Action action, bool enabled = true)
    {
        var item = new MenuFlyoutItem { Text = text, IsEnabled = enabled };
        item.Click += (_, _) => action();
        return item;
    }

    /// <summary>
    /// Member items are drag sources only. Clicking them does not select, and they accept no drop.
    /// </summary>
    NavigationViewItem CreateMemberItem(MemberRowViewModel member)
    {
        var item = new NavigationViewItem
        {
            Content = new MemberRowView(member),
            SelectsOnInvoked = false,
            CanDrag = true,
        };
        AutomationProperties.SetName(item, member.RoomName);
        item.DragStarting += (_, e) => StartDrag(e, member.PlayerId);
        item.DropCompleted += (_, _) => UngroupTarget.Visibility = Visibility.Collapsed;
        return item;
    }

    void StartDrag(DragStartingEventArgs e, string playerId)
    {
        e.Data.SetText(DragPrefix + playerId);
        // Move matches the operation that AcceptPlayer offers, and the visible ungroup target
        // gives the drag somewhere to leave a group.
        e.Data.RequestedOperation = DataPackageOperation.Move;
        UngroupTarget.Visibility = Visibility.Visible;
    }

    static void AcceptPlayer(object sender, DragEventArgs e)
    {
        // Accepts any text while dragging. The prefix is checked only when the drop happens.
        if (e.DataView.Contains(StandardDataFormats.Text)) e.AcceptedOperation = DataPackageOperation.Move;
    }

    static async Task<string?> DroppedPlayer(DragEventArgs e)
    {
        if (!e.DataView.Contains(StandardDataFormats.Text)) return null;
        var text = await e.DataView.GetTextAsync();
        // "locosonos-player:abc" yields "abc". Text without the prefix yields null and is ignored.
        return text.StartsWith(DragPrefix, StringComparison.Ordinal) ? text[DragPrefix.Length..] : null;
    }

    void Ungroup_DragOver(object sender, DragEventArgs e) => AcceptPlayer(sender, e);

    async void Ungroup_Drop(object sender, DragEventArgs e)
    {
        UngroupTarget.Visibility = Visibility.Collapsed;
        // Dropping a player here removes it from its group.
        if (await DroppedPlayer(e) is { } id) model.Leave(id);
    }

    void Nav_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        if (syncingNav) return;
        // Settings selection sets only the flag. Group items (string Tag) pick that coordinator on
        // the Rooms route, and browse items (Route Tag) switch routes.
        if (args.IsSettingsSelected) showingSettings = true;
        else if (args.SelectedItem is NavigationViewItem { Tag: string coordinator })
        {
            showingSettings = false;
            model.SelectedCoordinatorId = coordinator;
            model.SelectRoute(Route.Rooms);
        }
        else if (args.SelectedItem is NavigationViewItem { Tag: Route route })
        {
            showingSettings = false;
            model.SelectRoute(route);
        }
        // Runs for every selection, including a cleared one, so the body always matches the flags.
        UpdateScreen();
    }

    /// <summary>
    /// The shortcuts live on Root, so they work wherever focus is in the window. Each one marks the
    /// key handled.
    /// </summary>
    void AddAccelerators()
    {
        void Add(VirtualKey key, VirtualKeyModifiers mods, Action act)
        {
            var a = new KeyboardAccelerator { Key = key, Modifiers = mods };
            a.Invoked += (_, e) => { e.Handled = true; act(); };
            Root.KeyboardAccelerators.Add(a);
        }
        Add(VirtualKey.Right, VirtualKeyModifiers.Control, model.Next);
        Add(VirtualKey.Left, VirtualKeyModifiers.Control, model.Previous);
        Add(VirtualKey.Up, VirtualKeyModifiers.Control, () => model.AdjustVolume(true));
        Add(VirtualKey.Down, VirtualKeyModifiers.Control, () => model.AdjustVolume(false));
        Add(VirtualKey.M, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, () => model.ToggleGroupMute());
        Add(VirtualKey.R, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, ToggleRetro);
        Add(VirtualKey.G, VirtualKeyModifiers.Control, () => ShowGrouping());
        Add((VirtualKey)188, VirtualKeyModifiers.Control, ShowSettings);
        Add(VirtualKey.F, VirtualKeyModifiers.Control, FocusSearch);
        Add(VirtualKey.U, VirtualKeyModifiers.Control, () => model.ShowQueue = !model.ShowQueue);
        // Ctrl+1 to Ctrl+9 pick rooms by index 0 to 8, e.g. Ctrl+3 gives index 2. The loop
        // variable is copied so each closure keeps its own index.
        for (var i = 0; i < 9; i++)
        {
            var index = i;
            Add(VirtualKey.Number1 + i, VirtualKeyModifiers.Control, () =>
            {
                showingSettings = false;
                model.Select(index);
                model.SelectRoute(Route.Rooms);
                // SyncNav and UpdateScreen run directly, so the room shows even when the model
                // raises no change.
                SyncNav();
                UpdateScreen();
            });
        }
    }

    /// <summary>Space plays and pauses, anywhere except a control that uses it to activate itself.</summary>
    void SpaceToggles(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Space) return;
        // A shortcut with a modifier is someone else's: Ctrl+Space is an input language,
        // Win+Space is a Windows switch, Alt+Space is the window menu.
        foreach (var vk in new[] { VirtualKey.Control, VirtualKey.Shift, VirtualKey.Menu, VirtualKey.LeftWindows })
            if (InputKeyboardSource.GetKeyStateForCurrentThread(vk).HasFlag(CoreVirtualKeyStates.Down)) return;
        if (Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(Root.XamlRoot) is TextBox or PasswordBox or AutoSuggestBox
            or Microsoft.UI.Xaml.Controls.Primitives.ButtonBase or Slider or ToggleSwitch or ComboBox or NumberBox) return;
        // Marking the key handled keeps Space from reaching any other control after the toggle.
        model.TogglePlayPause();
        e.Handled = true;
    }
}
