/*
 * Runs a scripted self-test against the live window and model, writing one timestamped PASS or
 * FAIL line per step to an optional log file and counting failures in static state shared by every
 * helper. RunAsync clears the log and calls Run inside a catch-all, then writes the summary and
 * quits with 0 or 1. Run waits for the rooms, checks the sidebar and player bar, and then starts
 * each optional phase only when its option is set or names a room that is found. Checks either
 * poll the UI model (Wait, WaitAsync) or take fresh core snapshots (WaitCore), so a requested
 * state change passes only once the core reports it. A target room that is playing or grouped
 * makes Run ask the window to quit with 2 and stop.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Windows.UI;
using LocoSonos.Desktop;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using LocoSonos.Views;

namespace LocoSonos;

/// <summary>
/// The self-test run. One line per step, pass or fail, appended to the log, so the run ends with a findable
/// SMOKE TEST OK or SMOKE TEST FAILED (N). The exit code carries it too: 0 ok, 1 a check failed, 2 there was
/// nothing safe to exercise. Every playback state change it asks for it waits for the core to confirm.
/// </summary>
internal static partial class SmokeTest
{
    /// <summary>
    /// Started when the type initialises; every log timestamp and every wait timeout is measured
    /// against this one stopwatch.
    /// </summary>
    static readonly Stopwatch Clock = Stopwatch.StartNew();
    /// <summary>
    /// Null means Log drops every line; RunAsync sets it from Options.Log before anything is
    /// logged.
    /// </summary>
    static string? logPath;
    /// <summary>
    /// Incremented by Check and by each wait that times out; RunAsync turns the final value into
    /// the summary line and the exit code.
    /// </summary>
    static int failures;

    static void Log(string line)
    {
        // Elapsed seconds are right-aligned to width 7 with two decimals, then UTC time of day to
        // the millisecond, so 3.25 s prints as "[   3.25s hh:mm:ss.fffZ] ...".
        var stamped = $"[{Clock.Elapsed.TotalSeconds,7:F2}s {DateTime.UtcNow:HH:mm:ss.fff}Z] {line}";
        // The file is opened and appended once per line, so lines written before a crash or hang
        // stay in the log.
        if (logPath is not null) File.AppendAllText(logPath, stamped + Environment.NewLine);
    }

    static void Check(bool ok, string what)
    {
        // A failed check is only recorded and never throws, so the run goes on to the next step.
        Log((ok ? "PASS " : "FAIL ") + what);
        if (!ok) failures++;
    }

    /// <summary>
    /// Polls the condition every 100 ms until it holds or `seconds` pass; with the default 8 s that
    /// is about 80 tries. It logs and counts its own result, so a caller that also passes false to
    /// Check adds a second failure. If seconds is zero or less the condition is never tried and the
    /// wait fails.
    /// </summary>
    static async Task<bool> Wait(string what, Func<bool> condition, double seconds = 8)
    {
        var started = Clock.Elapsed;
        while ((Clock.Elapsed - started).TotalSeconds < seconds)
        {
            if (condition()) { Log($"PASS {what} ({(Clock.Elapsed - started).TotalSeconds:F1} s)"); return true; }
            await Task.Delay(100);
        }
        Log($"FAIL {what} (timed out after {seconds:F0} s)");
        failures++;
        return false;
    }

    /// <summary>
    /// Same loop as Wait, but the condition is awaited, so the time each poll takes counts against
    /// the timeout and a slow condition gets fewer tries.
    /// </summary>
    static async Task<bool> WaitAsync(string what, Func<Task<bool>> condition, double seconds = 8)
    {
        var started = Clock.Elapsed;
        while ((Clock.Elapsed - started).TotalSeconds < seconds)
        {
            if (await condition()) { Log($"PASS {what} ({(Clock.Elapsed - started).TotalSeconds:F1} s)"); return true; }
            await Task.Delay(100);
        }
        Log($"FAIL {what} (timed out after {seconds:F0} s)");
        failures++;
        return false;
    }

    /// <summary>
    /// Takes a fresh snapshot from the core on a thread-pool thread and returns the first household
    /// group containing the player. It returns null when there is no core or no group holds the
    /// player.
    /// </summary>
    static async Task<Group?> CoreGroup(AppModel model, string playerId)
    {
        var core = model.Core;
        return core is null ? null
            : (await Task.Run(core.Snapshot)).Select(h => h.GroupContaining(playerId)).FirstOrDefault(g => g is not null);
    }

    /// <summary>
    /// Like Wait, but tests the core's own view of the player's group, not the app model. A missing
    /// group counts as not yet, so the loop keeps polling until the timeout.
    /// </summary>
    static async Task<bool> WaitCore(AppModel model, string what, string playerId, Func<Group, bool> condition, double seconds = 8)
    {
        var started = Clock.Elapsed;
        while ((Clock.Elapsed - started).TotalSeconds < seconds)
        {
            if (await CoreGroup(model, playerId) is { } g && condition(g))
            { Log($"PASS {what} ({(Clock.Elapsed - started).TotalSeconds:F1} s)"); return true; }
            await Task.Delay(100);
        }
        Log($"FAIL {what} (timed out after {seconds:F0} s)");
        failures++;
        return false;
    }

    public static async Task RunAsync(MainWindow window, AppModel model, Options o)
    {
        // Truncating the log here means the file holds only this run; the catch below depends on
        // logPath already being set.
        logPath = o.Log;
        if (logPath is not null) File.WriteAllText(logPath, "");
        // Screenshots are meant to look like a user's machine. A displayless agent session has no wallpaper,
        // so the captures come out black; give the shell surface a solid backdrop of its own.
        if (o.Screenshot is not null && window.RootElement is Panel surface)
            surface.Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["SolidBackgroundFillColorBaseBrush"];
        // The first log line records the process architecture, so logs from different builds can
        // be told apart.
        Log($"LocoSonos smoke test, {RuntimeInformation.ProcessArchitecture}");
        try
        {
            // Any exception escaping a phase becomes one failure below, so the summary line is
            // always written and the window always gets a quit request.
            await Run(window, model, o);
        }
        catch (Exception e)
        {
            Check(false, "unexpected " + e.GetType().Name + ": " + e.Message);
        }
        // The last toast, if one is up, often explains a failure, so it goes in the log before the
        // summary.
        if (model.Toast is { } t) Log("toast: " + t.Message);
        Log(failures == 0 ? "SMOKE TEST OK" : $"SMOKE TEST FAILED ({failures})");
        // Exit code 0 only when no check or wait failed, otherwise 1.
        await window.Quit(failures == 0 ? 0 : 1);
    }

    static async Task Run(MainWindow window, AppModel model, Options o)
    {
        // Matches by the room name of each group's coordinator. A room that is a non-coordinator
        // member of a group is therefore not found by its own name, and a null name always yields
        // null.
        Group? FindRoom(string? room) => room is null ? null
            : model.OrderedGroups.FirstOrDefault(g => model.FindPlayer(g.CoordinatorId)?.RoomName == room);

        // Rooms from the first base-event refresh.
        var rooms = await Wait("rooms appear (confirmed)", () =>
            model.HasRooms && model.ControllableHouseholds.All(h => !h.Stale), 25);
        // Measured from process start rather than from the start of the test, so startup time
        // counts. For example, rooms confirmed 4.2 s after launch pass, but the check also needs
        // the wait above to have succeeded.
        var sinceLaunch = (DateTime.Now - Process.GetCurrentProcess().StartTime).TotalSeconds;
        Check(rooms && sinceLaunch < 5, $"rooms within 5 s of launch ({sinceLaunch:F1} s)");
        foreach (var h in model.Households)
        {
            Log($"household {h.Id} gen={h.Generation} players={h.Players.Length} groups={h.Groups.Length} stale={h.Stale}");
            foreach (var g in h.Groups) Log($"  {g.DisplayName} — {g.Transport} vol {g.GroupVolume} — {g.NowPlaying?.Title ?? "-"}");
        }
        // Sums the groups in every sidebar section. These are compared only with the controllable
        // households, so groups in other households are not expected in the sidebar.
        var sectionGroups = window.Shell.Rooms.Sections.Sum(s => s.Groups.Count);
        Check(sectionGroups == model.ControllableHouseholds.Sum(h => h.Groups.Length), $"sidebar shows every group ({sectionGroups})");
        // A timeout here is counted twice: once by Wait and once by Check.
        Check(await Wait("player bar shown", () => window.PlayerBarVisible), "player bar visible");
        Log("status: " + model.Status.GetType().Name);
        await Shot(window, o, "1-rooms");
        // The banner layout check runs only when polling is forced by option.
        if (o.ForcePolling) await BannerLayout(window);

        // Watch the core for WatchSeconds and fail on nothing; the change log is the evidence.
        var watchRoom = o.WatchRoom;
        // The watch runs only for a room that FindRoom resolves; an unknown name is recorded as a
        // failure.
        if (watchRoom is not null)
        {
            var found = FindRoom(watchRoom);
            if (found is not null) await Watch(model, found.CoordinatorId, o.WatchSeconds);
            else Check(false, "watch room " + watchRoom + " not found");
        }

        // Each phase below is independent. A phase whose room is not found records one failure,
        // and the rest still run.
        if (o.Browse) await Browse(window, model, o);
        if (o.Retro)
        {
            // Either room may be null; Retro checks each one itself and skips only what needs that
            // room.
            Group? retroRoom = FindRoom(o.RetroRoom);
            Group? retroView = FindRoom(o.RetroView);
            await Retro(window, model, retroRoom, retroView, o);
        }
        // An unresolved room name is a failure rather than a skip, because the option explicitly
        // asked for that room.
        if (o.QueueRoom is not null)
        {
            var room = FindRoom(o.QueueRoom);
            if (room is not null) await QueueSeek(window, model, room, o);
            else Check(false, "phase7 room " + o.QueueRoom + " not found");
        }
        if (o.AlarmsRoom is not null)
        {
            var room = FindRoom(o.AlarmsRoom);
            if (room is not null) await AlarmsSleepLineIn(window, model, room, o);
            else Check(false, "phase6 room " + o.AlarmsRoom + " not found");
        }
        if (o.ContentRoom is not null)
        {
            var room = FindRoom(o.ContentRoom);
            if (room is not null) await Content(model, room, o);
            else Check(false, "content room " + o.ContentRoom + " not found");
        }

        // Pause/play and, optionally, grouping.
        var target = FindRoom(o.PlayRoom);
        // A named play room that doesn't exist is a failure. With no PlayRoom option, target is
        // null and the pause/play and grouping steps are silently left out.
        if (o.PlayRoom is not null && target is null) Check(false, "play room " + o.PlayRoom + " not found");
        // This guard comes after the optional phases, so their results are already in the log. A
        // room that is playing or grouped is never touched, and the whole run ends here.
        if (target is not null && (target.IsPlaying() || target.MemberIds.Length > 1))
        {
            Log($"SKIP: {target.DisplayName} is playing or grouped; not touching it");
            Log("SMOKE TEST SKIPPED");
            // Exit code 2 marks "nothing safe to exercise". Run returns afterwards, and RunAsync
            // still logs its summary.
            await window.Quit(2);
            return;
        }

        var groupRoom = o.GroupRoom;
        if (groupRoom is not null && target is not null)
        {
            // Looks the joining room up by name across the rooms of the controllable households,
            // independent of which group it is in now.
            var player = model.ControllableHouseholds.SelectMany(h => h.Rooms()).FirstOrDefault(p => p.RoomName == groupRoom);
            var g = player is null ? null : model.GroupContaining(player.Id);
            // Only a player that is alone in its group and idle is joined. A null group makes the
            // comparison null, which is not true, so that case is skipped too.
            if (player is not null && g?.MemberIds.SequenceEqual([player.Id]) == true && !g.IsPlaying())
            {
                // Selecting the target first makes the sidebar row and player bar show the group
                // the player is about to join.
                model.SelectedCoordinatorId = target.CoordinatorId;
                Log($"join {groupRoom} → {target.DisplayName}");
                model.Join(player.Id, target.CoordinatorId);
                // The join is confirmed twice. The core must report the player under the target's
                // coordinator, then the UI must show it with no pending marker and a two-member
                // sidebar row.
                var joined = await WaitCore(model, "core confirms join", player.Id, cg => cg.CoordinatorId == target.CoordinatorId);
                var shown = await Wait("UI shows joined group", () =>
                    model.GroupContaining(player.Id)?.CoordinatorId == target.CoordinatorId
                    && !model.PendingPlayers.Contains(player.Id)
                    && window.Shell.Rooms.Row(target.CoordinatorId)?.Members.Count == 2);
                Check(joined && shown, "join");
                // Lets the UI settle before the grouped screenshot.
                await Task.Delay(600);
                await Shot(window, o, "2-grouped");
                // Leave is confirmed once the core reports the player's group as the player alone
                // again.
                model.Leave(player.Id);
                Check(await WaitCore(model, "core confirms leave", player.Id,
                    cg => cg.MemberIds.SequenceEqual([player.Id])), "leave");
            }
            else Log($"SKIP grouping: {groupRoom} not found, grouped, or playing");
        }

        if (target is not null)
        {
            // Play a room that is not playing, then pause it, each confirmed by the core.
            var id = target.CoordinatorId;
            // Selecting the room makes the player bar and FocusedGroup follow it for the
            // screenshot and now-playing log.
            model.SelectedCoordinatorId = id;
            Log($"play {target.DisplayName} (was {target.Transport}, source {target.Source})");
            model.Play(id);
            // Playing is confirmed only by the core reporting TransportState.Playing for the
            // coordinator's group.
            Check(await WaitCore(model, "core confirms playing", id, g => g.Transport == TransportState.Playing), "play");
            // Waits 3 s so the playing screenshot and now-playing line show the state after it has
            // been playing a while.
            await Task.Delay(3000);
            await Shot(window, o, "3-playing");
            if (model.FocusedGroup is { } np)
                Log($"now playing: {np.NowPlaying?.Title ?? "-"} / {np.NowPlaying?.Station ?? "-"} ({np.Source})");
            model.Pause(id);
            // Either paused or stopped counts as no longer playing.
            Check(await WaitCore(model, "core confirms paused/stopped", id,
                g => g.Transport is TransportState.PausedPlayback or TransportState.Stopped), "pause");
        }
    }

    /// <summary>
    /// The library is a left-nav tab, so the smoke run has to reach it the way the user does, by choosing the tab.
    /// </summary>
    static async Task Browse(MainWindow window, AppModel model, Options o)
    {
        // FocusedLibraryAvailable is tri-state; null means not yet known. The tracks step below
        // runs only when it is true.
        Check(await Wait("library availability known", () => model.FocusedLibraryAvailable is not null, 15), "library check");
        Log($"library available: {model.FocusedLibraryAvailable}");

        model.SelectRoute(Route.Favourites);
        // Passes only when the favourites view is current and holds at least one item, so an empty
        // favourites list fails.
        var found = await Wait("favourites shown", () => window.CurrentView is FavouritesView fav && fav.ItemCount > 0, 15);
        if (window.CurrentView is FavouritesView view) Log($"favourites: {view.ItemCount}");
        Check(found, "favourites");
        await Task.Delay(3000);
        await Shot(window, o, "4-favourites");

        if (model.FocusedLibraryAvailable == true)
        {
            // The segment is set before the route, so the library view opens straight on tracks.
            model.LibrarySegment = LibrarySegment.Tracks;
            model.SelectRoute(Route.Library);
            BrowseListView? tracks = null;
            // `tracks` is reassigned on every poll before the pattern test. After a timeout it can
            // still hold a view that is unloaded or empty.
            Check(await Wait("tracks shown", () =>
                (tracks = (window.CurrentView as LibraryView)?.Current) is { List: { IsLoaded: true } list } && list.Count > 0, 20), "library tracks");
            if (tracks is not null)
            {
                Log($"tracks: {tracks.List.Count}");
                await Task.Delay(500);
                await Shot(window, o, "5-tracks");

                await ScrollTiming(tracks);
                // Jump returns the row index of the first entry under the letter, or null when it
                // can't jump.
                var jumped = await tracks.Jump("M");
                Check(jumped is not null, $"jump bar: M at row {jumped}");
                await Task.Delay(800);
                // Logs the title at the returned row as evidence of where the jump landed.
                if (jumped is { } row) { var here = tracks.List.ItemAt(row); if (here is not null) Log($"row {row}: {here.Title}"); }
                await Shot(window, o, "6-jump");
            }
        }

        // Setting SearchText drives the search results view. Passing requires the search to be
        // finished and to have at least one result. Clearing the text afterwards leaves the next
        // step on a normal view.
        model.SearchText = o.SearchTerm;
        var searched = await Wait("search \"" + o.SearchTerm + "\" shows results", () =>
            window.CurrentView is SearchResultsView res && !res.Searching && res.ResultCount > 0, 20);
        if (window.CurrentView is SearchResultsView results) Log($"search results: {results.ResultCount}");
        Check(searched, "search");
        await Shot(window, o, "7-search");
        model.SearchText = "";

        // QUEUE
        model.SelectRoute(Route.Rooms);
        // The queue pane is shown on the Rooms route; ShowQueue is reset afterwards so later
        // screenshots don't include it.
        model.ShowQueue = true;
        var queued = await Wait("queue pane loaded", () => window.CurrentQueue is { List.IsLoaded: true }, 15);
        if (window.CurrentQueue is { } queue) Log($"queue of {model.FocusedGroup?.DisplayName}: {queue.List.Count} tracks");
        Check(queued, "queue pane");
        await Task.Delay(500);
        await Shot(window, o, "8-queue");
        model.ShowQueue = false;
    }

    /// <summary>
    /// In-app diagnostic: how long each step of a scroll through the list costs, and the time from frame to frame.
    /// The work per step is the number that has to fit a frame.
    /// </summary>
    static async Task ScrollTiming(BrowseListView list)
    {
        // Finds the first ScrollViewer in a depth-first walk of the list's visual tree.
        var scroller = FindScroller(list.View);
        if (scroller is null) { Check(false, "scroll timing: no ScrollViewer"); return; }

        // Row height is estimated as extent divided by row count, with both clamped to at least 1.
        // For example, 50,000 px over 2,000 rows gives 25 px rows, so each step moves 625 px,
        // which is 25 rows.
        double rowHeight = Math.Max(1, scroller.ExtentHeight / Math.Max(1, list.List.Count));
        double step = rowHeight * 25;
        var work = new List<double>();
        var frames = new List<double>();
        int landed = 0;

        var clock = Stopwatch.StartNew();
        var lastFrame = clock.Elapsed;
        // Steps go 0, step, 2·step, and so on while the offset is still within ScrollableHeight.
        // If there is no step at all, the lists stay empty and the indexing below throws, which
        // RunAsync records as one failure.
        for (double offset = 0; offset <= scroller.ScrollableHeight; offset += step)
        {
            var mark = clock.Elapsed;
            // With animation disabled and a forced UpdateLayout, the view change and its layout
            // happen synchronously, so `work` times exactly that cost.
            scroller.ChangeView(horizontalOffset: null, verticalOffset: offset, zoomFactor: null, disableAnimation: true);
            list.View.UpdateLayout();
            work.Add((clock.Elapsed - mark).TotalMilliseconds);
            // A step counts as landed when the actual offset is within half a step of the one
            // requested.
            if (Math.Abs(scroller.VerticalOffset - offset) < step / 2) landed++;

            // Frame-to-frame time is measured from the previous frame; the first interval includes
            // everything since the stopwatch started.
            await NextFrame();
            frames.Add((clock.Elapsed - lastFrame).TotalMilliseconds);
            lastFrame = clock.Elapsed;
        }

        // Sorted in place so Pct can index percentiles and [^1] is the maximum.
        work.Sort();
        frames.Sort();
        Log($"scroll: {list.List.Count} rows, {work.Count} steps of 25 rows in {clock.Elapsed.TotalSeconds:F1} s; " +
            $"offset landed {landed}/{work.Count}");
        Log($"  work per step: median {Pct(work, 0.5):F1} ms, p95 {Pct(work, 0.95):F1} ms, max {work[^1]:F1} ms");
        Log($"  frame to frame: median {Pct(frames, 0.5):F1} ms, p95 {Pct(frames, 0.95):F1} ms, max {frames[^1]:F1} ms");
        Check(landed == work.Count, "every scroll step landed");
        // The synthetic view changes happen on the UI thread, so a frame spends at least this and the panel's refresh.
        Check(Pct(work, 0.95) < 16.7, $"scroll work p95 {Pct(work, 0.95):F1} ms < 16.7 ms");
        // Puts the list back at the top for the screenshots that follow.
        scroller.ChangeView(null, 0, null, true);
    }

    /// <summary>
    /// Nearest-rank percentile of an already sorted list: index ceil(n·q) − 1, clamped to n − 1.
    /// With n = 40, q = 0.95 gives index 37 and q = 0.5 gives index 19; with n = 1 both give index
    /// 0.
    /// </summary>
    static double Pct(List<double> v, double q) => v[(int)Math.Min(v.Count - 1, Math.Ceiling(v.Count * q) - 1)];

    /// <summary>Completes on the next CompositionTarget.Rendering, i.e. after a frame has been composed.</summary>
    static Task NextFrame()
    {
        var done = new TaskCompletionSource();
        EventHandler<object>? handler = null;
        // The handler removes itself on its first call, so exactly one frame completes the task;
        // TrySetResult makes a second call harmless.
        handler = (_, _) => { Microsoft.UI.Xaml.Media.CompositionTarget.Rendering -= handler; done.TrySetResult(); };
        Microsoft.UI.Xaml.Media.CompositionTarget.Rendering += handler;
        return done.Task;
    }

    static ScrollViewer? FindScroller(DependencyObject parent)
    {
        for (int i = 0; i < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(parent, i);
            // Returns the first match, so an outer ScrollViewer wins over any nested one.
            if (child is ScrollViewer sv) return sv;
            if (FindScroller(child) is { } found) return found;
        }
        return null;
    }

    static async Task Content(AppModel model, Group room, Options o)
    {
        var id = room.CoordinatorId;
        var core = model.Core;
        // Queue(id, 0, 1) fetches one item but reports the whole queue's Total. Without a core,
        // queued is set to 1 so the room is skipped below.
        uint queued = core is null ? 1 : (await Task.Run(() => core.Queue(id, 0, 1))).Total;
        // This phase ends by clearing the queue, so it uses only an idle, ungrouped room whose
        // queue is already empty.
        if (room.IsPlaying() || room.MemberIds.Length > 1 || queued > 0)
        {
            Log($"SKIP content: {room.DisplayName} is playing, grouped or has {queued} queued tracks");
            return;
        }
        model.SelectedCoordinatorId = id;

        async Task<uint> QueueCount()
        {
            var c = model.Core;
            // A missing core reads as an empty queue.
            return c is null ? 0U : (await Task.Run(() => c.Queue(id, 0, 1))).Total;
        }

        async Task<string?> QueuePosition(uint pos)
        {
            var c = model.Core;
            // Positions are 1-based like the queue commands below, so position 2 reads index 1;
            // null means no core or no item there.
            return c is null ? null : (await Task.Run(() => c.Queue(id, pos - 1, 1))).Items.FirstOrDefault()?.Title;
        }

        var stationName = o.Station;
        if (stationName is not null)
        {
            // The station is looked up among the favourites and played from there.
            var favourites = model.BrowseList(ObjectIds.Favourites);
            // Loads up to 1,000 favourites, then matches on exact title among station items only.
            await favourites.Load(1000);
            var station = favourites.LoadedItems.FirstOrDefault(f => f.Title == stationName && f.IsStation());
            if (station is null) Check(false, "station favourite \"" + stationName + "\" not found");
            else
            {
                model.PlayItem(station);
                string? seen = null;
                // `seen` holds the last state logged, so each distinct core state is logged once
                // while the wait polls for up to 30 s.
                var playing = await WaitCore(model, $"core confirms {stationName} playing", id, g =>
                {
                    if (seen != $"{g.Transport} {g.Source} {g.NowPlaying?.Title}")
                        Log($"  core: {seen = $"{g.Transport} {g.Source} {g.NowPlaying?.Title}"} (status {model.Status.GetType().Name})");
                    return g.Transport == TransportState.Playing;
                }, 30);
                Check(playing, "play station");
                if (model.Toast is { } t) Log("toast: " + t.Message);
                // Lets the station play 2 s before pausing.
                await Task.Delay(2000);
                model.Pause(id);
                // `seen` is reused with a transport-only format, so the first poll here always
                // logs.
                Check(await WaitCore(model, "core confirms stopped", id, g =>
                {
                    if (seen != $"{g.Transport}") Log("  core: " + (seen = $"{g.Transport}"));
                    return g.Transport is TransportState.PausedPlayback or TransportState.Stopped;
                }, 30), "stop station");
            }
        }

        if (o.AlbumSearch is { } term)
        {
            // Uses the first album of a library search; no album fails the phase and skips the
            // queue steps.
            var albums = (await model.SearchLibraryAsync(term)).Albums;
            if (albums.FirstOrDefault() is not { } album)
            {
                Check(false, "no album found for \"" + term + "\"");
                return;
            }
            Log("queueing album " + album.Title);
            model.PlayItem(album, PlayAction.AddToEnd);

            // ADD TO END, then move, remove and clear, each confirmed from the core's queue.
            uint count = 0;
            // `count` is captured from the last poll, so it is the queue size at the moment the
            // add was confirmed.
            Check(await WaitAsync("album added to the queue", async () => (count = (await QueueCount())) > 0, 15), "add to end");
            Log($"queue: {count} tracks");

            // Move and remove need at least two tracks; clear runs in every case.
            if (count >= 2)
            {
                var first = await QueuePosition(1);
                model.QueueMove(1, 2);
                // Titles are compared, so an album whose first two tracks share a title would
                // match before the move takes effect.
                Check(await WaitAsync("move confirmed", async () => await QueuePosition(2) == first), "queue move");
                model.QueueRemove(1);
                // count is at least 2 here, so count − 1 cannot wrap around.
                Check(await WaitAsync("remove confirmed", async () => await QueueCount() == count - 1), "queue remove");
            }
            model.QueueClear();
            // The queue is empty again, as it was when the phase started.
            Check(await WaitAsync("clear confirmed", async () => await QueueCount() == 0), "queue clear");
        }
    }

    /// <summary>
    /// The retro player must drive the speakers. The smoke windows boot the bundled player, hand it the selected room and
    /// its queue, and read the result back out of its store; then Play/Pause are clicked through Webamp's own buttons (JS
    /// .click(), the same path as a key or a tap) and must reach a Speaker. With the room idle the commands are safe.
    /// </summary>
    private static async Task Retro(MainWindow window, AppModel model, Group? room, Group? view, Options o)
    {
        // The view room is selected first; a driven room then replaces the selection so the player
        // works on the speaker being commanded.
        if (view is not null) model.SelectedCoordinatorId = view.CoordinatorId;
        // Playback is driven only in a room that is idle and alone. Otherwise the marquee, queue,
        // room and skin checks still run on the current selection.
        bool driven = room is not null && !room.IsPlaying() && room.MemberIds.Length == 1;
        if (room is not null && !driven) Log($"SKIP retro playback: {room.DisplayName} is playing or grouped");
        if (driven) model.SelectedCoordinatorId = room!.CoordinatorId;

        // Open the player and wait until it has loaded.
        var retro = window.Retro;
        retro.Open();
        // Readiness gets up to 20 s; the scripts below use the player's page.
        Check(await Wait("retro player ready", () => retro.IsReady, 20), "retro ready");

        // ExecuteScriptAsync returns the script's result as JSON, which is deserialized to T. With
        // no web core, or JSON that doesn't fit T, the result is default (null or 0), so a failed
        // read compares unequal or as zero instead of throwing.
        async Task<T?> RetroScript<T>(string script)
        {
            if (retro.Core is not { } webCore) return default;
            var json = await webCore.ExecuteScriptAsync(script);
            try { return JsonSerializer.Deserialize<T>(json); }
            catch (JsonException) { return default; }
        }

        var focused = model.FocusedGroup;
        LocoSonos.Ffi.Model.NowPlaying? m = focused?.NowPlaying;
        // Builds the marquee text the player should show. With an artist it is "Artist - Title".
        // Without one it is "Station - Title" when the station differs from the title, else just
        // the title. For example, artist null, station S and title T give "S - T".
        string? expected = m is null ? null : m.Artist is null
            ? (m.Station is not null && m.Station != m.Title ? m.Station + " - " + m.Title : m.Title)
            : m.Artist + " - " + m.Title;
        // A group with nothing playing has expected null and passes at once.
        Check(await WaitAsync("retro shows " + focused?.DisplayName, async () =>
            expected is null || await RetroScript<string?>("window.__retro.webamp.store.getState().loco.nowPlaying") == expected, 8), "retro marquee");

        if (focused is not null)
        {
            // The core's queue length is capped at 500 before it is compared with the player's
            // playlist length.
            var want = (int)Math.Min((await model.ReadAsync(core => core.Queue(focused.CoordinatorId, 0, 1))).Total, 500u);
            Check(await WaitAsync($"retro playlist = queue ({want})", async () =>
                await RetroScript<int>("window.__retro.webamp.store.getState().playlist.trackOrder.length") == want, 8), "retro queue");
        }
        // A failed read gives 0, which fails unless there are no groups.
        int rooms = await RetroScript<int>("window.__retro.webamp.store.getState().loco.rooms.length");
        Check(rooms == model.OrderedGroups.Count, "retro rooms");

        if (driven)
        {
            var coordinator = room!.CoordinatorId;
            // Played from the player's own transport bar: its Play button, which the page sends as "play" and the window maps to model.Play().
            await RetroScript<object?>("document.querySelector('#webamp #play').click()");
            await WaitCore(model, "retro Play → speaker playing", coordinator, g => g.IsPlaying(), 15);
            await Task.Delay(1000);
            await RetroScript<object?>("document.querySelector('#webamp #pause').click()");
            await WaitCore(model, "retro Pause → speaker paused", coordinator,
                g => g.Transport is TransportState.PausedPlayback or TransportState.Stopped, 8);
        }

        // Skins replace the player's appearance in place. Each bundled skin is installed and the
        // rendered player is screenshot, then the user's own skin is restored so the rest of the run sees the user's appearance.
        string? restore = window.Settings.RetroSkin;
        // Each bundled skin is applied through the setting and pushed with SendSkin, then the page
        // is polled for a changed skin element.
        foreach (var entry in retro.Skins.List())
        {
            window.Settings.RetroSkin = entry.Id;
            // The skin element's text length before the switch is the baseline the wait below
            // compares against.
            int len = await RetroScript<int>("document.getElementById('webamp-skin')?.textContent?.length ?? 0");
            retro.SendSkin();
            // The user's own skin may already be applied, leaving the length unchanged, so it is
            // not waited on.
            if (entry.Id != restore)
                await WaitAsync("skin " + entry.Name, async () =>
                {
                    int now = await RetroScript<int>("document.getElementById('webamp-skin')?.textContent?.length ?? 0");
                    // Passes when the length has changed and is over 1,000 characters.
                    return now != len && now > 1000;
                }, 8);
            await Task.Delay(700);
            // The capture comes from the web view itself, not from RenderTargetBitmap, and is
            // written straight to a PNG file.
            if (o.Screenshot is { } shotBase && retro.Core is { } skinCore)
            {
                var file = shotBase + "-retro-" + entry.Id + ".png";
                using var output = File.Create(file);
                await skinCore.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, output.AsRandomAccessStream());
                Log("screenshot " + file);
            }
        }
        // Restoring the setting and sending it again leaves the user's skin in place before the
        // player closes.
        window.Settings.RetroSkin = restore;
        retro.SendSkin();
        retro.Close();
    }

    private static async Task AlarmsSleepLineIn(MainWindow window, AppModel model, Group room, Options o)
    {
        // Nothing here touches a room that is playing or grouped.
        if (room.IsPlaying() || room.MemberIds.Length > 1)
        {
            Log("SKIP phase6: " + room.DisplayName + " is playing or grouped");
            return;
        }

        var id = room.CoordinatorId;
        model.SelectedCoordinatorId = id;
        var household = model.HouseholdOfCoordinator(id);
        // Without a household or a core the phase returns without recording a failure.
        if (household is null || model.Core is not { } core) return;

        // Reads all of the household's alarms from the core on a thread-pool thread; every check
        // below uses these fresh reads.
        async Task<Alarm[]> alarms() => await Task.Run(() => core.Alarms(household.Id));

        // The alarms that were already there are read before and after, and must not change.
        var existing = await alarms();
        // The pre-existing alarms are kept so they can be compared key by key after the test alarm
        // is gone.
        Log($"alarms before: {existing.Length} ({existing.Count(a => a.Enabled)} enabled)");

        model.SelectRoute(Route.Alarms);

        // The test alarm is created disabled, set for once only, at 03:33 with volume 10.
        var test = AlarmTypes.NewAlarm(id) with
        {
            StartTime = "03:33:00", Enabled = false, Recurrence = new Recurrence.Once(), Volume = 10,
        };
        // SaveAlarmAsync returns the alarm's id, or null on failure; with no id, the edit and
        // delete steps are skipped.
        var alarmId = await model.SaveAlarmAsync(test, household.Id);
        Check(alarmId != null, "create test alarm");
        if (alarmId is not null)
        {
            // The core is the truth: the alarm has to be on the device before the screen shows it.
            Check(await WaitAsync("test alarm listed", async () =>
                (await alarms()).Any(a => a.Id == alarmId && !a.Enabled)), "alarm listed");
            // Requires exactly one more alarm than before; Wait counts its own timeout.
            await Wait("alarms view shows it", () =>
                window.CurrentView is AlarmsView v && v.AlarmCount > 0 && v.AlarmCount == existing.Length + 1, 10);
            await Shot(window, o, "9-alarms");

            // Keeps the new id, so the save edits the same alarm. The check requires the new time
            // and the alarm still disabled.
            var edited = test with
            {
                Id = alarmId, StartTime = "03:34:00",
                Recurrence = new Recurrence.Custom([Weekday.Mon, Weekday.Wed]),
            };
            var editId = await model.SaveAlarmAsync(edited, household.Id);
            Check(editId != null && await WaitAsync("test alarm edited", async () =>
                (await alarms()).Any(a => a.Id == alarmId && a.StartTime == "03:34:00" && !a.Enabled)), "edit alarm");

            // Delete must both report success and see the id gone from the core's list.
            var deleted = await model.DeleteAlarmAsync(alarmId, household.Id);
            Check(deleted && await WaitAsync("test alarm deleted", async () =>
                (await alarms()).All(a => a.Id != alarmId)), "delete alarm");
        }

        // The keys are compared in order, so the remaining alarms must come back in the same order
        // with every field equal.
        var after = (await alarms()).Select(AlarmKey);
        Check(after.SequenceEqual(existing.Select(AlarmKey)), "existing alarms unchanged");

        // Sleep timer on the selected room.
        model.SelectRoute(Route.Rooms);
        // The set is confirmed once the core reports more than 800 s remaining.
        model.SetSleepTimer(15, id);
        Check(await WaitCore(model, "core reads the sleep timer", id,
            g => g.SleepTimerRemainingS is > 800), "sleep timer set");
        await Task.Delay(1200);
        await Shot(window, o, "10-sleep");
        // Passing null cancels the timer; confirmed when the core reports no remaining time.
        model.SetSleepTimer(null, id);
        Check(await WaitCore(model, "sleep timer cancelled", id, g => g.SleepTimerRemainingS is null), "sleep timer cancelled");

        // Line-in: moot on rooms with no input, exercised on the rest.
        var player = model.FindPlayer(id);
        // Line-in runs only on a player whose capabilities report an input. The room is passed as
        // both source and target, then paused; each step is confirmed by the core within 30 s.
        if (player?.Capabilities is { LineIn: true })
        {
            model.PlayLineIn(id, id);
            Check(await WaitCore(model, "line-in playing", id,
                g => g.Source == SourceKind.LineIn && g.Transport == TransportState.Playing, 30), "line-in");
            model.Pause(id);
            Check(await WaitCore(model, "line-in stopped", id,
                g => g.Transport is TransportState.PausedPlayback or TransportState.Stopped, 30), "line-in stopped");
        }
        else Log("SKIP line-in: " + room.DisplayName + " has no line-in");
    }

    /// <summary>Long-running watch: report every change of the room the user would see, and fail on nothing.</summary>
    static async Task Watch(AppModel model, string coordinatorId, int seconds)
    {
        // Selects the room, takes a baseline description, then logs every model change that alters
        // it.
        model.SelectedCoordinatorId = coordinatorId;
        Log($"watching {model.FindGroup(coordinatorId)?.DisplayName} for {seconds} s");
        var last = Describe(model.FindGroup(coordinatorId), model);
        int changes = 0;
        Log("status: " + model.Status.GetType().Name);
        // Runs on every model PropertyChanged, whatever the property. Only changes that alter the
        // description are logged and counted; status changes are logged as they occur.
        System.ComponentModel.PropertyChangedEventHandler onChange = (_, e) =>
        {
            if (e.PropertyName == nameof(AppModel.Status)) Log("status: " + model.Status.GetType().Name);
            var now = Describe(model.FindGroup(coordinatorId), model);
            if (now == last) return;
            changes++;
            Log("change: " + last + " → " + now);
            last = now;
        };
        // The handler is attached only for the watch period and removed after it. The watch
        // records no failures; the change log is its result.
        model.PropertyChanged += onChange;
        await Task.Delay(TimeSpan.FromSeconds(seconds));
        model.PropertyChanged -= onChange;
        Log($"watch done: {changes} changes");
    }

    /// <summary>
    /// One line per group state, for example "Playing vol 30 muted [Kitchen:30,Den:25]". A missing
    /// group prints "-".
    /// </summary>
    static string Describe(Group? g, AppModel model) => g is null
        ? "-"
        : $"{g.Transport} vol {g.GroupVolume}{(g.GroupMuted ? " muted" : "")} [{string.Join(",", model.Members(g).Select(
            p => $"{p.RoomName}:{p.Volume}"))}]";

    /// <summary>
    /// Joins every compared alarm field with "|", so any field change makes the key differ.
    /// </summary>
    static string AlarmKey(Alarm a) =>
        $"{a.Id}|{a.StartTime}|{a.Enabled}|{a.RoomId}|{a.Recurrence}|{a.ProgramUri}|{a.Volume}";

    /// <summary>With the polling banner up, the settings content must start below the banner; checked on the rendered layout.</summary>
    static async Task BannerLayout(MainWindow window)
    {
        // A zero ActualHeight means the banner is collapsed or not laid out.
        Check(await Wait("polling banner shown", () => window.PollingBanner.ActualHeight > 0), "polling banner visible");
        window.OpenSettings();
        // If settings doesn't open, the wait has already counted the failure and the layout check
        // is skipped.
        if (!await Wait("settings shown", () => window.BodyContent is SettingsView, 5)) return;
        var settings = (SettingsView)window.BodyContent;
        await Task.Delay(500);
        // Scrolling the button to the top of the viewport puts it where a banner drawn over the
        // content would hide it.
        settings.RetroButton.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = false, VerticalAlignmentRatio = 0 });
        await Task.Delay(500);
        var surface = window.RootElement;
        // Both rectangles are transformed into root-element coordinates, so their edges compare
        // directly.
        var banner = window.PollingBanner.TransformToVisual(surface).TransformBounds(new Windows.Foundation.Rect(0, 0, window.PollingBanner.ActualWidth, window.PollingBanner.ActualHeight));
        var button = settings.RetroButton.TransformToVisual(surface).TransformBounds(new Windows.Foundation.Rect(0, 0, settings.RetroButton.ActualWidth, settings.RetroButton.ActualHeight));
        Log($"banner {banner}, retro button {button}");
        // Uses App.Options for the screenshot path; this method has no options parameter.
        await Shot(window, App.Options, "1b-banner");
        // 0.5 px of tolerance absorbs layout rounding.
        Check(button.Top >= banner.Bottom - 0.5, "banner doesn't cover the content (Q82)");
        window.CloseSettings();
        await Task.Delay(300);
    }

    /// <summary>Render the window's content (not the native title bar) to a PNG the agent views directly.</summary>
    static async Task Shot(MainWindow window, Options o, string name) => await ShotElement(window.RootElement, o, name);

    /// <summary>
    /// Renders one painted element to a PNG inside the app process.
    /// RenderTargetBitmap results only appear after the next composition pass, hence the delay before rendering.
    /// </summary>
    static async Task ShotElement(UIElement root, Options o, string name)
    {
        var path = o.Screenshot;
        // With no screenshot path, no capture is taken.
        if (path is null) return;
        try
        {
            // The delay gives the composition pass time to run before rendering.
            await Task.Delay(400);
            var bitmap = new Microsoft.UI.Xaml.Media.Imaging.RenderTargetBitmap();
            await bitmap.RenderAsync(root);
            var pixels = await bitmap.GetPixelsAsync();
            var file = path + "-" + name + ".png";
            using var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream();
            var encoder = await Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId, stream);
            // RasterizationScale times 96 gives the PNG's DPI; a 1.5 scale writes 144 DPI.
            double scale = root.XamlRoot.RasterizationScale * 96;
            // RenderTargetBitmap pixels are premultiplied BGRA, so the encoder is told exactly
            // that format at the bitmap's pixel size.
            encoder.SetPixelData(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8, Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied,
                (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, scale, scale, pixels.ToArray());
            await encoder.FlushAsync();
            // The PNG is encoded in memory, rewound, and copied to the file in one write.
            stream.Seek(0);
            var bytes = new byte[stream.Size];
            await stream.ReadAsync(bytes.AsBuffer(), (uint)stream.Size, Windows.Storage.Streams.InputStreamOptions.None);
            await File.WriteAllBytesAsync(file, bytes);
            Log("screenshot " + file);
        }
        catch (Exception e) { Log("screenshot " + name + " failed: " + e.Message); }
    }
}
