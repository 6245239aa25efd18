using System.Collections.Concurrent;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;
using Xunit;

namespace LocoSonos.Tests;

/// <summary>Records what the engine reports, in order.</summary>
public sealed class RecordingListener : CoreListener
{
    private readonly BlockingCollection<object> events = new();

    public void OnSnapshot(Household[] households) => events.Add(households);
    public void OnDelta(StateDelta delta) => events.Add(delta);
    public void OnStatus(CoreStatus status) => events.Add(status);

    /// <summary>The events up to and including the first status that ends a discovery.</summary>
    public List<object> UntilSettled()
    {
        var seen = new List<object>();
        while (events.TryTake(out var next, TimeSpan.FromSeconds(10)))
        {
            seen.Add(next);
            if (next is CoreStatus and not CoreStatus.Discovering) return seen;
        }

        throw new TimeoutException("discovery never settled: " + string.Join(", ", seen));
    }
}

public sealed class FfiTests
{
    internal static CoreConfig Config(bool disableSsdp = false, bool forcePolling = false, params string[] manualIps) =>
        new(Path.Combine(Path.GetTempPath(), "loco-tests-" + Guid.NewGuid().ToString("N")), manualIps, null,
            disableSsdp, false, forcePolling, 5000, false);

    private static (ILocoCore Core, List<object> Events) Start(CoreConfig config)
    {
        var listener = new RecordingListener();
        var core = LocoCoreMethods.CoreStart(config, listener);
        return (core, listener.UntilSettled());
    }

    private static void Stop(ILocoCore core)
    {
        core.Shutdown();
        ((IDisposable)core).Dispose();
    }

    [Fact]
    public void StartReportsTheHouseholdsOfTheDataFileThenReady()
    {
        var (core, events) = Start(Config());
        try
        {
            Assert.IsType<CoreStatus.Discovering>(events[0]);
            var households = Assert.IsType<Household[]>(events[1]);
            Assert.IsType<CoreStatus.Ready>(events[2]);
            Assert.Equal(["HH-Birchwood", "HH-Annex", "HH-Lakeside"], households.Select(h => h.Id));
            Assert.Equal([SonosGen.S2, SonosGen.S2, SonosGen.S1], households.Select(h => h.Generation));
            var home = households[0];
            Assert.Equal(["Living Room", "Kitchen", "Bedroom", "Office", "Den"], home.Players.Select(p => p.RoomName));
            Assert.Equal([["p-living", "p-kitchen"], ["p-office"], ["p-den", "p-bedroom"]], home.Groups.Select(g => g.MemberIds));
            var playing = home.Groups[0];
            Assert.Equal((TransportState.Playing, "Salt and Static", 2u), (playing.Transport, playing.NowPlaying!.Title, playing.NowPlaying.QueuePosition));
            Assert.True(home.Players.Single(p => p.RoomName == "Den").Capabilities.FixedVolume);
        }
        finally { Stop(core); }
    }

    [Fact]
    public void ForcePollingSettlesOnPollingFallback()
    {
        var (core, events) = Start(Config(forcePolling: true));
        try { Assert.IsType<CoreStatus.PollingFallback>(events[^1]); }
        finally { Stop(core); }
    }

    [Fact]
    public void WithoutSsdpOrManualIpsNoSpeakersAreFound()
    {
        var (core, events) = Start(Config(disableSsdp: true));
        try
        {
            Assert.IsType<CoreStatus.NoSpeakers>(events[^1]);
            Assert.Empty(core.Snapshot());
        }
        finally { Stop(core); }
    }

    [Fact]
    public void WithoutSsdpOnlyTheRoomAtTheManualIpIsFound()
    {
        var all = Start(Config());
        var office = all.Core.Snapshot().SelectMany(h => h.Players).Single(p => p.RoomName == "Office");
        Stop(all.Core);

        var (core, events) = Start(Config(disableSsdp: true, manualIps: office.Ip));
        try
        {
            var household = Assert.Single(Assert.IsType<Household[]>(events[1]));
            Assert.Equal(office.Id, Assert.Single(household.Players).Id);
            Assert.Equal([office.Id], Assert.Single(household.Groups).MemberIds);
            Assert.IsType<CoreStatus.Ready>(events[^1]);
        }
        finally { Stop(core); }
    }

    [Fact]
    public void ANativeLocoErrorArrivesAsItsExceptionWithItsMessage()
    {
        var (core, _) = Start(Config());
        try
        {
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
            var reported = Assert.IsType<Household[]>(events[1]);
            // Both the present and the absent form of the optional fields are in the data.
            var groups = reported.SelectMany(h => h.Groups).ToList();
            Assert.Contains(groups, g => g.NowPlaying is null);
            Assert.Contains(groups, g => g.NowPlaying is { Artist: not null, Station: null });
            Assert.Contains(reported.SelectMany(h => h.Players), p => p.Icon is null);

            // Lowered into a buffer of the library's allocator and lifted back.
            var buffer = FfiConverterSequenceTypeHousehold.INSTANCE.Lower(reported);
            Assert.Equivalent(reported, FfiConverterSequenceTypeHousehold.INSTANCE.Lift(buffer), strict: true);
        }
        finally { Stop(core); }
    }
}
