using System;
using System.Runtime.InteropServices;
using LocoSonos.Shell;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.ApplicationModel.DynamicDependency;

namespace LocoSonos;

public partial class App : Application
{
    private MainWindow window;

    public static Options Options { get; } = Options.Parse(Environment.GetCommandLineArgs());

    public static bool MainWindowActive { get; set; }

    public App()
    {
        InitializeComponent();
        UnhandledException += (_, e) => Log.Error("unhandled", e.Exception);
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        var dispatcher = new WinUiDispatcher(DispatcherQueue.GetForCurrentThread());
        // Legacy data is only migrated when no settings path was given on the command line, so an
        // explicit path never triggers the copy.
        if (Options.SettingsPath == null
            && AppSettings.MigrateLegacyData() is { Count: > 0 } moved)
        {
            // one line so a crash report says whether the copy ran and how
            // much it picked up
            Log.Info("moved " + string.Join(", ", moved) + " to " + AppSettings.DataDirectory);
        }
        var settings = AppSettings.Load(Options.SettingsPath);
        var model = new AppModel(dispatcher) { VolumeStep = settings.VolumeStep };
        window = new MainWindow(model, settings);
        // Launch check exits as soon as the root raises Loaded, so the retro, smoke-test and tray
        // branches below never run in this mode.
        if (Options.LaunchCheck)
        {
            // once the root has loaded, exit from a queued callback so the
            // current tick can finish first
            ((FrameworkElement)window.RootElement).Loaded += (_, _) =>
                DispatcherQueue.GetForCurrentThread()
                    .TryEnqueue(() => { Log.Info("launch check passed"); Environment.Exit(0); });
            window.Activate();
            return;
        }
        // retro on launch: skipped under smoke test, which needs the main
        // window open. when retro replaces main, the main window stays hidden
        if ((settings.RetroOnLaunch || Options.Retro) && !Options.SmokeTest)
        {
            window.ToggleRetro(swap: false);
        }
        // With retro replacing main, the main window is never activated on launch, so the core is
        // started here; without RetroOnLaunch or --retro this has no effect.
        if ((settings.RetroOnLaunch || Options.Retro) && settings.RetroReplacesMain && !Options.SmokeTest)
        {
            window.StartCore();
            return;
        }
        // background start with a tray icon to live in: open the tray and stay
        // there ahead of the window ever being shown
        if (Options.Background && settings.TrayIcon && (window.Desktop?.TrayShown ?? false))
        {
            window.StartCore();
            return;
        }
        window.Activate();
    }
}

/// <summary>
/// runs model callbacks on the UI thread's dispatcher queue.
/// </summary>
internal sealed class WinUiDispatcher : LocoSonos.Shell.IUiDispatcher
{
    private readonly DispatcherQueue _queue;

    public WinUiDispatcher(DispatcherQueue queue) => _queue = queue;

    public bool HasThreadAccess => _queue.HasThreadAccess;

    /// <summary>
    /// The action is wrapped in a lambda to fit the queue's handler type; false means the queue
    /// refused it and the action will not run.
    /// </summary>
    public bool TryEnqueue(Action action) => _queue.TryEnqueue(() => action());
}
