/*
 * A user control that receives its view model at construction and exposes it as a read-only
 * property.
 */
using LocoSonos.Shell;
using Microsoft.UI.Xaml.Controls;

namespace LocoSonos.Controls
{
    public sealed partial class GroupRowView : UserControl
    {
        public GroupRowView(GroupRowViewModel viewModel)
        {
            // Assigned before InitializeComponent, so markup that reads ViewModel during loading
            // finds it already set.
            ViewModel = viewModel;
            InitializeComponent();
        }

        public GroupRowViewModel ViewModel { get; }
    }
}
