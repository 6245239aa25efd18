/*
 * A WinUI window that serves as a tray flyout for the focused group. It shows now-playing info,
 * transport buttons, group and per-room volume sliders, a room picker and a sleep-timer menu. The
 * constructor builds the whole control tree in code and subscribes to the view model, its Members
 * collection and the app model, so each change rebuilds the affected part through Refresh,
 * RefreshRooms or RefreshMembers. The syncing flag is set while those methods write into controls,
 * so slider and combo-box events raised by the writes are not sent back as user input. Toggle
 * refreshes everything, sizes the window from the measured content and places it near the tray
 * icon or cursor. Losing activation or a close request only hides the window.
 */
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace LocoSonos.Desktop;

/// <summary>
/// The tray flyout: a slim Windows 11 "quick settings" popup. Transport, group
/// volume, and the rooms that belong to this group live on one surface. It only
/// controls playback; the full UI stays in the main window.
/// </summary>
internal sealed class TrayPanel : Window
{
    /// <summary>
    /// Width in device-independent pixels. Toggle multiplies it by the DPI scale to get the
    /// physical window width.
    /// </summary>
    private const int WidthDip = 320;

    private readonly AppModel model;
    private readonly FocusedGroupViewModel vm;

    private readonly ComboBox rooms;
    private readonly Controls.ArtImage art;
    private readonly TextBlock title;
    private readonly TextBlock subtitle;
    private readonly Button play, previous, next;
    private readonly Slider volume;
    private readonly StackPanel memberRows;
    private readonly Expander members;
    private readonly DropDownButton sleep;
    private readonly StackPanel nowPlaying;
    private readonly TextBlock empty;
    /// <summary>
    /// True while Refresh or RefreshRooms is writing into controls. The volume and room handlers
    /// ignore events raised during that time, so programmatic updates don't echo back as user
    /// changes.
    /// </summary>
    private bool syncing;

    public event Action? OpenRequested;
    public event Action? QuitRequested;

    /// <summary>
    /// The root content element, exposed so Toggle can measure it. It is the same object as the
    /// window's Content.
    /// </summary>
    public FrameworkElement Panel { get; }

    public TrayPanel(AppModel model, FocusedGroupViewModel vm)
    {
        this.model = model;
        this.vm = vm;

        Title = "LocoSonos";
        SystemBackdrop = new DesktopAcrylicBackdrop();

        // A flyout goes away the moment anything else takes focus.
        var presenter = OverlappedPresenter.CreateForDialog();
        presenter.IsResizable = false;
        presenter.IsAlwaysOnTop = true;
        presenter.SetBorderAndTitleBar(hasBorder: true, hasTitleBar: false);
        AppWindow.SetPresenter(presenter);
        // Keeps the flyout out of task switchers such as Alt+Tab.
        AppWindow.IsShownInSwitchers = false;

        rooms = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };

        art = new Controls.ArtImage { Size = 64 };
        title = new TextBlock { Style = StyleOf("BodyStrongTextBlockStyle"), TextWrapping = TextWrapping.Wrap, MaxLines = 2 };
        subtitle = new TextBlock { Foreground = BrushOf("TextFillColorSecondaryBrush"), TextTrimming = TextTrimming.CharacterEllipsis };

        play = new Button { Width = 48, Height = 40 };
        // The play button's glyph and automation name are set in Refresh, because they depend on
        // the current play state.
        play.Click += (_, _) => vm.TogglePlayPause();
        previous = IconButton("\uE892", "Previous");
        previous.Click += (_, _) => vm.Previous();
        next = IconButton("\uE893", "Next");
        next.Click += (_, _) => vm.Next();

        rooms.SelectionChanged += OnRoomChanged;
        AutomationName(rooms, "Room");

        volume = new Slider { Minimum = 0, Maximum = 100, HorizontalAlignment = HorizontalAlignment.Stretch };
        volume.ValueChanged += (_, e) =>
        {
            // Only user drags reach the view model. While syncing, the change came from Refresh
            // copying vm.GroupVolume into the slider.
            if (!syncing)
            {
                vm.GroupVolume = e.NewValue;
            }
        };
        AutomationName(volume, "Group volume");

