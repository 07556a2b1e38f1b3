/*
 * Builds and drives the device area of the main window. On the first Loaded event it creates one
 * collapsed TabControl per entry in DeviceManager.Regions and registers each as a Prism region. It
 * also adds four full-screen ContentControl regions, then starts a background scan that finds and
 * auto-connects devices. The view model's DeviceChangeEvent then shows only the tab controls whose
 * key matches the class of a selected connected device. DeviceChangeEndEvent re-selects the active
 * tab in the visible tab control and clears BlockAutoDevSelection. The two event handlers share
 * regionTabs, which stays empty until the first load has run.
 */
#region --- Using Directives ---
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Devices.ViewModels;
using Thorlabs.PMGUI.SharedResources;
#endregion

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for DevicesView.xaml
    /// </summary>
    public partial class DevicesView : UserControl
    {
        #region --- Declarations ---
        /// <summary>
        /// Same instance as the DataContext; kept for event subscription and for reading
        /// ConnectedDevices, RescanStarted and the scan methods.
        /// </summary>
        DevicesViewManager viewModel;
        /// <summary>
        /// Set after the first Loaded run so later Loaded events do not add a second set of tab
        /// controls and regions.
        /// </summary>
        bool loadedfirstTime = false;

        /// <summary>
        /// Key is the region key from DeviceManager.Regions and is compared with
        /// DeviceInfo.DeviceClass; the value is the tab control hosting that region.
        /// </summary>
        private Dictionary<string, TabControl> regionTabs;
        #endregion

        #region --- Constructors ---

        public DevicesView(DevicesViewManager viewModel)
        {
            this.InitializeComponent();
            this.regionTabs = new Dictionary<string, TabControl>();
            this.DataContext = viewModel;
            this.viewModel = viewModel;
            // These events can be raised off the UI thread, which is why both handlers marshal
            // their work to the dispatcher.
            this.viewModel.DeviceChangeEvent += this.ViewModelDeviceChangeEvent;
            this.viewModel.DeviceChangeEndEvent += this.ViewModelDeviceChangeEndEvent;
            this.Loaded += DevicesViewLoaded;
        }
        #endregion
        #region --- Methods ---

        /// <summary>
        /// Synchronously recomputes tab visibility on the UI thread; nothing happens when there is
        /// no Application. Several tab controls can be visible at once if selected devices of
        /// different classes are connected.
        /// </summary>
        private void ViewModelDeviceChangeEvent(object sender, EventArgs e)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (KeyValuePair<string, TabControl> item in regionTabs)
                    {
                        bool foundSelectedDevice = false;
                        foreach (DeviceInfo dev in this.viewModel.ConnectedDevices)
                        {
                            // One selected device of this class is enough to show the tab control,
                            // so the inner search stops at the first match.
                            if (dev.IsSelected && dev.DeviceClass.Equals(item.Key))
                            {
                                item.Value.Visibility = System.Windows.Visibility.Visible;
                                foundSelectedDevice = true;
                                break;
                            }
                        }

                        // With no selected device of this class the tab control is hidden, so a
                        // stale tab never stays visible after deselection.
                        if (!foundSelectedDevice)
                            item.Value.Visibility = System.Windows.Visibility.Collapsed;
                    }
                });
            }
        }

        /// <summary>
        /// Queues the tab fix-up on the UI thread; the BlockAutoDevSelection reset below is outside
        /// the queued action.
        /// </summary>
        private void ViewModelDeviceChangeEndEvent(object sender, EventArgs e)
        {
            Common.FireAsyncActionOnUI(() =>
            {
                foreach (KeyValuePair<string, TabControl> item in this.regionTabs)
                {
                    // Only the first visible tab control is handled, because of the break at the
                    // end of this block.
                    if(item.Value.Visibility == Visibility.Visible)
                    {
                        //we need to select active tab while changing device, so that device won't loose control after changing away from tab
                        int tabIdx = 0;
                        // Stays 0 when no tab has an active manager, so the first tab becomes the
                        // fallback.
                        int selectedTabIdx = 0;
                        foreach(var regionTab in item.Value.Items)
                        {
                            BaseMainViewManager tabManager = (regionTab as UserControl).DataContext as BaseMainViewManager;
                            if (tabManager != null && tabManager.IsActive)
                            {
                                selectedTabIdx = tabIdx;
                                break;
                            }
                            tabIdx++;
                        }
                        //we need to not affect it when we want to navigate to other tabs in case of single device
                        tabIdx = 0;
                        foreach (var regionTab in item.Value.Items)
                        {
                            BaseMainViewManager tabManager = (regionTab as UserControl).DataContext as BaseMainViewManager;
                            // The selection changes only when the currently selected tab's manager
                            // is inactive. Example: tabs [inactive, active, inactive] with
                            // SelectedIndex 0 give selectedTabIdx 1, and SelectedIndex becomes 1.
                            // If SelectedIndex is already 1, nothing changes.
                            if (tabManager != null && !tabManager.IsActive && tabIdx == item.Value.SelectedIndex)
                            {
                                item.Value.SelectedIndex = selectedTabIdx;
                                break;
                            }
                            tabIdx++;
                        }
                        break;
                    }
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);
            viewModel.BlockAutoDevSelection = false;
        }

        private void DevicesViewLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Builds regions only once, and not while a rescan is already running.
                if (!this.loadedfirstTime && !this.viewModel.RescanStarted)
                {
                    foreach (KeyValuePair<string, string> item in DeviceManager.Regions)
                    {
                        // Created collapsed; ViewModelDeviceChangeEvent makes it visible once a
                        // matching device is selected.
                        TabControl regionTab = new TabControl()
                        {
                            SelectedIndex = 0,
                            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cccccc")),
                            Margin = new System.Windows.Thickness(0, 0, 1, 2),
                            ItemContainerStyle = Application.Current.FindResource("CustomSubTabItem") as System.Windows.Style,
                            Visibility=Visibility.Collapsed
                        };

                        this.RootGrid.Children.Add(regionTab);
                        // All tab controls share column 2 across rows 0 to 2, stacked in one cell,
                        // so visibility alone decides which one shows.
                        Grid.SetColumn(regionTab, 2);
                        Grid.SetRow(regionTab, 0);
                        Grid.SetRowSpan(regionTab, 3);
                        // The dictionary value becomes the Prism region name, while the key is
                        // kept for matching device classes.
                        RegionManager.SetRegionName(regionTab, item.Value);
                        this.regionTabs.Add(item.Key, regionTab);
                    }

                    // The four full-screen regions span all three columns and are added after the
                    // tab controls, so with equal ZIndex they draw on top of them.
                    ContentControl contControlFullScreen = new ContentControl();
                    contControlFullScreen.VerticalAlignment = VerticalAlignment.Stretch;
                    contControlFullScreen.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.RootGrid.Children.Add(contControlFullScreen);
                    Grid.SetColumnSpan(contControlFullScreen, 3);
                    Grid.SetRow(contControlFullScreen, 0);
                    Grid.SetRowSpan(contControlFullScreen, 3);
                    RegionManager.SetRegionName(contControlFullScreen, "MeasurementFullScreenRegion");

                    ContentControl contControlVFLRegion = new ContentControl();
                    contControlVFLRegion.VerticalAlignment = VerticalAlignment.Stretch;
                    contControlVFLRegion.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.RootGrid.Children.Add(contControlVFLRegion);
                    Grid.SetColumnSpan(contControlVFLRegion, 3);
                    Grid.SetRow(contControlVFLRegion, 0);
                    Grid.SetRowSpan(contControlVFLRegion, 3);
                    RegionManager.SetRegionName(contControlVFLRegion, "MeasurementVFLViewRegion");

                    ContentControl contControlSPCNTFullScreen = new ContentControl();
                    contControlSPCNTFullScreen.VerticalAlignment = VerticalAlignment.Stretch;
                    contControlSPCNTFullScreen.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.RootGrid.Children.Add(contControlSPCNTFullScreen);
                    Grid.SetColumnSpan(contControlSPCNTFullScreen, 3);
                    Grid.SetRow(contControlSPCNTFullScreen, 0);
                    Grid.SetRowSpan(contControlSPCNTFullScreen, 3);
                    RegionManager.SetRegionName(contControlSPCNTFullScreen, "SPCNTMeasurementFullScreenRegion");

                    ContentControl contControlWLMFullScreen = new ContentControl();
                    contControlWLMFullScreen.VerticalAlignment = VerticalAlignment.Stretch;
                    contControlWLMFullScreen.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.RootGrid.Children.Add(contControlWLMFullScreen);
                    Grid.SetColumnSpan(contControlWLMFullScreen, 3);
                    Grid.SetRow(contControlWLMFullScreen, 0);
                    Grid.SetRowSpan(contControlWLMFullScreen, 3);
                    RegionManager.SetRegionName(contControlWLMFullScreen, "WavelengthMeterMeasurementFullScreenRegion");

                    // Scanning runs on a worker thread so the UI stays responsive; the
                    // RescanStarted updates are pushed back to the UI thread.
                    Task.Run(() =>
                    {
                        try
                        {
                            //the first condition should make sure that this code is ran only once, 
                            //however without the check else condition was triggering multiple time hence this check added
                            Common.FireActionOnUI(() => { this.viewModel.RescanStarted = true; }, System.Windows.Threading.DispatcherPriority.Normal);
                            this.viewModel.ScanUSB(true, true, false);
                            // COM ports are searched only when serial search is enabled.
                            if(this.viewModel.EnableSerialSearch)
                                this.viewModel.SearchCOMPorts();

                            // Auto-connect and DisableMonitoring run on the UI thread, only after
                            // both scans have finished.
                            Common.FireActionOnUI(() =>
                            {
                                this.viewModel.AutoConnectFoundDevices();
                                this.viewModel.DisableMonitoring();
                            }, System.Windows.Threading.DispatcherPriority.Normal);

                        }
                        catch { }

                        // Reached after success or a swallowed exception, so RescanStarted returns
                        // to false either way.
                        Common.FireActionOnUI(() => { this.viewModel.RescanStarted = false; }, System.Windows.Threading.DispatcherPriority.Normal); 
                    });

                }

                // Set even when the rescan guard skipped the build, in which case this handler
                // does not build the regions later.
                this.loadedfirstTime = true;
            }
            catch
            { }
        }
        #endregion
    }
}
