/*
 * Implements the update backend with Velopack. A probe manager on the feed reports whether the app
 * is installed and on which channel. CheckAndDownloadAsync creates a channel-specific manager,
 * checks, downloads and remembers the release. ApplyAndRestart relies on that earlier successful
 * download through the same instance and does nothing otherwise.
 */
using LocoSonos.Shell;
using Velopack;

namespace LocoSonos.Desktop;

/// <summary>
/// The Windows seam of <see cref="IUpdateBackend"/>, backed by Velopack.
/// </summary>
internal sealed class VelopackUpdates : IUpdateBackend
{
    private UpdateManager? manager;
    private UpdateInfo? ready;
    private readonly UpdateManager probe = new UpdateManager(Feed);

    /// <summary>
    /// Uses the configured update URL when set, otherwise a built-in feed address.
    /// </summary>
    private static string Feed => App.Options.UpdateUrl ?? "https://updates.example/locosonos/win/";

    public bool IsInstalled => probe.IsInstalled;

    /// <summary>
    /// Null when the app is not installed or no Velopack locator has been set.
    /// </summary>
    public string? InstalledChannel =>
        probe.IsInstalled && Velopack.Locators.VelopackLocator.IsCurrentSet
            ? Velopack.Locators.VelopackLocator.Current.Channel
            : null;

    public async Task<string?> CheckAndDownloadAsync(string channel, Action<int> progress, CancellationToken ct)
    {
        // Replaced on every check with the requested channel. ApplyAndRestart uses this instance.
        manager = new UpdateManager(Feed, new UpdateOptions { ExplicitChannel = channel });
        var info = await manager.CheckForUpdatesAsync();
        if (info is null)
        {
            // No update is available; ready keeps whatever an earlier call stored.
            return null;
        }

        // The check call takes no token, so cancellation is only observed here, before
        // downloading.
        ct.ThrowIfCancellationRequested();
        await manager.DownloadUpdatesAsync(info, progress, ct);
        ready = info;
        return info.TargetFullRelease.Version.ToString();
    }

    public void ApplyAndRestart()
    {
        if (manager is not null && ready is not null)
        {
            manager.ApplyUpdatesAndRestart(ready.TargetFullRelease);
        }
    }
}
