namespace LocoSonos.Shell;

/// <summary>
/// Runs at most one action per interval. A call inside the interval replaces the
/// pending action, and only the latest one runs once the interval has passed.
/// </summary>
public sealed class Throttle
{
    public Throttle(IUiDispatcher ui, TimeSpan interval, TimeProvider clock)
    {
        this.ui = ui;
        this.interval = interval;
        this.clock = clock;
    }

    private readonly IUiDispatcher ui;
    private readonly TimeSpan interval;
    private readonly TimeProvider clock;

    // Read and written on the UI thread only: both paths arrive there, and the delayed
    // callback marshals through the dispatcher — so there is no lock to get wrong.
    private Action? pending;
    private DateTimeOffset? lastFire;
    private bool scheduled;

    public void Call(Action action)
    {
        // The latest action always wins; an earlier one still waiting is dropped and never runs.
        pending = action;
        // A delayed Fire is already queued, and it will run the action just stored.
        if (scheduled) return;

        var now = clock.GetUtcNow();
        // The first call, or one after the interval has passed, runs at once.
        if (lastFire is { } last && now - last < interval)
        {
            scheduled = true;
            // A continuation, not a Result wait: this runs on the UI thread and the
            // marshal is back to it, so blocking would deadlock straight away.
            Task.Delay(last + interval - now, clock)
                .ContinueWith(_ => ui.TryEnqueue(Fire), TaskScheduler.Default);
        }
        else Fire();
    }

    private void Fire()
    {
        scheduled = false;
        // The window is measured from when an action actually ran, not from when it was requested.
        lastFire = clock.GetUtcNow();
        var action = pending;
        pending = null;
        action?.Invoke();
    }
}
