/*
 * Builds the Rooms screen from the model. Sync reconciles one section per controllable household
 * and one row per group within each, keyed by household id and coordinator id, then updates each
 * row and section title. Names of groups in unsupported households are kept as a flat list that is
 * rebuilt only when it changes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;

namespace LocoSonos.Shell;

/// <summary>The Rooms screen: every controllable household's groups, one
/// section per household, plus the names of groups in unsupported households.</summary>
public sealed class RoomsViewModel : ObservableObject
{
    private readonly AppModel model;

    public RoomsViewModel(AppModel model)
    {
        this.model = model;
        Sections = [];
        Unsupported = [];
    }

    public ObservableCollection<HouseholdSectionViewModel> Sections { get; }
    public ObservableCollection<string> Unsupported { get; }

    /// <summary>
    /// Searches every section and returns the first row with that coordinator id, or null.
    /// </summary>
    public GroupRowViewModel? Row(string coordinatorId) =>
        Sections.SelectMany(s => s.Groups).FirstOrDefault(g => g.CoordinatorId == coordinatorId);

    public void Sync()
    {
        var households = model.ControllableHouseholds.ToList();
        CollectionSync.Sync(Sections, [.. households.Select(h => h.Id)], s => s.Id, id => new HouseholdSectionViewModel(id));
        // Zip pairs sections and households by position and stops at the shorter list.
        foreach (var (section, household) in Sections.Zip(households))
        {
            section.Title = SectionTitle(household, households.Count);
            CollectionSync.Sync(
                section.Groups,
                [.. household.Groups.Select(g => g.CoordinatorId)],
                g => g.CoordinatorId,
                id => new GroupRowViewModel(model, id));
            foreach (var (row, group) in section.Groups.Zip(household.Groups))
            {
                row.Update(household, group);
            }
        }

        var unsupported = model.UnsupportedHouseholds.SelectMany(h => h.Groups).Select(g => g.DisplayName).ToList();
        // Comparing first avoids clearing and refilling the list when nothing changed, which would
        // raise needless collection events.
        if (!unsupported.SequenceEqual(Unsupported))
        {
            Unsupported.Clear();
            foreach (var name in unsupported)
            {
                Unsupported.Add(name);
            }
        }
    }

    /// <summary>
    /// With one household or none the title is always "Rooms"; otherwise a household with rooms
    /// Kitchen, Den and Hall gives "Kitchen &amp; 2 more", one room gives its name, and none gives
    /// "Household".
    /// </summary>
    private static string SectionTitle(Household household, int count)
    {
        if (count <= 1)
        {
            return "Rooms";
        }

        var rooms = CoreTypes.Rooms(household);
        return rooms.Count switch
        {
            0 => "Household",
            1 => rooms[0].RoomName,
            var n => $"{rooms[0].RoomName} & {n - 1} more",
        };
    }
}
