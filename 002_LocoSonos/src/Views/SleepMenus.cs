using System;
using System.Collections.Generic;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace LocoSonos.Views;

internal static class SleepMenus
{
    /// <summary>A fresh set of sleep timer items: Off while a timer is active, the preset
    /// durations, and Custom when the caller has its own picker.</summary>
    public static IEnumerable<MenuFlyoutItemBase> Items(bool active, Action<uint?> set, Action? custom)
    {
        // Off is offered only while a timer runs; set receives null to cancel it.
        if (active)
        {
            yield return Option("Off", () => set(null));
            yield return new MenuFlyoutSeparator();
        }
        // Presets are in seconds; set takes minutes.
        foreach (var preset in AlarmTypes.SleepPresets)
            yield return Option($"{preset / 60} minutes", () => set(preset / 60));
        // Custom is listed only when the caller supplies its own picker.
        if (custom != null)
            yield return Option("Custom…", custom);
    }

    internal static MenuFlyoutItem Option(string text, Action action)
    {
        var item = new MenuFlyoutItem { Text = text };
        item.Click += (_, _) => action();
        return item;
    }
}
