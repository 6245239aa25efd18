/*
 * Shows a modal dialog for editing an alarm and returns an updated copy of it, or null if the user
 * cancels. Show fills each control from the given alarm and starts loading the household's
 * favourites and playlists, which are added to the Music list on the UI thread, possibly after the
 * dialog is already open. After Save, each control is mapped back onto the alarm with a `with`
 * expression, so any fields the dialog does not edit keep their values.
 */
using LocoSonos.Shell;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace LocoSonos.Views;

internal static class AlarmEditor
{
	private static readonly int[] Durations = [15, 30, 60, 120, 180, 240];

	public static async Task<LocoSonos.Ffi.Model.Alarm?> Show(XamlRoot root, AppModel model, string householdId, LocoSonos.Ffi.Model.Alarm alarm)
	{
		var time = new TimePicker { Header = "Time", Time = TimeSpan.FromMinutes(AlarmTypes.StartMinutes(alarm)), MinuteIncrement = 1 };
		// Uses the household containing the alarm's room, then the first controllable household,
		// then an empty list; with no rooms nothing is selected, and RoomId falls back to
		// alarm.RoomId on save.
		var rooms = model.HouseholdOfPlayer(alarm.RoomId)?.Rooms() ?? model.ControllableHouseholds.FirstOrDefault()?.Rooms() ?? [];
		var room = new ComboBox { Header = "Room", MinWidth = 220 };
		foreach (var player in rooms) room.Items.Add(new ComboBoxItem { Content = player.RoomName, Tag = player.Id });
		// Preselects the alarm's room, or else the first room, which is null when the list is
		// empty.
		room.SelectedItem = room.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string)i.Tag == alarm.RoomId) ?? room.Items.FirstOrDefault();

		var repeatKinds = new[] { "Once", "Every day", "Weekdays", "Weekends", "Custom" };
		var repeat = new ComboBox { Header = "Repeat", MinWidth = 220, ItemsSource = repeatKinds };
		// These indices must match the order of repeatKinds and the switch on save; Once and any
		// unlisted recurrence map to 0.
		repeat.SelectedIndex = alarm.Recurrence switch { LocoSonos.Ffi.Model.Recurrence.Daily => 1, LocoSonos.Ffi.Model.Recurrence.Weekdays => 2, LocoSonos.Ffi.Model.Recurrence.Weekends => 3, LocoSonos.Ffi.Model.Recurrence.Custom => 4, _ => 0 };
		var dayButtons = AlarmTypes.OrderedDays.Select(d => new ToggleButton
		{
			Content = AlarmTypes.ShortName(d), Tag = d,
			IsChecked = alarm.Recurrence is LocoSonos.Ffi.Model.Recurrence.Custom c && c.Days.Contains(d),
			MinWidth = 44
		}).ToList();
		var days = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
		foreach (var button in dayButtons) days.Children.Add(button);
		repeat.SelectionChanged += (_, _) => days.Visibility = Ui.Visible(repeat.SelectedIndex == 4);
		// Sets the starting visibility, because the handler above runs only when the selection
		// changes.
		days.Visibility = Ui.Visible(repeat.SelectedIndex == 4);

		var music = new ComboBox { Header = "Music", MinWidth = 300 };
		var chime = new ComboBoxItem { Content = "Sonos Chime" };
		music.Items.Add(chime);
		ComboBoxItem? current = null;
		if (alarm.ProgramUri is { Length: > 0 })
		{
			// Tagging the entry with the alarm lets Save keep its existing URI, title and metadata
			// if no loaded item has the same URI.
			current = new ComboBoxItem { Content = alarm.ProgramTitle ?? "Current selection", Tag = alarm };
			music.Items.Add(current);
		}
		music.SelectedItem = current ?? chime;
		// The queue is captured here because the continuation runs on the default scheduler, so it
		// must enqueue back onto this thread before touching controls.
		var ui = DispatcherQueue.GetForCurrentThread();
		var favourites = model.BrowseList(ObjectIds.Favourites, householdId);
		var playlists = model.BrowseList(ObjectIds.SonosPlaylists, householdId);
		Task.WhenAll(favourites.Load(1000), playlists.Load(1000)).ContinueWith(_ => ui.TryEnqueue(() =>
		{
			foreach (var item in favourites.LoadedItems.Concat(playlists.LoadedItems).Where(i => i.Playable && i.Uri != null))
			{
				// A loaded item with the alarm's URI retags the existing entry instead of adding a
				// duplicate, so Save then uses that item's title and metadata.
				if (current is not null && item.Uri == alarm.ProgramUri) current.Tag = item;
				else music.Items.Add(new ComboBoxItem { Content = item.Title, Tag = item });
			}
		}), TaskScheduler.Default);

		var volumeValue = new TextBlock { Text = $"{alarm.Volume}", VerticalAlignment = VerticalAlignment.Center, MinWidth = 28 };
		var volume = new Slider { Minimum = 0, Maximum = 100, StepFrequency = 1, Value = alarm.Volume, Width = 220, Header = "Volume" };
		volume.ValueChanged += (_, e) => volumeValue.Text = ((int)e.NewValue).ToString();
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(volume, "Alarm volume");

		var duration = new ComboBox { Header = "Play for", MinWidth = 160 };
		var marks = AlarmTypes.DurationMinutes(alarm) is var currentMinutes && !Durations.Contains(currentMinutes) ? Durations.Append(currentMinutes).ToArray() : Durations;
		// Labels follow these rules: 60 gives "1 hour", 120 gives "2 hours", 90 gives "1 h 30 min"
		// and 45 gives "45 minutes".
		foreach (var minutes in marks) duration.Items.Add(new ComboBoxItem { Content = minutes >= 60 ? (minutes % 60 == 0 ? $"{minutes / 60} hour{(minutes == 60 ? "" : "s")}" : $"{minutes / 60} h {minutes % 60} min") : $"{minutes} minutes", Tag = minutes });
		duration.SelectedItem = duration.Items.OfType<ComboBoxItem>().First(i => (int)i.Tag == AlarmTypes.DurationMinutes(alarm));

		var shuffle = new ToggleSwitch { Header = "Shuffle", IsOn = alarm.PlayMode.Shuffle };
		var grouped = new CheckBox { Content = "Include grouped rooms", IsChecked = alarm.IncludeLinkedZones };
		Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(grouped, "Also play in rooms grouped with this one when the alarm starts");
		var on = new ToggleSwitch { Header = "On", IsOn = alarm.Enabled };

		var panel = new StackPanel { Spacing = 10, MinWidth = 380 };
		foreach (UIElement element in new UIElement[]
		{
			time, room, repeat, days, music,
			new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { volume, volumeValue } },
			duration, shuffle, grouped, on
		}) panel.Children.Add(element);

		var dialog = new ContentDialog
		{
			XamlRoot = root, Title = alarm.Id.Length == 0 ? "New Alarm" : "Edit Alarm",
			Content = new ScrollViewer { Content = panel, MaxHeight = 520 },
			PrimaryButtonText = "Save", CloseButtonText = "Cancel", DefaultButton = ContentDialogButton.Primary
		};
		// Keeps the dialog open when Custom is chosen but no day is ticked.
		dialog.PrimaryButtonClick += (_, e) => { if (repeat.SelectedIndex == 4 && !dayButtons.Any(b => b.IsChecked == true)) e.Cancel = true; };
		if (await dialog.ShowAsync() != ContentDialogResult.Primary) return null;

		var recurrence = repeat.SelectedIndex switch
		{
			1 => (LocoSonos.Ffi.Model.Recurrence)new LocoSonos.Ffi.Model.Recurrence.Daily(),
			2 => new LocoSonos.Ffi.Model.Recurrence.Weekdays(),
			3 => new LocoSonos.Ffi.Model.Recurrence.Weekends(),
			4 => new LocoSonos.Ffi.Model.Recurrence.Custom(dayButtons.Where(b => b.IsChecked == true).Select(b => (LocoSonos.Ffi.Model.Weekday)b.Tag).ToArray()),
			_ => new LocoSonos.Ffi.Model.Recurrence.Once()
		};
		// Checks for a browse item first and then the original alarm; the chime entry has no tag,
		// so choosing it clears the URI, title and metadata.
		var program = music.SelectedItem is ComboBoxItem item && item.Tag is LocoSonos.Ffi.Model.BrowseItem browse
			? (Uri: browse.Uri, Title: browse.Title, Metadata: browse.Metadata)
			: music.SelectedItem is ComboBoxItem { Tag: LocoSonos.Ffi.Model.Alarm existing }
				? (Uri: existing.ProgramUri, Title: existing.ProgramTitle, Metadata: existing.ProgramMetadata)
				: (Uri: default, Title: default, Metadata: default);

		return alarm with
		{
			StartTime = AlarmTypes.Hms((int)time.Time.TotalMinutes),
			RoomId = ((ComboBoxItem?)room.SelectedItem)?.Tag as string ?? alarm.RoomId,
			Recurrence = recurrence,
			ProgramUri = program.Uri, ProgramTitle = program.Title, ProgramMetadata = program.Metadata,
			Volume = (byte)Math.Clamp(volume.Value, 0, 100),
			Duration = AlarmTypes.Hms((int)(((ComboBoxItem?)duration.SelectedItem)?.Tag ?? 60)),
			PlayMode = alarm.PlayMode with { Shuffle = shuffle.IsOn },
			IncludeLinkedZones = grouped.IsChecked == true,
			Enabled = on.IsOn
		};
	}
}
