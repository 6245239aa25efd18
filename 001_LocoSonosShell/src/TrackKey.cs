namespace LocoSonos.Shell;

/// Decides track-change notifications: one told per coordinator per real change.
/// Pure — easy to regression-test.
public sealed record TrackKey(string Coordinator, string Title, string Artist)
{
    /// <summary>
    /// No group or nothing playing gives null, which ShouldNotify never treats as a change.
    /// </summary>
    public static TrackKey? Of(LocoSonos.Ffi.Model.Group? group)
        => group?.NowPlaying is null
            ? null
            : new TrackKey(group.CoordinatorId, group.NowPlaying.Title, group.NowPlaying.Artist);

    /// Notify only when the same coordinator's track genuinely changed while music plays —
    /// not when a coordinator first appears, not when playback stops, not twice for one change.
    public static bool ShouldNotify(TrackKey? previous, TrackKey? current, bool playing)
        => playing && previous is not null && current is not null
            && previous.Coordinator == current.Coordinator && previous != current;
}
