/*
 * Button control that starts a firmware update for one device. The constructor stores the device's
 * resource name, name, firmware, IP address and DFU port. A click publishes them as a
 * StartFirmwareUpgradeRequest through the Prism event aggregator. For one device name the click
 * only shows an information message and publishes nothing; for another it shows a warning first
 * and then publishes. Clear drops bindings and the aggregator, so later clicks publish nothing.
 */
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for FirmUpdateControl.xaml
    /// </summary>
    public partial class FirmUpdateControl: UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Bindable text with an empty-string default.
        /// </summary>
        public static DependencyProperty ShowValueProperty = DependencyProperty.Register("ShowValue", typeof(String), typeof(FirmUpdateControl), new FrameworkPropertyMetadata(""));
        public string ShowValue
        {
            get { return (string)GetValue(ShowValueProperty); }
            set { SetValue(ShowValueProperty, value); }
        }
        #endregion

        #region Fields
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Set once in the constructor before InitializeComponent and read only by the click
        /// handler.
        /// </summary>
        private String ResourceName = "";
        private String DevName = "";
        private String Firmware = "";
        private String IPAddress = "";
        private String DFUPort = "";
        #endregion

        #region Constructor
        public FirmUpdateControl(String resourceName, String name, String firmware, String ipAddress, String dfuPort, IEventAggregator eventAggregator)
        {
            this.ResourceName = resourceName;
            this.DevName = name;
            this.Firmware = firmware;
            this.IPAddress = ipAddress;
            this.DFUPort = dfuPort;
            this.eventAggregator = eventAggregator;
            InitializeComponent();
        }
        #endregion

        #region Public Methods    
        /// <summary>
        /// After this call the null-conditional publish below becomes a no-op.
        /// </summary>
        public void Clear()
        {
            System.Windows.Data.BindingOperations.ClearAllBindings(this);
            this.eventAggregator = null;
        }
        #endregion

        #region Event Handler
        private void OpenFirmwareUpdateWizard(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exact, case-sensitive name match; this device gets a message and an early
                // return, so no update request is sent.
                if (this.DevName.Equals("PM200"))
                {
                    //only PM200 device shows ethernet port, so specialized message for that device
                    MessageBox.Show(Application.Current.MainWindow, LocalizationProvider.GetLocalizedValue("DFUpm200"), "Optical Parameter Monitor", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                else if(this.DevName.Equals("PM100D"))
                {
                    //only PM100D shows warning message, for remaining devics no warning to be shown
                    MessageBox.Show(Application.Current.MainWindow, String.Format(LocalizationProvider.GetLocalizedValue("DFUpm100Dpm100A"), this.DevName), "Optical Parameter Monitor", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // The tuple order is resource name, device name, firmware, IP address and DFU
                // port. Nothing is sent once Clear has nulled the aggregator.
                this.eventAggregator?.GetEvent<StartFirmwareUpgradeRequest>().Publish(new Tuple<string, string, string, string, string>(this.ResourceName, this.DevName, this.Firmware, this.IPAddress, this.DFUPort));
            }
            catch { }
        }
        #endregion
    }
}
