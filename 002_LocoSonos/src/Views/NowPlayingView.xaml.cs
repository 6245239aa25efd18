/*
 * Code-behind for a now-playing panel that resizes the artwork and controls whenever the panel's
 * size changes. Each transport button click is forwarded to the assigned focused-group view model,
 * and nothing happens while none is set. Setting the view model also passes it to the scrub
 * control and refreshes compiled bindings.
 */
using LocoSonos.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace LocoSonos.Views;

public sealed partial class NowPlayingView : UserControl
{
    private FocusedGroupViewModel? vm;

    public NowPlayingView()
    {
        InitializeComponent();
        SizeChanged += (_, e) =>
        {
            // Artwork takes 38% of the panel height, clamped to 120–300: 500 high gives 190, while
            // 1000 high gives 380, which is capped at 300.
            Art.Size = Math.Clamp(e.NewSize.Height * 0.38, 120, 300);
            var narrow = e.NewSize.Width < 640;
            ControlsRow.ColumnSpacing = narrow ? 10 : 28;
            VolumeSlider.Width = narrow ? 96 : 150;
        };
    }

    /// <summary>
    /// Bindings.Update makes the compiled bindings read the new model, and assigning null leaves
    /// every click handler inert.
    /// </summary>
    public FocusedGroupViewModel? ViewModel { get => vm; set { vm = value; Scrub.ViewModel = value; Bindings.Update(); } }

    /// Accessible name of the source badge (`Source: ` followed by the label).
    public string SourceText(string label) => "Source: " + label;

    /// Appended under the transport, after the per-speaker controls.
    public void AttachUpNext(AppModel model) => Stack.Children.Add(new UpNextView(model));

    private void Previous_Click(object sender, RoutedEventArgs e) => vm?.Previous();
    private void PlayPause_Click(object sender, RoutedEventArgs e) => vm?.TogglePlayPause();
    private void Next_Click(object sender, RoutedEventArgs e) => vm?.Next();
    private void Repeat_Click(object sender, RoutedEventArgs e) => vm?.CycleRepeat();
    private void Mute_Click(object sender, RoutedEventArgs e) => vm?.ToggleMute();

    /// <summary>
    /// After the click, the toggle's checked state becomes the new value, so unchecked and
    /// indeterminate both give false.
    /// </summary>
    private void Shuffle_Click(object sender, RoutedEventArgs e)
    { if (vm is not null) vm.Shuffle = ((ToggleButton)sender).IsChecked == true; }

    private void Crossfade_Click(object sender, RoutedEventArgs e)
    { if (vm is not null) vm.Crossfade = ((ToggleButton)sender).IsChecked == true; }
}
