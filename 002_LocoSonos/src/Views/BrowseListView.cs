/*
 * Shows one browse container as a paged list with a letter bar, a tile for a single item, and a
 * base for titled pages that rebuild when content changes. BrowseListView gets its PagedList from
 * the model and binds each row as its container is realised. It covers the list with a loading
 * ring, or an empty or error message, until items exist, and reloads when the model reports a
 * change for its household and root. Its letter bar asks the model where a letter starts, then
 * scrolls there and selects that row. RouteView listens to the same ContentChanged event while it
 * is loaded and calls the subclass's Refresh on load and on matching keys.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using LocoSonos.Controls;
using LocoSonos.Shell;

namespace LocoSonos.Views;

/// <summary>One paged container on screen: its items loading as you scroll, and a letter bar for the ones
/// arranged that way</summary>
internal sealed class BrowseListView : UserControl
{
    private readonly AppModel model;
    private readonly string objectId;
    private readonly bool alphabetical;
    private readonly bool numbered;
    private readonly Action<Ffi.Model.BrowseItem>? onOpen;
    private readonly Action<Ffi.Model.BrowseItem>? onDelete;

    private readonly PagedList<Ffi.Model.BrowseItem> list;
    private readonly ListView view;
    private readonly Grid root;
    private readonly ContentControl overlay;
    private readonly StackPanel jumpBar;
    private readonly string household;

    public BrowseListView(AppModel model, string objectId, bool alphabetical = false, bool numbered = false,
        Action<Ffi.Model.BrowseItem>? onOpen = null, Action<Ffi.Model.BrowseItem>? onDelete = null)
    {
        this.model = model;
        this.objectId = objectId;
        this.alphabetical = alphabetical;
        this.numbered = numbered;
        this.onOpen = onOpen;
        this.onDelete = onDelete;
        // Captured once, so later change events are matched against this household; with no
        // household the keys compared start with a bare "|".
        household = model.BrowseHouseholdId ?? "";

        list = model.BrowseList(objectId);
        view = BrowseUi.List();
        view.ItemsSource = list;
        view.ContainerContentChanging += OnContainer;
        // Rows are PagedRow wrappers, so anything else unwraps to null and Wire's handlers ignore
        // it. The menu gets an open or delete action only when the matching callback was passed.
        BrowseUi.Wire(view, d => (d as PagedRow<Ffi.Model.BrowseItem>)?.Item,
            Activate,
            item => LocoSonos.Controls.BrowseMenus.For(model, item,
                onOpen == null ? null : () => onOpen(item),
                onDelete == null ? null : () => onDelete(item)));
        AutomationProperties.SetName(view, "Items");

        root = new Grid();
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        root.Children.Add(view);
        // Added after the view so it draws over the list; the letter bar, added later still, stays
        // above the overlay.
        overlay = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
        Grid.SetColumnSpan(overlay, 2);
        root.Children.Add(overlay);
        // Outside the list's own scroll viewport, so the letters stay put while it scrolls
        jumpBar = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
        Grid.SetColumn(jumpBar, 1);
        root.Children.Add(jumpBar);
        BuildJumpBar();
        Content = root;
        // Stays until UpdateState sees the list loaded.
        overlay.Content = BrowseUi.Loading();

        // Fires on every list change, including during loading; UpdateState ignores them until
        // IsLoaded is set.
        list.PropertyChanged += (_, _) => UpdateState();
        // Subscribing here and unsubscribing on Unloaded stops a view that is off screen from
        // reloading. On a second Loaded an already loaded list is not fetched again.
        Loaded += async (_, _) =>
        {
            model.ContentChanged += OnContentChanged;
            if (!list.IsLoaded) await list.Load();
            UpdateState();
        };
        Unloaded += (_, _) => model.ContentChanged -= OnContentChanged;
    }

    public ListView View => view;
    public PagedList<Ffi.Model.BrowseItem> List => list;

    private void Activate(Ffi.Model.BrowseItem item)
    {
        // A browsable item with no open callback is played instead of opened.
        if (item.Browsable && onOpen != null) onOpen(item);
        else model.PlayItem(item);
    }

    // Makes the recycled rows of this page load their placeholders in
    private void OnContainer(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // Containers whose root is not a BrowseRowView, or items that are not PagedRow, are left
        // as they are.
        if (args.ItemContainer.ContentTemplateRoot is BrowseRowView row && args.Item is PagedRow<Ffi.Model.BrowseItem> paged)
            row.Bind(paged, numbered);
    }

    private void OnContentChanged(object? sender, string key)
    {
        // For example, household "h" and root "r" react only to the key "h|r"; keys for other
        // roots or households are ignored.
        if (key == household + "|" + BrowseTypes.RootOf(objectId)) list.Reload();
    }

    private void UpdateState()
    {
        // The ring set in the constructor stays until the first load finishes.
        if (!list.IsLoaded) return;
        // An error with items already present clears the overlay and shows no error; with no items
        // it titles the message "Couldn't load" and shows the error text.
        overlay.Content = list.Count > 0 ? null : BrowseUi.Message("\uE8B7", list.Error == null ? "Nothing here" : "Couldn't load", list.Error);
        // The overlay takes input only while it shows a message, so a non-empty list gets clicks
        // and scrolling. The bar below appears at 101 items, not at 100.
        overlay.IsHitTestVisible = list.Count == 0;

        // Only a long list arranged by letter needs the letter bar
        jumpBar.Visibility = Ui.Visible(alphabetical && list.Count > 100);
    }

    private void BuildJumpBar()
    {
        // The letters the bar runs along: "#" for the numbers, then the alphabet
        foreach (var letter in Shell.BrowseTypes.JumpLetters)
        {
            var button = new Button
            {
                Content = letter,
                FontSize = 10,
                Padding = new Thickness(3, 0, 3, 0),
                MinWidth = 0,
                MinHeight = 0,
                Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent),
                BorderThickness = new Thickness(0),
                Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["AccentTextFillColorPrimaryBrush"],
            };
            // Still a letter to touch and to read out, only drawn in one size
            AutomationProperties.SetName(button, letter == "#" ? "Jump to numbers" : "Jump to " + letter);
            // Each button captures its own letter; the index Jump returns is dropped here.
            button.Click += async (_, _) => await Jump(letter);
            jumpBar.Children.Add(button);
        }
    }

    /// <summary>Scrolls to where a letter's run of items starts, then selects the first of those items.
    /// Null when there is no such place or the list is empty</summary>
    public async Task<int?> Jump(string letter)
    {
        // No second tap while the first is still finding its place
        jumpBar.IsHitTestVisible = false;
        // The finally block turns the bar back on even if the model lookup throws.
        try
        {
            var i = await model.LetterIndexAsync(objectId, letter);
            // Checked before clamping because with no items Count - 1 is -1, and Math.Clamp throws
            // when its minimum exceeds its maximum.
            if (i == null || list.Count == 0) return null;

            // The model's index can fall outside the items counted; with 200 items an index of 250
            // becomes 199 and -3 becomes 0.
            var at = Math.Clamp(i.Value, 0, list.Count - 1);
            view.ScrollIntoView(list[at], ScrollIntoViewAlignment.Leading);
            view.SelectedIndex = at;
            return at;
        }
        finally
        {
            jumpBar.IsHitTestVisible = true;
        }
    }
}

/// <summary>A thumbnail of one browse item: its art, its title and a line under it</summary>
public sealed class BrowseTile : UserControl
{
    private readonly ArtImage art;
    private readonly TextBlock title;
    private readonly TextBlock subtitle;

    public BrowseTile()
    {
        // Size 132 matches the panel width, so the art fills the tile's width.
        art = new ArtImage { Size = 132, Corner = 10 };
        // A fixed height for two lines keeps one-line and two-line titles the same height, so the
        // subtitles line up across tiles.
        title = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxLines = 2, Height = 40, TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = Microsoft.UI.Text.FontWeights.Medium };
        subtitle = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        subtitle.Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"];
        subtitle.TextWrapping = TextWrapping.NoWrap;
        subtitle.Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];

        var panel = new StackPanel { Width = 132, Spacing = 6, Padding = new Thickness(0, 4, 0, 8) };
        panel.Children.Add(art);
        panel.Children.Add(title);
        panel.Children.Add(subtitle);
        Content = panel;
    }

    /// <summary>Fills the tile in for an item; a shortcut that only the Sonos app can play is dimmed</summary>
    public void Show(Ffi.Model.BrowseItem item)
    {
        art.Glyph = Ui.Kind(item);
        art.SourceKind = BrowseTypes.PlaceholderSource(item);
        art.ArtKey = item.ArtKey;
        title.Text = item.Title;
        // A null subtitle becomes a single space so the line keeps its height.
        subtitle.Text = BrowseTypes.IsShortcut(item) ? "Open in the Sonos app" : item.Subtitle ?? " ";
        Opacity = BrowseTypes.IsShortcut(item) ? 0.55 : 1;
        AutomationProperties.SetName(this, item.Title);
        AutomationProperties.SetHelpText(this, BrowseTypes.IsShortcut(item) ? "Can only be played from the Sonos app" : "Double-click or Enter to play");
    }
}

/// <summary>A page with a title over a body it fills in itself, refreshed whenever one of its roots changes</summary>
internal abstract class RouteView : UserControl
{
    protected readonly AppModel Model;
    protected readonly Grid Root = new() { RowSpacing = 4 };
    protected readonly ContentControl Body = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
    /// <summary>
    /// Read once in the constructor, like BrowseListView's, so change keys are built from the
    /// household current at creation.
    /// </summary>
    private readonly string household;
    private readonly string[] roots;
    protected readonly StackPanel Header = new() { Orientation = Orientation.Horizontal, Spacing = 10, Padding = new Thickness(20, 14, 20, 6) };
    protected readonly TextBlock TitleBlock = new() { Style = (Style)Application.Current.Resources["SubtitleTextBlockStyle"], VerticalAlignment = VerticalAlignment.Center };

    /// <summary>
    /// With no roots given, change events never trigger a refresh; only Loaded does.
    /// </summary>
    protected RouteView(AppModel model, string title, params string[] roots)
    {
        Model = model;
        household = model.BrowseHouseholdId ?? "";
        this.roots = roots;
        Root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        Header.Children.Add(TitleBlock);
        TitleBlock.Text = title;
        Root.Children.Add(Header);
        Grid.SetRow(Body, 1);
        Root.Children.Add(Body);
        Content = Root;
        Body.Content = BrowseUi.Loading();

        // Refresh runs on every Loaded, so a page that is attached again fetches its body again.
        Loaded += async (_, _) =>
        {
            model.ContentChanged += OnContentChanged;
            await Refresh();
        };
        Unloaded += (_, _) => model.ContentChanged -= OnContentChanged;
    }

    private void OnContentChanged(object? sender, string key)
    {
        // Refresh is started here without being awaited, so the event handler returns before the
        // body is rebuilt.
        if (roots.Any(r => key == household + "|" + r)) Refresh();
    }

    /// <summary>
    /// Called on each load and on each matching change; subclasses fill Body, which shows a loading
    /// ring until then.
    /// </summary>
    protected abstract Task Refresh();
}
