using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LocoSonos.Shell;

/// <summary>
/// Make an observable collection match the wanted key order and membership while
/// leaving surviving item instances in place — their image state, bindings and
/// accessibility focus must not be reconstructed by a semantic update.
/// </summary>
internal static class CollectionSync
{
    public static void Sync<T>(
        System.Collections.ObjectModel.ObservableCollection<T> target,
        IReadOnlyList<string> keys,
        Func<T, string> keyOf,
        Func<string, T> create)
    {
        // ToDictionary throws if target already holds two items with the same key.
        var existing = target.ToDictionary(keyOf);

        // Removal walks backwards so RemoveAt doesn't shift indices not yet visited.
        for (int i = target.Count - 1; i >= 0; i--)
        {
            if (!keys.Contains(keyOf(target[i])))
                target.RemoveAt(i);
        }

        for (int wanted = 0; wanted < keys.Count; wanted++)
        {
            // A surviving item keeps its instance; only keys not seen before are created.
            var item = existing.TryGetValue(keys[wanted], out var current)
                ? current
                : create(keys[wanted]);
            int actual = target.IndexOf(item);
            if (actual == wanted) continue;

            // Move rather than remove-and-insert, so a bound item stays the same object.
            if (actual >= 0) target.Move(actual, wanted);
            else target.Insert(wanted, item);
        }
    }
}
