/*
 * Playback status values for the media session, including a closed state.
 */
namespace LocoSonos.Shell;

public enum MediaStatus
{
    Closed,
    Stopped,
    Playing,
    Paused,
}
