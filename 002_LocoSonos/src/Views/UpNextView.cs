using System;
using System.Threading.Tasks;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace LocoSonos.Views;

/// <summary>The <see cref="QueueView" /> summary on Now-playing: the next few tracks, each a tile
/// that starts at that position with one tap, plus a one-line "show everything" affordance. The
/// queue remains the one place that shows all of it.</summary>
internal sealed class UpNextView : UserControl
{
	private readonly AppModel model;
	private readonly StackPanel rows = new() { Spacing = 2 };
	private readonly TextBlock empty = new();

	// Keyed on group + position + source: a track change or a reorder refetches, a status poll
	// doesn't, and leaving the queue source clears the list rather than showing stale titles.
	private string? key;
	// Counts the refreshes that got past the key check; only the latest may draw its page.
	private int refreshes;

	public UpNextView(AppModel model)
	{
		this.model = model;
		var header = new Grid();
		header.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
		header.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
		header.Children.Add(new TextBlock { Text = "Up Next", Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"], VerticalAlignment = VerticalAlignment.Center });

		var more = new HyperlinkButton { Content = "Show Queue" };
		ToolTipService.SetToolTip(more, "Show queue (Ctrl+U)");
		more.Click += (_, _) => model.ShowQueue = true;
		Grid.SetColumn(more, 1);
		header.Children.Add(more);

		empty.Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];
		var panel = new StackPanel { Spacing = 4, MaxWidth = 520, HorizontalAlignment = HorizontalAlignment.Stretch };
		panel.Children.Add(header);
		panel.Children.Add(empty);
		panel.Children.Add(rows);
		Content = panel;

		// Detached on unload so the model, which outlives this view, stops holding it and
		// refreshing a hidden control; attached again on load, as the view is shown again.
		Unloaded += (_, _) =>
		{
			model.PropertyChanged -= OnChanged;
			model.QueueChanged -= OnQueue;
		};
		// Forced on load: the control may have been unloaded while the queue changed, with no
		// handlers attached to see it.
		Loaded += (_, _) =>
		{
			model.PropertyChanged += OnChanged;
			model.QueueChanged += OnQueue;
			_ = Refresh(true);
		};
	}

	private void OnChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName is nameof(AppModel.Households) or nameof(AppModel.SelectedCoordinatorId))
		{
			_ = Refresh(false);
		}
	}

	/// <summary>Only a change to the selected coordinator's queue refetches.</summary>
	private void OnQueue(object? sender, string coordinator)
	{
		if (coordinator == model.SelectedCoordinatorId)
		{
			// Forced because a reorder can change the rows while group, position and source, and
			// so the key, stay the same.
			_ = Refresh(true);
		}
	}

	private async Task Refresh(bool force)
	{
		var group = model.FocusedGroup;
		var fromQueue = group is { Source: SourceKind.Queue };
		// With nothing playing the position falls back to 0, so the key still differs from one
		// taken at a real position.
		var position = group?.NowPlaying?.QueuePosition ?? 0;
		var next = $"{group?.CoordinatorId}#{position}#{fromQueue}";
		if (!force && next == key)
		{
			return;
		}

		// The key is set before the await so a later call sees it and a duplicate non-forced call
		// returns early.
		key = next;
		var refresh = ++refreshes;
		// Clearing first means a non-queue source or a failed fetch leaves no titles from the
		// previous track or group.
		rows.Children.Clear();
		empty.Text = fromQueue ? "Nothing after this track" : "Not playing from the queue";
		empty.Visibility = Visibility.Visible;
		if (group is null || !fromQueue)
		{
			return;
		}

		var id = group.CoordinatorId;
		QueuePage? page;
		try
		{
			page = await model.ReadAsync(c => c.Queue(id, position, 3));
		}
		catch (Exception ex)
		{
			// Just logged: the control goes quiet.
			Log.Error("up next", ex);
			return;
		}

		// The fetch awaited, so a newer Refresh may have started: with a different key, drawing this
		// page would put one group's tracks under another's state; with the same key, it draws its
		// own page and this one would show every track twice.
		if (refresh != refreshes || page is null)
		{
			return;
		}

		// Nothing after the current track is the quiet state, and the empty text says so.
		empty.Visibility = Ui.Visible(page.Items.Length == 0);
		foreach (var item in page.Items)
		{
			var face = new Grid { ColumnSpacing = 8 };
			face.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
			face.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
			face.Children.Add(new TextBlock { Text = string.IsNullOrEmpty(item.Artist) ? item.Title : $"{item.Title}  ·  {item.Artist}", TextTrimming = TextTrimming.CharacterEllipsis });
			var length = new TextBlock { Text = item.DurationMs is { } ms ? CoreTypes.FormatTime(ms) : "", Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"] };
			Grid.SetColumn(length, 1);
			face.Children.Add(length);
			var tile = new Button { Content = face, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch, Style = (Style)Application.Current.Resources["IconButton"] };
			AutomationProperties.SetName(tile, $"Play {item.Title} now");
			tile.Click += (_, _) => model.QueuePlayAt(item.Position);
			rows.Children.Add(tile);
		}
	}
}
