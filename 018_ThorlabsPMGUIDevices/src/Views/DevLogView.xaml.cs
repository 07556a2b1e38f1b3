using System.Windows.Controls;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for DevLogView.xaml: the debug log of a device, filled and driven by
    /// SettingsControlsCreator.
    /// </summary>
    public partial class DevLogView : UserControl
    {
        public DevLogView()
        {
            InitializeComponent();
        }
    }
}
