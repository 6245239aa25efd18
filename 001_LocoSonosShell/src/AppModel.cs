/*
 * Holds the shell's state for households, rooms, routing, search and library browsing, and turns
 * UI actions into calls on an ILocoCore. Start builds a core on a worker thread. Core events pass
 * through a bridge into Handle, which applies snapshots, status and deltas to the Households array
 * by replacing it with a new array, then reconciles the selection and checks libraries. Writes go
 * through Perform onto a CommandQueue. Many of them first change the local state and pass a revert
 * that puts the old group or player back if the core call throws. A generation counter, bumped by
 * Start and Stop, lets late completions from a replaced core be ignored. Volume changes use
 * per-key throttles and short holds, and grouping commands record expectations that trigger a
 * rescan if they are still unmet after a timeout.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>The shell's authoritative state. All mutation happens on the UI thread.</summary>
public sealed class AppModel : ObservableObject
{
    private Route route;
    /// <summary>
    /// The route to return to when the search text is cleared. SelectRoute and OpenInLibrary
    /// overwrite it before clearing the text, so that clearing lands on the route they chose.
    /// </summary>
    private Route routeBeforeSearch;
    private bool showQueue;
    private LibrarySegment librarySegment;
    private readonly IUiDispatcher ui;
    private readonly CoreFactory coreFactory;
    private readonly TimeProvider clock;
    /// <summary>
    /// Null while no core is running or while one is still being constructed. Reads, Perform and
    /// the art calls all check it and degrade instead of throwing.
    /// </summary>
    private ILocoCore? core;
    /// <summary>
    /// Created fresh by each Start. Stop completes it and drops it, and Perform and PushFocus do
    /// nothing while it is null.
    /// </summary>
    private CommandQueue? commands;
    private Household[] households = [];
    private CoreStatus status = new CoreStatus.Discovering();
    private string searchText = "";
    private IReadOnlyList<BrowseItem> libraryPath = [];
    /// <summary>
    /// Counter per coordinator id, bumped by each QueueChanged delta. A coordinator that has never
    /// changed reads as 0.
    /// </summary>
    private readonly Dictionary<string, int> queueRevisions = new();
    /// <summary>
    /// Keyed as "householdId|objectId", the same key that ContentChanged carries.
    /// </summary>
    private readonly Dictionary<string, int> contentRevisions = new();
    /// <summary>
    /// The last successful library check per household: true when the probe reported a nonzero
    /// total.
    /// </summary>
    private readonly Dictionary<string, bool> libraryAvailable = new();
    /// <summary>
    /// Households whose library check has started or finished. An id is removed when the check
    /// fails or when "A:" content changes, so that the next CheckLibraries asks again.
    /// </summary>
    private readonly HashSet<string> libraryChecks = new();
    /// <summary>
    /// Used by PlayItem when the caller passes no action and the item is not a station.
    /// </summary>
    public PlayAction DefaultPlayAction { get; set; } = PlayAction.ReplaceQueue;

    /// <summary>A coordinator's queue changed; re-load the open view.</summary>
    public event EventHandler<string>? QueueChanged;
    /// <summary>
    /// Raised with the combined "householdId|objectId" key, not with the bare object id.
    /// </summary>
    public event EventHandler<string>? ContentChanged;

    public Route Route
    {
        get => route;
        // Private, so the route only changes through SelectRoute, OpenInLibrary and the SearchText
        // setter.
        private set => SetProperty(ref route, value);
    }

    public bool ShowQueue
    {
        get => showQueue;
        set => SetProperty(ref showQueue, value);
    }

    public LibrarySegment LibrarySegment
    {
        get => librarySegment;
        set
        {
            // A real segment change drops any drilled path back to the segment screen. Setting the
            // same segment again keeps the path.
            if (SetProperty(ref librarySegment, value)) LibraryPath = [];
        }
    }

    /// <summary>Levels drilled past the segment's root; empty = segment screen.</summary>
    public IReadOnlyList<BrowseItem> LibraryPath
    {
        get => libraryPath;
        set => SetProperty(ref libraryPath, value);
    }

    /// <summary>
    /// Typing non-blank text enters Search and remembers where it came from, and clearing it
    /// returns there. For example, on Library, typing "a" stores Library and switches to Search.
    /// Typing "ab" leaves the route alone. Setting "" brings back Library. A whitespace-only value
    /// counts as not typing.
    /// </summary>
    public string SearchText
    {
        get => searchText;
        set
        {
            // Captured before the assignment, because the restore below only fires when the text
            // was non-empty before this change.
            var previous = searchText;
            if (!SetProperty(ref searchText, value)) return;
            var typing = !string.IsNullOrWhiteSpace(value);
            // The route is saved only when entering Search, so a second keystroke does not
            // overwrite the saved route with Search itself.
            if (typing && route != Route.Search)
            {
                routeBeforeSearch = route;
                Route = Route.Search;
            }

            if (!typing && route == Route.Search && previous.Length > 0)
            {
                Route = routeBeforeSearch;
            }
        }
    }

    public void SelectRoute(Route value)
    {
        // When leaving search for another route, the target is stored as the route to return to
        // before the text is cleared. The SearchText setter's restore then goes straight to the
        // target, and the assignment below is a no-op. Selecting Search itself keeps the text.
        if (value != Route.Search && searchText.Length > 0)
        {
            routeBeforeSearch = value;
            SearchText = "";
        }

        Route = value;
    }

    /// <summary>"Show in Library" from search: the browser lives there.</summary>
    public void OpenInLibrary(BrowseItem item)
    {
        // Only the path changes; the current LibrarySegment is kept, so the item is shown as a
        // level drilled into that segment.
        LibraryPath = [item];
        // Set before clearing the text so the setter's restore picks Library. The explicit Route
        // assignment after it still covers the case where the search text was already empty.
        routeBeforeSearch = Route.Library;
        SearchText = "";
        Route = Route.Library;
    }

    public int QueueRevision(string coordinatorId) =>
        queueRevisions.GetValueOrDefault(coordinatorId);

    /// <summary>
    /// Returns 0 when no household can be resolved. Otherwise it looks up the same
    /// "household|object" key that BumpContent writes.
    /// </summary>
    public int ContentRevision(string objectId, string? householdId = null)
    {
        var household = householdId ?? BrowseHouseholdId;
        return household is null
            ? 0
            : contentRevisions.GetValueOrDefault(household + "|" + objectId);
    }

    private void BumpQueue(string coordinatorId)
    {
        queueRevisions[coordinatorId] = QueueRevision(coordinatorId) + 1;
        QueueChanged?.Invoke(this, coordinatorId);
    }

    private void BumpContent(string householdId, string objectId)
    {
        var key = householdId + "|" + objectId;
        contentRevisions[key] = contentRevisions.GetValueOrDefault(key) + 1;
        // A change to "A:" forgets that the household was checked, so the next Handle re-runs
        // CheckLibraries for it. The previous yes/no answer stays visible until the new check
        // completes.
        if (objectId == "A:") libraryChecks.Remove(householdId);
        ContentChanged?.Invoke(this, key);
    }

    // ---- reads ------------------------------------------------------------

    public Task<T> ReadAsync<T>(Func<ILocoCore, T> op)
    {
        // The core is read once, so a Stop during the read cannot swap it mid-call. Without a core
        // the task faults with CoreUnavailableException. The op runs on the thread pool, so it
        // must not touch UI state.
        var c = core;
        return c is null
            ? Task.FromException<T>(new CoreUnavailableException())
            : Task.Run(() => op(c));
    }

    /// <summary>The household the browser reads from: the focused room's home.</summary>
    public string? BrowseHouseholdId =>
        FocusedHousehold?.Id ?? ControllableHouseholds.FirstOrDefault()?.Id;

    public PagedList<BrowseItem> BrowseList(string objectId, string? householdId = null)
    {
        // The household is resolved once, when the list is created. Every page of this list reads
        // from that household even if the focus moves later.
        var hid = householdId ?? BrowseHouseholdId ?? "";
        // The PagedList asks for pages by start and count. These are cast to uint for the core,
        // and the total is cast back to int.
        return new PagedList<BrowseItem>(ui, async (start, count) =>
        {
            var page = await ReadAsync(c =>
                c.Browse(hid, objectId, (uint)start, (uint)count));
            return (page.Items, (int)page.Total);
        });
    }

    public PagedList<QueueItem> QueueList(string coordinatorId) => new(ui, async (start, count) =>
    {
        var page = await ReadAsync(c =>
            c.Queue(coordinatorId, (uint)start, (uint)count));
        return (page.Items, (int)page.Total);
    });

    public async Task<int?> LetterIndexAsync(string objectId, string letter)
    {
        // Returns null both when no household is known and when the read fails; only a failure
        // shows a toast.
        if (BrowseHouseholdId is not { } hid) return null;
        try
        {
            var index = await ReadAsync(c =>
                c.BrowseLetterIndex(hid, objectId, letter));
            return (int)index;
        }
        catch (Exception error)
        {
            ShowError(error);
            return null;
        }
    }

    public Task<SearchResults> SearchLibraryAsync(string term)
    {
        // Without a household the task faults rather than returning empty results, so callers see
        // the same error as a missing core.
        return BrowseHouseholdId is not { } hid
            ? Task.FromException<SearchResults>(new CoreUnavailableException())
            : ReadAsync(c => c.SearchLibrary(hid, term));
    }

    /// <summary>null = the library check hasn't been (successfully) done yet.</summary>
    public bool? FocusedLibraryAvailable =>
        BrowseHouseholdId is { } hid && libraryAvailable.TryGetValue(hid, out var flag)
            ? flag
            : null;

    /// <summary>
    /// Checks once per household whether its library holds anything,
    /// recording the answer as yes/no for <see cref="FocusedLibraryAvailable"/>.
    /// </summary>
    private void CheckLibraries()
    {
        // Only controllable, non-stale households not yet in libraryChecks are probed. ToList runs
        // that filter before the loop starts adding ids.
        if (core is null) return;
        foreach (var h in ControllableHouseholds
            .Where(h => !h.Stale && !libraryChecks.Contains(h.Id)).ToList())
        {
            // The id is marked before the read starts, so the Handle calls that arrive while it is
            // in flight do not start duplicate probes.
            libraryChecks.Add(h.Id);
            var hid = h.Id;
            // The generation is captured so that an answer from a core that Stop or Start has
            // since replaced is dropped.
            var gen = generation;
            // Browses "S:" with a count of 1 only to learn its Total.
            ReadAsync(c => c.Browse(hid, "S:", 0, 1).Total)
                .ContinueWith(t => ui.TryEnqueue(() =>
                {
                    // Completions from before a rebuild must not poison the
                    // new generation's recorded answer.
                    if (gen != generation) return;
                    if (t.IsCompletedSuccessfully)
                    {
                        libraryAvailable[hid] = t.Result != 0;
                        OnPropertyChanged(nameof(FocusedLibraryAvailable));
                    }
                    else
                    {
                        // A failed check leaves no answer and unmarks the household, so the next
                        // Handle retries it.
                        libraryChecks.Remove(hid);
                    }
                }), TaskScheduler.Default);
        }
    }

    // ---- row actions ------------------------------------------------------

    /// <summary>
    /// Plays the item in the focused room: stations always play now, anything
    /// else with the given or the default action. Side effects flow back on
    /// the event stream.
    /// </summary>
    public void PlayItem(BrowseItem item, PlayAction? action = null)
    {
        // Without a focused room, or for a favourite shortcut, the user gets a toast and nothing
        // is sent to the core.
        if (selectedCoordinatorId is not { } id) { Toast = new Toast("Choose a room first"); return; }
        if (BrowseTypes.IsShortcut(item)) { Toast = new Toast("Open this favourite in the Sonos app"); return; }
        // For example, a station with action AddToQueue still plays now. Any other item uses the
        // action passed in, or else DefaultPlayAction.
        var chosen = BrowseTypes.IsStation(item) ? PlayAction.PlayNow : (action ?? DefaultPlayAction);
        Perform(c => c.PlayItem(id, item, chosen));
    }

    public void QueuePlayAt(uint position)
    {
        // With no room selected this is silently ignored, as are the queue calls below.
        if (selectedCoordinatorId is { } id) Perform(c => c.QueuePlayAt(id, position));
    }

    public void QueueRemove(uint position, Action? revert = null)
    {
        if (selectedCoordinatorId is { } id) Perform(revert, c => c.QueueRemove(id, position));
    }

    public void QueueMove(uint from, uint to, Action? revert = null)
    {
        // Moving an item onto its own position sends nothing.
        if (selectedCoordinatorId is { } id && from != to)
        {
            Perform(revert, c => c.QueueMove(id, from, to));
        }
    }

    public void QueueClear(Action? revert = null)
    {
        if (selectedCoordinatorId is { } id) Perform(revert, c => c.QueueClear(id));
    }

    public void QueueSave(string title)
    {
        var t = title.Trim();
        // The title is trimmed before it is sent, and titles that are empty or only whitespace are
        // ignored.
        if (selectedCoordinatorId is { } id && t.Length > 0) Perform(c => c.QueueSave(id, t));
    }

    public void DeletePlaylist(BrowseItem playlist, Action? revert = null)
    {
        // The playlist is deleted from the browse household, the one BrowseList reads by default.
        if (BrowseHouseholdId is not { } hid) return;
        Perform(revert, c => c.DeletePlaylist(hid, playlist.Id));
    }

    // ---- targeting --------------------------------------------------------

    private int generation;
    private Toast? toast;
    private string? selectedCoordinatorId;

    public AppModel(IUiDispatcher ui, CoreFactory? coreFactory = null, TimeProvider? clock = null)
    {
        this.ui = ui;
        // When no factory or clock is passed, LocoCoreMethods.CoreStart and the system clock are
        // used.
        this.coreFactory = coreFactory ?? ((config, listener) => LocoCoreMethods.CoreStart(config, listener));
        this.clock = clock ?? TimeProvider.System;
        // Stamped here and stamped again by each Start.
        DiscoveryStartedAt = this.clock.GetUtcNow();
    }

    public TimeProvider Clock => clock;

    public Household[] Households
    {
        get => households;
        private set => SetProperty(ref households, value);
    }

    public CoreStatus Status
    {
        get => status;
        private set => SetProperty(ref status, value);
    }

    public DateTimeOffset DiscoveryStartedAt { get; private set; }

    public Toast? Toast
    {
        get => toast;
        set => SetProperty(ref toast, value);
    }

    /// <summary>
    /// The focused room's coordinator: every outgoing play lands here. Live
    /// events keep it valid via ReconcileSelection; a change is pushed to the core.
    /// </summary>
    public string? SelectedCoordinatorId
    {
        get => selectedCoordinatorId;
        set
        {
            // The core hears about the focus only when the value actually changes.
            if (SetProperty(ref selectedCoordinatorId, value)) PushFocus();
        }
    }

    public ILocoCore? Core => core;

    // ---- lifecycle --------------------------------------------------------

    /// <summary>
    /// Whether the core reported a network error because access to the local
    /// network was denied.
    /// </summary>
    public bool LocalNetworkDenied =>
        status is CoreStatus.NetworkError { LocalNetworkDenied: true };

    /// <summary>
    /// Spins up a core for the given configuration, tearing down any
    /// previous one first. The constructor blocks, so it runs on a worker
    /// and the result travels back through the dispatcher; a core whose
    /// start was superseded while constructing is shut down.
    /// </summary>
    public void Start(CoreConfig config)
    {
        // Stop bumps the generation and the pre-increment bumps it again, so this run gets a
        // number of its own. For example, generation 4 becomes 5 in Stop, and this run is 6.
        Stop();
        var gen = ++generation;
        DiscoveryStartedAt = clock.GetUtcNow();
        Status = new CoreStatus.Discovering();
        // Events from the listener of any earlier run fail the generation test and are dropped.
        var bridge = new CoreBridge(ui, e =>
        {
            if (gen == generation) Handle(e);
        });
        commands = new CommandQueue();
        // The factory blocks, so it runs on the thread pool. Its continuation returns to the UI
        // thread through the dispatcher.
        _ = Task.Run(() => coreFactory(config, bridge))
            .ContinueWith(t => ui.TryEnqueue(() =>
            {
                // On a fault the core stays null. The error is shown only if this run is still the
                // current one.
                if (t.IsFaulted)
                {
                    // Superseded runs never learn what this reported.
                    if (gen == generation) ShowError(t.Exception!.GetBaseException());
                    return;
                }

                // A Stop or Start happened while the core was being built, so the finished core is
                // shut down and never assigned.
                if (gen != generation)
                {
                    // Stopped while the runtime was constructing: shut it
                    // down off the UI thread.
                    _ = Task.Run(() => ShutDown(t.Result));
                }
                else
                {
                    // The focus is pushed right after the core is assigned, so the new core learns
                    // the current selection.
                    core = t.Result;
                    PushFocus();
                }
            }), TaskScheduler.Default);
    }

    public Task Stop()
    {
        // Bumping the generation makes pending continuations, grouping timers, failed-command
        // reverts and bridge events from this run ignore themselves.
        generation++;
        commands?.Complete();
        commands = null;
        var old = core;
        core = null;
        Households = [];
        expectations.Clear();
        libraryChecks.Clear();
        // The PendingPlayers notification is raised only when there was something to clear.
        if (pending.Count > 0)
        {
            pending.Clear();
            OnPropertyChanged(nameof(PendingPlayers));
        }

        // Shutdown runs on a worker. The returned task lets a caller wait for it; with no core the
        // task is already complete.
        return old is null ? Task.CompletedTask : Task.Run(() => ShutDown(old));
    }

    private static void ShutDown(ILocoCore c)
    {
        // An exception from Shutdown is swallowed so that Dispose still runs.
        try { c.Shutdown(); } catch { }
        (c as IDisposable)?.Dispose();
    }

    public void Rescan()
    {
        // Rescan is sent without waiting, and does nothing while no core is alive.
        if (core is { } c) _ = Task.Run(c.Rescan);
    }

    /// <summary>
    /// The machine's network changed (Wi-Fi roam, DHCP refresh); tell the
    /// core. No-op while no core is alive.
    /// </summary>
    public void NetworkChanged()
    {
        if (core is { } c) _ = Task.Run(c.NetworkChanged);
    }

    // ---- events -----------------------------------------------------------

    internal void Handle(CoreEvent e)
    {
        // Snapshot, Status and Delta are handled and other event types fall through. Selection is
        // reconciled and libraries are checked after every event, whatever its type.
        switch (e)
        {
            case CoreEvent.Snapshot s:
                // A snapshot replaces every household at once and is sorted. Volume holds are not
                // applied on this path.
                Households = Sorted(s.Households);
                break;
            case CoreEvent.Status s:
                Status = s.Value;
                break;
            case CoreEvent.Delta d:
                Apply(d.Value);
                break;
        }

        ReconcileSelection();
        CheckLibraries();
    }

    private static Household[] Sorted(IEnumerable<Household> list) =>
        [.. list.OrderBy(h => CoreTypes.IsControllable(h) ? 0 : 1).ThenByDescending(h => h.Players.Length)];

    private static T[] Replace<T>(T[] array, int index, T value)
    {
        // Changes are made on a copy, so older arrays stay untouched and SetProperty sees a new
        // reference and raises a change notification.
        var copy = (T[])array.Clone();
        copy[index] = value;
        return copy;
    }

    /// <summary>
    /// Hold suppression: while a hold is active for the key, an incoming
    /// delta cannot overwrite the number the user settled on (the core's
    /// write-ack echo is an ordinary delta).
    /// </summary>
    private bool HoldActive(string key) =>
        volumeHolds.TryGetValue(key, out var until) && until > clock.GetUtcNow();

    private void Apply(StateDelta delta)
    {
        switch (delta)
        {
            case StateDelta.HouseholdUpdated u:
                // While a group's hold is active, its incoming GroupVolume is replaced by the
                // local one. This path keeps only the volume, not the mute state.
                var groups = u.Household.Groups.Select(g =>
                {
                    if (!HoldActive("g:" + g.CoordinatorId)) return g;
                    return FindGroup(g.CoordinatorId) is { } held ? g with { GroupVolume = held.GroupVolume } : g;
                }).ToArray();
                var household = u.Household with { Groups = groups };
                // A new household is appended and the list re-sorted. An existing one is replaced
                // in place, keeping its position.
                var existing = Array.FindIndex(households, h => h.Id == household.Id);
                Households = existing < 0
                    ? Sorted([.. households, household])
                    : Replace(households, existing, household);
                // Expectations are checked only against the household that just arrived.
                ResolveExpectations(household);
                break;
            case StateDelta.HouseholdRemoved r:
                Households = [.. households.Where(h => h.Id != r.HouseholdId)];
                break;
            case StateDelta.GroupUpdated g:
                var hi = Array.FindIndex(households, h => h.Id == g.HouseholdId);
                // A group for an unknown household is ignored.
                if (hi < 0) break;
                var owner = households[hi];
                var group = g.Group;
                if (HoldActive("g:" + group.CoordinatorId)
                    && CoreTypes.FindGroup(owner, group.CoordinatorId) is { } heldGroup)
                {
                    // Under a hold, both the local volume and the local mute state win over the
                    // incoming values.
                    group = group with { GroupVolume = heldGroup.GroupVolume, GroupMuted = heldGroup.GroupMuted };
                }

                // A group that is not known yet is appended to the end of its household's group
                // list.
                var gi = Array.FindIndex(owner.Groups, x => x.CoordinatorId == group.CoordinatorId);
                Households = Replace(households, hi, owner with
                {
                    Groups = gi < 0 ? [.. owner.Groups, group] : Replace(owner.Groups, gi, group)
                });
                break;
            case StateDelta.PlayerUpdated p:
                var phi = Array.FindIndex(households, h => h.Id == p.HouseholdId);
                if (phi < 0) break;
                var home = households[phi];
                var pi = Array.FindIndex(home.Players, x => x.Id == p.Player.Id);
                // An update for a player the household does not already list is dropped.
                if (pi < 0) break;
                var player = p.Player;
                if (HoldActive("p:" + player.Id))
                {
                    // A player hold keeps both its local volume and its local mute state.
                    player = player with { Volume = home.Players[pi].Volume, Muted = home.Players[pi].Muted };
                }

                Households = Replace(households, phi, home with
                {
                    Players = Replace(home.Players, pi, player)
                });
                break;
            case StateDelta.QueueChanged q:
                // Queue, content and alarm deltas leave Households alone. They only bump their
                // counters and raise their events.
                BumpQueue(q.CoordinatorId);
                break;
            case StateDelta.ContentChanged c:
                BumpContent(c.HouseholdId, c.ObjectId);
                break;
            case StateDelta.AlarmsChanged a:
                BumpAlarms(a.HouseholdId);
                break;
        }
    }

    // ---- selection --------------------------------------------------------

    private string[] lastSelectedMembers = [];

    /// <summary>
    /// The selection falls back in three steps. First, the current coordinator is kept if its group
    /// still exists. Next, the group now containing the old coordinator or a remembered member is
    /// chosen. Last, the first group of any controllable household is used, or null if there is
    /// none. For example, if A was selected and then joined B's group, B becomes the selection.
    /// </summary>
    private void ReconcileSelection()
    {
        if (selectedCoordinatorId is { } current && FindGroup(current) is { } still)
        {
            // The members are remembered while the group is valid, so the selection can follow
            // them after the coordinator disappears.
            lastSelectedMembers = still.MemberIds;
            return;
        }

        // The old coordinator is tried before the remembered members.
        foreach (var id in (selectedCoordinatorId is { } familiar ? new[] { familiar } : [])
            .Concat(lastSelectedMembers))
        {
            if (GroupContaining(id) is { } group)
            {
                SelectedCoordinatorId = group.CoordinatorId;
                lastSelectedMembers = group.MemberIds;
                return;
            }
        }

        // This fallback also covers the case where nothing was selected before.
        var first = ControllableHouseholds.SelectMany(h => h.Groups).FirstOrDefault();
        SelectedCoordinatorId = first?.CoordinatorId;
        lastSelectedMembers = first?.MemberIds ?? [];
    }

    private void PushFocus()
    {
        // The id and core are captured now, so the queued call sends the focus as it was when the
        // change happened.
        string? id = selectedCoordinatorId;
        ILocoCore? c = core;
        if (c is not null)
        {
            // SetFocus failures are swallowed; nothing is sent while there is no core or queue.
            commands?.Enqueue(() => Try(() => c.SetFocus(id)));
        }
    }

    private static void Try(Action action) { try { action(); } catch { } }

    // ---- projections ------------------------------------------------------

    public IEnumerable<Household> ControllableHouseholds =>
        households.Where(CoreTypes.IsControllable);

    public IEnumerable<Household> UnsupportedHouseholds =>
        households.Where(h => !CoreTypes.IsControllable(h));

    public bool HasRooms => ControllableHouseholds.Any(h => h.Groups.Length > 0);

    public Household? HouseholdOfCoordinator(string id) =>
        households.FirstOrDefault(h => CoreTypes.FindGroup(h, id) is not null);

    public Household? HouseholdOfPlayer(string id) =>
        households.FirstOrDefault(h => CoreTypes.FindPlayer(h, id) is not null);

    /// <summary>
    /// Searches every household, controllable or not, and returns the first match.
    /// </summary>
    public Group? FindGroup(string coordinatorId) =>
        Households.Select(h => CoreTypes.FindGroup(h, coordinatorId)).FirstOrDefault(g => g is not null);

    public Group? GroupContaining(string playerId) =>
        Households.Select(h => CoreTypes.GroupContaining(h, playerId)).FirstOrDefault(g => g is not null);

    public Player? FindPlayer(string id) =>
        Households.Select(h => CoreTypes.FindPlayer(h, id)).FirstOrDefault(p => p is not null);

    public Group? FocusedGroup =>
        selectedCoordinatorId is { } id ? FindGroup(id) : null;

    public Household? FocusedHousehold =>
        selectedCoordinatorId is { } id ? HouseholdOfCoordinator(id) : null;

    /// <summary>
    /// Keeps the member order and skips ids that no known player matches.
    /// </summary>
    public IReadOnlyList<Player> Members(Group group) =>
        group.MemberIds.Select(FindPlayer).OfType<Player>().ToList();

    /// <summary>
    /// Lists groups in household order, then group order. Select uses indexes into this list.
    /// </summary>
    public IReadOnlyList<Group> OrderedGroups =>
        ControllableHouseholds.SelectMany(h => h.Groups).ToList();

    public void Select(int index)
    {
        var groups = OrderedGroups;
        // An index out of range is ignored.
        if (index >= 0 && index < groups.Count) SelectedCoordinatorId = groups[index].CoordinatorId;
    }

    // ---- commands ---------------------------------------------------------

    public void Perform(Action? revert, Action<ILocoCore> op)
    {
        // With no core or queue the command is dropped silently, and its revert is not called.
        if (core is not { } c || commands is not { } queue) return;
        var gen = generation;
        // The op runs from the command queue off the UI thread. A failure hops back to the UI
        // thread, where the revert and the toast run only if the generation has not moved on.
        queue.Enqueue(() =>
        {
            try
            {
                op(c);
            }
            catch (Exception e)
            {
                ui.TryEnqueue(() =>
                {
                    if (gen != generation) return;
                    revert?.Invoke();
                    ShowError(e);
                });
            }
        });
    }

    public void Perform(Action<ILocoCore> op) => Perform(null, op);

    public void ShowError(Exception error) => Toast = new Toast(CoreTypes.UserMessage(error));

    // ---- optimistic mutation helpers --------------------------------------

    internal Group? MutateGroup(string coordinatorId, Func<Group, Group> change)
    {
        // Changes the first group found for the coordinator and returns its previous value for
        // Restore. It returns null, and changes nothing, when no group matches.
        for (var hi = 0; hi < households.Length; hi++)
        {
            var household = households[hi];
            if (Array.FindIndex(household.Groups, g => g.CoordinatorId == coordinatorId) is var gi && gi >= 0)
            {
                var old = household.Groups[gi];
                Households = Replace(households, hi, household with
                {
                    Groups = Replace(household.Groups, gi, change(old))
                });
                return old;
            }
        }

        return null;
    }

    private Player? MutatePlayer(string id, Func<Player, Player> change)
    {
        for (var hi = 0; hi < households.Length; hi++)
        {
            var household = households[hi];
            if (Array.FindIndex(household.Players, p => p.Id == id) is var pi && pi >= 0)
            {
                var old = household.Players[pi];
                Households = Replace(households, hi, household with
                {
                    Players = Replace(household.Players, pi, change(old))
                });
                return old;
            }
        }

        return null;
    }

    internal void Restore(Group? old)
    {
        // Writes the whole saved group back, replacing any state that arrived for that group since
        // the change.
        if (old is not null) MutateGroup(old.CoordinatorId, _ => old);
    }

    // ---- transport --------------------------------------------------------

    public void TogglePlayPause(string? coordinatorId = null)
    {
        var id = coordinatorId ?? selectedCoordinatorId;
        if (id is null || FindGroup(id) is not { } group) return;
        // The target is derived from the current transport, so the local state flips straight
        // away.
        var target = CoreTypes.IsPlaying(group) ? TransportState.PausedPlayback : TransportState.Playing;
        var now = CoreTypes.NowMs(clock);
        // The position is frozen at the value displayed now and stamped with now, so the progress
        // display continues from the same spot.
        var old = MutateGroup(id, x => x with
        {
            PositionMs = CoreTypes.DisplayedPositionMs(x, now),
            PositionSampledAtMs = now,
            Transport = target
        });
        Perform(() => Restore(old), c => c.TogglePlayPause(id));
    }

    public void Play(string? coordinatorId = null)
    {
        var id = coordinatorId ?? selectedCoordinatorId;
        if (id is null) return;
        // If the group is unknown, old is null and the command is still sent; a failure then
        // restores nothing.
        var old = MutateGroup(id, x => x with { Transport = TransportState.Playing });
        Perform(() => Restore(old), c => c.Play(id));
    }

    public void Pause(string? coordinatorId = null)
    {
        var id = coordinatorId ?? selectedCoordinatorId;
        if (id is null) return;
        var old = MutateGroup(id, x => x with { Transport = TransportState.PausedPlayback });
        Perform(() => Restore(old), c => c.Pause(id));
    }

    public void Next()
    {
        // Next and Previous make no local change and rely on the core's deltas.
        if (selectedCoordinatorId is { } id) Perform(c => c.Next(id));
    }

    public void Previous()
    {
        if (selectedCoordinatorId is { } id) Perform(c => c.Previous(id));
    }

    public void Seek(ulong positionMs)
    {
        var id = selectedCoordinatorId;
        if (id is null) return;
        var now = CoreTypes.NowMs(clock);
        // Sets the local position and stamps it now, so the display moves from the new spot before
        // the core confirms.
        var old = MutateGroup(id, x => x with
        {
            PositionMs = positionMs,
            PositionSampledAtMs = now
        });
        Perform(() => Restore(old), c => c.Seek(id, positionMs));
    }

    public void SetShuffle(bool on)
    {
        // Changes the shuffle flag and keeps the current repeat mode.
        if (selectedCoordinatorId is { } id && FocusedGroup is { } group)
            SetPlayMode(group.PlayMode with { Shuffle = on }, id);
    }

    public void CycleRepeat()
    {
        if (selectedCoordinatorId is { } id && FocusedGroup is { } group)
            SetPlayMode(CoreTypes.CyclingRepeat(group.PlayMode), id);
    }

    public void SetPlayMode(bool shuffle, RepeatMode repeat)
    {
        if (selectedCoordinatorId is { } id && FocusedGroup is { } group)
            SetPlayMode(group.PlayMode with { Shuffle = shuffle, Repeat = repeat }, id);
    }

    private void SetPlayMode(PlayMode mode, string id)
    {
        // The three play-mode entry points all end here, with one local change and one command
        // that can be reverted.
        var old = MutateGroup(id, x => x with { PlayMode = mode });
        Perform(() => Restore(old), c => c.SetPlayMode(id, mode));
    }

    public void SetCrossfade(bool on)
    {
        var id = selectedCoordinatorId;
        if (id is null) return;
        var old = MutateGroup(id, x => x with { Crossfade = on });
        Perform(() => Restore(old), c => c.SetCrossfade(id, on));
    }

    // ---- volume -----------------------------------------------------------

    public int VolumeStep { get; set; } = 3;

    /// <summary>
    /// Maps "g:" plus a coordinator id, or "p:" plus a player id, to the time until which incoming
    /// deltas cannot overwrite the local volume.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> volumeHolds = new();
    /// <summary>
    /// One throttle per key, created on first use and kept, each with a 100 ms interval.
    /// </summary>
    private readonly Dictionary<string, Throttle> throttles = new();

    private Throttle ThrottleFor(string key)
    {
        if (!throttles.TryGetValue(key, out var throttle))
            throttles[key] = throttle = new Throttle(ui, TimeSpan.FromMilliseconds(100), clock);
        return throttle;
    }

    /// <summary>
    /// Each call extends the hold to 800 ms from now.
    /// </summary>
    private void Hold(string key) => volumeHolds[key] = clock.GetUtcNow().AddMilliseconds(800);

    /// <summary>
    /// Rounds, then clamps to 0..100. Math.Round rounds half to even, so 50.5 gives 50 and 51.5
    /// gives 52. A value of -3 gives 0 and 140 gives 100.
    /// </summary>
    private static byte ClampVolume(double value) =>
        (byte)Math.Clamp(Math.Round(value), 0, 100);

    public void SetGroupVolume(double value, string? coordinatorId = null)
    {
        var id = coordinatorId ?? selectedCoordinatorId;
        if (id is null || FindGroup(id) is not { } group) return;
        var volume = ClampVolume(value);
        // The comparison uses the rounded value, so small slider moves that round to the current
        // volume send nothing.
        if (volume == group.GroupVolume) return;
        // The hold is set before the local change and renewed inside the throttled send, so the
        // core's echo after the write still finds the hold active.
        Hold("g:" + id);
        MutateGroup(id, x => x with { GroupVolume = volume });
        // No revert is passed, so a failed volume write leaves the local value in place and only
        // shows a toast.
        ThrottleFor("g:" + id).Call(() =>
        {
            Hold("g:" + id);
            Perform(c => c.SetGroupVolume(id, volume));
        });
    }

    public void AdjustVolume(bool up)
    {
        var id = selectedCoordinatorId;
        if (id is null || FindGroup(id) is not { } group) return;
        // The step is clamped to 1..10 before the cast, so it fits in an sbyte.
        var step = (sbyte)Math.Clamp(VolumeStep, 1, 10);
        var delta = up ? step : (sbyte)-step;
        // The local target is clamped, but the core gets a relative step. For example, at 98 with
        // a step of 3, the slider shows 100 and the core is sent +3.
        var target = (byte)Math.Clamp(group.GroupVolume + delta, 0, 100);
        var old = MutateGroup(id, x => x with { GroupVolume = target });
        // No hold is set here, so the next incoming delta replaces the local value.
        Perform(() => Restore(old), c => c.AdjustGroupVolume(id, delta));
    }

    public void ToggleGroupMute(string? coordinatorId = null)
    {
        var id = coordinatorId ?? selectedCoordinatorId;
        if (id is null || FindGroup(id) is not { } group) return;
        // The new mute state is the opposite of the group's current one.
        var muted = !group.GroupMuted;
        var old = MutateGroup(id, x => x with { GroupMuted = muted });
        Perform(() => Restore(old), c => c.SetGroupMute(id, muted));
    }

    public void SetPlayerVolume(string playerId, double value)
    {
        var volume = ClampVolume(value);
        // An unknown player, or a value that rounds to the current volume, sends nothing.
        if (FindPlayer(playerId) is not { } player || player.Volume == volume) return;
        Hold("p:" + playerId);
        MutatePlayer(playerId, x => x with { Volume = volume });
        ThrottleFor("p:" + playerId).Call(() =>
        {
            Hold("p:" + playerId);
            Perform(c => c.SetPlayerVolume(playerId, volume));
        });
    }

    public void TogglePlayerMute(string playerId)
    {
        if (FindPlayer(playerId) is not { } player) return;
        var muted = !player.Muted;
        var old = MutatePlayer(playerId, x => x with { Muted = muted });
        // Unlike the group actions, this revert writes back the saved player record directly.
        Perform(() => { if (old is not null) MutatePlayer(playerId, _ => old); },
            c => c.SetPlayerMute(playerId, muted));
    }

    // ---- membership -------------------------------------------------------

    /// <summary>
    /// Every grouping command records the coordinator each moved player is
    /// expected to end up with. An applied household settles the
    /// expectations it satisfies; one still unmet after GroupingTimeout
    /// triggers a rescan.
    /// </summary>
    private readonly Dictionary<string, string> expectations = new();
    /// <summary>
    /// Player ids that have an outstanding grouping expectation, exposed as PendingPlayers.
    /// </summary>
    private readonly HashSet<string> pending = new();

    public IReadOnlyCollection<string> PendingPlayers => pending;

    /// <summary>
    /// How long an expectation may stay unmet before a rescan; it can be set at construction.
    /// </summary>
    public TimeSpan GroupingTimeout { get; init; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// A new expectation for the same player replaces the old one. Each call starts its own timer,
    /// and a timer acts only if the expectation still names its coordinator, so timers for replaced
    /// expectations do nothing.
    /// </summary>
    private void Expect(string playerId, string coordinatorId)
    {
        expectations[playerId] = coordinatorId;
        if (pending.Add(playerId)) OnPropertyChanged(nameof(PendingPlayers));
        var gen = generation;
        _ = Task.Delay(GroupingTimeout, clock).ContinueWith(_ => ui.TryEnqueue(() =>
        {
            if (gen != generation) return;
            if (!expectations.TryGetValue(playerId, out var current) || current != coordinatorId)
            {
                return;
            }

            // On timeout the player stops being pending, a toast explains why, and a rescan asks
            // the core for fresh state.
            ClearExpectation(playerId);
            Toast = new Toast("Grouping didn't take effect. Refreshing…");
            Rescan();
        }), TaskScheduler.Default);
    }

    private void ClearExpectation(string playerId)
    {
        expectations.Remove(playerId);
        if (pending.Remove(playerId)) OnPropertyChanged(nameof(PendingPlayers));
    }

    /// <summary>An applied household settles every expectation it satisfies.</summary>
    private void ResolveExpectations(Household household)
    {
        // Iterates a copy because ClearExpectation removes entries. A player missing from this
        // household yields null, which never matches, so its expectation is left alone.
        foreach (var (playerId, coordinatorId) in expectations.ToList())
        {
            var actual = CoreTypes.GroupContaining(household, playerId)?.CoordinatorId;
            if (actual == coordinatorId) ClearExpectation(playerId);
        }
    }

    public void Join(string playerId, string coordinatorId)
    {
        // Joining a player to itself, or to the group it is already in, sends nothing.
        if (playerId == coordinatorId) return;
        if (GroupContaining(playerId)?.CoordinatorId == coordinatorId) return;
        Expect(playerId, coordinatorId);
        Perform(() => ClearExpectation(playerId), c => c.Join(playerId, coordinatorId));
    }

    public void Leave(string playerId)
    {
        // Only a player in a group of two or more can leave; it is then expected to coordinate its
        // own group.
        if (GroupContaining(playerId) is not { MemberIds.Length: > 1 }) return;
        Expect(playerId, playerId);
        Perform(() => ClearExpectation(playerId), c => c.Leave(playerId));
    }

    public void SetMembers(string coordinatorId, IEnumerable<string> members)
    {
        if (FindGroup(coordinatorId) is not { } group) return;
        // The coordinator is always kept in the wanted set, even if the caller left it out.
        var wanted = new HashSet<string>(members) { coordinatorId };
        var current = new HashSet<string>(group.MemberIds);
        // Removed players are expected to become their own coordinators; added players are
        // expected under this coordinator.
        foreach (var id in current.Except(wanted)) Expect(id, id);
        foreach (var id in wanted.Except(current)) Expect(id, coordinatorId);
        // The coordinator goes first, then the rest in ordinal order. For example, coordinator "C"
        // with members "B" and "A" gives ["C", "A", "B"].
        string[] ordered =
            [coordinatorId, .. wanted.Where(p => p != coordinatorId).Order(StringComparer.Ordinal)];
        // Players whose membership changes in either direction; on failure their expectations are
        // cleared.
        var changed = current.Union(wanted).Where(p => current.Contains(p) != wanted.Contains(p)).ToList();
        Perform(() => { foreach (var p in changed) ClearExpectation(p); },
            c => c.SetGroupMembers(coordinatorId, ordered));
    }

    /// <summary>
    /// Keeps only the coordinator, which sends every other member off on its own.
    /// </summary>
    public void Ungroup(string coordinatorId) => SetMembers(coordinatorId, [coordinatorId]);

    // ---- art --------------------------------------------------------------

    public Task<byte[]?> FetchArtAsync(string artKey, uint maxPx)
    {
        // Returns null when there is no core or when the fetch throws.
        if (core is not { } c) return Task.FromResult<byte[]?>(null);
        return Task.Run<byte[]?>(() =>
        {
            try { return c.FetchArt(artKey, maxPx); }
            catch { return null; }
        });
    }

    public void SetInternetArt(bool enabled)
    {
        if (core is { } c) _ = Task.Run(() => c.SetInternetArt(enabled));
    }

    public void ClearArtCache()
    {
        if (core is { } c) _ = Task.Run(c.ClearArtCache);
    }

    public Task<ulong> ArtCacheBytesAsync()
    {
        if (core is not { } c) return Task.FromResult(0UL);
        // Reports 0 both when there is no core and when the read fails.
        return Task.Run(() => Safe(() => c.ArtCacheBytes()));
    }

    private static ulong Safe(Func<ulong> f)
    {
        try { return f(); } catch { return 0; }
    }

    // ---- alarms -----------------------------------------------------------

    public event EventHandler<string>? AlarmsChanged;
    private readonly Dictionary<string, int> alarmsRevisions = new();
    /// <summary>
    /// Households whose alarms never changed read as 0.
    /// </summary>
    public int AlarmsRevision(string householdId) => alarmsRevisions.GetValueOrDefault(householdId);

    private void BumpAlarms(string householdId)
    {
        alarmsRevisions[householdId] = AlarmsRevision(householdId) + 1;
        AlarmsChanged?.Invoke(this, householdId);
    }

    /// <summary>
    /// Errors are not caught here; the caller receives the faulted task.
    /// </summary>
    public Task<Alarm[]> LoadAlarmsAsync(string householdId) =>
        ReadAsync(c => c.Alarms(householdId));

    public async Task<string?> SaveAlarmAsync(Alarm alarm, string householdId)
    {
        try
        {
            // On failure this shows a toast and returns null in place of the core's returned
            // string.
            return await ReadAsync(c => c.AlarmUpsert(householdId, alarm));
        }
        catch (Exception e)
        {
            ShowError(e);
            return null;
        }
    }

    public async Task<bool> DeleteAlarmAsync(string alarmId, string householdId)
    {
        try
        {
            // The lambda returns true only so the void call fits ReadAsync's Func signature.
            await ReadAsync(c => { c.AlarmDelete(householdId, alarmId); return true; });
            return true;
        }
        catch (Exception e)
        {
            ShowError(e);
            return false;
        }
    }

    // ---- sleep timer ------------------------------------------------------

    /// <summary>The speaker's own idea of now; null when it can't be read.</summary>
    public async Task<SpeakerClock?> SpeakerClockAsync(string householdId)
    {
        try
        {
            // Any failure, including a missing core, becomes null with no toast.
            return await ReadAsync(c => c.SpeakerClock(householdId));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Stamps the displayed remainder and its sample time now (the same
    /// stamping contract as positionMs/positionSampledAtMs). null cancels
    /// the timer.
    /// </summary>
    public void SetSleepTimer(uint? minutes, string? coordinatorId = null)
    {
        // Minutes become seconds for the local remainder; for example, 30 gives 1800. Passing null
        // clears it locally and cancels the timer on the core.
        var id = coordinatorId ?? SelectedCoordinatorId;
        if (id is null) return;
        var now = CoreTypes.NowMs(Clock);
        var old = MutateGroup(id, g => g with
        {
            SleepTimerRemainingS = minutes is { } m ? m * 60 : null,
            SleepTimerSampledAtMs = now
        });
        Perform(() => Restore(old), c => c.SetSleepTimer(id, minutes));
    }

    public IReadOnlyList<Player> LineInSources(Group group)
    {
        // Draws line-in sources from every room in the group's household, not only from the
        // group's members.
        if (HouseholdOfCoordinator(group.CoordinatorId) is not { } household)
        {
            return [];
        }

        return [.. CoreTypes.Rooms(household).Where(p => p.Capabilities.LineIn)];
    }

    /// <summary>
    /// Unlike line-in, only members of the group itself are offered as TV sources.
    /// </summary>
    public IReadOnlyList<Player> TvPlayers(Group group) =>
        [.. Members(group).Where(p => p.Capabilities.TvInput)];

    public void PlayLineIn(string sourcePlayerId, string? coordinatorId = null)
    {
        var id = coordinatorId ?? SelectedCoordinatorId;
        if (id is null) return;
        // Line-in and TV playback change no local state first, so the display waits for the core's
        // deltas.
        Perform(c => c.PlayLineIn(id, sourcePlayerId));
    }

    public void PlayTv(string playerId, string? coordinatorId = null)
    {
        var id = coordinatorId ?? SelectedCoordinatorId;
        if (id is null) return;
        Perform(c => c.PlayTv(id, playerId));
    }
}
