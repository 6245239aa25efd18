using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>A saved speaker grouping.</summary>
public sealed class GroupPreset
{
	public Guid Id { get; set; } = Guid.NewGuid();
	public string Name { get; set; } = "";
	public string HouseholdId { get; set; } = "";
	public string CoordinatorId { get; set; } = "";
	public List<string> MemberIds { get; set; } = [];
}

public sealed class AppSettings
{
	/// <summary>
	/// Settings saved before versioning load with zero here, below this value, which lets Load tell
	/// them apart.
	/// </summary>
	public const int CurrentSettingsVersion = 1;

	/// <summary>The data folder name under the roaming and local application data folders.</summary>
	public const string FolderName = "LocoSonos";
	public static string DataDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FolderName);
	public static string LocalDirectory => Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), FolderName);
	public static string CacheDirectory => Path.Combine(LocalDirectory, "cache");
	public static string LogDirectory => Path.Combine(LocalDirectory, "logs");

	/// <summary>Moves the settings file and skins folder that older builds kept in the local folder to the data
	/// folder, never overwriting what is already there. Returns the names of the moved items; IO failures leave the
	/// old data in place.</summary>
	public static List<string> MigrateLegacyData(string from = null, string to = null)
	{
		// Defaults are resolved here so tests can pass their own folders.
		from ??= LocalDirectory;
		to ??= DataDirectory;
		var moved = new List<string>();
		try
		{
			Directory.CreateDirectory(to);
			foreach (var file in new[] { "settings.json" })
			{
				var src = Path.Combine(from, file);
				var dst = Path.Combine(to, file);
				// An existing destination is left alone, so the copy in the data folder always
				// wins.
				if (File.Exists(src) && !File.Exists(dst))
				{
					File.Move(src, dst);
					moved.Add(file);
				}
			}
			var srcSkins = Path.Combine(from, "Skins");
			var dstSkins = Path.Combine(to, "Skins");
			// The whole skins folder moves only when the destination has none; no merging.
			if (Directory.Exists(srcSkins) && !Directory.Exists(dstSkins))
			{
				Directory.Move(srcSkins, dstSkins);
				moved.Add("Skins");
			}
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			// A locked or read-only file leaves the old data in place.
		}
		// A failure partway through returns only the items already moved.
		return moved;
	}

	public static string DefaultPath => Path.Combine(DataDirectory, "settings.json");
	[JsonIgnore]
	public string? FilePath { get; private set; }

	public bool ForcePolling { get; set; }
	public bool EnableS1Experimental { get; set; }
	public List<string> ManualIps { get; set; } = [];
	public string PreferredInterface { get; set; } = "";
	public int VolumeStep { get; set; } = 3;
	public bool ConfirmClearQueue { get; set; } = true;
	public DefaultPlayAction DefaultPlayAction { get; set; }
	public bool TrayNoticeShown { get; set; }
	/// <summary>Whether the core may fetch artwork from the internet.</summary>
	public bool InternetArt { get; set; } = true;
	public bool FavouritesAsGrid { get; set; } = true;
	public bool TrayIcon { get; set; } = true;
	public bool TrackNotifications { get; set; }
	/// <summary>Null until an update channel has been chosen.</summary>
	public UpdateChannel? UpdateChannel { get; set; }
	public int SettingsVersion { get; set; }
	public bool KeepRunningInTray { get; set; } = true;
	public Dictionary<HotkeyAction, Shortcut> Hotkeys { get; set; } = [];
	/// <summary>Keyboard media keys are on by default.</summary>
	public bool MediaKeys { get; set; } = true;
	public bool FirewallExplained { get; set; }
	public bool AutoUpdate { get; set; } = true;
	public string RetroSkin { get; set; } = "locosonos-classic.wsz";
	public bool RetroOnLaunch { get; set; }
	public bool RetroReplacesMain { get; set; }
	public bool RetroAlwaysOnTop { get; set; }
	public int RetroScale { get; set; }
	public int[]? RetroPosition { get; set; }
	public List<GroupPreset> Presets { get; set; } = [];

	private static readonly JsonSerializerOptions Json = new()
	{
		WriteIndented = true,
		Converters = { new JsonStringEnumConverter() },
	};

	/// <summary>The stored default action as FFI.</summary>
	public PlayAction PlayAction => DefaultPlayAction switch
	{
		DefaultPlayAction.PlayNext => PlayAction.PlayNext,
		DefaultPlayAction.AddToEnd => PlayAction.AddToEnd,
		_ => PlayAction.ReplaceQueue,
	};

	/// <summary>Stored settings converted for the Rust core. Environment entries are accepted as ',' lists so the same
	/// launch can be tested on several speakers without changing saved settings.</summary>
	public CoreConfig CoreConfig(System.Collections.IDictionary? environment = null)
	{
		environment ??= Environment.GetEnvironmentVariables();
		// Copied, so environment entries never leak into the saved list.
		var manual = ManualIps.ToList();
		if (environment["LOCOSONOS_MANUAL_IPS"] is string env)
			manual.AddRange(env.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
		return new CoreConfig(
			CacheDirectory,
			[.. manual],
			PreferredInterface.Trim() is { Length: > 0 } iface ? iface : null,
			environment["LOCOSONOS_DISABLE_SSDP"] as string == "1",
			EnableS1Experimental,
			ForcePolling,
			0u,
			InternetArt);
	}

	public static AppSettings Load(string? path = null)
	{
		path ??= DefaultPath;
		AppSettings s;
		try
		{
			// A file holding JSON null deserializes to null and falls back to defaults.
			s = File.Exists(path) ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path), Json) ?? new() : new();
		}
		catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
		{
			s = new(); // unreadable config: run on defaults rather than refusing to start a utility app
		}
		s.FilePath = path;
		// Hand-edited out-of-range steps are clamped into 1 to 10.
		s.VolumeStep = Math.Clamp(s.VolumeStep, 1, 10);
		if (s.SettingsVersion < CurrentSettingsVersion && s.UpdateChannel == LocoSonos.Shell.UpdateChannel.Stable)
			s.UpdateChannel = null; // settings from before versioning: the channel counts as not chosen
		// Stamped after the channel check, so that check applies only on the first load of old
		// settings.
		s.SettingsVersion = CurrentSettingsVersion;
		return s;
	}

	/// <summary>Atomic replace via temp+rename.</summary>
	public void Save()
	{
		// Settings that were never loaded have no path and are not written.
		if (FilePath is null) return;
		Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
		var tmp = FilePath + ".tmp";
		// Written to a side file first, so a crash mid-write leaves the previous settings intact.
		File.WriteAllText(tmp, JsonSerializer.Serialize(this, Json));
		File.Move(tmp, FilePath, overwrite: true);
	}
}
