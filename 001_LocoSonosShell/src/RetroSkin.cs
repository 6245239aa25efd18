using System.IO;

namespace LocoSonos.Shell;

/// <summary>
/// A skin the Retro player can draw with. The built-in skin is served from one
/// virtual host and the user's imported skins from another.
/// </summary>
public sealed record RetroSkin(string Id, string Name)
{
    /// <summary>The built-in skin's id — also its file name.</summary>
    public const string ClassicId = "locosonos-classic.wsz";

    /// <summary>
    /// Classic's id is ClassicId, which is what makes Url route it to AppHost rather than
    /// SkinsHost.
    /// </summary>
    public static readonly RetroSkin Classic = new(ClassicId, "LocoSonos Classic");

    /// <summary>
    /// The virtual host that serves the built-in resources — <i>the same address as the
    /// player</i>, since its skin comes from the executable rather than disk.
    /// </summary>
    public const string AppHost = "retro.locosonos.example";

    /// <summary>
    /// The virtual host that serves imported skins.
    /// </summary>
    public const string SkinsHost = "skins.locosonos.example";

    /// <summary>Where the player fetches this skin's archive from.</summary>
    public string Url => Id == ClassicId
        ? $"https://{AppHost}/skins/{ClassicId}"
        : $"https://{SkinsHost}/{Uri.EscapeDataString(Id)}";
}

/// <summary>
/// The user's own skins, held as the real files they'd share and back up — not
/// paths in a setting. The built-in skin isn't here because it isn't a file at all:
/// it's served by the player so it's there however the window was opened.
/// </summary>
public sealed class RetroSkinStore
{
    public RetroSkinStore(string directory) => Directory = directory;
    public string Directory { get; }

    public static string DefaultDirectory => Path.Combine(AppSettings.DataDirectory, "Skins");

    /// <summary>Every skin, classic first, the rest by name.</summary>
    public IReadOnlyList<RetroSkin> List()
    {
        // Only .wsz and .zip files count, matched case-insensitively. A missing directory yields
        // just the built-in skin rather than an error.
        IEnumerable<RetroSkin> downloaded = System.IO.Directory.Exists(Directory)
            ? System.IO.Directory.EnumerateFiles(Directory)
                .Where(f => Path.GetExtension(f).ToLowerInvariant() is ".wsz" or ".zip")
                .Select(f => new RetroSkin(Path.GetFileName(f), DisplayName(Path.GetFileName(f))))
                .OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase)
            : [];
        // The built-in skin is always at index 0, and Add relies on that when it skips it.
        return [RetroSkin.Classic, .. downloaded];
    }

    /// <summary>
    /// This rescans the directory on every call, so callers in a loop pay for a listing each time.
    /// </summary>
    public RetroSkin? Find(string id) => List().FirstOrDefault(s => s.Id == id);

    /// <summary>
    /// Add a skin file. A .zip is renamed to .wsz, which is what a skin *is* — the same
    /// contents under another file name.
    /// </summary>
    public RetroSkin Add(string name, byte[] data)
    {
        // A .wsz and a renamed .zip are both ZIP archives; anything else is a mistake.
        if (data.Length < 2 || data[0] != 0x50 || data[1] != 0x4B)
            throw new InvalidDataException($"“{name}” isn't a skin file (.wsz or .zip).");

        // Adding bytes we already have returns that skin rather than a second copy.
        foreach (var existing in List().Skip(1)) // index 0 is the built-in
        {
            // Lengths are compared first, so only files of the same size are read in full.
            var path = Path.Combine(Directory, existing.Id);
            if (new FileInfo(path).Length == data.Length
                && File.ReadAllBytes(path).AsSpan().SequenceEqual(data))
                return existing;
        }

        // The directory may not exist yet, because List tolerates its absence.
        System.IO.Directory.CreateDirectory(Directory);
        var stem = SafeBaseName(name);
        var id = stem + ".wsz";
        // Taken names get a counter, e.g. "Skin.wsz" then "Skin 2.wsz" then "Skin 3.wsz".
        // ClassicId is never used, so an import can't share the built-in skin's id.
        for (var n = 2; File.Exists(Path.Combine(Directory, id)) || id == RetroSkin.ClassicId; n++)
            id = $"{stem} {n}.wsz";
        File.WriteAllBytes(Path.Combine(Directory, id), data);
        return new RetroSkin(id, DisplayName(id));
    }

    public void Remove(RetroSkin skin)
    {
        if (skin.Id == RetroSkin.ClassicId) return; // built in, nothing to remove

        // GetFileName keeps only the last path part, so an id carrying directories still resolves
        // inside Directory.
        var path = Path.Combine(Directory, Path.GetFileName(skin.Id));
        if (File.Exists(path)) File.Delete(path);
    }

    public static string SafeBaseName(string name)
    {
        // Both separators are split on whatever the platform, e.g. @"C:\x\My Skin.zip" gives "My
        // Skin".
        var bare = Path.GetFileNameWithoutExtension(Path.GetFileName(name.Replace('\\', '/').Split('/').Last()));
        var safe = new string(bare.Select(ch => char.IsLetterOrDigit(ch) || " -_.()".Contains(ch) ? ch : '_').ToArray()).Trim();
        // A name with nothing left falls back to "Skin". Longer names are cut to 80 characters.
        return safe.Length == 0 ? "Skin" : safe[..Math.Min(80, safe.Length)];
    }

    /// <summary>
    /// The name shown for a file, e.g. "My_Skin 2.wsz" becomes "My Skin 2".
    /// </summary>
    public static string DisplayName(string file) =>
        Path.GetFileNameWithoutExtension(file).Replace('_', ' ');
}
