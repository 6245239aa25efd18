/*
 * Holds one household's id, heading and the group rows shown under it. The id is fixed, while the
 * title and the row collection change in place.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LocoSonos.Shell;

/// <summary>One household's heading and its currently visible rows.</summary>
public sealed class HouseholdSectionViewModel : ObservableObject
{
    public HouseholdSectionViewModel(string id)
    {
        this.id = id;
        // Default heading until a caller sets Title.
        title = "Rooms";
        Groups = new ObservableCollection<GroupRowViewModel>();
    }

    private readonly string id;
    private string title;

    public string Id => id;
    public string Title { get => title; internal set => SetProperty(ref title, value); }
    public ObservableCollection<GroupRowViewModel> Groups { get; }
}
