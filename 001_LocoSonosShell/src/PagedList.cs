using System.Collections;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LocoSonos.Shell;

/// <summary>
/// A list over a paged source, for a ListView: one <see cref="PagedRow{T}"/> per entry of the
/// source's total, whose item arrives when its page has been read. Pages load on demand as rows are
/// read; results are applied on the dispatcher. The list can be reordered by dragging (the view
/// removes a row and inserts it elsewhere), which raises <see cref="Reordered"/>.
/// </summary>
public sealed class PagedList<T> : ObservableObject, IList, IReadOnlyList<PagedRow<T>>, INotifyCollectionChanged
    where T : class
{
    private const int PageSize = 100;

    private readonly IUiDispatcher ui;
    private readonly Func<int, int, Task<(T[] Items, int Total)>> fetch;
    private readonly List<PagedRow<T>> rows = [];
    private readonly HashSet<int> requestedPages = [];
    private int loads;
    private bool isLoaded;
    private string? error;
    private (PagedRow<T> Row, int From)? dragged;

    public PagedList(IUiDispatcher ui, Func<int, int, Task<(T[] Items, int Total)>> fetch)
    {
        this.ui = ui;
        this.fetch = fetch;
    }

    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    /// <summary>A row was dragged from one zero-based index to another.</summary>
    public event Action<int, int>? Reordered;

    public int Count => rows.Count;

    /// <summary>True once a load has finished, whether it succeeded or not.</summary>
    public bool IsLoaded
    {
        get => isLoaded;
        private set => SetProperty(ref isLoaded, value);
    }

    /// <summary>Why the last load failed; null after a successful one.</summary>
    public string? Error
    {
        get => error;
        private set => SetProperty(ref error, value);
    }

    /// <summary>Reading a row whose page is not loaded yet starts loading that page.</summary>
    public PagedRow<T> this[int index]
    {
        get
        {
            var row = rows[index];
            if (row.Item is null) LoadPage(index / PageSize * PageSize);
            return row;
        }
    }

    public IReadOnlyList<T> LoadedItems => rows.Select(r => r.Item).OfType<T>().ToList();

    public T? ItemAt(int index) => index >= 0 && index < rows.Count ? this[index].Item : null;

    /// <summary>
    /// Reads the first count entries (a page by default) and sizes the list to the source's total.
    /// Never throws: a failure is kept in <see cref="Error"/>.
    /// </summary>
    public async Task Load(int count = default)
    {
        var load = ++loads;
        try
        {
            var (items, total) = await fetch(0, count > 0 ? count : PageSize);
            await ui.RunAsync(() =>
            {
                if (load != loads) return;
                requestedPages.Clear();
                Fill(items, total);
                Error = null;
                IsLoaded = true;
            });
        }
        catch (Exception e)
        {
            await ui.RunAsync(() =>
            {
                if (load != loads) return;
                Error = CoreTypes.UserMessage(e);
                IsLoaded = true;
            });
        }
    }

    public void Reload(int count = default) => _ = Load(count);

    /// <summary>Moves a row locally, renumbering the rows between.</summary>
    public void Move(int from, int to)
    {
        var row = rows[from];
        rows.RemoveAt(from);
        rows.Insert(to, row);
        Renumber(Math.Min(from, to));
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, row, to, from));
    }

    /// <summary>Removes a row locally, renumbering the rows after it.</summary>
    public void RemoveRow(int index)
    {
        var row = rows[index];
        rows.RemoveAt(index);
        Renumber(index);
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, row, index));
        OnPropertyChanged(nameof(Count));
    }

    public void RemoveAllRows()
    {
        rows.Clear();
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        OnPropertyChanged(nameof(Count));
    }

    private void LoadPage(int start)
    {
        if (!requestedPages.Add(start)) return;
        var load = loads;
        _ = fetch(start, PageSize).ContinueWith(t => ui.RunAsync(() =>
        {
            // A page of an older load, or one that failed, is dropped; reading its rows asks again.
            if (load != loads) return;
            requestedPages.Remove(start);
            if (!t.IsCompletedSuccessfully) return;
            var items = t.Result.Items;
            for (var i = 0; i < items.Length && start + i < rows.Count; i++) rows[start + i].Item = items[i];
        }), TaskScheduler.Default);
    }

    private void Fill(T[] items, int total)
    {
        var sized = rows.Count != total;
        if (rows.Count > total) rows.RemoveRange(total, rows.Count - total);
        while (rows.Count < total) rows.Add(new PagedRow<T>(rows.Count, null));
        for (var i = 0; i < rows.Count; i++)
        {
            rows[i].Index = i;
            rows[i].Item = i < items.Length ? items[i] : null;
        }

        if (!sized) return;
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        OnPropertyChanged(nameof(Count));
    }

    private void Renumber(int from)
    {
        for (var i = from; i < rows.Count; i++) rows[i].Index = i;
    }

    // ---- IList, as a reorderable ListView uses it -------------------------

    void IList.RemoveAt(int index)
    {
        dragged = (rows[index], index);
        RemoveRow(index);
    }

    void IList.Insert(int index, object? value)
    {
        if (value is not PagedRow<T> row) throw new NotSupportedException();
        rows.Insert(index, row);
        Renumber(index);
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, row, index));
        OnPropertyChanged(nameof(Count));
        if (dragged is { } drag && drag.Row == row && drag.From != index) Reordered?.Invoke(drag.From, index);
        dragged = null;
    }

    object? IList.this[int index]
    {
        get => this[index];
        set => throw new NotSupportedException();
    }

    bool IList.IsFixedSize => false;
    bool IList.IsReadOnly => false;
    bool ICollection.IsSynchronized => false;
    object ICollection.SyncRoot => rows;
    int IList.Add(object? value) => throw new NotSupportedException();
    void IList.Clear() => RemoveAllRows();
    bool IList.Contains(object? value) => value is PagedRow<T> row && rows.Contains(row);
    int IList.IndexOf(object? value) => value is PagedRow<T> row ? rows.IndexOf(row) : -1;
    void IList.Remove(object? value)
    {
        if (value is PagedRow<T> row && rows.IndexOf(row) is var index and >= 0) ((IList)this).RemoveAt(index);
    }

    void ICollection.CopyTo(Array array, int index) => ((ICollection)rows).CopyTo(array, index);

    public IEnumerator<PagedRow<T>> GetEnumerator() => rows.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
