using CommunityToolkit.Mvvm.ComponentModel;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace LocoSonos.Views;

/// <summary>
/// The right pane while the toolbar search has text: Favourites and Sonos Playlists filtered
/// by title from the first loaded page of each, plus Artists, Albums and Tracks from the
/// library index. Debounced per keystroke; a newer search cancels the one in flight. Each
/// non-empty group is a list of rows; activating one opens it in the library or plays it.
/// </summary>
internal sealed class SearchResultsView : UserControl {
    private readonly AppModel model;
    private readonly StackPanel sections = new() { Spacing = 6, Padding = new Thickness(20, 12, 20, 20) };
    private readonly ContentControl body = new() {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
    };
    // The one ScrollViewer that holds sections: an element can have one parent only.
    private ScrollViewer? scroller;
    private CancellationTokenSource? pending;

    /// <summary>Items shown, across groups.</summary>
    public int ResultCount { get; private set; }

    /// <summary>A search is running (its loading state is up).</summary>
    public bool Searching { get; private set; }

    public SearchResultsView(AppModel model) {
        this.model = model;
        Content = body;
        model.PropertyChanged += OnModelChanged;
        Unloaded += (_, _) => model.PropertyChanged -= OnModelChanged;
        _ = Search();
    }

    private void OnModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        if (e.PropertyName == nameof(AppModel.SearchText)) _ = Search();
    }

    private async Task Search() {
        // Cancelling the previous source makes its delay or cancellation check end it, so only the
        // latest term can fill the pane.
        pending?.Cancel();
        var cts = pending = new CancellationTokenSource();
        string term = model.SearchText.Trim();

        // An empty or whitespace-only term stops here, with no browse or index search and no
        // change to the pane.
        if (term.Length == 0) {
            Searching = false;
            return;
        }
        Searching = true;
        try {
            // Debounce — one request per pause in typing, not per keystroke.
            await Task.Delay(250, cts.Token);
            // The loading state goes up only when the pane is empty; earlier results stay visible
            // while a newer term is being searched.
            body.Content ??= BrowseUi.Loading();

            // Two browses (favourites and Sonos playlists); only the first page of each is
            // loaded and filtered by title.
            const int LoadCount = 1000;
            var favourites = model.BrowseList(ObjectIds.Favourites);
            var playlists = model.BrowseList(ObjectIds.SonosPlaylists);
            // The library index supplies artists, albums and tracks.
            var indexTask = model.SearchLibraryAsync(term);
            await favourites.Load(LoadCount);
            await playlists.Load(LoadCount);
            SearchResults? results = null;
            try {
                results = await indexTask;
            } catch (Exception ex) {
                Log.Error("search", ex); // this section drops out; the others still show
            }
            // The loads and the index search take no token, so a term that changed while they ran
            // is caught here, before the pane is touched.
            if (cts.IsCancellationRequested) return;

            var live = new (string Heading, IReadOnlyList<BrowseItem> Items)[] {
                ("Favourites", favourites.LoadedItems.Where(i => i.Title.Contains(term, StringComparison.CurrentCultureIgnoreCase)).ToList()),
                ("Sonos Playlists", playlists.LoadedItems.Where(i => i.Title.Contains(term, StringComparison.CurrentCultureIgnoreCase)).ToList()),
                ("Artists", results?.Artists ?? []),
                ("Albums", results?.Albums ?? []),
                ("Tracks", results?.Tracks ?? []),
            };
            ResultCount = live.Sum(g => g.Items.Count);

            // The one sections panel is reused, so earlier headings and lists are removed before
            // the new groups are added.
            sections.Children.Clear();
            sections.Children.Add(new TextBlock { Text = $"Results for “{term}”", Style = (Style)Application.Current.Resources["SubtitleTextBlockStyle"] });
            foreach (var (heading, items) in live.Where(g => g.Items.Count > 0)) {
                sections.Children.Add(new TextBlock { Text = heading, Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"], Margin = new Thickness(0, 10, 0, 0) });
                var list = BrowseUi.List(extended: false);
                // Each group's list is laid out at full height inside the outer ScrollViewer, so
                // the pane scrolls as one rather than each list scrolling on its own.
                ScrollViewer.SetVerticalScrollMode(list, ScrollMode.Disabled);
                ScrollViewer.SetVerticalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
                list.ContainerContentChanging += (_, a) => {
                    if (a.ItemContainer.ContentTemplateRoot is LocoSonos.Controls.BrowseRowView row && a.Item is BrowseItem i) {
                        row.Show(i);
                    }
                };
                list.ItemsSource = items;
                AutomationProperties.SetName(list, heading);
                BrowseUi.Wire(list, d => d as BrowseItem, Activate, i => LocoSonos.Controls.BrowseMenus.For(model, i, open: () => model.OpenInLibrary(i)));
                sections.Children.Add(list);
            }
            // When nothing matches and the index search failed, the message says so; otherwise a
            // failed index search just leaves its three groups out.
            body.Content = ResultCount == 0
                ? BrowseUi.Message("\uE721", $"No results for “{term}”", results == null ? "The music library couldn't be searched." : null)
                : scroller ??= new ScrollViewer { Content = sections };
        } catch (TaskCanceledException) {
            // superseded by a newer keystroke
        } finally {
            // Only the newest search clears Searching; a superseded one finishing late must not
            // clear the flag that a running search has set.
            if (pending == cts) Searching = false;
        }
    }

    private void Activate(BrowseItem item) {
        // A browsable item that is not a track opens in the library; tracks and items that can't
        // be browsed are played.
        if (item.Browsable && item.Kind != ItemKind.Track) {
            model.OpenInLibrary(item); // the type's own page, where its actions live
        } else {
            model.PlayItem(item);
        }
    }
}
