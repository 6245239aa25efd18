/*
 * Checks UpdateService against a backend whose check and download run a given delegate, and which
 * records each channel checked and whether an update was applied. The service posts its state on
 * the dispatcher, moving through Checking and Downloading to Ready or UpToDate, to Failed with an
 * error, or to Disabled when nothing is installed.
 */
using System.Net;
using LocoSonos.Shell;
using Xunit;

namespace LocoSonos.Tests;

public sealed class UpdateServiceTests : IDisposable
{
    private readonly TestDispatcher ui = new();

    public void Dispose() => ui.Dispose();

    /// <summary>
    /// The download delegate receives the progress callback and returns the version ready to
    /// install, or null.
    /// </summary>
    private sealed class Backend(bool installed, Func<Action<int>, Task<string?>> download) : IUpdateBackend
    {
        public bool IsInstalled => installed;
        public string? InstalledChannel { get; init; }
        public List<string> Checked { get; } = [];
        public bool Applied { get; private set; }

        public Task<string?> CheckAndDownloadAsync(string channel, Action<int> progress, CancellationToken ct)
        {
            Checked.Add(channel);
            return download(progress);
        }

        public void ApplyAndRestart() => Applied = true;
    }

    [Fact]
    public async Task ADownloadReportsProgressAndEndsReadyToRestart()
    {
        var backend = new Backend(true, progress =>
        {
            progress(40);
            progress(100);
            return Task.FromResult<string?>("2.1.0");
        }) { InstalledChannel = "win-arm64-beta" };
        var updates = new UpdateService(backend, new AppSettings(), ui);
        var states = new List<UpdateState>();
        // Progress reports may raise State more than once, so the test compares the distinct
        // states.
        updates.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(updates.State)) states.Add(updates.State); };

        await updates.CheckAsync();
        await ui.Until(() => updates.State == UpdateState.Ready, "ready");
        Assert.Equal([UpdateState.Checking, UpdateState.Downloading, UpdateState.Ready], states.Distinct());
        Assert.Equal(100, updates.Progress);
        Assert.Equal("2.1.0", updates.ReadyVersion);
        // The channel checked ends in -beta, like the installed channel.
        Assert.EndsWith("-beta", Assert.Single(backend.Checked));

        await updates.CheckAsync();
        // Once an update is Ready, checking again does not call the backend.
        Assert.Single(backend.Checked);
        updates.RestartToUpdate();
        Assert.True(backend.Applied);
    }

    [Fact]
    public async Task NothingNewAndNothingPublishedBothMeanUpToDate()
    {
        var none = new UpdateService(new Backend(true, _ => Task.FromResult<string?>(null)), new AppSettings(), ui);
        await none.CheckAsync();
        var missing = new UpdateService(new Backend(true, _ => Task.FromException<string?>(
            new HttpRequestException("no feed", null, HttpStatusCode.NotFound))), new AppSettings(), ui);
        await missing.CheckAsync();
        Assert.Equal(UpdateState.UpToDate, none.State);
        Assert.Equal(UpdateState.UpToDate, missing.State);
        Assert.Null(missing.Error);
    }

    [Fact]
    public async Task AFailedCheckIsLoggedAndShown()
    {
        var logged = new List<string>();
        var updates = new UpdateService(new Backend(true, _ => Task.FromException<string?>(new IOException("feed unreachable"))),
            new AppSettings(), ui, (what, _) => logged.Add(what));
        await updates.CheckAsync();
        Assert.Equal(UpdateState.Failed, updates.State);
        Assert.Equal("feed unreachable", updates.Error);
        // The failure is logged once, under "update check", and its message becomes Error.
        Assert.Equal(["update check"], logged);
    }

    [Fact]
    public async Task WhenNotInstalledNothingIsCheckedOrApplied()
    {
        var backend = new Backend(false, _ => Task.FromResult<string?>("9.9.9"));
        var updates = new UpdateService(backend, new AppSettings(), ui);
        await updates.CheckAsync();
        updates.RestartToUpdate();
        // Without an installation, the state stays Disabled, and neither the check nor the restart
        // reaches the backend.
        Assert.Equal(UpdateState.Disabled, updates.State);
        Assert.Empty(backend.Checked);
        Assert.False(backend.Applied);
    }
}
