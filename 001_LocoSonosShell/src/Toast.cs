namespace LocoSonos.Shell;

/// <summary>Transient app feedback. The Id is a distinct instance, so raising the same text twice is two distinct notifications.</summary>
public sealed record Toast(string Message)
{
	/// <summary>
	/// A fresh Guid per instance, so two toasts with equal text still differ by Id.
	/// </summary>
	public Guid Id { get; } = Guid.NewGuid();
}
