/*
 * Tests of content reached through AppModel: queue paging and edits, browsing, playing items,
 * search, saved playlists, alarms, the speaker clock and album art. Model calls go through ui.Run
 * so they run on the test dispatcher's thread, and ui.Until polls until a condition holds, because
 * results and events arrive asynchronously. InitializeAsync subscribes the change events into
 * lists, starts the model and waits until the living room is focused; DisposeAsync stops the model
 * and removes the art cache directory.
 */
using System.Globalization;
using System.Text;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Xunit;

namespace LocoSonos.Tests;

/// <summary>Content as the app reaches it through AppModel and the stand-in engine: the queue, browsing, playing
/// items, search, saved playlists, alarms, the speaker clock and album art.</summary>
public sealed class ContentTests : IAsyncLifetime
{
    /// <summary>
    /// Household id used for alarms, the speaker clock and the keys carried by ContentChanged.
    /// </summary>
    private const string Home = "HH-Birchwood";
    private readonly TestDispatcher ui = new();
    private readonly CoreConfig config = FfiTests.Config();
    /// <summary>
    /// These lists are filled by the event handlers and read back through ui.Run, which keeps
    /// access on the dispatcher thread.
    /// </summary>
    private readonly List<string> queueChanges = [];
    private readonly List<string> contentChanges = [];
    private readonly List<string> alarmChanges = [];
    /// <summary>
    /// Set in InitializeAsync before any test runs.
    /// </summary>
    private AppModel model = null!;

    public async Task InitializeAsync()
    {
        // The handlers are attached before Start so that events raised once the model starts are
        // recorded too.
        await ui.Run(() =>
        {
            model = new AppModel(ui);
            model.QueueChanged += (_, id) => queueChanges.Add(id);
            model.ContentChanged += (_, key) => contentChanges.Add(key);
            model.AlarmsChanged += (_, id) => alarmChanges.Add(id);
            model.Start(config);
        });
        // Tests take "p-living" as the focused room, so setup waits until the core exists and that
        // coordinator is selected.
        await ui.Until(() => model.Core is not null && model.SelectedCoordinatorId == "p-living", "the living room in focus");
    }

    public async Task DisposeAsync()
    {
        // ui.Run hands back the task Stop returns; the second await waits for the stop itself to
        // finish.
        await await ui.Run(model.Stop);
        ui.Dispose();
        // The art test writes into this directory, so it is removed after each test.
        if (Directory.Exists(config.CacheDir)) Directory.Delete(config.CacheDir, true);
    }

    /// <summary>
    /// Starts the async call on the dispatcher and waits for its result, unwrapping the nested task
    /// as in DisposeAsync.
    /// </summary>
    private async Task<T> OnUi<T>(Func<Task<T>> f) => await await ui.Run(f);

    /// <summary>The first entries of a list, loaded as the app loads it.</summary>
    private async Task<T[]> Load<T>(Func<PagedList<T>> open) where T : class
    {
        // The list is created on the dispatcher, loaded by awaiting outside it, and then copied
        // there so the array is a fixed snapshot.
        var list = await ui.Run(open);
        await list.Load();
        return await ui.Run(() => list.LoadedItems.ToArray());
    }

    private async Task<BrowseItem[]> Browse(string objectId) => await Load(() => model.BrowseList(objectId));

    private async Task<string[]> Titles(string objectId) => [.. (await Browse(objectId)).Select(i => i.Title)];

    private async Task<string[]> QueueTitles() => [.. (await Load(() => model.QueueList("p-living"))).Select(i => i.Title)];

    /// <summary>What the focused room plays: title and queue position.</summary>
    private Task<(string?, uint?)> Playing() =>
        ui.Run(() => (model.FocusedGroup!.NowPlaying?.Title, model.FocusedGroup!.NowPlaying?.QueuePosition));

