/*
 * Mirrors the model's focused group for the now-playing and transport controls. Update copies
 * everything from the model's focused group into observable properties. While it does so, the
 * syncing flag keeps the volume, shuffle and crossfade setters from sending those values back to
 * the model. Tick is called after each Update and on a clock tick; it recomputes the sleep
 * countdown and the displayed position from the model clock. User commands go straight to the
 * model, and some pass the coordinator id only when a group is present.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>The single focused group: its now-playing metadata, transport
/// state, play modes, group volume and sleep timer.</summary>
public sealed class FocusedGroupViewModel : ObservableObject
{
    private readonly AppModel model;
    private Group? group;
    private bool syncing;  // update round-trip, not user input
    private bool hasGroup;
    private bool isPlaying;
    private bool usesQueue;
    private bool canSeek;
    private double durationMs;
    private bool groupMuted;
    private bool shuffle;
    private bool crossfade;
    private string coordinatorId;
    private string displayName;
    private string title;
    private string sourceLabel;
    private string? artist;
    private string? album;
    private string? station;
    private string? artKey;
    private SourceKind source;
    private RepeatMode repeat;

    public FocusedGroupViewModel(AppModel model)
    {
        this.model = model;
        coordinatorId = "";
        displayName = "";
        title = "";
        sourceLabel = "";
        Members = [];
    }

    public bool HasGroup { get => hasGroup; private set => SetProperty(ref hasGroup, value); }
    public string CoordinatorId { get => coordinatorId; private set => SetProperty(ref coordinatorId, value); }
    public string DisplayName { get => displayName; private set => SetProperty(ref displayName, value); }
    public string Title { get => title; private set => SetProperty(ref title, value); }
    public string? Artist { get => artist; private set => SetProperty(ref artist, value); }
    public string? Album { get => album; private set => SetProperty(ref album, value); }
    public string? Station { get => station; private set => SetProperty(ref station, value); }
    public string? ArtKey { get => artKey; private set => SetProperty(ref artKey, value); }
    public SourceKind Source { get => source; private set => SetProperty(ref source, value); }
    public string SourceLabel { get => sourceLabel; private set => SetProperty(ref sourceLabel, value); }
    public bool IsPlaying { get => isPlaying; private set => SetProperty(ref isPlaying, value); }
    public bool UsesQueue { get => usesQueue; private set => SetProperty(ref usesQueue, value); }
    public bool CanSeek { get => canSeek; private set => SetProperty(ref canSeek, value); }
    public double DurationMs { get => durationMs; private set => SetProperty(ref durationMs, value); }
    public RepeatMode Repeat { get => repeat; private set => SetProperty(ref repeat, value); }
    public bool GroupMuted { get => groupMuted; private set => SetProperty(ref groupMuted, value); }
    public ObservableCollection<MemberRowViewModel> Members { get; }

    /// <summary>
    /// While true, Tick leaves PositionMs alone, so a position the user is dragging is not
    /// overwritten by the clock.
    /// </summary>
    public bool IsScrubbing { get; set; }

    private double positionMs;
    public double PositionMs
    {
        get => positionMs;
        set
        {
            // SetProperty returns true only when the value changed, so the time texts are raised
            // only on a real change here; Tick raises them again itself.
            if (SetProperty(ref positionMs, value))
            {
                RaiseTimes();
            }
        }
    }

    public string ElapsedText => CoreTypes.FormatTime((ulong)Math.Max(0, positionMs));

    /// <summary>
    /// With durationMs 200000 and positionMs 50000 this formats 150000 with a leading minus; a
    /// position past the end is floored at 0 rather than going negative.
    /// </summary>
    public string RemainingText =>
        !CanSeek ? "--:--" : "-" + CoreTypes.FormatTime((ulong)Math.Max(0, durationMs - positionMs));

    public string PlayPauseLabel => IsPlaying ? "Pause" : "Play";
    public string MuteLabel => GroupMuted ? "Unmute" : "Mute";
    public string RepeatLabel => "Repeat: " + CoreTypes.Label(repeat);

    private string? sleepText;  // null while inactive
    public string? SleepText { get => sleepText; private set => SetProperty(ref sleepText, value); }
    public bool SleepActive => sleepText != null;

    private double groupVolume;
    public double GroupVolume
    {
        get => groupVolume;
        set
        {
            // A change made by Update sets syncing first, so only user changes reach the model.
            if (SetProperty(ref groupVolume, value) && !syncing)
            {
                model.SetGroupVolume(value, coordinatorId);
            }
        }
    }

    public bool Shuffle
    {
        get => shuffle;
        set
        {
            if (SetProperty(ref shuffle, value) && !syncing)
            {
                model.SetShuffle(value);
            }
        }
    }

    public bool Crossfade
    {
        get => crossfade;
        set
        {
            if (SetProperty(ref crossfade, value) && !syncing)
            {
                model.SetCrossfade(value);
            }
        }
    }

    /// <summary>
    /// Without a group, null is passed instead of a stale coordinator id.
    /// </summary>
    public void TogglePlayPause() => model.TogglePlayPause(HasGroup ? coordinatorId : null);

    public void SetSleepTimer(uint? minutes)
    {
        if (HasGroup)
        {
            model.SetSleepTimer(minutes, coordinatorId);
        }
    }

    public void Next() => model.Next();

    public void Previous() => model.Previous();

    public void CycleRepeat() => model.CycleRepeat();

    public void ToggleMute() => model.ToggleGroupMute(HasGroup ? coordinatorId : null);

    /// <summary>
    /// Ignored unless seekable; out-of-range input is clamped, so with durationMs 200000 a request
    /// of 250000 seeks to 200000 and -500 seeks to 0.
    /// </summary>
    public void SeekTo(double ms)
    {
        if (canSeek)
        {
            model.Seek((ulong)Math.Clamp(ms, 0, durationMs));
        }
    }

    /// <summary>
    /// Pulls the focused group from the model and refreshes every property, then the clock-derived
    /// values.
    /// </summary>
    public void Update()
    {
        group = model.FocusedGroup;
        // Set before any setter runs so the round-trip guard in GroupVolume, Shuffle and Crossfade
        // holds for the whole update.
        syncing = true;
        try
        {
            HasGroup = group is not null;
            if (group is null)
            {
                // Only the name, title, metadata and member rows are reset here; the remaining
                // properties keep their last values.
                DisplayName = "";
                Title = "Nothing playing";
                Artist = Album = Station = ArtKey = null;
                Members.Clear();
                // The sleep text and position are reset at once, as after the update below.
                Tick();
                return;
            }

            var now = group.NowPlaying;
            CoordinatorId = group.CoordinatorId;
            DisplayName = group.DisplayName;
            Title = now?.Title ?? "Nothing playing";
            // An empty artist or album string becomes null, so the view sees a single "absent"
            // value.
            Artist = now?.Artist is { Length: > 0 } a ? a : null;
            Album = now?.Album is { Length: > 0 } al ? al : null;
            // The station is dropped when it merely repeats the title.
            Station = now?.Station is { Length: > 0 } s && s != now.Title ? s : null;
            ArtKey = now?.ArtKey;
            Source = group.Source;
            SourceLabel = CoreTypes.Label(group.Source);
            IsPlaying = CoreTypes.IsPlaying(group);
            UsesQueue = CoreTypes.UsesQueue(group);
            CanSeek = CoreTypes.IsSeekable(group);
            DurationMs = now?.DurationMs ?? 0;
            Repeat = group.PlayMode.Repeat;
            Shuffle = group.PlayMode.Shuffle;
            Crossfade = group.Crossfade;
            GroupVolume = group.GroupVolume;
            GroupMuted = group.GroupMuted;
            // Members are synced only when the coordinator's household is found; otherwise the
            // existing rows stay.
            if (model.HouseholdOfCoordinator(group.CoordinatorId) is { } household)
            {
                MemberRowViewModel.SyncMembers(Members, model, household, group);
            }

            // These labels are computed from other fields, so their changes are raised by hand
            // once the inputs are set.
            OnPropertyChanged(nameof(PlayPauseLabel));
            OnPropertyChanged(nameof(MuteLabel));
            OnPropertyChanged(nameof(RepeatLabel));
        }
        finally
        {
            // Cleared even if a setter throws, and also after the early return above, so user
            // input is never left silenced.
            syncing = false;
        }

        Tick();
    }

    /// <summary>Re-evaluates the sleep countdown and, unless the user is
    /// scrubbing, the displayed position against the clock.</summary>
    public void Tick()
    {
        // A countdown text exists only while a group is focused and the model reports a remaining
        // sleep time.
        string? text = group is { } g
            ? AlarmTypes.DisplayedSleepRemainingS(g, CoreTypes.NowMs(model.Clock)) is { } s
                ? AlarmTypes.FormatCountdown(s)
                : null
            : null;
        // SleepActive is derived from sleepText, so it is raised only when the text actually
        // changes.
        if (text != sleepText)
        {
            SleepText = text;
            OnPropertyChanged(nameof(SleepActive));
        }

        if (IsScrubbing)
        {
            return;
        }

        // Without a group or a seekable source the position shows as 0.
        PositionMs = group is { } g2 && CanSeek
            ? CoreTypes.DisplayedPositionMs(g2, CoreTypes.NowMs(model.Clock))
            : 0;
        // Raised even when PositionMs did not change, because RemainingText also depends on
        // durationMs and CanSeek, which Update may have changed.
        RaiseTimes();
    }

    private void RaiseTimes()
    {
        OnPropertyChanged(nameof(ElapsedText));
        OnPropertyChanged(nameof(RemainingText));
    }
}
