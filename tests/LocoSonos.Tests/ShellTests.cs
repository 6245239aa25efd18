/*
 * Checks the shell screens and room rows that AppModel builds from the engine's sample household,
 * with a fresh model started for each test. Every change of the shell's screen is recorded from
 * the first one on. Each test begins once the rooms screen shows and a core exists, and disposal
 * stops the model before the dispatcher closes.
 */
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Xunit;

namespace LocoSonos.Tests;

/// <summary>The shell as the app joins it: AppModel with its own core factory over the stand-in engine.</summary>
public sealed class ShellTests : IAsyncLifetime
{
    private readonly TestDispatcher ui = new();
    private AppModel model = null!;
    private ShellViewModel shell = null!;
    private readonly List<ShellScreen> screens = [];

    public async Task InitializeAsync()
    {
        await ui.Run(() =>
        {
            model = new AppModel(ui);
            shell = new ShellViewModel(model);
            // The first screen is recorded before the handler is attached, so the list starts with
            // the initial screen.
            screens.Add(shell.Screen);
            shell.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(shell.Screen)) screens.Add(shell.Screen);
            };
            model.Start(FfiTests.Config());
        });
        await ui.Until(() => shell.Screen == ShellScreen.Rooms && model.Core is not null, "the rooms screen");
    }

    public async Task DisposeAsync()
    {
        await await ui.Run(model.Stop);
        ui.Dispose();
    }

    [Fact]
    public async Task StartGoesFromDiscoveringToTheRoomsOfTheDataFile()
    {
        Assert.Equal([ShellScreen.Discovering, ShellScreen.Rooms], screens);
        await ui.Run(() =>
        {
            Assert.Equal(2, shell.Rooms.Sections.Count);
            var rows = shell.Rooms.Sections.SelectMany(s => s.Groups).ToList();
            var living = Assert.Single(rows, r => r.CoordinatorId == "p-living");
            Assert.Equal(["Living Room", "Kitchen"], living.Members.Select(m => m.RoomName));
            Assert.Equal([28.0, 34.0], living.Members.Select(m => m.Volume));
            // The group volume 31 is the average of 28 and 34.
            Assert.Equal(31, living.Volume);
            Assert.True(living.IsPlaying);
            Assert.Equal("Salt and Static — The Paper Lanterns", living.Subtitle);
            var den = Assert.Single(rows, r => r.CoordinatorId == "p-den");
            Assert.Equal(["Den", "Bedroom"], den.Members.Select(m => m.RoomName));
            // The den's first member cannot have its volume set.
            Assert.False(den.Members[0].CanSetVolume);
            Assert.True(den.Members[1].Muted);
            Assert.Contains(rows, r => r.DisplayName == "Workshop");
            // Groups the shell cannot show are listed only by name, outside the sections.
            Assert.Equal(["Cabin + Porch"], shell.Rooms.Unsupported);
        });
    }

    [Fact]
    public async Task FocusingARoomReachesTheCore()
    {
        var before = await ui.Run(() => model.FindGroup("p-office")!.PositionSampledAtMs);
        await ui.Run(() => model.SelectedCoordinatorId = "p-office");
        // The engine answers a new focus by reading that group afresh.
        await ui.Until(() => model.FindGroup("p-office")!.PositionSampledAtMs > before, "the focused group read again");
        await ui.Run(() =>
        {
            var index = model.OrderedGroups.ToList().FindIndex(g => g.CoordinatorId == "p-den");
            // Select takes an index into OrderedGroups and sets the selected coordinator from it.
            model.Select(index);
            Assert.Equal("p-den", model.SelectedCoordinatorId);
            Assert.Equal("p-den", shell.Focused.CoordinatorId);
            Assert.Equal(["Den", "Bedroom"], shell.Focused.Members.Select(m => m.RoomName));
            Assert.True(shell.Rooms.Row("p-den")!.FocusMark);
        });
    }

    [Fact]
    public async Task StopShutsTheCoreDown()
    {
        var core = await ui.Run(() => model.Core!);
        await await ui.Run(model.Stop);
        // After Stop, the old core throws on use, so nothing can reach it.
        Assert.Throws<ObjectDisposedException>(() => core.Snapshot());
        await ui.Run(() =>
        {
            Assert.Null(model.Core);
            Assert.Empty(model.Households);
        });
    }
}