    [Fact]
    public async Task TheQueuePagesAndEachEditRaisesQueueChanged()
    {
        var list = await ui.Run(() => model.QueueList("p-living"));
        // Only two entries are loaded, while Count already reports the full total of four.
        await list.Load(2);
        await ui.Run(() =>
        {
            Assert.Equal((4, 2), (list.Count, list.LoadedItems.Count));
            // Indexing an unloaded row gives an empty slot at first and starts reading its page,
            // which the next wait sees arrive.
            Assert.Null(list[3].Item);
        });
        await ui.Until(() => list[3].Item?.Title == "Quiet Pier", "the page of the row read");
        // The core's start index is zero-based while positions are one-based: start 2, count 1
        // returns position 3 of a total of 4.
        var page = await model.ReadAsync(c => c.Queue("p-living", 2, 1));
        Assert.Equal((3u, "Lantern Drift", 4u), (page.Items.Single().Position, page.Items[0].Title, page.Total));

        // The queue starts as Harbour Lights, Salt and Static, Lantern Drift, Quiet Pier, so
        // position 3 is Lantern Drift.
        await ui.Run(() => model.QueuePlayAt(3));
        await ui.Until(() => model.FocusedGroup!.NowPlaying?.Title == "Lantern Drift", "the third entry playing");
        // Moving entry 1 to position 4 shifts the playing Lantern Drift from 3 to 2, which the
        // next checks confirm.
        await ui.Run(() => model.QueueMove(1, 4));
        await ui.Until(() => queueChanges.Count == 1, "the move");
        Assert.Equal(["Salt and Static", "Lantern Drift", "Quiet Pier", "Harbour Lights"], await QueueTitles());
        Assert.Equal(("Lantern Drift", (uint?)2), await Playing());
        // Removing entry 1 drops Salt and Static, now at the head.
        await ui.Run(() => model.QueueRemove(1));
        await ui.Until(() => queueChanges.Count == 2, "the removal");
        Assert.Equal(["Lantern Drift", "Quiet Pier", "Harbour Lights"], await QueueTitles());
        await ui.Run(() => model.QueueClear());
        await ui.Until(() => queueChanges.Count == 3 && model.FocusedGroup!.NowPlaying is null, "the cleared queue");
        var cleared = await model.ReadAsync(c => c.Queue("p-living", 0, 10));
        Assert.Equal(0u, cleared.Total);
        // Each edit changes the queue's update id, so a page read before the edits does not match
        // a read after them.
        Assert.NotEqual(page.UpdateId, cleared.UpdateId);
        // Every QueueChanged carries the id of the room whose queue changed.
        Assert.Equal(["p-living", "p-living", "p-living"], await ui.Run(() => queueChanges.ToArray()));
    }

    [Fact]
    public async Task TheBrowseRootsListDrillInAndJumpByLetter()
    {
        // Library segments are browsed only after the focused household reports a library.
        await ui.Until(() => model.FocusedLibraryAvailable == true, "the library found");
        var favourites = await Browse(ObjectIds.Favourites);
        Assert.Equal(["Glasshouse Mornings", "Coastline FM", "Harbour Lights"], favourites.Select(f => f.Title));
        // Among the favourites only the radio entry counts as a station.
        Assert.Equal([false, true, false], favourites.Select(BrowseTypes.IsStation));
        var radio = await Browse(ObjectIds.Radio);
        Assert.Equal(3, radio.Count(BrowseTypes.IsStation));
        var playlists = await Browse(ObjectIds.SonosPlaylists);
        Assert.Equal(["Dinner Party", "Focus"], playlists.Select(p => p.Title));
        // A playlist's id browses straight to its tracks.
        Assert.Equal(["Kettle Song", "II. Andante", "Lantern Drift", "Tin Roof Rain"], await Titles(playlists[0].Id));

        var artists = await Browse(LibrarySegment.Artists.ObjectId());
        Assert.Equal(["Dune Avenue", "Juniper & Co", "Mira Solberg", "Northgate Quartet", "The Paper Lanterns"],
            artists.Select(a => a.Title));
        // Artists come back sorted, so index 2 is Mira Solberg, who has a single album.
        var album = Assert.Single(await Browse(artists[2].Id));
        Assert.Equal("Glasshouse Mornings", album.Title);
        Assert.Equal(["Kettle Song", "Early Frost", "Window Garden", "Tin Roof Rain"], await Titles(album.Id));
        var jumps = new List<int?>();
        foreach (var letter in new[] { "#", "M", "Z" }) jumps.Add(await OnUi(() => model.LetterIndexAsync("A:ARTIST", letter)));
        // Letter jumps return the index of the first artist at or after the letter: "#" gives 0,
        // "M" gives 2, and "Z" gives 5, the length of the list, as no artist sorts there.
        Assert.Equal(new int?[] { 0, 2, 5 }, jumps);
        var sizes = new List<int>();
        foreach (var segment in Enum.GetValues<LibrarySegment>()) sizes.Add((await Browse(segment.ObjectId())).Length);
        // Sizes follow the order of the enum's values.
        Assert.Equal([5, 4, 4, 15, 4, 4, 1], sizes);

        await ui.Run(() => model.SelectedCoordinatorId = "p-workshop");
        // The workshop belongs to a household with no library, so availability turns false.
        await ui.Until(() => model.FocusedLibraryAvailable == false, "a household without a library");
    }

