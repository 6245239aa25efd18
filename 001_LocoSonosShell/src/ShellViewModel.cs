using CommunityToolkit.Mvvm.ComponentModel;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

public enum ShellScreen
{
    Discovering,
    NoSpeakers,
    LocalNetworkDenied,
    Rooms,
}

/// <summary>Top-level view model: the rooms, the focused group, and the
/// screen that distinguishes "discovering" from "no speakers found" and from
/// "grant access".</summary>
public sealed class ShellViewModel : ObservableObject
{
    /// <summary>How long discovery may report no speakers before "no speakers
    /// found" shows rather than "discovering".</summary>
    public static readonly TimeSpan NoSpeakersAfter = TimeSpan.FromSeconds(10);

    private readonly AppModel model;
    private ShellScreen screen;
    private bool polling;

    public ShellViewModel(AppModel model)
    {
        this.model = model;
        Rooms = new RoomsViewModel(model);
        Focused = new FocusedGroupViewModel(model);
        // Only these model properties trigger a full refresh; all others are ignored.
        model.PropertyChanged += (_, e) =>
        {
            switch (e.PropertyName)
            {
                case nameof(model.Households):
                case nameof(model.PendingPlayers):
                case nameof(model.SelectedCoordinatorId):
                case nameof(model.Status):
                case nameof(model.Route):
                    Refresh();
                    break;
            }
        };
        Refresh();
    }

    public AppModel Model => model;
    public RoomsViewModel Rooms { get; }
    public FocusedGroupViewModel Focused { get; }

    public ShellScreen Screen { get => screen; private set => SetProperty(ref screen, value); }
    public bool Polling { get => polling; private set => SetProperty(ref polling, value); }

    public void Refresh()
    {
        // Rooms sync first, then the focused group, then the screen choice, which reads the
        // model's room state.
        Rooms.Sync();
        Focused.Update();
        Polling = model.Status is CoreStatus.PollingFallback;
        UpdateScreen();
    }

    /// <summary>Clock-driven re-evaluation: the no-speakers watchdog is a time
    /// threshold, not just a status edge, and the displayed position rides the
    /// same tick.</summary>
    public void Tick()
    {
        Focused.Tick();
        UpdateScreen();
    }

    private void UpdateScreen()
    {
        // Precedence: rooms beat denied access, which beats no speakers; Discovering is the
        // fallback.
        if (model.HasRooms)
        {
            Screen = ShellScreen.Rooms;
        }
        else if (model.LocalNetworkDenied)
        {
            Screen = ShellScreen.LocalNetworkDenied;
        }
        else if (model.Status is CoreStatus.NoSpeakers &&
                 model.Clock.GetUtcNow() - model.DiscoveryStartedAt >= NoSpeakersAfter)
        {
            Screen = ShellScreen.NoSpeakers;
        }
        else
        {
            Screen = ShellScreen.Discovering;
        }
    }
}
