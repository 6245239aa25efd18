using System.Collections;
using System.Net;
using System.Text.Json.Nodes;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Xunit;

namespace LocoSonos.Tests;

public sealed class PagedListTests : IDisposable
{
    private readonly TestDispatcher ui = new();
    private readonly List<(int Start, int Count)> requests = [];

    public void Dispose() => ui.Dispose();

    private PagedList<string> Source(int total, string? failWith = null) => new(ui, (start, count) =>
    {
        lock (requests) requests.Add((start, count));
        if (failWith is not null) return Task.FromException<(string[], int)>(new IOException(failWith));
        var items = Enumerable.Range(start, Math.Max(0, Math.Min(count, total - start))).Select(i => "item " + i).ToArray();
        return Task.FromResult((items, total));
    });

    [Fact]
    public async Task PagesLoadOnDemandAsRowsAreRead()
    {
        var list = Source(250);
        await list.Load();
        await ui.Run(() =>
        {
            Assert.True(list.IsLoaded);
            Assert.Equal(250, list.Count);
            Assert.Equal("item 99", list.ItemAt(99));
            Assert.Null(list[150].Item);
            _ = list[160];
        });
        await ui.Until(() => list.ItemAt(199) == "item 199", "the second page");
        Assert.Equal([(0, 100), (100, 100)], requests);
        Assert.Equal(200, list.LoadedItems.Count);
    }

    [Fact]
    public async Task AFailedLoadKeepsItsErrorUntilALoadSucceeds()
    {
        var failing = Source(10, failWith: "disk gone");
        await failing.Load();
        await ui.Run(() =>
        {
            Assert.True(failing.IsLoaded);
            Assert.Equal("disk gone", failing.Error);
            Assert.Empty(failing);
        });

        var list = Source(3);
        await list.Load(2);
        await ui.Run(() =>
        {
            Assert.Null(list.Error);
            Assert.Equal(3, list.Count);
            Assert.Null(list[2].Item);
        });
    }

    [Fact]
    public async Task LocalEditsRenumberTheRowsAndADragReportsItsMove()
    {
        var list = Source(5);
        await list.Load();
        var moves = new List<(int, int)>();
        list.Reordered += (from, to) => moves.Add((from, to));
        await ui.Run(() =>
        {
            list.Move(0, 3);
            Assert.Equal(["item 1", "item 2", "item 3", "item 0", "item 4"], list.LoadedItems);
            list.RemoveRow(1);
            Assert.Equal([1, 2, 3, 4], list.Select(r => r.Number));
            Assert.Equal(["item 1", "item 3", "item 0", "item 4"], list.LoadedItems);

            // A reorderable ListView takes the row out and puts it back elsewhere.
            var row = list[3];
            ((IList)list).RemoveAt(3);
            ((IList)list).Insert(0, row);
            Assert.Equal(0, row.Index);
            Assert.Equal(["item 4", "item 1", "item 3", "item 0"], list.LoadedItems);
        });
        Assert.Equal([(3, 0)], moves);
    }
}

public sealed class AppSettingsTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("loco-settings-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void SavedSettingsLoadBackUnchanged()
    {
        var path = Path.Combine(dir, "nested", "settings.json");
        var settings = AppSettings.Load(path);
        settings.VolumeStep = 7;
        settings.ManualIps = ["127.0.0.5"];
        settings.DefaultPlayAction = DefaultPlayAction.PlayNext;
        settings.UpdateChannel = UpdateChannel.Beta;
        settings.Hotkeys[HotkeyAction.Next] = new Shortcut(0x27, HotkeyModifiers.Control | HotkeyModifiers.Alt);
        settings.Presets.Add(new GroupPreset { Name = "Downstairs", CoordinatorId = "a", MemberIds = ["a", "b"] });
        settings.Save();

        var loaded = AppSettings.Load(path);
        Assert.Equal(path, loaded.FilePath);
        Assert.Equal(7, loaded.VolumeStep);
        Assert.Equal(["127.0.0.5"], loaded.ManualIps);
        Assert.Equal(PlayAction.PlayNext, loaded.PlayAction);
        Assert.Equal(UpdateChannel.Beta, loaded.UpdateChannel);
        Assert.Equal(settings.Hotkeys, loaded.Hotkeys);
        Assert.Equivalent(settings.Presets, loaded.Presets);
    }

    [Fact]
    public void ACorruptFileLoadsTheDefaults()
    {
        var path = Path.Combine(dir, "settings.json");
        File.WriteAllText(path, "{ \"VolumeStep\": ");
        var settings = AppSettings.Load(path);
        Assert.Equal(3, settings.VolumeStep);
        Assert.True(settings.TrayIcon);
        Assert.Equal(PlayAction.ReplaceQueue, settings.PlayAction);
        Assert.Equal(path, settings.FilePath);
    }

    [Fact]
    public void LegacyDataMovesOnceAndOldSettingsAreBroughtUpToDate()
    {
        var from = Directory.CreateDirectory(Path.Combine(dir, "local")).FullName;
        var to = Path.Combine(dir, "roaming");
        File.WriteAllText(Path.Combine(from, "settings.json"), "{ \"UpdateChannel\": \"Stable\", \"VolumeStep\": 40 }");
        Directory.CreateDirectory(Path.Combine(from, "Skins"));
        File.WriteAllText(Path.Combine(from, "Skins", "a.wsz"), "PK");

        Assert.Equal(["settings.json", "Skins"], AppSettings.MigrateLegacyData(from, to));
        Assert.True(File.Exists(Path.Combine(to, "Skins", "a.wsz")));
        File.WriteAllText(Path.Combine(from, "settings.json"), "{}");
        Assert.Empty(AppSettings.MigrateLegacyData(from, to));

        var migrated = AppSettings.Load(Path.Combine(to, "settings.json"));
        Assert.Null(migrated.UpdateChannel);
        Assert.Equal(10, migrated.VolumeStep);
        Assert.Equal(AppSettings.CurrentSettingsVersion, migrated.SettingsVersion);
    }

    [Fact]
    public void TheCoreConfigJoinsTheSettingsAndTheEnvironment()
    {
        var settings = new AppSettings { ManualIps = ["127.0.0.2"], PreferredInterface = "  ", ForcePolling = true, InternetArt = false };
        var config = settings.CoreConfig(new Hashtable
        {
            ["LOCOSONOS_MANUAL_IPS"] = "127.0.0.3, ,127.0.0.4",
            ["LOCOSONOS_DISABLE_SSDP"] = "1",
        });
        Assert.Equal(["127.0.0.2", "127.0.0.3", "127.0.0.4"], config.ManualIps);
        Assert.Equal(["127.0.0.2"], settings.ManualIps);
        Assert.Null(config.PreferredInterface);
        Assert.True(config.DisableSsdp);
        Assert.True(config.ForcePolling);
        Assert.False(config.InternetArt);
        Assert.Equal(AppSettings.CacheDirectory, config.CacheDir);
        Assert.False(settings.CoreConfig(new Hashtable()).DisableSsdp);
    }
}

