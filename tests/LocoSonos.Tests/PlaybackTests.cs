/*
 * Checks AppModel and the shell's view models playing and controlling groups over the engine's
 * sample household. Each test starts from a fresh model focused on the living room group. Commands
 * go through the view models, and results are read either from the UI on the dispatcher or from
 * the engine's own snapshot. Engine first posts an empty action through Perform, so the snapshot
 * it reads comes after every earlier command. Start can replace the model part way through a test,
 * stopping the old one first, as the grouping timeout test does.
 */
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Xunit;

namespace LocoSonos.Tests;

/// <summary>Playback and control as the app joins them: AppModel and its view models over the stand-in engine.</summary>
public sealed class PlaybackTests : IAsyncLifetime
{
    private readonly TestDispatcher ui = new();
    private AppModel model = null!;
    private ShellViewModel shell = null!;

    public Task InitializeAsync() => Start(new AppModel(ui));

    private async Task Start(AppModel fresh)
    {
        // Stop returns a task, so Run hands back a task of a task. The first await waits for Stop
        // to be called on the UI thread, and the second waits for it to finish. Before the first
        // model exists, the field is still null and this is skipped.
        if (model is not null) await await ui.Run(model.Stop);
        await ui.Run(() =>
        {
            model = fresh;
            shell = new ShellViewModel(model);
            model.Start(FfiTests.Config());
        });
        // The selection below needs a Ready status and a running core.
        await ui.Until(() => fresh.Status is CoreStatus.Ready && fresh.Core is not null, "the rooms");
        // The living room and kitchen play "Salt and Static", track 2 of 4, at 1:13.
        await ui.Run(() => fresh.SelectedCoordinatorId = "p-living");
    }

    public async Task DisposeAsync()
    {
        await await ui.Run(model.Stop);
        ui.Dispose();
    }

    /// <summary>The group as the engine holds it once every command sent before has run.</summary>
    private async Task<Group> Engine(string coordinatorId)
    {
        // Asynchronous continuations keep the rest of this method off the thread that runs
        // Perform's action.
        var ran = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        await ui.Run(() => model.Perform(_ => ran.SetResult()));
        await ran.Task;
        var households = await model.ReadAsync(c => c.Snapshot());
        // Single throws unless exactly one group has this coordinator.
        return households.SelectMany(h => h.Groups).Single(g => g.CoordinatorId == coordinatorId);
    }

    /// <summary>
    /// A missing row gives an empty array, so patterns such as ["Kitchen"] only match once the row
    /// exists.
    /// </summary>
    private string[] Rooms(string coordinatorId) =>
        [.. shell.Rooms.Row(coordinatorId)?.Members.Select(m => m.RoomName) ?? []];

    [Fact]
    public async Task TransportPausesStepsSeeksAndResumesAndTheFocusedGroupShowsIt()
    {
        var focused = shell.Focused;
        await ui.Run(() => { model.Pause(); focused.Next(); });
        await ui.Until(() => focused.Title == "Lantern Drift", "the next track");
        await ui.Run(() =>
        {
            // A paused group stays paused on the next track, at its start.
            Assert.Equal((false, "0:00", "-4:03"), (focused.IsPlaying, focused.ElapsedText, focused.RemainingText));
            // Seeks to 1:01 on track 3 before playing resumes.
            focused.SeekTo(61_000);
            model.Play();
        });
        var living = await Engine("p-living");
        Assert.Equal((TransportState.Playing, 3u), (living.Transport, living.NowPlaying!.QueuePosition));
        // The range allows for the time the group plays between the seek and the snapshot.
        Assert.InRange(living.PositionMs, 61_000ul, 70_000ul);

        // The toggle pauses the playing group, so going back to track 2 leaves it paused at 0.
        await ui.Run(() => { focused.TogglePlayPause(); focused.Previous(); });
        await ui.Until(() => focused.Title == "Salt and Static", "the previous track");
        living = await Engine("p-living");
        Assert.Equal((TransportState.PausedPlayback, 0ul), (living.Transport, living.PositionMs));
        await ui.Run(() => Assert.Equal(("Play", "0:00"), (focused.PlayPauseLabel, focused.ElapsedText)));
    }

