/*
 * Checks RetroCommand parsing of JSON sent by the page, the JSON messages RetroMessage builds for
 * it, and RetroSkinStore's files in a temp directory deleted after each test. Parse returns null
 * for anything it cannot read as a valid command. It clamps or truncates numbers it can still use.
 */
using System.Text.Json.Nodes;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Xunit;

namespace LocoSonos.Tests;

public sealed class RetroTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("loco-skins-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Theory]
    [InlineData("[1]")]
    [InlineData("{\"cmd\": \"dance\"}")]
    [InlineData("{\"cmd\": \"seek\", \"positionMs\": -1}")]
    [InlineData("{\"cmd\": \"queuePlay\", \"position\": 0}")]
    [InlineData("{\"cmd\": \"resize\", \"width\": 0, \"height\": 10}")]
    [InlineData("{\"cmd\": \"setScale\", \"value\": 4}")]
    [InlineData("{\"cmd\": \"setAlwaysOnTop\", \"value\": \"true\"}")]
    [InlineData("{\"cmd\": \"addSkin\", \"name\": \"a\", \"data\": \"%%\"}")]
    [InlineData("{\"cmd\": ")]
    public void ParseRejectsWhatThePageCannotMean(string json) => Assert.Null(RetroCommand.Parse(json));

    [Fact]
    public void ParseReadsEachPayload()
    {
        // A volume of 250 is clamped to 100.
        Assert.Equal(100, RetroCommand.Parse("{\"cmd\":\"volume\",\"value\":250}")!.Value);
        // A fractional position is truncated, so 1500.9 becomes 1500.
        Assert.Equal(1500UL, RetroCommand.Parse("{\"cmd\":\"seek\",\"positionMs\":1500.9}")!.PositionMs);
        var mode = RetroCommand.Parse("{\"cmd\":\"setPlayMode\",\"shuffle\":true,\"repeat\":\"one\"}")!;
        Assert.True(mode.Shuffle);
        Assert.Equal(RepeatMode.Off, mode.Repeat);
        var move = RetroCommand.Parse("{\"cmd\":\"queueMove\",\"from\":2.7,\"to\":5}")!;
        // Move positions are truncated too: 2.7 becomes 2.
        Assert.Equal((2u, 5u), (move.From, move.To));
        var menu = RetroCommand.Parse("{\"cmd\":\"contextMenu\"}")!;
        // With no flags given, the context menu shows the playlist and rooms but not the
        // equalizer.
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
        // The position is projected forward while playing: 1_000 sampled at 10_000, read at
        // 12_000, gives 1_000 + 2_000 = 3_000.
        Assert.Equal(3_000UL, (ulong)state["positionMs"]!);
        Assert.True((bool)state["seekable"]!);
        // Null track fields are left out of the JSON.
        Assert.Equal("{\"title\":\"Song\",\"durationMs\":60000}", state["track"]!.ToJsonString());

        var queue = JsonNode.Parse(RetroMessage.Queue([new QueueItem(1, "Song", "Band", null, null, null)], null))!;
        Assert.Equal("{\"position\":1,\"title\":\"Song\",\"artist\":\"Band\"}", queue["items"]![0]!.ToJsonString());
        // No current item means the queue message has no current value.
        Assert.Null(queue["current"]);
        Assert.Equal("{\"type\":\"window\",\"alwaysOnTop\":true,\"scale\":2,\"zoom\":1.5}", RetroMessage.Window(true, 2, 1.5));
    }

    [Fact]
    public void TheSkinStoreAddsListsAndRemovesSkinFiles()
    {
        var store = new RetroSkinStore(Path.Combine(dir, "Skins"));
        // A new store lists only the classic skin.
        Assert.Equal([RetroSkin.Classic], store.List());
        // Data that does not start with bytes 0x50 0x4B is rejected.
        Assert.Throws<InvalidDataException>(() => store.Add("notes.txt", "hello"u8.ToArray()));

        var zip = store.Add(@"C:\Downloads\Blue Steel.zip", [0x50, 0x4B, 1]);
        // The directory part is dropped and a .zip name is stored as .wsz.
        Assert.Equal("Blue Steel.wsz", zip.Id);
        // Adding the same bytes under another name returns the skin already stored.
        Assert.Equal(zip, store.Add("again.wsz", [0x50, 0x4B, 1]));
        var second = store.Add("Blue Steel.wsz", [0x50, 0x4B, 2]);
        // The same name with different bytes gets " 2" before the extension.
        Assert.Equal("Blue Steel 2.wsz", second.Id);
        var amber = store.Add("amber_glow.wsz", [0x50, 0x4B, 3]);
        Assert.Equal([RetroSkin.Classic, amber, zip, second], store.List());
        // The shown name drops the extension and turns underscores into spaces.
        Assert.Equal("amber glow", amber.Name);

        store.Remove(zip);
        // Removing the classic skin leaves it in the list.
        store.Remove(RetroSkin.Classic);
        Assert.Equal([RetroSkin.Classic, amber, second], store.List());
    }
}