public sealed class UpdateServiceTests : IDisposable
{
    private readonly TestDispatcher ui = new();

    public void Dispose() => ui.Dispose();

    private sealed class Backend(bool installed, Func<Action<int>, Task<string?>> download) : IUpdateBackend
    {
        public bool IsInstalled => installed;
        public string? InstalledChannel { get; init; }
        public List<string> Checked { get; } = [];
        public bool Applied { get; private set; }

        public Task<string?> CheckAndDownloadAsync(string channel, Action<int> progress, CancellationToken ct)
        {
            Checked.Add(channel);
            return download(progress);
        }

        public void ApplyAndRestart() => Applied = true;
    }

    [Fact]
    public async Task ADownloadReportsProgressAndEndsReadyToRestart()
    {
        var backend = new Backend(true, progress =>
        {
            progress(40);
            progress(100);
            return Task.FromResult<string?>("2.1.0");
        }) { InstalledChannel = "win-arm64-beta" };
        var updates = new UpdateService(backend, new AppSettings(), ui);
        var states = new List<UpdateState>();
        updates.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(updates.State)) states.Add(updates.State); };

        await updates.CheckAsync();
        await ui.Until(() => updates.State == UpdateState.Ready, "ready");
        Assert.Equal([UpdateState.Checking, UpdateState.Downloading, UpdateState.Ready], states.Distinct());
        Assert.Equal(100, updates.Progress);
        Assert.Equal("2.1.0", updates.ReadyVersion);
        Assert.EndsWith("-beta", Assert.Single(backend.Checked));

        await updates.CheckAsync();
        Assert.Single(backend.Checked);
        updates.RestartToUpdate();
        Assert.True(backend.Applied);
    }

    [Fact]
    public async Task NothingNewAndNothingPublishedBothMeanUpToDate()
    {
        var none = new UpdateService(new Backend(true, _ => Task.FromResult<string?>(null)), new AppSettings(), ui);
        await none.CheckAsync();
        var missing = new UpdateService(new Backend(true, _ => Task.FromException<string?>(
            new HttpRequestException("no feed", null, HttpStatusCode.NotFound))), new AppSettings(), ui);
        await missing.CheckAsync();
        Assert.Equal(UpdateState.UpToDate, none.State);
        Assert.Equal(UpdateState.UpToDate, missing.State);
        Assert.Null(missing.Error);
    }

    [Fact]
    public async Task AFailedCheckIsLoggedAndShown()
    {
        var logged = new List<string>();
        var updates = new UpdateService(new Backend(true, _ => Task.FromException<string?>(new IOException("feed unreachable"))),
            new AppSettings(), ui, (what, _) => logged.Add(what));
        await updates.CheckAsync();
        Assert.Equal(UpdateState.Failed, updates.State);
        Assert.Equal("feed unreachable", updates.Error);
        Assert.Equal(["update check"], logged);
    }

    [Fact]
    public async Task WhenNotInstalledNothingIsCheckedOrApplied()
    {
        var backend = new Backend(false, _ => Task.FromResult<string?>("9.9.9"));
        var updates = new UpdateService(backend, new AppSettings(), ui);
        await updates.CheckAsync();
        updates.RestartToUpdate();
        Assert.Equal(UpdateState.Disabled, updates.State);
        Assert.Empty(backend.Checked);
        Assert.False(backend.Applied);
    }
}

