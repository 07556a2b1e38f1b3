using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaktionslogik für ZeroAdjustControl.xaml
    /// </summary>
    public partial class ZeroAdjustControl : UserControl, ICleanControl
    {
        /// <summary>
        /// Initializes a new instance of the ZeroAdjustControl class.
        /// </summary>
        public ZeroAdjustControl()
        {
            this.InitializeComponent();
        }

        #region Dependency properties

        /// <summary>
        /// Dependency property. Represents the ShowValue-property.
        /// </summary>
        public static DependencyProperty ShowValueProperty = DependencyProperty.Register("ShowValue", typeof(string), typeof(ZeroAdjustControl), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Text value shown by the control.
        /// </summary>
        public string ShowValue
        {
            get { return (string)GetValue(ShowValueProperty); }
            set { SetValue(ShowValueProperty, value); }
        }

        #endregion Dependency properties

        #region Events

        /// <summary>
        /// Occurs when the user presses the set button.
        /// </summary>
        public event RoutedEventHandler Click;

        /// <summary>
        /// Occurs when the user presses the reset button.
        /// </summary>
        public event RoutedEventHandler ClickReset;

        #endregion

        #region Event handlers

        private void ActivateZeroing(Object sender, RoutedEventArgs e)
        {
            // The popup has StaysOpen set to false, so a click outside it also closes it without
            // raising Click or ClickReset.
            StartZeroingDialog.IsOpen = true;
        }

        private void Cancel(Object sender, RoutedEventArgs e)
        {
            StartZeroingDialog.IsOpen = false;
        }

        private void Set(Object sender, RoutedEventArgs e)
        {
            // Subscribers are notified before the dialog closes; with no subscriber the dialog
            // simply closes.
            Click?.Invoke(this, e);
            StartZeroingDialog.IsOpen = false;
        }

        private void Reset(Object sender, RoutedEventArgs e)
        {
            ClickReset?.Invoke(this, e);
            StartZeroingDialog.IsOpen = false;
        }

        private void StartZeroingDialog_Opened(Object sender, EventArgs e)
        {
            if (Application.Current != null)
            {
                // Placement is set on every open so the dialog is centred on the main window
                // rather than on the zeroing button; without an application, e.g. when hosted in a
                // designer, the popup keeps its default placement.
                StartZeroingDialog.PlacementTarget = Application.Current.MainWindow;
                StartZeroingDialog.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            }
        }

        private void ZeroingIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The grey overlay sits above the button in the grid, so it is shown exactly while the
            // button is disabled and collapsed again when it is re-enabled.
            disableGrid.Visibility = zeroing.IsEnabled ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        #region methods

        /// <summary>
        /// Set the content of the Control
        /// </summary>
        /// <param name="_title">
        /// the title of the control</param>
        /// <param name="_message">the message of the control</param>
        public void SetContent(String _title, String _message)
        {
            // Both keys go through the localization provider, so callers pass resource keys rather
            // than display text.
            this.title.Content = LocalizationProvider.GetLocalizedValue(_title);
            this.message.Text = LocalizationProvider.GetLocalizedValue(_message);
        }
        #endregion

        public void Free()
        {
            // Clearing bindings and the data context first detaches the control from its view
            // model; dropping the event subscribers then lets the subscribers be collected
            // independently of this control.
            BindingOperations.ClearAllBindings(this);
            this.DataContext = null;
            this.Click = null;
            this.ClickReset = null;
        }

        private void ClosePopUp(object sender, RoutedEventArgs e)
        {
            StartZeroingDialog.IsOpen = false;
        }
    }
}
