/*
 * Runs a step-by-step wizard that records user calibration points for the power meter's sensor.
 * The steps are slot selection (Index 0), author name (1), zero adjust (2), up to eight
 * measurement entries (3 to 10) and save (11). Every navigation handler first hides all panels and
 * buttons, then shows those for the new step, which is kept in actualStep. MeasurePower averages
 * sensor readings on a background task, derives a correction factor from the user's reference
 * power, and checks it against limits and against wavelengths already used. Saving and closing are
 * raised as events for the host, and the DataContext must be a UserCalibration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Controls.Editors;
using Powermeter;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Devices.ViewModels;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.SharedResources.Converters;


namespace Thorlabs.PMGUI.Devices.Views
{
    public partial class CalibrationWizard : UserControl
    {
        /// <summary>
        /// Ordered steps shown in StepsList. For every step except the last, Index equals the
        /// position in the collection, which NextStep and DeleteEntry rely on. The last step is
        /// always the save step with Index 11.
        /// </summary>
        public ObservableCollection<WizardStep> WizardSteps { get; }
        /// <summary>
        /// Rows for the save summary, rebuilt by ReloadPointsToSave: wavelength, power text with
        /// unit, reference text with unit, correction factor, error flag and message.
        /// </summary>
        public ObservableCollection<Tuple<double, string, string, double, bool, string>> StepsToSave { get; }

        /// <summary>
        /// Brushes assigned to WizardStep.ColorState: gray for an entry that is not (or no longer)
        /// valid, blue for a completed step.
        /// </summary>
        private SolidColorBrush colorDisabled = new SolidColorBrush(Colors.DarkGray);
        private SolidColorBrush colorValid = new SolidColorBrush(Colors.CornflowerBlue);

        private WizardStep actualStep;

        /// <summary>
        /// Multiplier applied to every raw sensor reading in MeasurePower and in the live loop.
        /// ComputedActualCorrectionFactor sets it by interpolating over WavesAndCorrFactors, and
        /// LoadUserCalData resets it to 1 for non-user calibrations.
        /// </summary>
        private double actualUsedCorrectionFactor = 1f;
        /// <summary>
        /// Wavelength/factor pairs copied from the active user calibration. The interpolation
        /// search only finds the right bracket when these are in ascending wavelength order.
        /// </summary>
        private List<Tuple<double,double>> WavesAndCorrFactors = new List<Tuple<double, double>>();

        /// <summary>
        /// Sensor wavelength read in Initialize; each new entry step starts with this wavelength.
        /// </summary>
        private double defaultWavelength;
        private bool measVoltage;
        /// <summary>
        /// Written on the UI thread and polled by the background loop in StartLiveMeasurement, so
        /// the flag is volatile to make the change visible across threads.
        /// </summary>
        private volatile bool runLiveMeasurement; 
        /// <summary>
        /// Measurement type the sensor had before live measurement switched it to Current or
        /// Voltage. StopLiveMeasurement restores it when non-empty.
        /// </summary>
        private string oldMeasurementType = string.Empty;
        /// <summary>
        /// True while navigation code writes step values into the inputs. The ValueChanged handlers
        /// return early then, so restoring a step does not count as a user edit and does not
        /// invalidate the step.
        /// </summary>
        private bool onSelecting;

        /// <summary>
        /// Cap on entry steps. With three fixed leading steps, eight entries fill indices 3 to 10
        /// and leave 11 for the save step.
        /// </summary>
        private const int MAX_NUMBER_ENTRIES = 8;

        private IMessenger logger;


        #region ### Constructor ###

        /// <summary>
        /// Binds both collections to their lists and sets Language from the localization culture so
        /// the XAML formats numbers in that culture. Initialize is deferred to Loaded because it
        /// needs the DataContext.
        /// </summary>
        public CalibrationWizard()
        {
            InitializeComponent();
            this.WizardSteps = new ObservableCollection<WizardStep>();
            this.StepsToSave = new ObservableCollection<Tuple<double, string, string, double, bool, string>>();
            this.StepsList.ItemsSource = this.WizardSteps;
            this.SupportPoints.ItemsSource = this.StepsToSave;
            Loaded += CalibrationWizardLoaded;
            this.Language = XmlLanguage.GetLanguage(WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.Name);
        }

        private void CalibrationWizardLoaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        /// <summary>
        /// Rebuilds the step list to the three fixed steps, one entry and save, then picks where to
        /// start. If a slot matches the active calibration, that slot is restored. Otherwise the
        /// first empty slot is used, and if there is none the wizard opens at slot selection.
        /// Cancel calls it again to reset.
        /// </summary>
        private void Initialize()
        {
            // Without a DataContext nothing is reset; the steps and panels keep their current
            // state.
            if (DataContext == null)
                return;
            // Requires the DataContext to be a UserCalibration; the entry steps use this sensor
            // wavelength as their starting value.
            defaultWavelength = (DataContext as UserCalibration).PowerMeter.Sensor.Wavelength.Value;
            
            WizardSteps.Clear();
            WizardSteps.Add(new WizardStep { Name = LocalizationProvider.GetLocalizedValue("SelectSlot"), Index = 0, Selected = true});
            WizardSteps.Add(new WizardStep { Name = LocalizationProvider.GetLocalizedValue("EnterName"), Index = 1 });
            WizardSteps.Add(new WizardStep { Name = LocalizationProvider.GetLocalizedValue("ZeroAdjust"), Index = 2 });
            // Only one entry exists at first. AddEntry inserts further entries before the save
            // step.
            WizardSteps.Add(new WizardStep { Name = "1. " + LocalizationProvider.GetLocalizedValue("Entry"), Index = 3, Class = "Entry", Wavelength = defaultWavelength });
            // The save step always carries Index 11, whatever its position, and navigation
            // recognizes it by that number.
            WizardSteps.Add(new WizardStep { Name = LocalizationProvider.GetLocalizedValue("Save"), Index = 11, LastItem = true });

            this.PowerLabel.Content = LocalizationProvider.GetLocalizedValue("Power") + " (mW)";
            this.ReferenceLabel.Content = LocalizationProvider.GetLocalizedValue("Reference") + " (mW)";

            CollapsePanels();

            if (DataContext is UserCalibration calCollection)
            {
                measurementName.Content = LocalizationProvider.GetLocalizedValue("ActualPower");
                
                // Photodiodes are zeroed on current and other sensors on voltage; this choice sets
                // the zero-adjust label.
                if (calCollection.PowerMeter.Sensor is Photodiode)
                {
                    measVoltage = false;
                    zeroLabel.Text = LocalizationProvider.GetLocalizedValue("ZeroCurrent");
                }
                else
                {
                    measVoltage = true;
                    zeroLabel.Text = LocalizationProvider.GetLocalizedValue("ZeroVoltage");
                }
               
                bool restoreSlot = false;
                // Placeholder that marks an empty slot; blank serial numbers are normalized to it
                // below.
                string emptySerialNumber = "-------";
                int slotCounterToRestore = 0;

                // Deselects every slot and looks for one whose serial is real and matches both the
                // serial and the Index of the active calibration. If several match, the last one
                // wins.
                for (int idx = 0; idx < calCollection.UserCalibrations.Count; idx++)
                {
                    if (!string.IsNullOrEmpty(calCollection.UserCalibrations[idx].Serialnumber) && !calCollection.UserCalibrations[idx].Serialnumber.Equals(emptySerialNumber) && calCollection.UserCalibrations[idx].Serialnumber.Equals(calCollection.ActualUserCalibration.Serialnumber) && calCollection.UserCalibrations[idx].Index == calCollection.ActualUserCalibration.Index)
                    {
                        restoreSlot = true;
                        slotCounterToRestore = idx;
                    }
                    calCollection.UserCalibrations[idx].Selected = false;
                }
                
                // No matching slot, so the first empty one is claimed. Slot Index values are
                // treated as 1-based: for example, a first empty slot with Index 3 is read back as
                // UserCalibrations[2]. A usedSlot of 0 means no empty slot was found.
                if (!restoreSlot)
                {
                    int usedSlot = 0;
                    for (int idx = 0; idx < calCollection.UserCalibrations.Count; idx++)
                    {
                        if (string.IsNullOrEmpty(calCollection.UserCalibrations[idx].Serialnumber) || calCollection.UserCalibrations[idx].Serialnumber.Equals(emptySerialNumber))
                        {
                            // Fills the serial, author and date of every empty slot with the
                            // placeholder, not only the chosen one.
                            calCollection.UserCalibrations[idx].Serialnumber = emptySerialNumber;
                            calCollection.UserCalibrations[idx].Author = emptySerialNumber;
                            calCollection.UserCalibrations[idx].Date = emptySerialNumber;
                            if (usedSlot == 0)
                            {
                                calCollection.UserCalibrations[idx].Selected = true;
                                usedSlot = calCollection.UserCalibrations[idx].Index;
                            }
                        }
                    }

                    if (usedSlot != 0)
                    {
                        // The active calibration becomes a new SensorCal built from the chosen
                        // slot. It takes the current filter position, and its correction points
                        // are cleared so the wizard starts with none.
                        calCollection.ActualUserCalibration = new SensorCal(calCollection.UserCalibrations[usedSlot - 1]);
                        calCollection.ActualUserCalibration.FilterPosition = (ushort)calCollection.FilterPosition;
                        calCollection.ActualUserCalibration.WavelenghtCorrFcts.Clear();
                        calCollection.UserCalibrations[usedSlot-1].Selected = true;
                        
                        // The slot was chosen automatically, so step 0 is marked unused. Step 1
                        // then hides its Back button, and BackStep shows no slot panel.
                        actualStep = WizardSteps[0];
                        actualStep.IsUSed = false;
                        actualStep = WizardSteps[1];
                        actualStep.Selected = true;
                        enterNamePanel.Visibility = Visibility.Visible;

                        // Pre-fills the author box from the power meter settings when an author is
                        // stored there.
                        if (calCollection.PowerMeter.Settings != null && !string.IsNullOrEmpty((calCollection.PowerMeter.Settings as PowermeterSettings).Author))
                        {
                            autorName.Text = (calCollection.PowerMeter.Settings as PowermeterSettings).Author;
                        }
                    }
                    else
                    {
                        // Every slot is occupied, so the first slot is pre-selected and the wizard
                        // opens at slot selection for the user to choose.
                        if (calCollection.UserCalibrations.Count > 0)
                        {
                            calCollection.UserCalibrations[0].Selected = true;
                        }
                        actualStep = WizardSteps[0];
                        selecIndexPanel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // Restores the matching slot and jumps straight to the name step, marking slot
                    // selection unused as in the empty-slot case.
                    calCollection.UserCalibrations[slotCounterToRestore].Selected = true;
                    actualStep = WizardSteps[0];
                    actualStep.IsUSed = false;
                    actualStep = WizardSteps[1];
                    actualStep.Selected = true;
                    enterNamePanel.Visibility = Visibility.Visible;

                    if (calCollection.PowerMeter.Settings != null && !string.IsNullOrEmpty((calCollection.PowerMeter.Settings as PowermeterSettings).Author))
                    {
                        autorName.Text = (calCollection.PowerMeter.Settings as PowermeterSettings).Author;
                    }
                }

                // The opening step shows only the Next button.
                CollapseButtons();
                this.NextBtn.Visibility = Visibility.Visible;
                this.NextBtn.IsEnabled = true;
            }
            else
            {
                // When the DataContext is not a UserCalibration, only this error appears: no panel
                // is revealed and no buttons change.
                MessageBox.Show(Application.Current.MainWindow, LocalizationProvider.GetLocalizedValue("CalOpenWinError"), "Optical Parameter Monitor", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Gives the reference input the localization culture so its parsing and decimal
            // separator match the other displays.
            if(this.referenceInput != null)
            {
                referenceInput.Language = XmlLanguage.GetLanguage(WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.IetfLanguageTag);
                referenceInput.FormatProvider = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture;
                referenceInput.UpdateLayout();
            }
        }

        #endregion


        #region ### Selecting the measurement points ###

        /// <summary>
        /// Shows the panel and buttons for the given step. Callers hide all panels and buttons
        /// first. onSelecting stays true throughout so that writing the step's wavelength and
        /// reference into the inputs does not invalidate it.
        /// </summary>
        private void UpdateforNewStep(WizardStep step)
        {
            onSelecting = true;

            foreach (WizardStep wz in WizardSteps)
                wz.Selected = false;

            step.Selected = true;

            if (step.Index == 0)
            {
                selecIndexPanel.Visibility = Visibility.Visible;
                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;
                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = true;
            }
            else if (step.Index == 1)
            {
                enterNamePanel.Visibility = Visibility.Visible;
                
                // The Back button appears only if slot selection was actually used; otherwise
                // there is nothing to go back to.
                if (WizardSteps[0].IsUSed)
                {
                    BackBtn.Visibility = Visibility.Visible;
                    BackBtn.IsEnabled = true;
                }
                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = true;
            }
            else if (step.Index == 2)
            {
                zeroAdjustPanel.Visibility = Visibility.Visible;
                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;
               
                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = true;
            }
            else if (step.Index > 2 && step.Index < 11)
            {
                // Selects the unit item that matches the step. If the selection changes, SetUnit
                // runs with the old and new units equal, so only the power factor and the labels
                // change, not the stored values. If no item matches, the selection is left as it
                // is.
                for (int i = 0; i < unitSelection.Items.Count; i++)
                {
                    if (((unitSelection.Items[i] as ComboBoxItem).Content.ToString().Equals(step.PowerUnit)))
                    {
                        unitSelection.SelectedIndex = i;
                        break;
                    }
                }

                // Live Wavelength
                this.wavelenghtInput.Value = step.Wavelength;
                this.referenceInput.Value = step.Reference;

                // Sends the step's wavelength to the sensor and recomputes the interpolated factor
                // used for new readings.
                SetSelectedWavelength();

                // Live power
                this.powerDisplay.Text = step.PowerConverted.ToString("F3", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                this.correctionFactorDisplay.Text = step.CorrectionFactor.ToString("F4", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                
                // Fail/Pass
                this.Message.Text = step.ErrorMessage;
                this.ImgPass.Visibility = Visibility.Hidden;
                this.ImgError.Visibility = Visibility.Hidden;

                // An icon appears only when the step has a message, and the Error flag decides
                // which one.
                if (!string.IsNullOrEmpty(this.Message.Text))
                {
                    if (step.Error)
                        this.ImgError.Visibility = Visibility.Visible;
                    else
                        this.ImgPass.Visibility = Visibility.Visible;
                }
                
                measurePanel.Visibility = Visibility.Visible;

                // The power factor converts watts to the display unit. For example, 0.0025 W in mW
                // gives 0.0025 × 1000 = 2.5.
                if (step.PowerUnit.Equals("W"))
                    step.PowerFactor = 1.0f;
                if (step.PowerUnit.Equals("mW"))
                    step.PowerFactor = 1000.0f;
                if (step.PowerUnit.Equals("µW"))
                    step.PowerFactor = 1.0E+6;

                // Add is offered only on the last entry (position Count-2) below index 10, and
                // only once that entry is valid. With one entry at index 3 and Count 5, 3 == 5-2,
                // so Add follows IsValid.
                if (step.Index == WizardSteps.Count - 2 && step.Index < 10)
                    AddEntryBtn.IsEnabled = step.IsValid;
                // Count above 5 means at least two entries (four fixed steps plus entries), so
                // Delete never removes the only entry.
                if (step.Index > 2 && WizardSteps.Count > 5)
                    DeleteEntryBtn.IsEnabled = true;

                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;

                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = step.IsValid;
            }
            else if (step.Index == 11)
            {
                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;
                this.savePanel.Visibility = Visibility.Visible;
                ReloadPointsToSave();
                // ReloadPointsToSave clears Selected on every step, so the save step is selected
                // again afterwards.
                step.Selected = true;
            }
            onSelecting = false;
        }

        /// <summary>
        /// Click handler for the step list. The button's DataContext is the step, so any step can
        /// be opened directly; other senders are ignored.
        /// </summary>
        private void SelectStep(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (!(btn?.DataContext is WizardStep selectedItem))
                return;

            CollapsePanels();
            CollapseButtons();

            actualStep = selectedItem;
            UpdateforNewStep(actualStep);
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the panels keep their layout space.
        /// </summary>
        private void CollapsePanels()
        {
            selecIndexPanel.Visibility = Visibility.Hidden;
            enterNamePanel.Visibility = Visibility.Hidden;
            zeroAdjustPanel.Visibility = Visibility.Hidden;
            measurePanel.Visibility = Visibility.Hidden;
            savePanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Baseline for every navigation: both buttons are hidden and every action disabled until
        /// the new step turns them back on.
        /// </summary>
        private void CollapseButtons()
        {
            DeleteEntryBtn.IsEnabled = false;
            AddEntryBtn.IsEnabled = false;
            BackBtn.Visibility = Visibility.Hidden;
            BackBtn.IsEnabled = false;
            NextBtn.Visibility = Visibility.Hidden;
            NextBtn.IsEnabled = false;
        }

        /// <summary>
        /// Counts valid entry steps (positions 3 to Count-2). Confirmation is asked only when more
        /// than one is valid, so a single measured entry is dropped without a prompt.
        /// </summary>
        private void Cancel(object sender, RoutedEventArgs e)
        {
            int validCouter = 0;

            for (int i = 3; i < WizardSteps.Count - 1; i++)
            {
                WizardStep cur = WizardSteps[i];

                if (cur.IsValid)
                    validCouter++;
            }

            if (validCouter > 1)
            {
                if (MessageBox.Show(Application.Current.MainWindow, "Are you sure to cancel the calibration?", "Optical Parameter Monitor", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    return;
            }

            // Live measurement is stopped, and the sensor's measurement type restored, before
            // Initialize rebuilds the steps and the control hides.
            StopLiveMeasurement();
            Initialize();
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Finds the current step's position by matching Index, then moves one position back,
        /// clamped at 0. For example, the save step (Index 11) at position 4 goes back to the entry
        /// at position 3.
        /// </summary>
        private void BackStep(object sender, RoutedEventArgs e)
        {
            onSelecting = true;

            CollapsePanels();
            CollapseButtons();

            int tempStep = 0;
            for (int i = 0; i < WizardSteps.Count; i++)
            {
                if (actualStep.Index == WizardSteps[i].Index)
                {
                    tempStep = Math.Max(i - 1, 0);
                    break;
                }
            }

            actualStep = WizardSteps[tempStep];

            foreach (WizardStep wz in WizardSteps)
                wz.Selected = false;
            actualStep.Selected = true;

            // When slot selection was skipped, going back to step 0 reveals no panel and no
            // buttons. Step 1 hides Back in that case, so this path is normally not reached.
            if(actualStep.Index == 0 && actualStep.IsUSed)
            {
                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = true;
                selecIndexPanel.Visibility = Visibility.Visible;
            }
            else if (actualStep.Index == 1)
            {
                if (WizardSteps[0].IsUSed)
                {
                    BackBtn.Visibility = Visibility.Visible;
                    BackBtn.IsEnabled = true;
                }
                enterNamePanel.Visibility = Visibility.Visible;
                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = true;
            }
            else if (actualStep.Index == 2)
            {
                zeroAdjustPanel.Visibility = Visibility.Visible;
                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;
                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = true;
            }
            else if (actualStep.Index > 2 && actualStep.Index < 11)
            {
                for (int i = 0; i < unitSelection.Items.Count; i++)
                {
                    if (((unitSelection.Items[i] as ComboBoxItem).Content.ToString().Equals(actualStep.PowerUnit)))
                    {
                        unitSelection.SelectedIndex = i;
                        break;
                    }
                }

                wavelenghtInput.Value = actualStep.Wavelength;
                referenceInput.Value = actualStep.Reference;

                SetSelectedWavelength();

                powerDisplay.Text = actualStep.PowerConverted.ToString("F3", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                correctionFactorDisplay.Text = actualStep.CorrectionFactor.ToString("F4", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                
                this.Message.Text = actualStep.ErrorMessage;
                this.ImgPass.Visibility = Visibility.Hidden;
                this.ImgError.Visibility = Visibility.Hidden;

                if (!string.IsNullOrEmpty(this.Message.Text))
                {
                    if (actualStep.Error)
                        this.ImgError.Visibility = Visibility.Visible;
                    else
                        this.ImgPass.Visibility = Visibility.Visible;
                }

                measurePanel.Visibility = Visibility.Visible;

                // Same Add rule as in UpdateforNewStep: only the last entry below index 10, once
                // it is valid.
                if (actualStep.Index >= 3 && actualStep.Index == WizardSteps.Count - 2 && actualStep.Index < 10)
                    AddEntryBtn.IsEnabled = actualStep.IsValid;
                if (actualStep.Index > 2 && WizardSteps.Count > 5)
                    DeleteEntryBtn.IsEnabled = true;

                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;


                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = actualStep.IsValid;

                if (actualStep.PowerUnit.Equals("W"))
                    actualStep.PowerFactor = 1.0f;
                if (actualStep.PowerUnit.Equals("mW"))
                    actualStep.PowerFactor = 1000.0f;
                if (actualStep.PowerUnit.Equals("µW"))
                    actualStep.PowerFactor = 1.0E+6; 
            }
            else if (actualStep.Index == 11)
            {
                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;
                this.savePanel.Visibility = Visibility.Visible;
                ReloadPointsToSave();
            }

            onSelecting = false;
        }

        /// <summary>
        /// Advances one step. The fixed steps and the save step become valid when left, while
        /// entries keep the validity from their measurement. onSelecting guards the input writes as
        /// in UpdateforNewStep.
        /// </summary>
        private void NextStep(object sender, RoutedEventArgs e)
        {
            onSelecting = true;

            CollapsePanels();
            CollapseButtons();

            // Entries are excluded here: their IsValid comes only from MeasurePower or AddEntry.
            if (actualStep.Index <= 2 || actualStep.Index == 11)
            {
                actualStep.ColorState = colorValid;
                actualStep.IsValid = true;
            }

            // Relies on Index equal to position, so the last entry moves to the save step. From
            // the save step (Index 11), 12 is never below Count (at most 12), so it stays on the
            // save step.
            if (actualStep.Index + 1 < WizardSteps.Count)
                actualStep = WizardSteps[actualStep.Index + 1];
            else actualStep = WizardSteps[WizardSteps.Count - 1];

            foreach (WizardStep wz in WizardSteps)
                wz.Selected = false;
            actualStep.Selected = true;

            if (actualStep.Index == 1)
            {
                if (WizardSteps[0].IsUSed)
                {
                    BackBtn.Visibility = Visibility.Visible;
                    BackBtn.IsEnabled = true;
                }
                enterNamePanel.Visibility = Visibility.Visible;
                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = true;
            }
            else if (actualStep.Index == 2)
            {
                zeroAdjustPanel.Visibility = Visibility.Visible;
                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;
                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = true;
            }
            else if (actualStep.Index > 2 && actualStep.Index < 11)
            {
                for (int i = 0; i < unitSelection.Items.Count; i++)
                {
                    if (((unitSelection.Items[i] as ComboBoxItem).Content.ToString().Equals(actualStep.PowerUnit)))
                    {
                        unitSelection.SelectedIndex = i;
                        break;
                    }
                }

                this.wavelenghtInput.Value = actualStep.Wavelength;
                this.referenceInput.Value = actualStep.Reference;

                SetSelectedWavelength();

                this.powerDisplay.Text = actualStep.PowerConverted.ToString("F3", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                this.correctionFactorDisplay.Text = actualStep.CorrectionFactor.ToString("F4", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                
                this.Message.Text = actualStep.ErrorMessage;
                this.ImgPass.Visibility = Visibility.Hidden;
                this.ImgError.Visibility = Visibility.Hidden;

                if (!string.IsNullOrEmpty(this.Message.Text))
                {
                    if (actualStep.Error)
                        this.ImgError.Visibility = Visibility.Visible;
                    else
                        this.ImgPass.Visibility = Visibility.Visible;
                }

                measurePanel.Visibility = Visibility.Visible;

                if (actualStep.Index >= 3 && actualStep.Index == WizardSteps.Count - 2 && actualStep.Index < 10)
                    AddEntryBtn.IsEnabled = actualStep.IsValid;
                if (actualStep.Index > 2 && WizardSteps.Count > 5)
                    DeleteEntryBtn.IsEnabled = true;

                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;

                NextBtn.Visibility = Visibility.Visible;
                NextBtn.IsEnabled = actualStep.IsValid;

                if (actualStep.PowerUnit.Equals("W"))
                    actualStep.PowerFactor = 1.0f;
                if (actualStep.PowerUnit.Equals("mW"))
                    actualStep.PowerFactor = 1000.0f;
                if (actualStep.PowerUnit.Equals("µW"))
                    actualStep.PowerFactor = 1.0E+6;
            }
            else if (actualStep.Index == 11)
            {
                BackBtn.Visibility = Visibility.Visible;
                BackBtn.IsEnabled = true;
                this.savePanel.Visibility = Visibility.Visible;
                ReloadPointsToSave();
                // ReloadPointsToSave has just cleared Selected on all steps, so the save step is
                // marked again.
                actualStep.Selected = true;
            }

            onSelecting = false;
        }
        

        /// <summary>
        /// Removes the current entry, moves to the step before it, and renumbers later entries so
        /// that Index stays equal to position. For example, with entries at 3, 4, 5 and Index 4
        /// deleted, the old 5 becomes Index 4 and is renamed "2. Entry".
        /// </summary>
        private void DeleteEntry(object sender, RoutedEventArgs e)
        {
            CollapsePanels();
            CollapseButtons();

            var delIndex = actualStep.Index;
            // The previous position is taken before removal; deleting the entry at index 3 lands
            // on the zero-adjust step.
            actualStep = WizardSteps[actualStep.Index - 1];
            WizardSteps.RemoveAt(delIndex);
            var i = delIndex;
            var j = 1;
            // Skips the last item (the save step). j counts every entry in order and supplies the
            // ordinal for each renamed one, while i hands out consecutive Index values starting at
            // the deleted slot.
            for (int idx = 0; idx < WizardSteps.Count - 1; idx++)
            {
                WizardStep cur = WizardSteps[idx];
                if (cur.Class.Equals("Entry"))
                {
                    if (cur.Index > delIndex && cur.Index != 11)
                    {
                        cur.Name = j.ToString() + ". " + LocalizationProvider.GetLocalizedValue("Entry");
                        cur.Index = i;
                        i++;
                    }
                    j++;
                }
            }

            UpdateforNewStep(actualStep);
        }

        /// <summary>
        /// Appends a new entry before the save step, as long as fewer than eight exist. The new
        /// entry takes the default wavelength and the current step's unit, the current step is
        /// marked valid, and the wizard moves to the new entry.
        /// </summary>
        private void AddEntry(object sender, RoutedEventArgs e)
        {
            CollapsePanels();
            CollapseButtons();

            // Shown before the count check. At the cap, the method ends with the measure panel and
            // a visible but disabled Next button.
            this.measurePanel.Visibility = Visibility.Visible;
            NextBtn.Visibility = Visibility.Visible;

            int numEntries = 0;

            foreach (WizardStep cur in WizardSteps)
            {
                if (cur.Class.Equals("Entry"))
                    numEntries++;
            }

            if (numEntries < MAX_NUMBER_ENTRIES)
            {
                string lastUnitSelection = actualStep.PowerUnit;
                numEntries++;
                // Its Index is Count-1, the save step's position before insertion, which becomes
                // the new entry's position once it is inserted ahead of save.
                WizardSteps.Insert(WizardSteps.Count - 1, new WizardStep { Name = numEntries.ToString() + ". " + LocalizationProvider.GetLocalizedValue("Entry"), Index = WizardSteps.Count - 1, Class = "Entry", Wavelength = defaultWavelength, PowerUnit = lastUnitSelection });
                actualStep.ColorState = colorValid;
                actualStep.IsValid = true;
                actualStep = WizardSteps[WizardSteps.Count - 2];
                UpdateforNewStep(actualStep);
            }
        }

        #endregion


        #region ### Setting the zero and measurement unit ###

        /// <summary>
        /// Starts the sensor's zero adjust and shows the wait message for a fixed 2.5 s. The
        /// background task only sleeps and hides the message through the dispatcher; it does not
        /// wait for the adjustment to finish.
        /// </summary>
        private void SetZero(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is UserCalibration viewModel))
                return;
            this.waitMessage.Visibility = Visibility.Visible;

            var sensor = viewModel.PowerMeter.Sensor as SensorWithPowerMeasurement;
            sensor.StartZeroAdjust();

            Task.Run(() =>
            {
                Thread.Sleep(2500);
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    this.waitMessage.Visibility = Visibility.Hidden;
                });
            });
        }

        /// <summary>
        /// Clears the sensor's zero adjustment; it does nothing when the DataContext is not a
        /// UserCalibration.
        /// </summary>
        private void Reset(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is UserCalibration viewModel))
                return;

            var sensor = viewModel.PowerMeter.Sensor as SensorWithPowerMeasurement;
            sensor.ResetZeroAdjust();
        }

        /// <summary>
        /// Returns early when nothing is selected or PowerLabel is still null, which happens while
        /// the XAML is loading and the combo box raises SelectionChanged before later elements
        /// exist.
        /// </summary>
        private void PowerUnitChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmbbx = sender as ComboBox;
            if (cmbbx?.SelectedItem == null || PowerLabel == null)
                return;

            SetUnit(cmbbx);
        }

        /// <summary>
        /// Switches the current entry to the chosen unit. It sets the power factor, relabels the
        /// inputs and converts the stored reference and power from the step's old unit to the new
        /// one, for example 2.5 mW to W gives 2.5 / 1000 = 0.0025.
        /// </summary>
        private void SetUnit(ComboBox comboUnit)
        {
            string selUnit = (comboUnit.SelectedItem as ComboBoxItem).Content.ToString();

            if (selUnit.Equals("W"))
                actualStep.PowerFactor = 1.0f;
            if (selUnit.Equals("mW"))
                actualStep.PowerFactor = 1000.0f;
            if (selUnit.Equals("µW"))
                actualStep.PowerFactor = 1.0E+6;

            PowerLabel.Content = LocalizationProvider.GetLocalizedValue("Power") + " (" + selUnit + ")";
            this.ReferenceLabel.Content = LocalizationProvider.GetLocalizedValue("Reference") + " (" + selUnit + ")";

            var actRef = actualStep.Reference;
            var actPow = actualStep.PowerConverted;

            if (actualStep.PowerUnit.Equals("W") && selUnit.Equals("mW"))
            {
                actualStep.Reference = actRef * 1000.0f;
                actualStep.PowerConverted = actPow * 1000.0f;
            }
            else if (actualStep.PowerUnit.Equals("W") && selUnit.Equals("µW"))
            {
                actualStep.Reference = actRef * 1.0E+6;
                actualStep.PowerConverted = actPow * 1.0E+6;
            }
            else if (actualStep.PowerUnit.Equals("mW") && selUnit.Equals("W"))
            {
                // The downward conversions turn non-positive values into 0 and divide only
                // positive ones.
                actualStep.Reference = 0.0f;
                if (actRef > 0)
                    actualStep.Reference = actRef / 1000.0f;
                actualStep.PowerConverted = 0.0f;
                if (actPow > 0)
                    actualStep.PowerConverted = actPow / 1000.0f;
            }
            else if (actualStep.PowerUnit.Equals("mW") && selUnit.Equals("µW"))
            {
                actualStep.Reference = actRef * 1000.0f;
                actualStep.PowerConverted = actPow * 1000.0f;
            }
            else if (actualStep.PowerUnit.Equals("µW") && selUnit.Equals("W"))
            {
                actualStep.Reference = 0.0f;
                if (actRef > 0)
                    actualStep.Reference = actRef / 1.0E+6f;
                actualStep.PowerConverted = 0.0f;
                if (actPow > 0)
                    actualStep.PowerConverted = actPow / 1.0E+6f;
            }
            else if (actualStep.PowerUnit.Equals("µW") && selUnit.Equals("mW"))
            {
                actualStep.Reference = 0.0f;
                if (actRef > 0)
                    actualStep.Reference = actRef / 1000.0f;
                actualStep.PowerConverted = 0.0f;
                if (actPow > 0)
                    actualStep.PowerConverted = actPow / 1000.0f;
            }

            this.referenceInput.Value = actualStep.Reference;
            this.powerDisplay.Text = actualStep.PowerConverted.ToString("F3", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
            // The unit is stored last because the branches above compare it with the new selection
            // as the old unit.
            actualStep.PowerUnit = selUnit;
        }

        /// <summary>
        /// Enter clears focus from the numeric input, the same as clicking elsewhere.
        /// </summary>
        private void XamNumericInputKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Sends the entered wavelength to the sensor, waits 150 ms on the UI thread, then stores
        /// it on the step and interpolates the correction factor for it from wavelenghtInput.
        /// </summary>
        private void SetWavelength(object sender, RoutedEventArgs e)
        {
            var xamwvlInput = sender as XamNumericInput;
            if (xamwvlInput?.Value == null || !(DataContext is UserCalibration))
                return;
            (DataContext as UserCalibration).PowerMeter.Sensor.SetWavelength((double)xamwvlInput.Value);
            Thread.Sleep(150);

            if (actualStep != null)
            {
                actualStep.Wavelength = (double)xamwvlInput.Value;
                ComputedActualCorrectionFactor((double)this.wavelenghtInput.Value);
            }
        }

        /// <summary>
        /// Copies the reference value from the input into the current step; it does nothing when
        /// either is missing.
        /// </summary>
        private void ReferenceChanged(object sender, RoutedEventArgs e)
        {
            var xamRefInput = sender as XamNumericInput;

            if (xamRefInput?.Value != null && actualStep != null)
                actualStep.Reference = (double)xamRefInput.Value;
        }

        /// <summary>
        /// Measures one calibration point. After 1.5 s it samples the sensor about every 30 ms for
        /// 2.5 s, applying the interpolated factor and the attenuation to each reading. It averages
        /// in watts and divides by the reference to get the correction factor, then validates it. A
        /// continuation then sets the step's validity and the buttons.
        /// </summary>
        private void MeasurePower(object sender, RoutedEventArgs e)
        {
            if (actualStep == null)
                return;

            this.waitMessage.Visibility = Visibility.Visible;
            UserCalibration viewModel = DataContext as UserCalibration;
            // Attenuation in dB becomes a linear ratio: 10 dB gives 10^(10/10) = 10 and 20 dB
            // gives 100. Readings are divided by it.
            double attenutationFactor = Math.Pow(10, viewModel.PowerMeter.Sensor.Attenuation.Value / 10);

            Task.Run(() =>
            {
                double localPower = 0.0f;
                int samplesCounter = 0;
                // Any exception during sampling is swallowed. Samples gathered before the failure
                // are still averaged, and zero samples is reported below as an error.
                try
                {
                    Thread.Sleep(1500);
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    while (stopWatch.Elapsed.TotalSeconds < 2.5)
                    {
                        localPower += (viewModel.PowerMeter.Sensor as SensorWithPowerMeasurement).PowerMeasurementValue.Value * actualUsedCorrectionFactor / attenutationFactor;
                        samplesCounter++;
                        Thread.Sleep(30);
                    }

                    stopWatch.Stop();
                }
                catch
                {
                }

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (samplesCounter > 0)
                    {
                        actualStep.Power = localPower / samplesCounter;
                        actualStep.PowerConverted = actualStep.Power * actualStep.PowerFactor;
                        // The reference is entered in the display unit, so it is divided back to
                        // watts. For example, 0.0021 W measured against a 2.0 mW reference gives
                        // 0.0021 / 0.002 = 1.05.
                        double powerWatt = actualStep.Reference / actualStep.PowerFactor;
                        actualStep.CorrectionFactor = Math.Round((actualStep.Power / powerWatt), 3);

                        this.powerDisplay.Text = actualStep.PowerConverted.ToString("F3", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                        this.correctionFactorDisplay.Text = actualStep.CorrectionFactor.ToString("F3", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                        
                        actualStep.Error = false;
                        actualStep.ErrorMessage = string.Empty;

                        //Check Limits
                        if (actualStep.CorrectionFactor < viewModel.MinCorrectionFactor || actualStep.CorrectionFactor > viewModel.MaxCorrectionFactor)
                        {
                            actualStep.Error = true;
                            actualStep.ErrorMessage = LocalizationProvider.GetLocalizedValue("CorrectionFactorOutOfRange");
                        }

                        //Check if wavelength already exists
                        var waveLenght = actualStep.Wavelength;
                        // The current step counts itself, so a count above 1 means another step
                        // already has this wavelength. Steps with wavelength 0, such as the fixed
                        // ones, are ignored.
                        int cnt = 0;
                        foreach (WizardStep step in WizardSteps)
                        { 
                            if ((step.Wavelength != 0) && (step.Wavelength == waveLenght))
                                cnt++;
                        }
                        if (cnt > 1)
                        {
                            actualStep.Error = true;
                            actualStep.ErrorMessage = LocalizationProvider.GetLocalizedValue("WavelengthUsedError");
                        }

                        if (!actualStep.Error)
                        {
                            actualStep.ErrorMessage = LocalizationProvider.GetLocalizedValue("CalibrationWasSuccessful");
                        }
                    }
                    else
                    {
                        actualStep.Error = true;
                        actualStep.ErrorMessage = LocalizationProvider.GetLocalizedValue("CorrectionFactorOutOfRange");
                    }

                    this.Message.Text = actualStep.ErrorMessage;
                });
            }).ContinueWith((t) =>
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (!actualStep.Error)
                    {
                        actualStep.ColorState = colorValid;
                        actualStep.IsValid = true;
                        NextBtn.IsEnabled = true;
                        // A successful measurement enables Add for entries 3 to 9; index 10 is the
                        // last slot allowed.
                        AddEntryBtn.IsEnabled = actualStep.Index >= 3 && actualStep.Index < 10;

                        this.ImgPass.Visibility = Visibility.Visible;
                        this.ImgError.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        actualStep.ColorState = colorDisabled;
                        actualStep.IsValid = false;
                        NextBtn.IsEnabled = false;
                        AddEntryBtn.IsEnabled = false;
                        
                        this.ImgError.Visibility = Visibility.Visible;
                        this.ImgPass.Visibility = Visibility.Hidden;
                    }

                    this.waitMessage.Visibility = Visibility.Hidden;
                });
            });
        }
        
        /// <summary>
        /// Pushes wavelenghtInput to the sensor, waits 150 ms, and interpolates the correction
        /// factor for that wavelength. Navigation calls it each time an entry is shown.
        /// </summary>
        private void SetSelectedWavelength()
        {
            (this.DataContext as UserCalibration).PowerMeter.Sensor.SetWavelength((double)this.wavelenghtInput.Value);
            Thread.Sleep(150);

            ComputedActualCorrectionFactor((double)this.wavelenghtInput.Value);
        }

        #endregion


        #region ### Live Measurement ###
        
        /// <summary>
        /// Starts a background loop that shows the corrected sensor reading in the current entry's
        /// unit until StopLiveMeasurement clears the flag. It returns early without a step or when
        /// a loop is already running.
        /// </summary>
        public void StartLiveMeasurement()
        {
            if (actualStep == null)
                return;
            if (runLiveMeasurement)
                return;

            this.runLiveMeasurement = true;
            var viewModel = this.DataContext as UserCalibration;
            _ = viewModel.PowerMeter.Sensor.Resolution;
            // The live value is formatted in German when the localization culture is de-DE and in
            // US English for any other culture.
            var actualCulture = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ? new CultureInfo("de-DE", false) : new CultureInfo("en-US", false);
            double attenutationFactor = Math.Pow(10, viewModel.PowerMeter.Sensor.Attenuation.Value / 10);
            // The type is saved before it is switched so StopLiveMeasurement can put it back.
            oldMeasurementType = viewModel.PowerMeter.Sensor.MeasurementType;

            if (viewModel.PowerMeter.Sensor is Photodiode)
            {
                viewModel.PowerMeter.Sensor.ChangeMeasurementType("Current");
            }
            else
            {
                viewModel.PowerMeter.Sensor.ChangeMeasurementType("Voltage");
            }

            Task.Run(() =>
            {
                // There is no sleep in the loop, but each pass waits for the synchronous
                // dispatcher call, so updates are paced by the UI thread.
                while (this.runLiveMeasurement)
                {
                    double localMeasurement = (viewModel.PowerMeter.Sensor as SensorWithPowerMeasurement).PowerMeasurementValue.Value * actualUsedCorrectionFactor / attenutationFactor;

                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        var unit = " " + actualStep.PowerUnit;
                        double powerFactor = actualStep.PowerFactor;
                        int digits = 3;
                        // Converts the watt reading to the step's unit, for example 0.004 W × 1000
                        // = 4.000 mW. The converter turns an infinite result into out-of-range
                        // text.
                        localMeasurement = localMeasurement * powerFactor;
                        measurementValue.Text = OutOfRangeConverter.InfinityToOutOfRange(Math.Round(localMeasurement, digits).ToString("F" + digits.ToString(), actualCulture));
                        measurementUnit.Text = actualStep.PowerUnit;
                    });
                }
            });
        }

        /// <summary>
        /// Restores the saved measurement type, clears the loop flag and then blocks the caller for
        /// 350 ms. This gives the background loop a chance to see the flag before the caller
        /// continues.
        /// </summary>
        public void StopLiveMeasurement()
        {
            if (DataContext is UserCalibration viewModel)
            {
                if (!string.IsNullOrEmpty(oldMeasurementType))
                    viewModel.PowerMeter.Sensor.ChangeMeasurementType(oldMeasurementType);
            }

            runLiveMeasurement = false;
            Thread.Sleep(350);
        }

        #endregion


        #region ### Load User-/ActualCalibration###

        /// <summary>
        /// Loads the interpolation points. For a user calibration it copies the active
        /// calibration's wavelength/factor pairs. Otherwise the list stays empty and the factor is
        /// set to 1, and later interpolation also yields 1.
        /// </summary>
        public void LoadUserCalData()
        {
            WavesAndCorrFactors.Clear();

            var cal = DataContext as UserCalibration;

            if (cal.CalibrationType.Equals(UserCalibration.TypeUser))
            {
                foreach (var point in cal.ActualUserCalibration.WavelenghtCorrFcts)
                {
                    WavesAndCorrFactors.Add(new Tuple<double, double>(point.Item1, point.Item2));
                }
            }
            else
            {
                actualUsedCorrectionFactor = 1.0f;
            } 
        }

        /// <summary>
        /// Interpolates the correction factor for a wavelength. No points gives 1, a wavelength at
        /// or below the first point takes the first factor, and one at or above the last takes the
        /// last factor. Between points it interpolates linearly and rounds to two decimals: with
        /// (600, 1.10) and (800, 1.30), 650 nm gives 1.10 + 0.20/200 × 50 = 1.15.
        /// </summary>
        private void ComputedActualCorrectionFactor(double actualwavelength)
        {
            double factor = 1.0f;

            if (WavesAndCorrFactors.Count == 0)
            {
                factor = 1f;
                actualUsedCorrectionFactor = factor;
                return;
            }

            if (actualwavelength <= WavesAndCorrFactors[0].Item1)
                factor = WavesAndCorrFactors[0].Item2;
            else
            {
                if (actualwavelength >= WavesAndCorrFactors[WavesAndCorrFactors.Count - 1].Item1)
                    factor = WavesAndCorrFactors[WavesAndCorrFactors.Count - 1].Item2;
                else
                {
                    double lowerWaveLenght = 0, upperWaveLenght = 0,
                        lowerFactor = 0, upperFactor = 0;
                    // Starts at 1 because values at or below the first point were handled above;
                    // the first point greater than the wavelength closes the bracket.
                    for (int i = 1; i < WavesAndCorrFactors.Count; i++)
                    {
                        if (actualwavelength < WavesAndCorrFactors[i].Item1)
                        {
                            lowerWaveLenght = WavesAndCorrFactors[i - 1].Item1;
                            upperWaveLenght = WavesAndCorrFactors[i].Item1;
                            lowerFactor = WavesAndCorrFactors[i - 1].Item2;
                            upperFactor = WavesAndCorrFactors[i].Item2;
                            break;
                        }
                    }

                    // If no bracket was found, or a bracketing wavelength is 0, the factor stays
                    // 1.
                    if (lowerWaveLenght != 0 && upperWaveLenght != 0)
                        factor = Math.Round(lowerFactor + (upperFactor - lowerFactor) / (upperWaveLenght - lowerWaveLenght) * (actualwavelength - lowerWaveLenght), 2);
                }
            }

            actualUsedCorrectionFactor = factor;
        }

        #endregion


        #region ### Save Calibration ###        

        /// <summary>
        /// Raised by the Save button with the click's sender and arguments; the host does the
        /// saving.
        /// </summary>
        public event EventHandler SaveEvent;
        private void Save(object sender, RoutedEventArgs e)
        {
            SaveEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Raised by the Close button; the host decides what closing means.
        /// </summary>
        public event EventHandler CloseEvent;
        private void Close(object sender, RoutedEventArgs e)
        { 
            CloseEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Rebuilds the save summary from valid entry steps and clears Selected on every step, so
        /// callers reselect the save step. Format "N3" without a provider uses the current thread
        /// culture.
        /// </summary>
        private void ReloadPointsToSave()
        {
            StepsToSave.Clear();

            foreach (WizardStep cur in WizardSteps)
            {
                cur.Selected = false;
                if ((cur.Class.Equals("Entry")) && (cur.IsValid))
                {
                    StepsToSave.Add(new Tuple<double, string, string, double, bool, string>(cur.Wavelength, cur.PowerConverted.ToString("N3") + " " + cur.PowerUnit, cur.Reference.ToString("N3") + " " + cur.PowerUnit, cur.CorrectionFactor, cur.Error, cur.ErrorMessage));
                }
            }
        }

        /// <summary>
        /// A user edit of a valid entry's wavelength invalidates that entry: its factor, display
        /// and pass icon are cleared and its color goes gray. Edits during navigation (onSelecting)
        /// and unchanged values are ignored, and the null checks cover events raised while the XAML
        /// loads.
        /// </summary>
        private void WavelenghtInput_ValueChanged(object sender, EventArgs e)
        {
            if (onSelecting == true)
                return;

            if (this.ImgPass != null && this.Message != null && this.correctionFactorDisplay != null && actualStep != null && actualStep.IsValid && actualStep.Index > 2 && actualStep.Index < 11)
            {
                if (wavelenghtInput.Value == null || actualStep.Wavelength == (double)wavelenghtInput.Value)
                    return;

                actualStep.CorrectionFactor = 0;
                correctionFactorDisplay.Text = "";
                this.ImgPass.Visibility = Visibility.Hidden;
                this.Message.Text = LocalizationProvider.GetLocalizedValue("CalWavelengthChanged");
                actualStep.IsValid = false;
                actualStep.Error = false;
                actualStep.ColorState = colorDisabled;
                actualStep.ErrorMessage = "";
            }
        }

        private void ReferenceInput_ValueChanged(object sender, EventArgs e)
        {
            if (onSelecting == true)
                return;

            if (this.ImgPass != null && this.Message != null && this.correctionFactorDisplay != null && actualStep != null && actualStep.IsValid && actualStep.Index > 2 && actualStep.Index < 11)
            {
                // Returns early when the input is empty or its value equals the step's current
                // CorrectionFactor.
                if (referenceInput.Value == null || actualStep.CorrectionFactor == (double)referenceInput.Value)
                    return;

                actualStep.CorrectionFactor = 0;
                correctionFactorDisplay.Text = "";
                this.ImgPass.Visibility = Visibility.Hidden;
                this.Message.Text = LocalizationProvider.GetLocalizedValue("CalCorrFactorChanged");
                actualStep.IsValid = false;
                actualStep.Error = false;
                actualStep.ColorState = colorDisabled;
                actualStep.ErrorMessage = "";
            }
        }

        #endregion


        #region ### Logging ###

        /// <summary>
        /// Stores the messenger handed in by the host; ClearLogger drops it again.
        /// </summary>
        public void SetLogger(IMessenger logger)
        {
            this.logger = logger;
        }

        public void ClearLogger()
        {
            this.logger = null;
        }

        #endregion


        //---------------------------------------------
        //  Only allow ASCII characters in calibration authors
        //---------------------------------------------
        private void AutorName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text raises TextChanged again, but that nested pass finds nothing to strip.
            // The caret is kept where it was, clamped to the shorter text: "Mü" with the caret at
            // 2 becomes "M" with the caret at 1.
            if (sender is TextBox textBox)
            {
                var actualText = textBox.Text;
                var caretIndex = textBox.CaretIndex;
                textBox.Text = Regex.Replace(actualText, @"[^\u0000-\u007F]+", string.Empty);

                textBox.CaretIndex = caretIndex >= textBox.Text.Length ? textBox.Text.Length : caretIndex;
            }
        }
    }
}
