/*
 * Tests that AppSettings saves and loads back intact, falls back to defaults on a broken file,
 * moves legacy data once and upgrades old values, and merges settings with environment values into
 * a core config. The field initializer gives each test instance its own temporary directory, and
 * Dispose deletes it recursively, so no test sees another's files.
 */
using System.Collections;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Xunit;

namespace LocoSonos.Tests;

public sealed class AppSettingsTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("loco-settings-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void SavedSettingsLoadBackUnchanged()
    {
        // The "nested" folder does not exist yet, so this round trip passes only if Save creates
        // the missing parent directory before writing.
        var path = Path.Combine(dir, "nested", "settings.json");
        // Loading a path with no file still yields a settings object that remembers the path, so
        // Save later writes there.
        var settings = AppSettings.Load(path);
        settings.VolumeStep = 7;
        settings.ManualIps = ["127.0.0.5"];
        settings.DefaultPlayAction = DefaultPlayAction.PlayNext;
        settings.UpdateChannel = UpdateChannel.Beta;
        settings.Hotkeys[HotkeyAction.Next] = new Shortcut(0x27, HotkeyModifiers.Control | HotkeyModifiers.Alt);
        settings.Presets.Add(new GroupPreset { Name = "Downstairs", CoordinatorId = "a", MemberIds = ["a", "b"] });
        settings.Save();

        var loaded = AppSettings.Load(path);
        Assert.Equal(path, loaded.FilePath);
        Assert.Equal(7, loaded.VolumeStep);
        Assert.Equal(["127.0.0.5"], loaded.ManualIps);
        // The stored DefaultPlayAction reads back through PlayAction as the value of the same
        // name.
        Assert.Equal(PlayAction.PlayNext, loaded.PlayAction);
        Assert.Equal(UpdateChannel.Beta, loaded.UpdateChannel);
        Assert.Equal(settings.Hotkeys, loaded.Hotkeys);
        // Equivalent compares the presets member by member, so the loaded copies need not be the
        // same objects.
        Assert.Equivalent(settings.Presets, loaded.Presets);
    }

    [Fact]
    public void ACorruptFileLoadsTheDefaults()
    {
        var path = Path.Combine(dir, "settings.json");
        // Truncated JSON must not throw: Load returns the defaults (step 3, tray icon on,
        // ReplaceQueue) and still keeps the path.
        File.WriteAllText(path, "{ \"VolumeStep\": ");
        var settings = AppSettings.Load(path);
        Assert.Equal(3, settings.VolumeStep);
        Assert.True(settings.TrayIcon);
        Assert.Equal(PlayAction.ReplaceQueue, settings.PlayAction);
        Assert.Equal(path, settings.FilePath);
    }

    [Fact]
    public void LegacyDataMovesOnceAndOldSettingsAreBroughtUpToDate()
    {
        var from = Directory.CreateDirectory(Path.Combine(dir, "local")).FullName;
        var to = Path.Combine(dir, "roaming");
        File.WriteAllText(Path.Combine(from, "settings.json"), "{ \"UpdateChannel\": \"Stable\", \"VolumeStep\": 40 }");
        Directory.CreateDirectory(Path.Combine(from, "Skins"));
        File.WriteAllText(Path.Combine(from, "Skins", "a.wsz"), "PK");

        // The returned names list what moved, settings file first, then the skins folder with its
        // contents.
        Assert.Equal(["settings.json", "Skins"], AppSettings.MigrateLegacyData(from, to));
        Assert.True(File.Exists(Path.Combine(to, "Skins", "a.wsz")));
        // The source holds a settings file again, yet the second call moves nothing, so migration
        // does not repeat.
        File.WriteAllText(Path.Combine(from, "settings.json"), "{}");
        Assert.Empty(AppSettings.MigrateLegacyData(from, to));

        // Loading upgrades the old file: the "Stable" channel becomes null, a volume step of 40
        // becomes 10, and the version is raised to the current one.
        var migrated = AppSettings.Load(Path.Combine(to, "settings.json"));
        Assert.Null(migrated.UpdateChannel);
        Assert.Equal(10, migrated.VolumeStep);
        Assert.Equal(AppSettings.CurrentSettingsVersion, migrated.SettingsVersion);
    }

    [Fact]
    public void TheCoreConfigJoinsTheSettingsAndTheEnvironment()
    {
        // The whitespace-only interface name must reach the config as null rather than as blanks.
        var settings = new AppSettings { ManualIps = ["127.0.0.2"], PreferredInterface = "  ", ForcePolling = true, InternetArt = false };
        // The Hashtable plays the part of the environment; both variables are read from it.
        var config = settings.CoreConfig(new Hashtable
        {
            ["LOCOSONOS_MANUAL_IPS"] = "127.0.0.3, ,127.0.0.4",
            ["LOCOSONOS_DISABLE_SSDP"] = "1",
        });
        // Environment IPs are split on commas, trimmed and stripped of blanks, then appended after
        // the settings' own list, which stays unchanged.
        Assert.Equal(["127.0.0.2", "127.0.0.3", "127.0.0.4"], config.ManualIps);
        Assert.Equal(["127.0.0.2"], settings.ManualIps);
        Assert.Null(config.PreferredInterface);
        Assert.True(config.DisableSsdp);
        Assert.True(config.ForcePolling);
        Assert.False(config.InternetArt);
        Assert.Equal(AppSettings.CacheDirectory, config.CacheDir);
        // With no variable set, SSDP stays enabled.
        Assert.False(settings.CoreConfig(new Hashtable()).DisableSsdp);
    }
}
