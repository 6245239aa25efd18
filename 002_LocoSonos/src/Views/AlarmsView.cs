/*
 * Lists one household's alarms grouped by room, shows a warning bar about the speaker's clock, and
 * lets the user create, edit, switch and delete alarms through the model. The household id is read
 * once when the view is built; Load fetches the alarms and the clock, and Show rebuilds the list
 * rows from the cached array. Each row keeps its Alarm in Tag, which the keyboard, double-click
 * and context-menu handlers read back. Saves and deletes that succeed reload the list; a failed
 * toggle only redraws it. The view listens to AlarmsChanged only while it is loaded, so changes
 * made elsewhere to the same household refresh it.
 */
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace LocoSonos.Views;

/// <summary>
/// Browse → Alarms: the system's alarms, listed by room with an on/off switch on
/// every alarm, and the editor, opened from the "New Alarm" button, the row's
/// Edit button or by double-clicking an alarm.
/// </summary>
internal sealed class AlarmsView : UserControl
{
    private readonly AppModel model;
    /// <summary>
    /// Read once from BrowseHouseholdId; when it is null, Load and every action return early and
    /// the loading placeholder stays.
    /// </summary>
    private readonly string? householdId;
    private readonly ListView list = new() { SelectionMode = ListViewSelectionMode.Single };
    private readonly InfoBar clockNote = new()
    {
        Severity = InfoBarSeverity.Warning,
        IsClosable = false,
        Margin = new(20, 0, 20, 8),
    };
    private readonly ContentControl body = new()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
    };
    /// <summary>
    /// The last successfully loaded alarms; Show builds rows from this array, and AlarmCount reads
    /// 0 until the first load succeeds.
    /// </summary>
    private Alarm[] alarms = [];

    public AlarmsView(AppModel model)
    {
        this.model = model;
        householdId = model.BrowseHouseholdId;

        var add = new Button
        {
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children = { new FontIcon { Glyph = "\uE710", FontSize = 12 }, new TextBlock { Text = "New Alarm" } },
            },
        };
        add.Click += (_, _) => Edit(alarm: null);

        Content = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new(1, GridUnitType.Star) },
            },
            Children =
            {
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 12,
                    Padding = new(20, 14, 20, 8),
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "Alarms",
                            Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["SubtitleTextBlockStyle"],
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                        add,
                    },
                },
                clockNote.WithGridRow(1),
                body.WithGridRow(2),
            },
        };
        // Stays until Load replaces it with the list or with a message.
        body.Content = BrowseUi.Loading();

        AutomationProperties.SetName(list, "Alarms");
        list.KeyDown += (_, e) =>
        {
            // Room headings carry no Tag, so keys pressed on them, or with nothing selected, are
            // ignored; only alarm rows qualify.
            if (list.SelectedItem is not FrameworkElement { Tag: Alarm alarm })
            {
                return;
            }
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                _ = Edit(alarm);
            }
            else if (e.Key == Windows.System.VirtualKey.Delete)
            {
                _ = Delete(alarm);
            }
            else
            {
                // Other keys leave Handled false so the ListView keeps its own arrow-key
                // navigation.
                return;
            }
            e.Handled = true;
        };
        // Mouse: a double-click opens the editor, a right-click offers the
        // three things you can do with an alarm.
        list.DoubleTapped += (_, e) =>
        {
            // Owner walks up from the clicked element, so a double-click on the time text or the
            // details still finds the row; headings and empty space give null.
            if (Owner(e.OriginalSource) is { } alarm)
            {
                _ = Edit(alarm);
            }
        };
        list.ContextRequested += (_, e) =>
        {
            if (Owner(e.OriginalSource) is not { } alarm)
            {
                return;
            }
            var menu = new MenuFlyout();
            void Item(string text, Action action)
            {
                var item = new MenuFlyoutItem { Text = text };
                item.Click += (_, _) => action();
                menu.Items.Add(item);
            }
            Item("Edit…", () => Edit(alarm));
            // The label and the new value come from the alarm as it was when the menu opened.
            Item(alarm.Enabled ? "Turn Off" : "Turn On", () => SetEnabled(alarm, !alarm.Enabled));
            menu.Items.Add(new MenuFlyoutSeparator());
            Item("Delete…", () => Delete(alarm));
            // A request without a pointer position, such as one raised from the keyboard, shows
            // the menu anchored to the list instead.
            if (e.TryGetPosition(list, out var point))
            {
                menu.ShowAt(list, point);
            }
            else
            {
                menu.ShowAt(list);
            }
            e.Handled = true;
        };
        Loaded += async (_, _) =>
        {
            // Subscribing here and unsubscribing on Unloaded keeps the model from calling into a
            // removed view; loading again resubscribes and reloads.
            model.AlarmsChanged += OnAlarmsChanged;
            await Load();
        };
        Unloaded += (_, _) => model.AlarmsChanged -= OnAlarmsChanged;
    }

    /// <summary>The number of alarms loaded.</summary>
    public int AlarmCount => alarms.Length;

    /// <summary>Is the speaker-clock note shown?</summary>
    public bool ClockNoteShown => clockNote.IsOpen;

    /// <summary>The alarm row an event came from, via the item's tag.</summary>
    private static Alarm? Owner(object? source)
    {
        // Stops at the first FrameworkElement whose Tag is an Alarm, i.e. the row Grid; reaching
        // the root without one returns null.
        for (var node = source as DependencyObject; node is not null; node = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(node))
        {
            if (node is FrameworkElement { Tag: Alarm alarm })
            {
                return alarm;
            }
        }
        return null;
    }

    private void OnAlarmsChanged(object? sender, string household)
    {
        // Change events for other households are ignored.
        if (household == householdId)
        {
            _ = Load();
        }
    }

    private async Task Load()
    {
        if (householdId is null)
        {
            return;
        }
        // On failure the error message replaces the body but the alarms array keeps its previous
        // contents, and the clock note below is still refreshed.
        try
        {
            alarms = await model.LoadAlarmsAsync(householdId);
            Show();
        }
        catch (Exception e)
        {
            body.Content = BrowseUi.Message(
                "\uE917",
                "Couldn't load alarms",
                CoreTypes.UserMessage(e));
        }

        // The speaker's own clock; the note explains why alarms may play at
        // the wrong time.
        var speakerClock = await model.SpeakerClockAsync(householdId);
        // The PC's current UTC offset is compared with the speaker's clock; a null note, or no
        // clock, hides the bar.
        var note = speakerClock is null
            ? null
            : AlarmTypes.ClockNote(speakerClock, TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow), "this PC");
        if (note is null)
        {
            clockNote.IsOpen = false;
        }
        else
        {
            clockNote.Message = note;
            clockNote.IsOpen = true;
        }
    }

    private void Show()
    {
        // An empty result shows a message in place of the list.
        if (alarms.Length == 0)
        {
            body.Content = BrowseUi.Message("\uE917", "No alarms", "Create one with New Alarm.");
            return;
        }
        // The rows are rebuilt as new objects, so the selection is remembered by alarm Id; if that
        // alarm is gone, FirstOrDefault yields null and nothing is selected.
        var selectedId = (list.SelectedItem as FrameworkElement)?.Tag is Alarm selected ? selected.Id : null;
        list.Items.Clear();
        // Each group adds one heading followed by its alarm rows; RoomName supplies the heading
        // text.
        foreach (var (room, roomAlarms) in AlarmTypes.ByRoom(alarms, RoomName))
        {
            // A room heading, not selectable or tab-stoppable.
            list.Items.Add(new ListViewItem
            {
                Content = new TextBlock { Text = room, Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["BodyStrongTextBlockStyle"] },
                IsHitTestVisible = false,
                IsTabStop = false,
                AllowFocusOnInteraction = false,
                Padding = new(12, 12, 12, 2),
                MinHeight = 0,
            });
            foreach (var alarm in roomAlarms)
            {
                list.Items.Add(Row(alarm));
            }
        }
        list.SelectedItem = list.Items.OfType<FrameworkElement>()
            .FirstOrDefault(r => r.Tag is Alarm a && a.Id == selectedId);
        body.Content = list;
    }

    /// <summary>
    /// Falls back to "Unknown room" when no player matches the room id.
    /// </summary>
    private string RoomName(string roomId) => model.FindPlayer(roomId)?.RoomName ?? "Unknown room";

    private FrameworkElement Row(Alarm a)
    {
        // Disabled alarms show their time dimmed to 0.6 opacity.
        var time = new TextBlock
        {
            Text = AlarmTypes.DisplayTime(a),
            Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["SubtitleTextBlockStyle"],
            Opacity = a.Enabled ? 1 : 0.6,
        };
        // Alarms with no program title are labelled "Sonos Chime".
        var details = new TextBlock
        {
            Text = string.Join(
                " · ",
                AlarmTypes.Label(a.Recurrence),
                a.ProgramTitle ?? "Sonos Chime"),
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["TextFillColorSecondaryBrush"],
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        var toggle = new ToggleSwitch
        {
            IsOn = a.Enabled,
            OnContent = "",
            OffContent = "",
            MinWidth = 0,
            VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetName(toggle, "Alarm at " + AlarmTypes.DisplayTime(a));
        toggle.Toggled += (_, _) =>
        {
            // Saves only when the switch differs from the stored state, so a switch that already
            // matches the alarm triggers no save.
            if (toggle.IsOn != a.Enabled)
            {
                _ = SetEnabled(a, toggle.IsOn);
            }
        };
        // A visible alternative to double-clicking the row.
        var edit = new Button
        {
            Content = "Edit…",
            VerticalAlignment = VerticalAlignment.Center,
        };
        ToolTipService.SetToolTip(edit, "Edit this alarm (or double-click it)");
        AutomationProperties.SetName(edit, "Edit alarm at " + AlarmTypes.DisplayTime(a));
        edit.Click += (_, _) => Edit(a);

        // Tag = a is what Owner and the key handler read to find this row's alarm.
        var row = new Grid
        {
            Tag = a,
            Padding = new(0, 6, 0, 6),
            ColumnSpacing = 12,
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new(1, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto },
            },
            Children =
            {
                new StackPanel { Children = { time, details } },
                edit.WithGridColumn(1),
                toggle.WithGridColumn(2),
            },
        };
        // Screen readers hear time, recurrence, room and on/off state in one name.
        AutomationProperties.SetName(
            row,
            $"{AlarmTypes.DisplayTime(a)}, {AlarmTypes.Label(a.Recurrence)}, {RoomName(a.RoomId)}, {(a.Enabled ? "on" : "off")}");
        return row;
    }

    /// <summary>Saves the alarm switched on or off; on failure the rows are shown again as they were.</summary>
    private async Task SetEnabled(Alarm a, bool on)
    {
        if (householdId is null)
        {
            return;
        }
        // The with expression saves a copy with only Enabled changed; a stays as loaded.
        var result = await model.SaveAlarmAsync(a with { Enabled = on }, householdId);
        // A null result redraws from the unchanged array, which puts the switch back to its stored
        // position.
        if (result is null)
        {
            Show();
        }
        else
        {
            await Load();
        }
    }

    private async Task Delete(Alarm a)
    {
        if (householdId is null)
        {
            return;
        }
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Delete this alarm?",
            Content = "It's removed from your Sonos system, including the Sonos app.",
            PrimaryButtonText = "Delete Alarm",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        // Only the primary button deletes; Cancel is the default, so pressing Enter keeps the
        // alarm.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }
        // The list reloads only when the delete reports success; otherwise it is left as it was.
        if (await model.DeleteAlarmAsync(a.Id, householdId))
        {
            await Load();
        }
    }

    /// <summary>The editor, for a new alarm (<c>null</c>) or an existing one.</summary>
    private async Task Edit(Alarm? alarm)
    {
        if (householdId is null)
        {
            return;
        }
        // The room for a new alarm: the focused group's coordinator, else the first room of the
        // first controllable household.
        var coordinator = model.FocusedGroup?.CoordinatorId
            ?? (model.ControllableHouseholds.FirstOrDefault() is { } household
                ? CoreTypes.Rooms(household).FirstOrDefault()?.Id
                : null);
        // Only a new alarm needs that room; editing an existing alarm goes ahead even when none is
        // found.
        if (alarm is null && coordinator is null)
        {
            return;
        }
        // A null draft saves nothing; a save that returns null leaves the list as it is, and any
        // other result reloads it.
        var draft = await AlarmEditor.Show(XamlRoot, model, householdId, alarm ?? AlarmTypes.NewAlarm(coordinator!));
        if (draft is not null && await model.SaveAlarmAsync(draft, householdId) is not null)
        {
            await Load();
        }
    }
}