    [Fact]
    public async Task ShuffleRepeatCycleAndCrossfadeReachTheGroup()
    {
        var focused = shell.Focused;
        await ui.Run(() =>
        {
            focused.Shuffle = true;
            focused.CycleRepeat();
            // Starting from off, two cycles end at One, as the engine's play mode shows.
            focused.CycleRepeat();
            focused.Crossfade = true;
        });
        var living = await Engine("p-living");
        Assert.Equal((new PlayMode(true, RepeatMode.One), true), (living.PlayMode, living.Crossfade));
        // The engine is checked first; the focused view then has to catch up with what it reports.
        await ui.Until(() => focused.RepeatLabel == "Repeat: One" && focused.Shuffle && focused.Crossfade, "the modes shown");
    }

    [Fact]
    public async Task VolumeAndMuteFollowTheMembers()
    {
        // Living Room 28 and Kitchen 34 make a group volume of 31.
        var row = await ui.Run(() => shell.Rooms.Row("p-living")!);
        await ui.Run(() => shell.Focused.ToggleMute());
        // Muting the group mutes every member.
        await ui.Until(() => row.Members.All(m => m.Muted), "the members muted");
        await ui.Run(() => row.Members[1].ToggleMute());
        // The group counts as muted only while all of its members are, so unmuting the kitchen
        // alone unmutes the row.
        await ui.Until(() => !row.Muted, "the group unmuted with its kitchen");

        await ui.Run(() => shell.Focused.GroupVolume = 50);
        // Setting 50 from 31 moves each member by the same 19: 28 becomes 47 and 34 becomes 53.
        await ui.Until(() => row.Members.Select(m => m.Volume).SequenceEqual([47.0, 53.0]), "the members shifted");
        await ui.Run(() => model.AdjustVolume(up: true));
        await ui.Until(() => row.Members.Select(m => m.Volume).SequenceEqual([50.0, 56.0]), "a step up");
        // A step up adds 3 to each member, giving 50 and 56, and the group volume is their
        // average, 53.
        Assert.Equal(53, (await Engine("p-living")).GroupVolume);

        var office = await ui.Run(() => shell.Rooms.Row("p-office")!);
        await ui.Run(() => office.Members[0].Volume = 45);
        // A one-member group's volume follows its only member.
        await ui.Until(() => office.Volume == 45, "the office's group volume");
    }

    [Fact]
    public async Task GroupingSettlesWhenTheHouseholdConfirms()
    {
        await ui.Run(() =>
        {
            model.Join("p-office", "p-living");
            // The joining player is marked pending at once, before the household confirms.
            Assert.Equal(["p-office"], model.PendingPlayers);
            Assert.True(shell.Rooms.Row("p-office")!.Pending);
        });
        await ui.Until(() => model.PendingPlayers.Count == 0 && Rooms("p-living") is ["Living Room", "Kitchen", "Office"]
            && shell.Rooms.Row("p-office") is null, "the office joined");

        await ui.Run(() => model.Leave("p-kitchen"));
        await ui.Until(() => model.PendingPlayers.Count == 0 && Rooms("p-living") is ["Living Room", "Office"]
            && Rooms("p-kitchen") is ["Kitchen"], "the kitchen left");

        // Taking the bedroom out of the den's group leaves the den alone, and the office, not
        // listed, leaves the living room's group.
        await ui.Run(() => model.SetMembers("p-living", ["p-kitchen", "p-bedroom"]));
        await ui.Until(() => model.PendingPlayers.Count == 0 && Rooms("p-living") is ["Living Room", "Bedroom", "Kitchen"]
            && Rooms("p-office") is ["Office"] && Rooms("p-den") is ["Den"], "the members set");

        await ui.Run(() => model.Ungroup("p-living"));
        await ui.Until(() => model.PendingPlayers.Count == 0 && Rooms("p-living") is ["Living Room"]
            && Rooms("p-bedroom") is ["Bedroom"] && Rooms("p-kitchen") is ["Kitchen"], "ungrouped");
    }

