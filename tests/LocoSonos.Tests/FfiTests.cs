/*
 * Drives the native core through its generated bindings and through AppModel and ShellViewModel:
 * starting and stopping cores, recording listener callbacks, mapping native errors to exceptions,
 * and round-tripping records through the converters. RecordingListener puts every callback into a
 * blocking queue, so the test thread can drain them in arrival order until discovery settles. The
 * household file is named in an environment variable before a core starts and cleared afterwards.
 * Its collection turns off parallel runs, so no other test starts a core while that variable is
 * set.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Xunit;

namespace LocoSonos.Tests;

/// <summary>Records what the engine reports, in order.</summary>
public sealed class RecordingListener : CoreListener
{
    /// <summary>
    /// Callbacks may arrive on the core's threads while the test thread takes from this queue, so a
    /// blocking collection hands events across in the order they were added.
    /// </summary>
    private readonly BlockingCollection<object> events = new();

    public void OnSnapshot(Household[] households) => events.Add(households);
    public void OnDelta(StateDelta delta) => events.Add(delta);
    public void OnStatus(CoreStatus status) => events.Add(status);

    /// <summary>The events up to and including the first status that ends a discovery.</summary>
    public List<object> UntilSettled()
    {
        var seen = new List<object>();
        // The 10 second limit applies to each wait for the next event, not to the whole loop, so a
        // steady flow of events keeps it going.
        while (events.TryTake(out var next, TimeSpan.FromSeconds(10)))
        {
            seen.Add(next);
            // Snapshots, deltas and Discovering statuses are kept, and the loop goes on. The first
            // status of any other kind ends it and is included as the last entry.
            if (next is CoreStatus and not CoreStatus.Discovering) return seen;
        }

        // The message lists everything seen so far, so a failure shows how far discovery got.
        throw new TimeoutException("discovery never settled: " + string.Join(", ", seen));
    }
}

/// <summary>FfiTests start cores while the household file is named in the process's environment,
/// so no other test runs beside them.</summary>
[CollectionDefinition(nameof(FfiTests), DisableParallelization = true)]
public sealed class FfiTestsCollection;

[Collection(nameof(FfiTests))]
public sealed class FfiTests
{
    /// <summary>
    /// Each call gets its own directory name under the temp path, so cores started by different
    /// tests never share it. Only the SSDP and polling flags vary; the other arguments are fixed.
    /// </summary>
    internal static CoreConfig Config(bool disableSsdp = false, bool forcePolling = false) =>
        new(Path.Combine(Path.GetTempPath(), "loco-tests-" + Guid.NewGuid().ToString("N")), [], null,
            disableSsdp, false, forcePolling, 5000, false);

    private static (ILocoCore Core, List<object> Events) Start(CoreConfig config)
    {
        var listener = new RecordingListener();
        var core = LocoCoreMethods.CoreStart(config, listener);
        // Returns only once discovery has settled, so the events list is complete up to that
        // status. Callers index into it by that order.
        return (core, listener.UntilSettled());
    }

    private static void Stop(ILocoCore core)
    {
        // Shutdown runs before Dispose, and both are needed to release the core.
        core.Shutdown();
        ((IDisposable)core).Dispose();
    }

    /// <summary>
    /// Lets a test move time forward by hand, so waits measured by AppModel pass without real
    /// delay.
    /// </summary>
    private sealed class TestClock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = DateTimeOffset.UtcNow;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int SetNativeEnvironment(string name, string value, int overwrite);

    /// <summary>Names the household file the stand-in reads at core start; "" names none. Outside
    /// Windows the runtime keeps its own copy of the environment, so the C library's is set too.</summary>
    private static void HouseholdFile(string path)
    {
        Environment.SetEnvironmentVariable("LOCO_CORE_HOUSEHOLD", path);
        // Overwrite is 1, so an earlier value in the C library's environment is replaced; an empty
        // path clears the name there too.
        if (!OperatingSystem.IsWindows()) SetNativeEnvironment("LOCO_CORE_HOUSEHOLD", path, 1);
    }

    [Fact]
    public async Task ForcedPollingShowsPollingAndNoSpeakersShowOnceTheirWaitHasPassed()
    {
        using var ui = new TestDispatcher();
        var clock = new TestClock();
        var model = new AppModel(ui, clock: clock);
        var shell = await ui.Run(() => new ShellViewModel(model));
        try
        {
            await ui.Run(() => model.Start(Config(forcePolling: true)));
            // With polling forced, the shell reports Polling and still reaches the rooms screen.
            await ui.Until(() => shell.Polling && shell.Screen == ShellScreen.Rooms, "the rooms, polled");

            await ui.Run(() => model.Start(Config(disableSsdp: true)));
            // NoSpeakers is reported at once, but the shell keeps the Discovering screen until
            // NoSpeakersAfter has passed on the clock.
            await ui.Until(() => model.Status is CoreStatus.NoSpeakers, "no speakers");
            await ui.Run(() =>
            {
                Assert.Equal(ShellScreen.Discovering, shell.Screen);
                // Advancing by exactly NoSpeakersAfter and calling Tick is enough to switch the
                // screen, with no real time passing.
                clock.Now += ShellViewModel.NoSpeakersAfter;
                shell.Tick();
                Assert.Equal(ShellScreen.NoSpeakers, shell.Screen);
            });
        }
        finally { await await ui.Run(model.Stop); }
    }

    [Fact]
    public async Task AHouseholdFileThatDeniesTheLocalNetworkShowsTheAccessHelp()
    {
        using var ui = new TestDispatcher();
        var model = new AppModel(ui);
        var shell = await ui.Run(() => new ShellViewModel(model));
        var file = Path.GetTempFileName();
        File.WriteAllText(file, """
            local_network denied
            household HH-Test | S2
            room p-test | Test Room | Loco Crumblet | LC-120 | 127.0.10.91 | 17.2.1
            """);
        HouseholdFile(file);
        try
        {
            await ui.Run(() => model.Start(Config()));
            // Waiting for a core shows the file has been read at start, so it can be cleared and
            // deleted before the screen is checked.
            await ui.Until(() => model.Core is not null, "the core");
        }
        finally
        {
            HouseholdFile("");
            File.Delete(file);
        }

        // The access help still appears after the file is gone, because the denial was read when
        // the core started.
        try { await ui.Until(() => shell.Screen == ShellScreen.LocalNetworkDenied, "the local network access help"); }
        finally { await await ui.Run(model.Stop); }
    }

    [Fact]
    public void ANativeLocoErrorArrivesAsItsExceptionWithItsMessage()
    {
        var (core, _) = Start(Config());
        try
        {
            // An unknown room id arrives as the NotFound exception and carries that id.
            var error = Assert.Throws<LocoException.NotFound>(() => core.Play("no-such-room"));
            Assert.Equal("no-such-room", error.id);
            var message = error.LocoErrorMessage();
            Assert.Contains("no-such-room", message);
            Assert.EndsWith(".", message);
        }
        finally { Stop(core); }
    }

    [Fact]
    public void NestedRecordsCrossTheBoundaryBothWaysUnchanged()
    {
        var (core, events) = Start(Config());
        try
        {
            // Index 1 holds the snapshot, because it follows the first status in the recorded
            // order.
            var reported = Assert.IsType<Household[]>(events[1]);
            // Both the present and the absent form of the optional fields are in the data.
            var groups = reported.SelectMany(h => h.Groups).ToList();
            Assert.Contains(groups, g => g.NowPlaying is null);
            Assert.Contains(groups, g => g.NowPlaying is { Artist: not null, Station: null });
            Assert.Contains(reported.SelectMany(h => h.Players), p => p.Icon is null);

            // Lowered into a buffer of the library's allocator and lifted back.
            var buffer = FfiConverterSequenceTypeHousehold.INSTANCE.Lower(reported);
            // With strict set, the lifted value must match the reported one member for member in
            // both directions, including the null optional fields.
            Assert.Equivalent(reported, FfiConverterSequenceTypeHousehold.INSTANCE.Lift(buffer), strict: true);
        }
        finally { Stop(core); }
    }
}
