using System.Threading.Channels;

namespace LocoSonos.Shell;

/// <summary>One serial lane for sends whose order is observable on the wire: a volume ramp steps sequentially,
/// and a STRANDED burst of clicks in the pool's parallel lanes lands in whatever order its runs interleave.</summary>
internal sealed class CommandQueue
{
	/// <summary>
	/// Unbounded, so Enqueue never blocks and TryWrite fails only after Complete.
	/// </summary>
	private readonly Channel<Action> jobs = Channel.CreateUnbounded<Action>(new() { SingleReader = true });
	public CommandQueue()
		=> Worker = Task.Run(async () => { await foreach (var job in jobs.Reader.ReadAllAsync()) job(); });
	public Task Worker { get; }
	public void Enqueue(Action job) => jobs.Writer.TryWrite(job);
	/// <summary>
	/// Jobs already queued still run; Worker finishes once they drain.
	/// </summary>
	public void Complete() => jobs.Writer.TryComplete();
}
