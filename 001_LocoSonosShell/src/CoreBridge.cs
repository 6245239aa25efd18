using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>The closed set of UI-applied events crossing the FFI seam.</summary>
public abstract record CoreEvent
{
	public sealed record Snapshot(Household[] Households) : CoreEvent;
	public sealed record Delta(StateDelta Value) : CoreEvent;
	public sealed record Status(CoreStatus Value) : CoreEvent;
}

/// <summary>Implements the UniFFI listener. Rust calls these on its own threads; everything is posted to the UI
/// thread immediately so the mirrored store is mutated only there.</summary>
public sealed class CoreBridge : CoreListener
{
	private readonly IUiDispatcher ui;
	private readonly Action<CoreEvent> apply;

	public CoreBridge(IUiDispatcher ui, Action<CoreEvent> apply)
	{
		this.ui = ui;
		this.apply = apply;
	}

	public void OnSnapshot(Household[] households) => Post(new CoreEvent.Snapshot(households));
	public void OnDelta(StateDelta delta) => Post(new CoreEvent.Delta(delta));
	public void OnStatus(CoreStatus status) => Post(new CoreEvent.Status(status));

	private void Post(CoreEvent e)
	{
		// Only the posting happens on the Rust thread; apply runs later on the UI thread.
		try { ui.TryEnqueue(() => apply(e)); }
		catch (Exception) { /* shutdown race: Rust can still call after Shutdown; dropping is correct — nothing is on screen */ }
	}
}
