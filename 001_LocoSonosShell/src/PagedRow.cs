using CommunityToolkit.Mvvm.ComponentModel;

namespace LocoSonos.Shell;

/// One row identity over a paged collection. The row is created once and updated in
/// place: `Item` and `Index` are observable, so a bound element follows the changes
/// instead of being rebuilt.
public sealed class PagedRow<T> : ObservableObject where T : class
{
    T? item;
    int index;

    public PagedRow(int index, T? item)
    {
        this.item = item;
        this.index = index;
    }

    /// Null until the row's page has been loaded.
    public T? Item
    {
        get => item;
        // IsLoaded depends on item, so it is raised only when the item actually changes.
        internal set { if (SetProperty(ref item, value)) OnPropertyChanged(nameof(IsLoaded)); }
    }

    public bool IsLoaded => item is not null;

    /// 0-based index into the collection.
    public int Index
    {
        get => index;
        // Number is derived from index and must be re-raised with it; an equal value raises
        // nothing.
        internal set { if (SetProperty(ref index, value)) OnPropertyChanged(nameof(Number)); }
    }

    /// 1-based display number.
    public int Number => index + 1;
}
