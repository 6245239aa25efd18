/*
 * Builds, in code, the side-panel view of one coordinator's play queue, with a virtualizing
 * ListView over a paged list that the model supplies. User actions (drag, double-tap, Enter,
 * Delete, the context menu and the header buttons) change the local list first where they can,
 * then ask the model to apply the change, handing it Reload. Queue and household events from the
 * model are only followed between Loaded and Unloaded. A queue event for this coordinator
 * refetches the list, while a household change only repaints the visible rows when the playing
 * position moved. UpdateState derives the subtitle, overlay and button states from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using LocoSonos.Controls;
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.System;

namespace LocoSonos.Views;

/// <summary>
/// The queue for one coordinator room, shown in the side panel: a header with
/// count and actions, and the queue list with drag-to-reorder. It follows
/// <paramref name="model"/>'s queue events while mounted.
/// </summary>
internal sealed partial class QueueView : UserControl
{
    private readonly AppModel model;
    private readonly AppSettings settings;
    private readonly string coordinatorId;
    // The list under the virtualizing ListView.
    private readonly PagedList<QueueItem> list;
    private readonly ListView view;
    private readonly TextBlock subtitle;
    private readonly ContentControl overlay;
    private readonly Button scrollButton;
    private readonly Button saveButton;
    private readonly Button clearButton;
    /// <summary>
    /// Last current index seen by OnModelChanged, used to skip repaints; it starts null, so a
    /// household change while nothing plays from the queue repaints nothing.
    /// </summary>
    private int? lastCurrent;

    public QueueView(AppModel model, AppSettings settings, string coordinatorId)
    {
        view = new ListView
        {
            SelectionMode = ListViewSelectionMode.Extended,
            CanReorderItems = true,
            CanDragItems = true,
            AllowDrop = true,
            IsDoubleTapEnabled = true,
            ItemTemplate = (DataTemplate)Application.Current.Resources["QueueRowTemplate"],
        };
        subtitle = new TextBlock();
        overlay = new ContentControl
        {
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
        };

        this.model = model;
        this.settings = settings;
        this.coordinatorId = coordinatorId;
        list = model.QueueList(coordinatorId);

        view.ItemsSource = list;
        AutomationProperties.SetName(view, "Queue");
        // Containers are recycled while scrolling, so each row is rebound here to its item and
        // given IsCurrent to ask whether its own index is the one playing.
        view.ContainerContentChanging += (_, args) =>
        {
            if (args.ItemContainer.ContentTemplateRoot is QueueRowView row
                && args.Item is PagedRow<QueueItem> queueRow)
            {
                row.Bind(queueRow, IsCurrent);
            }
        };
        // List indexes are zero-based and the model's queue positions one-based: dragging row 2 to
        // row 0 sends QueueMove(3, 1).
        list.Reordered += (from, to) => model.QueueMove((uint)from + 1, (uint)to + 1, Reload);
        view.DoubleTapped += (_, args) =>
        {
            if (BrowseMenus.ItemUnder(args.OriginalSource) is PagedRow<QueueItem> row)
            {
                model.QueuePlayAt((uint)row.Index + 1);
            }
        };
        view.KeyDown += (_, args) =>
        {
            if (args.Key == VirtualKey.Delete)
            {
                RemoveSelected();
            }
            else if (args.Key == VirtualKey.Enter && view.SelectedItem is PagedRow<QueueItem> row)
            {
                model.QueuePlayAt((uint)row.Index + 1);
            }
            else
            {
                // Other keys return before Handled is set, so the ListView keeps its own arrow and
                // selection handling.
                return;
            }
            args.Handled = true;
        };
        view.ContextRequested += (_, args) =>
        {
            if (BrowseMenus.ItemUnder(args.OriginalSource) is not PagedRow<QueueItem> row)
            {
                return;
            }
            // Right-clicking outside the selection makes that row the only selection, so "Remove
            // from Queue" acts on it; inside a multi-row selection the whole selection is kept.
            if (!view.SelectedItems.Contains(row))
            {
                view.SelectedItem = row;
            }
            var menu = new MenuFlyout();
            void Add(string text, Action action, bool enabled = true)
            {
                var item = new MenuFlyoutItem { Text = text };
                item.IsEnabled = enabled;
                item.Click += (_, _) => action();
                menu.Items.Add(item);
            }
            Add("Play from Here", () => model.QueuePlayAt((uint)row.Index + 1));
            // Disabled on the first row, as Move Down is on the last; Move also rejects
            // out-of-range targets.
            Add("Move Up", () => Move(row.Index, row.Index - 1), row.Index > 0);
            Add("Move Down", () => Move(row.Index, row.Index + 1), row.Index < list.Count - 1);
            menu.Items.Add(new MenuFlyoutSeparator());
            // Removes the whole selection, not just the row under the pointer.
            Add("Remove from Queue", RemoveSelected);
            // Without a pointer position, such as for a keyboard request, the menu takes its
            // default placement on the list.
            if (args.TryGetPosition(view, out var point))
            {
                menu.ShowAt(view, point);
            }
            else
            {
                menu.ShowAt(view);
            }
            args.Handled = true;
        };

        Button IconButton(string glyph, string label, Action action)
        {
            var button = new Button
            {
                Content = new FontIcon { Glyph = glyph, FontSize = 14 },
                Style = (Style)Application.Current.Resources["IconButton"],
            };
            AutomationProperties.SetName(button, label);
            ToolTipService.SetToolTip(button, label);
            button.Click += (_, _) => action();
            return button;
        }
        scrollButton = IconButton("\uE81D", "Scroll to current track", ScrollToCurrent);
        // The tasks are discarded, so the click handler does not wait for the dialogs.
        saveButton = IconButton("\uE74E", "Save queue as playlist", () => _ = Save());
        clearButton = IconButton("\uE74D", "Clear queue", () => _ = Clear());

        var titles = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        titles.Children.Add(new TextBlock
        {
            Text = "Queue",
            Style = (Style)Application.Current.Resources["BodyStrongTextBlockStyle"],
        });
        subtitle.Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"];
        subtitle.Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];
        titles.Children.Add(subtitle);

        var header = new Grid
        {
            Padding = new Thickness(12, 8, 8, 8),
            ColumnSpacing = 2,
        };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // One star column for the titles and three auto columns for the three buttons, which is
        // why the column counter starts at 1.
        for (var i = 0; i < 3; i++)
        {
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }
        header.Children.Add(titles);
        var column = 1;
        foreach (var button in new[] { scrollButton, saveButton, clearButton })
        {
            Grid.SetColumn(button, column++);
            header.Children.Add(button);
        }

        var root = new Grid
        {
            BorderThickness = new Thickness(1, 0, 0, 0),
            BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["LayerFillColorDefaultBrush"],
        };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.Children.Add(header);
        Grid.SetRow(view, 1);
        root.Children.Add(view);
        // The overlay shares the list's row and sits above it; UpdateState decides whether it
        // takes input.
        Grid.SetRow(overlay, 1);
        root.Children.Add(overlay);
        Content = root;

        // The spinner stays until UpdateState sees the list loaded.
        overlay.Content = BrowseUi.Loading();
        list.PropertyChanged += (_, _) => UpdateState();

        // The model handlers are attached on load and detached on unload, so a view that is shown
        // again resubscribes.
        Loaded += async (_, _) =>
        {
            model.QueueChanged += OnQueueChanged;
            model.PropertyChanged += OnModelChanged;
            // Loads the first 100 entries; UpdateState then replaces the spinner.
            await list.Load(100);
            UpdateState();
        };
        Unloaded += (_, _) =>
        {
            model.QueueChanged -= OnQueueChanged;
            model.PropertyChanged -= OnModelChanged;
        };
    }

    /// <summary>The queue list: one entry per track.</summary>
    public PagedList<QueueItem> List => list;

    /// <summary>The position the group is on, zero-based; null without one.</summary>
    private int? CurrentIndex
    {
        get
        {
            var group = model.FindGroup(coordinatorId);
            // Only a group playing from its queue with a position above zero has a current row:
            // position 3 gives index 2, while position 0 or another source gives null.
            if (group is { Source: SourceKind.Queue, NowPlaying.QueuePosition: > 0 and var position })
            {
                return (int)position - 1;
            }
            return null;
        }
    }

    /// <summary>
    /// A null CurrentIndex never equals an int, so no row is current then; each call looks the
    /// group up again.
    /// </summary>
    private bool IsCurrent(int index) => index == CurrentIndex;

    private void OnQueueChanged(object? sender, string coordinator)
    {
        // Queue events for other coordinators are ignored.
        if (coordinator == coordinatorId)
        {
            Reload();
        }
    }

    private void OnModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only household changes can move the playing position; an unchanged index returns before
        // any repaint.
        if (e.PropertyName != nameof(AppModel.Households)) return;
        var current = CurrentIndex;
        if (current == lastCurrent) return;
        lastCurrent = current;
        // The highlight follows playback; only the rows on screen repaint.
        foreach (var row in FindRows(view))
        {
            row.Refresh();
        }
        UpdateState();
    }

    /// <summary>
    /// Depth-first walk of the visual tree that stops descending at each QueueRowView it yields, so
    /// rows nested inside a row are not searched.
    /// </summary>
    private static IEnumerable<QueueRowView> FindRows(DependencyObject parent)
    {
        for (var i = 0; i < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is QueueRowView row)
            {
                yield return row;
            }
            else
            {
                foreach (var nested in FindRows(child))
                {
                    yield return nested;
                }
            }
        }
    }

    /// <summary>The header and the notice over the list, from the list's state.</summary>
    private void UpdateState()
    {
        // Until the first load finishes the spinner stays.
        if (!list.IsLoaded) return;
        // "1 track" for one, "N tracks" otherwise, including "0 tracks".
        subtitle.Text = list.Count == 1 ? "1 track" : $"{list.Count} tracks";
        overlay.Content = list.Count > 0 ? null
            : BrowseUi.Message("\uE90B", list.Error == null ? "The queue is empty" : "Couldn't load the queue", list.Error);
        // The overlay takes input only while it shows a message, so the list below stays clickable
        // otherwise.
        overlay.IsHitTestVisible = list.Count == 0;
        saveButton.IsEnabled = clearButton.IsEnabled = list.Count > 0;
        // The lifted comparison is false for a null index, so the button is disabled with nothing
        // playing, and also when the index is not below list.Count, e.g. index 150 with 100
        // entries.
        scrollButton.IsEnabled = CurrentIndex < list.Count;
    }

    /// <summary>Fetch the queue again from the start.</summary>
    private void Reload() => list.Reload(100);

    /// <summary>Move a row to a new position.</summary>
    private void Move(int from, int to)
    {
        // Out-of-range targets are dropped without notifying the model.
        if (to < 0 || to >= list.Count)
        {
            return;
        }
        // The local move shows the row at its new place and moves the selection with it before the
        // model is told.
        list.Move(from, to);
        view.SelectedIndex = to;
        model.QueueMove((uint)from + 1, (uint)to + 1, Reload);
    }

    /// <summary>Remove every selected row, from the bottom up so indexes stay valid.</summary>
    private void RemoveSelected()
    {
        // ToList takes a snapshot before RemoveRow changes the rows. Going highest first keeps the
        // others valid: with rows 2 and 5 selected, removing 5 leaves 2 in place, whereas removing
        // 2 first would shift 5 to 4.
        foreach (var index in view.SelectedItems.OfType<PagedRow<QueueItem>>()
            .Select(r => r.Index)
            .OrderDescending()
            .ToList())
        {
            list.RemoveRow(index);
            // Each row is a separate model call with its one-based position, each given Reload.
            model.QueueRemove((uint)index + 1, Reload);
        }
        UpdateState();
    }

    /// <summary>Scroll so the currently playing track is in view.</summary>
    public void ScrollToCurrent()
    {
        // Does nothing when no queue row is playing or the index is not below list.Count.
        if (CurrentIndex is { } current
            && current < list.Count)
        {
            view.ScrollIntoView(list[current], ScrollIntoViewAlignment.Leading);
        }
    }

    private async Task Save()
    {
        var name = await Dialogs.AskText(
            XamlRoot, "Save Queue as Playlist", "The playlist is saved to your Sonos system.",
            "Playlist name", "Save");
        // Only a non-null name is saved to the model.
        if (name != null)
        {
            model.QueueSave(name);
        }
    }

    /// <summary>Clear confirms first while the setting is on; it undoes nothing.</summary>
    private async Task Clear()
    {
        // With the setting off, the queue clears at once; with it on, Close is the default button,
        // so Enter cancels.
        if (settings.ConfirmClearQueue)
        {
            var group = model.FindGroup(coordinatorId);
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = "Clear the queue?",
                Content = $"This removes every track from {group?.DisplayName}'s queue.",
                PrimaryButtonText = "Clear Queue",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close,
            };
            if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            {
                return;
            }
        }
        // Empty the list up front; a queue-changed event refetches anyway.
        list.RemoveAllRows();
        UpdateState();
        // The model clears the queue and is handed Reload, as the other queue commands are.
        model.QueueClear(Reload);
    }
}
