/*
 * Code-behind for a live measurement view with two XamDataChart plots that share one horizontal
 * window. It builds line series, legends and current-value tables from the view model's chart
 * settings, and turns zoom, pan, mouse-wheel and drag gestures into window rectangles. Chart one's
 * WindowRectChanged drives data reloading: when its window gets narrow, wide or near an edge,
 * HandleRectangleChangedEvent asks the view model, on a background task, to recompute the loaded
 * data and to return a new rectangle, which is then applied to both charts. The view model's
 * IsBusy flag is the shared lock for this work, and most user actions return early while it is
 * set. ViewModelUpdateChartInformation rebuilds the series and tables whenever the view model
 * raises UpdateChartInformation, and the settings popup takes a snapshot when it opens and then
 * either commits the new settings or restores the snapshot when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Media;
using Infragistics;
using Infragistics.Controls;
using Infragistics.Controls.Charts;
using Prism.Events;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Monitoring.ViewModels;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.SharedResources.Converters;
using Thorlabs.PMGUI.Contracts.Events;

namespace Thorlabs.PMGUI.Monitoring.Views
{
    /// <summary>
    /// Interaction logic for LiveChartView.xaml
    /// </summary>
    public partial class LiveChartView
    {
        /// <summary>
        /// Value labels for chart one's current-value table.
        /// SetupBaseInformationAndDetermineChartLines replaces this list with eight fresh
        /// TextBlocks on every rebuild, and SetupMeasurementDisplay binds each one to a series
        /// tooltip.
        /// </summary>
        public List<TextBlock> MeasurementValueLabelsChartOne = new List<TextBlock>(); //--> FirstChart
        public List<TextBlock> MeasurementValueLabelsChartTwo = new List<TextBlock>(); //--> SecondChart
        /// <summary>
        /// Timestamp lines of the two current-value tables. They are replaced on each rebuild, and
        /// both are bound to the same tooltip source: the first matching series of whichever table
        /// was set up last.
        /// </summary>
        public TextBlock DateTimeChartOne = new TextBlock();
        public TextBlock DateTimeChartTwo = new TextBlock();
        /// <summary>
        /// Header lines of the tables, bound to YAxisFirstChartTitle or YAxisSecondChartTitle
        /// through LayoutRoot's DataContext.
        /// </summary>
        public TextBlock CurrentMeasurementTypeChartOne = new TextBlock(); //--> FirstChart
        public TextBlock CurrentMeasurementTypeChartTwo = new TextBlock(); //--> SecondChart
        private readonly LiveChartManager viewModel;
        /// <summary>
        /// Set after the first Loaded event, so the second chart is collapsed only that one time.
        /// </summary>
        private bool loadFirstTime;
        /// <summary>
        /// Decides what LiveChartSettingsClosed does. OpenLiveChartSettings sets it to false and
        /// only OkClicked sets it to true, so any other way of closing the popup restores the
        /// snapshot.
        /// </summary>
        private bool shouldSave;
        /// <summary>
        /// Sub-settings last applied to each chart. They are refreshed after a rebuild and after
        /// the settings popup commits.
        /// </summary>
        private ChartSubSettings currentlyUsedSettingsChartOne;
        private ChartSubSettings currentlyUsedSettingsChartTwo;
        /// <summary>
        /// Snapshot of the settings taken when the popup opens. It is written back into the
        /// settings manager if the popup closes without OK.
        /// </summary>
        private ChartSettings OldChartSettings = new ChartSettings();

        /// <summary>
        /// InitializeComponent must run first, because every chart, axis, legend and grid used
        /// below is a named element created from the XAML.
        /// </summary>
        public LiveChartView(LiveChartManager viewModel, IEventAggregator eventAggregator, IMessenger logger)
        {
            InitializeComponent();

            DataContext = viewModel;
            this.viewModel = viewModel;
            // Every UpdateChartInformation from the view model rebuilds the series, legends and
            // value tables.
            this.viewModel.UpdateChartInformation += ViewModelUpdateChartInformation;

            SetUpAxisLayout();
            // The minimum window width of 0.08 lies just below the 0.1 zoom-in threshold in
            // HandleRectangleChangedEvent, so a user zoom can reach that threshold before the
            // chart refuses to narrow further.
            ChartOneLive.WindowRectMinWidth = 0.08;
            ChartTwoLive.WindowRectMinWidth = 0.08;
            ChartOneLive.WindowRectChanged += ChartOneLiveWindowRectChanged;
            ChartTwoLive.WindowRectChanged += ChartTwoLiveWindowRectChanged;

            // The settings panel gets its own manager. The popup handlers later read and restore
            // its ActualSettings through Settings.DataContext.
            Settings.SetViewModel(new LiveChartSettingsManager(eventAggregator, logger));

            // Both legends and their dividers start collapsed; ShowLegends reveals them.
            LegendFirstChart.Visibility = Visibility.Collapsed;
            FirstLegendChartDivider.Visibility = Visibility.Collapsed;
            LegendSecondChart.Visibility = Visibility.Collapsed;
            SecondLegendChartDivider.Visibility = Visibility.Collapsed;

            // Both crosshair series share one fixed brush.
            var colorCrosshair = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#005B70"));
            ChartOneLiveCrosshair.SetValue(Series.BrushProperty, colorCrosshair);
            ChartTwoLiveCrosshair.SetValue(Series.BrushProperty, colorCrosshair);

            currentlyUsedSettingsChartOne = new ChartSubSettings();
            currentlyUsedSettingsChartTwo = new ChartSubSettings();

            // The null-conditional skips the subscription if GetEvent returns null. When the
            // subscription exists, each StartDataLoggingEvent resets both charts to the full
            // window.
            var eventToReceiveData = eventAggregator.GetEvent<StartDataLoggingEvent>();
            eventToReceiveData?.Subscribe(StartLtmEventMethod);

            // The second chart is hidden in the Loaded handler rather than here.
            Loaded += LiveChartViewLoaded;
        }

        /// <summary>
        /// Handler for StartDataLoggingEvent. It resets only the charts' window rectangles to the
        /// full range and leaves the view model's zoom state as it is, unlike ResetZoom.
        /// </summary>
        public void StartLtmEventMethod(Tuple<object, string, string, bool, double> message)
        {
            ResetChartZoomRectangle();
        }

        /// <summary>
        /// Loaded can fire each time the view re-enters the visual tree. The flag limits collapsing
        /// the second chart to the first time, so a second chart shown later is not hidden again.
        /// </summary>
        private void LiveChartViewLoaded(object sender, RoutedEventArgs e)
        {
            if (!loadFirstTime)
            {
                HideSecondChart();
                loadFirstTime = true;
            }
        }

        /// <summary>
        /// Forwards chart one's window changes with isChartOne set to true. The sender check makes
        /// sure only chart one's own event is handled here.
        /// </summary>
        private void ChartOneLiveWindowRectChanged(object sender, RectChangedEventArgs e)
        {
            if (sender != null && sender is XamDataChart && (XamDataChart) sender == ChartOneLive)
                HandleRectangleChangedEvent(e.NewRect, true);
        }

        /// <summary>
        /// Forwards chart two's changes with false. HandleRectangleChangedEvent acts only when
        /// isChartOne is true, so window changes on chart two start no reload.
        /// </summary>
        private void ChartTwoLiveWindowRectChanged(object sender, RectChangedEventArgs e)
        {
            if (sender != null && sender is XamDataChart && (XamDataChart) sender == ChartTwoLive)
                HandleRectangleChangedEvent(e.NewRect, false);

        }

        /// <summary>
        /// Styles all four axes black. One TitleSettings and one AxisLabelSettings object are
        /// shared by both Y axes, and another pair by both X axes, so any later change to one of
        /// these objects affects both charts.
        /// </summary>
        private void SetUpAxisLayout()
        {
            var brushBlack = new SolidColorBrush(Colors.Black);

            var titleY = new TitleSettings();
            // An angle of -90 turns the Y title to run upward along the vertical axis.
            titleY.Angle = -90;
            titleY.Margin = new Thickness(0, 0, 5, 0);
            titleY.Foreground = brushBlack;
            titleY.IsHitTestVisible = true;

            var axisLabelY = new AxisLabelSettings();
            // A left margin of 35 applies to the labels of both Y axes, because this object is
            // shared.
            axisLabelY.Margin = new Thickness(35, 0, 10, 0);
            axisLabelY.Foreground = brushBlack;
            axisLabelY.IsHitTestVisible = true;

            SetYAxisLayout(yAxis, brushBlack, titleY, axisLabelY);
            SetYAxisLayout(yAxis2, brushBlack, titleY, axisLabelY);

            var axisLabelX = new AxisLabelSettings();
            axisLabelX.Foreground = brushBlack;
            // Fixed label extent and bottom placement for the date labels. Both X axes get this
            // same object.
            axisLabelX.Extent = 60;
            axisLabelX.Location = AxisLabelsLocation.OutsideBottom;
            axisLabelX.Margin = new Thickness(2, 0, 2, 0);

            var titleX = new TitleSettings();
            titleX.Foreground = brushBlack;

            SetXAxisLayout(xAxis, brushBlack, titleX, axisLabelX);
            SetXAxisLayout(xAxis2, brushBlack, titleX, axisLabelX);

        }

        /// <summary>
        /// Applies the shared title and label settings and a 2-unit axis stroke with 1-unit ticks
        /// to a date X axis.
        /// </summary>
        private void SetXAxisLayout(CategoryDateTimeXAxis axis, Brush brushColor, TitleSettings title, AxisLabelSettings labelSettings)
        {
            axis.TitleSettings = title;
            axis.LabelSettings = labelSettings;
            axis.TickStroke = brushColor;
            axis.TickStrokeThickness = 1;
            axis.Stroke = brushColor;
            axis.StrokeThickness = 2;
        }

        /// <summary>
        /// Like SetXAxisLayout, and also draws gray major grid lines and turns on hit testing for
        /// the Y axis.
        /// </summary>
        private void SetYAxisLayout(NumericYAxis axis, Brush brushColor, TitleSettings title, AxisLabelSettings labelSettings)
        {
            axis.Foreground = brushColor;
            axis.TitleSettings = title;
            axis.LabelSettings = labelSettings;
            axis.MajorStroke = new SolidColorBrush(Colors.Gray);
            axis.Stroke = brushColor;
            axis.StrokeThickness = 2;
            axis.TickStroke = brushColor;
            axis.TickStrokeThickness = 1;
            axis.IsHitTestVisible = true;
        }

        /// <summary>
        /// Moves the vertical zoombar with a negative left margin based on the chart width. For
        /// example, ActualWidth 500 gives a margin of -(1000 - 90) = -910.
        /// </summary>
        private void XamDataChartSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var chart = sender as XamDataChart;
            chart.VerticalZoombar.Margin = new Thickness(-((chart.ActualWidth * 2) - 90), 0, 0, 0);
        }

        #region Methods for Zoom/Pan events
        /// <summary>
        /// Decides, for chart one only, whether a window change needs new data. Width 0.1 or less
        /// zooms in, width 0.85 or more zooms out, X below 0.05 pans left and Right above 0.95 pans
        /// right. Each step is tried only while the view model is not busy and nothing earlier has
        /// started a reload. With no Data, nothing happens.
        /// </summary>
        public void HandleRectangleChangedEvent(Rect newRect, bool isChartOne)
        {
            // Becomes true once a zoom or pan task has started, which blocks every later check for
            // this event.
            var zoomWasHandled = false;

            //Zoom triggered
            if (isChartOne && viewModel.Data != null)
            {
                // For example, dragging chart one to X=0.45, Width=0.09 starts a zoom in, and a
                // window of width 0.9 starts a zoom out. A zoom that the view model refuses
                // returns false, so the panning checks below still run.
                if (newRect.Width <= 0.1 && !viewModel.IsBusy && !zoomWasHandled)
                    zoomWasHandled = HandleZoomInEvent(newRect);
                else if (newRect.Width >= 0.85 && !viewModel.IsBusy && !zoomWasHandled)
                    zoomWasHandled = HandleZoomOutEvent(newRect);

                //Pan triggered
                if ( newRect.X < 0.05 && !viewModel.IsBusy && !zoomWasHandled)
                    zoomWasHandled = HandlePanning(newRect, true);
                else if (newRect.Right > 0.95 && !viewModel.IsBusy && !zoomWasHandled)
                    zoomWasHandled = HandlePanning(newRect, false);

                // When no reload started, the right edge decides whether live data keeps scrolling
                // the view. Right=0.96 sets keepUpdatingData to false, so a user looking at older
                // data is not pulled along; Right=0.98 sets it to true again.
                if (!zoomWasHandled) {
                    if (newRect.Right < 0.975 && !viewModel.IsBusy) {
                        viewModel.keepUpdatingData = false;
                    }
                    else if (newRect.Right >= 0.975 && !viewModel.IsBusy) {
                        viewModel.keepUpdatingData = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous zoom in and returns true, or returns false at once if the view
        /// model reports that no further zoom in is possible.
        /// </summary>
        public bool HandleZoomInEvent(Rect sentWindow)
        {
            if (!viewModel.IsZoomInPossible())
            {
                return false;
            }

            // Interaction is switched off and IsBusy is set before the task starts, so no gesture
            // and no other rectangle event can start a second reload while the data is recomputed.
            DisableChartsInteraction();
            viewModel.IsBusy = true;

            // Fallback start and width. The continuation applies these if the worker never
            // replaces them.
            var newRectangleParameters = new Tuple<double, double>(0.1, 0.8);

            // A window that ends exactly at the right edge (Right == 1) uses the right-border
            // calculation. Any other window goes through the helper with its X and width.
            if (sentWindow.Right == 1)
            {
                // The task is created unstarted, so the continuation can be attached before it
                // runs.
                var zoomInTask = new System.Threading.Tasks.Task(() =>
                {
                    // The view model recalculates its data on the worker thread and returns the
                    // new start (Item1) and width (Item2) in 0–1 window units.
                    var calculatedRectangleParameters = viewModel.CalculateAndSetDataZoomInRightBorder(sentWindow.X, sentWindow.Width);
                    newRectangleParameters = new Tuple<double, double>(calculatedRectangleParameters.Item1, calculatedRectangleParameters.Item2);
                });

                // TaskAwaiter.OnCompleted resumes on the captured synchronization context. Called
                // from a WPF event, that context is the UI dispatcher, which the chart and switch
                // assignments below require.
                zoomInTask.GetAwaiter().OnCompleted(() =>
                {
                    // Unit and prefix text is refreshed for the new data range before the window
                    // changes.
                    viewModel.SetUnitsWithPrefixInGUI(viewModel.ActualSettings);
                    EnableChartsInteraction();
                    // Both charts get the same X and width, while each keeps its own Y and height,
                    // so a vertical zoom survives a data reload.
                    ChartOneLive.WindowRect = new Rect
                    {
                        X = newRectangleParameters.Item1,
                        Width = newRectangleParameters.Item2,
                        Y = ChartOneLive.ActualWindowRect.Y,
                        Height = ChartOneLive.ActualWindowRect.Height
                    };

                    ChartTwoLive.WindowRect = new Rect
                    {
                        X = newRectangleParameters.Item1,
                        Width = newRectangleParameters.Item2,
                        Y = ChartTwoLive.ActualWindowRect.Y,
                        Height = ChartTwoLive.ActualWindowRect.Height
                    };

                    // IsBusy is cleared only after both rectangles are set, so a WindowRectChanged
                    // raised by those assignments while it is still set does not start another
                    // reload.
                    viewModel.IsBusy = false;

                    // If zoomSwitcher is checked, it is unchecked after the zoom and both preview
                    // rectangles are reset to the full range.
                    if (zoomSwitcher.IsChecked.Value)
                    {
                        zoomSwitcher.IsChecked = false;
                        ChartOneLive.PreviewRect = new Rect(0, 0, 1, 1);
                        ChartTwoLive.PreviewRect = new Rect(0, 0, 1, 1);
                    }
                });

                // Starts the worker after the continuation has been registered. Outside a task,
                // the current scheduler is the thread pool, so the calculation runs off the UI
                // thread.
                zoomInTask.Start();
            }
            else
            {
                // Same sequence as the right-edge branch. Only the calculation differs: the helper
                // is called with true plus the window's X and width.
                var zoomInTask = new System.Threading.Tasks.Task(() =>
                {
                    var calculatedRectangleParameters = viewModel.CalculateAndSetDataZoomInHelperFunction(true, sentWindow.X,sentWindow.Width);
                    newRectangleParameters = new Tuple<double, double>(calculatedRectangleParameters.Item1, calculatedRectangleParameters.Item2);
                });

                zoomInTask.GetAwaiter().OnCompleted(() =>
                {
                    viewModel.SetUnitsWithPrefixInGUI(viewModel.ActualSettings);
                    EnableChartsInteraction();
                    ChartOneLive.WindowRect = new Rect
                    {
                        X = newRectangleParameters.Item1,
                        Width = newRectangleParameters.Item2,
                        Y = ChartOneLive.ActualWindowRect.Y,
                        Height = ChartOneLive.ActualWindowRect.Height
                    };

                    ChartTwoLive.WindowRect = new Rect
                    {
                        X = newRectangleParameters.Item1,
                        Width = newRectangleParameters.Item2,
                        Y = ChartTwoLive.ActualWindowRect.Y,
                        Height = ChartTwoLive.ActualWindowRect.Height
                    };

                    viewModel.IsBusy = false;

                    if (zoomSwitcher.IsChecked.Value)
                    {
                        zoomSwitcher.IsChecked = false;
                        ChartOneLive.PreviewRect = new Rect(0, 0, 1, 1);
                        ChartTwoLive.PreviewRect = new Rect(0, 0, 1, 1);
                    }
                });

                zoomInTask.Start();
            }
            // True means a reload has started, which makes HandleRectangleChangedEvent skip the
            // panning and live-update checks for this event.
            return true;
        }

        /// <summary>
        /// Starts an asynchronous zoom out with the same lock, continuation and two-chart update
        /// pattern as HandleZoomInEvent, or returns false when the view model rejects it.
        /// </summary>
        public bool HandleZoomOutEvent(Rect sentWindow)
        {
            if (!viewModel.IsZoomOutPossible())
            {
                return false;
            }

            // Fallback start and width for the continuation in case the worker does not replace
            // them.
            var newRectangleParameters = new Tuple<double, double>(0.4, 0.1);

            DisableChartsInteraction();
            viewModel.IsBusy = true;

            var zoomOutTask = new System.Threading.Tasks.Task(() =>
            {
                // The view model widens its data range and returns the new window start and width
                // in 0–1 units.
                var calculatedRectangleParameters = viewModel.CalculateAndSetDataZoomedOut(sentWindow.X, sentWindow.Width);
                newRectangleParameters = new Tuple<double, double>(calculatedRectangleParameters.Item1, calculatedRectangleParameters.Item2);
            });

            zoomOutTask.GetAwaiter().OnCompleted(() =>
            {
                viewModel.SetUnitsWithPrefixInGUI(viewModel.ActualSettings);
                EnableChartsInteraction();
                // As with zoom in, the horizontal window is shared by both charts and each chart
                // keeps its own vertical range.
                ChartOneLive.WindowRect = new Rect
                {
                    X = newRectangleParameters.Item1,
                    Width = newRectangleParameters.Item2,
                    Y = ChartOneLive.ActualWindowRect.Y,
                    Height = ChartOneLive.ActualWindowRect.Height
                };

                ChartTwoLive.WindowRect = new Rect
                {
                    X = newRectangleParameters.Item1,
                    Width = newRectangleParameters.Item2,
                    Y = ChartTwoLive.ActualWindowRect.Y,
                    Height = ChartTwoLive.ActualWindowRect.Height
                };

                viewModel.IsBusy = false;
            });

            zoomOutTask.Start();
            return true;
        }

        /// <summary>
        /// Starts an asynchronous pan in the given direction, or returns false when the view model
        /// says no more data lies that way. Unlike a zoom, a pan keeps the window width the user
        /// had and takes only the new start position from the view model.
        /// </summary>
        public bool HandlePanning(Rect sentWindow, bool isPanningToTheLeft)
        {
            if (isPanningToTheLeft)
            {
                if (!viewModel.IsPanningLeftPossible())
                {
                    return false;
                }

                // Fallback values. Only Item1 (the start) is used below.
                var newRectangleParameters = new Tuple<double, double>(0.2, 0.8);
                DisableChartsInteraction();


                viewModel.IsBusy = true;
                var panningTask = new System.Threading.Tasks.Task(() =>
                {
                    // The view model shifts its data to the left and returns where the current
                    // view falls inside the new range.
                    var calculatedRectangleParameters = viewModel.CalculateAndSetDataPanningLeft(sentWindow.X, sentWindow.Width);
                    newRectangleParameters = new Tuple<double, double>(calculatedRectangleParameters.Item1, calculatedRectangleParameters.Item2);
                });

                panningTask.GetAwaiter().OnCompleted(() =>
                {
                    viewModel.SetUnitsWithPrefixInGUI(viewModel.ActualSettings);
                    EnableChartsInteraction();

                    // The width comes from sentWindow, not the calculation. For example, a
                    // returned X of 0.3 with a sent width of 0.2 gives the window (0.3, 0.2) on
                    // both charts.
                    var newWindowRectOne = new Rect
                    {
                        X = newRectangleParameters.Item1,
                        Width = sentWindow.Width,
                        Y = ChartOneLive.ActualWindowRect.Y,
                        Height = ChartOneLive.ActualWindowRect.Height
                    };

                    var newWindowRectTwo = new Rect
                    {
                        X = newRectangleParameters.Item1,
                        Width = sentWindow.Width,
                        Y = ChartTwoLive.ActualWindowRect.Y,
                        Height = ChartTwoLive.ActualWindowRect.Height
                    };

                    ChartOneLive.WindowRect = newWindowRectOne;
                    ChartTwoLive.WindowRect = newWindowRectTwo;

                    // Cleared after both rectangles are set, for the same reason as in the zoom
                    // handlers.
                    viewModel.IsBusy = false;
                });

                panningTask.Start();
            }
            else
            {
                if (!viewModel.IsPanningRightPossible())
                {
                    return false;
                }

                // Fallback values. Only Item1 is read by the continuation.
                var newRectangleParameters = new Tuple<double, double>(0.2, 0.8);

                viewModel.IsBusy = true;
                var panningTask = new System.Threading.Tasks.Task(() =>
                {
                    // Mirror of the left pan: the view model shifts its data to the right and
                    // returns the new start.
                    var calculatedRectangleParameters = viewModel.CalculateAndSetDataPanningRight(sentWindow.X, sentWindow.Width);
                    newRectangleParameters = new Tuple<double, double>(calculatedRectangleParameters.Item1, calculatedRectangleParameters.Item2);
                });

                panningTask.GetAwaiter().OnCompleted(() =>
                {
                    viewModel.SetUnitsWithPrefixInGUI(viewModel.ActualSettings);
                    EnableChartsInteraction();

                    // Keeps the sent width and applies the returned start to both charts.
                    var newWindowRectOne = new Rect
                    {
                        X = newRectangleParameters.Item1,
                        Y = ChartOneLive.ActualWindowRect.Y,
                        Width = sentWindow.Width,
                        Height = ChartOneLive.ActualWindowRect.Height
                    };

                    var newWindowRectTwo = new Rect
                    {
                        X = newRectangleParameters.Item1,
                        Y = ChartTwoLive.ActualWindowRect.Y,
                        Width = sentWindow.Width,
                        Height = ChartTwoLive.ActualWindowRect.Height
                    };

                    ChartOneLive.WindowRect = newWindowRectOne;
                    ChartTwoLive.WindowRect = newWindowRectTwo;

                    viewModel.IsBusy = false;
                });

                panningTask.Start();
            }
            // Reached only after a pan task has started.
            return true;
        }
        #endregion

        #region Reset Methods
        /// <summary>
        /// Resets ChartToReset to the full vertical range and copies the horizontal window from
        /// ChartInfo. LiveChartSettingsClosed passes chart one as ChartInfo for both charts, so
        /// they stay horizontally aligned.
        /// </summary>
        public void ResetYAxis(XamDataChart ChartToReset, XamDataChart ChartInfo)
        {
            ChartToReset.WindowRect =
                new Rect
                {
                    X = ChartInfo.ActualWindowRect.X,
                    Width = ChartInfo.ActualWindowRect.Width,
                    Y = 0,
                    Height = 1
                };
        }

        /// <summary>
        /// Reset button handler. It is ignored while a reload is running. Otherwise the view model
        /// restores its unzoomed data first, and then both windows are set to the full range.
        /// </summary>
        public void ResetZoom(object sender, RoutedEventArgs e)
        {
            if (viewModel.IsBusy)
                return;
            viewModel.ResetZoom();
            ResetChartZoomRectangle();
        }

        /// <summary>
        /// Sets both charts to the full 0–1 window in both directions without touching the view
        /// model's data.
        /// </summary>
        public void ResetChartZoomRectangle()
        {
            ChartOneLive.WindowRect = new Rect { X = 0, Width = 1, Y = 0, Height = 1 };
            ChartTwoLive.WindowRect = new Rect { X = 0, Width = 1, Y = 0, Height = 1 };
        }

        /// <summary>
        /// Resets the vertical zoom of both charts, keeping chart one's horizontal window for both.
        /// It is ignored while busy.
        /// </summary>
        public void ResetYAxis(object sender, RoutedEventArgs e)
        {
            if (viewModel.IsBusy)
                return;

            var newWindowRect = new Rect
            {
                X = ChartOneLive.ActualWindowRect.X,
                Width = ChartOneLive.ActualWindowRect.Width,
                Y = 0,
                Height = 1
            };

            ChartOneLive.WindowRect = newWindowRect;
            ChartTwoLive.WindowRect = newWindowRect;
        }

        #endregion

        #region Chart related methods
        /// <summary>
        /// Collapses the second chart with its legend, divider, value table and ScaleXAxis, and
        /// makes chart one's container span four grid rows. ShowSecondChart sets the span back to
        /// one.
        /// </summary>
        public void HideSecondChart()
        {
            Grid.SetRowSpan(ChartOneLive.Parent as Grid, 4);
            LegendSecondChart.Visibility = Visibility.Collapsed;
            SecondLegendChartDivider.Visibility = Visibility.Collapsed;
            ChartDivider.Visibility = Visibility.Collapsed;
            ChartTwoLive.Visibility = Visibility.Collapsed;
            CurrentValuesSecondChart.Visibility = Visibility.Collapsed;
            ScaleXAxis.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Restores the one-row span and the second chart. Chart two's legend and value table
        /// appear only if chart one's are visible, so both charts stay in the same display state.
        /// </summary>
        public void ShowSecondChart()
        {
            Grid.SetRowSpan(ChartOneLive.Parent as Grid, 1);
            ChartDivider.Visibility = Visibility.Visible;
            ChartTwoLive.Visibility = Visibility.Visible;
            ScaleXAxis.Visibility = Visibility.Visible;

            if (LegendFirstChart.Visibility == Visibility.Visible)
            {
                SecondLegendChartDivider.Visibility = Visibility.Visible;
                LegendSecondChart.Visibility = Visibility.Visible;
            }

            if (CurrentValuesFirstChart.Visibility == Visibility.Visible)
            {
                CurrentValuesSecondChart.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Rebuilds a legend grid from the selected lines of the matching chart. It does nothing
        /// while the settings or either sub-setting is null. The grid's name picks the chart:
        /// "LegendFirstChart" uses the first chart's lines, and any other name uses the second
        /// chart's.
        /// </summary>
        public void SetupLegend(Grid legend)
        {
            if (viewModel.ActualSettings == null || viewModel.ActualSettings.SubSettingsFirstChart == null ||
                viewModel.ActualSettings.SubSettingsSecondChart == null) return;

            // Clearing columns, rows and children first lets the method be called again, for
            // example from ResizeLegends, without stacking entries.
            legend.ColumnDefinitions.Clear();
            legend.RowDefinitions.Clear();
            legend.Children.Clear();

            var currLines = legend.Name.Equals("LegendFirstChart")
                ? viewModel.ActualSettings.SubSettingsFirstChart.Lines.ToList()
                : viewModel.ActualSettings.SubSettingsSecondChart.Lines.ToList();

            // Entries per row come from the view width at 155 units each, so width 800 gives
            // floor(5.16) = 5. A width below 155 gives 0, which puts every entry on a new row and
            // leaves row 0 empty.
            var amountOfDevicesPerRow = (int) Math.Floor(LiveChartViewGrid.ActualWidth / 155);

            var currentRow = 0;
            var currentAmountOfItemsInThisRow = 0;

            // Row 0 exists before the loop, because createNewEntryInLegend adds a row only when
            // the current one is full.
            var firstRowDefinition = new RowDefinition();
            legend.RowDefinitions.Add(firstRowDefinition);

            //Setup the legend
            for (var i = 0; i < currLines.Count; i++)
            {
                // Only selected lines get an entry. The returned pair carries the row and the
                // count in that row on to the next entry.
                if (currLines[i].Selected)
                {
                    //Cretate a new row if necessary
                    var (item1, item2) = createNewEntryInLegend(legend, currentRow, currentAmountOfItemsInThisRow,
                        amountOfDevicesPerRow, currLines[i]);
                    currentRow = item1;
                    currentAmountOfItemsInThisRow = item2;
                }
            }
        }

        /// <summary>
        /// Collapses both legends and their dividers.
        /// </summary>
        public void HideLegends(object sender, RoutedEventArgs e)
        {
            LegendFirstChart.Visibility = Visibility.Collapsed;
            FirstLegendChartDivider.Visibility = Visibility.Collapsed;
            LegendSecondChart.Visibility = Visibility.Collapsed;
            SecondLegendChartDivider.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows chart one's legend, and chart two's only while the second chart is actually
        /// visible.
        /// </summary>
        public void ShowLegends(object sender, RoutedEventArgs e)
        {
            LegendFirstChart.Visibility = Visibility.Visible;
            FirstLegendChartDivider.Visibility = Visibility.Visible;
            if (ChartTwoLive.IsVisible)
            {
                LegendSecondChart.Visibility = Visibility.Visible;
                SecondLegendChartDivider.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Rebuilds only the legends that are visible, so the entries per row follow the new width.
        /// </summary>
        public void ResizeLegends(object sender, RoutedEventArgs e)
        {
            if (LegendFirstChart.Visibility == Visibility.Visible)
                SetupLegend(LegendFirstChart);

            if (LegendSecondChart.Visibility == Visibility.Visible)
                SetupLegend(LegendSecondChart);
        }

        /// <summary>
        /// Turns on both crosshairs. The second value table appears only if chart two is visible.
        /// </summary>
        public void EnableCrosshairs(object sender, RoutedEventArgs e)
        {
            ChartOneLive.CrosshairVisibility = Visibility.Visible;
            ChartTwoLive.CrosshairVisibility = Visibility.Visible;
            CurrentValuesFirstChart.Visibility = Visibility.Visible;
            if (ChartTwoLive.Visibility == Visibility.Visible)
            {
                CurrentValuesSecondChart.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the crosshairs and collapses both value tables.
        /// </summary>
        public void DisableCrosshairs(object sender, RoutedEventArgs e)
        {
            ChartOneLive.CrosshairVisibility = Visibility.Hidden;
            ChartTwoLive.CrosshairVisibility = Visibility.Hidden;
            CurrentValuesFirstChart.Visibility = Visibility.Collapsed;
            CurrentValuesSecondChart.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds one current-value table. Row 0 holds the axis title, row 1 the timestamp, and
        /// rows 2 and on hold one colour swatch and value label per selected line. Each label is
        /// then bound to the hidden tooltip text of its series. The grid's name picks the chart.
        /// The label lists hold eight entries, so at most eight selected lines can be shown.
        /// </summary>
        public void SetupMeasurementDisplay(Grid CurrentValueGrid)
        {
            CurrentValueGrid.ColumnDefinitions.Clear();
            CurrentValueGrid.RowDefinitions.Clear();
            CurrentValueGrid.Children.Clear();

            var currLines = new List<ChartLine>();

            //Setup the base
            currLines = SetupBaseInformationAndDetermineChartLines(CurrentValueGrid);

            //Setup the grid
            SetUpGrid(CurrentValueGrid);

            //Setup the table
            var currentIndex = 0;
            // currentIndex counts only selected lines, so the rows stay contiguous even when
            // unselected lines lie in between.
            for (var i = 0; i < currLines.Count; i++)
            {
                if (currLines[i].Selected)
                {
                    AddLineToGrid(CurrentValueGrid, currLines[i], currentIndex);
                    currentIndex++;
                }
            }

            var i1 = 0;
            // Chooses the chart whose series feed this table.
            var relevantChart = CurrentValueGrid.Name.Equals("CurrentValuesFirstChart") ? ChartOneLive : ChartTwoLive;
            for (var i = 0; i < relevantChart.Series.Count; i++)
            {
                // Only series whose tooltip is a StackPanel match. Those created by
                // CreateLineSeriesFromLine carry one and are added in the order of their selected
                // lines, so i1 lines up with the row index used by AddLineToGrid.
                if (relevantChart.Series[i] != null && relevantChart.Series[i] is LineSeries && (relevantChart.Series[i] as LineSeries).ToolTip != null && (relevantChart.Series[i] as LineSeries).ToolTip is StackPanel)
                {

                    // The timestamp is bound only once, from the first matching series, and both
                    // timestamp blocks get that binding. The table set up last therefore decides
                    // the source; ViewModelUpdateChartInformation sets up the second table last.
                    if (i1 == 0)
                    {
                        DateTimeChartOne.Text = "";
                        var dateBinding = new Binding("Text");
                        // Child 0 of the tooltip is the time TextBlock built in
                        // CreateLineSeriesFromLine.
                        dateBinding.Source = ((relevantChart.Series[i] as LineSeries).ToolTip as StackPanel).Children[0] as TextBlock;

                        var dateConverter = new DefaultStringConverter();
                        // The converter's DefaultString starts as the current time and is replaced
                        // by the first data point's timestamp when Data has entries.
                        dateConverter.DefaultString = DateTimeParser.ToStringWithMilliseconds(DateTime.Now);
                        dateBinding.Converter = dateConverter;

                        if (viewModel.Data.Count > 0)
                            dateConverter.DefaultString = DateTimeParser.ToStringWithMilliseconds(viewModel.Data[0].Item1);

                        BindingOperations.SetBinding(DateTimeChartOne, TextBlock.TextProperty, dateBinding);
                        BindingOperations.SetBinding(DateTimeChartTwo, TextBlock.TextProperty, dateBinding);
                    }

                    var bindingValue = new Binding("Text");
                    // Child 1 of the tooltip is the value TextBlock, so each label mirrors what
                    // the tooltip shows for the hovered point.
                    bindingValue.Source = ((relevantChart.Series[i] as LineSeries).ToolTip as StackPanel).Children[1] as TextBlock;
                    var converter = new DefaultStringConverter();
                    bindingValue.Converter = converter;
                    // Starts as 0 with three decimals, formatted with the localization culture.
                    converter.DefaultString = Math.Round(0.0, 3).ToString("F3", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);


                    if (CurrentValueGrid.Name.Equals("CurrentValuesFirstChart"))
                    {
                        if (viewModel.Data.Count > 0)
                        {
                            // The data column comes from the series path. For example, "Item2[3]"
                            // splits on '[' and ']' into "Item2", "3" and "", which gives position
                            // 3. A path without brackets throws inside the try, and position stays
                            // 0.
                            var position = 0;
                            try
                            {
                                var valuePath = (relevantChart.Series[i] as LineSeries).ValueMemberPath;
                                var regExp = valuePath.Split('[', ']')[1];
                                if (regExp != null)
                                    int.TryParse(regExp, out position);
                            }
                            catch
                            {
                            }

                            // The stored value is scaled by the chart's prefix factor and shown
                            // with three decimals. For example, with a factor of 1000, a value of
                            // 0.0042 becomes "4.200".
                            var factor = MathRanges.GetFactorFromPrefix(viewModel.PrefixFirstChart);
                            var value = viewModel.Data[0].Item2[position];

                            converter.DefaultString = Math.Round(value * factor, 3).ToString("F3", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                        }
                        // The i1-th label of chart one now follows this series' tooltip value.
                        BindingOperations.SetBinding(MeasurementValueLabelsChartOne[i1], TextBlock.TextProperty, bindingValue);
                    }
                    else
                    {
                        if (viewModel.Data.Count > 0)
                        {
                            var position = 0;
                            try
                            {
                                var valuePath = (relevantChart.Series[i] as LineSeries).ValueMemberPath;
                                var regExp = valuePath.Split('[', ']')[1];
                                if (regExp != null)
                                    int.TryParse(regExp, out position);
                            }
                            catch
                            {
                            }

                            // Same computation for the second chart, using its own prefix.
                            var factor = MathRanges.GetFactorFromPrefix(viewModel.PrefixSecondChart);
                            var value = viewModel.Data[0].Item2[position];

                            converter.DefaultString = Math.Round(value * factor, 3).ToString("F3", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                        }
                        BindingOperations.SetBinding(MeasurementValueLabelsChartTwo[i1], TextBlock.TextProperty, bindingValue);
                    }

                    ((relevantChart.Series[i] as LineSeries).ToolTip as StackPanel).Visibility = Visibility.Hidden;
                    // Advances only for matching series, keeping the label index in step with the
                    // table rows.
                    i1++;
                }
            }
        }
        #endregion

        #region Eventhandler methods
        /// <summary>
        /// Left-drag on both charts now draws a zoom rectangle.
        /// </summary>
        private void ZoomTypeSelection(object sender, RoutedEventArgs e)
        {
            ChartOneLive.DefaultInteraction = InteractionState.DragZoom;
            ChartTwoLive.DefaultInteraction = InteractionState.DragZoom;
        }

        /// <summary>
        /// Left-drag on both charts now pans.
        /// </summary>
        private void ZoomTypeMouseWheel(object sender, RoutedEventArgs e)
        {
            ChartOneLive.DefaultInteraction = InteractionState.DragPan;
            ChartTwoLive.DefaultInteraction = InteractionState.DragPan;
        }

        /// <summary>
        /// Turns off the settings panel's colour pickers when the panel is clicked.
        /// </summary>
        private void SettingsMouseDown(object sender, MouseButtonEventArgs e)
        {
            Settings.DisableColorPickers();
        }

        /// <summary>
        /// Adds one legend entry, a colour swatch plus the line's DeviceParameter text, and returns
        /// the row used and the new count for that row. When the row already holds
        /// amountOfDevicesPerRow entries, a new row is added and the count starts again at 0.
        /// </summary>
        private Tuple<int, int> createNewEntryInLegend(Grid legend, int currentRow, int currentAmountOfItemsInThisRow, int amountOfDevicesPerRow, ChartLine line)
        {
            var rowToUse = currentRow;
            if (currentAmountOfItemsInThisRow >= amountOfDevicesPerRow)
            {
                var newRowDefinition = new RowDefinition();
                legend.RowDefinitions.Add(newRowDefinition);
                currentAmountOfItemsInThisRow = 0;
                rowToUse++;
            }

            // Two auto-width columns are added for every entry, whatever its row, so the grid ends
            // up with twice as many columns as selected lines. Placement reuses indices starting
            // at 0 on each row.
            var all = new ColumnDefinition() { Width = GridLength.Auto };
            legend.ColumnDefinitions.Add(all);


            var lab = new Label()
            {
                Background = line.LineColorCurrentlyDisplayed,
                Width = 15,
                Height = 15,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            var stackColour = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            stackColour.SetValue(Grid.RowProperty, rowToUse);
            // Entry k in a row uses column 2k for the swatch and 2k+1 for the text. For example,
            // the third entry uses columns 4 and 5.
            stackColour.SetValue(Grid.ColumnProperty, 2 * currentAmountOfItemsInThisRow);
            stackColour.Children.Add(lab);
            legend.Children.Add(stackColour);

            var tex = new ColumnDefinition() { Width = GridLength.Auto };
            legend.ColumnDefinitions.Add(tex);

            var text = new TextBlock()
            {
                Text = line.DeviceParameter,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(2, 5, 2, 5)
            };

            // A GridSplitter is stacked under the text, aligned to the right.
            var grid = new GridSplitter
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            var stack = new StackPanel();
            stack.SetValue(Grid.RowProperty, rowToUse);
            stack.SetValue(Grid.ColumnProperty, 2 * currentAmountOfItemsInThisRow + 1);
            stack.Children.Add(text);
            stack.Children.Add(grid);
            legend.Children.Add(stack);

            // For example, with 5 per row, calling this with (row 0, count 5) places the entry at
            // row 1, column 0 and returns (1, 1).
            return new Tuple<int, int>(rowToUse, currentAmountOfItemsInThisRow + 1);
        }

        /// <summary>
        /// Restores drag-panning and both zoom directions on both charts after a reload finishes.
        /// </summary>
        private void EnableChartsInteraction()
        {
            ChartOneLive.DefaultInteraction = InteractionState.DragPan;
            ChartOneLive.VerticalZoomable = true;
            ChartOneLive.HorizontalZoomable = true;
            ChartTwoLive.DefaultInteraction = InteractionState.DragPan;
            ChartTwoLive.VerticalZoomable = true;
            ChartTwoLive.HorizontalZoomable = true;
        }

        /// <summary>
        /// Blocks dragging and zooming on both charts while a reload task runs, so the user cannot
        /// change the window mid-calculation.
        /// </summary>
        private void DisableChartsInteraction()
        {
            ChartOneLive.DefaultInteraction = InteractionState.None;
            ChartOneLive.VerticalZoomable = false;
            ChartOneLive.HorizontalZoomable = false;
            ChartTwoLive.DefaultInteraction = InteractionState.None;
            ChartTwoLive.VerticalZoomable = false;
            ChartTwoLive.HorizontalZoomable = false;
        }

        /// <summary>
        /// Rebuilds both charts from the current settings. Old bindings are removed, all series are
        /// dropped, one series is created per selected line, and then the legends, the saved
        /// tooltip and crosshair series and the value tables are added back. When Data is empty or
        /// ActualSettings is null, the charts are left with no series at all.
        /// </summary>
        private void ViewModelUpdateChartInformation(object sender, EventArgs e)
        {
            // Clear all bindings to the chart's data
            foreach (var chartSerie in ChartOneLive.Series.Concat(ChartTwoLive.Series))
            {
                if (chartSerie is LineSeries)
                {
                    // Removes each old line series' bindings to Data and the axes before the
                    // series is discarded.
                    BindingOperations.ClearAllBindings(chartSerie);
                }
            }

            // The tooltip and crosshair series come from the XAML. Holding them in locals across
            // Series.Clear lets them be added back after the line series.
            var one = ChartOneLiveToolTip;
            var two = ChartTwoLiveToolTip;
            var oneCorsshair = ChartOneLiveCrosshair;
            var twoCorsshair = ChartTwoLiveCrosshair;

            ChartOneLive.Series.Clear();
            ChartTwoLive.Series.Clear();

            if (viewModel.Data.Count > 0 && viewModel.ActualSettings != null)
            {

                //Used for first chart
                foreach (var line in viewModel.ActualSettings.SubSettingsFirstChart.Lines)
                {
                    if (line.Selected)
                    {
                        // First-chart lines are bound to xAxis, yAxis and the view model's
                        // PrefixFirstChart.
                        var lineSerie = CreateLineSeriesFromLine(line, "xAxis", "yAxis", "PrefixFirstChart");
                        ChartOneLive.Series.Add(lineSerie);
                    }
                }

                // Used for second chart
                foreach (var line in viewModel.ActualSettings.SubSettingsSecondChart.Lines)
                {
                    if (line.Selected)
                    {
                        // Second-chart lines use the second chart's axes and its prefix property.
                        var lineSerie = CreateLineSeriesFromLine(line, "xAxis2", "yAxis2", "PrefixSecondChart");
                        ChartTwoLive.Series.Add(lineSerie);
                    }
                }

                // Legends are built before the tables, and the tooltip and crosshair series are
                // added back after the line series. SetupMeasurementDisplay then scans the final
                // series list.
                SetupLegend(LegendFirstChart);
                SetupLegend(LegendSecondChart);

                ChartOneLive.Series.Add(one);
                ChartTwoLive.Series.Add(two);
                ChartOneLive.Series.Add(oneCorsshair);
                ChartTwoLive.Series.Add(twoCorsshair);

                SetupMeasurementDisplay(CurrentValuesFirstChart);
                SetupMeasurementDisplay(CurrentValuesSecondChart);


                // Records which sub-settings the charts were built from.
                if (viewModel.ActualSettings.SubSettingsFirstChart != null)
                {
                    currentlyUsedSettingsChartOne = viewModel.ActualSettings.SubSettingsFirstChart;
                }
                if (viewModel.ActualSettings.SubSettingsSecondChart != null)
                {
                    currentlyUsedSettingsChartTwo = viewModel.ActualSettings.SubSettingsSecondChart;
                }

                

                // This only shows the second chart; hiding it is left to LiveChartSettingsClosed
                // and the Loaded handler.
                if (viewModel.ActualSettings.IsSecondChartVisible)
                    ShowSecondChart();
            }
        }

        /// <summary>
        /// Creates one line series for a chart line. Its values come from column FileIndex of each
        /// Data item, its axes are found by element name, and its tooltip is a two-line StackPanel
        /// (time, value). SetupMeasurementDisplay relies on that child order.
        /// </summary>
        private LineSeries CreateLineSeriesFromLine(ChartLine line, string elementNameXBinding,
            string elementNameYBinding, string pathPrefix)
        {
            var lineSerie = new LineSeries();

            lineSerie.MarkerType = MarkerType.None;
            lineSerie.Brush = line.LineColorCurrentlyDisplayed;
            // For example, FileIndex 2 gives "Item2[2]", the third value of each data tuple.
            lineSerie.ValueMemberPath = $"Item2[{line.FileIndex}]";
            lineSerie.Resolution = 2;

            // ItemsSource is bound to the view model's Data, so new samples reach the series
            // through the binding.
            var dataItemSourceBinding = new Binding("Data");
            dataItemSourceBinding.Source = viewModel;
            BindingOperations.SetBinding(lineSerie, HorizontalAnchoredCategorySeries.ItemsSourceProperty, dataItemSourceBinding);

            var xAxisSourceBinding = new Binding();
            // The axes are looked up by element name, such as "xAxis" or "xAxis2", passed in by
            // the caller.
            xAxisSourceBinding.ElementName = elementNameXBinding;
            BindingOperations.SetBinding(lineSerie, HorizontalAnchoredCategorySeries.XAxisProperty, xAxisSourceBinding);

            var yAxisSourceBinding = new Binding();
            yAxisSourceBinding.ElementName = elementNameYBinding;
            BindingOperations.SetBinding(lineSerie, HorizontalAnchoredCategorySeries.YAxisProperty, yAxisSourceBinding);

            //Create the tooltip
            var tooltip = new StackPanel();
            var toolTipTime = new TextBlock();
            var toolTipValue = new TextBlock();
            tooltip.Children.Add(toolTipTime);
            tooltip.Children.Add(toolTipValue);

            // The tooltip paths start at Item, the data point behind the tooltip. Item1 is the
            // timestamp and is formatted by DateFormatConverter.
            var timeToolTipBinding = new Binding();
            timeToolTipBinding.Converter = new DateFormatConverter();
            timeToolTipBinding.Path = new PropertyPath("Item.Item1");
            BindingOperations.SetBinding(toolTipTime, TextBlock.TextProperty, timeToolTipBinding);

            var valueToolTipBinding = new Binding();
            valueToolTipBinding.Path = new PropertyPath($"Item.Item2[{line.FileIndex}]");

            var chartPrefix = new Binding(pathPrefix)
            {
                Source = viewModel
            };

            // The value text combines the raw column value with the chart's prefix property, so
            // the displayed value changes when the prefix changes.
            var valueToolTipConverter = new MultiBinding();
            valueToolTipConverter.Converter = new SeriesLineItemToTextConverter();
            valueToolTipConverter.Bindings.Add(valueToolTipBinding);
            valueToolTipConverter.Bindings.Add(chartPrefix);

            BindingOperations.SetBinding(toolTipValue, TextBlock.TextProperty, valueToolTipConverter);

            lineSerie.ToolTip = tooltip;
            return lineSerie;
        }

        /// <summary>
        /// Opens the settings popup and takes a snapshot of the manager's settings, so that closing
        /// without OK can undo the changes. On a narrow view (under 450) in a narrow main window
        /// (under 960), the popup is shifted 100 units left. A null Application.Current makes the
        /// comparison false and uses the normal placement.
        /// </summary>
        private void OpenLiveChartSettings(object sender, RoutedEventArgs e)
        {
            if (LiveChartViewGrid.ActualWidth < 450 && Application.Current?.MainWindow.ActualWidth < 960)
                LiveChartSettings.PlacementRectangle = new Rect(-100, 10, 10, 24);
            else
                LiveChartSettings.PlacementRectangle = new Rect(0, 10, 10, 24);

            LiveChartSettings.IsOpen = true;
            // Reset on every opening. Only OkClicked turns it back to true.
            shouldSave = false;

            // The snapshot is taken only when the panel's DataContext is a settings manager with
            // settings loaded.
            if (Settings.DataContext is IChartSettingsManager manager && manager.ActualSettings != null)
            {
                var actSettings = manager.ActualSettings;

                OldChartSettings.IsSecondChartVisible = actSettings.IsSecondChartVisible;
                // The lines are copied one by one with ChartLine's copying constructor, and the
                // existing snapshot lists are cleared first so that repeated openings do not pile
                // up entries.
                OldChartSettings.SubSettingsFirstChart.Parameter = actSettings.SubSettingsFirstChart.Parameter;
                OldChartSettings.SubSettingsFirstChart.Lines.Clear();
                foreach (var line in actSettings.SubSettingsFirstChart.Lines)
                {
                    OldChartSettings.SubSettingsFirstChart.Lines.Add(new ChartLine(line));
                }

                OldChartSettings.SubSettingsSecondChart.Parameter = actSettings.SubSettingsSecondChart.Parameter;
                OldChartSettings.SubSettingsSecondChart.Lines.Clear();
                foreach (var line in actSettings.SubSettingsSecondChart.Lines)
                {
                    OldChartSettings.SubSettingsSecondChart.Lines.Add(new ChartLine(line));
                }

                // The indices are copied one by one, so later edits to the live list do not change
                // the snapshot.
                OldChartSettings.IndicesToRead.Clear();
                foreach (var index in actSettings.IndicesToRead)
                {
                    OldChartSettings.IndicesToRead.Add(index);
                }
            }
        }

        /// <summary>
        /// Marks the session as accepted, then closes the popup. The Closed handler does the actual
        /// commit.
        /// </summary>
        private void OkClicked(object sender, RoutedEventArgs e)
        {
            LiveChartSettings.IsOpen = false;
            shouldSave = true;
        }

        /// <summary>
        /// Runs on every popup close. With shouldSave set, it applies the manager's settings to the
        /// view model; otherwise it writes the snapshot back into the manager. If the view model
        /// has no settings, it returns before either branch, so nothing is committed and nothing is
        /// restored. Exceptions from either branch are caught.
        /// </summary>
        private void LiveChartSettingsClosed(object sender, EventArgs e)
        {
            if (viewModel.ActualSettings == null)
                return;

            try
            {
                if (shouldSave)
                {
                    // Update the view if necessary 
                    if (Settings.DataContext is IChartSettingsManager manager &&
                        manager.ActualSettings != null)
                    {
                        // Check if the requested YValues should be reset
                        var resetZoom = ChartManager.ChartSettingsChangedParametersOrDevice(viewModel.ActualSettings, manager.ActualSettings);

                        // Update settings in view model
                        viewModel.ActualSettings = new ChartSettings(manager.ActualSettings);
                        // resetZoom is computed before ActualSettings is replaced, comparing the
                        // old settings with the new ones. Item1 refers to the first chart and
                        // Item2 to the second. The bool from SetUnitsWithPrefixInGUI decides below
                        // whether the charts are rebuilt.
                        var update = viewModel.SetUnitsWithPrefixInGUI(viewModel.ActualSettings);
                        // Reload lines
                        if (resetZoom.Item1)
                        {
                            // A chart whose parameter or device changed gets its full vertical
                            // range back, with chart one's horizontal window.
                            ResetYAxis(ChartOneLive, ChartOneLive);
                        }
                        if (resetZoom.Item2)
                        {
                            ResetYAxis(ChartTwoLive, ChartOneLive);
                        }

                        if (viewModel.ActualSettings.SubSettingsFirstChart != null)
                        {
                            //Reload first chart legend
                            currentlyUsedSettingsChartOne = viewModel.ActualSettings.SubSettingsFirstChart;
                            foreach (var line in viewModel.ActualSettings.SubSettingsFirstChart.Lines)
                            {
                                // The displayed colour and the selection are taken from the values
                                // chosen in the panel.
                                line.LineColorCurrentlyDisplayed = line.LineColor;
                                line.Selected = line.SetSelected;
                            }
                        }

                        if (viewModel.ActualSettings.SubSettingsSecondChart != null)
                        {
                            //Reload second chart legend
                            currentlyUsedSettingsChartTwo = viewModel.ActualSettings.SubSettingsSecondChart;
                            foreach (var line in viewModel.ActualSettings.SubSettingsSecondChart.Lines)
                            {
                                line.LineColorCurrentlyDisplayed = line.LineColor;
                                line.Selected = line.SetSelected;
                            }
                        }

                        // The second chart's visibility follows the new setting in both
                        // directions.
                        if (viewModel.ActualSettings.IsSecondChartVisible)
                            ShowSecondChart();
                        else
                            HideSecondChart();

                        // The rebuild is requested only when the unit update reports it is needed.
                        if (update)
                            viewModel.UpdateChartInformationMethod();
                    }
                }
                else
                {
                    if (Settings.DataContext is IChartSettingsManager manager &&
                        manager.ActualSettings != null)
                    {
                        // Cancel path: the manager's settings are emptied and refilled from the
                        // snapshot, which reverts every change made in the panel.
                        var actSettings = manager.ActualSettings;

                        actSettings.IsSecondChartVisible = OldChartSettings.IsSecondChartVisible;
                        actSettings.SubSettingsFirstChart.Parameter = OldChartSettings.SubSettingsFirstChart.Parameter;
                        actSettings.SubSettingsFirstChart.Lines.Clear();
                        foreach (var line in OldChartSettings.SubSettingsFirstChart.Lines)
                        {
                            actSettings.SubSettingsFirstChart.Lines.Add(new ChartLine(line));
                        }

                        actSettings.SubSettingsSecondChart.Parameter = OldChartSettings.SubSettingsSecondChart.Parameter;
                        actSettings.SubSettingsSecondChart.Lines.Clear();
                        foreach (var line in OldChartSettings.SubSettingsSecondChart.Lines)
                        {
                            actSettings.SubSettingsSecondChart.Lines.Add(new ChartLine(line));
                        }


                        actSettings.IndicesToRead.Clear();
                        foreach (var index in OldChartSettings.IndicesToRead)
                        {
                            actSettings.IndicesToRead.Add(index);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates fresh header, timestamp and eight value TextBlocks for the named table and
        /// returns that chart's lines. It must run before SetUpGrid and AddLineToGrid, which place
        /// these new objects.
        /// </summary>
        private List<ChartLine> SetupBaseInformationAndDetermineChartLines(Grid CurrentValueGrid)
        {
            var currLines = new List<ChartLine>();

            if (CurrentValueGrid.Name.Equals("CurrentValuesFirstChart"))
            {
                DateTimeChartOne = new TextBlock();
                DateTimeChartOne.Margin = new Thickness(5, 5, 0, 5);
                CurrentMeasurementTypeChartOne = new TextBlock();
                // The header follows the Y-axis title through LayoutRoot's DataContext, so
                // renaming the axis updates the table.
                var binding = new Binding("DataContext.YAxisFirstChartTitle") { Source = LayoutRoot };
                BindingOperations.SetBinding(CurrentMeasurementTypeChartOne, TextBlock.TextProperty, binding);
                currLines = viewModel.ActualSettings.SubSettingsFirstChart.Lines.ToList();
                MeasurementValueLabelsChartOne = new List<TextBlock>();
                // Exactly eight labels are made, which is the most rows AddLineToGrid and the
                // binding loop can index.
                for (var i = 0; i < 8; i++)
                {
                    var t = new TextBlock()
                    {
                        Text = " ",
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(5, 0, 0, 0)
                    };
                    MeasurementValueLabelsChartOne.Add(t);
                }
            }
            else
            {
                DateTimeChartTwo = new TextBlock();
                DateTimeChartTwo.Margin = new Thickness(5, 5, 0, 5);
                CurrentMeasurementTypeChartTwo = new TextBlock();
                var binding = new Binding("DataContext.YAxisSecondChartTitle") { Source = LayoutRoot };
                BindingOperations.SetBinding(CurrentMeasurementTypeChartTwo, TextBlock.TextProperty, binding);
                currLines = viewModel.ActualSettings.SubSettingsSecondChart.Lines.ToList();
                MeasurementValueLabelsChartTwo = new List<TextBlock>();
                for (var i = 0; i < 8; i++)
                {
                    var t = new TextBlock()
                    {
                        Text = " ",
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(5, 0, 0, 0)
                    };
                    MeasurementValueLabelsChartTwo.Add(t);
                }
            }
            return currLines;
        }

        /// <summary>
        /// Builds the fixed table head: a 25-wide swatch column and a 110-wide value column, with
        /// the axis title in row 0 and the timestamp in row 1, each spanning both columns.
        /// </summary>
        private void SetUpGrid(Grid CurrentValueGrid)
        {
            var firstColumnDefinition = new ColumnDefinition()
            { Width = new GridLength(25) };
            var secondColumnDefinition = new ColumnDefinition()
            { Width = new GridLength(110) };
            CurrentValueGrid.ColumnDefinitions.Add(firstColumnDefinition);
            CurrentValueGrid.ColumnDefinitions.Add(secondColumnDefinition);

            var rowDefinition = new RowDefinition();
            CurrentValueGrid.RowDefinitions.Add(rowDefinition);

            var stackMeasurementType = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            stackMeasurementType.SetValue(Grid.RowProperty, 0);
            stackMeasurementType.SetValue(Grid.ColumnProperty, 0);
            stackMeasurementType.SetValue(Grid.ColumnSpanProperty, 2);

            var newRowDefinition = new RowDefinition();
            CurrentValueGrid.RowDefinitions.Add(newRowDefinition);

            var stackFirstRowMesValues = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            stackFirstRowMesValues.SetValue(Grid.RowProperty, 1);
            stackFirstRowMesValues.SetValue(Grid.ColumnProperty, 0);
            stackFirstRowMesValues.SetValue(Grid.ColumnSpanProperty, 2);

            // Places the blocks that SetupBaseInformationAndDetermineChartLines just created for
            // this table.
            if (CurrentValueGrid.Name.Equals("CurrentValuesFirstChart"))
            {
                stackMeasurementType.Children.Add(CurrentMeasurementTypeChartOne);
                stackFirstRowMesValues.Children.Add(DateTimeChartOne);
            }
            else
            {
                stackMeasurementType.Children.Add(CurrentMeasurementTypeChartTwo);
                stackFirstRowMesValues.Children.Add(DateTimeChartTwo);
            }

            CurrentValueGrid.Children.Add(stackMeasurementType);
            CurrentValueGrid.Children.Add(stackFirstRowMesValues);
        }

        /// <summary>
        /// Adds a row with a colour swatch in column 0 and the value label in column 1. Rows start
        /// at currentIndex + 2 because rows 0 and 1 belong to the header. For example, the first
        /// selected line goes in row 2.
        /// </summary>
        private void AddLineToGrid(Grid grid, ChartLine line, int currentIndex)
        {
            var rowDef = new RowDefinition();
            grid.RowDefinitions.Add(rowDef);

            var ind = new Label()
            {
                Background = line.LineColorCurrentlyDisplayed,
                Width = 15,
                Height = 15,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            var stack = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            stack.SetValue(Grid.RowProperty, currentIndex + 2);
            stack.SetValue(Grid.ColumnProperty, 0);
            stack.Children.Add(ind);
            grid.Children.Add(stack);

            var textStack = new StackPanel();
            textStack.SetValue(Grid.RowProperty, currentIndex + 2);
            textStack.SetValue(Grid.ColumnProperty, 1);

            if (grid.Name.Equals("CurrentValuesFirstChart"))
            {
                textStack.Children.Add(MeasurementValueLabelsChartOne[currentIndex]);
            }
            else
            {
                textStack.Children.Add(MeasurementValueLabelsChartTwo[currentIndex]);
            }

            grid.Children.Add(textStack);
        }

        #endregion

        #region Setup Mouse Interaction
        /// <summary>
        /// Drag state set on left-button down over the grid. downX is chart one's window start at
        /// the press, and tmpDownChart is the press position scaled to window units.
        /// </summary>
        Double downX;
        double tmpDownChart = 0;

        /// <summary>
        /// Shows the grab cursor over a chart while zoomSwitcher is unchecked, and always over a
        /// grid sender.
        /// </summary>
        private void ChartMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is XamDataChart chart && !zoomSwitcher.IsChecked.Value)
            {
                var resourceOpen = Application.GetResourceStream(
                    new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grab.cur",
                        UriKind.RelativeOrAbsolute));
                // ForceCursor makes this cursor win over cursors set by child elements.
                chart.ForceCursor = true;
                chart.Cursor = new Cursor(resourceOpen.Stream);
            }
            else if (sender is Grid)
            {
                var resourceOpen = Application.GetResourceStream(
                    new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grab.cur",
                        UriKind.RelativeOrAbsolute));
                var grid = sender as Grid;
                grid.ForceCursor = true;
                grid.Cursor = new Cursor(resourceOpen.Stream);
            }
        }

        /// <summary>
        /// Restores the arrow cursor when the pointer leaves a chart or grid.
        /// </summary>
        private void ChartMouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is XamDataChart chart)
            {
                chart.Cursor = Cursors.Arrow;
            }
            else if (sender is Grid)
            {
                (sender as Grid).Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns to the grab cursor after a drag, under the same conditions as ChartMouseEnter.
        /// </summary>
        private void ChartMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is XamDataChart chart && !zoomSwitcher.IsChecked.Value)
            {
                var resourceOpen = Application.GetResourceStream(
                    new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grab.cur",
                        UriKind.RelativeOrAbsolute));
                chart.Cursor = new Cursor(resourceOpen.Stream);
            }
            else if (sender is Grid)
            {
                var resourceOpen = Application.GetResourceStream(
                    new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grab.cur",
                        UriKind.RelativeOrAbsolute));
                var grid = sender as Grid;
                grid.Cursor = new Cursor(resourceOpen.Stream);
            }
        }

        /// <summary>
        /// Shows the grabbing cursor. For a grid sender it also records the drag start that
        /// GridMouseMove uses; a chart sender records nothing.
        /// </summary>
        private void ChartMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is XamDataChart chart && !zoomSwitcher.IsChecked.Value)
            {
                var resourceOpen = Application.GetResourceStream(
                    new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grabbing.cur",
                        UriKind.RelativeOrAbsolute));
                chart.Cursor = new Cursor(resourceOpen.Stream);
            }
            else if (sender is Grid)
            {
                var resourceOpen = Application.GetResourceStream(
                    new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grabbing.cur",
                        UriKind.RelativeOrAbsolute));
                var grid = sender as Grid;
                grid.Cursor = new Cursor(resourceOpen.Stream);

                // For example, with the window at X=0.3, width 0.2, and a press halfway across a
                // grid 1000 wide, downX = 0.3 and tmpDownChart = 0.5 × 0.2 = 0.1.
                downX = ChartOneLive.ActualWindowRect.X;
                var xCoord = e.GetPosition(this).X / grid.ActualWidth;
                tmpDownChart = xCoord * ChartOneLive.ActualWindowRect.Width;
            }
        }

        /// <summary>
        /// Wheel zoom around the cursor on chart one. It is ignored while busy, and the event is
        /// marked handled so the chart does not apply its own wheel zoom as well. The resulting
        /// WindowRectChanged then goes through HandleRectangleChangedEvent, which can trigger a
        /// data reload.
        /// </summary>
        private void GridPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (viewModel != null && viewModel.IsBusy)
                return;

            e.Handled = true;

            // The pointer position is taken relative to chart one's first series.
            var pos = e.GetPosition(ChartOneLive.Series.FirstOrDefault());
            var winRect = ChartOneLive.ActualWindowRect;
            var rect = new Rect(0, 0, xAxis.ActualWidth, yAxis.ActualHeight);

            // Converts the pointer to window units. For example, window Left 0.2, Width 0.5 and a
            // pointer halfway across the axis give unitX = 0.2 + 0.25 = 0.45.
            var unitX = winRect.Left + (winRect.Width * pos.X / rect.Width);

            // One wheel notch (+120) gives fac = 0.9, which shrinks the window to 90% around
            // unitX. A notch of -120 gives 1.1. The clamp limits one event to a factor between 0.5
            // and 1.5.
            var fac = 1 - MathUtil.Clamp(e.Delta / 1200.0, -0.5, 0.5);
            // Continuing the example: left = 0.45 - 0.9 × 0.25 = 0.225 and right = 0.45 + 0.9 ×
            // 0.25 = 0.675. Both are held inside 0–1.
            var left = Math.Max(0, unitX - fac * (unitX - winRect.Left));
            var right = Math.Min(1, unitX + fac * (winRect.Right - unitX));

            // Only chart one's rectangle is set here.
            ChartOneLive.WindowRect = new Rect(left, winRect.Top, right - left, winRect.Height);
        }

        /// <summary>
        /// While the left button is held, it moves chart one's window opposite to the pointer,
        /// keeping the width and clamping the start so the window stays inside 0–1.
        /// </summary>
        private void GridMouseMove(object sender, MouseEventArgs e)
        {
            if (viewModel != null && viewModel.IsBusy)
                return;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var xCoord = e.GetPosition(this).X / (sender as Grid).ActualWidth;
                xCoord = xCoord * ChartOneLive.ActualWindowRect.Width;

                // Continuing the ChartMouseLeftDown example, moving the pointer to 400 gives 0.4 ×
                // 0.2 = 0.08, so the start becomes 0.3 + (0.1 - 0.08) = 0.32. Dragging left
                // therefore shows later data.
                xCoord = downX + (tmpDownChart - xCoord);

                if (xCoord < 0)
                {
                    xCoord = 0;
                }
                // For example, with width 0.2 a computed start of 0.85 is cut back to 0.8, so the
                // window ends exactly at 1.
                if (xCoord + ChartOneLive.ActualWindowRect.Width > 1)
                {
                    xCoord = 1 - ChartOneLive.ActualWindowRect.Width;
                }

                ChartOneLive.WindowRect = new Rect(xCoord, ChartOneLive.ActualWindowRect.Top,
                    ChartOneLive.ActualWindowRect.Width, ChartOneLive.ActualWindowRect.Height);
            }
        }

        /// <summary>
        /// Right-click shortcuts in pixel regions of the grid. The left strip (X ≤ 100) beside a
        /// chart resets the vertical zoom, and the band near a chart's bottom (X &gt; 100) resets
        /// the horizontal zoom to the full range. Both charts are updated either way, and nothing
        /// happens while busy. For example, with chart one 300 high, a click at (50, 150) resets Y
        /// and a click at (400, 250) resets X.
        /// </summary>
        private void YAxisMouseRightButtonDownGrid(object sender, MouseButtonEventArgs e)
        {
            var clickPosChartOne = e.GetPosition(grid);

            // The 20-unit margins keep clicks at the very top and bottom of chart one's strip from
            // counting as a Y reset.
            if (clickPosChartOne.X <= 100 && clickPosChartOne.Y > 20 && clickPosChartOne.Y < ChartOneLive.ActualHeight - 20)
            {
                if (viewModel.IsBusy)
                    return;
                var newWindowRect = new Rect
                {
                    X = ChartOneLive.ActualWindowRect.X,
                    Width = ChartOneLive.ActualWindowRect.Width,
                    Y = 0,
                    Height = 1
                };

                ChartOneLive.WindowRect = newWindowRect;
                ChartTwoLive.WindowRect = newWindowRect;
            }
            else if (clickPosChartOne.X > 100 &&
                     clickPosChartOne.Y > ChartOneLive.ActualHeight - 100 &&
                     clickPosChartOne.Y < ChartOneLive.ActualHeight + 20)
            {
                if (viewModel.IsBusy)
                    return;
                // The full horizontal range is applied with chart one's vertical window to both
                // charts.
                var newWindowRect = new Rect
                {
                    X = 0,
                    Width = 1,
                    Y = ChartOneLive.ActualWindowRect.Y,
                    Height = ChartOneLive.ActualWindowRect.Height
                };

                ChartOneLive.WindowRect = newWindowRect;
                ChartTwoLive.WindowRect = newWindowRect;
            }

            // The second chart's regions are checked only while it is visible. They are placed
            // below chart one's height by the same rules, so a click can match a region of each
            // chart in one pass.
            if (ChartTwoLive.Visibility == Visibility.Visible)
            {
                if (clickPosChartOne.X <= 100 && clickPosChartOne.Y > ChartOneLive.ActualHeight + 20 &&
                    clickPosChartOne.Y < ChartOneLive.ActualHeight + ChartTwoLive.ActualHeight + 10)
                {
                    if (viewModel.IsBusy)
                        return;
                    var newWindowRect = new Rect
                    {
                        X = ChartOneLive.ActualWindowRect.X,
                        Width = ChartOneLive.ActualWindowRect.Width,
                        Y = 0,
                        Height = 1
                    };

                    ChartOneLive.WindowRect = newWindowRect;
                    ChartTwoLive.WindowRect = newWindowRect;
                }
                else if (clickPosChartOne.X > 100 &&
                         clickPosChartOne.Y > ChartOneLive.ActualHeight + ChartTwoLive.ActualHeight - 60 &&
                         clickPosChartOne.Y < ChartOneLive.ActualHeight + ChartTwoLive.ActualHeight + 20)

                {
                    if (viewModel.IsBusy)
                        return;
                    var newWindowRect = new Rect
                    {
                        X = 0,
                        Width = 1,
                        Y = ChartOneLive.ActualWindowRect.Y,
                        Height = ChartOneLive.ActualWindowRect.Height
                    };

                    ChartOneLive.WindowRect = newWindowRect;
                    ChartTwoLive.WindowRect = newWindowRect;
                }
            }
        }
        #endregion

    }
}