        memberRows = new StackPanel { Spacing = 4 };
        members = new Expander { Header = "Room volumes", HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch, Content = memberRows };

        sleep = new DropDownButton { Flyout = new MenuFlyout() };
        ((MenuFlyout)sleep.Flyout).Opening += (_, _) =>
        {
            // The menu is rebuilt on every opening so it reflects the current vm.SleepActive.
            // Clearing first keeps items from piling up across openings.
            var flyout = (MenuFlyout)sleep.Flyout!;
            flyout.Items.Clear();
            foreach (var item in Views.SleepMenus.Items(vm.SleepActive, vm.SetSleepTimer, null))
            {
                flyout.Items.Add(item);
            }
        };
        AutomationName(sleep, "Sleep timer");

        var open = new Button { Content = "Open LocoSonos" };
        open.Click += (_, _) => OpenRequested?.Invoke();
        var quit = new Button { Content = "Quit" };
        quit.Click += (_, _) => QuitRequested?.Invoke();

        var header = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
        header.Children.Add(title);
        header.Children.Add(subtitle);
        // The art sits in the auto-sized first column, and the title and subtitle take the
        // remaining width.
        var identity = new Grid { ColumnSpacing = 12 };
        identity.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        identity.ColumnDefinitions.Add(new());
        identity.Children.Add(art);
        Grid.SetColumn(header, 1);
        identity.Children.Add(header);

