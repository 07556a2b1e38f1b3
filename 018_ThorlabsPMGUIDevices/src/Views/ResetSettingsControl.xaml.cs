/*
 * Shows a confirmation popup and reports the user's choice to subscribers. The popup opens from
 * DoResetSettings, is centred on the main window when it opens, and raises Click from Set or
 * ClickReset from Reset before it closes. Cancel and ClosePopUp close it without raising either
 * event. Free detaches bindings, data context and subscribers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// ResetSettingsControl.xaml 的交互逻辑
    /// </summary>
    public partial class ResetSettingsControl : UserControl, ICleanControl
    {
        /// <summary>
        /// Register's default value is an empty string, so ShowValue reads "" until it is set or
        /// bound.
        /// </summary>
        public static DependencyProperty ShowValueProperty = DependencyProperty.Register("ShowValue", typeof(string), typeof(ResetSettingsControl), new FrameworkPropertyMetadata(""));
        public ResetSettingsControl()
        {
            InitializeComponent();
        }
        public event RoutedEventHandler Click;
        public event RoutedEventHandler ClickReset;
        public string ShowValue
        {
            get { return (string)GetValue(ShowValueProperty); }
            set { SetValue(ShowValueProperty, value); }
        }
        private void DoResetSettings(object sender, RoutedEventArgs e)
        {
            OpenResetSettingsDialog.IsOpen = true;
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            OpenResetSettingsDialog.IsOpen = false;
        }

        private void Set(object sender, RoutedEventArgs e)
        {
            // The event is raised before the popup closes, and the null-conditional call lets Set
            // work when nothing has subscribed.
            Click?.Invoke(this, e);
            OpenResetSettingsDialog.IsOpen = false;
        }
        private void Reset(object sender, RoutedEventArgs e)
        {
            ClickReset?.Invoke(this, e);
            OpenResetSettingsDialog.IsOpen = false;
        }

        private void OpenResetSettingsDialog_Opened(object sender, System.EventArgs e)
        {
            // If there is no current Application, the placement is left as it was.
            if (Application.Current != null)
            {
                OpenResetSettingsDialog.PlacementTarget = Application.Current.MainWindow;
                OpenResetSettingsDialog.Placement = PlacementMode.Center;
            }
        }

        private void ResetSettingsIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The overlay is visible exactly when zeroing is disabled.
            disableGrid.Visibility = zeroing.IsEnabled ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// After Free, handlers that were subscribed earlier no longer receive Click or ClickReset.
        /// </summary>
        public void Free()
        {
            BindingOperations.ClearAllBindings(this);
            DataContext = null;
            Click = null;
            ClickReset = null;
        }

        private void ClosePopUp(object sender, RoutedEventArgs e)
        {
            OpenResetSettingsDialog.IsOpen = false;
        }
    }
}
