using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for SuperComboBox.xaml: a combo box of a setting (Combo) that marks a
    /// value the device has just changed by itself.
    /// </summary>
    public partial class SuperComboBox : UserControl
    {
        public static readonly DependencyProperty IsUpdatedProperty = DependencyProperty.Register("IsUpdated", typeof(bool), typeof(SuperComboBox), new PropertyMetadata(false));

        public bool IsUpdated
        {
            get { return (bool)GetValue(IsUpdatedProperty); }
            set { SetValue(IsUpdatedProperty, value); }
        }

        public SuperComboBox()
        {
            InitializeComponent();
        }
    }
}
