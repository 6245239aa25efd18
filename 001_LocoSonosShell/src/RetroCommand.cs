/*
 * Turns one JSON message string from the page into an immutable record that carries the command
 * name plus only the payload fields that command uses. Any other field keeps its default.
 * Malformed JSON, a missing or non-string "cmd", an unknown command, or a payload that fails its
 * guard all give null rather than an exception. Local helpers read typed values, and each returns
 * null when a key is absent or has the wrong JSON kind, so a failed `when` guard drops through to
 * the default case.
 */
using System.Text.Json;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>
/// A decoded message from <c>index.html</c>, including the window / settings commands
/// (<c>contextMenu</c>, <c>resize</c>, <c>setAlwaysOnTop</c>, <c>setScale</c>,
/// <c>addSkin</c>).
/// </summary>
public sealed record RetroCommand(string Cmd)
{
    /// <summary>
    /// Set only by "seek", in whole milliseconds.
    /// </summary>
    public ulong PositionMs { get; init; }
    /// <summary>
    /// Holds the volume, 0 to 100, for "volume", or the scale, 1 to 3, for "setScale".
    /// </summary>
    public int Value { get; init; }
    public bool Flag { get; init; }

    public bool Shuffle { get; init; }
    public RepeatMode Repeat { get; init; }
    /// <summary>
    /// Position, From and To come through Index, so when set they are always at least 1.
    /// </summary>
    public uint Position { get; init; }
    public uint From { get; init; }
    public uint To { get; init; }

    public string? Id { get; init; }

    public double Width { get; init; }
    public double Height { get; init; }

    // setAlwaysOnTop and setScale reuse Flag and Value — one payload apiece.

    /// <summary>addSkin: the skin's name and its base64-decoded bytes.</summary>
    public string? Name { get; init; }
    public byte[]? Data { get; init; }

    public bool Equalizer { get; init; }
    public bool Playlist { get; init; }
    public bool Rooms { get; init; }

    public static RetroCommand? Parse(string json)
    {
        try
        {
            // The document is disposable, and `root` is only read inside this block.
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // The message must be a JSON object whose "cmd" is a string; an array, a number, or a
            // "cmd" of any other kind is rejected.
            if (root.ValueKind != JsonValueKind.Object ||
                !root.TryGetProperty("cmd", out var cmdEl) ||
                cmdEl.ValueKind != JsonValueKind.String)
            {
                return null;
            }

            // GetString returns non-null for a String-kind element, which the check above ensures.
            string cmd = cmdEl.GetString()!;

            switch (cmd)
            {
                // index.html to the shell
                // -----------------------------------------------------------------
                case "ready":
                case "pause":
                case "stop":
                case "play":
                case "next":
                case "previous":
                case "openMain":
                case "openFavourites":
                case "queueClear":
                case "close":
                case "windowDrag":
                    return new RetroCommand(cmd);

                // A negative position is rejected, and the cast truncates fractions, so 1500.9
                // becomes 1500.
                case "seek" when Number(root, "positionMs") is { } pos && pos >= 0:
                {
                    return new RetroCommand(cmd) { PositionMs = (ulong)pos };
                }
                case "volume" when Number(root, "value") is { } v:
                {
                    // Math.Round rounds ties to even and the result is clamped, so 42.6 gives 43,
                    // 42.5 gives 42, 150 gives 100 and -5 gives 0.
                    return new RetroCommand(cmd) { Value = (int)Math.Clamp(Math.Round(v), 0, 100) };
                }

                // showModal('playmode', ...) posts BOTH in one message.
                case "setPlayMode" when Boolean(root, "shuffle") is { } shuffle &&
                                              String(root, "repeat") is { } rep:
                {
                    // Both keys are required. Any repeat string other than "All" or "One",
                    // including wrong case, becomes Off.
                    return new RetroCommand(cmd)
                    {
                        Shuffle = shuffle,
                        Repeat = rep switch
                        {
                            "All" => RepeatMode.All,
                            "One" => RepeatMode.One,
                            _ => RepeatMode.Off
                        }
                    };
                }

                // The `when` guard applies to both command names.
                case "queueRemove" or "queuePlay" when Index(root, "position") is { } pos:
                {
                    return new RetroCommand(cmd) { Position = pos };
                }
                case "queueMove" when Index(root, "from") is { } from && Index(root, "to") is { } to:
                {
                    return new RetroCommand(cmd) { From = from, To = to };
                }

                case "focusGroup" when String(root, "id") is { } id:
                {
                    return new RetroCommand(cmd) { Id = id };
                }

                // Missing flags: equalizer off, playlist/rooms on.
                case "contextMenu":
                {
                    // Never rejected; each flag that is absent or not a JSON boolean takes the
                    // default shown.
                    return new RetroCommand(cmd)
                    {
                        Equalizer = Boolean(root, "equalizer") ?? false,
                        Playlist = Boolean(root, "playlist") ?? true,
                        Rooms = Boolean(root, "rooms") ?? true
                    };
                }

                // Both dimensions must be positive and are kept unrounded.
                case "resize" when
                    Number(root, "width") is { } w && Number(root, "height") is { } h &&
                    w > 0 && h > 0:
                {
                    return new RetroCommand(cmd) { Width = w, Height = h };
                }

                case "setAlwaysOnTop" when Boolean(root, "value") is { } b:
                {
                    return new RetroCommand(cmd) { Flag = b };
                }
                // The range check runs before the truncating cast, so 2.5 passes and becomes 2,
                // while 3.5 is rejected.
                case "setScale" when Number(root, "value") is { } s && s is >= 1 and <= 3:
                {
                    return new RetroCommand(cmd) { Value = (int)s };
                }

                // Invalid base64 makes TryBase64 return null, which fails the guard, so the whole
                // message is rejected.
                case "addSkin" when
                    String(root, "name") is { } name && String(root, "data") is { } data &&
                    TryBase64(data) is { } bytes:
                {
                    return new RetroCommand(cmd) { Name = name, Data = bytes };
                }

                // Reached for unknown commands and for known ones whose guard failed.
                default:
                    return null;
            }
        }
        catch (JsonException)
        {
            // Only JSON syntax errors are caught here; a bad field type is handled by the
            // null-returning helpers.
            return null;
        }

        // Returns the raw double with no range check; callers apply their own bounds.
        static double? Number(JsonElement el, string key) =>
            el.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Number
                ? v.GetDouble()
                : null;

        // Rejects values below 1, including 0 and negatives, then truncates, so 2.9 gives 2.
        static uint? Index(JsonElement el, string key) =>
            Number(el, key) is { } d && d >= 1 ? (uint)d : null;

        static string? String(JsonElement el, string key) =>
            el.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String
                ? v.GetString()
                : null;

        // Only the JSON literals true and false count; the string "true" or the number 1 gives
        // null.
        static bool? Boolean(JsonElement el, string key) =>
            el.TryGetProperty(key, out var v) && v.ValueKind is JsonValueKind.True or JsonValueKind.False
                ? v.GetBoolean()
                : null;
    }

    /// <summary>
    /// Returns null instead of throwing on malformed input, so it can be used inside a pattern
    /// guard.
    /// </summary>
    private static byte[]? TryBase64(string s)
    {
        try
        {
            return Convert.FromBase64String(s);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
