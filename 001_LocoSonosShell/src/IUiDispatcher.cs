namespace LocoSonos.Shell;

/// <summary>
/// Lets callers check for the UI thread and post work to it.
/// </summary>
public interface IUiDispatcher
{
    bool HasThreadAccess { get; }

    bool TryEnqueue(Action action);
}

internal static class UiDispatcherExtensions
{
    /// <summary>
    /// Runs <paramref name="action"/> on the UI thread: at once when already there, otherwise
    /// posted. The task completes once it has run, or at once if the dispatcher refused it.
    /// </summary>
    public static Task RunAsync(this IUiDispatcher ui, Action action)
    {
        if (ui.HasThreadAccess)
        {
            action();
            return Task.CompletedTask;
        }
        // Continuations run asynchronously, so the awaiting code doesn't resume inside the UI
        // callback.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!ui.TryEnqueue(() => { action(); done.SetResult(); }))
            done.SetResult();
        return done.Task;
    }
}
