/*
 * Builds, in code, one row of a paged queue list: a badge cell showing either the 1-based position
 * or an accent icon for the current track, a title line, an artist/album line and a duration. Bind
 * attaches the view to a PagedRow and a predicate that decides, by index, whether the row is the
 * current track. Refresh rebuilds every text, visibility, font weight and accessible name from
 * that state. A row property change triggers Refresh, but a change of current track does not, so
 * the owner must call Refresh itself.
 */
using System.ComponentModel;
using System.Linq;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;

namespace LocoSonos.Views;

/// <summary>
/// A queue row showing its position number normally and an icon on
/// the current track, with title, artist and album, and duration. Recomputes
/// its contents whenever the bound row changes or it is told to refresh.
/// </summary>
public sealed partial class QueueRowView : UserControl
{
    /// <summary>
    /// Null until Bind is called; Refresh does nothing while it is null.
    /// </summary>
    private PagedRow<QueueItem>? row;
    private readonly TextBlock number = new()
    {
        MinWidth = 30,
        TextAlignment = TextAlignment.Right,
        VerticalAlignment = VerticalAlignment.Center
    };
    private readonly FontIcon current = new()
    {
        Glyph = "\uE767",
        FontSize = 12,
        HorizontalAlignment = HorizontalAlignment.Right
    };
    private readonly TextBlock title = new() { TextTrimming = TextTrimming.CharacterEllipsis };
    private readonly TextBlock detail = new() { TextTrimming = TextTrimming.CharacterEllipsis };
    private readonly TextBlock duration = new() { VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Defaults to false so that no row is highlighted before Bind supplies the real test.
    /// </summary>
    private System.Func<int, bool> isCurrent = _ => false;

    public QueueRowView()
    {
        var secondary = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];
        var caption = (Style)Application.Current.Resources["CaptionTextBlockStyle"];

        (detail.Foreground, duration.Foreground, number.Foreground) =
            (secondary, secondary, secondary);
        (detail.Style, duration.Style, number.Style) = (caption, caption, caption);
        detail.TextWrapping = TextWrapping.NoWrap;
        current.Foreground = (Brush)Application.Current.Resources["AccentTextFillColorPrimaryBrush"];

        // The number and the icon share one cell of fixed width; Refresh makes exactly one of them
        // visible.
        var badge = new Grid { Width = 30, VerticalAlignment = VerticalAlignment.Center };
        badge.Children.Add(number);
        badge.Children.Add(current);

        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(title);
        text.Children.Add(detail);

        var grid = new Grid { ColumnSpacing = 8, Padding = new Thickness(0, 2, 0, 2) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(badge);
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        Grid.SetColumn(duration, 2);
        grid.Children.Add(duration);
        Content = grid;
    }

    public void Bind(PagedRow<QueueItem> pagedRow, System.Func<int, bool> currentTest)
    {
        // Unsubscribing first stops a reused view from being refreshed by changes on the row it
        // showed before.
        if (row != null) row.PropertyChanged -= OnChanged;
        row = pagedRow;
        isCurrent = currentTest;
        row.PropertyChanged += OnChanged;
        Refresh();
    }

    public void Refresh()
    {
        if (row == null) return;

        var item = row.Item;
        var isCurr = isCurrent(row.Index);
        // Index is zero-based, so index 0 displays as "1".
        number.Text = (row.Index + 1).ToString();
        number.Visibility = Ui.Collapsed(isCurr);
        current.Visibility = Ui.Visible(isCurr);
        // Item is null while its page is still loading, so placeholders are shown.
        title.Text = item?.Title ?? "…";
        title.FontWeight = isCurr
            ? Microsoft.UI.Text.FontWeights.SemiBold
            : Microsoft.UI.Text.FontWeights.Normal;
        // Empty parts are skipped: Artist "A" with Album "B" gives "A — B", and Artist "A" with an
        // empty Album gives "A".
        detail.Text = item == null
            ? ""
            : string.Join(" — ", new[] { item.Artist, item.Album }
                .Where(s => !string.IsNullOrEmpty(s)));
        duration.Text = item?.DurationMs is { } ms ? CoreTypes.FormatTime(ms) : "";
        // For example, the third row as the current track is named "3. Title, current track".
        AutomationProperties.SetName(this, item == null
            ? "Loading"
            : $"{row.Index + 1}. {item.Title}{(isCurr ? ", current track" : "")}");
    }

    private void OnChanged(object? sender, PropertyChangedEventArgs e) => Refresh();
}
