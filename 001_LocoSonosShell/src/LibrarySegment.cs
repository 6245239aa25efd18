/*
 * Browse segments of the music library shown by the shell.
 */
namespace LocoSonos.Shell;

public enum LibrarySegment
{
    Artists,
    AlbumArtists,
    Albums,
    Tracks,
    Genres,
    Composers,
    Folders,
}