    [Fact]
    public async Task SleepTimerCountsDownIsCancelledAndPausesTheGroupWhenItRunsOut()
    {
        var focused = shell.Focused;
        var set = await ui.Run(() =>
        {
            focused.SetSleepTimer(1);
            Assert.Equal("1:00", focused.SleepText);
            // The model's clock at the moment the timer is set is the reference for the end-time
            // check below.
            return CoreTypes.NowMs(model.Clock);
        });
        await Task.Delay(1100);
        var living = await Engine("p-living");
        // Whole seconds counted down, stamped with the time they were left at.
        var left = living.SleepTimerRemainingS!.Value;
        Assert.InRange(left, 50u, 59u);
        // Adding the remaining seconds to the time they were sampled estimates when the timer
        // ends. That estimate must lie 60 to 65 seconds after it was set.
        Assert.InRange(living.SleepTimerSampledAtMs + left * 1000UL, set + 60_000, set + 65_000);

        await ui.Run(() => focused.SetSleepTimer(null));
        Assert.Null((await Engine("p-living")).SleepTimerRemainingS);

        // A timer of no minutes runs out at once.
        await ui.Run(() => focused.SetSleepTimer(0));
        await ui.Until(() => !focused.IsPlaying && !focused.SleepActive, "the timer run out");
    }

    [Fact]
    public async Task LineInAndTvPlayARoomsInput()
    {
        var focused = shell.Focused;
        await ui.Run(() => model.PlayLineIn("p-office"));
        await ui.Until(() => focused.Source == SourceKind.LineIn, "the line-in");
        await ui.Run(() => Assert.Equal(("Office Line-In", "Line-In", true, false),
            (focused.Title, focused.SourceLabel, focused.IsPlaying, focused.CanSeek)));

        await ui.Run(() => model.PlayTv("p-living"));
        await ui.Until(() => focused.Source == SourceKind.Tv, "the TV");
        await ui.Run(() => Assert.Equal(("Living Room TV", "TV"), (focused.Title, focused.SourceLabel)));
    }

    [Fact]
    public async Task ARefusedCommandRevertsAndShowsTheEnginesMessage()
    {
        // The den and bedroom have nothing to play.
        await ui.Run(() =>
        {
            model.Play("p-den");
            // The row shows playing at once, before the engine answers.
            Assert.True(shell.Rooms.Row("p-den")!.IsPlaying);
        });
        await ui.Until(() => model.Toast is not null, "the toast");
        await ui.Run(() =>
        {
            Assert.Equal("This item cannot be played: the queue is empty.", model.Toast!.Message);
            // When the engine refuses, the row goes back to not playing, and its message is shown
            // as a toast.
            Assert.False(shell.Rooms.Row("p-den")!.IsPlaying);
        });
    }

    [Fact]
    public async Task AGroupingThatNeverConfirmsTimesOutIntoARescan()
    {
        // A 300 ms grouping timeout makes the test finish quickly. Start stops the default model
        // first.
        await Start(new AppModel(ui) { GroupingTimeout = TimeSpan.FromMilliseconds(300) });
        var statuses = new List<CoreStatus>();
        await ui.Run(() =>
        {
            model.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(model.Status)) statuses.Add(model.Status);
            };
            // The garden is offline and ignores grouping commands.
            model.Join("p-garden", "p-workshop");
        });
        await ui.Until(() => statuses.Any(s => s is CoreStatus.Ready), "the rescan");
        await ui.Run(() =>
        {
            // The first status change after the timeout is Discovering, which starts the rescan
            // that later reaches Ready.
            Assert.IsType<CoreStatus.Discovering>(statuses[0]);
            Assert.Equal("Grouping didn't take effect. Refreshing…", model.Toast?.Message);
            Assert.Empty(model.PendingPlayers);
            // The pending mark is cleared, and the garden stays in a group of its own.
            Assert.Equal(["Garden"], Rooms("p-garden"));
        });
    }
}
