/*
 * Builds the editable device-settings tree for whichever object the settings blocker supplies. It
 * rebuilds that tree when the object raises Reload or when the localization dictionary changes.
 * Each rebuild tears down the old nodes and collects SettingsAttribute triples (attribute, object
 * owning the property, root) by reflecting over Source. It then sorts them, drops info-only
 * control types and groups the rest into one TreeViewItem per Node name, whose StackPanel receives
 * controls from DeviceSettingsItemsCreator. UpdateExpanderStates must run after each rebuild,
 * because it walks the new Items to restore per-device expanded flags and attach the handlers that
 * keep them current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Controls.Editors;
using MahApps.Metro.Controls;
using Prism.Events;
using Prism.Mvvm;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.Devices.Views;
using WPFLocalizeExtension.Engine;
namespace Thorlabs.PMGUI.Devices.ViewModels
{
    /// <summary>
    /// ViewModel for Device Settings
    /// </summary>
    public class DeviceSettingsManager : BindableBase
    {
        //Services
        IMessenger logger;
        IEventAggregator eventAggregator;

        /// <summary>
        /// Notifies only when a different reference is assigned; the rebuild is started by the
        /// caller, not by this setter.
        /// </summary>
        public object Source
        {
            get { return this.source; }
            set
            {
                if (this.source != value)
                {
                    this.source = value;
                    RaisePropertyChanged("Source");
                }
            }
        }


        /// <summary>
        /// Items inside of DeviceSettings View
        /// </summary>
        public ObservableCollection<TreeViewItem> Items { get; set; }

        /// <summary>
        /// Parent of Items
        /// </summary>
        public UIElement Parent { get; set; }


        /// <summary>
        /// Copied from each SettingsInfo notification and passed to every control builder; rebuilds
        /// from Reload or localization reuse the last value.
        /// </summary>
        bool enableSetting;
        /// <summary>
        /// Emptied by ClearSettings and refilled by GetPropertiesofObject on every rebuild.
        /// </summary>
        List<Tuple<SettingsAttribute, object, object>> settingsAttributes = new List<Tuple<SettingsAttribute, object, object>>();
        /// <summary>
        /// The list holds one flag per top-level node, in Items order, so states survive switching
        /// devices and back.
        /// </summary>
        Dictionary<string, List<bool>> itemsExpaned = new Dictionary<string, List<bool>>();    //which nodes are expanded or collapsed of device with serial number
        /// <summary>
        /// Passed to CreateItemOfNode, which hands it only to the debug toggle builder.
        /// </summary>
        MetroWindow infoDebugWindow;
        object source;

        /// <summary>
        /// Updated only when Source is an IBaseDevice. While it is empty, the expand handlers
        /// record nothing.
        /// </summary>
        string actualDevice = string.Empty;                                                    //serial number of actual device


        /// <summary>
        /// Nothing is built at construction; the first tree appears on the blocker's first
        /// SettingsChanged.
        /// </summary>
        public DeviceSettingsManager(SharedResources.DeviceSettingsBlocker settingsBlocker, IEventAggregator eventAggregator, IMessenger logger)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            Items = new ObservableCollection<TreeViewItem>();               // create collection for device-settings
            settingsBlocker.SettingsChanged += SettingsBlockerSettingsChanged;

            LocalizeDictionary.Instance.PropertyChanged += Instance_PropertyChanged;


        }


        /// <summary>
        /// Returns the live list, not a copy, so its contents change on the next rebuild.
        /// </summary>
        public List<Tuple<SettingsAttribute,object,object>> getSettingsAttribute()
        {
            return settingsAttributes;
        }

        /// <summary>
        /// Create View with corresponding settings of properties in SettingsAttribute
        /// </summary>
        public void SettingsBlockerSettingsChanged(object sender, EventArgs e)
        {
            // The sender is expected to be a SettingsInfo that carries both the new source and
            // whether settings may be edited.
            var settings = sender as SettingsInfo;
            this.enableSetting = settings.EnableSettings;
            if (settings.Source == null)
            {
                // A null source empties the tree, unhooks Reload from the object being left, and
                // then clears Source.
                ClearSettings();
                if (this.Source is IBaseDevice)
                {
                    (this.Source as IBaseDevice).Reload -= DeviceSettingsManagerReload;
                }
                this.Source = settings.Source;
            }
            else
            {
                this.Source = settings.Source;

                // Reload is hooked so a reload raised by the device rebuilds the tree with the
                // same two steps used here.
                if (this.Source is IBaseDevice)
                {
                    (this.Source as IBaseDevice).Reload += DeviceSettingsManagerReload;
                }

                UpdateSettings();
                // Runs after UpdateSettings so the saved flags are applied to the freshly built
                // nodes.
                UpdateExpanderStates();
            }
        }

        private void UpdateExpanderStates()
        {
            //check if expanded status is for actual device available and set or create status
            IBaseDevice inst = this.Source as IBaseDevice;
            if (inst != null)
            {
                actualDevice = inst.ResourceName;
                if (string.IsNullOrEmpty(actualDevice))
                {
                    return;
                }
                if (itemsExpaned.ContainsKey(inst.ResourceName))
                {
                    // For a known device, saved flags are applied by position. Nodes beyond the
                    // saved count keep their created state and get a new true flag, so the list
                    // grows to Items.Count.
                    int siteOfItemsExpaned = 0;
                    foreach (TreeViewItem item in Items)
                    {
                        if (siteOfItemsExpaned < itemsExpaned[inst.ResourceName].Count)
                        {
                            item.IsExpanded = itemsExpaned[inst.ResourceName][siteOfItemsExpaned];
                        }
                        else
                        {
                            itemsExpaned[inst.ResourceName].Add(true);
                        }
                        item.Expanded += Item_Expanded;
                        item.Collapsed += Item_Collapsed;
                        siteOfItemsExpaned++;
                    }
                }
                else
                {
                    // On the first visit of this device, one true flag per node is recorded and
                    // the nodes stay as created.
                    itemsExpaned.Add(inst.ResourceName, new List<bool>());
                    foreach (TreeViewItem item in Items)
                    {
                        itemsExpaned[inst.ResourceName].Add(true);     //is true for default
                        item.Expanded += Item_Expanded;
                        item.Collapsed += Item_Collapsed;
                    }
                }
            }
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Rebuilding fetches the node headers again through LocalizationProvider, whatever
            // dictionary property changed.
            UpdateSettings();
            UpdateExpanderStates();
        }

        private void DeviceSettingsManagerReload(object sender, EventArgs e)
        {
            UpdateSettings();
            UpdateExpanderStates();
        }

        private void UpdateSettings()
        {

            ClearSettings();
            //gather all information for settings
            if (Source != null)
            {
                // Source is passed as both the object to scan and the root that supplies
                // ValidTypes; with a null Source the tree stays empty.
                GetPropertiesofObject(Source, Source);
            }

            //sort and reverse order
            settingsAttributes.Sort((x,y) => y.Item1.CompareTo(x.Item1));
            // The descending sort followed by Reverse gives ascending SettingsAttribute order. For
            // example, 3, 1, 2 becomes 3, 2, 1 and then 1, 2, 3.
            settingsAttributes.Reverse();

            //create all trees
            foreach (Tuple<SettingsAttribute, object,object> setAttri in settingsAttributes)
            {
                // Settings of the listed info control types belong to the information tree and are
                // skipped. A Node whose settings are all of these types gets no TreeViewItem.
                if (!setAttri.Item1.ControlType.Equals(DeviceInfoItemsCreator.InfoControl) &&
                    !setAttri.Item1.ControlType.Equals(DeviceInfoItemsCreator.WarningInfoControl) &&
                    !setAttri.Item1.ControlType.Equals(DeviceInfoItemsCreator.CalControl) &&
                    !setAttri.Item1.ControlType.Equals(DeviceInfoItemsCreator.FirmwareControl) &&
                    !setAttri.Item1.ControlType.Equals(DeviceInfoItemsCreator.DateControl) &&
                    !setAttri.Item1.ControlType.Equals(DeviceInfoItemsCreator.ToggleButtonInfo) &&
                    !setAttri.Item1.ControlType.Equals(DeviceInfoItemsCreator.ToggleButtonInfoSp))
                {
                    // Settings with the same Node share one TreeViewItem, created when that Node
                    // first appears in sorted order, so node order follows each node's first
                    // setting.
                    TreeViewItem item = DeviceSettingsItemsCreator.GetNode(Items, setAttri);
                    StackPanel panel = null;
                    if (item != null)
                    {
                        // If a found node's first child is not a StackPanel, panel stays null and
                        // the setting is not shown.
                        if (item.Items.Count > 0 && item.Items[0] is StackPanel)
                        {
                            panel = item.Items[0] as StackPanel;          //take StackPanel to store Ui elements
                        }
                    }
                    else
                    {
                        //no node therefore create node
                        item = new TreeViewItem();
                        // GetNode matches later settings against this raw Node name, not against
                        // the localized header.
                        item.Tag = setAttri.Item1.Node;
                        // Minus on a numeric input whose minimum is negative flips the sign of the
                        // current value instead of typing it; for example, 2.5 with a minimum of
                        // -10 becomes -2.5. The key is swallowed on every numeric input, so empty
                        // text, text already containing a minus, or a non-negative minimum leaves
                        // the value unchanged.
                        item.PreviewKeyDown += (object s, KeyEventArgs e) =>
                        {
                                //Behavior of Numerical Input
                            if (e.Key == Key.Subtract && e.Source is XamNumericInput)
                            {
                                e.Handled = true;

                                XamNumericInput num = e.Source as XamNumericInput;
                                if (num != null && num.ValueConstraint != null && (double)num.ValueConstraint.MinInclusive < 0)
                                {
                                    if (!string.IsNullOrEmpty(num.Text))
                                    {
                                        if (!num.Text.Contains("-"))
                                        {
                                            double inputDouble = (double)num.Value * -1;
                                            num.Value = inputDouble;
                                        }
                                    }
                                }
                            }
                        };

                        string localizedResult = LocalizationProvider.GetLocalizedValue(setAttri.Item1.Node);
                        // Headers are localized when the node is created. The expand handlers
                        // compare these header strings, and a localization change rebuilds the
                        // nodes to refresh them.
                        item.Header = localizedResult;
                        item.Focusable = false;

                        item.VerticalContentAlignment = VerticalAlignment.Stretch;
                        item.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        panel = new StackPanel();                                                   //container for Ui elements
                        panel.Focusable = false;
                        panel.Margin = new Thickness(-42, 0, 0, 10);
                        item.Items.Add(panel);
                        // New nodes start expanded; UpdateExpanderStates may then overwrite this
                        // from saved flags.
                        item.IsExpanded = true;

                        Binding bind = new Binding("Visibility");                                   //visibility depend on content of panel
                        bind.Source = panel;
                        bind.Mode = BindingMode.TwoWay;

                        // The node's Visibility is bound two-way to its panel's, so hiding the
                        // panel hides the whole node; the panel starts visible.
                        BindingOperations.SetBinding(item, TreeViewItem.VisibilityProperty, bind);
                        Items.Add(item);                                                            //add item (node) to collection
                    }

                    if (panel != null)
                    {
                        // The panel receives the label and control for this setting, built with
                        // the enable flag from the last SettingsInfo.
                        DeviceSettingsItemsCreator.CreateItemOfNode(panel, setAttri, Parent, this.enableSetting, infoDebugWindow);
                    }
                }
            }
        }

        /// <summary>
        /// Clear and free all TreeViewItem and other items, because of memory leak
        /// </summary>
        void ClearSettings()
        {
            // Exceptions are logged rather than rethrown, so UpdateSettings carries on with
            // whatever was cleared.
            try
            {
                //clear items
                foreach (TreeViewItem node in Items)
                {
                    // Each node's first child is expected to be the StackPanel that holds its
                    // controls; other nodes are left until Items.Clear.
                    StackPanel stackpanel = node.Items[0] as StackPanel;
                    if (stackpanel != null)
                    {
                        foreach (UIElement UiElement in stackpanel.Children)
                        {
                            BindingOperations.ClearAllBindings(UiElement);
                            // Controls implementing ICleanControl release their own resources
                            // through Free, after their bindings are removed.
                            if(UiElement is ICleanControl)
                            {
                                (UiElement as ICleanControl).Free();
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
                this.settingsAttributes.Clear();
                
                // Parent is treated as a Grid, and all of its children are removed too.
                if (Parent != null)
                {
                    (Parent as Grid).Children.Clear();
                }
                System.GC.Collect();          //Garbage Collection

                System.GC.WaitForFullGCComplete();
            }
            catch (System.Exception exp)
            {
                logger.SaveOnLogfile(exp.ToString());
                
            }
        }

        /// <summary>
        /// Same walk as DeviceInfoMetadataAnalyser, but each entry also keeps the root, and analog
        /// settings are filtered. ValidTypes come from the root's DeviceInfoAttribute; if the root
        /// has none, no nested property is followed. Entries are appended to settingsAttributes,
        /// which must be cleared beforehand.
        /// </summary>
        public void GetPropertiesofObject(object actualSource, object root)
        {

            System.Type type = root.GetType();
            object[] subucts = type.GetCustomAttributes(true);
            
            DeviceInfoAttribute attribute = null;
            foreach (object att in subucts)
            {
                if (att is DeviceInfoAttribute)
                {
                    attribute = att as DeviceInfoAttribute;
                    break;
                }

            }
            
            foreach (System.Reflection.PropertyInfo property in actualSource.GetType().GetProperties())
            {
                object[] attributes = property.GetCustomAttributes(true);
                ExParamAttribute exparameterAttr = null;
                foreach (object att in attributes)
                {
                    if (att is SettingsAttribute)
                    {
                        SettingsAttribute attr = att as SettingsAttribute;
                        if (property != null)
                        {
                            // For PMAnalog owners, or a Binding named PositonAnalogOutputSlope,
                            // the setting is kept only while its bound property returns non-null.
                            // A missing property or a throwing getter drops the setting silently.
                            if((actualSource is Powermeter.PMAnalog) || attr.Binding.Equals("PositonAnalogOutputSlope"))
                            {
                                PropertyInfo getProperty = actualSource.GetType().GetProperty(attr.Binding);
                                try
                                {
                                    if (getProperty.GetValue(actualSource, null) != null)
                                    {
                                        settingsAttributes.Add(new Tuple<SettingsAttribute, object,object>(attr, actualSource, root));
                                    }
                                }
                                catch { };
                            }
                            else
                                settingsAttributes.Add(new Tuple<SettingsAttribute, object, object>(attr, actualSource, root));
                        }
                    }

                    if (att is ExParamAttribute)
                    {
                        exparameterAttr = (ExParamAttribute)att;
                    }
                }

                //What types can contain a SettingsAttribute
                if (attribute != null && attribute.ValidTypes != null)
                {
                    bool isOfType = false;
                    for (int i = 0; i < attribute.ValidTypes.Length; i++)
                    {
                        // Matching uses exact type equality, so a subtype of a valid type is not
                        // followed.
                        if (property.PropertyType == attribute.ValidTypes[i])
                        {
                            isOfType = true;
                            break;
                        }

                    }
                    if (isOfType)
                    {
                        var val = property.GetValue(actualSource);
                        if (val != null)
                        {
                            // A property without ExParamAttribute is followed; one with it is
                            // followed only if UseForSettingsInfo is true. The same root is passed
                            // down.
                            if (exparameterAttr == null || (exparameterAttr != null && exparameterAttr.UseForSettingsInfo))
                            {
                                GetPropertiesofObject(val, root);         //recursive call
                            }

                        }
                    }
                }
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
            // node. If two nodes share a header, the first one gets the flag.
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
