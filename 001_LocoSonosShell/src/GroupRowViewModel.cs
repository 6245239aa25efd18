/*
 * Keeps one group row's displayed state in step with the model. Update reads the household and
 * group and writes each property through SetProperty, so bindings hear only of values that
 * changed. It then derives the subtitle and hands the member list to
 * MemberRowViewModel.SyncMembers. The row keeps the AppModel to read the pending players and the
 * selected coordinator, and its coordinator id is fixed at construction.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>
/// One room-group row, keyed by the group's coordinator.
/// </summary>
public sealed class GroupRowViewModel : ObservableObject
{
    /// <summary>
    /// Strings start empty so bindings read non-null text before the first Update. Members is
    /// created once here and afterwards changed in place, never replaced.
    /// </summary>
    public GroupRowViewModel(AppModel model, string coordinatorId)
    {
        this.model = model;
        this.coordinatorId = coordinatorId;
        householdId = "";
        displayName = "";
        subtitle = "";
        Members = new ObservableCollection<MemberRowViewModel>();
    }

    private readonly AppModel model;
    private readonly string coordinatorId;

    /// <summary>The durable model coordinator this row corresponds to.</summary>
    public string CoordinatorId => coordinatorId;

    private string householdId;
    private string displayName;
    private string subtitle;
    private bool isPlaying;
    private bool muted;
    private bool offline;
    private bool pending;
    private bool focusMark;
    private byte volume;
    private string? artKey;
    private SourceKind source;
    private int memberCount;

    public string HouseholdId { get => householdId; private set => SetProperty(ref householdId, value); }
    public string DisplayName { get => displayName; private set => SetProperty(ref displayName, value); }
    public string Subtitle { get => subtitle; private set => SetProperty(ref subtitle, value); }
    public bool IsPlaying { get => isPlaying; private set => SetProperty(ref isPlaying, value); }
    public bool Muted { get => muted; private set => SetProperty(ref muted, value); }
    public bool Offline { get => offline; private set => SetProperty(ref offline, value); }
    public bool Pending { get => pending; private set => SetProperty(ref pending, value); }
    public byte Volume { get => volume; private set => SetProperty(ref volume, value); }
    public string? ArtKey { get => artKey; private set => SetProperty(ref artKey, value); }
    public SourceKind Source { get => source; private set => SetProperty(ref source, value); }
    public int MemberCount { get => memberCount; private set => SetProperty(ref memberCount, value); }

    public bool FocusMark { get => focusMark; private set => SetProperty(ref focusMark, value); }

    /// <summary>The rooms in the group, coordinator included.</summary>
    public ObservableCollection<MemberRowViewModel> Members { get; }

    /// <summary>
    /// Computed from the backing fields on each read. Offline outranks playing, so an offline group
    /// reads e.g. "Kitchen, offline, volume 30" whatever its play state.
    /// </summary>
    public string AccessibleName =>
        $"{displayName}, {(offline ? "offline" : isPlaying ? "playing" : "not playing")}, volume {volume}";

    /// <summary>The transport glyph's name, for its automation peer.</summary>
    public string PlayStateGlyphName => isPlaying ? "playing" : "paused";

    /// <summary>Brings the row and its member rows in step with the group.</summary>
    public void Update(Household household, Group group)
    {
        // True when the lookup finds no player for the coordinator, or finds one whose Online is
        // false. This one value feeds both Offline and the subtitle.
        var offline = CoreTypes.FindPlayer(household, group.CoordinatorId) is not { Online: true };
        HouseholdId = household.Id;
        DisplayName = group.DisplayName;
        IsPlaying = CoreTypes.IsPlaying(group);
        Muted = group.GroupMuted;
        Offline = offline;
        // The row is pending if any member id is in the model's pending set, e.g. members [A, B]
        // with B pending gives true.
        Pending = group.MemberIds.Any(model.PendingPlayers.Contains);
        Volume = group.GroupVolume;
        ArtKey = group.NowPlaying?.ArtKey;
        Source = group.Source;
        MemberCount = group.MemberIds.Length;
        // Only the row whose coordinator is the model's selected one is marked.
        FocusMark = model.SelectedCoordinatorId == coordinatorId;
        Subtitle = SubtitleFor(household, group, offline);
        MemberRowViewModel.SyncMembers(Members, model, household, group);
    }

    /// <summary>The row's second line: the connection state, or what is playing.</summary>
    private static string SubtitleFor(Household household, Group group, bool offline)
    {
        // Checked first, so a stale household shows the connecting text even when its coordinator
        // is also offline.
        if (household.Stale) return "Connecting…";
        if (offline) return "Offline";

        // With no now-playing info the text falls back to the play state. Otherwise it is the
        // title alone when the artist is null or empty, else e.g. "Song — Artist".
        if (group.NowPlaying is not { } np) return CoreTypes.IsPlaying(group) ? "Playing" : "Nothing playing";
        return string.IsNullOrEmpty(np.Artist) ? np.Title : $"{np.Title} — {np.Artist}";
    }
}
