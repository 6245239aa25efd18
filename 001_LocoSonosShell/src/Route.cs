/*
 * Destinations the shell can navigate to.
 */
namespace LocoSonos.Shell;

public enum Route
{
    Rooms,
    Favourites,
    Playlists,
    Radio,
    Library,
    Search,
    Alarms,
}
