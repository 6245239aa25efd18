/*
 * Update channel choices and the states an update check passes through.
 */
namespace LocoSonos.Shell;

public enum UpdateChannel
{
    Stable,
    Beta,
}

public enum UpdateState
{
    Disabled,
    Idle,
    Checking,
    Downloading,
    UpToDate,
    Ready,
    Failed,
}
