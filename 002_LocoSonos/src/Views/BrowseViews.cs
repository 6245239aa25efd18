/*
 * Three browse pages built on RouteView, each filling the shared Header and Body from lists that
 * AppModel returns. Favourites keeps its loaded items, so switching between grid and list (a
 * choice saved in AppSettings) redraws them without fetching again. Playlists swaps Body between
 * the list of playlists and one playlist's tracks, and its header buttons act on whichever
 * playlist is open. Radio merges the radio list with the station-type favourites. Rows and tiles
 * are filled in ContainerContentChanging as containers appear, and BrowseUi.Wire attaches playing
 * and the context menu.
 */
using LocoSonos.Controls;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace LocoSonos.Views;

/// <summary>Favourites, in the list Sonos shows or the art tiles it always should have.</summary>
internal sealed class FavouritesView : RouteView
{
    private readonly AppSettings settings;
    /// <summary>
    /// Starts empty, so ItemCount is 0 and Show does nothing until the first Refresh has stored
    /// items.
    /// </summary>
    private IReadOnlyList<Ffi.Model.BrowseItem> items = [];

    private readonly ToggleButton gridToggle = new()
    {
        Content = new FontIcon { Glyph = "\uF0E2", FontSize = 14 },
    };
    private readonly ToggleButton listToggle = new()
    {
        Content = new FontIcon { Glyph = "\uE8FD", FontSize = 14 },
    };

    public FavouritesView(AppModel model, AppSettings settings) : base(model, "Favourites", ObjectIds.Favourites)
    {
        this.settings = settings;

        AutomationProperties.SetName(gridToggle, "Show as grid");
        AutomationProperties.SetName(listToggle, "Show as list");
        gridToggle.Click += (_, _) => SetGrid(true);
        listToggle.Click += (_, _) => SetGrid(false);

        Header.Children.Add(gridToggle);
        Header.Children.Add(listToggle);
        // Sets the initial checked state from the saved layout choice.
        SyncToggles();
    }

    public int ItemCount => items.Count;

    private void SetGrid(bool grid)
    {
        // Saved before redrawing, so the choice persists even if the redraw fails.
        settings.FavouritesAsGrid = grid;
        settings.Save();
        // A ToggleButton flips itself on click, so clicking the already checked grid toggle would
        // uncheck it; this puts both toggles back in step with the setting.
        SyncToggles();
        Show();
    }

    private void SyncToggles()
    {
        gridToggle.IsChecked = settings.FavouritesAsGrid;
        listToggle.IsChecked = !settings.FavouritesAsGrid;
    }

    protected override async Task Refresh()
    {
        PagedList<Ffi.Model.BrowseItem> list = Model.BrowseList(ObjectIds.Favourites, null);
        await list.Load(1000);
        items = list.LoadedItems;
        // An empty result shows a message instead of a list, and Error picks the wording: null
        // means the list really is empty.
        if (items.Count == 0)
        {
            Body.Content = BrowseUi.Message(
                "\uE734", list.Error == null ? "No Sonos Favourites" : "Couldn't load favourites",
                list.Error ?? "Add favourites in the Sonos phone app.");
            return;
        }
        Show();
    }

    /// <summary>Redraws the loaded items in whichever layout is wanted, without refetching them.</summary>
    private void Show()
    {
        // With nothing loaded, the message from Refresh stays in Body rather than being replaced
        // by an empty view.
        if (items.Count == 0) return;

        ListViewBase view;
        if (settings.FavouritesAsGrid)
        {
            GridView grid = new()
            {
                ItemTemplate = (DataTemplate)Microsoft.UI.Xaml.Application.Current.Resources["BrowseTileTemplate"],
                Padding = new Thickness(20, 8, 20, 20),
                IsDoubleTapEnabled = true,
                SelectionMode = ListViewSelectionMode.Single,
            };
            // Containers are recycled while scrolling, so each tile is refilled here for whatever
            // item it now holds.
            grid.ContainerContentChanging += (_, arg) =>
            {
                if (arg.ItemContainer.ContentTemplateRoot is BrowseTile tile
                    && arg.Item is Ffi.Model.BrowseItem item)
                {
                    tile.Show(item);
                }
            };
            view = grid;
        }
        else
        {
            view = BrowseUi.List();
            view.ContainerContentChanging += (_, arg) =>
            {
                if (arg.ItemContainer.ContentTemplateRoot is BrowseRowView row
                    && arg.Item is Ffi.Model.BrowseItem item)
                {
                    row.Show(item);
                }
            };
        }

        AutomationProperties.SetName(view, "Favourites");
        view.ItemsSource = items;
        // Wire gets a cast to pick the item from the clicked data, the play action, and a factory
        // for the context menu.
        BrowseUi.Wire(view, data => data as Ffi.Model.BrowseItem, item => Model.PlayItem(item),
            item => BrowseMenus.For(Model, item));
        Body.Content = view;
    }
}

