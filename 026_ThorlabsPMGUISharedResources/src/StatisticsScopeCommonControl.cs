/*
 * A shared base for statistics scope views: a WPF user control that binds to a
 * StatisticsScopeManager and routes button, selection and key events into it. The handlers move
 * the manager between the scope, record and burst chart modes by setting its Playing, Stop and
 * chart-mode values before they start or stop data flow. A derived view must assign popupView, the
 * settings panel, because many handlers show or collapse it. Editors commit on Return: they clear
 * keyboard focus, then ask the manager to recompute, and the CSV dialog sends its chosen format
 * only after it closes.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// Derived views attach these protected handlers to their own controls, and the handlers drive
    /// the manager held in viewModel.
    /// </summary>
    public class StatisticsScopeCommonControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Registered without metadata, so Title is null until it is set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(StatisticsScopeCommonControl));

        public string Title
        {
            // ReSharper disable once EventExceptionNotDocumented
            get => (string) GetValue(TitleProperty);
            // ReSharper disable once EventExceptionNotDocumented
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so it starts as false, the default for bool.
        /// </summary>
        public static readonly DependencyProperty IsUserSelectedProperty =
            DependencyProperty.Register(nameof(IsUserSelected), typeof(bool), typeof(StatisticsScopeCommonControl));

        public bool IsUserSelected
        {
            get => (bool) GetValue(IsUserSelectedProperty);
            set => SetValue(IsUserSelectedProperty, value);
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Set only by the two-argument constructor; most handlers dereference it without a null
        /// check, so they expect that constructor to have been used.
        /// </summary>
        protected readonly StatisticsScopeManager viewModel;
        protected readonly IMessenger logger;
        /// <summary>
        /// Not assigned in this class; a derived view must set it before any handler that touches
        /// it runs.
        /// </summary>
        protected Border popupView;

        #endregion Fields

        #region CToren

        /// <summary>
        /// Leaves viewModel, logger and popupView null.
        /// </summary>
        public StatisticsScopeCommonControl()
        { }


        public StatisticsScopeCommonControl(StatisticsScopeManager viewModel, IMessenger logger)
        {
            // The manager is also the DataContext, so XAML bindings resolve against it, and
            // SelectCSVFormat passes it on to the dialog.
            DataContext = viewModel;
            this.viewModel = viewModel;
            this.logger = logger;
        }

        #endregion CToren

        #region Common function

        /// <summary>
        /// Only ever shows the panel; hiding it is left to the settings toggle and the start,
        /// commit and stop paths.
        /// </summary>
        protected void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (popupView.Visibility != Visibility.Visible)
            {
                popupView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Branches on viewModel.Playing, which the start/stop toggle is expected to have updated
        /// by the time this handler runs.
        /// </summary>
        protected void StartStopButtonChecked(object sender, RoutedEventArgs e)
        {
            popupView.Visibility = Visibility.Collapsed;

            // The panel is collapsed even when there is no source to start.
            if (viewModel.Source == null)
            {
                return;
            }

            if (viewModel.Playing)
            {
                // The loaded file is closed first so that live data replaces any file playback.
                viewModel.DataLoader.CloseLoadedFile();

                viewModel.CollectForScope = true;

                viewModel.CallStartFired();

                // Coming from record mode, or after Stop, the handler returns to scope mode,
                // clears DisplaySampleRate and recomputes the interval with true; for example,
                // burst mode that was not stopped instead re-enables collection on the RecordData
                // source.
                if (viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Record || viewModel.Stop)
                {
                    viewModel.SelectedChartMode = (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope;
                    viewModel.DisplaySampleRate = string.Empty;
                    viewModel?.ComputeIntervalUpdate(true);
                }
                else
                {
                    (viewModel.Source as RecordData)?.EnableDataCollection();
                }

                // Cleared so that a later StopClicked starts from a running state.
                viewModel.Stop = false;
                viewModel.CanLoadPreivousOrNextRecord();
                viewModel.FireResetChartZoom();
            }
            else
            {
                // Pausing only stops collection for the scope; the chart mode and the source stay
                // as they are.
                viewModel.CollectForScope = false;
            }
        }

        /// <summary>
        /// Starts only when Recording is true and the source is not already recording; a second
        /// click during a recording just collapses the panel and clears Stop.
        /// </summary>
        protected void StartRecordingClicked(object sender, RoutedEventArgs e)
        {
            popupView.Visibility = Visibility.Collapsed;
            viewModel.Stop = false;

            if (viewModel.Source == null)
            {
                return;
            }

            if (viewModel.Recording && !(viewModel.Source as RecordData).IsRecording)
            {
                // Setting Playing to false halts the scope while the record mode takes over the
                // chart.
                viewModel.SelectedChartMode = (int)StatisticsScopeManager.StatisticsScopeChartMode.Record;
                viewModel.Playing = false;

                //reset mem arrays to start new recording
                viewModel.ClearResources();
                // The zoom is reset after the buffers are cleared, so the new recording starts in
                // an unzoomed view.
                viewModel.FireResetChartZoom();

                viewModel.StartLiveRecording();
            }
        }

        /// <summary>
        /// In scope mode this stops playback, in record mode it stops the RecordData recording, and
        /// in burst mode only the Stop flag changes.
        /// </summary>
        protected void StopClicked(object sender, RoutedEventArgs e)
        {
            viewModel.Stop = true;

            if (viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope)
            {
                viewModel.Playing = false;
            }
            else if (viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Record)
            {
                if (viewModel != null && viewModel.Source != null && viewModel.Source is RecordData)
                {
                    (viewModel.Source as RecordData).StopRecording();
                }
            }
        }

        /// <summary>
        /// Only raises the flag on the manager and resets the zoom; the manager acts on the flag.
        /// </summary>
        protected void ResetSource(object sender, RoutedEventArgs e)
        {
            viewModel.ResetSource = true;
            viewModel.FireResetChartZoom();
        }

        /// <summary>
        /// A Hidden panel counts as shown here, so a click collapses it.
        /// </summary>
        protected void OnSettingsClicked(object sender, RoutedEventArgs e)
        {
            // Show or hide the PopupView
            if (popupView.Visibility == Visibility.Collapsed)
            {
                popupView.Visibility = Visibility.Visible;
            }
            else
            {
                popupView.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Passes true, as the start path does, while the Return path in the editors passes false.
        /// </summary>
        protected void AcquisitionModeChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel?.ComputeIntervalUpdate(true);
        }

        protected void AcquisitionRecordModeChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.UpdateSettings();
        }

        /// <summary>
        /// With the Custom record type, the record length is capped at 120 seconds: 300 becomes 120
        /// and 90 stays 90. UpdateSettings then runs in every case.
        /// </summary>
        protected void SampleRateChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((StatisticsScopeManager.StatisticsScopeRecordType) viewModel.SelectedRecordStopAcquisitioType == StatisticsScopeManager.StatisticsScopeRecordType.Custom && viewModel.MaxRecordSeconds > 120)
            {
                viewModel.MaxRecordSeconds = 120;
            }
            viewModel.UpdateSettings();
        }

        /// <summary>
        /// Return in the seconds editor and in the samples editor takes the same commit path.
        /// </summary>
        protected void EditorKeyDownSeconds(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendSettingsAndStartLiveOrBurtMode();
            }
        }

        protected void EditorKeyDownSamples(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendSettingsAndStartLiveOrBurtMode();
            }
        }

        /// <summary>
        /// Clearing focus first lets an editor whose binding updates on lost focus push its value
        /// before UpdateSettings reads it.
        /// </summary>
        protected void EditorKeyRecordDownSeconds(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
                Keyboard.ClearFocus();
                viewModel.UpdateSettings();
                popupView.Visibility = Visibility.Collapsed;
            }
        }

        protected void EditorKeyRecordDownSamples(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
                Keyboard.ClearFocus();
                viewModel.UpdateSettings();
                popupView.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The interval is recomputed with false here, unlike the acquisition-mode change, which
        /// passes true.
        /// </summary>
        protected void SendSettingsAndStartLiveOrBurtMode()
        {
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
            Keyboard.ClearFocus();
            viewModel?.ComputeIntervalUpdate(false);
            popupView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stops a RecordData recording whatever the chart mode is, and leaves the Stop flag
        /// unchanged.
        /// </summary>
        protected void AbortRecording(object sender, RoutedEventArgs e)
        {
            if (viewModel != null && viewModel.Source != null && viewModel.Source is RecordData)
            {
                (viewModel.Source as RecordData).StopRecording();
            }
        }

        /// <summary>
        /// Both record-navigation buttons simply delegate to the manager.
        /// </summary>
        protected void LoadPreviousRecord(object sender, RoutedEventArgs e)
        {
            viewModel.LoadPreviousRecord();
        }

        protected void LoadNextRecord(object sender, RoutedEventArgs e)
        {
            viewModel.LoadNextRecord();
        }

        /// <summary>
        /// SetupCSV is hosted in a modal MetroWindow that shares this DataContext, so the dialog
        /// edits the manager's settings directly.
        /// </summary>
        protected void SelectCSVFormat()
        {
            SetupCSV csvSelectFormat = new SetupCSV(false, true);

            var window = new MetroWindow
            {
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = System.Windows.WindowStyle.ToolWindow,
                Owner = Application.Current?.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Title = LocalizationProvider.GetLocalizedValue("SelectCSVFormat"),
                TitleCharacterCasing = CharacterCasing.Normal,
                Content = csvSelectFormat,
                BorderBrush = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#2F2F2F")),
                BorderThickness = new Thickness(1),
                TitleForeground = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F2F2F2")),
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                DataContext = DataContext
            };

            // ShowDialog blocks until the window closes, so SendNewCSVFormat runs afterwards
            // however the dialog was dismissed.
            window.ShowDialog();
            viewModel.SendNewCSVFormat();
        }

        #endregion Common function

        #region Event Handlers

        protected void TriggerModeChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        protected void DelayTypeChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        protected void EditorKeyDownDelay(object sender, KeyEventArgs e)
        {
        }

        protected void EditorKeyDownBurstCount(object sender, KeyEventArgs e)
        {
        }

        protected void EditorKeyDownBurstAveraging(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Follows the same steps as StartRecordingClicked but selects burst mode; StopClicked
        /// later sets only Stop while burst mode is active.
        /// </summary>
        protected void StartBurstModeClicked(object sender, RoutedEventArgs e)
        {
            popupView.Visibility = Visibility.Collapsed;
            viewModel.Stop = false;

            if (viewModel.Source == null)
            {
                return;
            }

            if (viewModel.Recording && !(viewModel.Source as RecordData).IsRecording)
            {
                viewModel.SelectedChartMode = (int)StatisticsScopeManager.StatisticsScopeChartMode.Burst;
                viewModel.Playing = false;

                //reset mem arrays to start new recording
                viewModel.ClearResources();
                viewModel.FireResetChartZoom();

                viewModel.StartLiveRecording();
            }
        }

        #endregion Event Handlers
    }
}
