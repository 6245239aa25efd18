using System;
using LocoSonos.Ffi.Model;
using Microsoft.UI.Xaml;

// Small XAML helpers, kept in code rather than registered converter
// resources.
namespace LocoSonos;

public static class Ui
{
    public static Microsoft.UI.Xaml.Visibility Visible(bool value) =>
        value ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

    public static Microsoft.UI.Xaml.Visibility Collapsed(bool value) =>
        value ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;

    public static Microsoft.UI.Xaml.Visibility VisibleIfText(string value) =>
        string.IsNullOrEmpty(value) ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;

    public static bool Not(bool value) => !value;

    public static double Dim(bool offline) => offline ? 0.45 : 1.0;

    /// <summary>
    /// Takes the opposite flag to Dim and dims slightly less, 0.5 rather than 0.45.
    /// </summary>
    public static double DimUnless(bool online) => online ? 1.0 : 0.5;

    public static string PlayPause(bool playing) => playing ? "\uE769" : "\uE768";

    public static string Mute(bool muted) => muted ? "\uE74F" : "\uE767";

    public static string RowState(bool playing) => playing ? "\uE767" : "\uE769";

    /// <summary>
    /// Off and All share one glyph; RepeatOpacity dims Off so it can be told apart from All.
    /// </summary>
    public static string Repeat(RepeatMode mode) =>
        mode == RepeatMode.One ? "\uE8ED" : "\uE8EE";

    public static double RepeatOpacity(RepeatMode mode) => mode == RepeatMode.Off ? 0.55 : 1.0;

    /// <summary>
    /// Math.Round defaults to banker's rounding, so 2.5 gives "2 percent" and 3.5 gives "4
    /// percent".
    /// </summary>
    public static string Percent(double value) => $"{Math.Round(value)} percent";

    /// <summary>
    /// A favourite that can be played but not queued gets the same glyph as a track, so arm order
    /// matters: this guard must stay above the plain Favourite arm.
    /// </summary>
    public static string Kind(BrowseItem item) => item.Kind switch
    {
        ItemKind.Favourite when item.Playable && !item.Queueable => "\uE701",
        ItemKind.Favourite => "\uE734",
        ItemKind.Track => "\uE701",
        ItemKind.Album => "\uE93C",
        ItemKind.Radio or ItemKind.Playlist => "\uE8FD",
        ItemKind.Artist or ItemKind.Composer => "\uE77B",
        ItemKind.Genre => "\uE8B7",
        ItemKind.Folder => "\uE8EC",
        _ => "\uE8D6",
    };

    /// <summary>
    /// Unknown sources fall back to the same glyph as unknown browse items.
    /// </summary>
    public static string Source(SourceKind source) => source switch
    {
        SourceKind.Queue => "\uE701",
        SourceKind.Radio => "\uE7F6",
        SourceKind.LineIn => "\uE7F4",
        SourceKind.Tv => "\uE774",
        _ => "\uE8D6",
    };

    /// <summary>Places the element in a grid row, for elements built inline in a Grid.</summary>
    public static T WithGridRow<T>(this T element, int row) where T : FrameworkElement
    {
        Microsoft.UI.Xaml.Controls.Grid.SetRow(element, row);
        return element;
    }

    public static T WithGridColumn<T>(this T element, int column) where T : FrameworkElement
    {
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(element, column);
        return element;
    }
}
