using LocoSonos.Ffi.Model;
using LocoSonos.Shell;

namespace LocoSonos;

internal static partial class SmokeTest
{
    /// <summary>
    /// Indexed queue, seek and position on one idle, ungrouped room: play the queue's second
    /// track, seek into it, see the position move on, then pause to leave the room as still as it
    /// was.
    /// </summary>
    static async Task QueueSeek(MainWindow window, AppModel model, Group room, Options o)
    {
        if (room.IsPlaying() || room.MemberIds.Length > 1)
        {
            Log("SKIP phase7: " + room.DisplayName + " is playing or grouped");
            return;
        }

        var id = room.CoordinatorId;
        model.SelectedCoordinatorId = id;
        model.SelectRoute(Route.Rooms);
        model.ShowQueue = true;
        if (model.Core is not { } core) return;
        var queue = await Task.Run(() => core.Queue(id, 0, 100));
        Log($"queue: {queue.Total} tracks");
        if (queue.Total < 2)
        {
            Log("SKIP phase7: " + room.DisplayName + "'s queue has fewer than two tracks");
            return;
        }

        // Positions are 1-based on the wire; the second track is position 2.
        model.QueuePlayAt(2);
        Check(await WaitCore(model, "queue position 2 playing", id,
            g => g.NowPlaying?.QueuePosition == 2 && g.Transport == TransportState.Playing, 15), "play at index");
        await Wait("queue pane loaded", () => window.CurrentQueue is { List.IsLoaded: true }, 10);

        model.Seek(30_000);
        Check(await WaitCore(model, "seek reached 30 s", id,
            g => CoreTypes.DisplayedPositionMs(g, CoreTypes.NowMs(model.Clock)) >= 30_000), "seek");
        await Task.Delay(2000);
        Check(await WaitCore(model, "position moves on while playing", id,
            g => CoreTypes.DisplayedPositionMs(g, CoreTypes.NowMs(model.Clock)) >= 31_500), "position");
        await Shot(window, o, "11-queue-position");

        model.Pause(id);
        Check(await WaitCore(model, "paused again", id,
            g => g.Transport is TransportState.PausedPlayback or TransportState.Stopped, 15), "restore");
    }
}
