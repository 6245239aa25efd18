/*
 * Lays the slider between the elapsed and remaining texts and wires it by hand to a
 * FocusedGroupViewModel's PropertyChanged. Each view-model change runs Sync, which copies enabled
 * state, range, position and texts onto the controls. User moves go through ValueChanged: during a
 * press they only move PositionMs, otherwise they seek. Release or lost capture calls Commit,
 * which ends scrubbing and seeks once.
 */
using System.ComponentModel;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace LocoSonos.Controls;

// The seek bar: elapsed time, the track, and the time remaining, following the focused
// group's position. While the thumb is held the position stands still and shows the time
// under it; letting go seeks once. The keys seek at each step.
public sealed class Scrubber : UserControl
{
    FocusedGroupViewModel? vm;
    /// <summary>
    /// Set only while Sync writes to the slider, so ValueChanged ignores those writes and they
    /// never seek.
    /// </summary>
    bool syncing;
    readonly Slider slider = new() { Minimum = 0, IsThumbToolTipEnabled = false, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
    readonly TextBlock elapsed = new() { VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Right, MinWidth = 36 };
    readonly TextBlock remaining = new() { VerticalAlignment = VerticalAlignment.Center, MinWidth = 36 };

    public Scrubber()
    {
        foreach (var text in new[] { elapsed, remaining })
        {
            text.Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"];
            text.Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];
        }
        AutomationProperties.SetName(slider, "Position");
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(slider, 1);
        Grid.SetColumn(remaining, 2);
        grid.Children.Add(elapsed);
        grid.Children.Add(slider);
        grid.Children.Add(remaining);
        Content = grid;

        // Handled-too, since the slider marks its own pointer events handled.
        slider.AddHandler(PointerPressedEvent, new PointerEventHandler((_, _) => { if (vm is not null) vm.IsScrubbing = true; }), true);
        slider.AddHandler(PointerReleasedEvent, new PointerEventHandler((_, _) => Commit()), true);
        slider.AddHandler(PointerCaptureLostEvent, new PointerEventHandler((_, _) => Commit()), true);
        // A keyboard step arrives with IsScrubbing false and seeks at once; a drag arrives
        // mid-press and only moves the shown position.
        slider.ValueChanged += (_, e) =>
        {
            if (syncing || vm is null) return;
            if (vm.IsScrubbing) vm.PositionMs = e.NewValue;
            else vm.SeekTo(e.NewValue);
        };
    }

    public FocusedGroupViewModel? ViewModel
    {
        get => vm;
        set
        {
            // Detaching first keeps a replaced view model from driving this control; Sync then
            // shows the new one, or blank text with null.
            if (vm is not null) vm.PropertyChanged -= OnChanged;
            vm = value;
            if (vm is not null) vm.PropertyChanged += OnChanged;
            Sync();
        }
    }

    void OnChanged(object? sender, PropertyChangedEventArgs e) => Sync();

    void Commit()
    {
        // If both release and capture loss fire for one press, the second finds IsScrubbing false
        // and sends no second seek.
        if (vm is not { IsScrubbing: true }) return;
        vm.IsScrubbing = false;
        vm.SeekTo(slider.Value);
    }

    void Sync()
    {
        syncing = true;
        try
        {
            slider.IsEnabled = vm?.CanSeek == true;
            // A floor of 1 keeps a range when duration is null or zero; position 5000 with no
            // duration shows value 1.
            slider.Maximum = Math.Max(1, vm?.DurationMs ?? 0);
            if (vm is not { IsScrubbing: true }) slider.Value = Math.Min(vm?.PositionMs ?? 0, slider.Maximum);
            elapsed.Text = vm?.ElapsedText ?? "";
            remaining.Text = vm?.RemainingText ?? "";
        }
        finally { syncing = false; }
    }
}
