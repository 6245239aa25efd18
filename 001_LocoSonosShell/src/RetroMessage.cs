/*
 * Builds the JSON strings the shell posts to the page, each an object whose "type" key names the
 * message. Every method builds a node tree and serializes it in one step. Optional track and
 * queue-item fields are left out when they have no value, while "group", "track", "current" and
 * "focused" are written as explicit null. Repeat modes use the same "All", "One" and "Off" strings
 * that RetroCommand parses for "setPlayMode".
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>
/// Builds the shell→page JSON messages, with camel-cased keys.
/// </summary>
public static class RetroMessage
{
    /// <summary>
    /// With no group the message is still sent, as {"type":"state","group":null}, so the page can
    /// clear its display.
    /// </summary>
    public static string State(Group? g, ulong nowMs)
    {
        if (g is null)
        {
            return new JsonObject { ["type"] = "state", ["group"] = null }.ToJsonString();
        }

        // Stays null when nothing is playing, and is then emitted as "track": null.
        JsonNode? track = null;

        if (g.NowPlaying is { } np)
        {
            // Title is always written; artist, album, station and duration are added only when
            // present.
            var t = new JsonObject { ["title"] = np.Title };
            if (np.Artist is { } artist)
            {
                t["artist"] = artist;
            }
            if (np.Album is { } album)
            {
                t["album"] = album;
            }
            if (np.Station is { } station)
            {
                t["station"] = station;
            }
            if (np.DurationMs is { } ms)
            {
                t["durationMs"] = ms;
            }
            track = t;
        }

        // Any transport state not listed, like any repeat mode not listed, is written as the
        // default string. "sampledAt" carries the same nowMs that was passed for the position.
        return new JsonObject
        {
            ["type"] = "state",
            ["group"] = new JsonObject
            {
                ["id"] = g.CoordinatorId,
                ["name"] = g.DisplayName,
                ["transport"] = g.Transport switch
                {
                    TransportState.Playing => "Playing",
                    TransportState.PausedPlayback => "PausedPlayback",
                    TransportState.Transitioning => "Transitioning",
                    _ => "Stopped"
                },
                ["shuffle"] = g.PlayMode.Shuffle,
                ["repeat"] = g.PlayMode.Repeat switch
                {
                    RepeatMode.All => "All",
                    RepeatMode.One => "One",
                    _ => "Off"
                },
                ["volume"] = (int)g.GroupVolume,
                ["muted"] = g.GroupMuted,
                ["positionMs"] = CoreTypes.DisplayedPositionMs(g, nowMs),
                ["sampledAt"] = nowMs,
                ["seekable"] = CoreTypes.IsSeekable(g),
                ["usesQueue"] = CoreTypes.UsesQueue(g),
                ["track"] = track
            }
        }.ToJsonString();
    }

    /// <summary>
    /// Items keep their enumeration order. A null current is written as JSON null rather than being
    /// left out.
    /// </summary>
    public static string Queue(IEnumerable<QueueItem> items, uint? current)
    {
        var array = new JsonArray();
        foreach (var q in items)
        {
            // Artist and duration are left out for items that lack them.
            var o = new JsonObject { ["position"] = q.Position, ["title"] = q.Title };
            if (q.Artist is { } artist)
            {
                o["artist"] = artist;
            }
            if (q.DurationMs is { } ms)
            {
                o["durationMs"] = ms;
            }
            array.Add(o);
        }

        return new JsonObject
        {
            ["type"] = "queue",
            ["items"] = array,
            ["current"] = current is { } c ? JsonValue.Create(c) : null
        }.ToJsonString();
    }

    /// <summary>
    /// Lists each group's id, name and playing flag. A null focused id is written as "focused":
    /// null.
    /// </summary>
    public static string Groups(IEnumerable<Group> groups, string? focused)
    {
        var array = new JsonArray();
        foreach (var g in groups)
        {
            array.Add(new JsonObject
            {
                ["id"] = g.CoordinatorId,
                ["name"] = g.DisplayName,
                ["playing"] = CoreTypes.IsPlaying(g)
            });
        }

        return new JsonObject
        {
            ["type"] = "groups",
            ["items"] = array,
            ["focused"] = focused
        }.ToJsonString();
    }

    /// <summary>
    /// Asks the page to toggle the window named by id.
    /// </summary>
    public static string ToggleWindow(string id) =>
        new JsonObject { ["type"] = "toggleWindow", ["id"] = id }.ToJsonString();

    /// <summary>
    /// Tells the page a skin's name and the URL it loads from.
    /// </summary>
    public static string Skin(RetroSkin skin) =>
        new JsonObject { ["type"] = "skin", ["name"] = skin.Name, ["url"] = skin.Url }.ToJsonString();

    /// <summary>
    /// Sends the always-on-top flag, the integer scale and the zoom factor together in one message.
    /// </summary>
    public static string Window(bool alwaysOnTop, int scale, double zoom) =>
        new JsonObject
        {
            ["type"] = "window",
            ["alwaysOnTop"] = alwaysOnTop,
            ["scale"] = scale,
            ["zoom"] = zoom
        }.ToJsonString();
}
