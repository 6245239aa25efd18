/*
 * Lays out a browse row as a four-column grid of number, art, text and chevron, and fills it from
 * a paged row. Bind swaps the row's PropertyChanged subscription, and every later change to Item
 * or Number re-runs Show, which either blanks the row into a loading state or fills every part
 * from the item. BrowseMenus builds the matching context menu and finds the row item under a
 * click.
 */
using System.ComponentModel;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using static LocoSonos.Ui;

namespace LocoSonos.Controls;

// One browse entry: art, title, subtitle and the chevron signalling "opens".
//
// The content fills the control rather than sitting at the control's natural width:
// the text column takes the remaining space, so the chevron stays at the row's edge.
//
// Bound to a paged row rather than rebuilt: bind the row, and when its item
// arrives the same control shows it in the same place.
public sealed class BrowseRowView : UserControl
{
	/// <summary>
	/// The row currently subscribed to, or null before the first Bind.
	/// </summary>
	PagedRow<BrowseItem>? row;
	readonly TextBlock number = new() { VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Right, MinWidth = 28 };
	readonly ArtImage art = new() { Size = 34, Corner = 4, VerticalAlignment = VerticalAlignment.Center };
	readonly TextBlock title = new() { TextTrimming = TextTrimming.CharacterEllipsis };
	readonly TextBlock subtitle = new() { TextTrimming = TextTrimming.CharacterEllipsis };
	readonly FontIcon chevron = new() { Glyph = "\uE76C", FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
	/// <summary>
	/// A grey bar standing in for the title while the item is still null; it shares column 2 with
	/// the text.
	/// </summary>
	readonly Border placeholder = new() { Height = 10, Width = 160, CornerRadius = new CornerRadius(3), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };

	public BrowseRowView()
	{
		var secondary = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];
		subtitle.Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"];
		subtitle.TextWrapping = TextWrapping.NoWrap;
		subtitle.Foreground = secondary;
		number.Foreground = secondary;
		chevron.Foreground = (Brush)Application.Current.Resources["TextFillColorTertiaryBrush"];
		placeholder.Background = (Brush)Application.Current.Resources["ControlFillColorSecondaryBrush"];

		var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { title, subtitle } };
		var grid = new Grid { ColumnSpacing = 10, Padding = new Thickness(0, 3, 0, 3) };
		// Columns in order: number, art, text, chevron; only the text column is star-sized.
		foreach (var width in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto })
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
		grid.Children.Add(number);
		Grid.SetColumn(art, 1);
		grid.Children.Add(art);
		Grid.SetColumn(text, 2);
		grid.Children.Add(text);
		Grid.SetColumn(placeholder, 2);
		grid.Children.Add(placeholder);
		Grid.SetColumn(chevron, 3);
		grid.Children.Add(chevron);
		Content = grid;
	}

	public void Bind(PagedRow<BrowseItem> pagedRow, bool numbered)
	{
		// Unhooks the previous row, so a reused control is not redrawn by changes to a row it no
		// longer shows.
		if (row != null) row.PropertyChanged -= OnRowChanged;
		row = pagedRow;
		row.PropertyChanged += OnRowChanged;
		Show(row.Item, numbered ? row.Number : null);
	}

	/// <summary>
	/// A null item means the page has not arrived: the placeholder replaces the text, the art dims
	/// and clears its key, and the chevron hides. Passing null for n hides the number column.
	/// </summary>
	public void Show(BrowseItem? item, int? n = null)
	{
		number.Text = n?.ToString() ?? "";
		number.Visibility = Visible(n != null);
		placeholder.Visibility = Visible(item == null);
		title.Visibility = subtitle.Visibility = Visible(item != null);
		art.Opacity = item == null ? 0.3 : 1;
		if (item == null)
		{
			art.ArtKey = null;
			chevron.Visibility = Visibility.Collapsed;
			Opacity = 1;
			AutomationProperties.SetName(this, "Loading");
			return;
		}
		art.Glyph = Kind(item);
		art.SourceKind = BrowseTypes.PlaceholderSource(item);
		art.ArtKey = item.ArtKey;
		title.Text = item.Title;
		// Shortcut items always get the fixed subtitle; for other items a null subtitle becomes
		// empty and its line is hidden.
		subtitle.Text = BrowseTypes.IsShortcut(item) ? "Open in the Sonos app" : item.Subtitle ?? "";
		subtitle.Visibility = Visible(subtitle.Text.Length > 0);
		chevron.Visibility = Visible(item.Browsable);
		// Dims shortcut rows to 0.55 to set them apart from items that play here.
		Opacity = BrowseTypes.IsShortcut(item) ? 0.55 : 1;
		AutomationProperties.SetName(this, n == null ? item.Title : $"{n}. {item.Title}");
		AutomationProperties.SetHelpText(this, BrowseTypes.IsShortcut(item) ? "Can only be played from the Sonos app" : item.Browsable ? "Double-click or Enter to open" : "Double-click or Enter to play");
	}

	void OnRowChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Whether the row is numbered is read back from the number's current visibility, since
		// Bind's flag is not stored.
		if (row != null && e.PropertyName is "Item" or "Number")
			Show(row.Item, number.Visibility == Visibility.Visible ? row.Number : null);
	}
}

// The playback actions offered on a browse row, with shortcut targets refused.
static class BrowseMenus
{
	/// <summary>
	/// Menu order is Open and a separator, only when open is given and the item is browsable, then
	/// play entries, then a separator and Delete when delete is given. Shortcuts get one disabled
	/// item, stations only Play Now with the default action, other playable items one entry per
	/// MenuActions, and the rest none.
	/// </summary>
	public static MenuFlyout For(AppModel model, BrowseItem item, System.Action? open = null, System.Action? delete = null)
	{
		var menu = new MenuFlyout();
		if (open != null && item.Browsable)
		{
			Add("Open", open);
			menu.Items.Add(new MenuFlyoutSeparator());
		}
		if (BrowseTypes.IsShortcut(item))
			menu.Items.Add(new MenuFlyoutItem { Text = "Open this favourite in the Sonos app", IsEnabled = false });
		else if (BrowseTypes.IsStation(item))
			Add("Play Now", () => model.PlayItem(item, default(PlayAction)));
		else if (item.Playable)
			foreach (var action in BrowseTypes.MenuActions)
				Add(BrowseTypes.Label(action), () => model.PlayItem(item, action));
		if (delete != null)
		{
			menu.Items.Add(new MenuFlyoutSeparator());
			Add("Delete Playlist…", delete);
		}
		return menu;

		MenuFlyoutItem Add(string text, System.Action action)
		{
			var row = new MenuFlyoutItem { Text = text };
			row.Click += (_, _) => action();
			menu.Items.Add(row);
			return row;
		}
	}

	// The item of the row under a click, or null when there is none.
	public static object? ItemUnder(object? originalSource)
	{
		// Walks up the visual tree from the clicked element to the nearest SelectorItem and
		// returns its content.
		for (var element = originalSource as DependencyObject; element != null; element = VisualTreeHelper.GetParent(element))
			if (element is SelectorItem row) return row.Content;
		return null;
	}
}
