using System;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace LocoSonos.Views;

/// <summary>
/// The player bar: art, title, transport, modes, volume, sleep timer and a
/// scrubber; the modes and the scrubber give way as the bar narrows.
/// </summary>
public sealed partial class PlayerBar : UserControl
{
    FocusedGroupViewModel? vm;

    public PlayerBar()
    {
        InitializeComponent();
        SizeChanged += (_, e) =>
        {
            // Two breakpoints: below 1050 px the shuffle and repeat modes collapse, below 880 px
            // the scrubber goes too.
            PlayModes.Visibility = e.NewSize.Width >= 1050 ? Visibility.Visible : Visibility.Collapsed;
            bool wide = e.NewSize.Width >= 880;
            Scrub.Visibility = wide ? Visibility.Visible : Visibility.Collapsed;
            // Collapsing the scrubber alone would leave its star column holding 170 px, so the
            // minimum and width drop to zero with it.
            ScrubberColumn.MinWidth = wide ? 170 : 0;
            ScrubberColumn.Width = wide ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        };
    }

    /// <summary>Asks the page to open the Rooms view.</summary>
    public event EventHandler? RoomsRequested;

    /// <summary>Asks the page to open the Now Playing queue view.</summary>
    public event EventHandler? QueueRequested;

    public FocusedGroupViewModel? ViewModel
    {
        get => vm;
        set
        {
            vm = value;
            Scrub.ViewModel = value; // the scrubber tracks the same group
            // x:Bind reads ViewModel only on update, so every assignment must refresh the
            // bindings.
            Bindings.Update();
        }
    }

    public string Subtitle(string? artist, string displayName) => artist ?? displayName;

    void Previous_Click(object sender, RoutedEventArgs e) => vm?.Previous();
    void PlayPause_Click(object sender, RoutedEventArgs e) => vm?.TogglePlayPause();
    void Next_Click(object sender, RoutedEventArgs e) => vm?.Next();
    void Repeat_Click(object sender, RoutedEventArgs e) => vm?.CycleRepeat();
    void Mute_Click(object sender, RoutedEventArgs e) => vm?.ToggleMute();
    void Rooms_Click(object sender, RoutedEventArgs e) => RoomsRequested?.Invoke(this, EventArgs.Empty);
    void Queue_Click(object sender, RoutedEventArgs e) => QueueRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>The sleep-timer options, rebuilt each time the menu opens.</summary>
    void SleepMenu_Opening(object? sender, object e)
    {
        SleepMenu.Items.Clear();
        if (vm is null) return;
        // The menu is rebuilt on every opening so its items follow whether a timer is currently
        // active.
        foreach (var item in SleepMenus.Items(vm.SleepActive, vm.SetSleepTimer, () => _ = AskCustom()))
            SleepMenu.Items.Add(item);
    }

    /// <summary>Asks for a custom number of minutes and sets the timer.</summary>
    async System.Threading.Tasks.Task AskCustom()
    {
        if (vm is null || XamlRoot is null) return;
        var text = await Dialogs.AskText(XamlRoot, "Sleep Timer",
            "Stop playing after how many minutes?", "Minutes", "Start");
        // Only whole minutes from 1 to 1439 are accepted; a cancelled prompt, blank text, zero or
        // a day or more leaves the timer unchanged.
        if (text is not null && uint.TryParse(text, out var minutes) && minutes is > 0 and < 1440)
            vm.SetSleepTimer(minutes);
    }
    void Shuffle_Click(object sender, RoutedEventArgs e)
    {
        // The toggle flips itself before Click fires, so its new state is what gets sent.
        if (vm is not null) vm.Shuffle = ShuffleToggle.IsChecked ?? false;
    }
}
