/*
 * Builds the device-information tree: each input pair holds a SettingsAttribute and a device
 * object, and becomes a caption plus a control inside a titled, expanded section. CreateTree walks
 * the pairs in list order. For each pair it either finds the section whose header matches the
 * localized Node text (GetNode) or creates a new one (CreateNodeAndFirstItem). CreateItemOfNode
 * then appends the pair's controls to that section's single StackPanel. Controls reach the device
 * only through property and method names taken from the attribute, resolved by WPF data binding
 * and by reflection, so those strings must match public members of the device's runtime type.
 * Visibility is chained: a section's tree item follows its panel, and the panel can follow its
 * first child.
 */
using MahApps.Metro.Controls;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.Devices.ViewModels;
using Thorlabs.PMGUI.Devices.Views;
using Thorlabs.PMGUI.SharedResources;
using System.Threading.Tasks;

using Powermeter;
using Thorlabs.PMGUI.SharedResources.Converters;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
    public static class DeviceInfoItemsCreator
    {
        /// <summary>
        /// Control-type keys compared with string.Equals against SettingsAttribute.ControlType, so
        /// a match must be exact and case-sensitive; CreateTree ignores a pair whose ControlType
        /// matches none of these keys.
        /// </summary>
        public static string InfoControl = "Label";
        public static string WarningInfoControl = "WarningLabel";
        public static string CalControl = "CustomCalibration";
        public static string FirmwareControl = "FirmUpdateControl";
        public static string DateControl = "DateUpdateControl";

        /// <summary>
        /// ToggleButtonInfo and ToggleButtonInfoSp both produce a toggle switch. Only
        /// ToggleButtonInfoSp routes the click through the encryption-password path, which invokes
        /// the device method with a password and the new value instead of the value alone.
        /// </summary>
        public static string ToggleButtonInfo = "ToggleButtonInfo";

        public static string ToggleButtonInfoSp = "ToggleButtonInfoSpecial";
        /// <summary>
        /// The shown code adds nothing to an existing section that lacks a leading StackPanel. For
        /// Label, CustomCalibration, FirmUpdateControl, DateUpdateControl and both toggle types, a
        /// pair is skipped when its bound property currently reads null or empty. The check runs
        /// once, at build time, so a value that appears later does not add the row. WarningLabel
        /// pairs are always added. Pairs with any other control type are dropped.
        /// </summary>
        public static void CreateTree(ObservableCollection<TreeViewItem> Items, List<Tuple<SettingsAttribute, object>> settingsAttributes, IRegionManager regionManager, IEventAggregator eventAggregator, IMessenger logger)
        {

            foreach (var tuple in settingsAttributes)
            {

                var node = GetNode(Items, tuple);

                if (node != null)
                {
                    // Sections made by CreateNodeAndFirstItem always hold one StackPanel as item
                    // 0; a matching section without one drops the pair silently.
                    if (node.Items.Count > 0 && node.Items[0] is System.Windows.Controls.StackPanel)
                    {
                        if (tuple.Item1.ControlType.Equals(InfoControl) || tuple.Item1.ControlType.Equals(CalControl) || tuple.Item1.ControlType.Equals(FirmwareControl) || tuple.Item1.ControlType.Equals(DateControl) || tuple.Item1.ControlType.Equals(ToggleButtonInfo) || tuple.Item1.ControlType.Equals(ToggleButtonInfoSp))
                        {
                            // The Binding name must be a public property of the device's runtime
                            // type that returns a string; otherwise the reflection lookup or the
                            // cast throws and tree building stops.
                            if (!String.IsNullOrEmpty((string)tuple.Item2.GetType().GetProperty(tuple.Item1.Binding).GetValue(tuple.Item2)))
                            {
                                CreateItemOfNode(node.Items[0] as System.Windows.Controls.StackPanel, tuple, regionManager, eventAggregator, logger);
                            }
                        }
                        else if (tuple.Item1.ControlType.Equals(WarningInfoControl))
                        {
                            CreateItemOfNode(node.Items[0] as System.Windows.Controls.StackPanel, tuple, regionManager, eventAggregator, logger);
                        }
                    }
                }

                else
                {
                    // The same empty-value filter applies before a section is created. An empty
                    // first attribute therefore creates no empty section, and a later pair with
                    // the same Node and a value can still create it.
                    if (tuple.Item1.ControlType.Equals(InfoControl) || tuple.Item1.ControlType.Equals(CalControl) || tuple.Item1.ControlType.Equals(FirmwareControl) || tuple.Item1.ControlType.Equals(DateControl) || tuple.Item1.ControlType.Equals(ToggleButtonInfo) || tuple.Item1.ControlType.Equals(ToggleButtonInfoSp))
                    {
                        if (!String.IsNullOrEmpty((string)tuple.Item2.GetType().GetProperty(tuple.Item1.Binding).GetValue(tuple.Item2)))
                        {
                            node = CreateNodeAndFirstItem(tuple, regionManager, eventAggregator, logger);
                            Items.Add(node);
                        }
                    }
                    else if (tuple.Item1.ControlType.Equals(WarningInfoControl))
                    {
                        // Warning pairs create their section even when the value is empty; their
                        // own visibility bindings decide what is shown.
                        node = CreateNodeAndFirstItem(tuple, regionManager, eventAggregator, logger);
                        Items.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search of Items for the first tree item whose header text equals the localized
        /// Node name. It returns null when Items is empty or nothing matches. Matching uses
        /// localized text rather than the raw key in Tag, so two Node keys that localize to the
        /// same text share one section.
        /// </summary>
        public static TreeViewItem GetNode(ObservableCollection<TreeViewItem> Items, Tuple<SettingsAttribute, object> settingsAttribute)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var node = Items[i];

                var name = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.Node);

                if (node != null && node.Header.ToString().Equals(name))
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a section whose Tag keeps the raw Node key and whose Header holds the localized
        /// text that GetNode later compares against. The section starts expanded and is made
        /// non-focusable.
        /// </summary>
        public static TreeViewItem CreateNodeAndFirstItem(Tuple<SettingsAttribute, object> settingsAttribute, IRegionManager regionManager, IEventAggregator eventAggregator, IMessenger logger)
        {
            TreeViewItem node = new TreeViewItem() { Tag = settingsAttribute.Item1.Node, Header = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.Node), Focusable = false, VerticalContentAlignment = VerticalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch };

            // The -42 left margin shifts the panel left of where the tree item would otherwise
            // place its child; the bottom margin of 10 spaces one section from the next.
            System.Windows.Controls.StackPanel panelContainer = new System.Windows.Controls.StackPanel() { Focusable = false, Margin = new Thickness(-42, 0, 0, 10) };

            node.Items.Add(panelContainer);

            node.IsExpanded = true;

            // The tree item's Visibility is bound two-way to its panel's Visibility. When the
            // panel collapses, the whole section, header included, disappears with it.
            DependencyProperty property = System.Windows.Controls.StackPanel.VisibilityProperty;

            Binding binding = new Binding("Visibility");

            binding.Source = panelContainer;
            binding.Mode = BindingMode.TwoWay;

            BindingOperations.SetBinding(node, property, binding);

            // The first pair's controls go in here, so a new section never starts empty.
            CreateItemOfNode(panelContainer, settingsAttribute, regionManager, eventAggregator, logger);

            return node;
        }

        /// <summary>
        /// Dispatches on ControlType. Every branch first adds a caption label from MakeLabel, then
        /// the control for that type, so rows always read caption then value. Only the WarningLabel
        /// branch can couple the panel's (and thus the section's) visibility to its caption. It
        /// does so only when it supplies the section's first child. A ControlType matching no
        /// branch adds nothing.
        /// </summary>
        public static void CreateItemOfNode(System.Windows.Controls.StackPanel panelContainer, Tuple<SettingsAttribute, object> settingsAttribute, IRegionManager regionManager, IEventAggregator eventAggregator, IMessenger logger)
        {
            if (settingsAttribute.Item1.ControlType.Equals(WarningInfoControl))
            {
                var label = MakeLabel(settingsAttribute.Item1.Name);

                panelContainer.Children.Add(label);

                // The text box is told to stretch, but MakeLabelInfo has already fixed its Width
                // at 150, so the explicit width still decides its size.
                var textBoxInfo = MakeLabelInfo(settingsAttribute);
                textBoxInfo.HorizontalAlignment = HorizontalAlignment.Stretch;

                // The grid has a single cell, so the text box and the right-aligned warning button
                // overlap, with the button sitting at the grid's right edge.
                Grid grid = new Grid();
                grid.HorizontalAlignment = HorizontalAlignment.Stretch;
                // Add the existing text box to the grid
                grid.Children.Add(textBoxInfo);

                // Create the image
                Image image = new Image();
                image.Width = 24;
                image.Height = 24;

                // BitmapImage needs UriSource set between BeginInit and EndInit; the icon is
                // loaded from the shared resources assembly by pack URI.
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Icons/Warning_24.png");
                bitmap.EndInit();
                image.Source = bitmap;

                // Create the button and add the image to it
                Button button = new Button();
                button.Width = 24;
                button.Height = 24;
                button.Margin = new Thickness(0, 0, 5, 5);
                button.HorizontalAlignment = HorizontalAlignment.Right;
                // Styling is skipped when no WPF Application exists. Otherwise FindResource
                // requires the style key to be defined in the application's resources.
                if (Application.Current != null)
                {
                    button.Style = Application.Current.FindResource("FlatStyleContentHover") as Style;
                }
                button.Content = image;

                grid.Children.Add(button);

                // Create a Popup to show when the button is clicked
                Popup warningPopUp = new Popup();
                // The popup opens above the grid. StaysOpen false makes it close on the next click
                // outside it, which is its only way of closing in this code.
                warningPopUp.PlacementTarget = grid;
                warningPopUp.Placement = PlacementMode.Top;
                warningPopUp.StaysOpen = false;
                warningPopUp.IsOpen = false;

                // Create the label to show in the nifty popup 
                System.Windows.Controls.Label popupLabel = new System.Windows.Controls.Label();
                popupLabel.FontSize = 14;
                popupLabel.Foreground = new SolidColorBrush(Colors.Black);
                popupLabel.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#f2f2f2"));
                popupLabel.Width = 300;

                // Create a TextBlock to hold the wrapped text
                TextBlock textBlock = new TextBlock();
                textBlock.TextWrapping = TextWrapping.Wrap;
                // WarningText is a localization key; the wrapped TextBlock inside a 300-wide label
                // keeps long warnings from running off in one line.
                textBlock.Text = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.WarningText);

                // Add the TextBlock to the label
                popupLabel.Content = textBlock;

                warningPopUp.Child = popupLabel;

                // Add event handler to the button to open the popup
                button.Click += (s, e) =>
                {
                    warningPopUp.IsOpen = true;
                };

                // Create a binding
                Binding bindingVisibility = new Binding(settingsAttribute.Item1.WarningVisible);
                bindingVisibility.Source = settingsAttribute.Item2;
                BoolToVisibilityConverter vis = new BoolToVisibilityConverter();
                vis.FalseValue = Visibility.Collapsed;
                vis.TrueValue = Visibility.Visible;
                bindingVisibility.Converter = vis;

                // Set the binding to the button
                DependencyProperty propertyBindingVisibility = Button.VisibilityProperty;
                BindingOperations.SetBinding(button, propertyBindingVisibility, bindingVisibility);

                // Create a binding
                Binding binding = new Binding(settingsAttribute.Item1.Binding);
                EmptyStringToVisConveter emptyToVisConveter = new EmptyStringToVisConveter();
                binding.Source = settingsAttribute.Item2;
                binding.Converter = emptyToVisConveter;

                // Set the binding to the label
                DependencyProperty property = System.Windows.Controls.Label.VisibilityProperty;
                BindingOperations.SetBinding(label, property, binding);

                // Set the binding to the grid
                DependencyProperty propertyGrid = System.Windows.Controls.Label.VisibilityProperty;
                BindingOperations.SetBinding(grid, propertyGrid, binding);

                // Set the binding to the stackpanel container, which is also the visiblilty coupled to the treeview item
                if (panelContainer.Children.Count == 1)
                {
                    DependencyProperty propertyStackPanel = System.Windows.Controls.Label.VisibilityProperty;
                    Binding bindingStackpanel = new Binding("Visibility");
                    bindingStackpanel.Source = label;
                    bindingStackpanel.Mode = BindingMode.TwoWay;
                    BindingOperations.SetBinding(panelContainer, propertyStackPanel, bindingStackpanel);
                }

                panelContainer.Children.Add(grid);
            }
            else if (settingsAttribute.Item1.ControlType.Equals(InfoControl))
            {
                var label = MakeLabel(settingsAttribute.Item1.Name);

                panelContainer.Children.Add(label);

                var textboxInfo = MakeLabelInfo(settingsAttribute);

                // Name is compared as the raw key, not the localized caption. Only a "Type" row on
                // a PM103 gets the narrower 120-wide box plus an LED blink button beside it.
                if (settingsAttribute.Item1.Name.Equals("Type") && settingsAttribute.Item2 is PM103)
                {
                    textboxInfo.Width = 120;

                    Button btnBlink = new Button();
                    if (Application.Current != null)
                    {
                        Style styleFlatHover = Application.Current.FindResource("FlatStyleContent") as Style;
                        btnBlink.Style = styleFlatHover;
                    }
                    btnBlink.BorderThickness = new Thickness(0);
                    btnBlink.Width = 24;
                    btnBlink.Height = 24;
                    btnBlink.HorizontalAlignment = HorizontalAlignment.Left;
                    btnBlink.VerticalAlignment = VerticalAlignment.Top;
                    btnBlink.VerticalContentAlignment = VerticalAlignment.Center;
                    btnBlink.Margin = new Thickness(5, 1, 0, 0);
                    BitmapImage logo = new BitmapImage();
                    logo.BeginInit();
                    logo.UriSource = new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;Component/Icons/LED.png", UriKind.RelativeOrAbsolute);
                    logo.EndInit();
                    Image img = new Image()
                    {
                        Source = logo,
                        Width = 24,
                        Height = 24,
                    };
                    img.Margin = new Thickness(0, 0, 0, 0);
                    // The tooltip text comes from the "BlinkInfo" localization key.
                    img.ToolTip = LocalizationProvider.GetLocalizedValue("BlinkInfo");
                    btnBlink.Content = img;
                    btnBlink.Click += (s, e) =>
                    {
                        // The blink request with argument 3 is sent only when the device is also a
                        // PMDevice; otherwise the click does nothing.
                        if (settingsAttribute.Item2 is PMDevice)
                        {
                            (settingsAttribute.Item2 as PMDevice).LetLEDBlink(3);
                        }
                    };

                    // A horizontal panel puts the text box and the blink button on one line under
                    // the caption.
                    var panelConatiner2 = new System.Windows.Controls.StackPanel() { Orientation = Orientation.Horizontal };
                    panelConatiner2.Children.Add(textboxInfo);
                    panelConatiner2.Children.Add(btnBlink);

                    panelContainer.Children.Add(panelConatiner2);
                }
                else
                {
                    panelContainer.Children.Add(textboxInfo);
                }
            }
            else if (settingsAttribute.Item1.ControlType.Equals(CalControl))
            {
                var label = MakeLabel(settingsAttribute.Item1.Name);
                panelContainer.Children.Add(label);
                // CalibrationControl receives the device and the Prism services directly. The
                // device property named by Binding feeds the Content of the view's DisplayType
                // element.
                CalibrationControl view = new CalibrationControl(settingsAttribute.Item2, regionManager, eventAggregator, logger);
                view.Margin = new Thickness(0, 0, 0, 3);
                panelContainer.Children.Add(view);

                Binding binding = new Binding(settingsAttribute.Item1.Binding);
                binding.Source = settingsAttribute.Item2;
                BindingOperations.SetBinding(view.DisplayType, ContentControl.ContentProperty, binding);

                // BindingEnable is optional. When set, it names a device property bound two-way to
                // the view's IsEnabled, so the device can enable or disable the calibration
                // control.
                if (!string.IsNullOrEmpty(settingsAttribute.Item1.BindingEnable))
                {
                    Binding bindingEnable = new Binding(settingsAttribute.Item1.BindingEnable);
                    bindingEnable.Source = settingsAttribute.Item2;
                    bindingEnable.Mode = BindingMode.TwoWay;
                    BindingOperations.SetBinding(view, Control.IsEnabledProperty, bindingEnable);
                }

                if (panelContainer.Children.Count == 1)
                {
                    DependencyProperty property = System.Windows.Controls.StackPanel.VisibilityProperty;

                    Binding visibilityBinding = new Binding("Visibility");
                    visibilityBinding.Source = view;
                    visibilityBinding.Mode = BindingMode.TwoWay;
                    BindingOperations.SetBinding(panelContainer, property, visibilityBinding);
                }
            }
            else if (settingsAttribute.Item1.ControlType.Equals(FirmwareControl))
            {
                var label = MakeLabel(settingsAttribute.Item1.Name);
                panelContainer.Children.Add(label);

                // The update control is used only for devices implementing IBaseDevice that report
                // SupportsFirmwareUpdate. It receives the resource name, name, firmware, IP
                // address and DFU port read once at construction. Every other device falls back to
                // the read-only text box.
                if (settingsAttribute.Item2 is IBaseDevice && (settingsAttribute.Item2 as IBaseDevice).SupportsFirmwareUpdate)
                {
                    IBaseDevice device = settingsAttribute.Item2 as IBaseDevice;
                    FirmUpdateControl view = new FirmUpdateControl(device.ResourceName, device.Name, device.Firmware, device.IPAddress, device.DFUPort, eventAggregator);
                    Binding binding = new Binding(settingsAttribute.Item1.Binding) { Source = settingsAttribute.Item2 };
                    // ShowValue tracks the device property named by Binding, so the displayed
                    // firmware text follows the device after construction.
                    BindingOperations.SetBinding(view, FirmUpdateControl.ShowValueProperty, binding);

                    panelContainer.Children.Add(view);
                }
                else
                {
                    var textBoxInfo = MakeLabelInfo(settingsAttribute);
                    panelContainer.Children.Add(textBoxInfo);
                }
            }
            else if (settingsAttribute.Item1.ControlType.Equals(DateControl))
            {
                var label = MakeLabel(settingsAttribute.Item1.Name);
                panelContainer.Children.Add(label);

                // Only PMDevice instances get the date control. Binding feeds ShowValue, the
                // property named by Mask feeds ShowTooltip, and WarningVisible feeds ShowWarning.
                // Other devices get a plain read-only text box.
                if (settingsAttribute.Item2 is PMDevice)
                {
                    DateUpdateControl view = new DateUpdateControl();
                    Binding bindingDate = new Binding(settingsAttribute.Item1.Binding) { Source = settingsAttribute.Item2 };
                    BindingOperations.SetBinding(view, DateUpdateControl.ShowValueProperty, bindingDate);
                    Binding bindingTooltip = new Binding(settingsAttribute.Item1.Mask) { Source = settingsAttribute.Item2 };
                    BindingOperations.SetBinding(view, DateUpdateControl.ShowTooltipProperty, bindingTooltip);
                    Binding bindingWarning = new Binding(settingsAttribute.Item1.WarningVisible) { Source = settingsAttribute.Item2 };
                    BindingOperations.SetBinding(view, DateUpdateControl.ShowWarningProperty, bindingWarning);

                    panelContainer.Children.Add(view);

                    // MethodToCall is resolved by name on each click. When no public method of
                    // that name exists, GetMethod returns null and the click does nothing. A found
                    // method is invoked with no arguments, so it must take no parameters.
                    if (!string.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
                    {
                        view.Click += (s, e) =>
                        {
                            MethodInfo mi = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                            if (mi != null)
                            {
                                // Invoke the method on an instance of the class
                                mi.Invoke(settingsAttribute.Item2, null);
                            }
                        };
                    }
                }
                else
                {
                    var textBoxInfo = MakeLabelInfo(settingsAttribute);
                    panelContainer.Children.Add(textBoxInfo);
                }
            }
            else if (settingsAttribute.Item1.ControlType.Equals(ToggleButtonInfo) || settingsAttribute.Item1.ControlType.Equals(ToggleButtonInfoSp))
            {
                var label = MakeLabel(settingsAttribute.Item1.Name);
                // Tag keeps the raw Name key next to the localized content of the caption.
                label.Tag = settingsAttribute.Item1.Name;
                panelContainer.Children.Add(label);

                // panelButton stays null unless the settings button is built below; at the end it
                // decides whether the switch is added on its own or inside that row.
                StackPanel panelButton = null;
                // Create the toggle switch
                CheckBox toggleSwitch = new CheckBox();
                toggleSwitch.Margin = new Thickness(5, 0, 0, 5);
                toggleSwitch.Width = 100;
                toggleSwitch.Height = 20;
                toggleSwitch.FontSize = 12;
                toggleSwitch.HorizontalAlignment = HorizontalAlignment.Left;
                // The switch is two-state, so a user click leaves IsChecked true or false, which
                // the click handler reads with .Value.
                toggleSwitch.IsThreeState = false;
                if (Application.Current != null)
                {
                    Style toggleStyle = Application.Current.FindResource("ToggleSwitchStyle") as Style;
                    toggleSwitch.Style = toggleStyle;
                }
                
                // The property named by Binding must hold a string that bool.Parse accepts, such
                // as "True" or "false", ignoring case and surrounding spaces. Any failure (missing
                // property, non-string type, unparsable text) lands in the catch. The switch then
                // stays unchecked and unbound, and acts only through MethodToCall.
                try
                {
                    var propertyGetOrSet = settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.Binding);

                    string result = (string)settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.Binding).GetValue(settingsAttribute.Item2);

                    // The initial state is set from the parsed string before binding. The two-way
                    // binding through BoolStringToBoolConveter then converts between the switch's
                    // bool and the device's string property in both directions.
                    toggleSwitch.IsChecked = (bool.Parse(result));

                    BoolStringToBoolConveter converter = new BoolStringToBoolConveter();

                    Binding binding = new Binding(settingsAttribute.Item1.Binding);
                    binding.Source = settingsAttribute.Item2;
                    binding.Mode = BindingMode.TwoWay;
                    binding.Converter = converter;

                    DependencyProperty property = CheckBox.IsCheckedProperty;
                    BindingOperations.SetBinding(toggleSwitch, property, binding);
                }
                catch
                {
                    // no valid value to get, used for commands
                }

                // A click handler is wired only when MethodToCall is set; without it, the switch
                // changes the bound string property alone, if binding succeeded.
                if (!string.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
                {
                    // MethodEnableCheckSettings, when set, adds a gear button beside the switch.
                    // The button opens a password-change dialog, and the method named here is
                    // invoked with the current and new passwords.
                    if (!string.IsNullOrEmpty(settingsAttribute.Item1.MethodEnableCheckSettings))
                    {
                        Button btn = new Button();
                        if (Application.Current != null)
                        {
                            Style styleFlatHover = Application.Current.FindResource("FlatStyleContent") as Style;
                            btn.Style = styleFlatHover;
                        }
                        btn.BorderThickness = new Thickness(0);
                        btn.Width = 32;
                        btn.Height = 32;
                        btn.FontSize = 12;
                        btn.HorizontalAlignment = HorizontalAlignment.Left;
                        btn.VerticalContentAlignment = VerticalAlignment.Center;
                        btn.Margin = new Thickness(0, -5, 0, 0);
                        BitmapImage logo = new BitmapImage();
                        logo.BeginInit();
                        logo.UriSource = new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;Component/Icons/gear.svg.png", UriKind.RelativeOrAbsolute);
                        logo.EndInit();
                        Image img = new Image()
                        {
                            Source = logo
                        };
                        img.Margin = new Thickness(0, 0, 0, 0);
                        img.ToolTip = LocalizationProvider.GetLocalizedValue("ChangeEncryptionPassword");
                        btn.Content = img;

                        panelButton = new System.Windows.Controls.StackPanel() { Orientation = Orientation.Horizontal };
                        panelButton.Children.Add(toggleSwitch);
                        panelButton.Children.Add(btn);

                        btn.Click += (s, e) =>
                        {
                            // The method is looked up on each click; serialNo falls back to empty
                            // when there is no device object, and otherwise comes from the
                            // device's ResourceName via IBaseDevice.
                            MethodInfo mInfo = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodEnableCheckSettings);
                            string serialNo = "";
                            if (settingsAttribute.Item2 != null)
                            {
                                IBaseDevice device = settingsAttribute.Item2 as IBaseDevice;
                                serialNo = device.ResourceName;
                            }
                            // The dialog is preset with the stored PasswordEncryption only for
                            // PM103 and PM5020 devices; other device types start without a preset
                            // password.
                            PasswordSetup pwSetup = new PasswordSetup(serialNo);
                            if (settingsAttribute.Item2 is PM103)
                            {
                                pwSetup.SetPassword((settingsAttribute.Item2 as PM103).PasswordEncryption);
                            }
                            else if (settingsAttribute.Item2 is PM5020)
                            {
                                pwSetup.SetPassword((settingsAttribute.Item2 as PM5020).PasswordEncryption);
                            }

                            // PasswordChangeDone follows the device's EncryptionChangeResult, so
                            // the dialog sees the result the device reports after the change call.
                            DependencyProperty propertyEncrypChange = PasswordSetup.PasswordChangeDoneProperty;
                            Binding bindingEncrypChange = new Binding("EncryptionChangeResult");
                            bindingEncrypChange.Source = settingsAttribute.Item2;
                            BindingOperations.SetBinding(pwSetup, propertyEncrypChange, bindingEncrypChange);
                            // A modal, non-resizable tool window is owned by and centered on the
                            // main window when one exists, and is sized to its content.
                            MetroWindow w = new MetroWindow()
                            {
                                ResizeMode = ResizeMode.NoResize,
                                WindowStyle = WindowStyle.ToolWindow,
                                Owner = Application.Current?.MainWindow,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Title = "Thorlabs Optical Parameter Monitor",
                                Content = pwSetup,
                                BorderBrush = new SolidColorBrush(Colors.Gray),
                                BorderThickness = new Thickness(2),
                                ShowInTaskbar = false,
                                SizeToContent = SizeToContent.WidthAndHeight,
                                Style = Application.Current.FindResource("MyCleanWindowStyle") as Style,
                                TitleCharacterCasing = System.Windows.Controls.CharacterCasing.Normal
                            };

                            // Each OK press resets EncryptionChangeResult to 0 before trying
                            // again, so an earlier result does not carry into the dialog's bound
                            // property. Canceled is set false to record that OK was pressed.
                            pwSetup.OkayButton.Click += (su, eu) =>
                            {
                                if (settingsAttribute.Item2 is PM103)
                                {
                                    (settingsAttribute.Item2 as PM103).EncryptionChangeResult = 0;
                                }
                                else if (settingsAttribute.Item2 is PM5020)
                                {
                                    (settingsAttribute.Item2 as PM5020).EncryptionChangeResult = 0;
                                }
                                pwSetup.Canceled = false;
                                pwSetup.errorBox.Visibility = Visibility.Hidden;
                                pwSetup.GetPasswordFromInput();
                                string pw = pwSetup.Password;
                                string newPw = pwSetup.NewPassword;
                                // Both the current and the new password must be non-empty;
                                // otherwise an error is shown and nothing is sent to the device.
                                if (string.IsNullOrEmpty(pw) || string.IsNullOrEmpty(newPw))
                                {
                                    pwSetup.errorBox.Visibility = Visibility.Visible;
                                    pwSetup.errorMessage.Text = LocalizationProvider.GetLocalizedValue("EnterValidPassword");
                                }
                                else
                                {
                                    // The waiting panel is shown, then the change method is
                                    // invoked synchronously on the UI thread with (current, new).
                                    // The dialog is left open here.
                                    pwSetup.waitingPanel.Visibility = Visibility.Visible;

                                    object[] parameters = new object[] { pw, newPw };
                                    mInfo.Invoke(settingsAttribute.Item2, parameters);
                                }
                            };

                            // ShowDialog blocks until the window closes; Clear runs only
                            // afterwards, on the same dialog instance.
                            w.ShowDialog();
                            pwSetup.Clear();
                        };
                    }
                    toggleSwitch.Click += (s, e) =>
                    {
                        // valueToSet is the switch state after the click, because the checkbox
                        // toggles before raising Click. Example: off to on gives true. When
                        // MethodToCall names no public method, the handler does nothing beyond the
                        // toggle itself.
                        MethodInfo methodInfo = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                        bool valueToSet = toggleSwitch.IsChecked.Value;

                        if (methodInfo != null)
                        {
                            // Invoke the method on an instance of the class
                            if (settingsAttribute.Item1.ControlType.Equals(ToggleButtonInfoSp))
                            {
                                string serialNo = "";
                                if (settingsAttribute.Item2 != null)
                                {
                                    IBaseDevice device = settingsAttribute.Item2 as IBaseDevice;
                                    serialNo = device.ResourceName;
                                }
                                // A resource name beginning with "TCPIP" (case-sensitive) selects
                                // the network path, which prompts for a password; other
                                // connections use the stored PasswordEncryption directly, which
                                // stays empty for types other than PM103 and PM5020.
                                bool isNetwork = serialNo.StartsWith("TCPIP");
                                string encrPW = "";
                                if (settingsAttribute.Item2 is PM103)
                                {
                                    encrPW = (settingsAttribute.Item2 as PM103).PasswordEncryption;
                                }
                                else if (settingsAttribute.Item2 is PM5020)
                                {
                                    encrPW = (settingsAttribute.Item2 as PM5020).PasswordEncryption;
                                }

                                if (isNetwork)
                                {
                                    // The encryption dialog is built with the serial number and
                                    // stored password. Its EncryptionChangeDone follows the
                                    // device's EncryptionChangeResult.
                                    var debinput = new EncryptionSetup(serialNo, encrPW);

                                    DependencyProperty propertyEncrypChange = EncryptionSetup.EncryptionChangeDoneProperty;
                                    Binding bindingEncrypChange = new Binding("EncryptionChangeResult");
                                    bindingEncrypChange.Source = settingsAttribute.Item2;
                                    BindingOperations.SetBinding(debinput, propertyEncrypChange, bindingEncrypChange);
                                    MetroWindow w = new MetroWindow()
                                    {
                                        ResizeMode = ResizeMode.NoResize,
                                        WindowStyle = WindowStyle.ToolWindow,
                                        Owner = Application.Current?.MainWindow,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Title = "Thorlabs Optical Parameter Monitor",
                                        Content = debinput,
                                        BorderBrush = new SolidColorBrush(Colors.Gray),
                                        BorderThickness = new Thickness(2),
                                        ShowInTaskbar = false,
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        Style = Application.Current.FindResource("MyCleanWindowStyle") as Style,
                                        TitleCharacterCasing = System.Windows.Controls.CharacterCasing.Normal
                                    };

                                    // Like the password dialog, OK resets EncryptionChangeResult
                                    // to 0 and marks the dialog not canceled. An empty password
                                    // reverts the switch to its pre-click state: turning it on
                                    // with no password puts it back to off. A non-empty password
                                    // shows the waiting panel and invokes the method with
                                    // (password, newValue).
                                    debinput.OkayButton.Click += (su, eu) =>
                                    {
                                        if (settingsAttribute.Item2 is PM103)
                                        {
                                            (settingsAttribute.Item2 as PM103).EncryptionChangeResult = 0;
                                        }
                                        else if (settingsAttribute.Item2 is PM5020)
                                        {
                                            (settingsAttribute.Item2 as PM5020).EncryptionChangeResult = 0;
                                        }
                                        debinput.Canceled = false;
                                        debinput.errorBox.Visibility = Visibility.Hidden;
                                        debinput.GetPasswordFromInput();
                                        string pw = debinput.Password;
                                        if (string.IsNullOrEmpty(pw))
                                        {
                                            toggleSwitch.IsChecked = !valueToSet;
                                            debinput.errorBox.Visibility = Visibility.Visible;
                                            debinput.errorMessage.Text = LocalizationProvider.GetLocalizedValue("EnterValidPassword");
                                        }
                                        else
                                        {
                                            debinput.waitingPanel.Visibility = Visibility.Visible;

                                            object[] parameters = new object[] { pw, valueToSet };
                                            methodInfo.Invoke(settingsAttribute.Item2, parameters);
                                        }
                                    };

                                    w.ShowDialog();

                                    // If the dialog still reports Canceled once it closes, the
                                    // switch is reverted, so the UI does not claim a state the
                                    // device was never asked to take.
                                    if (debinput.Canceled)
                                    {
                                        toggleSwitch.IsChecked = !valueToSet;
                                    }

                                    debinput.Clear();
                                }
                                else
                                {
                                    // Without a prompt, the stored password and the new value go
                                    // straight to the device method.
                                    object[] parameters2 = new object[] { encrPW, valueToSet };
                                    methodInfo.Invoke(settingsAttribute.Item2, parameters2);

                                    IBaseDevice device = settingsAttribute.Item2 as IBaseDevice;

                                    if (device != null && !device.ResourceName.StartsWith("TCPIP"))
                                    {
                                        // On a thread-pool thread, waits 2500 ms and then
                                        // publishes ConnectedDeviceChangeEncryption. The event
                                        // carries the device's IPAddress and its EnableEncryption
                                        // string, read at that moment, for PM5020 or PM103
                                        // devices; other device types publish nothing.
                                        Task.Run(() =>
                                        {
                                            System.Threading.Thread.Sleep(2500);
                                            if (settingsAttribute.Item2 is PM5020)
                                            {
                                                PM5020 pm5020 = settingsAttribute.Item2 as PM5020;
                                                eventAggregator.GetEvent<ConnectedDeviceChangeEncryption>().Publish(new Tuple<string, string>(pm5020.IPAddress, pm5020.EnableEncryption));
                                            }
                                            else if (settingsAttribute.Item2 is PM103)
                                            {
                                                PM103 pm5020 = settingsAttribute.Item2 as PM103;
                                                eventAggregator.GetEvent<ConnectedDeviceChangeEncryption>().Publish(new Tuple<string, string>(pm5020.IPAddress, pm5020.EnableEncryption));
                                            }
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // Invoke the method on an instance of the class
                                object[] parameters = new object[] { valueToSet };
                                // Plain toggles pass only the new bool, so the target method must
                                // take a single bool parameter.
                                methodInfo.Invoke(settingsAttribute.Item2, parameters);
                            }
                        }
                    };
                }

                // BindingVisibility names a bool device property. BooleanToVisibilityConverter
                // maps true to Visible and false to Collapsed on both the caption and the switch.
                // Each target gets its own Binding, but they share the converter instance.
                if (!string.IsNullOrEmpty(settingsAttribute.Item1.BindingVisibility))
                {
                    // Create a binding
                    var converter = new BooleanToVisibilityConverter();

                    // Create a binding
                    Binding binding = new Binding(settingsAttribute.Item1.BindingVisibility);
                    binding.Source = settingsAttribute.Item2;
                    binding.Converter = converter;

                    binding.Mode = BindingMode.TwoWay;

                    // Set the binding to the label
                    DependencyProperty property = System.Windows.Controls.Label.VisibilityProperty;
                    BindingOperations.SetBinding(label, property, binding);

                    // Create a binding
                    Binding binding2 = new Binding(settingsAttribute.Item1.BindingVisibility);
                    binding2.Source = settingsAttribute.Item2;
                    binding2.Converter = converter;

                    binding2.Mode = BindingMode.TwoWay;

                    // Set the binding to the toggleswitch
                    DependencyProperty property2 = System.Windows.Controls.Label.VisibilityProperty;
                    BindingOperations.SetBinding(toggleSwitch, property2, binding2);
                }

                // When WarningText is set, the switch sits in a horizontal row with a warning icon
                // whose tooltip is the localized WarningText.
                if (!string.IsNullOrEmpty(settingsAttribute.Item1.WarningText))
                {
                    var panelContainerWarning = new System.Windows.Controls.StackPanel() { Orientation = Orientation.Horizontal };
                    panelContainerWarning.Children.Add(toggleSwitch);

                    BitmapImage logo = new BitmapImage();
                    logo.BeginInit();
                    logo.UriSource = new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;Component/Icons/Warning_24.png", UriKind.RelativeOrAbsolute);
                    logo.EndInit();
                    Image img = new Image()
                    {
                        Source = logo,
                        Width = 24,
                    };
                    img.Margin = new Thickness(5, -5, 0, 0);
                    img.ToolTip = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.WarningText);

                    panelContainerWarning.Children.Add(img);

                    panelContainer.Children.Add(panelContainerWarning);
                }
                else
                {
                    // Without a warning, the gear row is used when it was built, otherwise the
                    // bare switch.
                    if (panelButton != null)
                    {
                        panelContainer.Children.Add(panelButton);
                    }
                    else
                    {
                        panelContainer.Children.Add(toggleSwitch);
                    }
                }

                // Replaces the caption's whole margin, so toggle captions gain a 5 top gap and
                // lose MakeLabel's -3 bottom offset.
                label.Margin = new Thickness(0, 5, 0, 0);
            }
        }

        /// <summary>
        /// The argument is a localization key and becomes the caption text. The -3 bottom margin
        /// pulls the control that follows closer to its caption.
        /// </summary>
        public static System.Windows.Controls.Label MakeLabel(string content)
        {
            System.Windows.Controls.Label label = new System.Windows.Controls.Label();

            label.Content = LocalizationProvider.GetLocalizedValue(content);

            // Create a new Thickness with the desired margin
            label.Margin = new System.Windows.Thickness(0, 0, 0, -3);

            return label;
        }

        /// <summary>
        /// Shows the device property named by Binding in a read-only TextBox, so the value can be
        /// selected and copied but not typed over. The binding is two-way on that property. Width
        /// is fixed at 150 and left-aligned; callers may narrow it (120 for the PM103 Type row)
        /// before adding it.
        /// </summary>
        public static TextBox MakeLabelInfo(Tuple<SettingsAttribute, object> settingsAttribute)
        {
            // Create a new instance of the TextBox class
            TextBox labelInfo = new TextBox();
            labelInfo.IsReadOnly = true;
            labelInfo.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#f2f2f2"));

            // Create a binding
            Binding binding = new Binding(settingsAttribute.Item1.Binding);
            binding.Source = settingsAttribute.Item2;

            binding.Mode = BindingMode.TwoWay;

            // Set the binding to the text box
            DependencyProperty property = TextBox.TextProperty;
            BindingOperations.SetBinding(labelInfo, property, binding);

            labelInfo.Width = 150;

            labelInfo.HorizontalAlignment = HorizontalAlignment.Left;

            labelInfo.Margin = new System.Windows.Thickness(5, 0, 0, 5);

            return labelInfo;
        }
    }
}
