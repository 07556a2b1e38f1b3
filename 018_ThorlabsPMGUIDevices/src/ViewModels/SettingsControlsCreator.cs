/*
 * Builds WPF setting controls at run time from a SettingsAttribute description and appends each
 * one to the end of a caller's StackPanel. Every Create method takes a tuple: the attribute, whose
 * string members name properties and methods; the object those names are resolved against for
 * bindings and reflective calls; and a device object that only the zero-adjust builder tests by
 * type. Data bindings keep each control in step with the second object, and user actions such as a
 * closed dropdown, a click or a focus loss invoke its MethodToCall. Where EnableDisabling is set
 * and enableSetting is false, most builders disable the control and show the localized
 * LoggingIsRunning tooltip.
 */
namespace Thorlabs.PMGUI.Devices.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Input;

    using MahApps.Metro.Controls;
    using Infragistics.Controls.Editors;

    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.PMGUI.SharedResources;
    using Thorlabs.PMGUI.SharedResources.Converters;
    using Thorlabs.PMGUI.Devices.Views;

    using Powermeter;
    using SinglePhotonCounter;
    using WavelengthMeter;

    /// <summary>
    /// Has no fields, so all state of a built control lives in the control itself and in its event
    /// closures. Those closures capture the tuple and look up MethodToCall by name each time an
    /// event fires, so a method that is missing on the second tuple item is only noticed when the
    /// user acts.
    /// </summary>
    public static class SettingsControlsCreator
    {
        /// <summary>
        /// Binds the combo box's items to the Source property and its selection to the Binding
        /// property of the second tuple item. With withMessage false, both bindings are OneWay and,
        /// for known list element types, converters turn the items and the selection into display
        /// strings; the closing handler maps a chosen string back to the raw list entry by index.
        /// With withMessage true, no converters are set and the handler may ask the user to confirm
        /// before calling MethodToCall.
        /// </summary>
        public static void CreateComboBox(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, bool enableSetting, Label name, bool withMessage = false)
        {
            var superCombobox = new SuperComboBox();
            superCombobox.Margin = new Thickness(5, 0, 0, 5);
            superCombobox.Combo.Width = 150;
            superCombobox.Combo.HorizontalAlignment = HorizontalAlignment.Left;

            // Without a DisplayPath the combo box shows the items' default string form.
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.DisplayPath))
            {
                superCombobox.Combo.DisplayMemberPath = settingsAttribute.Item1.DisplayPath;
            }

            // Reads Source once by reflection; the list is captured and reused both for the
            // converter choice below and for the index lookup in the dropdown handler. If no
            // public property has that name, GetProperty returns null and the call throws before
            // any control is built or added.
            var source = ((PropertyInfo)settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.Source)).GetValue(settingsAttribute.Item2, null);

            //SelectedValue
            var bindingSelectedValue = new Binding(settingsAttribute.Item1.Binding);
            // An explicit Source makes the path resolve against the second tuple item rather than
            // any inherited DataContext.
            bindingSelectedValue.Source = settingsAttribute.Item2;

            if (!withMessage)
            {
                // set binding mode to oneway if withMessage is false
                // (for withMessage equals true, the setter will handle the update, but it also should handle the failed attempt) 
                bindingSelectedValue.Mode = BindingMode.OneWay;

                // add the possibility to convert Bandwidth, Filter and Attenuation
                if (source is List<string>)
                {
                    // The tests are not chained with else, but each checks a distinct closed list
                    // type, so at most one converter is chosen; a list of any other type, such as
                    // one of KeyDouble items, gets no converter and is shown as it stands.
                    bindingSelectedValue.Converter = new StringTranslator();
                }
                if (source is List<BeamShape>)
                {
                    bindingSelectedValue.Converter = new BeamShapeTranslator();
                }
                if (source is List<BeamType>)
                {
                    bindingSelectedValue.Converter = new BeamTypeTranslator();
                }
                if (source is List<Bandwidth>)
                {
                    bindingSelectedValue.Converter = new BandwidthTranslator();
                }

                // These three list types share the selected-value converter used for Bandwidth,
                // while their item lists each get a converter of their own further down.
                if (source is List<TriggerSourceType>)
                {
                    bindingSelectedValue.Converter = new BandwidthTranslator();
                }
                if (source is List<TriggerType>)
                {
                    bindingSelectedValue.Converter = new BandwidthTranslator();
                }
                if (source is List<SignalShapeType>)
                {
                    bindingSelectedValue.Converter = new BandwidthTranslator();
                }
                if (source is List<SPCNTMeasurementMode>) 
                {
                    bindingSelectedValue.Converter = new SPCNTModeTranslator();
                }
                if (source is List<SPCNTMeasurementValue>)
                {
                    bindingSelectedValue.Converter = new SPCNTValueTranslator();
                }
                if (source is List<WavelengthMeterMeasurementType>)
                {
                    bindingSelectedValue.Converter = new WavelengthMeterTypeTranslator();
                }
                if (source is List<WavelengthMeterMeasurementMode>)
                {
                    bindingSelectedValue.Converter = new WavelengthMeterMeasurementModeTranslator();
                }
                if (source is List<WavelengthMeterReferenceSource>)
                {
                    bindingSelectedValue.Converter = new WavelengthMeterReferenceSourceTranslator();
                }
            }
            // The selection binding is attached before the items binding; both use the same second
            // tuple item as source.
            BindingOperations.SetBinding(superCombobox.Combo, Selector.SelectedValueProperty, bindingSelectedValue);


            //ItemsSource
            var bindingItemsSource = new Binding(settingsAttribute.Item1.Source);
            bindingItemsSource.Source = settingsAttribute.Item2;

            // The dropdown handler casts ItemsSource to List<string> for every typed branch, so
            // each List converter chosen here must yield a List<string> of the same length and
            // order as Source; otherwise the cast throws or the index lookup picks the wrong
            // entry.
            if (!withMessage)
            {
                // add the possibility to convert Bandwidth, Filter and Attenuation
                if (source is List<string>)
                {
                    bindingItemsSource.Converter = new ListTranslator();
                }
                if (source is List<BeamShape>)
                {
                    bindingItemsSource.Converter = new ListBeamShapeTranslator();
                }
                if (source is List<BeamType>)
                {
                    bindingItemsSource.Converter = new ListBeamTypeTranslator();
                }
                if (source is List<Bandwidth>)
                {
                    bindingItemsSource.Converter = new ListBandwidthTranslator();
                }


                if (source is List<TriggerSourceType>)
                {
                    bindingItemsSource.Converter = new ListTrigegrSourceTranslator();
                }
                if (source is List<TriggerType>)
                {
                    bindingItemsSource.Converter = new ListTriggerTypeTranslator();
                }
                if (source is List<SignalShapeType>)
                {
                    bindingItemsSource.Converter = new ListSignalShapeTranslator();
                }
                if (source is List<SPCNTMeasurementMode>)
                {
                    bindingItemsSource.Converter = new ListSPCNTModeTranslator();
                }
                if (source is List<SPCNTMeasurementValue>)
                {
                    bindingItemsSource.Converter = new ListSPCNTValueTranslator();
                }
                if (source is List<WavelengthMeterMeasurementType>)
                {
                    bindingItemsSource.Converter = new ListWavelengthMeterTypeTranslator();
                }
                if (source is List<WavelengthMeterMeasurementMode>)
                {
                    bindingItemsSource.Converter = new ListWavelengthMeterMeasurementModeTranslator();
                }
                if (source is List<WavelengthMeterReferenceSource>)
                {
                    bindingItemsSource.Converter = new ListWavelengthMeterReferenceSourceTranslator();
                }

                // OneWay keeps the translated display list from ever being written back into the
                // device list.
                bindingItemsSource.Mode = BindingMode.OneWay;
            }
            BindingOperations.SetBinding(superCombobox.Combo, ItemsControl.ItemsSourceProperty, bindingItemsSource);

            // Always trigger method on combobox dropdown - otherwise if the same selection is done, no method calling will be triggered
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                // A handler is added only when MethodToCall is set. It first runs the optional
                // confirmation in message mode, then resolves MethodToCall and passes it a value
                // that depends on the type of Source.
                superCombobox.Combo.DropDownClosed += (s, e) =>
                {
                    if (withMessage) 
                    {
                        // Confirmation applies only when the selection is a KeyDouble and OldValue
                        // names a property. The old value is read at event time; when it is empty
                        // the check is skipped and MethodToCall runs as usual. The cast to String
                        // throws if that property holds a non-string value.
                        if (superCombobox.Combo.SelectedValue != null && superCombobox.Combo.SelectedValue is KeyDouble 
                            && !String.IsNullOrEmpty(settingsAttribute.Item1.OldValue))
                        {
                            String oldValue = (String)(((PropertyInfo)settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.OldValue)).GetValue(settingsAttribute.Item2));
                            // A different key shows an OK/Cancel warning owned by the main window.
                            // OK falls through to MethodToCall; Cancel calls the parameterless
                            // CalledMethodOnCancel instead and returns, so MethodToCall is not
                            // invoked.
                            if ((!String.IsNullOrEmpty(oldValue) && !((superCombobox.Combo.SelectedValue as KeyDouble).Key.Equals(oldValue))))
                            {
                                String messageBoxText = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.MessageBoxText);
                                if (System.Windows.MessageBox.Show(Application.Current.MainWindow, messageBoxText, "Optical Parameter Monitor", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                                {
                                    MethodInfo cancelMethod = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.CalledMethodOnCancel);
                                    object[] cancelParameters = new object[] { };
                                    cancelMethod.Invoke(settingsAttribute.Item2, cancelParameters);
                                    return;
                                }
                            }
                            else if (!String.IsNullOrEmpty(oldValue) && ((superCombobox.Combo.SelectedValue as KeyDouble).Key.Equals(oldValue)))
                            {
                                return;
                            }
                        }
                    }
                    // A null method or a null selection makes the handler do nothing, with no
                    // error shown.
                    var method = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                    var selectedValue = superCombobox.Combo.SelectedValue;
                    if (selectedValue != null && method != null)
                    {
                        //the value where value should be inserted
                        if (source is List<string>)
                        {
                            string correctValue = selectedValue as string;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<string>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }
                        else if (source is List<BeamShape>)
                        {
                            // Enum lists use the same index lookup, but the start value is a fixed
                            // enum member, which is passed unchanged if no shown string matches.
                            // Example: ItemsSource holds two translated names and the user picks
                            // the second, so the method receives Source[1].
                            var correctValue = BeamShape.Circular;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<BeamShape>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }
                        else if (source is List<BeamType>)
                        {
                            // Same lookup for BeamType; with no match the method receives FlatTop.
                            var correctValue = BeamType.FlatTop;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<BeamType>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }
                        else if (source is List<Bandwidth>)
                        {
                            // Same lookup for Bandwidth; with no match the method receives high.
                            var correctValue = Bandwidth.high;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<Bandwidth>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }


                        else if (source is List<TriggerSourceType>)
                        {
                            // Same lookup for trigger sources; with no match the method receives
                            // External.
                            var correctValue = TriggerSourceType.External;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<TriggerSourceType>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }
                        else if (source is List<TriggerType>)
                        {
                            // Same lookup for trigger types; with no match the method receives
                            // Normal.
                            var correctValue = TriggerType.Normal;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<TriggerType>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }
                        else if (source is List<SignalShapeType>)
                        {
                            // Same lookup for signal shapes; with no match the method receives
                            // Sine.
                            var correctValue = SignalShapeType.Sine;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<SignalShapeType>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }


                        else if (source is List<SPCNTMeasurementMode>)
                        {
                            // Same lookup for SPCNT measurement modes; with no match the method
                            // receives InternalBinning.
                            var correctValue = SPCNTMeasurementMode.InternalBinning;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<SPCNTMeasurementMode>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }


                        else if (source is List<SPCNTMeasurementValue>)
                        {
                            // Same lookup for SPCNT measurement values; with no match the method
                            // receives Counts.
                            var correctValue = SPCNTMeasurementValue.Counts;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<SPCNTMeasurementValue>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }


                        else if (source is List<WavelengthMeterMeasurementType>)
                        {
                            // Same lookup for wavelength meter measurement types; with no match
                            // the method receives WavelengthVacuum.
                            var correctValue = WavelengthMeterMeasurementType.WavelengthVacuum;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<WavelengthMeterMeasurementType>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }
                        else if (source is List<WavelengthMeterMeasurementMode>)
                        {
                            // Same lookup for wavelength meter modes; with no match the method
                            // receives Normal.
                            var correctValue = WavelengthMeterMeasurementMode.Normal;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<WavelengthMeterMeasurementMode>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }
                        else if (source is List<WavelengthMeterReferenceSource>)
                        {
                            // Same lookup for reference sources; with no match the method receives
                            // Internal.
                            var correctValue = WavelengthMeterReferenceSource.Internal;
                            for (int i = 0; i < ((List<string>)superCombobox.Combo.ItemsSource).Count; i++)
                            {
                                if (((List<string>)superCombobox.Combo.ItemsSource)[i].Equals(selectedValue))
                                {
                                    correctValue = (source as List<WavelengthMeterReferenceSource>)[i];
                                }
                            }
                            object[] parameters = new object[] { correctValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }

                            // Normal cases - take SelectedValue as it is
                            else
                        {
                            // Lists of any other element type, such as KeyDouble items, pass the
                            // selection object itself. In message mode no converter is set, so
                            // ItemsSource is the raw Source list and the typed branches above,
                            // which cast it to List<string>, fit it only when Source is a
                            // List<string>.
                            object[] parameters = new object[] { selectedValue };
                            method.Invoke(settingsAttribute.Item2, parameters);
                        }
                    }
                };
            }

            // This tooltip is replaced by the LoggingIsRunning text below when the control starts
            // disabled.
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.ToolTip))
            {
                superCombobox.ToolTip = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToolTip);
            }

            // Sets a local IsEnabled value; if BindingEnable is also given, the binding set below
            // replaces this local value while the LoggingIsRunning tooltip stays.
            if (settingsAttribute.Item1.EnableDisabling)
            {
                superCombobox.IsEnabled = enableSetting;
                if (!enableSetting)
                {
                    ToolTipService.SetShowOnDisabled(superCombobox, true);
                    superCombobox.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
            }

            //Binding for Enabling
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingEnable))
            {
                var bindingEnable = new Binding(settingsAttribute.Item1.BindingEnable);
                bindingEnable.Source = settingsAttribute.Item2;
                // The IsEnabled binding is attached to the SuperComboBox as a whole, not to the
                // inner Combo.
                bindingEnable.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(superCombobox, UIElement.IsEnabledProperty, bindingEnable);
            }

            // Binding in Updates 
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.IsUpdated))
            {
                var bindingIsUpdated = new Binding(settingsAttribute.Item1.IsUpdated);
                bindingIsUpdated.Source = settingsAttribute.Item2;
                bindingIsUpdated.Mode = BindingMode.OneWay;

                // IsUpdated drives the control's own IsUpdated property one way; how the control
                // shows it is defined in SuperComboBox.
                BindingOperations.SetBinding(superCombobox, SuperComboBox.IsUpdatedProperty, bindingIsUpdated);
            }

            //Binding for Visibility
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingVisibility))
            {
                // One binding object serves both the name label and the combo box, so both
                // collapse together: true gives Visible and false gives Collapsed.
                var boolToVisConverter = new BooleanToVisibilityConverter();

                var bindingVisibility = new Binding(settingsAttribute.Item1.BindingVisibility);
                bindingVisibility.Source = settingsAttribute.Item2;
                bindingVisibility.Converter = boolToVisConverter;
                bindingVisibility.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(name, UIElement.VisibilityProperty, bindingVisibility);
                BindingOperations.SetBinding(superCombobox, UIElement.VisibilityProperty, bindingVisibility);
            }

            // Controls stack in call order, so the caller's order of Create calls fixes the
            // layout.
            PanelContainer.Children.Add(superCombobox);
        }


        /// <summary>
        /// Builds a numeric input for a property whose value object has Value, IsUsed, LowerBound
        /// and UpperBound members. Example: Binding "Gain" gives the paths Gain.Value for the
        /// number, Gain.IsUsed for visibility, and Gain.LowerBound and Gain.UpperBound for the
        /// allowed range. The value is bound TwoWay, and if MethodToCall is set it is also called
        /// with the value on every focus loss.
        /// </summary>
        public static void CreateNumericInput(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, Label name, bool enableSetting)
        {
            String valueBinding = settingsAttribute.Item1.Binding;
            // The variable named isUsedBinding holds the .Value path and is used for the value
            // binding; isVisibleBinding holds the .IsUsed path and drives visibility.
            String isUsedBinding = valueBinding + ".Value";
            String isVisibleBinding = valueBinding + ".IsUsed";

            String upperBoundBinding = valueBinding + ".UpperBound";
            String lowerBoundBinding = valueBinding + ".LowerBound";

            var numericInput = new UXamNumericInput();

            // Styling is skipped when no WPF Application exists; with one, FindResource throws if
            // the style key is missing. LoadContent builds the template's visual tree and discards
            // the result.
            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("XamMaskedInputStyle2") as Style;
                numericInput.Style = style;
                numericInput.UpdateLayout();

                numericInput.Template.LoadContent();
            }

            numericInput.Margin = new Thickness(5, 0, 0, 5);
            numericInput.FontSize = 12;

            // Entries outside the bound range show the editor's error message instead of being
            // taken silently.
            numericInput.InvalidValueBehavior = InvalidValueBehavior.DisplayErrorMessage;
            numericInput.PromptChar = '\0';

            // The bounds are bound to the constraint rather than set once, so a range change on
            // the device object reaches the input while it is shown.
            var constraint = new ValueConstraint();

            var bindingLowerBound = new Binding(lowerBoundBinding);
            bindingLowerBound.Source = settingsAttribute.Item2;
            bindingLowerBound.Mode = BindingMode.TwoWay;

            BindingOperations.SetBinding(constraint, ValueConstraint.MinInclusiveProperty, bindingLowerBound);

            var bindingUpperBound = new Binding(upperBoundBinding);
            bindingUpperBound.Source = settingsAttribute.Item2;
            bindingUpperBound.Mode = BindingMode.TwoWay;

            BindingOperations.SetBinding(constraint, ValueConstraint.MaxInclusiveProperty, bindingUpperBound);

            numericInput.ValueConstraint = constraint;

            numericInput.SpinButtonDisplayMode = SpinButtonDisplayMode.Always;
            // This default step of 0.1 holds only when no Mask is given; every Mask value below
            // replaces it.
            numericInput.SpinIncrement = 0.1;


            //Adjust Special Values
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.ToolTip))
            {
                numericInput.ToolTip = (LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToolTip));
            }

            //Binding for Mask
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.Mask))
            {
                //the value where value should be inserted
                if (!settingsAttribute.Item1.Mask.Equals("MIN"))
                {
                    numericInput.Mask = settingsAttribute.Item1.Mask;
                    if (!numericInput.Mask.Contains("."))
                    {
                        numericInput.SpinIncrement = 1D;
                    }
                    else
                    {
                        numericInput.SpinIncrement = 1D;
                    }
                }
                else
                {
                    Binding bindingMin = new Binding(lowerBoundBinding);
                    bindingMin.Source = settingsAttribute.Item2;
                    bindingMin.Mode = BindingMode.TwoWay;

                    BindingOperations.SetBinding(numericInput, XamMaskedInput.SpinIncrementProperty, bindingMin);
                }
            }

            // Binding for Format, ValueType (PropertyType) and Binding for Value(Getter/Setter need to be the same Type)
            // the order is important because the Binding evaluation depends on the news valus given by Format, ValueType(PropertyType)
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.Format))
            {
                // Format and ValueType are set before the value binding is attached below, as the
                // existing note on order requires.
                numericInput.Format = settingsAttribute.Item1.Format;
            }


            // PropertyType should be the CLR type of the Value member, so the TwoWay binding
            // writes back a value the property accepts.
            numericInput.ValueType = settingsAttribute.Item1.PropertyType;

            numericInput.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f2f2f2"));
            numericInput.Width = 150;
            numericInput.Height = 25;
            numericInput.HorizontalAlignment = HorizontalAlignment.Left;



            //value
            var bindingValue = new Binding(isUsedBinding);
            bindingValue.Source = settingsAttribute.Item2;
            bindingValue.Mode = BindingMode.TwoWay;

            BindingOperations.SetBinding(numericInput, ValueInput.ValueProperty, bindingValue);


            //Binding for Visibility
            var boolToVisConverter = new BooleanToVisibilityConverter();

            // The visibility binding is created twice, once for the label here and once for the
            // input further down; the second is a new Binding object sharing the same converter
            // instance.
            var bindingVisibility = new Binding(isVisibleBinding);
            bindingVisibility.Source = settingsAttribute.Item2;
            bindingVisibility.Converter = boolToVisConverter;
            bindingVisibility.Mode = BindingMode.TwoWay;

            BindingOperations.SetBinding(name, UIElement.VisibilityProperty, bindingVisibility);


            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                // Fires on every focus loss, even when the value is unchanged, so MethodToCall
                // must tolerate repeated calls with the same value. A null value or an unknown
                // method name skips the call.
                numericInput.LostFocus += (s, e) =>
                {
                    var method = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                    object[] parameters;

                    //set new value
                    //the value where value should be inserted
                    var insertValue = ((ValueInput)numericInput).Value;
                    if (insertValue != null && method != null)
                    {
                        parameters = new object[] { insertValue };
                        method.Invoke(settingsAttribute.Item2, parameters);
                    }
                };
            }

            // Enter or Tab clears keyboard focus from the input, which raises LostFocus and so the
            // MethodToCall handler above.
            numericInput.KeyUp += new KeyEventHandler((s, e) =>
            {
                if (e.Key == Key.Enter || e.Key == Key.Tab)
                {
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(PanelContainer), null);
                    Keyboard.ClearFocus();
                }
            });


            // Tooltip order matters: the attribute ToolTip is set first, LoggingIsRunning replaces
            // it when disabled, and a WarningText set below replaces either.
            if (settingsAttribute.Item1.EnableDisabling)
            {
                numericInput.IsEnabled = enableSetting;
                if (!enableSetting)
                {
                    ToolTipService.SetShowOnDisabled(numericInput, true);
                    numericInput.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
            }

            // Binding in Updates 
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.IsUpdated))
            {
                var bindingIsUpdated = new Binding(settingsAttribute.Item1.IsUpdated);
                bindingIsUpdated.Source = settingsAttribute.Item2;
                bindingIsUpdated.Mode = BindingMode.OneWay;

                // Drives the input's own IsUpdated property one way from the named property of the
                // second tuple item.
                BindingOperations.SetBinding(numericInput, UXamNumericInput.IsUpdatedProperty, bindingIsUpdated);
            }

            //Appears if Warningtext is settign/specified
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.WarningText))
            {
                numericInput.ToolTip = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.WarningText);
            }

            //Binding for Visibility
            bindingVisibility = new Binding(isVisibleBinding);
            bindingVisibility.Source = settingsAttribute.Item2;
            bindingVisibility.Converter = boolToVisConverter;
            bindingVisibility.Mode = BindingMode.TwoWay;

            // Binds the input's visibility to IsUsed, so the label and input collapse together.
            BindingOperations.SetBinding(numericInput, UIElement.VisibilityProperty, bindingVisibility);



            PanelContainer.Children.Add(numericInput);
        }


        /// <summary>
        /// Builds a zero-adjust control whose shown value is bound TwoWay to Binding, whose button
        /// calls the parameterless MethodToCall, and whose reset button is shown and wired only for
        /// some device types in the third tuple item.
        /// </summary>
        public static void CreateZeroAdjustControl(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, bool enableSetting)
        {
            var zeroAdjust = new ZeroAdjustControl();

            zeroAdjust.Background = new SolidColorBrush(Colors.Transparent);
            zeroAdjust.Width = 150;
            zeroAdjust.HorizontalAlignment = HorizontalAlignment.Left;
            zeroAdjust.Margin = new Thickness(5, 0, 0, 5);

            // Custom title and message keys are used only when both are given; otherwise the
            // control keeps its own content.
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.TitleKey) && !String.IsNullOrEmpty(settingsAttribute.Item1.MessageBoxText))
            {
                zeroAdjust.SetContent(settingsAttribute.Item1.TitleKey, settingsAttribute.Item1.MessageBoxText);
            }


            var bindingAdjustValue = new Binding(settingsAttribute.Item1.Binding);
            bindingAdjustValue.Source = settingsAttribute.Item2;
            bindingAdjustValue.Mode = BindingMode.TwoWay;

            BindingOperations.SetBinding(zeroAdjust, ZeroAdjustControl.ShowValueProperty, bindingAdjustValue);

            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                zeroAdjust.Click += (s, e) =>
                {
                    var method = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                    if (method != null)
                    {
                        // The method is invoked with no arguments, so MethodToCall must name a
                        // parameterless public method.
                        method.Invoke(settingsAttribute.Item2, null);
                    }
                };
            }


            //Enable Control
            if (settingsAttribute.Item1.EnableDisabling)
            {
                // Enable state and BindingEnable act on different elements: the whole control
                // here, only its inner zeroing part below, so either one can disable zeroing.
                zeroAdjust.IsEnabled = enableSetting;
                if (!enableSetting)
                {
                    ToolTipService.SetShowOnDisabled(zeroAdjust, true);
                    zeroAdjust.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
            }


            //Binding for Enabling
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingEnable))
            {
                var bindingEnable = new Binding(settingsAttribute.Item1.BindingEnable);
                bindingEnable.Source = settingsAttribute.Item2;
                bindingEnable.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(zeroAdjust.zeroing, UIElement.IsEnabledProperty, bindingEnable);
            }


            // The && binds tighter than ||, so PMAnalog and PM6x always get the reset button,
            // while a PM400 gets it only when SupportNewFirmware is true. Their reset calls the
            // parameterless ResetMethodToCall on the second tuple item, not on the device.
            if (settingsAttribute.Item3 is PMAnalog ||
                settingsAttribute.Item3 is PM6x ||
                settingsAttribute.Item3 is PM400 && (settingsAttribute.Item3 as PM400).SupportNewFirmware)
            {
                zeroAdjust.resetButton.Visibility = Visibility.Visible;
                zeroAdjust.ClickReset += (s, e) =>
               {
                   
                   System.Reflection.MethodInfo method = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.ResetMethodToCall);
                   if (method != null)
                   {
                       method.Invoke(settingsAttribute.Item2, null);
                    }
               };
            }
            else if (settingsAttribute.Item3 is SPCNT)
            {
                zeroAdjust.resetButton.Visibility = Visibility.Visible;
                zeroAdjust.ClickReset += (s, e) =>
                {
                    ((SPCNT)settingsAttribute.Item3)?.ResetZeroAdjust();
                    zeroAdjust.ShowValue = "0 Hz";
                };
            }


            PanelContainer.Children.Add(zeroAdjust);
        }



        /// <summary>
        /// Builds a reset control with a bound shown value, an optional tooltip and a click that
        /// calls the parameterless MethodToCall.
        /// </summary>
        public static void CreateResetSettingsControl(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, bool enableSetting)
        {
            var resetsetting = new ResetSettingsControl();

            resetsetting.Background = new SolidColorBrush(Colors.Transparent);
            resetsetting.Width = 150;
            resetsetting.HorizontalAlignment = HorizontalAlignment.Left;
            resetsetting.Margin = new Thickness(5, 0, 0, 5);


            var bindingAdjustValue = new Binding(settingsAttribute.Item1.Binding);
            bindingAdjustValue.Source = settingsAttribute.Item2;
            bindingAdjustValue.Mode = BindingMode.TwoWay;

            // The dependency property used here belongs to ZeroAdjustControl, so this binding
            // depends on ResetSettingsControl accepting that property.
            BindingOperations.SetBinding(resetsetting, ZeroAdjustControl.ShowValueProperty, bindingAdjustValue);


            //Adjust Special Values
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.ToolTip))
            {
                resetsetting.ToolTip = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToolTip);
            }


            //Enable Control
            if (settingsAttribute.Item1.EnableDisabling)
            {
                resetsetting.IsEnabled = enableSetting;
                if (!enableSetting)
                {
                    ToolTipService.SetShowOnDisabled(resetsetting, true);
                    resetsetting.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
            }

            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                // Click resolves and invokes MethodToCall with no arguments; an unknown name does
                // nothing.
                resetsetting.Click += (s, e) =>
                {
                    System.Reflection.MethodInfo method = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                    if (method != null)
                    {
                        method.Invoke(settingsAttribute.Item2, null);
                    }
                };
            }


            PanelContainer.Children.Add(resetsetting);
        }



        /// <summary>
        /// Builds an on/off switch from a CheckBox styled with ToggleSwitchStyle. Its checked state
        /// is bound TwoWay to a bool property named by Binding, and each click may also pass the
        /// new state to MethodToCall.
        /// </summary>
        public static void CreateToggleButtonOnOff(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, Label name, bool enableSetting)
        {
            var toggleSwitch = new CheckBox();

            toggleSwitch.Margin = new Thickness(5, 0, 0, 5);
            toggleSwitch.Width = 100;             
            toggleSwitch.Height = 20;
            toggleSwitch.FontSize = 12;

            toggleSwitch.HorizontalAlignment = HorizontalAlignment.Left;

            // IsThreeState false keeps IsChecked true or false after user clicks, which the bool
            // cast in the click handler relies on.
            toggleSwitch.IsThreeState = false;

            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("ToggleSwitchStyle") as Style;
                toggleSwitch.Style = style;
            }


            try
            {
                // The current value is read once by reflection and cast to bool before binding; if
                // the property is missing or not a bool, the catch leaves the switch unchecked and
                // unbound but still added.
                var signalMode = ((PropertyInfo)settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.Binding)).GetValue(settingsAttribute.Item2, null);
                toggleSwitch.IsChecked = (bool)signalMode;


                var bindingCheckBox = new Binding(settingsAttribute.Item1.Binding);
                bindingCheckBox.Source = settingsAttribute.Item2;
                bindingCheckBox.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding((ToggleButton)toggleSwitch, ToggleButton.IsCheckedProperty, bindingCheckBox);
            }
            catch { }



            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                // WPF flips IsChecked before raising Click, so the handler reads the new state;
                // the TwoWay binding has normally written it to the property already, and
                // MethodToCall then receives it as its single bool argument.
                toggleSwitch.Click += (s, e) =>
                {
                    System.Reflection.MethodInfo method = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                    bool kk = (bool)toggleSwitch.IsChecked;
                    if (method != null)
                    {
                        object[] parameters = new object[] { kk };
                        method.Invoke(settingsAttribute.Item2, parameters);
                    }
                };
            }


            //enables Control
            if (settingsAttribute.Item1.EnableDisabling)
            {
                // A disabled switch shows the LoggingIsRunning tooltip on hover because
                // ShowOnDisabled is set.
                toggleSwitch.IsEnabled = enableSetting;
                if (!enableSetting)
                {
                    ToolTipService.SetShowOnDisabled(toggleSwitch, true);
                    toggleSwitch.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
            }

            //Binding for Visibility
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingVisibility))
            {
                // The label and the switch share one visibility binding, so both collapse when the
                // bound bool is false.
                var boolToVisConverter = new BooleanToVisibilityConverter();

                var bindingVisibility = new Binding(settingsAttribute.Item1.BindingVisibility);
                bindingVisibility.Source = settingsAttribute.Item2;
                bindingVisibility.Converter = boolToVisConverter;
                bindingVisibility.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(name, UIElement.VisibilityProperty, bindingVisibility);
                BindingOperations.SetBinding(toggleSwitch, UIElement.VisibilityProperty, bindingVisibility);
            }

            PanelContainer.Children.Add(toggleSwitch);
        }


        //has to be done by reflection because the methode cant be bind directly in the event
        //since the path of the methode is a string here and now the eventhandler....
        public static void CreateToggleButtonOnOffDebug(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, Label name, MetroWindow debugWindow, bool enableSetting)
        {
            // Same switch as CreateToggleButtonOnOff, with one addition in the click handler:
            // checking it opens a debug text window for the second tuple item and unchecking it
            // closes that window.
            var toggleSwitch = new CheckBox();

            toggleSwitch.Margin = new Thickness(5, 0, 0, 5);
            toggleSwitch.Width = 100;
            toggleSwitch.Height = 20;
            toggleSwitch.FontSize = 12;

            toggleSwitch.HorizontalAlignment = HorizontalAlignment.Left;

            toggleSwitch.IsThreeState = false;

            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("ToggleSwitchStyle") as Style;
                toggleSwitch.Style = style;
            }
            


            try
            {
                var signalMode = ((PropertyInfo)settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.Binding)).GetValue(settingsAttribute.Item2, null);
                toggleSwitch.IsChecked = (bool)signalMode;


                var bindingCheckBox = new Binding(settingsAttribute.Item1.Binding);
                bindingCheckBox.Source = settingsAttribute.Item2;
                bindingCheckBox.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding((ToggleButton)toggleSwitch, ToggleButton.IsCheckedProperty, bindingCheckBox);
            }
            catch { }



            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                toggleSwitch.Click += (s, e) =>
                {
                    // MethodToCall is called first, and the window is handled after it, so the
                    // device is switched before the window opens or closes.
                    System.Reflection.MethodInfo method = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                    bool kk = (bool)toggleSwitch.IsChecked;
                    if (method != null)
                    {
                        object[] parameters = new object[] { kk };
                        method.Invoke(settingsAttribute.Item2, parameters);
                    }


                    //Special handling for Debug Info Window
                    if (kk)
                    {
                        // The hard cast throws when the second tuple item is neither null nor a
                        // PMDevice; the null checks in the title only cover a null item.
                        var devInView = (Powermeter.PMDevice)settingsAttribute.Item2;

                        //For Debugging
                        Views.DevLogView debugContent = new Views.DevLogView();

                        // The window is stored in the captured debugWindow parameter, not in the
                        // caller's variable; later clicks on this switch see it, so the close
                        // branch closes the window opened last.
                        debugWindow = new MetroWindow
                        {
                            Title = "Debug Info " + devInView?.Name + "-" + devInView?.SerialNumber,
                            ShowInTaskbar = false,
                            Width = 600,
                            Height = 500,
                            Content = debugContent,
                            ResizeMode = ResizeMode.CanResize,
                            ShowCloseButton = true,
                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                            Background = new SolidColorBrush(Colors.Black)
                        };

                        //Debug Window for developing process
                        debugContent.textSource.TextChanged += (sour, eve) =>
                        {
                            try
                            {
                                debugContent.textSource?.ScrollToEnd();
                            }
                            catch
                            {
                                // sometimes throws an error
                            }
                        };
                        // Checking the start-stop button freezes the text: it copies the current
                        // text, clears the binding, and puts the copy back so the content stays.
                        debugContent.startStopButton.Checked += (sour, eve) =>
                        {
                            try
                            {
                                var backup = debugContent.textSource.Text;
                                BindingOperations.ClearBinding(debugContent.textSource, TextBox.TextProperty);
                                debugContent.textSource.Text = backup;
                            }
                            catch { }
                        };
                        // Unchecking reattaches the text to the property whose name is held in
                        // MessageBoxText, so new log text flows in again.
                        debugContent.startStopButton.Unchecked += (sour, eve) =>
                        {
                            try
                            {
                                var bindingText = new Binding(settingsAttribute.Item1.MessageBoxText);
                                bindingText.Source = settingsAttribute.Item2;
                                bindingText.Mode = BindingMode.TwoWay;

                                BindingOperations.SetBinding(debugContent.textSource, TextBox.TextProperty, bindingText);
                            }
                            catch { }
                        };

                        debugWindow.Show();
                        // The text binding is made only by the Unchecked handler, and WPF raises
                        // Unchecked only if IsChecked actually changes to false here.
                        debugContent.startStopButton.IsChecked = false;
                    }
                    else if (debugWindow != null)
                    {
                        // Closes only the window this switch opened; if none was opened, nothing
                        // happens.
                        debugWindow.Close();
                    }
                };
            }


            //enables Control
            if (settingsAttribute.Item1.EnableDisabling)
            {
                toggleSwitch.IsEnabled = enableSetting;
                if (!enableSetting)
                {
                    ToolTipService.SetShowOnDisabled(toggleSwitch, true);
                    toggleSwitch.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
            }

            //Binding for Visibility
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingVisibility))
            {
                var boolToVisConverter = new BooleanToVisibilityConverter();

                var bindingVisibility = new Binding(settingsAttribute.Item1.BindingVisibility);
                bindingVisibility.Source = settingsAttribute.Item2;
                bindingVisibility.Converter = boolToVisConverter;
                bindingVisibility.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(name, UIElement.VisibilityProperty, bindingVisibility);
                BindingOperations.SetBinding(toggleSwitch, UIElement.VisibilityProperty, bindingVisibility);
            }

            PanelContainer.Children.Add(toggleSwitch);
        }



        /// <summary>
        /// Builds a two-part selector for one bool property: the left toggle button shows the true
        /// state and the right shows false through an inverting converter. Both are bound TwoWay to
        /// the same property, and a click on either one also calls the parameterless MethodToCall.
        /// </summary>
        public static void CreateToggleButtonSpecial(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, Label name, bool enableSetting)
        {
            var borderSep = new Border();

            borderSep.BorderThickness = new Thickness(0.2);
            borderSep.BorderBrush = new SolidColorBrush(Colors.Gray);
            borderSep.Margin = new Thickness(5, -2, 0, 5);
            borderSep.Width = 150;
            borderSep.HorizontalAlignment = HorizontalAlignment.Left;


            // create the inner grid
            var grid = new Grid();
            grid.HorizontalAlignment = HorizontalAlignment.Left;

            var col0 = new ColumnDefinition();
            // Auto sizing lets the columns size to the buttons, each fixed at 74 wide, which
            // together fit the 150-wide border.
            col0.Width = new GridLength(74, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(col0);

            var col1 = new ColumnDefinition();
            col1.Width = new GridLength(74, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(col1);


            // add toggle button and binding for: Subtrace Offset False
            var buttonFalse = new System.Windows.Controls.Primitives.ToggleButton();
            // insert style
            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("ToggleButtonBorderless") as Style;
                buttonFalse.Style = style;
            }
            buttonFalse.Content =(LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToggleBtnLeft));
            buttonFalse.Margin = new Thickness(0);
            buttonFalse.Width = 74;
            buttonFalse.Height = 23;
            buttonFalse.FontSize = 12;
            buttonFalse.ClipToBounds = false;
            // set first column
            Grid.SetColumn(buttonFalse, 0);


            // add toggle button and binding for: Subtrace Offset True
            var buttonTrue = new System.Windows.Controls.Primitives.ToggleButton();
            // insert style
            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("ToggleButtonBorderless") as Style;
                buttonTrue.Style = style;
            }
            buttonTrue.Content = (LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToggleBtnRight));
            buttonTrue.Margin = new Thickness(0);
            buttonTrue.Width = 74;
            buttonTrue.Height = 23;
            buttonTrue.FontSize = 12;
            buttonTrue.ClipToBounds = false;
            // set second column
            Grid.SetColumn(buttonTrue, 1);


            // add buttons
            grid.Children.Add(buttonFalse);
            grid.Children.Add(buttonTrue);


            // add grid styling for background and border
            grid.Background = new SolidColorBrush(Colors.Black);


            borderSep.Child = grid;



            try
            {
                // Initial states are set from one reflective read: a true value checks the left
                // button and unchecks the right. A missing or non-bool property is swallowed by
                // the catch, leaving both buttons unbound.
                var selectedValue = ((PropertyInfo)settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.Binding)).GetValue(settingsAttribute.Item2, null);
                buttonFalse.IsChecked = (bool)selectedValue;
                buttonTrue.IsChecked = !buttonFalse.IsChecked;


                var binding = new Binding(settingsAttribute.Item1.Binding);
                binding.Source = settingsAttribute.Item2;
                binding.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding((ToggleButton)buttonFalse, ToggleButton.IsCheckedProperty, binding);


                var binding2 = new Binding(settingsAttribute.Item1.Binding);
                binding2.Source = settingsAttribute.Item2;
                binding2.Mode = BindingMode.TwoWay;

                // convert to true or false
                binding2.Converter = new BoolToInvertedBoolConverter() { TrueValue = false, FalseValue = true };

                BindingOperations.SetBinding((ToggleButton)buttonTrue, ToggleButton.IsCheckedProperty, binding2);
            }
            catch { }



            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                buttonFalse.Click += (s, e) =>
                {
                    // No null check here: an unknown MethodToCall makes GetMethod return null and
                    // the click throws.
                    settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall).Invoke(settingsAttribute.Item2, null);
                };
                buttonTrue.Click += (s, e) =>
                {
                    settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall).Invoke(settingsAttribute.Item2, null);
                };
            }


            //Binding for Visibility
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingVisibility))
            {
                var boolToVisConverter = new BooleanToVisibilityConverter();

                var bindingVisibility = new Binding(settingsAttribute.Item1.BindingVisibility);
                bindingVisibility.Source = settingsAttribute.Item2;
                bindingVisibility.Converter = boolToVisConverter;
                bindingVisibility.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(name, UIElement.VisibilityProperty, bindingVisibility);
                // Visibility binds to the border rather than the grid, so the frame collapses
                // together with the buttons.
                BindingOperations.SetBinding(borderSep, UIElement.VisibilityProperty, bindingVisibility);
            }

            //Binding for Enabling
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingEnable))
            {
                var bindingEnable = new Binding(settingsAttribute.Item1.BindingEnable);
                bindingEnable.Source = settingsAttribute.Item2;
                bindingEnable.Mode = BindingMode.TwoWay;

                // The enable binding targets the grid, so the two buttons follow it while the
                // border stays enabled.
                BindingOperations.SetBinding(grid, UIElement.IsEnabledProperty, bindingEnable);
            }

            // Binding for first container element: switch whole subpanel (name + control) off if not available/hidden
            if (PanelContainer.Children.Count == 1)
            {
                // bind visibility of PanelContainer to visibility of name
                var bindingVisibility = new Binding("Visibility");
                bindingVisibility.Source = name;
                bindingVisibility.Mode = BindingMode.TwoWay;
                
                BindingOperations.SetBinding(PanelContainer, UIElement.VisibilityProperty, bindingVisibility);
            }

            // Binding for Enabling
            if (settingsAttribute.Item1.EnableDisabling)
            {
                grid.IsEnabled = enableSetting;
                // The chained assignment sets the grid tooltip only when disabled; the border then
                // gets the same text, or null when enabled.
                borderSep.ToolTip = (enableSetting) ? null : grid.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
            }
            
            PanelContainer.Children.Add(borderSep);
        }







        // special category (that means ui integration is exceptional)
        // special Control used if created when SensorWavelengthSettings.SensorWaveLengthMode = AnalogMode
        // this Control allows choice of a list of selectable double paired with a custom string post-fix (default: "nm") 
        // alternative to last special control (without string post-fix, with customizable string number-format)
        public static void CreateSpecialControl(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, bool enableSetting, UIElement Parent)
        {
            // generate sepecial control
            SpecialControl specialControl = new SpecialControl() // create Control
            {
                AddButtonTitle = settingsAttribute.Item1.Name, // button is now empty without this
                Unit = settingsAttribute.Item1.Unit,
                CustomMask = settingsAttribute.Item1.Mask,
            };


            // format converter below uses FormatString "F1" or "F2" or integer default;
            // thus string appendix is eqal to or shorter than e.g. "nm", "dB" or "V/J"
            if (!settingsAttribute.Item1.Unit.Equals("nm") && !settingsAttribute.Item1.Unit.Equals("dB") && !settingsAttribute.Item1.Unit.Equals("V/J"))
            {
                // Units other than nm, dB and V/J use a factor of 1000, matching the division by
                // 1000 in the selection handler. Example: a shown entry 250 is passed to
                // MethodToCall as 0.25.
                specialControl.Initialize(1000d, String.Empty);
            }
            else if (settingsAttribute.Item1.Unit.Equals("nm"))
            {
                // nm values are shown with factor 1 and no extra format, and reach MethodToCall
                // unchanged.
                specialControl.Initialize(1, String.Empty);
            }
            else if (settingsAttribute.Item1.Unit.Equals("dB") || settingsAttribute.Item1.Unit.Equals("V/J"))
            {
                // exception for attenutaion: the value must be displayed with 2 decimal digits
                specialControl.Initialize(1, "F2");
            }

            // change of language and unit -> provoke update
            specialControl.Language = System.Windows.Markup.XmlLanguage.GetLanguage("en-US");


            // put dropdown menu on top of everything
            System.Windows.Controls.Primitives.Popup popup = null;
            // Finds the first Popup among the root node's children and detaches it; the loop stops
            // after one removal so the index stays valid.
            for (int i = 0; i < specialControl.RootNode.Children.Count; i++)
            {
                if (specialControl.RootNode.Children[i] is System.Windows.Controls.Primitives.Popup)
                {
                    popup = specialControl.RootNode.Children[i] as System.Windows.Controls.Primitives.Popup;
                    specialControl.RootNode.Children.RemoveAt(i);
                    break;
                }
            }

            // A non-null Parent must be a Grid, since the as cast yields null otherwise and adding
            // the popup then throws. With a null Parent the popup stays detached and is shown
            // nowhere.
            if (popup != null && Parent != null) // move popup from specialControl to parent
            {
                (Parent as System.Windows.Controls.Grid).Children.Add(popup);
            }


            // CURRENT FIX: for analog responsivity, wavelength, the alignment is left-shifted
            specialControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            specialControl.Margin = new Thickness(5, 0, 0, 5);


            // Selected value is bound without an explicit mode, so the control's property metadata
            // sets the direction.
            var bindingSelectedValue = new System.Windows.Data.Binding(settingsAttribute.Item1.Binding);
            bindingSelectedValue.Source = settingsAttribute.Item2;
            System.Windows.Data.BindingOperations.SetBinding(specialControl, SpecialControl.SelectedValueProperty, bindingSelectedValue);


            // Source is optional here, unlike in the combo box builder.
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.Source))
            {
                var bindingSource = new System.Windows.Data.Binding(settingsAttribute.Item1.Source);
                bindingSource.Source = settingsAttribute.Item2;
                System.Windows.Data.BindingOperations.SetBinding(specialControl, SpecialControl.SourceProperty, bindingSource);
            }
  

            // if method, register handler
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                // Handles a selection by parsing the number before the first space. An entry with
                // no space makes IndexOf return -1 and Substring throw. The decimal separator is
                // swapped to suit the current culture, the text is parsed, and the value is scaled
                // for units other than nm, dB and V/J.
                specialControl.CustomSelectedValueChanged += (s, e) =>
                {
                    var method = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                    if (method != null)
                    {
                        // prepare variables
                        double value = 0;

                        // remove post-fix including blank
                        string input = specialControl.SelectedItem.Substring(0, specialControl.SelectedItem.IndexOf(' '));

                        // An entry that starts with a space leaves an empty string and calls
                        // nothing.
                        if (!String.IsNullOrEmpty(input))
                        {
                            System.Globalization.CultureInfo customCulture = System.Threading.Thread.CurrentThread.CurrentCulture;

                            // replance "." with "," and vice versa
                            if (customCulture.Name.Equals("de-DE") && input.Contains("."))
                            {
                                input = input.Replace('.', ',');
                            }
                            else if (!customCulture.Name.Equals("de-DE") && input.Contains(","))
                            {
                                input = input.Replace(',', '.');
                            }

                            // conditional parsing
                            if (Double.TryParse(input, out value))
                            {
                                // conversion
                                if (!settingsAttribute.Item1.Unit.Equals("nm") && !settingsAttribute.Item1.Unit.Equals("dB") && !settingsAttribute.Item1.Unit.Equals("V/J"))
                                {
                                    value /= 1000.0d;
                                }

                                object[] parameters = new object[] { value };
                                method.Invoke(settingsAttribute.Item2, parameters );
                            }
                        }
                    }
                };
            }


            // explanation: SpecialControl (including Infragistics control which is also
            // part of the project and we are allowed to edit) does not prevent changes
            // once the combobox is clicked, only reports unchanged Value. There exists
            // a closed source InfragisticsControl which we also improved but they closed
            // the DLL path for change suggestion. We currently don't see other option
            // than killing the combobox.
            if (settingsAttribute.Item1.EnableDisabling)
            {
                // PreventChange takes enableSetting as its value, and the LoggingIsRunning tooltip
                // is shown only when enableSetting is false.
                specialControl.PreventChange = enableSetting;
                specialControl.ToolTip = (enableSetting) ? null : specialControl.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
            }


            // copied and calling internal SelectedValue --> UpdateSelectedItem() only
            // we need this because initial payload binding only works once the combobox became visible
            // and we need this workaround to fix this
            specialControl.UpdateSelectedItem();


            PanelContainer.Children.Add(specialControl);
        }


        /// <summary>
        /// Builds the analog responsivity choice: the entries of Source ("&lt;number&gt; &lt;unit&gt;") with
        /// the one of Binding selected, and the edit popup with the units of UnitsSource. A choice
        /// calls MethodToCall with its value and its text.
        /// </summary>
        public static void CreateAnalogRespControl(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, Label name, bool enableSetting, UIElement Parent)
        {
            // TitleKey is handed to the constructor, and the selector is given the same 150 width
            // used by the other controls.
            var analogRespControl = new AnalogRespControl(settingsAttribute.Item1.TitleKey);
            analogRespControl.HorizontalAlignment = HorizontalAlignment.Left;
            analogRespControl.Margin = new Thickness(5, 0, 0, 5);
            analogRespControl.Selector.Width = 150;

            if (!String.IsNullOrEmpty(settingsAttribute.Item1.UnitsSource))
            {
                // Units are read once, not bound, so later changes to that property do not reach
                // the units list; a value that is not an IEnumerable leaves the list null.
                analogRespControl.unitsComboBox.ItemsSource = settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.UnitsSource).GetValue(settingsAttribute.Item2, null) as System.Collections.IEnumerable;
            }

            // SelectedValue first: the list of the combo box is filled when Source arrives with a
            // selection present. TwoWay, because the control sets SelectedValue itself.
            var bindingSelectedValue = new Binding(settingsAttribute.Item1.Binding);
            bindingSelectedValue.Source = settingsAttribute.Item2;
            bindingSelectedValue.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(analogRespControl, AnalogRespControl.SelectedValueProperty, bindingSelectedValue);

            // Source is bound after SelectedValue, per the existing note, so a selection is
            // already present when the list arrives.
            var bindingSource = new Binding(settingsAttribute.Item1.Source);
            bindingSource.Source = settingsAttribute.Item2;
            BindingOperations.SetBinding(analogRespControl, AnalogRespControl.SourceProperty, bindingSource);

            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                analogRespControl.CustomSelectedValueChanged += (s, e) =>
                {
                    var method = settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall);
                    // Events raised while PreventChange is true, or with no selection, are
                    // ignored. Otherwise MethodToCall receives two arguments in this order: the
                    // selection's Value, then its Key.
                    if (method != null && !analogRespControl.PreventChange && analogRespControl.SelectedValue != null)
                    {
                        object[] parameters = new object[] { analogRespControl.SelectedValue.Value, analogRespControl.SelectedValue.Key };
                        method.Invoke(settingsAttribute.Item2, parameters);
                    }
                };
            }

            // The selection made while the bindings came in is no user choice.
            analogRespControl.PreventChange = false;

            PanelContainer.Children.Add(analogRespControl);
        }




        /// <summary>
        /// Shows a read-only text bound to a string property, plus a pen button that opens a popup
        /// for editing. OK or Enter copies the edited text into the read-only box; Cancel or a
        /// click outside closes the popup without copying.
        /// </summary>
        public static void CreateTextBox(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, bool enableSetting)
        {
            var stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            // Any failure inside, such as a missing property, a non-string value or a missing
            // style, is swallowed; the panel is still added, holding whatever was built before the
            // failure.
            try
            {
                var textBox = new TextBox();

                textBox.IsReadOnly = true;

                //it is not editable (so it is more clear that it is only an information)
                textBox.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f2f2f2"));
                textBox.Width = 150;
                textBox.HorizontalAlignment = HorizontalAlignment.Left;
                textBox.Margin = new Thickness(5, 0, 0, 5);


                var firmwareVersion = ((PropertyInfo)settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.Binding)).GetValue(settingsAttribute.Item2, null);
                // Set once from a reflective read before binding, so the box shows the value even
                // before the binding updates it.
                textBox.Text = (String)firmwareVersion;


                var bindingText = new Binding(settingsAttribute.Item1.Binding);
                bindingText.Source = settingsAttribute.Item2;
                bindingText.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(textBox, TextBox.TextProperty, bindingText);

                stackPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                stackPanel.Children.Add(textBox);


                BitmapImage editImageSource = new BitmapImage();

                editImageSource.BeginInit();
                editImageSource.UriSource = new Uri(@"pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Icons/Pen.svg.png");
                editImageSource.EndInit();

                Image editImage = new Image();
                editImage.Width = 24;
                editImage.Height = 24;
                editImage.Source = editImageSource;

                var editButton = new Button();
                editButton.Width = 24;
                editButton.Height = 24;
                editButton.Margin = new Thickness(5, 0, 5, 5);
                editButton.HorizontalAlignment = HorizontalAlignment.Right;

                if (Application.Current != null)
                {
                    editButton.Style = Application.Current.FindResource("FlatStyleContent") as Style;
                }
                
                var editPopUp = new Popup();
                // The placement target starts as the panel and becomes the main window when an
                // Application exists, so the popup is normally centered over the main window.
                editPopUp.PlacementTarget = stackPanel;
                if (Application.Current != null)
                {
                    editPopUp.PlacementTarget = Application.Current.MainWindow as Window;
                }
                editPopUp.Placement = PlacementMode.Center;
                // StaysOpen false closes the popup on an outside click, which drops the edit like
                // Cancel does.
                editPopUp.StaysOpen = false;
                editPopUp.IsOpen = false;
                editPopUp.AllowsTransparency = true;
                editPopUp.Focusable = false;

                var popupBorder = new StackPanel();
                popupBorder.Orientation = Orientation.Vertical;
                popupBorder.Background = new SolidColorBrush(Colors.Gray);
                popupBorder.Width = 350;
                popupBorder.Height = 150;

                var popupWarningText = new Label();
                popupWarningText.Foreground = new SolidColorBrush(Colors.White);
                popupWarningText.Margin = new Thickness(20, 5, 0, 0);
                popupWarningText.VerticalAlignment = VerticalAlignment.Top;
                popupWarningText.HorizontalAlignment = HorizontalAlignment.Left;

                var textblock = new TextBlock();
                textblock.TextWrapping = TextWrapping.Wrap;
                textblock.Text = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.WarningText);
                popupWarningText.Content = textblock;

                popupBorder.Children.Add(popupWarningText);


                var editBox = new TextBox();
                editBox.Margin = new Thickness(20, 20, 20, 0);
                // Input is limited to 16 characters.
                editBox.MaxLength = 16;
                editBox.Foreground = new SolidColorBrush(Colors.White);
                editBox.KeyDown += (s, e) => 
                 {
                     // Enter acts like OK; no validation is applied to the text.
                     if (e.Key == Key.Enter)
                     {
                         textBox.Text = editBox.Text;
                         editPopUp.IsOpen = false;
                     }
                 };
                popupBorder.Children.Add(editBox);

                var buttonPanel = new StackPanel();
                buttonPanel.Orientation = Orientation.Horizontal;
                buttonPanel.Margin = new Thickness(0, 20, 0, 0);

                var okButton = new Button();
                okButton.Content = LocalizationProvider.GetLocalizedValue("OK");
                okButton.Width = 80;
                okButton.Margin = new Thickness(20, 0, 0, 0);
                okButton.VerticalContentAlignment = VerticalAlignment.Center;
                okButton.HorizontalContentAlignment = HorizontalAlignment.Center;

                if (Application.Current != null)
                {
                    okButton.Style = Application.Current.FindResource("FlatStyle") as Style;
                }
               
                okButton.Click += (s, e) => 
                {
                    textBox.Text = editBox.Text;
                    editPopUp.IsOpen = false;
                 };

                var cancelButton = new Button();
                cancelButton.Content = LocalizationProvider.GetLocalizedValue("Cancel");
                cancelButton.Width = 80;
                cancelButton.Margin = new Thickness(55, 0, 0, 0);
                cancelButton.VerticalContentAlignment = VerticalAlignment.Center;
                cancelButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                
                if (Application.Current != null)
                {
                    cancelButton.Style = Application.Current.FindResource("FlatStyle") as Style;
                }
         
                cancelButton.Click += (s, e) => 
                {
                    editPopUp.IsOpen = false;
                 };

                // Cancel is added before OK, so it appears on the left.
                buttonPanel.Children.Add(cancelButton);
                buttonPanel.Children.Add(okButton);

                popupBorder.Children.Add(buttonPanel);

                editPopUp.Child = popupBorder;

                editButton.Click += (s, e) =>
                {
                    // Each time the popup opens, the edit box is refilled from the read-only box,
                    // so an abandoned edit does not carry over.
                    editBox.Text = textBox.Text;
                    editPopUp.IsOpen = true;
                };

                editButton.Content = editImage;

                stackPanel.Children.Add(editButton);
            }
            catch { }



            if (settingsAttribute.Item1.EnableDisabling)
            {
                stackPanel.IsEnabled = enableSetting;
                if (!enableSetting)
                {
                    ToolTipService.SetShowOnDisabled(stackPanel, true);
                    stackPanel.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
            }


            PanelContainer.Children.Add(stackPanel);
        }

        /// <summary>
        /// Shows a read-only text bound to a string property, without the edit button of
        /// CreateTextBox.
        /// </summary>
        public static void CreateInfoTextBox(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, bool enableSetting)
        {
            var stackPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // A missing property or non-string value is swallowed; the panel is then added empty,
            // since the text box is added only at the end of the try block.
            try
            {
                var textBox = new TextBox()
                {
                    IsReadOnly = true, //it is not editable (so it is more clear that it is only an information)
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f2f2f2")),
                    Width = 150,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(5, 0, 0, 5),
                };

                // binding of source value
                var firmwareVersion = ((PropertyInfo)settingsAttribute.Item2.GetType().GetProperty(settingsAttribute.Item1.Binding)).GetValue(settingsAttribute.Item2, null);
                textBox.Text = (String)firmwareVersion;
                var bindingText = new Binding(settingsAttribute.Item1.Binding)
                {
                    Source = settingsAttribute.Item2,
                    Mode = BindingMode.TwoWay
                };
                BindingOperations.SetBinding(textBox, TextBox.TextProperty, bindingText);
                

                // add textbox to panel
                stackPanel.Children.Add(textBox);
            }
            catch { }


            // disable control if in logging mode
            if (settingsAttribute.Item1.EnableDisabling)
            {
                stackPanel.IsEnabled = enableSetting;
                if (!enableSetting)
                {
                    ToolTipService.SetShowOnDisabled(stackPanel, true);
                    stackPanel.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
            }


            // add panel to container
            PanelContainer.Children.Add(stackPanel);
        }


        /// <summary>
        /// Builds a flat button captioned with the localized Name, which calls the parameterless
        /// MethodToCall on click. The name label is always collapsed because the caption takes its
        /// place.
        /// </summary>
        public static void CreateButton(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, Label name, bool enableSetting)
        {
            var button = new Button();

            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("FlatStyleTextContent") as Style;
                button.Style = style;
            }

            button.BorderThickness = new Thickness(0);

            // Photodiode items get a right margin of 5; all others get 0.
            if (settingsAttribute.Item2 is Powermeter.Photodiode)
            {
                button.Margin = new Thickness(4, 8, 5, 5);
            }
            else
            {
                button.Margin = new Thickness(4, 8, 0, 5);
            }

            button.Width = 150;
            button.Height = 25;
            button.FontSize = 12;

            button.HorizontalAlignment = HorizontalAlignment.Left;
            button.VerticalContentAlignment = VerticalAlignment.Center;



            var content = new TextBlock
            {
                Text = LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.Name),
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.White),
                Background = new SolidColorBrush(Colors.Transparent),
            };

            button.Content = content;


            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                button.Click += (s, e) =>
                {
                    // No null check here: an unknown MethodToCall throws on click.
                    settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall).Invoke(settingsAttribute.Item2, null);
                };
            }


            name.Visibility = Visibility.Collapsed;


            //Binding for Enabling
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingEnable))
            {
                var bindingEnable = new Binding(settingsAttribute.Item1.BindingEnable);
                bindingEnable.Source = settingsAttribute.Item2;
                bindingEnable.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(button, UIElement.IsEnabledProperty, bindingEnable);
            }


            //Binding for Visibility
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingVisibility))
            {
                var boolToVisConverter = new BooleanToVisibilityConverter();

                var bindingVisibility = new Binding(settingsAttribute.Item1.BindingVisibility);
                bindingVisibility.Source = settingsAttribute.Item2;
                bindingVisibility.Converter = boolToVisConverter;
                bindingVisibility.Mode = BindingMode.TwoWay;

                // Only the button is bound here; the label is already collapsed for good.
                BindingOperations.SetBinding(button, UIElement.VisibilityProperty, bindingVisibility);
            }

            PanelContainer.Children.Add(button);
        }


        /// <summary>
        /// Builds two exclusive toggle buttons for a PM103PhotoState property: left stands for CW,
        /// right for Scope. Bindings are OneWay, so the state changes only through MethodToCall,
        /// which each click calls with its fixed state.
        /// </summary>
        public static void CreateTwoButtonState(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, Label name, bool enableSetting)
        {
            bool pm101equal = true;
            // For a Sensor item the right button is usable only when GetPowerMeterSensorsEquality
            // returns true; any other item leaves it usable.
            if (settingsAttribute.Item2 is Powermeter.Sensor)
            {
                pm101equal = ((Powermeter.Sensor)settingsAttribute.Item2).GetPowerMeterSensorsEquality();
            }

            var borderSep = new Border();

            borderSep.BorderThickness = new Thickness(0.2);
            borderSep.BorderBrush = new SolidColorBrush(Colors.Gray);
            borderSep.Margin = new Thickness(5, -2, 0, 5);
            borderSep.Width = 150;
            borderSep.HorizontalAlignment = HorizontalAlignment.Left;

            // create the inner grid
            var grid = new Grid();
            grid.HorizontalAlignment = HorizontalAlignment.Left;

            var col0 = new ColumnDefinition();
            col0.Width = new GridLength(75, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(col0);

            var col1 = new ColumnDefinition();
            col1.Width = new GridLength(75, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(col1);


            // add toggle button for: None
            var buttonNone = new System.Windows.Controls.Primitives.ToggleButton();

            // insert style
            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("ToggleButtonBorderless") as Style;
                buttonNone.Style = style;
            }

            buttonNone.Content = (LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToggleBtnLeft));
            buttonNone.Margin = new Thickness(0);
            buttonNone.Width = 75;
            buttonNone.Height = 23;
            buttonNone.FontSize = 12;
            buttonNone.ClipToBounds = false;
            // set first column
            Grid.SetColumn(buttonNone, 0);


            // add toggle button for: PM101
            var buttonPM101 = new System.Windows.Controls.Primitives.ToggleButton();

            // insert style
            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("ToggleButtonBorderless") as Style;
                buttonPM101.Style = style;
            }

            buttonPM101.Content = (LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToggleBtnRight));
            buttonPM101.Margin = new Thickness(0);
            buttonPM101.Width = 75;
            buttonPM101.Height = 23;
            buttonPM101.FontSize = 12;
            buttonPM101.ClipToBounds = false;
            // set second column
            Grid.SetColumn(buttonPM101, 1);
            // When sensors differ, the right button is disabled and also gets neither binding nor
            // click handler below.
            buttonPM101.IsEnabled = pm101equal;


            // add buttons
            grid.Children.Add(buttonNone);
            grid.Children.Add(buttonPM101);

            // add grid styling for background and border
            grid.Background = new SolidColorBrush(Colors.Black);



            // add grid to border
            borderSep.Child = grid;







            try
            {
                var bindingNone = new Binding(settingsAttribute.Item1.Binding);
                bindingNone.Source = settingsAttribute.Item2;
                bindingNone.Mode = BindingMode.OneWay;
                // Each button is checked when the property equals its own TrueValue, so at most
                // one shows as checked.
                bindingNone.Converter = new PM103PhotoStateToBool() { TrueValue = PM103PhotoState.CW };
                BindingOperations.SetBinding((ToggleButton)buttonNone, ToggleButton.IsCheckedProperty, bindingNone);

                if (pm101equal)
                {
                    var bindingPM101 = new Binding(settingsAttribute.Item1.Binding);
                    bindingPM101.Source = settingsAttribute.Item2;
                    bindingPM101.Mode = BindingMode.OneWay;
                    bindingPM101.Converter = new PM103PhotoStateToBool() { TrueValue = PM103PhotoState.Scope };
                    BindingOperations.SetBinding((ToggleButton)buttonPM101, ToggleButton.IsCheckedProperty, bindingPM101);
                }
            }
            catch { }



            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                buttonNone.Click += (s, e) =>
                {
                    // No null check here: an unknown MethodToCall throws on click.
                    settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall).Invoke(settingsAttribute.Item2, new object[] { PM103PhotoState.CW });
                };

                if (pm101equal)
                {
                    buttonPM101.Click += (s, e) =>
                    {
                        settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall).Invoke(settingsAttribute.Item2, new object[] { PM103PhotoState.Scope });
                    };
                }
            }




            //Binding for Visibility
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingVisibility))
            {
                var boolToVisConverter = new BooleanToVisibilityConverter();
                
                var bindingVisibility = new Binding(settingsAttribute.Item1.BindingVisibility);
                bindingVisibility.Source = settingsAttribute.Item2;
                bindingVisibility.Converter = boolToVisConverter;
                bindingVisibility.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(name, UIElement.VisibilityProperty, bindingVisibility);
                BindingOperations.SetBinding(borderSep, UIElement.VisibilityProperty, bindingVisibility);
            }
    
            // Binding for first container element: switch whole subpanel (name + control) off if not available/hidden
            if (PanelContainer.Children.Count == 1)
            {
                // bind visibility of PanelContainer to visibility of name
                var bindingVisibility = new Binding("Visibility");
                bindingVisibility.Source = name;
                bindingVisibility.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(PanelContainer, UIElement.VisibilityProperty, bindingVisibility);
            }

            // Binding for Enabling
            if (settingsAttribute.Item1.EnableDisabling)
            {
                // A setting disabled at build time gets no enable binding, so it stays disabled;
                // otherwise, and when EnableDisabling is off, BindingEnable drives the grid if
                // given.
                if (!enableSetting)
                {

                    grid.IsEnabled = enableSetting;
                    borderSep.ToolTip = (enableSetting) ? null : grid.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
                else if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingEnable))
                {
                    var bindingEnable = new Binding(settingsAttribute.Item1.BindingEnable);
                    bindingEnable.Source = settingsAttribute.Item2;
                    bindingEnable.Mode = BindingMode.TwoWay;

                    BindingOperations.SetBinding(grid, UIElement.IsEnabledProperty, bindingEnable);
                }
            }
            else if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingEnable))
            {
                var bindingEnable = new Binding(settingsAttribute.Item1.BindingEnable);
                bindingEnable.Source = settingsAttribute.Item2;
                bindingEnable.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(grid, UIElement.IsEnabledProperty, bindingEnable);
            }
            
            PanelContainer.Children.Add(borderSep);
        }


        /// <summary>
        /// Three-button variant of CreateTwoButtonState: left means CW, middle means Scope and
        /// right means PEAK, each click calling MethodToCall with its fixed state. Only the middle
        /// button depends on sensor equality.
        /// </summary>
        public static void CreateThreeButtonState(Tuple<SettingsAttribute, object, object> settingsAttribute, StackPanel PanelContainer, Label name, bool enableSetting)
        {
            bool pm101equal = true;


            if (settingsAttribute.Item2 is Powermeter.Sensor)
            {
                pm101equal = ((Powermeter.Sensor)settingsAttribute.Item2).GetPowerMeterSensorsEquality();
            }


            var borderSep = new Border();

            borderSep.BorderThickness = new Thickness(0.2);
            borderSep.BorderBrush = new SolidColorBrush(Colors.Gray);
            borderSep.Margin = new Thickness(5, -2, 0, 5);
            borderSep.Width = 150;
            borderSep.HorizontalAlignment = HorizontalAlignment.Left;

            // create the inner grid
            var grid = new Grid();
            grid.HorizontalAlignment = HorizontalAlignment.Left;

            var col0 = new ColumnDefinition();
            // Three Auto columns, each sized to a button 50 wide, fill the 150-wide border.
            col0.Width = new GridLength(50, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(col0);

            var col1 = new ColumnDefinition();
            col1.Width = new GridLength(50, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(col1);

            var col2 = new ColumnDefinition();
            col2.Width = new GridLength(50, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(col2);


            // add toggle button for: None
            var buttonNone = new System.Windows.Controls.Primitives.ToggleButton();


            // insert style
            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("ToggleButtonBorderless") as Style;
                buttonNone.Style = style;
            }

            buttonNone.Content = (LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToggleBtnLeft));
            buttonNone.Margin = new Thickness(0);
            buttonNone.Width = 50;
            buttonNone.Height = 23;
            buttonNone.FontSize = 12;
            buttonNone.ClipToBounds = false;
            // set first column
            Grid.SetColumn(buttonNone, 0);


            // add toggle button for: PM101
            var buttonPM101 = new System.Windows.Controls.Primitives.ToggleButton();

            // insert style
            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("ToggleButtonBorderless") as Style;
                buttonPM101.Style = style;
            }

            buttonPM101.Content = (LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToggleBtnMiddle));
            buttonPM101.Margin = new Thickness(0);
            buttonPM101.Width = 50;
            buttonPM101.Height = 23;
            buttonPM101.FontSize = 12;
            buttonPM101.ClipToBounds = false;
            // set second column
            Grid.SetColumn(buttonPM101, 1);


            // add toggle button for Sensor
            var buttonSensor = new System.Windows.Controls.Primitives.ToggleButton();

            // insert style
            if (Application.Current != null)
            {
                Style style = Application.Current.FindResource("ToggleButtonBorderless") as Style;
                buttonSensor.Style = style;
            }

            buttonSensor.Content = (LocalizationProvider.GetLocalizedValue(settingsAttribute.Item1.ToggleBtnRight));
            buttonSensor.Margin = new Thickness(0);
            buttonSensor.Width = 50;
            buttonSensor.Height = 23;
            buttonSensor.FontSize = 12;
            buttonSensor.ClipToBounds = false;
            // set third column
            Grid.SetColumn(buttonSensor, 2);


            // Only the middle Scope button is disabled when sensors differ; PEAK stays usable.
            buttonPM101.IsEnabled = pm101equal;


            // add buttons
            grid.Children.Add(buttonNone);
            grid.Children.Add(buttonPM101);
            grid.Children.Add(buttonSensor);

            // add grid styling for background and border
            grid.Background = new SolidColorBrush(Colors.Black);



            // add grid to border
            borderSep.Child = grid;







            try
            {
                var bindingNone = new Binding(settingsAttribute.Item1.Binding);
                bindingNone.Source = settingsAttribute.Item2;
                bindingNone.Mode = BindingMode.OneWay;
                bindingNone.Converter = new PM103PhotoStateToBool() { TrueValue = PM103PhotoState.CW };
                BindingOperations.SetBinding((ToggleButton)buttonNone, ToggleButton.IsCheckedProperty, bindingNone);


                if (pm101equal)
                {
                    var bindingPM101 = new Binding(settingsAttribute.Item1.Binding);
                    bindingPM101.Source = settingsAttribute.Item2;
                    bindingPM101.Mode = BindingMode.OneWay;
                    bindingPM101.Converter = new PM103PhotoStateToBool() { TrueValue = PM103PhotoState.Scope };
                    BindingOperations.SetBinding((ToggleButton)buttonPM101, ToggleButton.IsCheckedProperty, bindingPM101);
                }

                // The PEAK binding is set whether or not sensors are equal.
                var bindingSensor = new Binding(settingsAttribute.Item1.Binding);
                bindingSensor.Source = settingsAttribute.Item2;
                bindingSensor.Mode = BindingMode.OneWay;
                bindingSensor.Converter = new PM103PhotoStateToBool() { TrueValue = PM103PhotoState.PEAK };
                BindingOperations.SetBinding((ToggleButton)buttonSensor, ToggleButton.IsCheckedProperty, bindingSensor);
            }
            catch { }






            if (!String.IsNullOrEmpty(settingsAttribute.Item1.MethodToCall))
            {
                buttonNone.Click += (s, e) =>
                {
                    settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall).Invoke(settingsAttribute.Item2, new object[] { PM103PhotoState.CW });
                };

                if (pm101equal)
                {
                    buttonPM101.Click += (s, e) =>
                    {
                        settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall).Invoke(settingsAttribute.Item2, new object[] { PM103PhotoState.Scope });
                    };
                }

                buttonSensor.Click += (s, e) =>
                {
                    // No null check here: an unknown MethodToCall throws on click.
                    settingsAttribute.Item2.GetType().GetMethod(settingsAttribute.Item1.MethodToCall).Invoke(settingsAttribute.Item2, new object[] { PM103PhotoState.PEAK });
                };
            }




            //Binding for Visibility
            if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingVisibility))
            {
                var boolToVisConverter = new BooleanToVisibilityConverter();
                
                var bindingVisibility = new Binding(settingsAttribute.Item1.BindingVisibility);
                bindingVisibility.Source = settingsAttribute.Item2;
                bindingVisibility.Converter = boolToVisConverter;
                bindingVisibility.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(name, UIElement.VisibilityProperty, bindingVisibility);
                BindingOperations.SetBinding(borderSep, UIElement.VisibilityProperty, bindingVisibility);
            }

            // Binding for first container element: switch whole subpanel (name + control) off if not available/hidden
            if (PanelContainer.Children.Count == 1)
            {
                // bind visibility of PanelContainer to visibility of name
                var bindingVisibility = new Binding("Visibility");
                bindingVisibility.Source = name;
                bindingVisibility.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(PanelContainer, UIElement.VisibilityProperty, bindingVisibility);
            }

            // Binding for Enabling
            if (settingsAttribute.Item1.EnableDisabling)
            {
                // A setting disabled at build time never gets the enable binding; otherwise
                // BindingEnable, if given, decides.
                if (!enableSetting)
                {

                    grid.IsEnabled = enableSetting;
                    borderSep.ToolTip = (enableSetting) ? null : grid.ToolTip = LocalizationProvider.GetLocalizedValue("LoggingIsRunning");
                }
                else if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingEnable))
                {
                    var bindingEnable = new Binding(settingsAttribute.Item1.BindingEnable);
                    bindingEnable.Source = settingsAttribute.Item2;
                    bindingEnable.Mode = BindingMode.TwoWay;

                    BindingOperations.SetBinding(grid, UIElement.IsEnabledProperty, bindingEnable);
                }
            }
            else if (!String.IsNullOrEmpty(settingsAttribute.Item1.BindingEnable))
            {
                var bindingEnable = new Binding(settingsAttribute.Item1.BindingEnable);
                bindingEnable.Source = settingsAttribute.Item2;
                bindingEnable.Mode = BindingMode.TwoWay;

                BindingOperations.SetBinding(grid, UIElement.IsEnabledProperty, bindingEnable);
            }
            
            PanelContainer.Children.Add(borderSep);
        }
    }
}
