/*
 * Builds the device-information tree for the currently selected device and remembers each node's
 * expanded state per device. A DeviceChange event from the event aggregator sets Source, rebuilds
 * the tree through GetInformation and then raises Loaded; any change on the localization
 * dictionary rebuilds it again. GetInformation first tears down the previous TreeViewItems, then
 * gathers SettingsAttributes with DeviceInfoMetadataAnalyser, sorts them and lets
 * DeviceInfoItemsCreator fill Items. Expanded flags are stored in a dictionary keyed by the
 * device's ResourceName and indexed by node position, and the Expanded and Collapsed handlers
 * write back into it while that device is shown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.Devices.Views;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
    /// <summary>
    /// ViewModel for Device Info
    /// </summary>
    public class DeviceInformationManager : BindableBase
    {
        //Services
        IMessenger logger;
        IRegionManager regionManager;
        IEventAggregator eventAggregator;

        /// <summary>
        /// Raises change notification only when a different reference is assigned. Setting it does
        /// not rebuild the tree; DeviceChangeMethod does that.
        /// </summary>
        public object Source
        {
            get { return source; }
            set
            {
                if (source != value)
                {
                    source = value;
                    RaisePropertyChanged("Source");
                }
            }
        }

        /// <summary>
        /// Raised after each rebuild started by DeviceChangeMethod, but not after rebuilds caused
        /// by localization changes.
        /// </summary>
        public event System.EventHandler Loaded;


        /// <summary>
        /// Items inside of Export View
        /// </summary>
        public ObservableCollection<TreeViewItem> Items { get; set; }


        /// <summary>
        /// Each entry pairs an attribute with the object owning the property. ClearInformation
        /// empties the list before every refill.
        /// </summary>
        List<System.Tuple<SettingsAttribute,object>> settingsAttributes = new List<System.Tuple<SettingsAttribute, object>>(); //all setting attribute of current device
        /// <summary>
        /// The list holds one flag per top-level node, in Items order, so a device's states survive
        /// switching to another device and back.
        /// </summary>
        Dictionary<string, List<bool>> itemsExpaned = new Dictionary<string, List<bool>>();    //which nodes are expanded or collapsed of device with serial number
        object source;

        /// <summary>
        /// Updated only when Source is an IBaseDevice. While it is empty, the expand handlers
        /// record nothing.
        /// </summary>
        string actualDevice = string.Empty;                                                    //serial number of actual device

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="regionManager"></param>
        /// <param name="eventAggregator"></param>
        public DeviceInformationManager(IRegionManager regionManager, IEventAggregator eventAggregator, IMessenger logger)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            Items = new ObservableCollection<TreeViewItem>();                                      // create collection for device-settings

            DeviceChange deviceChangedEvent = eventAggregator.GetEvent<DeviceChange>();             //get the event of SharedResources
            if (deviceChangedEvent != null)
            {
                deviceChangedEvent.Subscribe(this.DeviceChangeMethod);
            }

            // The handler rebuilds on any property change of the shared localization dictionary,
            // whichever property changed.
            LocalizeDictionary.Instance.PropertyChanged += Instance_PropertyChanged;
        }

        public void DeviceChangeMethod(object newSource)
        {            
            // Source must be set before GetInformation, which reads it both to gather attributes
            // and to find the device's ResourceName.
            this.Source = newSource;
            GetInformation();
            Loaded?.Invoke(this, new System.EventArgs());
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            GetInformation();
        }

        /// <summary>
        /// Create TreeView with corresponding settings of properties in SettingsAttribute
        /// </summary>
        public void GetInformation()
        {

            // The old nodes are torn down and settingsAttributes is emptied first; otherwise the
            // gatherer would append to the previous device's entries.
            ClearInformation();
            //gather all information for settings
            if (Source != null)
            {
                // Source serves as both the object to scan and the root whose DeviceInfoAttribute
                // chooses which nested properties are followed. With a null Source the tree is
                // built from an empty list.
                DeviceInfoMetadataAnalyser.GetPropertiesofObject(Source, Source, settingsAttributes);
            }

            //sort and reverse order
            settingsAttributes.Sort((x, y) => y.Item1.CompareTo(x.Item1));
            // The descending sort followed by Reverse leaves the list in ascending
            // SettingsAttribute order. For example, attributes comparing as 3, 1, 2 sort to 3, 2,
            // 1 and end as 1, 2, 3.
            settingsAttributes.Reverse();

            //create all trees
            DeviceInfoItemsCreator.CreateTree(Items, settingsAttributes, regionManager,  eventAggregator, logger);

            //check if expanded status is for actual device available and set or create status
            IBaseDevice selectedinstr = Source as IBaseDevice;
            // Only IBaseDevice sources get remembered expand states. For other objects the nodes
            // keep the states the creator gave them and no handlers are attached.
            if (selectedinstr != null)
            {
                actualDevice = selectedinstr.ResourceName;
                if(string.IsNullOrEmpty(actualDevice))
                {
                    // Without a ResourceName there is no key to store states under, so the
                    // handlers are not attached either.
                    return;
                }
                if (itemsExpaned.ContainsKey(selectedinstr.ResourceName))
                {
                    // For a known device, saved flags are applied by position. Nodes beyond the
                    // saved count keep their created state and get a new true flag, so the list
                    // grows to match Items.
                    int siteOfItemsExpaned = 0;
                    foreach (TreeViewItem item in Items)
                    {
                        if (siteOfItemsExpaned < itemsExpaned[selectedinstr.ResourceName].Count)
                        {
                            item.IsExpanded = itemsExpaned[selectedinstr.ResourceName][siteOfItemsExpaned];
                        }
                        else
                        {
                            itemsExpaned[selectedinstr.ResourceName].Add(true);
                        }
                        item.Expanded += Item_Expanded;
                        item.Collapsed += Item_Collapsed;
                        siteOfItemsExpaned++;
                    }
                }
                else
                {
                    // On the first visit of this device, one true flag per node is recorded and
                    // the nodes themselves are left as created.
                    itemsExpaned.Add(selectedinstr.ResourceName, new List<bool>());
                    foreach (TreeViewItem item in Items)
                    {
                        itemsExpaned[selectedinstr.ResourceName].Add(true);     //is true for default
                        item.Expanded += Item_Expanded;
                        item.Collapsed += Item_Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Clear and free all TreeViewItem and other items, because of memory leak
        /// </summary>
        void ClearInformation()
        {
            // Any exception during teardown is logged rather than rethrown, so GetInformation
            // still goes on to build the new tree.
            try
            {
                //clear items
                foreach (TreeViewItem node in Items)
                {
                    // Only the first child of each node is inspected, and only when it is a
                    // StackPanel. Nodes holding anything else stay until Items.Clear.
                    StackPanel stackpanel = node.Items[0] as StackPanel;
                    if (stackpanel != null)
                    {
                        foreach (UIElement UiElement in stackpanel.Children)
                        {
                            // FirmUpdateControl instances get their own Clear call before their
                            // bindings are removed.
                            if (UiElement != null && UiElement is FirmUpdateControl)
                            {
                                (UiElement as FirmUpdateControl)?.Clear();
                            }
                            BindingOperations.ClearAllBindings(UiElement);
                            if (UiElement is ContentControl)
                            {
                                (UiElement as ContentControl).DataContext = null;
                            }
                            else if (UiElement is UserControl)
                            {
                                (UiElement as UserControl).DataContext = null;
                            }
                            // Children of a Grid or StackPanel are unbound and detached only one
                            // level deep. Deeper descendants are released only by removing their
                            // parent.
                            if (UiElement is Grid)
                            {
                                (UiElement as Grid).DataContext = null;
                                foreach (var item in (UiElement as Grid).Children)
                                {
                                    if (item is Label)
                                    {
                                        BindingOperations.ClearAllBindings(item as Label);
                                        (item as Label).DataContext = null;

                                    }
                                    else if (item is Button)
                                    {
                                        BindingOperations.ClearAllBindings(item as Button);
                                        (item as Button).Content = null;
                                        (item as Button).Click -= (a, b) => { }; ;
                                        (item as Button).DataContext = null;

                                    }
                                    else if (item is TextBox)
                                    {
                                        BindingOperations.ClearAllBindings(item as TextBox);
                                        (item as TextBox).DataContext = null;

                                    }
                                    else if (item is TextBlock)
                                    {
                                        BindingOperations.ClearAllBindings(item as TextBlock);
                                        (item as TextBlock).DataContext = null;

                                    }
                                }
                                (UiElement as Grid).Children.Clear();
                            }
                            if (UiElement is StackPanel)
                            {
                                (UiElement as StackPanel).DataContext = null;
                                foreach (var item in (UiElement as StackPanel).Children)
                                {
                                    if (item is Label)
                                    {
                                        BindingOperations.ClearAllBindings(item as Label);
                                        (item as Label).DataContext = null;

                                    }
                                    else if (item is Button)
                                    {
                                        BindingOperations.ClearAllBindings(item as Button);
                                        (item as Button).Content = null;
                                        (item as Button).Click -= (a, b) => { }; ;
                                        (item as Button).DataContext = null;

                                    }
                                    else if (item is TextBox)
                                    {
                                        BindingOperations.ClearAllBindings(item as TextBox);
                                        (item as TextBox).DataContext = null;

                                    }
                                    else if (item is TextBlock)
                                    {
                                        BindingOperations.ClearAllBindings(item as TextBlock);
                                        (item as TextBlock).DataContext = null;

                                    }
                                }
                                (UiElement as StackPanel).Children.Clear();
                            }
                        }
                        stackpanel.Children.Clear();
                        node.Items.Clear();
                    }
                }

                // The handlers are detached in a separate pass, before Items.Clear drops the
                // references to the nodes.
                foreach (TreeViewItem node in Items)
                {
                    node.Expanded -= Item_Expanded;
                    node.Collapsed -= Item_Collapsed;
                }

                Items.Clear();
                settingsAttributes.Clear();
                System.GC.Collect();          //Garbage Collection

                System.GC.WaitForFullGCComplete();
            }
            catch (System.Exception exp)
            {
                logger.SaveOnLogfile(exp.ToString());

            }
        }

        /// <summary>
        /// Update is-expanded status with click on Item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_Expanded(object sender, RoutedEventArgs e)
        {
            // The sender's position is found by comparing its header text with each top-level
            // node. If two nodes share a header, the first one takes the flag.
            TreeViewItem item = sender as TreeViewItem;
            if (!string.IsNullOrEmpty(actualDevice))
            {
                int itemsCounter = 0;
                foreach (TreeViewItem itemTree in Items)
                {
                    if (item.Header.ToString().Equals(itemTree.Header.ToString()))
                    {
                        itemsExpaned[actualDevice][itemsCounter] = true;
                        return;
                    }
                    itemsCounter++;
                }
            }
        }

        /// <summary>
        /// Update is-collapsed status with click on Item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_Collapsed(object sender, RoutedEventArgs e)
        {
            // Same header lookup as Item_Expanded, but it stores false, so the next rebuild for
            // this device shows the node collapsed.
            TreeViewItem item = sender as TreeViewItem;
            if (!string.IsNullOrEmpty(actualDevice))
            {
                int itemsCounter = 0;
                foreach (TreeViewItem itemTree in Items)
                {
                    if (item.Header.ToString().Equals(itemTree.Header.ToString()))
                    {
                        itemsExpaned[actualDevice][itemsCounter] = false;
                        return;
                    }
                    itemsCounter++;
                }
            }
        }
    }
}
