/*
 * Fixed content directory object ids for the shell's browse roots.
 */
namespace LocoSonos.Shell;

/// <summary>Well-known content directory object ids.</summary>
public static class ObjectIds
{
    /// <summary>
    /// Opaque id strings, used as given.
    /// </summary>
    public const string Favourites = "FV:2";
    public const string SonosPlaylists = "SQ:";
    public const string Radio = "R:0/0";
    public const string Shares = "S:";
    public const string Library = "A:";
}
