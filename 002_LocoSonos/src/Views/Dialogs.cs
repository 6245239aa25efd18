/*
 * Builds and shows modal ContentDialogs attached to the caller's XamlRoot. There are three: a
 * one-button notice shown before Windows' firewall prompt, a help dialog that can open the
 * firewall's allowed-apps page, and a text prompt that returns the trimmed entry. Each method
 * builds a new dialog, awaits ShowAsync and finishes only after the user dismisses it, so callers
 * must run on the UI thread that owns the root. The two firewall dialogs share Paragraphs to stack
 * wrapped text at a readable width.
 */
using System.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace LocoSonos.Views;

/// Dialogs the app builds itself.
internal static class Dialogs
{
    /// Explains the firewall prompt Windows is about to show, before the app asks for anything.
    public static async Task ExplainFirewall(XamlRoot root)
    {
        // Continue is the only button, so the result of ShowAsync is never inspected. Awaiting it
        // simply holds the caller back until the user has read the explanation.
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "Allow LocoSonos on this network",
            Content = Paragraphs(
                "Windows will ask whether LocoSonos may receive updates from your speakers on this "
                + "network. Choose Allow.",
                "Your speakers send changes made in the Sonos app straight to LocoSonos. If Windows "
                + "blocks them, LocoSonos still works, but checks for changes every few seconds "
                + "instead."),
            PrimaryButtonText = "Continue",
            DefaultButton = ContentDialogButton.Primary,
        };
        await dialog.ShowAsync();
    }

    /// What to do when LocoSonos can still see speakers by ordinary discovery but cannot receive the
    /// pushed events that keep them looking live.
    public static async Task FirewallHelp(XamlRoot root)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "Windows Firewall and LocoSonos",
            Content = Paragraphs(
                "Sonos speakers send live updates by connecting back to this PC. Windows Defender "
                + "Firewall blocks those connections unless LocoSonos is allowed on the network "
                + "you're connected to.",
                "To allow it: open Allowed apps, choose Change settings, find LocoSonos and tick the "
                + "network type you're on (Private or Public). If you chose Cancel when Windows "
                + "asked, that blocked LocoSonos; tick it here to undo that.",
                "A VPN, or a network that keeps devices apart (guest Wi-Fi, VLANs), can also block "
                + "updates. LocoSonos keeps working by checking for changes every few seconds."),
            PrimaryButtonText = "Open Allowed Apps",
            CloseButtonText = "Close",
            DefaultButton = ContentDialogButton.Close,
        };
        // Only the Primary button (Open Allowed Apps) launches anything. Close, Escape and other
        // dismissals return a different result and skip the launch.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            try
            {
                // UseShellExecute has the shell resolve control.exe and start it as a separate
                // process. The arguments ask Control Panel for the firewall's allowed-apps page.
                Process.Start(new ProcessStartInfo(
                    "control.exe",
                    "/name Microsoft.WindowsFirewall /page pageConfigureApps")
                { UseShellExecute = true });
            }
            catch (System.ComponentModel.Win32Exception exception)
            {
                // A failed launch is logged and swallowed, so the returned task still completes
                // normally and the caller sees no exception.
                Log.Error("opening firewall settings", exception);
            }
        }
    }

    /// A single-field prompt, for a speaker's IP address. Null when cancelled or left empty.
    public static async Task<string?> AskText(
        XamlRoot root, string title, string message, string placeholder, string action)
    {
        var field = new TextBox { PlaceholderText = placeholder };
        var content = new StackPanel { Spacing = 10 };
        content.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
        content.Children.Add(field);

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = title,
            Content = content,
            PrimaryButtonText = action,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
        };
        // Focus only takes effect once the box is in the live visual tree, so it is requested from
        // Loaded rather than right after construction.
        field.Loaded += (_, _) => field.Focus(FocusState.Programmatic);

        var result = await dialog.ShowAsync();
        var text = field.Text.Trim();
        return result == ContentDialogResult.Primary && text.Length > 0 ? text : null;
    }

    private static StackPanel Paragraphs(params string[] texts)
    {
        // The 460 width cap keeps long help sentences wrapping inside the dialog instead of
        // stretching it.
        var panel = new StackPanel { Spacing = 10, MaxWidth = 460 };
        foreach (var text in texts)
        {
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
        }

        return panel;
    }
}
