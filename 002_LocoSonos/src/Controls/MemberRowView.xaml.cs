#pragma warning disable 1591

namespace LocoSonos.Controls
{
    public sealed partial class MemberRowView : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        public MemberRowView()
        {
            this.InitializeComponent();
        }
        public MemberRowView(global::LocoSonos.Shell.MemberRowViewModel viewModel)
        : this()
        {
            ViewModel = viewModel;
        }
        /// <summary>
        /// ViewModel Dependency Property
        /// </summary>
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty ViewModelProperty =
            global::Microsoft.UI.Xaml.DependencyProperty.Register(
                nameof(ViewModel),
                typeof(global::LocoSonos.Shell.MemberRowViewModel),
                typeof(global::LocoSonos.Controls.MemberRowView),
                new global::Microsoft.UI.Xaml.PropertyMetadata(null, (d, _) => ((MemberRowView)d).Bindings.Update()));

        /// <summary>
        /// Gets or sets the ViewModel property. This dependency property 
        /// indicates the row's view-model.
        /// </summary>
        public global::LocoSonos.Shell.MemberRowViewModel ViewModel
        {
            get
            {
                return (global::LocoSonos.Shell.MemberRowViewModel)this.GetValue(ViewModelProperty);
            }
            set
            {
                this.SetValue(ViewModelProperty, value);
            }
        }

        /// <summary>
        /// Composes the mute button's accessible name from the room's state,
        /// so screen readers can tell the two toggle states apart.
        /// </summary>
        public string MuteLabel(bool muted, string room) => muted ? $"Unmute {room}" : $"Mute {room}";

        public string LeaveLabel(string room) => $"Remove {room} from group";

        private void Mute_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ViewModel?.ToggleMute();

        private void Leave_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ViewModel?.Leave();
    }
}

#pragma warning restore 1591