    [Fact]
    public async Task PlayItemPlacesTracksAsEachActionSays()
    {
        var tracks = await Browse("A:TRACKS");
        var albums = await Browse("A:ALBUM");
        var focus = (await Browse(ObjectIds.SonosPlaylists)).Single(p => p.Title == "Focus");

        async Task<string[]> Play(BrowseItem item, PlayAction action)
        {
            // The count is taken before the call so the wait below needs a new QueueChanged, not
            // an earlier one.
            var seen = await ui.Run(() => queueChanges.Count);
            await ui.Run(() => model.PlayItem(item, action));
            await ui.Until(() => queueChanges.Count > seen, "the queue changed");
            return await QueueTitles();
        }

        // Salt and Static plays at position 2, so PlayNext puts Neon Rain at 3, right after it.
        Assert.Equal(["Harbour Lights", "Salt and Static", "Neon Rain", "Lantern Drift", "Quiet Pier"],
            await Play(tracks.Single(t => t.Title == "Neon Rain"), PlayAction.PlayNext));
        Assert.Equal("Last Stop", (await Play(tracks.Single(t => t.Title == "Last Stop"), PlayAction.AddToEnd))[^1]);
        Assert.Equal(("Salt and Static", (uint?)2), await Playing());
        // PlayNow places the album's four tracks after the current entry at 3 to 6 and starts the
        // first, moving Neon Rain to 7.
        var now = await Play(albums.Single(a => a.Title == "Glasshouse Mornings"), PlayAction.PlayNow);
        Assert.Equal(["Salt and Static", "Kettle Song", "Early Frost", "Window Garden", "Tin Roof Rain", "Neon Rain"], now[1..7]);
        Assert.Equal(("Kettle Song", (uint?)3), await Playing());
        // ReplaceQueue swaps in the playlist's tracks alone and plays from position 1.
        Assert.Equal(["I. Allegro moderato", "II. Andante", "Neon Rain"], await Play(focus, PlayAction.ReplaceQueue));
        Assert.Equal(("I. Allegro moderato", (uint?)1), await Playing());
    }

    [Fact]
    public async Task AStationPlaysDirectAndOtherItemsTakeTheDefaultActionFromSettings()
    {
        var station = (await Browse(ObjectIds.Radio)).Single(s => s.Title == "Blue Hour Jazz");
        var before = await QueueTitles();
        // A station plays directly whatever the action, so the queue stays as it was.
        await ui.Run(() => model.PlayItem(station, PlayAction.ReplaceQueue));
        await ui.Until(() => model.FocusedGroup is { Source: SourceKind.Radio, NowPlaying.Station: "Blue Hour Jazz" }, "the station");
        Assert.Equal(before, await QueueTitles());

        var track = (await Browse("A:TRACKS"))[0];
        await ui.Run(() =>
        {
            // The model's default takes the PlayAction that the settings map from AddToEnd.
            model.DefaultPlayAction = new AppSettings { DefaultPlayAction = DefaultPlayAction.AddToEnd }.PlayAction;
            // With no action given, PlayItem uses the model's default, so the track is appended.
            model.PlayItem(track);
        });
        await ui.Until(() => queueChanges.Count == 1, "the queue changed");
        Assert.Equal(before.Append("Early Frost"), await QueueTitles());
        // The station keeps playing, and it has no queue position.
        Assert.Equal(("Blue Hour Jazz", null), await Playing());
    }

    [Fact]
    public async Task SearchFindsArtistsAlbumsAndTracksIgnoringCase()
    {
        // Matching is by substring without regard to case: "RA" hits Mira, Neon Rain, Tin Roof
        // Rain and the "ra" in moderato.
        var found = await OnUi(() => model.SearchLibraryAsync("RA"));
        Assert.Equal(["Mira Solberg"], found.Artists.Select(a => a.Title));
        Assert.Empty(found.Albums);
        Assert.Equal(["I. Allegro moderato", "Neon Rain", "Tin Roof Rain"], found.Tracks.Select(t => t.Title));
        var albums = (await OnUi(() => model.SearchLibraryAsync("tides"))).Albums;
        Assert.Equal("Low Tides", Assert.Single(albums).Title);
        // A found album browses to its four tracks.
        Assert.Equal(4, (await Browse(albums[0].Id)).Length);
    }

    [Fact]
    public async Task TheQueueSavesAsAPlaylistThatCanBeDeleted()
    {
        // The name is trimmed, so the playlist is saved as "Evening".
        await ui.Run(() => model.QueueSave(" Evening "));
        await ui.Until(() => contentChanges.Count == 1, "the playlists changed");
        var saved = (await Browse(ObjectIds.SonosPlaylists)).Single(p => p.Title == "Evening");
        Assert.Equal(await QueueTitles(), await Titles(saved.Id));
        await ui.Run(() => model.DeletePlaylist(saved));
        await ui.Until(() => contentChanges.Count == 2, "the playlists changed again");
        Assert.Equal(["Dinner Party", "Focus"], await Titles(ObjectIds.SonosPlaylists));
        // Both playlist changes report the household's saved-playlist key.
        Assert.Equal([Home + "|SQ:", Home + "|SQ:"], await ui.Run(() => contentChanges.ToArray()));
    }

