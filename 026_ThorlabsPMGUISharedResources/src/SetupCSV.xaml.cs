/*
 * A user control whose Okay button closes the window hosting it. A constructor flag can collapse
 * the disable-dialog element.
 */
using System.Windows;
using System.Windows.Controls;


namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// Interaction logic for SetupCSV.xaml
    /// </summary>
    public partial class SetupCSV : UserControl
    {
        public SetupCSV(bool showWarnMessage = false, bool showDisableDialog = true)
        {
            InitializeComponent();

            if (!showDisableDialog)
            {
                disableDialog.Visibility = Visibility.Collapsed;
            }
        }

        private void OkayClick(object sender, RoutedEventArgs e)
        {
            // If the control sits in no window, GetWindow yields null and the Close call is
            // skipped.
            Window.GetWindow(this)?.Close();
        }
    }
}
