/*
 * Hosts the pass/fail measurement screen as a WPF user control bound to a PassFailManager, which
 * serves both as the DataContext and as the store for limits, units, folder and counters. Button
 * handlers reset the counters, build a timestamped CSV path, prime the source's pass/fail
 * calculator with the limits and start recording, then flip the view between live and record mode.
 * Limit editors and unit combo boxes run through a shared clamp-and-reconcile path that keeps the
 * lower limit at or below the upper one. Visibility events start or stop the view model's timer
 * and save settings when the settings popup closes.
 */
namespace Thorlabs.PMGUI.PassFail.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Prism.Events;
    using Thorlabs.PMGUI.PassFail.ViewModels;
    using Thorlabs.PMGUI.SharedResources;

    /// <summary>
    /// This class is the UI for the pass/fail measurement. It works with
    /// the PassFailManager ViewModel.
    /// </summary>
    public partial class PassFailView : UserControl
	{
        /// <summary>
        /// Position of this view's tab in the parent TabControl; the visibility handler compares it
        /// with SelectedIndex to decide whether the timer should run.
        /// </summary>
        private const int TAB_INDEX = 5;
        protected readonly PassFailManager viewModel;

        #region

        /// <summary>
        /// Resource key looked up through LocalizationProvider to fill Title, both at construction
        /// and whenever the localization dictionary changes.
        /// </summary>
        private readonly string titleString = "PassFail";

        #endregion

        #region DependencyProperties

        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(string), typeof(PassFailView));


        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }


        public static readonly DependencyProperty IsUserSelectedProperty = DependencyProperty.Register("IsUserSelected", typeof(bool), typeof(PassFailView));


        public bool IsUserSelected
        {
            get { return (bool)this.GetValue(IsUserSelectedProperty); }
            set { this.SetValue(IsUserSelectedProperty, value); }
        }

        #endregion

        public PassFailView(PassFailManager viewModel, IEventAggregator eventAggregator)
        {
            // The DataContext must be set before InitializeComponent so the XAML bindings resolve
            // against the view model from the start.
            DataContext = this.viewModel = viewModel;

            InitializeComponent();

            Title = LocalizationProvider.GetLocalizedValue(titleString);
            // Refreshes Title whenever any property of the localization dictionary changes, such
            // as the current culture.
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;

            IsVisibleChanged += PassFailViewIsVisibleChanged;

            // The settings popup starts hidden; OnPassFailSettingsClicked toggles it and
            // ClosePassFailPopUp hides it again.
            PopupViewPassFailSettings.Visibility = Visibility.Collapsed;
        }

        private void InstancePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Title = LocalizationProvider.GetLocalizedValue(titleString);
        }

        /// <summary>
        /// Runs on every IsVisible change, but only acts when Visibility is Visible and the parent
        /// is a TabControl; otherwise the timer is left as it was.
        /// </summary>
        private void PassFailViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == System.Windows.Visibility.Visible)
            {
                if (Parent != null && Parent is TabControl)
                {

                    // Being visible is not enough: the timer runs only while the tab at TAB_INDEX
                    // is the one selected.
                    if ((Parent as TabControl).SelectedIndex == TAB_INDEX)
                    {
                        viewModel.IsViewSelected = true;
                        viewModel.StartTimer();
                    }
                    else
                    {
                        viewModel.IsViewSelected = false;
                        viewModel.StopTimer();
                    }
                }
            }
        }

        private void ClosePassFailPopUp(object sender, RoutedEventArgs e)
        {
            PopupViewPassFailSettings.Visibility = Visibility.Collapsed;
        }

        private void OnPassFailSettingsClicked(object sender, RoutedEventArgs e)
        {
            if (PopupViewPassFailSettings.Visibility == Visibility.Collapsed)
            {
                PopupViewPassFailSettings.Visibility = Visibility.Visible;
            }
            else
            {
                PopupViewPassFailSettings.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Counters and progress are reset on every click, even when the source is already
        /// recording and no new recording is started.
        /// </summary>
        private void StartPassFailRecording(object sender, RoutedEventArgs e)
        {
            // Reset values
            viewModel.SampleCount = "0";
            viewModel.MeasurementTime = "0";
            viewModel.MeasurementMinValue = "0.0";
            viewModel.MeasurementMaxValue = "0.0";
            viewModel.RecordingProgress = 0.0;

            // Marks the power meter to add pass/fail results;
            // PopupViewPassFailSettings_IsVisibleChanged sets this flag back to false when the
            // popup is hidden.
            if (viewModel.Source != null && viewModel.Source is Powermeter.PMDevice)
            {
                (viewModel.Source as BaseDevice.RecordData).AddPassFailMeasurement = true;
            }

            // Start Recording, if not already started..
            if (viewModel.Source != null && viewModel.Source is BaseDevice.RecordData && !(viewModel.Source as BaseDevice.RecordData).IsRecording)
            {
                // Without a folder, recording falls back to a PassFail folder under the user's
                // documents; if that folder can't be created, the documents folder itself is used.
                if (string.IsNullOrEmpty(viewModel.Folder))
                {
                    viewModel.Folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                        "\\Thorlabs\\Optical Parameter Monitor\\PassFail";
                    try
                    {
                        if (!System.IO.Directory.Exists(viewModel.Folder))
                        {
                            System.IO.Directory.CreateDirectory(viewModel.Folder);
                        }
                    }
                    catch
                    {
                        viewModel.Folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                }
                if (string.IsNullOrEmpty(viewModel.FileName))
                {
                    viewModel.FileName = "PassFail";
                }
                // The file name becomes the base name, an underscore, the local time as
                // yyyy-MM-dd_HH-mm-ss and ".csv", so repeated runs with the same name get separate
                // files.
                string fullPathMeasureFile = viewModel.Folder + "\\" + viewModel.FileName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";

                // set start value to avoid longer lasting PassFail result calculation, but only if no special unit
                if (((viewModel.Source is Powermeter.PMDevice) && (viewModel.Source as Powermeter.PMDevice).Sensor != null) && 
                    ((viewModel.Source as Powermeter.PMDevice).Sensor.MeasurementUnit == "dBm"))
                {
                    (viewModel.Source as BaseDevice.RecordData).PassFailCalculator.ResetMeasurement(
                            3, 3,
                            viewModel.LowerBoundValue, viewModel.UpperBoundValue);
                }
                else
                {
                    (viewModel.Source as BaseDevice.RecordData).PassFailCalculator.ResetMeasurement(
                        viewModel.SelectedLimitMinUnit, viewModel.SelectedLimitMaxUnit, 
                        viewModel.LowerBoundValue, viewModel.UpperBoundValue);
                }

                (viewModel.Source as BaseDevice.RecordData).StartRecord(fullPathMeasureFile, ";", false, 
                    viewModel.SelectedAcquisitionMode == 0, viewModel.MaxRecordSeconds, viewModel.MaxRecordSamples);
            }

            // Runs even when recording was already active, so the view always switches out of live
            // mode.
            SwitchLiveRecordView(false);
        }

        private void StopPassFailRecording(object sender, RoutedEventArgs e)
        {
            if (viewModel.Source != null && viewModel.Source is BaseDevice.RecordData)
            {
                (viewModel.Source as BaseDevice.RecordData).StopRecording();
            }

            SwitchLiveRecordView(true);
        }

        /// <summary>
        /// IsNotLiveAndRecording is true only when the view is not live and the source is not a
        /// PMDevice that is currently recording.
        /// </summary>
        private void SwitchLiveRecordView(bool isLiveView)
        {
            viewModel.IsPassFailLiveView = isLiveView;
            viewModel.IsNotLiveAndRecording = !isLiveView && !(viewModel.Source != null && viewModel.Source is Powermeter.PMDevice && (viewModel.Source as Powermeter.PMDevice).IsRecording);
        }

        private void LiveViewButtonChecked(object sender, RoutedEventArgs e)
        {
            SwitchLiveRecordView(true);
        }

        private void UseLimitToggled(object sender, RoutedEventArgs e)
        {
            viewModel.DisplayPassFailSettings();
        }

        /// <summary>
        /// Pressing Return clears both logical and keyboard focus from the editor before refreshing
        /// the settings display.
        /// </summary>
        private void NumericEditorKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
                Keyboard.ClearFocus();
                viewModel.DisplayPassFailSettings();
            }
        }

        /// <summary>
        /// Clamping runs first so checkAndAdaptLimits compares the value already brought into the
        /// editor's range.
        /// </summary>
        private void LimitMinValueChanged(object sender, EventArgs e)
        {
            this.NumericEditorValueChanged(sender, e);
            checkAndAdaptLimits(sender, true);            
        }

        private void LimitMaxValueChanged(object sender, EventArgs e)
        {
            this.NumericEditorValueChanged(sender, e);
            checkAndAdaptLimits(sender, false);
        }

        /// <summary>
        /// When the min side changed (adaptMaxLimit true), the max side is moved; for example,
        /// lower 5.0 and upper 2.0 in the same unit become upper 6.0 with the min unit copied.
        /// Changing the max side instead sets lower to upper minus 1.0.
        /// </summary>
        private void checkAndAdaptLimits(object sender, bool adaptMaxLimit)
        {
            double minLimit;
            double maxLimit;
            if (this.calculateMinMaxLimitInBaseUnit(out minLimit, out maxLimit))
            {
                if (minLimit > maxLimit)
                {
                    if (adaptMaxLimit)
                    {
                        viewModel.UpperBoundValue = viewModel.LowerBoundValue + 1.0;
                        viewModel.SelectedLimitMaxUnit = viewModel.SelectedLimitMinUnit;
                    }
                    else
                    {
                        viewModel.LowerBoundValue = viewModel.UpperBoundValue - 1.0;
                        viewModel.SelectedLimitMinUnit = viewModel.SelectedLimitMaxUnit;
                    }
                }
                // we need to adapt the prefixes
                else
                {
                    // Even when the order is fine, a min unit index below the max unit index is
                    // raised to the max unit index; -1 is left alone.
                    if (viewModel.SelectedLimitMinUnit < viewModel.SelectedLimitMaxUnit &&
                        viewModel.SelectedLimitMinUnit != -1)
                        viewModel.SelectedLimitMinUnit = viewModel.SelectedLimitMaxUnit;
                }
            }
            // Changes not made while the sender holds keyboard focus, such as those caused by this
            // method's own writes to the view model, do not refresh the settings display.
            if (sender is UIElement && (sender as UIElement).IsKeyboardFocusWithin)
            // to be sure that we are not in an updating loop
            {
                if (viewModel != null)
                {
                    viewModel.DisplayPassFailSettings();
                }
            }

        }

        /// <summary>
        /// Divides each limit by the factor for its prefix, so 500 with a factor of 1000 gives 0.5.
        /// A prefix with no entry in the table leaves that limit at 0, and the method returns true
        /// in every case.
        /// </summary>
        private bool calculateMinMaxLimitInBaseUnit(out double minLimitInBaseUnit, out double maxLimitInBaseUnit)
        {
            minLimitInBaseUnit = 0;
            maxLimitInBaseUnit = 0;
            double factor;
            if (BaseDevice.MathRanges.PrefixBaseUnitFactor.TryGetValue((BaseDevice.MathRanges.PrefixCollection)viewModel.SelectedLimitMinUnit, out factor))
            {
                minLimitInBaseUnit = viewModel.LowerBoundValue / factor;
            }
            if (BaseDevice.MathRanges.PrefixBaseUnitFactor.TryGetValue((BaseDevice.MathRanges.PrefixCollection)viewModel.SelectedLimitMaxUnit, out factor))
            {
                maxLimitInBaseUnit = viewModel.UpperBoundValue / factor;
            }
            return true;
        }

        /// <summary>
        /// Snaps the edited value to MaxInclusive or MinInclusive when it falls outside the
        /// editor's constraint; values inside the range are not touched.
        /// </summary>
        private void NumericEditorValueChanged(object sender, EventArgs e)
        {
            try
            {
                Infragistics.Controls.Editors.XamNumericInput inputControll = sender as Infragistics.Controls.Editors.XamNumericInput;
                if (inputControll != null)
                {
                    double resultDouble = 0.0;
                    int resultInt = 0;
                    if (inputControll.Value != null)
                    {
                        string valueString = inputControll.Value.ToString();
                        if (!String.IsNullOrEmpty(valueString))
                        {
                            // The double parse is tried first, so the int branch runs only for
                            // strings that fail as double but pass as int.
                            if (double.TryParse(valueString, out resultDouble))
                            {
                                double maxValue = double.Parse(inputControll.ValueConstraint.MaxInclusive.ToString());
                                double minValue = double.Parse(inputControll.ValueConstraint.MinInclusive.ToString());

                                if (resultDouble > maxValue)
                                    inputControll.Value = inputControll.ValueConstraint.MaxInclusive;
                                else if (resultDouble < minValue)
                                    inputControll.Value = inputControll.ValueConstraint.MinInclusive;
                            }
                            else if (int.TryParse(valueString, out resultInt))
                            {
                                int maxValue = int.Parse(inputControll.ValueConstraint.MaxInclusive.ToString());
                                int minValue = int.Parse(inputControll.ValueConstraint.MinInclusive.ToString());

                                if (resultInt > maxValue)
                                    inputControll.Value = inputControll.ValueConstraint.MaxInclusive;
                                else if (resultInt < minValue)
                                    inputControll.Value = inputControll.ValueConstraint.MinInclusive;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The default folder here is a PMGUI folder under documents, unlike the PassFail fallback
        /// used when recording starts.
        /// </summary>
        private void SelectDirectory(object sender, RoutedEventArgs e)
        {
            if (viewModel != null)
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                if (string.IsNullOrEmpty(viewModel.Folder))
                {
                    viewModel.Folder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Thorlabs\\PMGUI";
                }
                try
                {
                    if (!System.IO.Directory.Exists(viewModel.Folder))
                        System.IO.Directory.CreateDirectory(viewModel.Folder);
                    dialog.SelectedPath = viewModel.Folder;
                }
                catch(Exception)
                {
                    // If the folder can't be created or checked, the dialog is not shown and the
                    // folder keeps the default just assigned.
                    return;
                }
                dialog.ShowDialog();
                // The folder is taken from SelectedPath whatever the dialog result; because
                // SelectedPath was preset to the current folder, cancelling keeps it.
                viewModel.Folder = dialog.SelectedPath;
                dialog.Dispose();
            }
        }

        /// <summary>
        /// Only hiding the popup acts: it clears the power meter's pass/fail flag and saves the
        /// pass/fail and acquisition settings.
        /// </summary>
        private void PopupViewPassFailSettings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!PopupViewPassFailSettings.IsVisible)
            {
                if (viewModel.Source != null && viewModel.Source is Powermeter.PMDevice)
                {
                    (viewModel.Source as BaseDevice.RecordData).AddPassFailMeasurement = false;
                }
                viewModel.SavePassFailAndAquisitionSettings();
            }
        }

        private void ComboBoxMin_DropDownClosed(object sender, EventArgs e)
        {            
            // Closing the min unit drop-down goes through the same reconciliation as editing the
            // min value, so a unit change that reverses the limits moves the max side.
            checkAndAdaptLimits(sender, true);
        }

        private void ComboBoxMax_DropDownClosed(object sender, EventArgs e)
        {
            checkAndAdaptLimits(sender, false);
        }
	}
}
