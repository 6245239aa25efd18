using System.Collections.Concurrent;
using LocoSonos.Shell;

namespace LocoSonos.Tests;

/// <summary>The UI thread of the tests: posted work runs in order on one thread of its own.</summary>
public sealed class TestDispatcher : IUiDispatcher, IDisposable
{
    private readonly BlockingCollection<Action> work = new();
    private readonly Thread thread;
    private Exception? failure;

    public TestDispatcher()
    {
        thread = new Thread(() =>
        {
            foreach (var action in work.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { failure ??= e; }
            }
        }) { IsBackground = true };
        thread.Start();
    }

    public bool HasThreadAccess => Thread.CurrentThread == thread;

    public bool TryEnqueue(Action action)
    {
        try { work.Add(action); return true; }
        catch (InvalidOperationException) { return false; }
    }

    /// <summary>Runs f on the UI thread and hands back its result.</summary>
    public Task<T> Run<T>(Func<T> f)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        TryEnqueue(() =>
        {
            try { done.SetResult(f()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task;
    }

    public Task Run(Action action) => Run(() => { action(); return true; });

    /// <summary>Waits until the condition, read on the UI thread, holds.</summary>
    public async Task Until(Func<bool> condition, string what, double seconds = 10)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!await Run(condition))
        {
            if (failure is { } e) throw new InvalidOperationException("the UI thread failed", e);
            if (DateTime.UtcNow > deadline) throw new TimeoutException(what);
            await Task.Delay(20);
        }
    }

    public void Dispose() => work.CompleteAdding();
}
