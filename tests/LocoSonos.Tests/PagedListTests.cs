/*
 * Checks PagedList, which asks a loader delegate for pages of (items, total) and keeps rows that
 * can be edited on the UI thread. The loader here serves "item N" strings up to a given total, or
 * fails with an IOException while failure holds a message. That lets a test switch one list
 * between failing and succeeding loads.
 */
using System.Collections;
using LocoSonos.Shell;
using Xunit;

namespace LocoSonos.Tests;

public sealed class PagedListTests : IDisposable
{
    private readonly TestDispatcher ui = new();
    private string? failure;

    public void Dispose() => ui.Dispose();

    /// <summary>
    /// Serves items from start to at most start + count, cut off at total. For total 3, start 2 and
    /// count 50, Min(50, 1) is 1, so only "item 2" is served.
    /// </summary>
    private PagedList<string> Source(int total) => new(ui, (start, count) =>
    {
        if (failure is not null) return Task.FromException<(string[], int)>(new IOException(failure));
        // Max(0, …) yields no items, rather than a negative count, when start is at or past the
        // total.
        var items = Enumerable.Range(start, Math.Max(0, Math.Min(count, total - start))).Select(i => "item " + i).ToArray();
        return Task.FromResult((items, total));
    });

    [Fact]
    public async Task AFailedLoadKeepsItsErrorUntilALoadSucceeds()
    {
        var list = Source(3);
        failure = "disk gone";
        await list.Load();
        await ui.Run(() =>
        {
            Assert.True(list.IsLoaded);
            Assert.Equal("disk gone", list.Error);
            Assert.Empty(list);
        });

        failure = null;
        // Count then comes from the reported total of 3, and the row at index 2 still has no item
        // after this load.
        await list.Load(2);
        await ui.Run(() =>
        {
            Assert.Null(list.Error);
            Assert.Equal(3, list.Count);
            Assert.Null(list[2].Item);
        });
    }

    [Fact]
    public async Task LocalEditsRenumberTheRowsAndADragReportsItsMove()
    {
        var list = Source(5);
        await list.Load();
        var moves = new List<(int, int)>();
        list.Reordered += (from, to) => moves.Add((from, to));
        await ui.Run(() =>
        {
            // Moving item 0 to index 3 shifts items 1 to 3 up by one.
            list.Move(0, 3);
            Assert.Equal(["item 1", "item 2", "item 3", "item 0", "item 4"], list.LoadedItems);
            list.RemoveRow(1);
            // Row numbers start at 1 and are renumbered after the removal of "item 2".
            Assert.Equal([1, 2, 3, 4], list.Select(r => r.Number));
            Assert.Equal(["item 1", "item 3", "item 0", "item 4"], list.LoadedItems);

            // A reorderable ListView takes the row out and puts it back elsewhere.
            var row = list[3];
            ((IList)list).RemoveAt(3);
            ((IList)list).Insert(0, row);
            Assert.Equal(0, row.Index);
            Assert.Equal(["item 4", "item 1", "item 3", "item 0"], list.LoadedItems);
        });
        // Only the remove and insert pair done through IList raises Reordered, as one move from 3
        // to 0. Move and RemoveRow raise nothing.
        Assert.Equal([(3, 0)], moves);
    }
}
