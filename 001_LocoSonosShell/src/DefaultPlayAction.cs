/*
 * Choices for what a default play action does with the queue.
 */
namespace LocoSonos.Shell;

public enum DefaultPlayAction
{
    ReplaceQueue,
    PlayNext,
    AddToEnd,
}
