/*
 * Helpers that place settings controls into the settings tree. GetNode looks up an existing
 * top-level TreeViewItem whose Tag matches a SettingsAttribute's Node, so the caller can group all
 * settings of one node under a single item. CreateItemOfNode adds a label for the setting to the
 * node's StackPanel, then picks the control builder from SettingsControlsCreator by the exact
 * ControlType string. The tuple's second item is the object whose property the setting is bound
 * to.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Thorlabs.PMGUI.BaseDevice;


namespace Thorlabs.PMGUI.Devices.ViewModels
{
    /// <summary>
    /// Class for Creation of Device-Setting items
    /// </summary>
    public static class DeviceSettingsItemsCreator
    {
        /// <summary>
        /// Get existing node of settingsAttribute
        /// </summary>
        /// <param name="Items">treeview collection</param>
        /// <param name="settingsAttribute">found setting attribute</param>
        public static TreeViewItem GetNode(ObservableCollection<TreeViewItem> Items, Tuple<SettingsAttribute, object, object> settingsAttribute)
        {
            // A linear scan that returns the first node whose Tag text equals the Node name. Null
            // items are skipped, and an empty Tag or empty Node never matches, so such settings
            // always give null.
            for (int i = 0; i < Items.Count; i++)
            {
                TreeViewItem item = Items[i];
                if (item != null)
                {
                    string TagName = item.Tag.ToString();
                    if (!string.IsNullOrEmpty(TagName) && !string.IsNullOrEmpty(settingsAttribute.Item1.Node))
                    {
                        if (TagName.Equals(settingsAttribute.Item1.Node))       //If node exists
                        {
                            return item;
                        }
                    }

                }
            }
            // Null tells the caller to create a new node.
            return null;
        }


        /// <summary>
        /// Creates item in node
        /// </summary>
        /// <param name="panelContainer">panel with Ui elements</param>
        /// <param name="settingsAttribute">found settingsAttribute</param>
        public static void CreateItemOfNode(StackPanel panelContainer, Tuple<SettingsAttribute, object, object> settingsAttribute, UIElement Parent, bool enableSetting, MetroWindow debugWindo = null)
        {
            //Create Label of setting item
            Label labelOfSetting = DeviceInfoItemsCreator.MakeLabel(settingsAttribute.Item1.Name);
            labelOfSetting.Tag = settingsAttribute.Item1.Name;
            // The label goes into the panel before its control. A ControlType that matches no
            // branch below leaves only this label.
            panelContainer.Children.Add(labelOfSetting);
            //create ComboBox
            if (settingsAttribute.Item1.ControlType.Equals("ComboBox"))
            {
                SettingsControlsCreator.CreateComboBox(settingsAttribute, panelContainer, enableSetting, labelOfSetting, false);
            }
            //create ComboBox message
            else if (settingsAttribute.Item1.ControlType.Equals("ComboBoxMessage"))
            {
                // The final flag is the only difference between the ComboBox and ComboBoxMessage
                // branches.
                SettingsControlsCreator.CreateComboBox(settingsAttribute, panelContainer, enableSetting, labelOfSetting, true);
            }
            //create NumericInput
            else if (settingsAttribute.Item1.ControlType.Equals("NumericInput"))
            {
                SettingsControlsCreator.CreateNumericInput(settingsAttribute, panelContainer, labelOfSetting, enableSetting);
            }

            //create ZeroAdjustControl
            else if (settingsAttribute.Item1.ControlType.Equals("ZeroAdjustControl"))
            {
                //if there is a ZeroAdjustInformation property
                if (!string.IsNullOrEmpty((string)settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.Binding).GetValue(settingsAttribute.Item2)))
                {
                    // Reached only when the property named by Binding on the owning object holds a
                    // non-empty string; the value is cast to string, so that property must be a
                    // string. Otherwise the label just added is removed and the setting shows
                    // nothing.
                    SettingsControlsCreator.CreateZeroAdjustControl(settingsAttribute, panelContainer, enableSetting);
                }
                else
                {
                    //remove Node
                    panelContainer.Children.Remove(labelOfSetting);
                }

            }
            //create ResetSettings control
            else if(settingsAttribute.Item1.ControlType.Equals("ResetSettingsControl"))
            {
                SettingsControlsCreator.CreateResetSettingsControl(settingsAttribute, panelContainer, enableSetting);
            }
            //create Control with toggleOnOff and Label
            else if (settingsAttribute.Item1.ControlType.Equals("ToggleButtonOnOff"))
            {
                SettingsControlsCreator.CreateToggleButtonOnOff(settingsAttribute, panelContainer, labelOfSetting, enableSetting);
                // The three toggle variants push their label down with a top margin; the other
                // control types keep the label's default margin.
                labelOfSetting.Margin = new Thickness(0, 5, 0, 0);
            }
            //create Control with toggleOnOff Debug and Label
            else if (settingsAttribute.Item1.ControlType.Equals("ToggleButtonOnOffDebug"))
            {
                // Only this branch receives the debug window, which defaults to null when the
                // caller passes none.
                SettingsControlsCreator.CreateToggleButtonOnOffDebug(settingsAttribute, panelContainer, labelOfSetting, debugWindo, enableSetting);
                labelOfSetting.Margin = new Thickness(0, 5, 0, 0);
            }
            //create Control with toggleOnOff special and Label
            else if (settingsAttribute.Item1.ControlType.Equals("ToggleButtonSpecial"))
            {
                SettingsControlsCreator.CreateToggleButtonSpecial(settingsAttribute, panelContainer, labelOfSetting, enableSetting);
                labelOfSetting.Margin = new Thickness(0, 5, 0, 0);
            }
            //create Control special
            else if (settingsAttribute.Item1.ControlType.Equals("SpecialControl"))
            {
                // SpecialControl and AnalogRespControl are the only builders given Parent.
                // SpecialControl, unlike AnalogRespControl, gets no label reference.
                SettingsControlsCreator.CreateSpecialControl(settingsAttribute, panelContainer, enableSetting,Parent);
            }
            //create Control analog response
            else if (settingsAttribute.Item1.ControlType.Equals("AnalogRespControl"))
            {
                SettingsControlsCreator.CreateAnalogRespControl(settingsAttribute, panelContainer, labelOfSetting, enableSetting, Parent);
            }
            //create Control TextBox
            else if (settingsAttribute.Item1.ControlType.Equals("TextBox"))
            {
                // The TextBox and InfoTextBox builders also receive no label reference, but the
                // label added above still stays in the panel.
                SettingsControlsCreator.CreateTextBox(settingsAttribute, panelContainer, enableSetting);
            }
            //create InfoTextBox
            else if (settingsAttribute.Item1.ControlType.Equals("InfoTextBox"))
            {
                SettingsControlsCreator.CreateInfoTextBox(settingsAttribute, panelContainer, enableSetting);
            }
            //create Button
            else if (settingsAttribute.Item1.ControlType.Equals("Button"))
            {
                SettingsControlsCreator.CreateButton(settingsAttribute, panelContainer, labelOfSetting, enableSetting);
            }
            //create Control with two button states and Label
            else if (settingsAttribute.Item1.ControlType.Equals("TwoButtonState"))
            {
                SettingsControlsCreator.CreateTwoButtonState(settingsAttribute, panelContainer, labelOfSetting, enableSetting);
            }
            //create Control with three button states and Label
            else if (settingsAttribute.Item1.ControlType.Equals("ThreeButtonState"))
            {
                SettingsControlsCreator.CreateThreeButtonState(settingsAttribute, panelContainer, labelOfSetting, enableSetting);
            }
        }
    }
}
