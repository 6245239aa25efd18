using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LocoSonos.Shell;

/// <summary>
/// Checks for, downloads and applies updates through <see cref="IUpdateBackend"/>,
/// on the channel the install belongs to unless the settings override it.
/// </summary>
public sealed partial class UpdateService : ObservableObject
{
    public const string FeedUrl = "https://callalio.com/locosonos/win/";

    /// <summary>How long to wait after starting before the first check — not on the
    /// launch path, where it would add a network round-trip to time-to-first-audio.</summary>
    public static readonly TimeSpan FirstCheck = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan Interval = TimeSpan.FromHours(24);

    [ObservableProperty] public partial UpdateState State { get; private set; }
    [ObservableProperty] public partial string? ReadyVersion { get; private set; }
    [ObservableProperty] public partial int Progress { get; private set; }
    [ObservableProperty] public partial DateTimeOffset? LastCheck { get; private set; }
    [ObservableProperty] public partial string? Error { get; private set; }

    /// <remarks>
    /// <paramref name="log"/> receives the exception of each failed check.
    /// </remarks>
    public UpdateService(
        IUpdateBackend backend, AppSettings settings, IUiDispatcher ui, Action<string, Exception>? log = null)
    {
        this.backend = backend;
        this.settings = settings;
        this.ui = ui;
        this.log = log;
        // When not installed, the state stays Disabled and checks and scheduling do nothing.
        State = backend.IsInstalled ? UpdateState.Idle : UpdateState.Disabled;
    }

    private readonly IUpdateBackend backend;
    private readonly AppSettings settings;
    private readonly IUiDispatcher ui;
    private readonly Action<string, Exception>? log;
    private CancellationTokenSource? loop;

    /// <summary>Which feed this means — <c>win-x64</c> or <c>win-arm64</c> plus
    /// an optional <c>-beta</c>. The architecture is part of the channel.</summary>
    public static string ChannelName(UpdateChannel channel, Architecture arch)
    {
        // Any architecture other than Arm64 uses the x64 feed.
        var feed = arch == Architecture.Arm64 ? "win-arm64" : "win-x64";
        return channel == UpdateChannel.Beta ? $"{feed}-beta" : feed;
    }

    /// <summary>
    /// The channel to check — the override if set, otherwise whatever was installed,
    /// otherwise stable.
    ///
    /// Following the *installed* channel matters: a beta build checking the stable
    /// feed wouldn't update at all, and the user would have to know to switch.
    /// </summary>
    public UpdateChannel EffectiveChannel =>
        settings.UpdateChannel ?? (backend.InstalledChannel?.EndsWith("-beta", StringComparison.OrdinalIgnoreCase) == true
            ? UpdateChannel.Beta
            : UpdateChannel.Stable);

    public string Channel => ChannelName(EffectiveChannel, RuntimeInformation.ProcessArchitecture);

    /// <summary>Schedules checks to follow the setting now: turning it on checks after
    /// <see cref="FirstCheck"/> and then every <see cref="Interval"/>, turning it off stops.</summary>
    public void ApplySettings()
    {
        // The previous loop is cancelled first, so repeated settings changes never leave two loops
        // running.
        loop?.Cancel();
        loop = null;
        if (!backend.IsInstalled || !settings.AutoUpdate) return;

        // The task holds its own token source, so a later call that replaces the loop field
        // cancels this one and no other.
        var cts = loop = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(FirstCheck, cts.Token);
                // CheckAsync catches its own failures, so a failed check doesn't end the loop.
                // Cancellation during a delay leaves through the catch below.
                while (!cts.IsCancellationRequested)
                {
                    await CheckAsync(cts.Token);
                    await Task.Delay(Interval, cts.Token);
                }
            }
            catch (OperationCanceledException) { /* setting turned off, or quitting */ }
        });
    }

    public void Stop() { loop?.Cancel(); loop = null; }

    /// <summary>
    /// One check, downloading any update it finds. Safe to call at any time: it is a
    /// no-op unless the app is installed, or while a check is running or an update is ready.
    /// </summary>
    public async Task CheckAsync(CancellationToken ct = default)
    {
        if (!backend.IsInstalled) return;

        bool busy = false;
        await OnUi(() =>
        {
            // Ready counts as busy, so an update already downloaded isn't fetched again.
            busy = State is UpdateState.Checking or UpdateState.Downloading or UpdateState.Ready;
            if (busy) return;

            State = UpdateState.Checking;
            Error = null;
        });
        // busy is only read after the UI action has run, because OnUi completes only then, or at
        // once if enqueueing fails.
        if (busy) return;

        // Cancellation is caught first so a check interrupted at quit is not
        // reported as a failure.
        try
        {
            // The channel is read once, so a settings change mid-check doesn't switch feeds.
            var channel = Channel;
            var version = await Task.Run(
                () => backend.CheckAndDownloadAsync(
                    channel, p => _ = OnUi(() => { Progress = p; State = UpdateState.Downloading; }), ct),
                ct);

            await OnUi(() =>
            {
                LastCheck = DateTimeOffset.Now;
                ReadyVersion = version;
                State = version is null ? UpdateState.UpToDate : UpdateState.Ready;
            });
        }
        catch (OperationCanceledException) { await OnUi(() => State = UpdateState.Idle); }
        // Nothing published for this channel yet is not a failure worth putting in
        // the user's Settings; keep checking and the first build that lands updates.
        catch (HttpRequestException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            await OnUi(() =>
            {
                LastCheck = DateTimeOffset.Now;
                ReadyVersion = null;
                State = UpdateState.UpToDate;
            });
        }
        catch (Exception e)
        {
            // The failure is logged before the UI is touched, so it is recorded even if the
            // dispatcher is gone.
            log?.Invoke("update check", e);
            await OnUi(() =>
            {
                LastCheck = DateTimeOffset.Now;
                Error = e.Message;
                State = UpdateState.Failed;
            });
        }
    }

    public void RestartToUpdate()
    {
        // This does nothing unless a downloaded update is Ready.
        if (State == UpdateState.Ready) backend.ApplyAndRestart();
    }

    /// <summary>
    /// Run <paramref name="action"/> on the UI thread. Awaitable so a check can't race
    /// its own bookkeeping at the end (<c>LastCheck</c> vs <c>Ready</c>).
    /// </summary>
    private Task OnUi(Action action) => ui.RunAsync(action);
}
