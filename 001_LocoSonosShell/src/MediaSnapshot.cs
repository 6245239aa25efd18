/*
 * Builds the platform media-session state from one group, or a Closed, empty state when there is
 * no group.
 */
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// The now-playing facts the platform media session needs, computed from our model rather
/// than aggregated from per-app sessions.
public sealed record MediaSnapshot(
    MediaStatus Status,
    string Title,
    string Artist,
    string? Album,
    string? ArtKey,
    ulong? DurationMs,
    ulong PositionMs,
    bool CanSkip,
    bool CanSeek)
{
    public static MediaSnapshot Of(Group? group, ulong nowMs)
    {
        if (group is null)
            return new MediaSnapshot(MediaStatus.Closed, "", "", null, null, null, 0, false, false);
        var now = group.NowPlaying;
        // A transport that is neither playing nor paused reports Paused while a track is still
        // loaded and Stopped when nothing is.
        var status = group.Transport switch
        {
            TransportState.Playing or TransportState.Transitioning => MediaStatus.Playing,
            TransportState.PausedPlayback => MediaStatus.Paused,
            _ => now is null ? MediaStatus.Stopped : MediaStatus.Paused,
        };
        // Null parts are dropped: artist "X" in group "Kitchen" gives "X — Kitchen", and no track
        // gives just "Kitchen".
        var artist = string.Join(" — ", new[] { now?.Artist ?? now?.Station, group.DisplayName }
            .OfType<string>());
        // A zero or missing duration becomes null, which also forces the reported position to 0.
        var duration = now is { DurationMs: > 0 } ? now.DurationMs : null;
        return new MediaSnapshot(
            status,
            Title: now?.Title ?? group.DisplayName,
            artist,
            Album: now?.Album,
            ArtKey: now?.ArtKey,
            DurationMs: duration,
            PositionMs: duration is null ? 0 : group.DisplayedPositionMs(nowMs),
            CanSkip: group.UsesQueue(),
            CanSeek: group.IsSeekable());
    }
}