/// <summary>Sonos playlists, with drill-in to their tracks.</summary>
internal sealed class PlaylistsView : RouteView
{
    /// <summary>
    /// Null means the list of playlists is showing; otherwise it is the playlist whose tracks are
    /// shown.
    /// </summary>
    private Ffi.Model.BrowseItem? open;
    /// <summary>
    /// The constructor already fills Body through Open(null), so the first Refresh skips
    /// rebuilding; later ones reopen the current view.
    /// </summary>
    private bool refreshed;

    private readonly Button back = new()
    {
        Content = new FontIcon { Glyph = "\uE72B", FontSize = 12 },
    };
    private readonly Button play = new() { Content = "Play" };
    private readonly Button more = new() { Content = "More" };

    public PlaylistsView(AppModel model) : base(model, "Sonos Playlists", ObjectIds.SonosPlaylists)
    {
        AutomationProperties.SetName(back, "Back to playlists");
        back.Click += (_, _) => Open(null);
        play.Click += (_, _) =>
        {
            if (open != null) Model.PlayItem(open, Ffi.Model.PlayAction.PlayNow);
        };
        more.Click += (_, _) =>
        {
            if (open != null) BrowseMenus.For(Model, open).ShowAt(more);
        };
        // Inserted at index 0, so back comes before the header children that are already present.
        Header.Children.Insert(0, back);
        Header.Children.Add(play);
        Header.Children.Add(more);
        Open(null);
    }

    protected override Task Refresh()
    {
        if (refreshed) Open(open);
        refreshed = true;
        return Task.CompletedTask;
    }

    private void Open(Ffi.Model.BrowseItem? playlist)
    {
        open = playlist;
        TitleBlock.Text = playlist?.Title ?? "Sonos Playlists";
        // Back, Play and More show only while a playlist is open.
        back.Visibility = play.Visibility = more.Visibility = Ui.Visible(playlist != null);

        // The playlist list passes Open as onOpen, so picking a playlist drills into its tracks;
        // the tracks view is numbered and has no delete.
        Body.Content = playlist == null
            ? new BrowseListView(Model, ObjectIds.SonosPlaylists, alphabetical: false, onOpen: Open, onDelete: p => ConfirmDelete(p))
            : new BrowseListView(Model, playlist.Id, alphabetical: false, numbered: true);
    }

    private async Task ConfirmDelete(Ffi.Model.BrowseItem playlist)
    {
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Title = $"Delete “{playlist.Title}”?",
            Content = "The playlist is removed from your Sonos system for everyone.",
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        // Only the Delete button returns Primary; Cancel, Escape and Enter (Close is the default
        // button) leave the playlist alone.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            Model.DeletePlaylist(playlist);
        }
    }
}

/// <summary>Radio stations.</summary>
internal sealed class RadioView : RouteView
{
    /// <summary>
    /// Both object ids go to the base, matching the two lists that Refresh reads.
    /// </summary>
    public RadioView(AppModel model) : base(model, "Radio", ObjectIds.Favourites, ObjectIds.Radio) { }

    protected override async Task Refresh()
    {
        PagedList<Ffi.Model.BrowseItem> radio = Model.BrowseList(ObjectIds.Radio, null);
        PagedList<Ffi.Model.BrowseItem> favourites = Model.BrowseList(ObjectIds.Favourites, null);
        await radio.Load(1000);
        // The loads are awaited one after the other, so the merged list is built only once both
        // have finished.
        await favourites.Load(1000);

        // Radio entries come first, followed by the favourites that BrowseTypes.IsStation accepts.
        List<Ffi.Model.BrowseItem> all = [.. radio.LoadedItems,
            .. favourites.LoadedItems.Where(BrowseTypes.IsStation)];
        // Empty covers failed loads as well, since neither list's Error is checked.
        if (all.Count == 0)
        {
            Body.Content = BrowseUi.Message("\uE701", "No radio stations", "Favourite a station in the Sonos phone app to see it here.");
            return;
        }

        ListView list = BrowseUi.List();
        list.ContainerContentChanging += (_, arg) =>
        {
            if (arg.ItemContainer.ContentTemplateRoot is BrowseRowView row
                && arg.Item is Ffi.Model.BrowseItem item)
            {
                row.Show(item);
            }
        };
        list.ItemsSource = all;
        AutomationProperties.SetName(list, "Radio stations");
        BrowseUi.Wire(list, data => data as Ffi.Model.BrowseItem, item => Model.PlayItem(item),
            item => BrowseMenus.For(Model, item));
        Body.Content = list;
    }
}
