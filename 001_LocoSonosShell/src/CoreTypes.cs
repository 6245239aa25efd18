using System.Globalization;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// Convenience accessors for the FFI types, kept small and dependency-free so they can be
/// regression-tested without the native library.
public static class CoreTypes
{
    /// <summary>
    /// Room names compare case-insensitively by the current culture, with digits read as numbers,
    /// so "Room 2" sorts before "Room 10".
    /// </summary>
    static readonly StringComparer RoomOrder = StringComparer.Create(
        CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.NumericOrdering);

    /// <summary>
    /// Array.Find returns null when no player has this id, despite the non-nullable return type.
    /// </summary>
    public static Player FindPlayer(this Household h, string id)
        => Array.Find(h.Players, p => p.Id == id);

    /// The group a coordinator id leads; null for a satellite (it has none of its own).
    public static Group? FindGroup(this Household h, string coordinatorId)
        => Array.Find(h.Groups, g => g.CoordinatorId == coordinatorId);

    /// The group containing `playerId` as a member (coordinator included — it lists itself first).
    public static Group? GroupContaining(this Household h, string playerId)
        => Array.Find(h.Groups, g => g.MemberIds.Contains(playerId));

    /// Rooms for the topology: the visible players, ordered by room name.
    public static IReadOnlyList<Player> Rooms(this Household h)
    {
        var rooms = new List<Player>();
        // Hidden players drop out before sorting; an empty household yields an empty list, never
        // null.
        rooms.AddRange(h.Players.Where(p => p.IsVisible).OrderBy(p => p.RoomName, RoomOrder));
        return rooms.AsReadOnly();
    }

    /// True when the household can take commands.
    public static bool IsControllable(this Household h) => h.Generation != SonosGen.S1;

    public static bool IsPlaying(this Group g)
        => g.Transport is TransportState.Playing or TransportState.Transitioning;

    /// The position to display, extrapolating from the last committed sample.
    ///
    /// Frozen while paused and clamped to the track duration so rounding can't run the
    /// bar past the end.
    public static ulong DisplayedPositionMs(this Group g, ulong nowMs)
    {
        // Only Playing advances; Transitioning and Paused show the stored sample unchanged.
        if (g.Transport != TransportState.Playing) return g.PositionMs;
        // Adds the time elapsed since the sample; a clock behind the sample adds nothing. Example:
        // 30000 sampled at 1000, now 4500, gives 33500.
        var position = g.PositionMs + (nowMs > g.PositionSampledAtMs
            ? nowMs - g.PositionSampledAtMs : 0UL);
        // With no known duration the extrapolated value is returned unclamped.
        return g.NowPlaying?.DurationMs is { } duration ? Math.Min(position, duration) : position;
    }

    /// Whether the progress bar may be dragged: only queue and stream content with a
    /// known duration can be seeked within.
    public static bool IsSeekable(this Group g)
        => g.Source is SourceKind.Queue or SourceKind.Other
            && g.NowPlaying?.DurationMs is > 0;

    public static bool UsesQueue(this Group g) => g.Source == SourceKind.Queue;

    /// Cycles a policy the way a repeat button does: Off → All → One → Off.
    public static PlayMode CyclingRepeat(this PlayMode mode) => mode with
    {
        Repeat = mode.Repeat switch
        {
            RepeatMode.Off => RepeatMode.All,
            RepeatMode.All => RepeatMode.One,
            _ => RepeatMode.Off,
        },
    };

    public static string Label(this SourceKind source) => source switch
    {
        SourceKind.Queue => "Queue",
        SourceKind.Radio => "Radio",
        SourceKind.LineIn => "Line-In",
        SourceKind.Tv => "TV",
        _ => "Stream",
    };

    public static string Label(this RepeatMode mode) => mode switch
    {
        RepeatMode.All => "All",
        RepeatMode.One => "One",
        _ => "Off",
    };

    /// Maps a core error to the sentence the user sees. The message comes
    /// from the model; the shell never parses error text.
    public static string UserMessage(Exception error) => error switch
    {
        _ when error is LocoException loco => loco.LocoErrorMessage(),
        _ when error is AggregateException { InnerException: { } inner } => UserMessage(inner),
        _ => error.Message,
    };

    /// <summary>
    /// Hours appear only from one hour up: 3725000 ms gives "1:02:05", 65000 ms gives "1:05".
    /// </summary>
    public static string FormatTime(ulong ms)
    {
        var seconds = ms / 1000;
        var hours = seconds / 3600;
        // Minutes wrap at 60 because the hours carry the rest.
        var minutes = (seconds / 60) % 60;
        var secs = seconds % 60;
        return hours > 0 ? $"{hours}:{minutes:00}:{secs:00}" : $"{minutes}:{secs:00}";
    }

    /// Wall clock as the core expects: milliseconds since the Unix epoch. Negative
    /// (a pre-1970 system clock) is clamped to zero.
    public static ulong NowMs(this TimeProvider clock)
        => (ulong)Math.Max(0, clock.GetUtcNow().ToUnixTimeMilliseconds());
}
