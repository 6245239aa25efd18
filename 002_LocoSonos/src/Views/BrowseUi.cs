using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using LocoSonos.Controls;

namespace LocoSonos.Views;

/// <summary>Pieces shared wherever a content list, a flat list and a room's queue appear together.
/// One row look and one set of keyboard/right-click rules everywhere, so they're decided once here.</summary>
internal static class BrowseUi
{
    /// <summary>The one look of every browse row</summary>
    public static DataTemplate RowTemplate => (DataTemplate)Application.Current.Resources["BrowseRowTemplate"];

    /// <summary>
    /// Builds the centred notice a list shows in place of rows: an icon, a title, and a wrapped
    /// line under it only when a message is given.
    /// </summary>
    public static UIElement Message(string glyph, string title, string? message = null)
    {
        var s = new StackPanel { Spacing = 10, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, MaxWidth = 420, Padding = new Thickness(30) };
        s.Children.Add(new FontIcon { Glyph = glyph, FontSize = 38, Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorSecondaryBrush"] });
        s.Children.Add(new TextBlock { Text = title, Style = (Style)Application.Current.Resources["SubtitleTextBlockStyle"], HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap });
        if (message != null)
            s.Children.Add(new TextBlock { Text = message, Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorSecondaryBrush"], TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap });
        return s;
    }

    /// <summary>
    /// A bare spinning ring, centred, for the time before anything has loaded.
    /// </summary>
    public static UIElement Loading() => new ProgressRing { IsActive = true, Width = 32, Height = 32, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

    /// <summary>The one list shape the browse pages share: keyboard play and a right-click menu for
    /// whatever row is under the pointer, without changing the selection the host's own menu uses</summary>
    public static ListView List(bool extended = false)
    {
        // Extended selection is opt-in; every other list keeps a single selection, which is what
        // Enter and the right-click fallback read.
        return new ListView
        {
            SelectionMode = extended ? ListViewSelectionMode.Extended : ListViewSelectionMode.Single,
            ItemTemplate = RowTemplate,
            IsDoubleTapEnabled = true,
        };
    }

    /// <summary>Wires the keyboard and the right-click menu onto a list. Kept apart from <see cref="List"/>
    /// so the same rules fit any shape of list ( single, extended or sectioned). A flat list's rows wrap the
    /// item, so the caller names which view it wrapped</summary>
    /// <param name="itemOf">The browse item a list element stands for; null for anything else</param>
    public static void Wire(ListViewBase list, Func<object, Ffi.Model.BrowseItem?> itemOf, Action<Ffi.Model.BrowseItem> activate, Func<Ffi.Model.BrowseItem, MenuFlyout> menu)
    {
        // Double click opens or plays the row under the pointer, wherever that is, selected or not
        list.DoubleTapped += (_, e) =>
        {
            // The element hit is turned back into a list item first, so a double click on a gap or
            // a header finds nothing and does nothing.
            var item = itemOf(BrowseMenus.ItemUnder(e.OriginalSource));
            if (item != null) activate(item);
        };

        // Enter on the selection: plays it when it can be played, opens it otherwise
        list.KeyDown += (_, e) =>
        {
            // Other keys fall through unhandled, so arrows and typing keep the list's own
            // behaviour.
            if (e.Key != Windows.System.VirtualKey.Enter) return;
            var item = itemOf(list.SelectedItem);
            if (item == null) return;
            activate(item);
            // Marked handled only after acting, so Enter on an empty selection is left for
            // whatever else listens.
            e.Handled = true;
        };

        // Right click works on any row, not just the highlighted one; it only moves the selection when
        // the list opens the flyout itself, which leaves a host's own copy of this to act on what it had
        list.ContextRequested += (_, e) =>
        {
            // From the keyboard there is no element under a pointer, so the current selection
            // stands in for it.
            var d = BrowseMenus.ItemUnder(e.OriginalSource) ?? list.SelectedItem;
            var item = itemOf(d);
            if (item == null) return;
            // Selects the row the menu is for, so the highlighted row and the menu agree.
            list.SelectedItem = d;
            var flyout = menu(item);
            // Where the finger or mouse was; from the keyboard, the middle of whatever row holds focus
            if (e.TryGetPosition(list, out var at)) flyout.ShowAt(list, at);
            else flyout.ShowAt(list);
            // Handled here so the list's own flyout does not open a second menu on top of this
            // one.
            e.Handled = true;
        };
    }
}
