/*
 * Mirrors one member room of a group and sends the user's actions back to the AppModel.
 * SyncMembers reshapes a group's row list to match the found players in member order, then calls
 * Update on each row. The syncing flag marks that phase, so the Volume setter writes to the model
 * only for changes made outside Update.
 */
using System.Collections.ObjectModel;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LocoSonos.Shell;

/// <summary>
/// One room in an expanded group, keyed by its <see cref="PlayerId"/>.
/// </summary>
public sealed class MemberRowViewModel : ObservableObject
{
    public MemberRowViewModel(AppModel model, string playerId)
    {
        this.model = model;
        this.playerId = playerId;
        roomName = "";
    }

    private readonly AppModel model;
    private readonly string playerId;
    private bool syncing;

    public string PlayerId => playerId;

    private string roomName;
    public string RoomName { get => roomName; private set => SetProperty(ref roomName, value); }

    private double volume;
    private bool muted;
    private bool online;
    private bool fixedVolume;
    private bool pending;
    private bool canLeave;

    public bool Muted { get => muted; private set => SetProperty(ref muted, value); }
    public bool Online { get => online; private set => SetProperty(ref online, value); }
    public bool FixedVolume { get => fixedVolume; private set => SetProperty(ref fixedVolume, value); }
    public bool Pending { get => pending; private set => SetProperty(ref pending, value); }

    /// <summary>
    /// Whether the room can leave its group — only when the group has other members.
    /// </summary>
    public bool CanLeave { get => canLeave; private set => SetProperty(ref canLeave, value); }
    public bool CanSetVolume => online && !fixedVolume;

    public double Volume
    {
        get => volume;
        // SetProperty returns false when the value is unchanged, so an equal volume sends nothing.
        // A change made while syncing updates the view only.
        set { if (SetProperty(ref volume, value) && !syncing) model.SetPlayerVolume(playerId, value); }
    }

    public string VolumeLabel => $"{roomName} volume";

    public void ToggleMute() => model.TogglePlayerMute(playerId);

    public void Leave() => model.Leave(playerId);

    /// <summary>Makes <paramref name="rows"/> one row per member of the group, in member order,
    /// keeping the rows that survive.</summary>
    public static void SyncMembers(ObservableCollection<MemberRowViewModel> rows, AppModel model, Household household, Group group)
    {
        // Ids for which the lookup yields no Player are dropped by OfType, which filters out
        // nulls, so there may be fewer rows than MemberIds.
        var players = group.MemberIds.Select(id => CoreTypes.FindPlayer(household, id)).OfType<Player>().ToList();
        CollectionSync.Sync(rows, [.. players.Select(p => p.Id)], r => r.PlayerId, id => new MemberRowViewModel(model, id));
        // Zip pairs rows and players by position, which matches them correctly because Sync has
        // just put the rows in the same order as players.
        foreach (var (row, player) in rows.Zip(players))
        {
            row.Update(player, group, model.PendingPlayers.Contains(player.Id));
        }
    }

    internal void Update(Player player, Group group, bool isPending)
    {
        // Set before the first property write and cleared in finally, so the flag is reset even if
        // a setter throws.
        syncing = true;
        try
        {
            RoomName = player.RoomName;
            Volume = player.Volume;
            Muted = player.Muted;
            Online = player.Online;
            FixedVolume = player.Capabilities.FixedVolume;
            Pending = isPending;
            // A room alone in its group has nowhere to leave to. One member gives false, and two
            // or more give true.
            CanLeave = group.MemberIds.Length > 1;
            // These two are computed from other fields, so their change is announced by hand after
            // those fields are written.
            OnPropertyChanged(nameof(CanSetVolume));
            OnPropertyChanged(nameof(VolumeLabel));
        }
        finally { syncing = false; }
    }
}
