/*
 * Builds and shows a modal dialog where the user picks which rooms of the focused household join
 * the selected coordinator's group, sets each room's volume, and applies, saves or deletes named
 * presets. Each room gets a row with a checkbox and a slider. The checkboxes, the preset buttons,
 * Select All and Clear all change one shared set of checked room ids. Volume changes reach the
 * model at once, but membership is sent only after Done. Presets are filtered to the current
 * household and saved through the settings object on each add or delete.
 */
using LocoSonos.Ffi.Model;
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace LocoSonos.Views;

static class GroupingDialog
{
    public static async Task Show(XamlRoot root, AppModel model, AppSettings settings)
    {
        // Returns without showing anything when there is no selected coordinator, no focused
        // household, or no group for that coordinator.
        var coordinator = model.SelectedCoordinatorId;
        if (coordinator is null) return;
        var household = model.FocusedHousehold;
        if (household is null) return;
        var group = household.FindGroup(coordinator);
        if (group is null) return;

        // Starts as the group's current members; the Checked and Unchecked handlers keep it in
        // step, so it holds the final choice when the dialog closes.
        var selected = new HashSet<string>(group.MemberIds);
        var boxes = new Dictionary<string, CheckBox>();
        var list = new StackPanel { Spacing = 4 };
        foreach (var p in household.Rooms())
        {
            var id = p.Id;
            // The caption is chosen in this order: "Coordinator", then "In <group>" when the room
            // sits in a different group with more than one member, then "Offline", else no
            // caption; an online room alone in its own group gets none.
            var occupant = id == coordinator
                ? "Coordinator"
                : household.GroupContaining(id) is var g && g is { MemberIds.Length: > 1 } && g.CoordinatorId != coordinator
                    ? $"In {g.DisplayName}"
                    : (p.Online ? null : "Offline");
            var label = new StackPanel();
            label.Children.Add(new TextBlock { Text = p.RoomName });
            if (occupant is not null)
                label.Children.Add(new TextBlock { Text = occupant, Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
                    Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"] });
            // The coordinator's box and offline rooms' boxes are disabled, so only online
            // non-coordinator rooms can be toggled.
            var cb = new CheckBox
            {
                Content = label,
                IsChecked = selected.Contains(id),
                IsEnabled = id != coordinator && p.Online,
                MinWidth = 220,
            };
            AutomationProperties.SetName(cb, p.RoomName);
            cb.Checked += (_, _) => selected.Add(id);
            cb.Unchecked += (_, _) => selected.Remove(id);
            boxes[id] = cb;

            var vol = new Slider
            {
                Minimum = 0,
                Maximum = 100,
                StepFrequency = 1,
                Width = 150,
                Value = p.Volume,
                IsEnabled = p.Online && !p.Capabilities.FixedVolume,
                VerticalAlignment = VerticalAlignment.Center,
            };
            AutomationProperties.SetName(vol, $"{p.RoomName} volume");
            // Each slider change is sent straight to the model, so pressing Cancel does not undo
            // volume changes.
            vol.ValueChanged += (_, e) => model.SetPlayerVolume(id, e.NewValue);

            var row = new Grid { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(cb);
            Grid.SetColumn(vol, 1);
            row.Children.Add(vol);
            list.Children.Add(row);
        }

        var presets = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        // Skips disabled boxes, so the coordinator and offline rooms keep their state; setting
        // IsChecked raises Checked or Unchecked, which updates the selected set.
        void ApplyChecks(Func<Player, bool> check)
        {
            foreach (var p in household.Rooms())
                if (boxes.TryGetValue(p.Id, out var cb) && cb.IsEnabled)
                    cb.IsChecked = check(p);
        }
        // Clears and recreates every button so an added or deleted preset shows at once; the
        // delete handler calls this again after saving.
        void RebuildPresets()
        {
            presets.Children.Clear();
            foreach (var preset in settings.Presets.Where(p => p.HouseholdId == household.Id))
            {
                var btn = new Button { Content = preset.Name };
                // Goes through ApplyChecks, so a preset cannot change the coordinator or an
                // offline room.
                btn.Click += (_, _) => ApplyChecks(p => preset.MemberIds.Contains(p.Id));
                var menu = new MenuFlyout();
                var del = new MenuFlyoutItem { Text = "Delete Preset" };
                del.Click += (_, _) => { settings.Presets.Remove(preset); settings.Save(); RebuildPresets(); };
                menu.Items.Add(del);
                btn.ContextFlyout = menu;
                presets.Children.Add(btn);
            }
        }
        RebuildPresets();

        var selectAll = new Button { Content = "Select All" };
        selectAll.Click += (_, _) => ApplyChecks(_ => true);
        var clear = new Button { Content = "Clear" };
        clear.Click += (_, _) => ApplyChecks(_ => false);

        var nameBox = new TextBox { PlaceholderText = "Name (e.g. Downstairs)", Width = 200 };
        var saveBtn = new Button { Content = "Save" };
        var flyout = new Flyout { Content = new StackPanel { Spacing = 8, Children = { nameBox, saveBtn } } };
        saveBtn.Click += (_, _) =>
        {
            var text = nameBox.Text.Trim();
            // A name that is empty or only whitespace is ignored, and the flyout stays open.
            if (text.Length == 0) return;
            settings.Presets.Add(new GroupPreset
            {
                Name = text, HouseholdId = household.Id,
                CoordinatorId = coordinator, MemberIds = selected.ToList(),
            });
            settings.Save();
            nameBox.Text = "";
            flyout.Hide();
            RebuildPresets();
        };
        var saveAsPreset = new Button { Content = "Save as Preset…", Flyout = flyout };

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        actions.Children.Add(selectAll);
        actions.Children.Add(clear);
        actions.Children.Add(saveAsPreset);

        var content = new StackPanel { Spacing = 12, MinWidth = 440 };
        content.Children.Add(new ScrollViewer
        {
            Content = presets,
            HorizontalScrollMode = ScrollMode.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollMode = ScrollMode.Disabled,
        });
        content.Children.Add(new ScrollViewer { Content = list, MaxHeight = 360 });
        content.Children.Add(actions);

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = "Group Rooms",
            Content = content,
            PrimaryButtonText = "Done",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
        };
        // Any result other than Done leaves group membership as it was.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

        selected.Add(coordinator); // coordinator is always a member
        // Calls the model only when the final set differs, for example current {A,B} with final
        // {A,B} sends nothing, while final {A,B,C} calls SetMembers.
        if (!selected.SetEquals(group.MemberIds))
            model.SetMembers(coordinator, selected);
    }
}
