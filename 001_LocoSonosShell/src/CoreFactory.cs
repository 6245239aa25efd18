using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>Creates the core for a configuration and its listener.</summary>
public delegate ILocoCore CoreFactory(CoreConfig config, CoreListener listener);
