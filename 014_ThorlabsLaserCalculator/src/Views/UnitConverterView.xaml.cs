namespace Thorlabs.LaserCalculator.Views
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Infragistics.Controls.Editors;
    using ViewModels;

    /// <summary>
    /// Interaction logic for UnitConverterView.xaml
    /// </summary>
    public partial class UnitConverterView : UserControl
    {
        /// <summary>
        /// Number format with a point as decimal separator
        /// </summary>
        private static NumberFormatInfo numbInfo = new NumberFormatInfo() { NumberDecimalSeparator = "." };

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitConverterView"/> class.
        /// </summary>
        public UnitConverterView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Event changed power watt
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void PowerWattValueChanged(object sender, EventArgs e)
        {
            // The bound value also changes when the other field writes it back. Only a change made
            // while this input has keyboard focus is converted, which stops the two fields from
            // updating each other in a loop.
            if ((sender is XamNumericInput) && (sender as XamNumericInput).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;

                if (viewModel != null && viewModel.SelectedPowerIndex >= 0)
                {
                    // The logarithm is undefined for zero or negative power, so a fixed dBm value
                    // is shown instead.
                    if (0 >= viewModel.PowerInWatt)
                    {
                        viewModel.PowerIndBm = 99.990;
                    }
                    else
                    {
                        // The entered value is scaled to watts with the factor of the selected
                        // unit, then converted to milliwatts for dBm. For example, 1 W gives
                        // 10·log10(1000) = 30 dBm, and 1 mW gives 0 dBm.
                        viewModel.PowerIndBm = 10 * Math.Log10(1000 * (viewModel.PowerInWatt * viewModel.PowerUnits[viewModel.SelectedPowerIndex].Item2));
                    }
                }
            }
        }

        /// <summary>
        /// Event changed power dBm
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void PowerdBmValueChanged(object sender, EventArgs e)
        {
            if ((sender is XamNumericInput) && (sender as XamNumericInput).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
                if (viewModel != null && viewModel.SelectedPowerIndex >= 0)
                {
                    // The conversion from dBm to watts inverts the formula above. For example, 20
                    // dBm gives 10^2 / 1000 = 0.1 W.
                    double watt = (Math.Pow(10, viewModel.PowerIndBm / 10)) / 1000;
                    // The unit prefix is taken from the magnitude of the result, and the matching
                    // entry in the power unit list is searched by its display name. If no entry
                    // matches, neither the power nor the unit changes.
                    string unit = MathRanges.ComputeMeasurementUnitPrefixFromUnitToPico(watt) + "W";
                    int oldIndex = 0;
                    foreach (var power in viewModel.PowerUnits)
                    {
                        if (power.Item1.Equals(unit))
                        {
                            // The power is divided by the unit factor so that the displayed number
                            // fits the unit that is selected next.
                            viewModel.PowerInWatt = watt / power.Item2;
                            viewModel.SelectedPowerIndex = oldIndex;
                            break;
                        }

                        oldIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Event changed wavelength nanomater
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void WavelengthNanometerValueChanged(object sender, EventArgs e)
        {
            if ((sender is XamNumericInput) && (sender as XamNumericInput).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;

                if (viewModel != null)
                {
                    // Every other unit is proportional or inversely proportional to the
                    // wavelength, so a zero is not divided by. Instead all wavelength fields are
                    // reset together.
                    if (viewModel.WavelengthNanometer != 0)
                    {
                        // The other fields are derived from nanometres, using the constants of the
                        // view model.
                        viewModel.WavelengthMicrometer = viewModel.WavelengthNanometer / 1000;
                        viewModel.WavelengthCentimeterInvert = viewModel.NanometerInCentimeter / viewModel.WavelengthNanometer;
                        viewModel.WavelengthTerahertz = viewModel.OneTeraherztInMeter / (viewModel.WavelengthNanometer / viewModel.NanoFactor);
                        // The energy in eV follows from the frequency that was just computed, so
                        // this line must stay after the terahertz line.
                        viewModel.WavelengthElectronVolt = viewModel.WavelengthTerahertz * viewModel.OneTeraherztIneV;
                    }
                    else
                    {
                        viewModel.SetWavelengthvaluesToZero();
                    }
                }
            }
        }

        /// <summary>
        /// Event changed wavelength micrometer
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void WavelengthMicrometerValueChanged(object sender, EventArgs e)
        {
            if ((sender is XamNumericInput) && (sender as XamNumericInput).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;

                if (viewModel != null)
                {
                    if (viewModel.WavelengthMicrometer != 0)
                    {
                        viewModel.WavelengthNanometer = viewModel.WavelengthMicrometer * 1000;
                        viewModel.WavelengthCentimeterInvert = viewModel.NanometerInCentimeter / viewModel.WavelengthNanometer;
                        viewModel.WavelengthTerahertz = viewModel.OneTeraherztInMeter / (viewModel.WavelengthNanometer / viewModel.NanoFactor);
                        viewModel.WavelengthElectronVolt = viewModel.WavelengthTerahertz * viewModel.OneTeraherztIneV;
                    }
                    else
                    {
                        viewModel.SetWavelengthvaluesToZero();
                    }
                }
            }
        }

        /// <summary>
        /// Event changed wavelength cm^(-1)
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void WavelengthCentimeterInvertedValueChanged(object sender, EventArgs e)
        {
            if ((sender is XamNumericInput) && (sender as XamNumericInput).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;

                if (viewModel != null)
                {
                    if (viewModel.WavelengthCentimeterInvert != 0)
                    {
                        // The wavenumber is inverse to the wavelength, so the nanometre value is
                        // computed first and every other unit is derived from it.
                        viewModel.WavelengthNanometer = viewModel.NanometerInCentimeter / viewModel.WavelengthCentimeterInvert;
                        viewModel.WavelengthMicrometer = viewModel.WavelengthNanometer / 1000;
                        viewModel.WavelengthTerahertz = viewModel.OneTeraherztInMeter / (viewModel.WavelengthNanometer / viewModel.NanoFactor);
                        viewModel.WavelengthElectronVolt = viewModel.WavelengthTerahertz * viewModel.OneTeraherztIneV;
                    }
                    else
                    {
                        viewModel.SetWavelengthvaluesToZero();
                    }
                }
            }
        }

        /// <summary>
        /// Event changed wavelength THz
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void WavelengthTerahertzValueChanged(object sender, EventArgs e)
        {
            if ((sender is XamNumericInput) && (sender as XamNumericInput).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;

                if (viewModel != null)
                {
                    if (viewModel.WavelengthTerahertz != 0)
                    {
                        // Frequency is inverse to the wavelength, so nanometres are recovered by
                        // dividing by the frequency and scaling the metres back up.
                        viewModel.WavelengthNanometer = viewModel.OneTeraherztInMeter / viewModel.WavelengthTerahertz * viewModel.NanoFactor;
                        viewModel.WavelengthMicrometer = viewModel.WavelengthNanometer / 1000;
                        viewModel.WavelengthCentimeterInvert = viewModel.NanometerInCentimeter / viewModel.WavelengthNanometer;
                        viewModel.WavelengthElectronVolt = viewModel.WavelengthTerahertz * viewModel.OneTeraherztIneV;
                    }
                    else
                    {
                        viewModel.SetWavelengthvaluesToZero();
                    }
                }
            }
        }

        /// <summary>
        /// Event changed wavelength eV
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void WavelengthElectronvoltValueChanged(object sender, EventArgs e)
        {
            if ((sender is XamNumericInput) && (sender as XamNumericInput).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;

                if (viewModel != null)
                {
                    if (viewModel.WavelengthElectronVolt != 0)
                    {
                        // The frequency is set first because the nanometre value below is derived
                        // from it.
                        viewModel.WavelengthTerahertz = viewModel.WavelengthElectronVolt / viewModel.OneTeraherztIneV;
                        viewModel.WavelengthNanometer = viewModel.OneTeraherztInMeter / viewModel.WavelengthTerahertz * viewModel.NanoFactor;
                        viewModel.WavelengthMicrometer = viewModel.WavelengthNanometer / 1000;
                        viewModel.WavelengthCentimeterInvert = viewModel.NanometerInCentimeter / viewModel.WavelengthNanometer;
                    }
                    else
                    {
                        viewModel.SetWavelengthvaluesToZero();
                    }
                }
            }
        }

        /// <summary>
        /// Mouse down: open power unit popup 
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void PowerUnitMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.powerUnitsPopup.IsOpen = true;
        }

        /// <summary>
        /// Mouse down: close power unit popup and recalculate
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void powerUnitSelected(object sender, MouseButtonEventArgs e)
        {
            this.powerUnitsPopup.IsOpen = false;
            UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
            // Changing the unit keeps the entered number and reinterprets it in the new unit. Only
            // the dBm value is recomputed. A negative index, meaning nothing is selected, is
            // skipped because it would make the list lookup fail.
            if (viewModel != null && viewModel.SelectedPowerIndex >= 0)
            {
                if (0 >= viewModel.PowerInWatt)
                {
                    viewModel.PowerIndBm = 99.990;
                }
                else
                {
                    viewModel.PowerIndBm = 10 * Math.Log10(1000 * (viewModel.PowerInWatt * viewModel.PowerUnits[viewModel.SelectedPowerIndex].Item2));
                }
            }
        }

        /// <summary>
        /// Mouse down: open power unit popup 
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void PowerUnitMouseDown2(object sender, MouseButtonEventArgs e)
        {
            this.powerUnitsPopup2.IsOpen = true;
        }

        /// <summary>
        /// Mouse down: close power unit popup and recalculate
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void powerUnitSelected2(object sender, MouseButtonEventArgs e)
        {
            this.powerUnitsPopup2.IsOpen = false;
            UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
            if (viewModel != null && viewModel.SelectedPowerIndex2 >= 0)
            {
                // Choosing a new unit for the power field counts as editing that field, so photon
                // flux is recomputed from power.
                viewModel.LastChangedPower2 = true;
                viewModel.RunCalculationPowerToPhotonFlux();
            }
        }

        /// <summary>
        /// Event changed power watt
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void PowerChanged2(object sender, EventArgs e)
        {
            // This handler runs only for a numeric input that has keyboard focus. Power2Focus
            // reaches it through a focus event, which passes this check.
            if ((sender is XamNumericInput) && (sender as XamNumericInput).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
                if (viewModel != null)
                {
                    viewModel.LastChangedPower2 = true;
                    viewModel.RunCalculationPowerToPhotonFlux();
                }
            }
        }

        /// <summary>
        /// Event gotfocus power watt
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void Power2Focus(object sender, RoutedEventArgs e)
        {
            this.PowerChanged2(sender, e);
        }

        /// <summary>
        /// Event changed wavelength nm
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void WavelengthNanoChanged(object sender, EventArgs e)
        {
            if ((sender is XamNumericInput) && (sender as XamNumericInput).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;

                if (viewModel != null)
                {
                    // A wavelength change recomputes whichever field was not edited last, so the
                    // value typed by the user is kept.
                    if (viewModel.LastChangedPower2)
                    {
                        viewModel.RunCalculationPowerToPhotonFlux();
                    }
                    else
                    {
                        viewModel.RunCalculationPhotonFluxToPower();
                    }
                }
            }
        }

        /// <summary>
        /// Event gotfocus wavelength nm
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        private void WavelengthNanoFocus(object sender, RoutedEventArgs e)
        {
            // Focus reuses the change handler, so entering the wavelength field already recomputes
            // with the current direction.
            this.WavelengthNanoChanged(sender, e);
        }

        /// <summary>
        /// Handles the PreviewTextInput event of the PowerWatt2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TextCompositionEventArgs"/> instance containing the event data.</param>
        private void PowerWatt2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Keystrokes are filtered before they reach the text. Pasted text does not raise this
            // event and is therefore not checked here.
            e.Handled = !IsTextAllowed((sender as TextBox).Text, e.Text, (sender as TextBox).CaretIndex);
        }

        /// <summary>
        /// Handles the TextChanged event of the PowerWatt2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void PowerWatt2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only changes made by typing while the box has focus start a calculation. Text set
            // from the view model or by the buttons does not recompute here, which avoids a loop
            // between the two fields.
            if (sender is TextBox && (sender as TextBox).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;

                if (viewModel != null)
                {
                    viewModel.LastChangedPower2 = true;
                    viewModel.RunCalculationPowerToPhotonFlux();
                }
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the PowerWatt2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PowerWatt2_LostFocus(object sender, RoutedEventArgs e)
        {
            UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
            if (viewModel != null)
            {
                double value;
                // Empty or unparsable text on leaving the box is replaced with a parseable zero in
                // exponent form, so the step buttons and the calculation always find a number they
                // can read.
                if (string.IsNullOrEmpty(viewModel.PowerWatt2Input) || !double.TryParse(viewModel.PowerWatt2Input, NumberStyles.Float, numbInfo, out value))
                {
                    viewModel.PowerWatt2Input = "0.0e10";
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the DecreasePowerWatt2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DecreasePowerWatt2(object sender, RoutedEventArgs e)
        {
            UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
            double currentValue = 0;
            if (viewModel != null && !string.IsNullOrEmpty(viewModel.PowerWatt2Input) && double.TryParse(viewModel.PowerWatt2Input, NumberStyles.Float, numbInfo, out currentValue))
            {
                // Text in exponent form is stepped by one unit of its own exponent. For "2e6" one
                // click gives 3e6 instead of 2000001, so the step stays visible at every
                // magnitude.
                if (viewModel.PowerWatt2Input.ToLower().Contains('e'))
                {
                    currentValue -= GetFacotrForE(viewModel.PowerWatt2Input);
                }
                else
                {
                    currentValue -= 1;
                }

                // Results above 1000 are written with five significant digits and a lowercase 'e',
                // so the exponent form survives and the next click again steps by the exponent.
                // For example, 3e6 - 1e6 = 2000000 is written as "2e+06", and the sign after the
                // 'e' still parses.
                if (currentValue > 1000)
                {
                    // Value is too high
                    viewModel.PowerWatt2Input = currentValue.ToString("G5", numbInfo).ToLower();
                }
                else if (viewModel.PowerWatt2Input.ToLower().Contains('e'))
                {
                    // Input in exponent form keeps its significant digits, so small powers are
                    // not rounded away.
                    viewModel.PowerWatt2Input = currentValue.ToString("G5", numbInfo).ToLower();
                }
                else
                {
                    // Other values up to 1000 are written with two decimals and no exponent, so
                    // after this the buttons step by 1.
                    viewModel.PowerWatt2Input = currentValue.ToString("F2", numbInfo);
                }

                // The flag records which field was edited last. The wavelength handler uses it to
                // choose the direction of the recalculation.
                viewModel.LastChangedPower2 = true;
                viewModel.RunCalculationPowerToPhotonFlux();
            }
        }

        /// <summary>
        /// Handles the Click event of the IncreasePowerWatt2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void IncreasePowerWatt2(object sender, RoutedEventArgs e)
        {
            UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
            double currentValue = 0;
            if (viewModel != null && !string.IsNullOrEmpty(viewModel.PowerWatt2Input) && double.TryParse(viewModel.PowerWatt2Input, NumberStyles.Float, numbInfo, out currentValue))
            {
                if (viewModel.PowerWatt2Input.ToLower().Contains('e'))
                {
                    currentValue += GetFacotrForE(viewModel.PowerWatt2Input);
                }
                else
                {
                    currentValue += 1;
                }

                if (currentValue > 1000)
                {
                    // Value is too high
                    viewModel.PowerWatt2Input = currentValue.ToString("G5", numbInfo).ToLower();
                }
                else if (viewModel.PowerWatt2Input.ToLower().Contains('e'))
                {
                    viewModel.PowerWatt2Input = currentValue.ToString("G5", numbInfo).ToLower();
                }
                else
                {
                    viewModel.PowerWatt2Input = currentValue.ToString("F2", numbInfo);
                }

                viewModel.LastChangedPower2 = true;
                viewModel.RunCalculationPowerToPhotonFlux();
            }
        }

        /// <summary>
        /// Handles the PreviewTextInput event of the PhotonFlux control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TextCompositionEventArgs"/> instance containing the event data.</param>
        private void PhotonFlux_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed((sender as TextBox).Text, e.Text, (sender as TextBox).CaretIndex);
        }

        /// <summary>
        /// Handles the TextChanged event of the PhotonFlux control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void PhotonFlux_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox && (sender as TextBox).IsKeyboardFocusWithin)
            {
                UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;

                if (viewModel != null)
                {
                    // Typing a photon flux makes flux the source of the calculation, so power is
                    // derived from it.
                    viewModel.LastChangedPower2 = false;
                    viewModel.RunCalculationPhotonFluxToPower();
                }
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the PhotonFlux control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PhotonFlux_LostFocus(object sender, RoutedEventArgs e)
        {
            UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
            if (viewModel != null)
            {
                double value;
                // Empty or invalid flux text is replaced with a parseable zero, for the same
                // reason as with the power field.
                if (string.IsNullOrEmpty(viewModel.PhotonFluxInput) || !double.TryParse(viewModel.PhotonFluxInput, NumberStyles.Float, numbInfo, out value))
                {
                    viewModel.PhotonFluxInput = "0.0e10";
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the DecreasePhotonFlux control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DecreasePhotonFlux(object sender, RoutedEventArgs e)
        {
            UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
            double currentValue = 0;
            if (viewModel != null && !string.IsNullOrEmpty(viewModel.PhotonFluxInput) && double.TryParse(viewModel.PhotonFluxInput, NumberStyles.Float, numbInfo, out currentValue))
            {
                if (viewModel.PhotonFluxInput.ToLower().Contains('e'))
                {
                    currentValue -= GetFacotrForE(viewModel.PhotonFluxInput);
                }
                else
                {
                    currentValue -= 1;
                }

                if (currentValue > 1000)
                {
                    // Value is too high
                    viewModel.PhotonFluxInput = currentValue.ToString("G5", numbInfo).ToLower();
                }
                else if (viewModel.PhotonFluxInput.ToLower().Contains('e'))
                {
                    viewModel.PhotonFluxInput = currentValue.ToString("G5", numbInfo).ToLower();
                }
                else
                {
                    viewModel.PhotonFluxInput = currentValue.ToString("F2", numbInfo);
                }

                viewModel.LastChangedPower2 = false;
                viewModel.RunCalculationPhotonFluxToPower();
            }
        }

        /// <summary>
        /// Handles the Click event of the IncreasePhotonFlux control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void IncreasePhotonFlux(object sender, RoutedEventArgs e)
        {
            UnitConverterViewModel viewModel = this.DataContext as UnitConverterViewModel;
            double currentValue = 0;
            if (viewModel != null && !string.IsNullOrEmpty(viewModel.PhotonFluxInput) && double.TryParse(viewModel.PhotonFluxInput, NumberStyles.Float, numbInfo, out currentValue))
            {
                if (viewModel.PhotonFluxInput.ToLower().Contains('e'))
                {
                    currentValue += GetFacotrForE(viewModel.PhotonFluxInput);
                }
                else
                {
                    currentValue += 1;
                }

                if (currentValue > 1000)
                {
                    // Value is too high
                    viewModel.PhotonFluxInput = currentValue.ToString("G5", numbInfo).ToLower();
                }
                else if (viewModel.PhotonFluxInput.ToLower().Contains('e'))
                {
                    viewModel.PhotonFluxInput = currentValue.ToString("G5", numbInfo).ToLower();
                }
                else
                {
                    viewModel.PhotonFluxInput = currentValue.ToString("F2", numbInfo);
                }

                viewModel.LastChangedPower2 = false;
                viewModel.RunCalculationPhotonFluxToPower();
            }
        }

        /// <summary>
        /// Determines whether [is text allowed] [the specified old content].
        /// </summary>
        /// <param name="oldContent">Old content</param>
        /// <param name="text">Text to check</param>
        /// <param name="index">Index</param>
        /// <returns><c>true</c> if the specified text is valid; otherwise, <c>false</c>.</returns>
        private static bool IsTextAllowed(string oldContent, string text, int index)
        {
            double value = 0;

            // An 'e' is accepted only once, and only after the decimal point if there is one. With
            // "1.5" and the caret at 0, "e" is refused because the exponent would sit in front of
            // the mantissa.
            if (oldContent.ToLower().Count(f => f == 'e') == 0 && text.ToLower().Equals("e"))
            {
                if (oldContent.Contains('.'))
                {
                    int indexPoint = oldContent.IndexOf('.');
                    return index > indexPoint;
                }

                return true;
            }

            // A point is accepted only once, and only in front of an existing exponent. With "2e5"
            // and the caret at 1, "." gives "2.e5"; with the caret at 3 it is refused.
            if (oldContent.Count(f => f == '.') == 0 && text.Equals("."))
            {
                if (oldContent.ToLower().Contains('e'))
                {
                    int indexExponent = oldContent.ToLower().IndexOf('e');
                    return index < indexExponent;
                }

                return true;
            }

            // A leading minus is allowed only at the caret position 0 and only when the text does
            // not already start with one.
            if (oldContent.Count(f => f == '-') < 2 && text.Equals("-") && !oldContent.StartsWith("-") && index == 0)
            {
                return true;
            }

            // The second allowed minus is the exponent sign. It must go directly after the 'e'
            // unless a minus already stands there. When the 'e' is the last character, the caret
            // may also sit just before it or at the end.
            if (oldContent.Count(f => f == '-') < 2 && text.Equals("-") && oldContent.ToLower().Contains('e'))
            {
                int indexKeyOfExponent = oldContent.ToLower().IndexOf('e') + 1;
                if (indexKeyOfExponent < oldContent.Length)
                {
                    if (oldContent[indexKeyOfExponent] != '-' && indexKeyOfExponent == index)
                    {
                        return true;
                    }
                }
                else
                {
                    if (indexKeyOfExponent == oldContent.Length)
                    {
                        if (index >= indexKeyOfExponent - 1)
                        {
                            return true;
                        }
                    }
                }
            }

            // Anything else must parse on its own as a number, so single digits pass and letters
            // other than 'e' are refused. The check sees only the typed fragment, not the
            // resulting text.
            return double.TryParse(text, NumberStyles.Float, numbInfo, out value);
        }

        /// <summary>
        /// Gets the factor for pow10.
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>Factor for pow10</returns>
        private static double GetFacotrForE(string input)
        {
            string power = input.ToLower();
            if (!power.Contains('e'))
            {
                return 1;
            }

            // The exponent is read from the character after the first 'e' to the end. For "3.2e-4"
            // this is "-4", so the step becomes 10^-4 = 0.0001.
            int index = power.IndexOf('e') + 1;
            string strToParse = power.Substring(index, power.Length - index);
            double value;
            if (double.TryParse(strToParse, NumberStyles.Float, numbInfo, out value))
            {
                return System.Math.Pow(10, value);
            }

            // A missing or unparsable exponent, such as "5e" while typing, falls back to a step of
            // 1.
            return 1;
        }
    }
}
