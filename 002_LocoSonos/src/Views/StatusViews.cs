/*
 * Builds the two full-window placeholder views, creating a new element tree on each call: a
 * spinner while discovery runs, and an empty state with advice bullets and three buttons. The
 * class keeps no state. NoSpeakers only wires the caller's three Action callbacks to button
 * clicks, so the caller decides what firewall help, manual add and retry actually do. Shared
 * helpers give every element the same centered column, secondary text colour and wrapping.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace LocoSonos.Views;

/// Full-window states: searching for a network's speakers and the empty result, which offers
/// firewall help, manual setup and another search.
internal static class StatusViews
{
    public static UIElement Discovering() => Centered(
        new ProgressRing { IsActive = true, Width = 40, Height = 40 },
        Secondary("Looking for Sonos speakers…"));

    /// <summary>
    /// Try Again is the last button and the only accent-styled one, marking it as the main action.
    /// Each callback runs on every click, with no guard against repeated presses.
    /// </summary>
    public static UIElement NoSpeakers(Action firewallHelp, Action addSpeaker, Action tryAgain)
    {
        var more = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        more.Children.Add(Button("Firewall Help", firewallHelp));
        more.Children.Add(Button("Add Speaker by IP…", addSpeaker));
        more.Children.Add(Button("Try Again", tryAgain, accent: true));

        return Centered(
            new FontIcon { Glyph = "\uE7F5", FontSize = 44, Foreground = SecondaryBrush },
            new TextBlock
            {
                Text = "No Sonos speakers found",
                Style = (Style)Application.Current.Resources["SubtitleTextBlockStyle"],
                HorizontalAlignment = HorizontalAlignment.Center,
            },
            Bullet("Make sure this PC is on the same network as your speakers."),
            Bullet("Allow LocoSonos through Windows Defender Firewall."),
            Bullet("VPNs and guest networks can hide speakers."),
            more);
    }

    /// <summary>
    /// This is a computed property, so the theme resource is looked up each time it is used rather
    /// than cached.
    /// </summary>
    private static Brush SecondaryBrush =>
        (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];

    private static TextBlock Secondary(string text) => new()
    {
        Text = text,
        Foreground = SecondaryBrush,
        HorizontalAlignment = HorizontalAlignment.Center,
        TextWrapping = TextWrapping.Wrap,
    };

    /// <summary>
    /// Unlike Secondary, bullets are not centered, so they line up on the left edge of the centered
    /// column.
    /// </summary>
    private static TextBlock Bullet(string text) => new()
    {
        Text = "•  " + text,
        Foreground = SecondaryBrush,
        TextWrapping = TextWrapping.Wrap,
    };

    /// <summary>
    /// The helper shares the control type's name, but inside it new Button still constructs the
    /// control. The accent flag swaps in the app's AccentButtonStyle resource.
    /// </summary>
    private static Button Button(string text, Action action, bool accent = false)
    {
        var button = new Button { Content = text };
        if (accent)
        {
            button.Style = (Style)Application.Current.Resources["AccentButtonStyle"];
        }

        button.Click += (_, _) => action();
        return button;
    }

    /// <summary>
    /// Centers the stacked children in the window and caps their width at 520, with 40 of padding,
    /// so wrapped text stays readable on wide windows.
    /// </summary>
    private static UIElement Centered(params UIElement[] children)
    {
        var panel = new StackPanel
        {
            Spacing = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 520,
            Padding = new Thickness(40),
        };
        foreach (var child in children)
        {
            panel.Children.Add(child);
        }

        return panel;
    }
}