public sealed class RetroTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("loco-skins-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Theory]
    [InlineData("[1]")]
    [InlineData("{\"cmd\": 3}")]
    [InlineData("{\"cmd\": \"dance\"}")]
    [InlineData("{\"cmd\": \"seek\", \"positionMs\": -1}")]
    [InlineData("{\"cmd\": \"queuePlay\", \"position\": 0}")]
    [InlineData("{\"cmd\": \"queueMove\", \"from\": 2}")]
    [InlineData("{\"cmd\": \"resize\", \"width\": 0, \"height\": 10}")]
    [InlineData("{\"cmd\": \"setScale\", \"value\": 4}")]
    [InlineData("{\"cmd\": \"setAlwaysOnTop\", \"value\": \"true\"}")]
    [InlineData("{\"cmd\": \"addSkin\", \"name\": \"a\", \"data\": \"%%\"}")]
    [InlineData("{\"cmd\": ")]
    public void ParseRejectsWhatThePageCannotMean(string json) => Assert.Null(RetroCommand.Parse(json));

    [Fact]
    public void ParseReadsEachPayload()
    {
        Assert.Equal(100, RetroCommand.Parse("{\"cmd\":\"volume\",\"value\":250}")!.Value);
        Assert.Equal(1500UL, RetroCommand.Parse("{\"cmd\":\"seek\",\"positionMs\":1500.9}")!.PositionMs);
        var mode = RetroCommand.Parse("{\"cmd\":\"setPlayMode\",\"shuffle\":true,\"repeat\":\"one\"}")!;
        Assert.True(mode.Shuffle);
        Assert.Equal(RepeatMode.Off, mode.Repeat);
        var move = RetroCommand.Parse("{\"cmd\":\"queueMove\",\"from\":2.7,\"to\":5}")!;
        Assert.Equal((2u, 5u), (move.From, move.To));
        var menu = RetroCommand.Parse("{\"cmd\":\"contextMenu\"}")!;
        Assert.Equal((false, true, true), (menu.Equalizer, menu.Playlist, menu.Rooms));
        Assert.Equal([0x50, 0x4B], RetroCommand.Parse("{\"cmd\":\"addSkin\",\"name\":\"a\",\"data\":\"UEs=\"}")!.Data);
    }

    [Fact]
    public void MessagesCarryTheStateTheQueueAndTheWindow()
    {
        Assert.Equal("{\"type\":\"state\",\"group\":null}", RetroMessage.State(null, 0));
        var group = new Group("g", "p1", ["p1"], "Kitchen", TransportState.Playing, new PlayMode(true, RepeatMode.All), false,
            new NowPlaying("Song", null, null, null, 60_000, null, "x-file:1", 1), 1_000, 10_000, 25, false, null, 0, SourceKind.Queue);
        var state = JsonNode.Parse(RetroMessage.State(group, 12_000))!["group"]!;
        Assert.Equal("p1", (string)state["id"]!);
        Assert.Equal("All", (string)state["repeat"]!);
        Assert.Equal(3_000UL, (ulong)state["positionMs"]!);
        Assert.True((bool)state["seekable"]!);
        Assert.Equal("{\"title\":\"Song\",\"durationMs\":60000}", state["track"]!.ToJsonString());

        var queue = JsonNode.Parse(RetroMessage.Queue([new QueueItem(1, "Song", "Band", null, null, null)], null))!;
        Assert.Equal("{\"position\":1,\"title\":\"Song\",\"artist\":\"Band\"}", queue["items"]![0]!.ToJsonString());
        Assert.Null(queue["current"]);
        Assert.Equal("{\"type\":\"window\",\"alwaysOnTop\":true,\"scale\":2,\"zoom\":1.5}", RetroMessage.Window(true, 2, 1.5));
    }

    [Fact]
    public void TheSkinStoreAddsListsAndRemovesSkinFiles()
    {
        var store = new RetroSkinStore(Path.Combine(dir, "Skins"));
        Assert.Equal([RetroSkin.Classic], store.List());
        Assert.Throws<InvalidDataException>(() => store.Add("notes.txt", "hello"u8.ToArray()));

        var zip = store.Add(@"C:\Downloads\Blue Steel.zip", [0x50, 0x4B, 1]);
        Assert.Equal("Blue Steel.wsz", zip.Id);
        Assert.Equal(zip, store.Add("again.wsz", [0x50, 0x4B, 1]));
        var second = store.Add("Blue Steel.wsz", [0x50, 0x4B, 2]);
        Assert.Equal("Blue Steel 2.wsz", second.Id);
        var amber = store.Add("amber_glow.wsz", [0x50, 0x4B, 3]);
        Assert.Equal([RetroSkin.Classic, amber, zip, second], store.List());
        Assert.Equal("amber glow", amber.Name);

        store.Remove(zip);
        store.Remove(RetroSkin.Classic);
        Assert.Equal([RetroSkin.Classic, amber, second], store.List());
    }
}