        var transport = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, HorizontalAlignment = HorizontalAlignment.Center };
        transport.Children.Add(previous);
        transport.Children.Add(play);
        transport.Children.Add(next);

        var volumeRow = new Grid { ColumnSpacing = 8 };
        volumeRow.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        volumeRow.ColumnDefinitions.Add(new());
        volumeRow.Children.Add(new FontIcon { Glyph = "\uE767", FontSize = 16 });
        Grid.SetColumn(volume, 1);
        volumeRow.Children.Add(volume);

        nowPlaying = new StackPanel { Spacing = 12 };
        nowPlaying.Children.Add(identity);
        nowPlaying.Children.Add(transport);
        nowPlaying.Children.Add(volumeRow);
        nowPlaying.Children.Add(members);

        empty = new TextBlock { Foreground = BrushOf("TextFillColorSecondaryBrush"), Margin = new Thickness(0, 12, 0, 12) };

        // Sleep sits in column 0. The empty star-sized column 1 pushes Open and Quit, in columns 2
        // and 3, to the right edge.
        var footer = new Grid { ColumnSpacing = 8 };
        footer.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        footer.ColumnDefinitions.Add(new());
        footer.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        footer.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        footer.Children.Add(sleep);
        Grid.SetColumn(open, 2);
        Grid.SetColumn(quit, 3);
        footer.Children.Add(open);
        footer.Children.Add(quit);

        var content = new StackPanel { Spacing = 12, Padding = new Thickness(16) };
        content.Children.Add(rooms);
        content.Children.Add(nowPlaying);
        content.Children.Add(empty);
        content.Children.Add(new Border { Height = 1, Background = BrushOf("DividerStrokeColorDefaultBrush") });
        content.Children.Add(footer);

        Panel = content;
        Content = content;

        vm.PropertyChanged += OnChanged;
        vm.Members.CollectionChanged += (_, _) => RefreshMembers();
        model.PropertyChanged += (_, e) =>
        {
            // Only household or selection changes rebuild the room list. Other AppModel properties
            // are ignored here.
            if (e.PropertyName == nameof(AppModel.Households) || e.PropertyName == nameof(AppModel.SelectedCoordinatorId))
            {
                RefreshRooms();
            }
        };
        Activated += (_, e) =>
        {
            // Deactivation hides rather than closes, so the same window and its subscriptions stay
            // alive for the next Toggle.
            if (e.WindowActivationState == WindowActivationState.Deactivated)
            {
                AppWindow.Hide();
            }
        };
        AppWindow.Closing += (_, e) =>
        {
            // Cancelling the close and hiding instead keeps this instance usable for later Toggle
            // calls.
            e.Cancel = true;
            AppWindow.Hide();
        };

        // Fills the panel once so it has content before any change notification arrives.
        RefreshRooms();
        Refresh();
        RefreshMembers();
    }

    public bool IsShown => AppWindow.IsVisible;

    /// <summary>Toggles the panel; supply a tray-icon rectangle to anchor it above the icon.</summary>
    public void Toggle(Win32.RECT? anchor)
    {
        if (AppWindow.IsVisible)
        {
            AppWindow.Hide();
            return;
        }

        var hwnd = WindowNative.GetWindowHandle(this);
        // Refreshes before measuring so the height reflects the current room and member rows.
        RefreshRooms();
        Refresh();
        RefreshMembers();

        // For example, at 144 DPI the scale is 1.5, so the 320 DIP width becomes 480 physical
        // pixels.
        var scale = Win32.GetDpiForWindow(hwnd) / 96.0;

        // Fixed width; the height follows the content (room rows grow it).
        Panel.Measure(new(WidthDip, double.PositiveInfinity));
        // Adds 8 DIPs to the measured height before scaling. A desired height of 400 at scale 1.5
        // gives (400 + 8) × 1.5 = 612 pixels.
        var popup = new Windows.Graphics.SizeInt32((int)(WidthDip * scale), (int)((Panel.DesiredSize.Height + 8) * scale));

        Win32.GetCursorPos(out var cursor);
        // With an anchor, the point is the horizontal centre of the icon rectangle at its top
        // edge; otherwise the cursor position is used.
        var point = anchor is { } bounds
            ? new Windows.Graphics.PointInt32((bounds.Left + bounds.Right) / 2, bounds.Top)
            : new Windows.Graphics.PointInt32(cursor.X, cursor.Y);
        // Uses the work area of the display nearest the point, so the popup stays within that
        // monitor's usable region.
        var work = DisplayArea.GetFromPoint(point, DisplayAreaFallback.Nearest).WorkArea;
        var inset = (int)(12 * scale);
        // Centres the popup on the point, then clamps it inside the work area with the inset. With
        // work X 0, width 1920, popup 480, inset 18 and point.X 1900, the value 1660 is clamped to
        // 1920 − 480 − 18 = 1422.
        var x = Math.Clamp(point.X - popup.Width / 2, work.X + inset, work.X + work.Width - popup.Width - inset);
        // A point at or below the work area's bottom (icon on a bottom taskbar) puts the popup
        // just above the bottom edge. With work Y 0, height 1032, popup 612 and inset 18, y = 402.
        // Otherwise the top edge starts at the point, clamped to fit.
        var y = point.Y >= work.Y + work.Height
            ? work.Y + work.Height - popup.Height - inset
            : Math.Clamp(point.Y, work.Y + inset, work.Y + work.Height - popup.Height - inset);

        AppWindow.MoveAndResize(new(x, y, popup.Width, popup.Height));
        AppWindow.Show();
        // Activating and bringing the window to the foreground lets a later click elsewhere
        // deactivate it, which the Activated handler turns into a hide.
        Activate();
        Win32.SetForegroundWindow(hwnd);
    }

    private void OnChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => Refresh();

    /// <summary>
    /// Rewrites every now-playing control from vm and model on any view-model property change, not
    /// just the one that changed.
    /// </summary>
    private void Refresh()
    {
        syncing = true;
        var hasGroup = vm.HasGroup;
        var hasRooms = model.OrderedGroups.Count > 0;
        nowPlaying.Visibility = Ui.Visible(hasGroup);
        // Shown whenever there are rooms, so one can be chosen while none is.
        rooms.Visibility = Ui.Visible(hasRooms);
        sleep.Visibility = Ui.Visible(hasGroup);
        empty.Visibility = Ui.Visible(!hasGroup);
        // With rooms but no focused group, the user is prompted to choose one. With no rooms at
        // all, discovery is still pending.
        empty.Text = hasRooms ? "Choose a room" : "Looking for speakers…";

        art.ArtKey = vm.ArtKey;
        art.SourceKind = vm.Source;
        // Falls back to "Nothing playing" when there is no group or the title is empty.
        title.Text = vm.HasGroup && vm.Title.Length > 0 ? vm.Title : "Nothing playing";
        // Prefers the artist, then the station, and otherwise leaves the subtitle blank.
        subtitle.Text = vm.Artist ?? vm.Station ?? "";

        play.Content = new FontIcon { Glyph = vm.IsPlaying ? "\uE769" : "\uE768", FontSize = 20 };
        AutomationName(play, vm.IsPlaying ? "Pause" : "Play");

        // Previous and Next are only enabled when the group plays from a queue.
        previous.IsEnabled = next.IsEnabled = vm.UsesQueue;
        volume.Value = vm.GroupVolume;
        // The sleep button shows an icon, plus the SleepText label when it is non-null.
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        content.Children.Add(new FontIcon { Glyph = "\uE708", FontSize = 14 });
        if (vm.SleepText is { } label)
        {
            content.Children.Add(new TextBlock { Text = label });
        }

        sleep.Content = content;
        syncing = false;
    }

    private void RefreshRooms()
    {
        // Guards the Clear and SelectedItem writes so OnRoomChanged doesn't report them to the
        // model. If no group matches SelectedCoordinatorId, nothing ends up selected.
        syncing = true;
        rooms.Items.Clear();
        foreach (var group in model.OrderedGroups)
        {
            // The coordinator id is carried in Tag so OnRoomChanged can read it back from the
            // selected item.
            var item = new ComboBoxItem { Content = group.DisplayName, Tag = group.CoordinatorId };
            rooms.Items.Add(item);
            if (group.CoordinatorId == model.SelectedCoordinatorId)
            {
                rooms.SelectedItem = item;
            }
        }

        syncing = false;
    }

    private void OnRoomChanged(object s, SelectionChangedEventArgs e)
    {
        // Ignores programmatic changes and any selection lacking a string Tag, such as a cleared
        // selection.
        if (syncing || rooms.SelectedItem is not ComboBoxItem { Tag: string coordinator })
        {
            return;
        }

        model.SelectedCoordinatorId = coordinator;
    }

    private void RefreshMembers()
    {
        // Rebuilds all rows from scratch on every Members change. Each row has a fixed 96 DIP name
        // column and a star-sized slider.
        memberRows.Children.Clear();
        foreach (var member in vm.Members)
        {
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new() { Width = new GridLength(96) });
            row.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });

            row.Children.Add(new TextBlock { Text = member.RoomName, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis });

            // Value is set before ValueChanged is subscribed, so the initial value is not written
            // back. The slider is disabled for members that can't set volume.
            var slider = new Slider { Minimum = 0, Maximum = 100, Value = member.Volume, IsEnabled = member.CanSetVolume };
            slider.ValueChanged += (_, e) => member.Volume = e.NewValue;
            AutomationName(slider, member.RoomName + " volume");
            Grid.SetColumn(slider, 1);
            row.Children.Add(slider);

            memberRows.Children.Add(row);
        }

        // The expander only appears when the group has more than one room, since a single room is
        // already covered by the group slider.
        members.Visibility = Ui.Visible(vm.Members.Count > 1);
    }

    private static Style StyleOf(string key) => (Style)Application.Current.Resources[key];
    private static Brush BrushOf(string key) => (Brush)Application.Current.Resources[key];

    /// <summary>Icon-only button for the transport row.</summary>
    private static Button IconButton(string glyph, string name)
    {
        // Slightly smaller than the 48×40 play button, so play stands out in the transport row.
        var button = new Button { Content = new FontIcon { Glyph = glyph, FontSize = 16 }, Width = 40, Height = 36 };
        AutomationName(button, name);
        return button;
    }

    private static void AutomationName(UIElement element, string name)
        => AutomationProperties.SetName(element, name);
}
