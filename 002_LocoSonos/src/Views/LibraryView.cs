/*
 * Lets the user browse a music library by scope and drill-down path, keeping all navigation state
 * on AppModel rather than in the view. User actions such as segment picks, breadcrumb clicks, Back
 * and list item taps only write LibrarySegment or LibraryPath on the model. The model's
 * PropertyChanged then calls Show, which redraws the header every time but rebuilds the list only
 * when its page key changes. The syncing flag stops Show's own segment selection from being
 * written back to the model.
 */
using LocoSonos.Controls;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;

namespace LocoSonos.Views;

/// <summary>Sonos-style library: scope tabs, a breadcrumb path with Play and More buttons, and an item list.</summary>
internal sealed class LibraryView : UserControl
{
    private readonly AppModel model;
    private readonly SelectorBar segments = new();
    private readonly BreadcrumbBar breadcrumb = new();
    private readonly Button back = new() { Content = new FontIcon { Glyph = "\uE72B", FontSize = 12 } };
    private readonly Button play = new() { Content = "Play" };
    private readonly Button more = new() { Content = "More" };
    private readonly ContentControl body = new()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch
    };
    private bool syncing; // selection updates that came from a model change, not from the user
    private string? shown; // render each view once — rebuilding on every PropertyChanged restarts the page each refresh

    public LibraryView(AppModel model)
    {
        this.model = model;
        foreach (var segment in Enum.GetValues<LibrarySegment>())
            segments.Items.Add(new SelectorBarItem { Text = BrowseTypes.Title(segment), Tag = segment });
        // The syncing check keeps the selection set by Show from being written back to the model
        // as if the user had picked it.
        segments.SelectionChanged += (_, _) => { if (!syncing && segments.SelectedItem?.Tag is LibrarySegment picked) model.LibrarySegment = picked; };

        AutomationProperties.SetName(back, "Back");
        back.Click += (_, _) => GoBack();
        // The breadcrumb's first entry is the scope title, so clicking index i keeps the first i
        // path items: index 0 returns to the scope root, and index 2 keeps two items.
        breadcrumb.ItemClicked += (_, args) =>
            model.LibraryPath = model.LibraryPath.Take(args.Index).ToList();
        // Play and More act on the deepest path item; at the scope root there is none, so a click
        // does nothing.
        play.Click += (_, _) => { if (model.LibraryPath.LastOrDefault() is { } item) model.PlayItem(item); };
        more.Click += (_, _) => { if (model.LibraryPath.LastOrDefault() is { } item) BrowseMenus.For(model, item).ShowAt(more); };

        var header = new Grid { ColumnSpacing = 8, Padding = new Thickness(16, 4, 16, 6) };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(back);
        Grid.SetColumn(breadcrumb, 1);
        breadcrumb.VerticalAlignment = VerticalAlignment.Center;
        header.Children.Add(breadcrumb);
        Grid.SetColumn(play, 2);
        header.Children.Add(play);
        Grid.SetColumn(more, 3);
        header.Children.Add(more);

        var layout = new Grid();
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        segments.Margin = new Thickness(12, 8, 12, 0);
        layout.Children.Add(segments);
        Grid.SetRow(header, 1);
        layout.Children.Add(header);
        Grid.SetRow(body, 2);
        layout.Children.Add(body);
        Content = layout;

        model.PropertyChanged += OnModelChanged;
        // Detaching on Unloaded stops the model from calling Show on a view that is no longer
        // shown.
        Unloaded += (_, _) => model.PropertyChanged -= OnModelChanged;
        // Initial render, because no model change has been raised yet for this view.
        Show();
    }

    /// <summary>The item list for the current scope/path page.</summary>
    public BrowseListView? Current => body.Content as BrowseListView;

    private void OnModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(AppModel.LibraryPath) or nameof(AppModel.LibrarySegment) or nameof(AppModel.FocusedLibraryAvailable))
            Show();
    }

    /// <summary>Back button — one breadcrumb level up (no-op at the scope root).</summary>
    public void GoBack()
    {
        // A new, shorter list is assigned instead of mutating the old one; a path of three items
        // becomes its first two.
        if (model.LibraryPath.Count > 0)
            model.LibraryPath = model.LibraryPath.Take(model.LibraryPath.Count - 1).ToList();
    }

    private void Show()
    {
        syncing = true;
        // When no item's tag matches the model segment, FirstOrDefault yields null and the
        // selection is cleared.
        segments.SelectedItem = segments.Items.FirstOrDefault(i => i.Tag is LibrarySegment s && s == model.LibrarySegment);
        syncing = false;
        var path = model.LibraryPath;
        var current = path.LastOrDefault();
        // The scope title followed by each path title, so breadcrumb index n lines up with keeping
        // n path items.
        breadcrumb.ItemsSource = new[] { BrowseTypes.Title(model.LibrarySegment) }.Concat(path.Select(p => p.Title)).ToList();
        back.IsEnabled = path.Count > 0;
        // Both buttons appear only when there is a current item and it is Playable, so they are
        // hidden at the scope root.
        play.Visibility = more.Visibility = Ui.Visible(current?.Playable == true);

        // The list keys on page identity, so it rebuilds only when the scope or container actually changes — never on
        // a periodic refresh, which would restart scroll and selection.
        var page = $"{model.FocusedLibraryAvailable}|{model.LibrarySegment}|{current?.Id}";
        // At the root the id part is empty, so each segment root still gets its own key, and a
        // change in library availability also changes the key, which replaces the loading
        // placeholder.
        if (page == shown)
            return;
        shown = page;
        // Unknown availability shows a loading view and false shows a message. True opens a list
        // at the current item's id or the segment's root object, alphabetical only at the root and
        // numbered only inside an album; tapping an item appends it to the path, which descends
        // one level.
        body.Content = model.FocusedLibraryAvailable switch
        {
            null => BrowseUi.Loading(),
            false => BrowseUi.Message("\uE8B7", "No music library configured", "No music library configured — add one in the Sonos phone app."),
            true => new BrowseListView(model, current?.Id ?? BrowseTypes.ObjectId(model.LibrarySegment),
                alphabetical: current is null && BrowseTypes.IsAlphabetical(model.LibrarySegment),
                numbered: current?.Kind == ItemKind.Album,
                item => model.LibraryPath = [.. model.LibraryPath, item])
        };
    }
}
