using System.Linq;

namespace LocoSonos;

/// <summary>
/// Command-line switches. Parsed by hand.
///   --smoke-test                     run headless: discover, snapshot, exit with code 1 on no devices
///   --log &lt;path&gt;                      write log here (overrides the default location)
///   --screenshot &lt;path&gt;                when running the window, save a PNG of it after it has been laid out
///   --group-room &lt;name&gt;                for --smoke-test only: join this room to another and leave again
///   --play-room &lt;name&gt;                 for --smoke-test only: exercise Play/Pause/Stop on this room (Spotify or a stream),
///                                         then restore what was playing
///   --watch-room &lt;name&gt; [--watch-s n]  for --smoke-test only: poll this room's state for n seconds (default 20)
///   --settings &lt;path&gt;                  read/write the settings JSON here instead of the LocalAppData default
///   --manual-ips 192.168.1.10,...     probe these addresses, merged with SSDP discovery
///   --no-ssdp                         skip SSDP; use --manual-ips only
///   --force-polling                   for --smoke-test only: skip the UPnP event subscriber, poll instead
///   --browse [--search &lt;term&gt;]         for --smoke-test only: exercise ContentDirectory Browse -- the browseable-room
///                                         path or Search, which scans every room
///   --content-room &lt;name&gt; [--station &lt;name&gt;] [--album-search &lt;term&gt;]
///                                     for --smoke-test only: favourites management; the optional
///                                     station smoke and album Search must be requested explicitly
///   --phase6-room &lt;name&gt;              for --smoke-test only: alarms, sleep timer and line-in on this room
///   --phase7-room &lt;name&gt;              for --smoke-test only: indexed queue/seek/position smoke
///   --background                      start hidden to tray
///   --retro                           start with the retro player shown
///   --retro-room &lt;name&gt;                for --smoke-test only: exercise the retro player state core (browse/play)
///   --retro-view &lt;name&gt;                for --smoke-test only: focus this room before the retro player opens
///   --update-url &lt;url&gt;                 validate and stage this release manifest
///   --update-now                      install staged update; otherwise restart onto it
///   --launch-check                    test public hosted update.json during startup
/// </summary>
public sealed record Options(
    bool SmokeTest,
    string? Log,
    string? Screenshot,
    string? GroupRoom,
    string? PlayRoom,
    string? WatchRoom,
    int WatchSeconds,
    string? SettingsPath,
    string[] ManualIps,
    bool NoSsdp,
    bool ForcePolling,
    bool Browse,
    string SearchTerm,
    string? ContentRoom,
    string? Station,
    string? AlbumSearch,
    string? AlarmsRoom,
    string? QueueRoom,
    bool Background,
    bool Retro = false,   // start with the retro player shown
    string? RetroRoom = null,   // --smoke-test only -- exercise the retro player state core
    string? RetroView = null,   // --smoke-test only -- focus this room before the retro player opens
    string? UpdateUrl = null,   // --smoke-test updater contract
    bool UpdateNow = false,
    bool LaunchCheck = false)
{
    /// <summary>
    /// Parses by exact token lookup: switch order is free, unknown tokens are ignored, and only the
    /// first occurrence of a repeated switch counts. Nothing is validated here beyond the integer
    /// parse of --watch-s.
    /// </summary>
    public static Options Parse(string[] argv)
    {
        // Returns the token after the first exact match of name, or null when the switch is absent
        // or is the last token. The next token is taken as-is, so "--log --retro" yields "--retro"
        // as the log path.
        string? Value(string name)
        {
            var index = System.Array.IndexOf(argv, name);
            return index >= 0 && index + 1 < argv.Length ? argv[index + 1] : null;
        }

        // Plain switches are true only when the exact token is present; "--retro-room" does not
        // set Retro, because Contains compares whole tokens.
        return new Options(
            SmokeTest: argv.Contains("--smoke-test"),
            Log: Value("--log"),
            Screenshot: Value("--screenshot"),
            GroupRoom: Value("--group-room"),
            PlayRoom: Value("--play-room"),
            WatchRoom: Value("--watch-room"),
            WatchSeconds: int.TryParse(Value("--watch-s"), out var s) ? s : 20,
            SettingsPath: Value("--settings"),
            ManualIps: Value("--manual-ips")?.Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
                       ?? [],
            NoSsdp: argv.Contains("--no-ssdp"),
            ForcePolling: argv.Contains("--force-polling"),
            Browse: argv.Contains("--browse"),
            SearchTerm: Value("--search") ?? "loop",
            ContentRoom: Value("--content-room"),
            Station: Value("--station"),
            AlbumSearch: Value("--album-search"),
            AlarmsRoom: Value("--phase6-room"),
            QueueRoom: Value("--phase7-room"),
            Background: argv.Contains("--background"),
            Retro: argv.Contains("--retro"),
            RetroRoom: Value("--retro-room"),
            RetroView: Value("--retro-view"),
            UpdateUrl: Value("--update-url"),
            UpdateNow: argv.Contains("--update-now"),
            LaunchCheck: argv.Contains("--launch-check"));
    }
}
