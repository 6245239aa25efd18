/*
 * Update backend contract: installation state, checking and downloading a channel, applying
 * updates.
 */
namespace LocoSonos.Shell;

public interface IUpdateBackend
{
    bool IsInstalled { get; }

    string? InstalledChannel { get; }

    /// <summary>
    /// Reports download progress through an integer callback and can be cancelled.
    /// </summary>
    Task<string?> CheckAndDownloadAsync(string channel, Action<int> progress, CancellationToken ct);

    void ApplyAndRestart();
}
