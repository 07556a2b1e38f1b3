/*
 * A view that binds a settings tree and an information tree to their own managers and remembers,
 * for each device resource name, which of two MaximalSettings entries was last chosen. When the
 * information manager raises Loaded, the device becomes current; a device seen before gets its
 * stored index restored, while a new one is stored as true without changing the selection.
 * Mouse-downs on the settings and information areas update the stored choice for the current
 * device. HideSettings and SetSettings swap between the full and minimal layouts.
 */
namespace Thorlabs.PMGUI.Devices.Views
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    using Thorlabs.PMGUI.BaseDevice;

    using Thorlabs.PMGUI.Devices.ViewModels;

    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Keyed by resource name, where true maps to SelectedIndex 0 and false maps to 1.
        /// </summary>
        private Dictionary<string, bool> tabSelected;
        private string actualDevice=string.Empty;
        public SettingsView(DeviceSettingsManager settingsViewModel,DeviceInformationManager informationViewModel)
        {
            InitializeComponent();
            this.SettingsTree.DataContext = settingsViewModel;
            this.InformationTree.DataContext = informationViewModel;
            this.DisableSettings.DataContext = settingsViewModel;
            this.DisableInfo.DataContext = informationViewModel;
            settingsViewModel.Parent = this.RootNode;
            tabSelected = new Dictionary<string, bool>();
            // Selection restore depends on this event; until it fires, actualDevice stays empty
            // and both mouse-down handlers do nothing.
            informationViewModel.Loaded += LoadedInformation;
        }
        public void LoadedInformation(object sender, EventArgs e)
        {
            if (sender != null && sender is DeviceInformationManager)
            {
                var manager = (sender as DeviceInformationManager);
                var source = manager.Source as IBaseDevice;
                // A source that is not an IBaseDevice leaves actualDevice pointing at the previous
                // device.
                if (source == null) { return; }

                if (!tabSelected.ContainsKey(source.ResourceName))
                {
                    tabSelected.Add(source.ResourceName, true);
                }
                else
                {
                    // Example: device A is left with false stored, device B loads, then A loads
                    // again, so the index is restored to 1.
                    this.MaximalSettings.SelectedIndex = (tabSelected[source.ResourceName])?(0):(1);
                }
                actualDevice = source.ResourceName;
            }
        }

        private void HideSettings(object sender, RoutedEventArgs e)
        {
            this.MaximalSettings.Visibility = Visibility.Collapsed;
            this.MaximalSettingsButton.Visibility = Visibility.Collapsed;
            this.MinimalSettings.Visibility = Visibility.Visible;
        }

        private void SetSettings(object sender, RoutedEventArgs e)
        {
            this.MaximalSettings.Visibility = Visibility.Visible;
            this.MaximalSettingsButton.Visibility = Visibility.Visible;
            this.MinimalSettings.Visibility = Visibility.Collapsed;
        }

        private void SettingsMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only devices already registered by LoadedInformation are updated, so the dictionary
            // gains entries only there.
            if (!string.IsNullOrEmpty(actualDevice) && tabSelected.ContainsKey(actualDevice))
            {
                tabSelected[actualDevice] = true;
            }
        }
        private void InformationMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(actualDevice) && tabSelected.ContainsKey(actualDevice))
            {
                tabSelected[actualDevice] = false;
            }
        }
    }
}
