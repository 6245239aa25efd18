namespace LocoSonos.Shell;

/// <summary>A read was asked for while no core is running; its message is what the toast shows.</summary>
public sealed class CoreUnavailableException() : Exception("Not connected to the speakers yet.");
