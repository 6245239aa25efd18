namespace LocoSonos.Shell;

/// <summary>
/// Lets callers check for the UI thread and post work to it.
/// </summary>
public interface IUiDispatcher
{
    bool HasThreadAccess { get; }

    bool TryEnqueue(Action action);
}