    [Fact]
    public async Task AlarmsAreListedAddedEditedAndDeleted()
    {
        var alarms = await model.LoadAlarmsAsync(Home);
        Assert.Equal(["1", "2"], alarms.Select(a => a.Id));
        Assert.Equal("City News 24", alarms[0].ProgramTitle);
        var added = AlarmTypes.NewAlarm("p-office");
        // A new alarm without an id is created and given the next free id, "3".
        Assert.Equal("3", await OnUi(() => model.SaveAlarmAsync(added, Home)));
        // Saving again with id "3" edits that alarm instead of adding another.
        Assert.Equal("3", await OnUi(() => model.SaveAlarmAsync(added with { Id = "3", StartTime = "06:15:00" }, Home)));
        var edited = (await model.LoadAlarmsAsync(Home)).Single(a => a.Id == "3");
        Assert.Equal(("p-office", "06:15:00"), (edited.RoomId, edited.StartTime));
        Assert.True(await OnUi(() => model.DeleteAlarmAsync("3", Home)));
        Assert.Equal(["1", "2"], (await model.LoadAlarmsAsync(Home)).Select(a => a.Id));
        // Add, edit and delete each raise one AlarmsChanged carrying the household id.
        await ui.Until(() => alarmChanges.Count == 3, "an AlarmsChanged per edit");
        Assert.All(await ui.Run(() => alarmChanges.ToArray()), h => Assert.Equal(Home, h));
    }

    [Fact]
    public async Task TheSpeakerClockKeepsTheHouseholdsOffsetAndTheNoteTellsTheDifference()
    {
        var clock = (await OnUi(() => model.SpeakerClockAsync(Home)))!;
        DateTime Read(string text) => DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        Assert.Equal(60, clock.UtcOffsetMinutes);
        Assert.Equal(TimeSpan.FromMinutes(60), Read(clock.LocalTime) - Read(clock.UtcTime));
        // The speaker's UTC time must fall within one second ahead of and five seconds behind this
        // machine's clock.
        Assert.InRange((DateTime.UtcNow - Read(clock.UtcTime)).TotalSeconds, -1, 5);
        // Characters 11 to 16 of "yyyy-MM-dd HH:mm:ss" are the hours and minutes the note quotes.
        Assert.StartsWith("Your speakers' clock is 1 hour ahead of this PC (speakers: " + clock.LocalTime[11..16],
            AlarmTypes.ClockNote(clock, TimeSpan.Zero));
        // When this PC's offset matches the speakers' hour, no note is produced.
        Assert.Null(AlarmTypes.ClockNote(clock, TimeSpan.FromHours(1)));
    }

    [Fact]
    public async Task ArtIsFetchedIntoTheCacheWhichIsMeasuredAndClearedAndStationArtFollowsTheSwitch()
    {
        var image = (await OnUi(() => model.FetchArtAsync("art:al-tides", 64)))!;
        // The bytes form a BMP: the "BM" signature, then width and height at offsets 18 and 22,
        // here both 64.
        Assert.Equal("BM", Encoding.ASCII.GetString(image, 0, 2));
        Assert.Equal((64, 64), (BitConverter.ToInt32(image, 18), BitConverter.ToInt32(image, 22)));
        // An unknown art key yields null rather than an error.
        Assert.Null(await OnUi(() => model.FetchArtAsync("art:no-such-album", 64)));
        // A station's art comes from the internet, which the test configuration leaves off.
        var station = (await Browse(ObjectIds.Radio))[0].ArtKey!;
        Assert.Null(await OnUi(() => model.FetchArtAsync(station, 64)));
        // Station art appears only once internet art is switched on, so the wait polls until a
        // fetch returns an image.
        await ui.Run(() => model.SetInternetArt(true));
        await ui.Until(() => model.FetchArtAsync(station, 64).Result is not null, "station art once internet art is on");
        // The cache is expected to hold exactly two images of this size, the album's and the
        // station's.
        Assert.Equal(2 * (ulong)image.Length, await OnUi(model.ArtCacheBytesAsync));
        await ui.Run(model.ClearArtCache);
        // Clearing runs asynchronously, so the test waits until the core reports an empty cache.
        await ui.Until(() => model.Core!.ArtCacheBytes() == 0, "the emptied cache");
    }
}
