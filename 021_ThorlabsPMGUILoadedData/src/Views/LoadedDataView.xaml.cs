/*
 * Drives the loaded-measurement screen: two XamDataChart controls with their legends, cursor value
 * panels, one horizontal scrollbar and a chart-settings popup, all fed from a LoadedDataManager
 * view model. Graph-record files (GraphRecord and GraphRecordPM5020) are paged through the view
 * model's GraphRecord object whenever a window-rectangle change passes a 0.05 gate, the scrollbar
 * moves, the mouse drags or an arrow key is pressed. Other file types are paged when chart one's
 * window reaches a width or edge threshold. Each load runs on an unstarted Task whose UI-thread
 * continuation restores the window rectangle, the scrollbar and chart interaction.
 * viewModel.IsBusy is the shared guard: most handlers return early while it is set, so rectangle
 * and scrollbar changes made inside a continuation do not start further loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading.Tasks;
using Thorlabs.PMGUI.BaseDevice;
using Prism.Events;
using Thorlabs.PMGUI.LoadedData.ViewModels;

using Thorlabs.PMGUI.SharedResources;
using Microsoft.Win32;
using Infragistics.Controls.Charts;
using Thorlabs.PMGUI.Contracts;
using System.IO;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Windows.Markup;

namespace Thorlabs.PMGUI.LoadedData.Views
{
    public partial class LoadedDataView : UserControl
    {
        /// <summary>
        /// Also the DataContext of the whole view; nearly every handler reads IsBusy,
        /// LoadedFileType, GraphRecord or ChartSettings from it, and IsBusy is the flag that
        /// serialises all page loads.
        /// </summary>
        private readonly LoadedDataManager viewModel;
        /// <summary>
        /// Receives exceptions from the settings popup and the conversion task, and shows the
        /// locked-file warning in LoadFile.
        /// </summary>
        private readonly IMessenger logger;

        /// <summary>
        /// Set false when the settings popup opens and true only by OkClicked;
        /// LoadedDataChartSettingsClosed applies the edited settings when it is true and otherwise
        /// rolls back to OldChartSettings.
        /// </summary>
        private bool shouldSave;
        /// <summary>
        /// Snapshot filled by OpenLiveChartSettings with new ChartLine objects built from the
        /// current ones, so a cancelled edit can be restored without sharing line instances with
        /// the live settings.
        /// </summary>
        private ChartSettings OldChartSettings = new ChartSettings();
        /// <summary>
        /// Eight value labels per chart, replaced by SetupMeasurementDisplay and written by the
        /// cursor handler; a label's index is its position among the selected lines, not the line's
        /// file index.
        /// </summary>
        public List<Label> MeasurementValueLabelsChartOne = new List<Label>();
        public List<Label> MeasurementValueLabelsChartTwo = new List<Label>();
        /// <summary>
        /// Timestamp labels for the two cursor panels; the cursor handler writes the same time into
        /// both.
        /// </summary>
        public Label DateTimeChartOne = new Label();
        public Label DateTimeChartTwo = new Label();
        /// <summary>
        /// Chart one's window X at the moment the left button went down on the pan grid;
        /// GridMouseMove offsets every later position from this value.
        /// </summary>
        private double downX;
        /// <summary>
        /// Mouse position at that press as a fraction of the grid width, multiplied by the window
        /// width, so it is in window units and can be subtracted from window X.
        /// </summary>
        private double tmpDownChart;


        /// <summary>
        /// Narrowest window width seen since the last zoom-out reload; a reload is attempted once
        /// the window grows more than 0.05 beyond it, after which it returns to 1.0.
        /// </summary>
        private double lastRectWidthZoomOut = 1.0;
        /// <summary>
        /// Widest window width seen since the last zoom-in reload; a reload is attempted once the
        /// window shrinks more than 0.05 below it, after which it returns to 0.
        /// </summary>
        private double lastRectWidthZoomIn = 0.0;
        /// <summary>
        /// Scrollbar range from the previous ChartOneScrollBarZoomChanged event. NaN until the
        /// first event, which makes the compressed-data shift arithmetic yield NaN so its range
        /// test fails and nothing is written.
        /// </summary>
        private double oldMinimum = double.NaN;
        private double oldMaximum = double.NaN;

        /// <summary>
        /// Mouse X over the chart from the previous move event, so drag distance is measured
        /// between consecutive events rather than from the press.
        /// </summary>
        private double currentMousePositionX;
        /// <summary>
        /// Window before the last zoom-in made with the zoom switcher checked. A right click
        /// outside the axis zones restores it once; panning, axis wheel zoom, scrollbar moves and
        /// new file loads invalidate it.
        /// </summary>
        private bool lastRectBeforeZoomInValid = false;
        private Rect lastRectBeforeZoomIn;

        /// <summary>
        /// Wires the settings control and the view-model events, sets the ordinary minimum window
        /// width and hides chart two, so the view starts with one chart spanning all rows.
        /// </summary>
        public LoadedDataView( LoadedDataManager viewModel, IEventAggregator eventAggregator , IMessenger logger )
        {

            InitializeComponent();
            this.DataContext = viewModel;
            this.viewModel = viewModel;
            this.logger = logger;

            // The settings popup's control works on the ChartSettingsManager;
            // LoadedDataChartSettingsClosed later reads that control's DataContext back as
            // IChartSettingsManager.
            Settings.SetViewModel(viewModel.ChartSettingsManager);

            // UpdateChartInformation rebuilds every series; LoadMeasurementFileReady resets layout
            // and zoom after a file has been read.
            viewModel.UpdateChartInformation += ViewModelUpdateChartInformation;
            viewModel.LoadMeasurementFileReady += ViewModelLoadMeasurementFileReady;

            // Window width floor of 0.08 for ordinary files; ViewModelLoadMeasurementFileReady
            // lowers it to 0.000001 for graph records and sets 0.08 again for other types.
            ChartOne.WindowRectMinWidth = 0.08;
            ChartTwo.WindowRectMinWidth = 0.08;

            // Both handlers forward to HandleRectangleChangedEvent, but only chart one's call
            // (isChartOne true) triggers any loading; chart two's handler only updates the Y label
            // format.
            ChartOne.WindowRectChanged += ChartOneWindowRectChanged;
            ChartTwo.WindowRectChanged += ChartTwoWindowRectChanged;

            // Starts in the single-chart layout; a graph record with position data or the settings
            // popup shows chart two later.
            this.HideSecondChart();
        }


        /// <summary>
        /// The two list panels are swapped by visibility so the hidden one keeps its layout slot.
        /// </summary>
        private void HideDeviceList(object sender, RoutedEventArgs e)
        {
            MaximalDevicesList.Visibility = System.Windows.Visibility.Hidden;
            MinimalDevicesList.Visibility = System.Windows.Visibility.Visible;
        }

        private void SetDeviceList(object sender, RoutedEventArgs e)
        {
            MaximalDevicesList.Visibility = System.Windows.Visibility.Visible;
            MinimalDevicesList.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Same visibility swap for the expanded and collapsed status bars.
        /// </summary>
        private void HideStatusBar(object sender, RoutedEventArgs e)
        {
            MaximalStatusBar.Visibility = System.Windows.Visibility.Hidden;
            MinimalStatusBar.Visibility = System.Windows.Visibility.Visible;
        }

        private void ShowStatusBar(object sender, RoutedEventArgs e)
        {
            MaximalStatusBar.Visibility = System.Windows.Visibility.Visible;
            MinimalStatusBar.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Resets layout and zoom for the file type just loaded, before the first user interaction.
        /// </summary>
        private void ViewModelLoadMeasurementFileReady(object sender, EventArgs e)
        {

            // Graph records choose their chart count in ViewModelUpdateChartInformation (position
            // data shows chart two), so only other types are forced to one chart here.
            if (viewModel.LoadedFileType != FileType.GraphRecord && viewModel.LoadedFileType != FileType.GraphRecordPM5020)
            {
                HideSecondChart();
            }

            // Fixed-point with two decimals; the window-rect handlers raise this to F3 or F4 when
            // a graph-record window becomes very short vertically.
            viewModel.YAxisResolution = "F2";

            if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
            {
                // Graph records are panned through the scrollbar instead of the axis grids, and
                // the scrollbar starts at the full range 0 to 1.
                ScaleXAxis1.Visibility = Visibility.Hidden;
                ScaleXAxis2.Visibility = Visibility.Hidden;
                ChartOneScrollBar.Visibility = Visibility.Visible;
                ChartOneScrollBar.Range.Minimum = 0.0;
                ChartOneScrollBar.Range.Maximum = 1.0;
                // A near-zero floor lets the window shrink to a tiny fraction, since zooming a
                // graph record reloads finer data into the axis instead of staying on the same
                // points.
                ChartOne.WindowRectMinWidth = 0.000001;
                ChartTwo.WindowRectMinWidth = 0.000001;


                // A restore rectangle from the previous file would point into unrelated data, so
                // right-click restore is disabled until the next zoom-in.
                lastRectBeforeZoomInValid = false;
            }
            else
            {
                ScaleXAxis1.Visibility = Visibility.Visible;
                ChartOneScrollBar.Visibility = Visibility.Hidden;
                ChartOne.WindowRectMinWidth = 0.08;
                ChartTwo.WindowRectMinWidth = 0.08;
            }

            // Graph records use the charts' own ResetZoom; every other type gets the unit window
            // rectangle on both charts.
            ResetChartZoomRectangle();
        }

        /// <summary>
        /// Called for every window change on either chart but only acts for chart one with data
        /// present. Graph-record files either reload through GraphRecord when zooming crosses the
        /// 0.05 gate or just realign the scrollbar; other files request a page through
        /// HandleZoomInEvent, HandleZoomOutEvent or HandlePanning when the window reaches a width
        /// or edge threshold.
        /// </summary>
        public void HandleRectangleChangedEvent(Rect newRect, Rect oldRect, bool isChartOne)
        {
            if(isChartOne && viewModel.Data != null)
            {
                if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
                {
                    // While a load runs this whole block is skipped; the code below the block also
                    // does nothing then, because each of its paging checks requires IsBusy to be
                    // false.
                    if (!viewModel.IsBusy)
                    {
                        // Interaction stays off until a branch below calls
                        // EnableChartsInteraction; in the reload branches that happens only in the
                        // continuation, after the data has been replaced.
                        DisableChartsInteraction();

                        double minTime = double.NaN;
                        double maxTime = double.NaN;

                        // Axis time bounds before any reload; the uncompressed branch of the
                        // zoom-in continuation uses them to map the selection from the old axis
                        // onto the new one.
                        double oldMinTime = viewModel.GraphRecord.MinXAxis;
                        double oldMaxTime = viewModel.GraphRecord.MaxXAxis;

                        // Only a shrink made while the zoom switcher is checked is remembered for
                        // right-click restore; any other change forgets the remembered window.
                        if (this.zoomSwitcher.IsChecked.Value && newRect.Width < oldRect.Width)
                        {
                            lastRectBeforeZoomIn = oldRect;
                            lastRectBeforeZoomInValid = true;
                        }
                        else
                        {
                            lastRectBeforeZoomInValid = false;
                        }

                        // Strict comparisons keep zoom in and zoom out apart; an equal width falls
                        // through to the panning branch.
                        if (newRect.Width < oldRect.Width) //Zoom In
                        {

                            //WindowRectZoom increases often so it is the best way to add a delay for loading files different with each (min,max) pair
                            //Instead of creating a timer and removing it we set diference between o old maximum rect and a current to very big values to omit further HandleRectangleChangedEvent
                            if (oldRect.Width > lastRectWidthZoomIn)
                            {
                                // Tracks the widest old width. Example: widths 1.0, 0.98, 0.96,
                                // 0.94 keep the tracked width at 1.0, and at 0.94 the gap is 0.06,
                                // which passes the 0.05 test below.
                                lastRectWidthZoomIn = oldRect.Width;
                            }

                            if (lastRectWidthZoomIn - newRect.Width > 0.05)
                            {
                                // ReloadLoggingDataZoomIn decides whether a reload is needed and
                                // supplies the time bounds to load; those out values are captured
                                // by the task lambda below.
                                if (viewModel.GraphRecord.ReloadLoggingDataZoomIn(newRect.X, newRect.Width, out minTime, out maxTime))
                                {
                                    viewModel.IsBusy = true;
                                    // Reset to 0 so that the next zoom-in step starts its
                                    // widest-width tracking from that step's old width.
                                    lastRectWidthZoomIn = 0;
                                    DisableChartsInteraction();

                                    // Window Y runs from 0 at the top to 1 at the bottom, so 1 - Y
                                    // maps to a value. Example: range 0 to 10, Y 0.2 and height
                                    // 0.5 give a top value of 8 and a bottom value of 3.
                                    double yLength = viewModel.FirstMaximumY - viewModel.FirstMinimumY;

                                    double oldYValue    = yLength * (1 - newRect.Y)                  + viewModel.FirstMinimumY;
                                    double oldYHeight   = yLength * (1 - (newRect.Y + newRect.Height))  + viewModel.FirstMinimumY;

                                    // X uses the same mirrored formula and the continuation
                                    // applies its inverse, so with an unchanged axis x and xWidth
                                    // come back as exactly newRect.X and newRect.Width.
                                    double xLength = viewModel.GraphRecord.MaxXAxis - viewModel.GraphRecord.MinXAxis;

                                    double oldXValue = xLength * (1 - newRect.X) + viewModel.GraphRecord.MinXAxis;
                                    double oldXWidth = xLength * (1 - (newRect.X + newRect.Width)) + viewModel.GraphRecord.MinXAxis;


                                    // The task is created unstarted so the continuation is
                                    // attached before the load can finish; t.Start comes last.
                                    Task t = new Task(() =>
                                    {
                                        viewModel.GraphRecord.LoadDataBetweenTwoTimeStamps(viewModel, minTime, maxTime);
                                    });

                                    // TaskAwaiter.OnCompleted resumes on the captured UI
                                    // synchronization context, so chart properties may be set
                                    // here; it runs even if the load throws.
                                    t.GetAwaiter().OnCompleted(() =>
                                    {
                                        if (zoomSwitcher.IsChecked.Value)
                                        {
                                            zoomSwitcher.IsChecked = false;
                                            ChartOne.PreviewRect = new Rect(0, 0, 1, 1);
                                            ChartTwo.PreviewRect = new Rect(0, 0, 1, 1);
                                        }

                                        // Recomputes the Y window so the same values stay at the
                                        // top and bottom edges. Continuing the example, a new
                                        // range 0 to 20 gives y = 1 - 8/20 = 0.6 and h = 0.85 -
                                        // 0.6 = 0.25.
                                        yLength = viewModel.FirstMaximumY - viewModel.FirstMinimumY;
                                        double y = (1 - (oldYValue - viewModel.FirstMinimumY) / yLength);
                                        double h = ((1 - (oldYHeight - viewModel.FirstMinimumY) / yLength) - y);

                                        // With a compression rate above 1 the value mapping above
                                        // is reused; otherwise the selection is converted to time
                                        // spans against the pre-reload axis and back to a
                                        // rectangle against the new axis.
                                        if (viewModel.GraphRecord.MaximalCompressRate > 1)
                                        {
                                            xLength = viewModel.GraphRecord.MaxXAxis - viewModel.GraphRecord.MinXAxis;

                                            double x           = (1 - (oldXValue - viewModel.GraphRecord.MinXAxis) / xLength);
                                            double xWidth      = (1 -  (oldXWidth      - viewModel.GraphRecord.MinXAxis) / xLength) - x;

                                            // Clamps the new window: X at least 0.05 and width at
                                            // most 0.9, so x 0.01 becomes 0.05 and a width of 0.95
                                            // becomes 0.9.
                                            double newX = x < 0.05 ? 0.05 : x;
                                            double newWidth = xWidth > 0.9 ? 0.9 : xWidth;

                                            UpdateChartRectWindow(newX, newWidth, y, h);
                                        }
                                        else
                                        {        
                                            double tmpNewXValue = 0.0;
                                            double tmpNewXWidth = 1.0;

                                            // The selection is measured against oldMinTime and
                                            // oldMaxTime, the axis bounds before the reload; the
                                            // next call converts the result into window units of
                                            // the reloaded axis.
                                            viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(oldMinTime, oldMaxTime, newRect.X, newRect.X + newRect.Width, out tmpNewXValue, out tmpNewXWidth);

                                            viewModel.GraphRecord.ComputeRectOfSelectedTimeSpans(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, tmpNewXValue, tmpNewXWidth,
                                                out tmpNewXValue, out tmpNewXWidth);

                                            double newX = tmpNewXValue < 0.05 ? 0.05 : tmpNewXValue;
                                            double newWidth = tmpNewXWidth > 0.9 ? 0.9 : tmpNewXWidth;

                                            UpdateChartRectWindow(newX, newWidth, y, h);
                                        }

                                        // Realigns the scrollbar: the selection is turned into
                                        // time spans on the new axis and those into a scrollbar
                                        // range, where vWidth is used as the range end, not as a
                                        // width.
                                        double tX = 0.0;
                                        double tWidth = 1.0;

                                        viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, newRect.X, newRect.X + newRect.Width, out tX, out tWidth);
                                        double vX = 0.0;
                                        double vWidth = 1.0;

                                        viewModel.GraphRecord.ComputeRangeOfSelectedTimeSpans(tX, tWidth, out vX, out vWidth);

                                        double width = (vWidth - vX);

                                        // Keeps the scrollbar span at 0.04 or more. When narrower,
                                        // each end moves out by 0.04 - width/2; for a width of
                                        // 0.02 that is 0.03 per side, giving a span of 0.08.
                                        if (width >= 0.04)
                                        {
                                            ChartOneScrollBar.Range.Minimum = vX;
                                            ChartOneScrollBar.Range.Maximum = vWidth;
                                        }
                                        else
                                        {
                                            double tmpOccupation = (0.04 - width / 2.0);

                                            ChartOneScrollBar.Range.Minimum = vX - tmpOccupation;
                                            ChartOneScrollBar.Range.Maximum = vWidth + tmpOccupation;
                                        }

                                        // Interaction and IsBusy are restored only after the
                                        // window and scrollbar writes, so any event those writes
                                        // raise still sees IsBusy set and starts no new load.
                                        EnableChartsInteraction();
                                        viewModel.IsBusy = false;
                                    });

                                    t.Start();
                                }
                                else
                                {
                                    // Below-threshold zoom: no data is reloaded, only the
                                    // scrollbar follows the window. IsBusy is set so that
                                    // ChartOneScrollBarZoomChanged ignores the scrollbar writes,
                                    // while it still records them as its baseline.
                                    viewModel.IsBusy = true;

                                    //ZOOM IN SCROLLBAR UPDATE
                                    if (viewModel.GraphRecord.IsDataCompressed()) //Scrollbar for compressed data
                                    {
                                        // Compressed data moves each scrollbar end inward by the
                                        // width change. Example: range 0.2 to 0.6 and a width
                                        // change from 0.5 to 0.45 give 0.25 to 0.55.
                                        double tmpDifference = oldRect.Width - newRect.Width;
                                        double tmpMinimum = oldMinimum + tmpDifference;
                                        double tmpMaximum = oldMaximum - tmpDifference;

                                        if (Math.Abs(tmpMaximum - tmpMinimum) >= 0.04)
                                        {
                                            ChartOneScrollBar.Range.Minimum = tmpMinimum;
                                            ChartOneScrollBar.Range.Maximum = tmpMaximum;
                                        }

                                    }
                                    else //Fractions for not compressed data
                                    {
                                        // Uncompressed data mirrors the window in the scrollbar.
                                        // Below 0.04 each end moves out by (0.04 - width)/1.8,
                                        // giving a span of 0.0444 - 0.111 × width, never under
                                        // 0.04; width 0.022 gives 0.01 per side and a span of
                                        // 0.042.
                                        if (newRect.Width >= 0.04)
                                        {
                                            ChartOneScrollBar.Range.Minimum = newRect.X;
                                            ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width;
                                        }
                                        else
                                        {
                                            double tmpOccupation = (0.04 - newRect.Width) / 1.8;

                                            ChartOneScrollBar.Range.Minimum = newRect.X - tmpOccupation;
                                            ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width + tmpOccupation;
                                        }

                                        // The true window is stored apart from the widened
                                        // scrollbar; ChartOneScrollBarZoomChanged uses these
                                        // values to move windows narrower than 0.04.
                                        viewModel.GraphRecord.RealScrollbarX = newRect.X;
                                        viewModel.GraphRecord.RealScrollbarWidth = newRect.Width;
                                    }

                                    EnableChartsInteraction();
                                    viewModel.IsBusy = false;
                                }

                            }
                            else
                            {
                                // Zoom-in steps that have not crossed the 0.05 gate get the same
                                // scrollbar-only update as a refused reload.
                                viewModel.IsBusy = true;

                                //ZOOM IN SCROLLBAR UPDATE
                                if (viewModel.GraphRecord.IsDataCompressed()) //Scrollbar for compressed data
                                {
                                    double tmpDifference = oldRect.Width - newRect.Width;
                                    double tmpMinimum = oldMinimum + tmpDifference;
                                    double tmpMaximum = oldMaximum - tmpDifference;

                                    if (Math.Abs(tmpMaximum - tmpMinimum) >= 0.04)
                                    {
                                        ChartOneScrollBar.Range.Minimum = tmpMinimum;
                                        ChartOneScrollBar.Range.Maximum = tmpMaximum;
                                    }

                                }
                                else //Fractions for not compressed data
                                {
                                    if (newRect.Width >= 0.04)
                                    {
                                        ChartOneScrollBar.Range.Minimum = newRect.X;
                                        ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width;
                                    }
                                    else
                                    {
                                        double tmpOccupation = (0.04 - newRect.Width) / 1.8;

                                        ChartOneScrollBar.Range.Minimum = newRect.X - tmpOccupation;
                                        ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width + tmpOccupation;
                                    }

                                    viewModel.GraphRecord.RealScrollbarX = newRect.X;
                                    viewModel.GraphRecord.RealScrollbarWidth = newRect.Width;
                                }

                                EnableChartsInteraction();
                                viewModel.IsBusy = false;
                            }
                        }
                        else if (newRect.Width > oldRect.Width) //Zoom Out
                        {
                            //WindowRectZoom increases often so it is the best way to add a delay for loading files different with each (min,max) pair
                            //Instead of creating a timer and removing it we set diference between o old maximum rect and a current to very big values to omit further HandleRectangleChangedEvent
                            if (oldRect.Width < lastRectWidthZoomOut)
                            {
                                // Tracks the narrowest old width, mirroring the zoom-in gate
                                // above.
                                lastRectWidthZoomOut = oldRect.Width;
                            }

                            // Example: widths 0.3, 0.32, 0.34, 0.36 keep the tracked width at 0.3,
                            // and at 0.36 the gap is 0.06, so a reload is attempted.
                            if (newRect.Width - lastRectWidthZoomOut > 0.05)
                            {
                                if(viewModel.GraphRecord.ReloadLoggingDataZoomOut(newRect.X, newRect.Width, out minTime, out maxTime))
                                {
                                    viewModel.IsBusy = true;
                                    // Reset to 1.0 so tracking restarts from the next step's old
                                    // width.
                                    lastRectWidthZoomOut = 1.0;
                                    DisableChartsInteraction();

                                    Task t = new Task(() =>
                                    {
                                        viewModel.GraphRecord.LoadDataBetweenTwoTimeStamps(viewModel, minTime, maxTime);
                                    });

                                    t.GetAwaiter().OnCompleted(() =>
                                    {
                                        if (zoomSwitcher.IsChecked.Value)
                                        {
                                            zoomSwitcher.IsChecked = false;
                                            ChartOne.PreviewRect   = new Rect(0, 0, 1, 1);
                                            ChartTwo.PreviewRect   = new Rect(0, 0, 1, 1);
                                        }


                                        // While more data remains outside the axis, the window is
                                        // clamped like the zoom-in case and keeps its Y; the fully
                                        // zoomed-out case is handled after the scrollbar.
                                        if(viewModel.GraphRecord.DataMaxZoomOut == false)
                                        {
                                            double tmpXValue = newRect.X < 0.05 ? 0.05 : newRect.X;
                                            double tmpWidth = newRect.Width > 0.9 ? 0.9 : newRect.Width;

                                            UpdateChartRectWindow(tmpXValue, tmpWidth, newRect.Y, newRect.Height);
                                        }

                                        double tX = 0.0;
                                        double tWidth = 1.0;

                                        // The selection is mapped against the reloaded axis into a
                                        // scrollbar range, with the same 0.04 widening rule as the
                                        // zoom-in continuation.
                                        viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, newRect.X, newRect.X + newRect.Width, out tX, out tWidth);

                                        double vX = 0.0;
                                        double vWidth = 1.0;

                                        viewModel.GraphRecord.ComputeRangeOfSelectedTimeSpans(tX, tWidth, out vX, out vWidth);

                                        double width = (vWidth - vX);

                                        if (width >= 0.04)
                                        {
                                            ChartOneScrollBar.Range.Minimum = vX;
                                            ChartOneScrollBar.Range.Maximum = vWidth;
                                        }
                                        else
                                        {
                                            double tmpOccupation = (0.04 - width / 2.0);

                                            ChartOneScrollBar.Range.Minimum = vX - tmpOccupation;
                                            ChartOneScrollBar.Range.Maximum = vWidth + tmpOccupation;
                                        }

                                        // Fully zoomed out overrides the range just computed: the
                                        // scrollbar and the window both cover everything, keeping
                                        // the Y extent.
                                        if (viewModel.GraphRecord.DataMaxZoomOut)
                                        {
                                            ChartOneScrollBar.Range.Minimum = 0.0;
                                            ChartOneScrollBar.Range.Maximum = 1.0;

                                            UpdateChartRectWindow(0.0, 1.0, newRect.Y, newRect.Height);
                                        }

                                        EnableChartsInteraction();
                                        viewModel.IsBusy = false;
                                    });

                                    t.Start();
                                }
                                else
                                {
                                    viewModel.IsBusy = true;

                                    //ZOOM OUT SCROLLBAR UPDATE
                                    if (viewModel.GraphRecord.IsDataCompressed()) //Scrollbar for compressed data
                                    {
                                        // Compressed data moves each scrollbar end outward by the
                                        // width growth. Example: 0.25 to 0.55 and a width change
                                        // from 0.45 to 0.5 give 0.2 to 0.6.
                                        double tmpDifference = newRect.Width - oldRect.Width;
                                        double tmpMinimum = oldMinimum - tmpDifference;
                                        double tmpMaximum = oldMaximum + tmpDifference;

                                        if (Math.Abs(tmpMaximum - tmpMinimum) >= 0.04)
                                        {
                                            ChartOneScrollBar.Range.Minimum = tmpMinimum;
                                            ChartOneScrollBar.Range.Maximum = tmpMaximum;
                                        }

                                    }
                                    else
                                    {
                                        if (newRect.Width >= 0.04)
                                        {
                                            ChartOneScrollBar.Range.Minimum = newRect.X;
                                            ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width;
                                        }
                                        else
                                        {
                                            double tmpOccupation = (0.04 - newRect.Width) / 1.8;

                                            ChartOneScrollBar.Range.Minimum = newRect.X - tmpOccupation;
                                            ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width + tmpOccupation;
                                        }

                                        viewModel.GraphRecord.RealScrollbarX = newRect.X;
                                        viewModel.GraphRecord.RealScrollbarWidth = newRect.Width;
                                    }

                                    EnableChartsInteraction();
                                    viewModel.IsBusy = false;
                                }
                            }
                            else
                            {
                                // Zoom-out steps below the gate get the same scrollbar-only update
                                // as a refused reload.
                                viewModel.IsBusy = true;
                                
                                //ZOOM OUT SCROLLBAR UPDATE
                                if (viewModel.GraphRecord.IsDataCompressed()) //Scrollbar for compressed data
                                {
                                    double tmpDifference = newRect.Width - oldRect.Width;
                                    double tmpMinimum = oldMinimum - tmpDifference;
                                    double tmpMaximum = oldMaximum + tmpDifference;

                                    if (Math.Abs(tmpMaximum - tmpMinimum) >= 0.04)
                                    {
                                        ChartOneScrollBar.Range.Minimum = tmpMinimum;
                                        ChartOneScrollBar.Range.Maximum = tmpMaximum;
                                    }

                                }
                                else
                                {
                                    if (newRect.Width >= 0.04)
                                    {
                                        ChartOneScrollBar.Range.Minimum = newRect.X;
                                        ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width;
                                    }
                                    else
                                    {
                                        double tmpOccupation = (0.04 - newRect.Width) / 1.8;

                                        ChartOneScrollBar.Range.Minimum = newRect.X - tmpOccupation;
                                        ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width + tmpOccupation;
                                    }

                                    viewModel.GraphRecord.RealScrollbarX = newRect.X;
                                    viewModel.GraphRecord.RealScrollbarWidth = newRect.Width;
                                }

                                EnableChartsInteraction();
                                viewModel.IsBusy = false;
                            }
                        }
                        else  // PANNING!!! window width stays constant move left and right
                        {
                            // IsBusy is held around the scrollbar writes so the scrollbar handler
                            // records them without acting.
                            viewModel.IsBusy = true;

                            // Only uncompressed data moves the scrollbar here; for compressed data
                            // a constant-width change leaves the scrollbar as it is.
                            if (!viewModel.GraphRecord.IsDataCompressed())
                            {
                                if (newRect.Width >= 0.04)
                                {
                                    ChartOneScrollBar.Range.Minimum = newRect.X;
                                    ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width;
                                }
                                else
                                {
                                    double tmpOccupation = (0.04 - newRect.Width) / 1.8;

                                    ChartOneScrollBar.Range.Minimum = newRect.X - tmpOccupation;
                                    ChartOneScrollBar.Range.Maximum = newRect.X + newRect.Width + tmpOccupation;
                                }
                                viewModel.GraphRecord.RealScrollbarX = newRect.X;
                                viewModel.GraphRecord.RealScrollbarWidth = newRect.Width;
                            }

                            EnableChartsInteraction();
                            viewModel.IsBusy = false;
                        }

                        //LOGIC WHICH DECIDES IF RECTANGLES SHOULD BE CHANGED WHILE ZOOMING
                        if (newRect.X == 0.0 && newRect.Width == 1.0)
                        {
                            // At the full window the zoom-in gate measures from 1.0 and the
                            // zoom-out gate from 0.0.
                            lastRectWidthZoomIn = 1.0;
                            lastRectWidthZoomOut = 0.0;
                        }


                        // The zoom switcher is one-shot: after any handled change it is cleared
                        // and both preview rectangles go back to the whole area.
                        if (zoomSwitcher.IsChecked.Value)
                        {
                            zoomSwitcher.IsChecked = false;
                            ChartOne.PreviewRect = new Rect(0, 0, 1, 1);
                            ChartTwo.PreviewRect = new Rect(0, 0, 1, 1);
                        }


                        // Graph-record files never fall through to the window-edge paging logic below.
                        return;
                    }
                }

                // Paging for other file types; HaveToChangeRect stops a second request once one
                // handler has accepted, and each handler sets IsBusy, so at most one load starts
                // per event.
                bool HaveToChangeRect = false;
                
                // Width 0.1 or less asks for zoom in, 0.85 or more for zoom out; each handler
                // returns false without side effects when the view model refuses the step.
                if (newRect.Width <= 0.1 && !viewModel.IsBusy && !HaveToChangeRect)
                {
                    HaveToChangeRect = HandleZoomInEvent(newRect);
                }
                else if (newRect.Width >= 0.85 && !viewModel.IsBusy && !HaveToChangeRect)
                {
                    HaveToChangeRect = HandleZoomOutEvent(newRect);
                }

                // A left edge within 0.05 counts as a pan only if the width equals the chart's
                // actual width, so a zoom that happens to reach the edge does not page.
                if (newRect.X < 0.05 && !viewModel.IsBusy && !HaveToChangeRect)
                {
                    if (newRect.Width == ChartOne.ActualWindowRect.Width)
                    {
                        HaveToChangeRect = HandlePanning(newRect, true);
                    }
                }


                // Right edge beyond 0.95 with unchanged width pages to the right in the same way.
                if (newRect.Right > 0.95 && !viewModel.IsBusy && !HaveToChangeRect)
                {
                    if (newRect.Width == ChartOne.ActualWindowRect.Width)
                    {
                        HaveToChangeRect = HandlePanning(newRect, false);
                    }
                }

            }
        }

        /// <summary>
        /// Returns false without side effects when IsZoomInPossible refuses; otherwise starts a
        /// background recalculation and returns true immediately, before the data or window change.
        /// </summary>
        public bool HandleZoomInEvent(Rect sentWindow)
        {
            if (!viewModel.IsZoomInPossible()) { return false; }

            DisableChartsInteraction();
            viewModel.IsBusy = true;
            // Holds X and width of the window to set after the load; the initial 0.1 and 0.8
            // remain in use if the calculation throws, since the continuation still runs.
            Tuple<double, double> newRectangleParameters = new Tuple<double, double>(0.1, 0.8);

            // A right edge at exactly 1.0 anchors the recalculation to the right end of the time
            // span; every other position anchors it to the left.
            if (sentWindow.Right == 1.0) //Calculate new time stamps with the right border bound to the right border of the intial time span
            {
                Task t = new Task(() =>
                {
                    Tuple<double, double> t1 = viewModel.CalculateAndSetDataZoomInRightBorder(sentWindow.X, sentWindow.Width);
                    newRectangleParameters = new Tuple<double, double>(t1.Item1, t1.Item2);
                });

                t.GetAwaiter().OnCompleted(() =>
                {
                    // The new window is assigned while IsBusy is still true, so a
                    // WindowRectChanged raised by these assignments cannot start another page
                    // through the thresholds.
                    viewModel.ChartSettingsChanged(viewModel.ChartSettings);
                    EnableChartsInteraction();

                    // Both charts take the returned X and width; each keeps its own Y extent.
                    ChartOne.WindowRect = new Rect()
                    {
                        X = newRectangleParameters.Item1,
                        Width = newRectangleParameters.Item2,
                        Y = ChartOne.ActualWindowRect.Y,
                        Height = ChartOne.ActualWindowRect.Height
                    };

                    ChartTwo.WindowRect = new Rect()
                    {
                        X = newRectangleParameters.Item1,
                        Width = newRectangleParameters.Item2,
                        Y = ChartTwo.ActualWindowRect.Y,
                        Height = ChartTwo.ActualWindowRect.Height
                    };

                    viewModel.IsBusy = false;

                    // Clears the one-shot zoom switcher after the page load, as the graph-record
                    // path does.
                    if (zoomSwitcher.IsChecked.Value)
                    {
                        zoomSwitcher.IsChecked = false;
                        ChartOne.PreviewRect = new Rect(0, 0, 1, 1);
                        ChartTwo.PreviewRect = new Rect(0, 0, 1, 1);
                    }

                });

                t.Start();
            }
            else //Calculate new time stamps with the left border bound to the left border of the intial time span
            {
                Task t = new Task(() =>
                {
                    Tuple<double, double> t1 = viewModel.CalculateAndSetDataZoomInHelperFunction(true, sentWindow.X, sentWindow.Width); // bindLeft = true
                    newRectangleParameters = new Tuple<double, double>(t1.Item1, t1.Item2);
                });

                t.GetAwaiter().OnCompleted(() =>
                {
                    viewModel.ChartSettingsChanged(viewModel.ChartSettings);
                    EnableChartsInteraction();

                    ChartOne.WindowRect = new Rect()
                    {
                        X = newRectangleParameters.Item1,
                        Width = newRectangleParameters.Item2,
                        Y = ChartOne.ActualWindowRect.Y,
                        Height = ChartOne.ActualWindowRect.Height
                    };

                    ChartTwo.WindowRect = new Rect()
                    {
                        X = newRectangleParameters.Item1,
                        Width = newRectangleParameters.Item2,
                        Y = ChartTwo.ActualWindowRect.Y,
                        Height = ChartTwo.ActualWindowRect.Height
                    };

                    viewModel.IsBusy = false;

                    if (zoomSwitcher.IsChecked.Value)
                    {
                        zoomSwitcher.IsChecked = false;
                        ChartOne.PreviewRect = new Rect(0, 0, 1, 1);
                        ChartTwo.PreviewRect = new Rect(0, 0, 1, 1);
                    }
                });

                t.Start();
            }
            return true;
        }


        /// <summary>
        /// Same flow as HandleZoomInEvent with a single recalculation and no edge anchoring;
        /// returns false without side effects when zoom out is refused.
        /// </summary>
        public bool HandleZoomOutEvent(Rect sentWindow) //sentWindow = currentWindow
        {
            if (!viewModel.IsZoomOutPossible()) { return false; }

            // Fallback window (X 0.4, width 0.1) used only if the recalculation throws before
            // assigning a result.
            Tuple<double, double> newRectangleParameters = new Tuple<double, double>(0.4, 0.1);
            DisableChartsInteraction();
            viewModel.IsBusy = true;

            Task t = new Task(() =>
            {
                Tuple<double, double> t1 = viewModel.CalculateAndSetDataZoomedOut(sentWindow.X, sentWindow.Width);
                newRectangleParameters = new Tuple<double, double>(t1.Item1, t1.Item2);
            });

            t.GetAwaiter().OnCompleted(() =>
            {
                viewModel.ChartSettingsChanged(viewModel.ChartSettings);
                EnableChartsInteraction();

                // Window set while IsBusy is true, so the new rectangle does not immediately
                // trigger another zoom-out through the 0.85 threshold.
                ChartOne.WindowRect = new Rect()
                {
                    X = newRectangleParameters.Item1,
                    Width = newRectangleParameters.Item2,
                    Y = ChartOne.ActualWindowRect.Y,
                    Height = ChartOne.ActualWindowRect.Height
                };

                ChartTwo.WindowRect = new Rect()
                {
                    X = newRectangleParameters.Item1,
                    Width = newRectangleParameters.Item2,
                    Y = ChartTwo.ActualWindowRect.Y,
                    Height = ChartTwo.ActualWindowRect.Height
                };

                viewModel.IsBusy = false;
            });

            t.Start();    
            return true;
        }


        /// <summary>
        /// Pages the data left or right and moves only the window's X; Item2 of the calculation
        /// result is ignored and the width the user had is kept.
        /// </summary>
        public bool HandlePanning(Rect sentWindow, bool isPanningToTheLeft)
        {
            // Any pan attempt forgets the zoom-in restore window, even when the view model refuses
            // it.
            lastRectBeforeZoomInValid = false;
            if (isPanningToTheLeft)
            {
                if (!viewModel.IsPanningLeftPossible()) { return false; }
                // Fallback used if the calculation throws; only its Item1 (0.2) would be applied
                // as X.
                Tuple<double, double> newRectangleParameters = new Tuple<double, double>(0.2, 0.8);
                DisableChartsInteraction();
                viewModel.IsBusy = true;

                Task t = new Task(() =>
                {
                    Tuple<double, double> t1 = viewModel.CalculateAndSetDataPanningLeft(sentWindow.X, sentWindow.Width);
                    newRectangleParameters = new Tuple<double, double>(t1.Item1, t1.Item2);
                });

                t.GetAwaiter().OnCompleted(() =>
                {
                    viewModel.ChartSettingsChanged(viewModel.ChartSettings);
                    EnableChartsInteraction();

                    // The window is set while IsBusy is still true, so the resulting change is not
                    // taken as another edge pan.
                    Rect BufferWindow = new Rect()
                    {
                        X = newRectangleParameters.Item1,
                        Width = sentWindow.Width, //We preserve the size of the window we are panning
                        Y = ChartOne.ActualWindowRect.Y,
                        Height = ChartOne.ActualWindowRect.Height
                    };

                    Rect BufferWindow2 = new Rect()
                    {
                        X = newRectangleParameters.Item1,
                        Y = ChartTwo.ActualWindowRect.Y,
                        Width = sentWindow.Width, //We preserve the size of the window we are panning
                        Height = ChartTwo.ActualWindowRect.Height
                    };

                    ChartOne.WindowRect = BufferWindow;
                    ChartTwo.WindowRect = BufferWindow2;

                    viewModel.IsBusy = false;
                });

                t.Start();
            }
            else
            {
                // Right-edge paging with CalculateAndSetDataPanningRight; the continuation matches
                // the left branch.
                if (!viewModel.IsPanningRightPossible()) { return false; }
                Tuple<double, double> newRectangleParameters = new Tuple<double, double>(0.2, 0.8);
                viewModel.IsBusy = true;

                Task t = new Task(() =>
                {
                    Tuple<double, double> t1 = viewModel.CalculateAndSetDataPanningRight(sentWindow.X, sentWindow.Width);
                    newRectangleParameters = new Tuple<double, double>(t1.Item1, t1.Item2);
                });

                t.GetAwaiter().OnCompleted(() =>
                {
                    viewModel.ChartSettingsChanged(viewModel.ChartSettings);
                    EnableChartsInteraction();

                    Rect BufferWindow = new Rect()
                    {
                        X = newRectangleParameters.Item1,
                        Y = ChartOne.ActualWindowRect.Y,
                        Width = sentWindow.Width, //We preserve the size of the window we are panning
                        Height = ChartOne.ActualWindowRect.Height
                    };

                    Rect BufferWindow2 = new Rect()
                    {
                        X = newRectangleParameters.Item1,
                        Y = ChartTwo.ActualWindowRect.Y,
                        Width = sentWindow.Width, //We preserve the size of the window we are panning
                        Height = ChartTwo.ActualWindowRect.Height
                    };


                    ChartOne.WindowRect = BufferWindow;
                    ChartTwo.WindowRect = BufferWindow2;

                    viewModel.IsBusy = false;
                });

                t.Start();
            }


            return true;
        }

        /// <summary>
        /// Copies the X extent of ChartInfo onto ChartToReset and shows the full Y range; passing
        /// the same chart twice resets only its own Y.
        /// </summary>
        public void ResetYAxis(XamDataChart ChartToReset, XamDataChart ChartInfo)
        {
            ChartToReset.WindowRect = new Rect()
            {
                X = ChartInfo.ActualWindowRect.X,
                Width = ChartInfo.ActualWindowRect.Width,
                Y = 0.0,
                Height = 1.0
            };
        }

        /// <summary>
        /// Ignored while a load runs, so a reset cannot overwrite a window that a continuation is
        /// about to set.
        /// </summary>
        public void ResetZoom(object sender, RoutedEventArgs e)
        {
            if(viewModel.IsBusy) { return; }

            // Graph-record files rely on the chart's own ResetZoom plus a full scrollbar. Other types also
            // reload through the view model.
            if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
            {
                // IsBusy is held while the charts reset, so window changes raised by ResetZoom
                // skip the graph-record reload logic.
                viewModel.IsBusy = true;

                ChartOne.ResetZoom();
                ChartTwo.ResetZoom();
                viewModel.GraphRecord.RealScrollbarX = 0.0;
                viewModel.GraphRecord.RealScrollbarWidth = 1.0; 

                viewModel.IsBusy = false;

                // A new Range object replaces the scrollbar range instead of setting its two ends
                // one by one.
                ChartOneScrollBar.Range = new Infragistics.Controls.Range() { Minimum = 0.0, Maximum = 1.0 };
            }
            else
            {
                // Other types reload the full span in the view model, then show it with the unit
                // window.
                viewModel.ResetZoom();
                ResetChartZoomRectangle();
            }
        }

        /// <summary>
        /// Brings both charts to the full window; graph records use the chart's own ResetZoom,
        /// other types get an explicit unit rectangle.
        /// </summary>
        public void ResetChartZoomRectangle()
        {
            if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
            {
                ChartOne.ResetZoom();
                ChartTwo.ResetZoom();
                return;
            }

            Rect resetWindow = new Rect()
            {
                X = 0.0,
                Width = 1.0,
                Y = 0.0,
                Height = 1.0
            };

            ChartOne.WindowRect = resetWindow;
            ChartTwo.WindowRect = resetWindow;
        }

        /// <summary>
        /// Both charts take chart one's X extent and the full Y range, so the two stay horizontally
        /// aligned.
        /// </summary>
        public void ResetYAxis(object sender, RoutedEventArgs e)
        {
            if (viewModel.IsBusy) { return; }

            UpdateChartRectWindow(ChartOne.ActualWindowRect.X, ChartOne.ActualWindowRect.Width, 0.0, 1.0);
        }

        /// <summary>
        /// Chart one's parent grid spans four rows to fill the space of chart two; the cursor
        /// handler is detached from chart two so its hidden panel stops updating.
        /// </summary>
        public void HideSecondChart()
        {
            Grid.SetRowSpan(ChartOne.Parent as Grid, 4);
            LegendSecondChart.Visibility = Visibility.Hidden;
            SecondLegendChartDivider.Visibility = Visibility.Hidden;
            ChartDivider.Visibility = Visibility.Hidden;
            ChartTwo.Visibility = Visibility.Hidden;
            ScaleXAxis2.Visibility = Visibility.Hidden;
            CurrentValuesSecondChart.Visibility = Visibility.Hidden;
            ChartTwo.SeriesCursorMouseMove -= ChartOne_SeriesCursorMouseMove;
        }

        /// <summary>
        /// Chart one's grid shrinks to one row. The second legend and value panel appear only if
        /// their first-chart counterparts are visible, and the cursor handler is attached to chart
        /// two only with the value panel.
        /// </summary>
        public void ShowSecondChart()
        {
            Grid.SetRowSpan(ChartOne.Parent as Grid, 1);
            ChartDivider.Visibility = Visibility.Visible;
            ChartTwo.Visibility = Visibility.Visible;
            // Graph records pan through the scrollbar, so chart two's X axis grid stays hidden for
            // them.
            if (viewModel.LoadedFileType != FileType.GraphRecord && viewModel.LoadedFileType != FileType.GraphRecordPM5020)
            {
                ScaleXAxis2.Visibility = Visibility.Visible;
            }

            if (LegendFirstChart.Visibility == Visibility.Visible)
            {
                SecondLegendChartDivider.Visibility = Visibility.Visible;
                LegendSecondChart.Visibility = Visibility.Visible;
            }

            if (CurrentValuesFirstChart.Visibility == Visibility.Visible)
            {
                CurrentValuesSecondChart.Visibility = Visibility.Visible;
                ChartTwo.SeriesCursorMouseMove += ChartOne_SeriesCursorMouseMove;
            }
        }

        /// <summary>
        /// Rebuilds the legend grid from scratch for the chart matching the grid's name; any name
        /// other than LegendFirstChart is treated as the second chart.
        /// </summary>
        public void SetupLegend(Grid legend)
        {
            legend.ColumnDefinitions.Clear();
            legend.RowDefinitions.Clear();
            legend.Children.Clear();

            List<ChartLine> legendParameters = new List<ChartLine>();

            if (legend.Name.Equals("LegendFirstChart"))
            {
                legendParameters = viewModel.ChartSettings.SubSettingsFirstChart.Lines.ToList<ChartLine>();
            }
            else
            {
                legendParameters = viewModel.ChartSettings.SubSettingsSecondChart.Lines.ToList<ChartLine>();
            }

            {
                // Entries per row = floor(width / 155). Example: width 800 gives 5. A width under
                // 155 gives 0, which opens a new row before every entry and leaves row 0 empty.
                int legendWidth = (int)Math.Floor((loadedDataGrid.ActualWidth) / 155.0);

                int k = 0;
                int j = 0;
                RowDefinition rowDef = new RowDefinition();
                legend.RowDefinitions.Add(rowDef);

                for (int i = 0; i < legendParameters.Count; i++)
                {
                    ChartLine currentLine = legendParameters[i];

                    if (currentLine.Selected)
                    {
                        // Wraps to a new row when the current row is full; k is the row index, j
                        // the entry index within the row.
                        if (j >= legendWidth)
                        {
                            RowDefinition rowDef2 = new RowDefinition();
                            legend.RowDefinitions.Add(rowDef2);

                            j = 0; 
                            k += 1;
                        }

                        // Two auto-width columns are added for every selected line regardless of
                        // its row, so rows reuse columns 2j and 2j+1. Example: 7 selected lines at
                        // 5 per row give 14 columns, the second row using columns 0 to 3.
                        ColumnDefinition colDef = new ColumnDefinition();
                        colDef.Width = GridLength.Auto;
                        legend.ColumnDefinitions.Add(colDef);

                        // Colour swatch in the line's currently displayed colour, centred in
                        // column 2j.
                        Label col1 = new Label() { Background = currentLine.LineColorCurrentlyDisplayed, Width = 15, Height = 15,  
                            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                        StackPanel colDef0 = new StackPanel() { 
                            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

                        colDef0.SetValue(Grid.RowProperty, k);
                        colDef0.SetValue(Grid.ColumnProperty, 2*j);
                        colDef0.Children.Add(col1);

                        legend.Children.Add(colDef0);

                        ColumnDefinition colDef5 = new ColumnDefinition();
                        colDef5.Width = GridLength.Auto;
                        legend.ColumnDefinitions.Add(colDef5);
                        TextBlock text = new TextBlock() {
                            Text = currentLine.DeviceParameter, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2, 5, 2, 5)
                        };

                        // The text and a splitter share column 2j+1.
                        GridSplitter divider = new GridSplitter() { VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Right };
                        StackPanel col2 = new StackPanel();
                        col2.SetValue(Grid.RowProperty, k);
                        col2.SetValue(Grid.ColumnProperty, 2 * j + 1);
                        col2.Children.Add(text);
                        col2.Children.Add(divider);
                        legend.Children.Add(col2);

                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Hides both legends and their dividers; ShowLegends restores the second one only when
        /// chart two is visible.
        /// </summary>
        public void HideLegends(object sender, RoutedEventArgs e)
        {
            LegendFirstChart.Visibility = Visibility.Hidden;
            FirstLegendChartDivider.Visibility = Visibility.Hidden;
            LegendSecondChart.Visibility = Visibility.Hidden;
            SecondLegendChartDivider.Visibility = Visibility.Hidden;
        }

        public void ShowLegends(object sender, RoutedEventArgs e)
        {
            LegendFirstChart.Visibility = Visibility.Visible;
            FirstLegendChartDivider.Visibility = Visibility.Visible;

            // IsVisible also covers chart two being hidden because an ancestor is hidden.
            if (ChartTwo.IsVisible)
            {
                LegendSecondChart.Visibility = Visibility.Visible;
                SecondLegendChartDivider.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Graph-record legends are built once in ViewModelUpdateChartInformation rather than from
        /// chart settings, so only other file types are rebuilt here; only visible legends are
        /// recomputed.
        /// </summary>
        public void ResizeLegends(object sender, RoutedEventArgs e)
        {
            if (viewModel.LoadedFileType != FileType.GraphRecord && viewModel.LoadedFileType != FileType.GraphRecordPM5020)
            {
                if (LegendFirstChart.Visibility == Visibility.Visible)
                {
                    SetupLegend(LegendFirstChart);
                }

                if (LegendSecondChart.Visibility == Visibility.Visible)
                {
                    SetupLegend(LegendSecondChart);
                }
            }
        }

        /// <summary>
        /// Both charts share one cursor handler because it fills both value panels from the item
        /// under the cursor.
        /// </summary>
        public void EnableCrosshairs(object sender, RoutedEventArgs e)
        {
            ChartOne.CrosshairVisibility = Visibility.Visible;
            ChartTwo.CrosshairVisibility = Visibility.Visible;
            CurrentValuesFirstChart.Visibility = Visibility.Visible;

            ChartOne.SeriesCursorMouseMove += ChartOne_SeriesCursorMouseMove;
            if (ChartTwo.Visibility == Visibility.Visible)
            {
                CurrentValuesSecondChart.Visibility = Visibility.Visible;
                ChartTwo.SeriesCursorMouseMove += ChartOne_SeriesCursorMouseMove;
            }
        }

        /// <summary>
        /// Detaches the handler from both charts; removing a handler that is not attached has no
        /// effect.
        /// </summary>
        public void DisableCrosshairs(object sender, RoutedEventArgs e)
        {
            ChartOne.CrosshairVisibility = Visibility.Hidden;
            ChartTwo.CrosshairVisibility = Visibility.Hidden;
            CurrentValuesFirstChart.Visibility = Visibility.Hidden;
            CurrentValuesSecondChart.Visibility = Visibility.Hidden;

            ChartOne.SeriesCursorMouseMove -= ChartOne_SeriesCursorMouseMove;
            ChartTwo.SeriesCursorMouseMove -= ChartOne_SeriesCursorMouseMove;
        }


        /// <summary>
        /// Rebuilds a cursor value panel and its label list; the grid named CurrentValuesFirstChart
        /// is chart one, any other grid is treated as chart two.
        /// </summary>
        public void SetupMeasurementDisplay(Grid CurrentValueGrid)
        {
            CurrentValueGrid.ColumnDefinitions.Clear();
            CurrentValueGrid.RowDefinitions.Clear();
            CurrentValueGrid.Children.Clear();

            List<ChartLine> chartSettings = new List<ChartLine>();
            Label yAxisTitle = new Label();

            if (CurrentValueGrid.Name.Equals("CurrentValuesFirstChart"))
            {
                yAxisTitle.Content = viewModel.YAxisFirstChartTitle;
                chartSettings = viewModel.ChartSettings.SubSettingsFirstChart.Lines.ToList<ChartLine>();

                // Fresh lists and labels; the cursor handler writes into these, so the labels of
                // the previous layout are no longer updated.
                MeasurementValueLabelsChartOne = new List<Label>();
                DateTimeChartOne = new Label();

                // Eight labels are created and indexed by selected-line position, so this layout
                // expects at most eight selected lines per chart.
                for (int i = 0; i < 8; ++i)
                {
                    Label modeName = new Label()
                    {
                        Content = " ",
                        HorizontalAlignment = HorizontalAlignment.Left
                    };
                        
                    MeasurementValueLabelsChartOne.Add(modeName);
                }

            }
            else
            {
                DateTimeChartTwo = new Label();

                yAxisTitle.Content = viewModel.YAxisSecondChartTitle;
                chartSettings = viewModel.ChartSettings.SubSettingsSecondChart.Lines.ToList<ChartLine>();

                MeasurementValueLabelsChartTwo = new List<Label>();

                for (int i = 0; i < 8; ++i)
                {
                    Label modeName = new Label()
                    {
                        Content = " ",
                        HorizontalAlignment = HorizontalAlignment.Left
                    };

                    MeasurementValueLabelsChartTwo.Add(modeName);
                }
            }


            // Column 0 (20 px) holds the colour swatch, column 1 (110 px) the value label.
            ColumnDefinition colDef2 = new ColumnDefinition();
            colDef2.Width = new GridLength(20);

            ColumnDefinition colDef3 = new ColumnDefinition();
            colDef3.Width = new GridLength(110);

            CurrentValueGrid.ColumnDefinitions.Add(colDef2);
            CurrentValueGrid.ColumnDefinitions.Add(colDef3);

            // Row 0 holds the Y axis title and row 1 the timestamp, both spanning the two columns.
            RowDefinition rowDef0 = new RowDefinition();
            CurrentValueGrid.RowDefinitions.Add(rowDef0);
            StackPanel row0 = new StackPanel() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };

            row0.SetValue(Grid.RowProperty, 0);
            row0.SetValue(Grid.ColumnProperty, 0);
            row0.SetValue(Grid.ColumnSpanProperty, 2);
            row0.Children.Add(yAxisTitle);
            CurrentValueGrid.Children.Add(row0);

            RowDefinition rowDef1 = new RowDefinition();
            CurrentValueGrid.RowDefinitions.Add(rowDef1);
            StackPanel row1 = new StackPanel() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
            row1.SetValue(Grid.RowProperty, 1);
            row1.SetValue(Grid.ColumnProperty, 0);
            row1.SetValue(Grid.ColumnSpanProperty, 2);

            if (CurrentValueGrid.Name.Equals("CurrentValuesFirstChart"))
            {
                row1.Children.Add(DateTimeChartOne);
            }
            else
            {
                row1.Children.Add(DateTimeChartTwo);
            }

            CurrentValueGrid.Children.Add(row1);

            // j counts selected lines: each gets row j + 2 and value label j.
            int j = 0;
            for (int i = 0; i < chartSettings.Count; i++)
            {
                ChartLine currentLine = chartSettings[i];
                if (currentLine.Selected)
                {
                    RowDefinition rowDef = new RowDefinition();
                    CurrentValueGrid.RowDefinitions.Add(rowDef);

                    Label col1 = new Label()
                    {
                        Background = currentLine.LineColorCurrentlyDisplayed,
                        Width = 15,
                        Height = 15,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    StackPanel colDef0 = new StackPanel()
                    {
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };

                    colDef0.SetValue(Grid.RowProperty, j + 2);
                    colDef0.SetValue(Grid.ColumnProperty, 0);
                    colDef0.Children.Add(col1);

                    CurrentValueGrid.Children.Add(colDef0);

                    StackPanel col2 = new StackPanel();
                    col2.SetValue(Grid.RowProperty, j + 2);
                    col2.SetValue(Grid.ColumnProperty, 1);

                    if (CurrentValueGrid.Name.Equals("CurrentValuesFirstChart"))
                    {
                        col2.Children.Add(MeasurementValueLabelsChartOne[j]);
                    }
                    else
                    {
                        col2.Children.Add(MeasurementValueLabelsChartTwo[j]);
                    }

                    CurrentValueGrid.Children.Add(col2);

                    ++j;
                }
            }
        }

        /// <summary>
        /// Forwards chart one's changes with isChartOne true, then chooses the Y label format from
        /// the new window height.
        /// </summary>
        private void ChartOneWindowRectChanged(object sender, Infragistics.RectChangedEventArgs e)
        {
            if (sender != null && sender is XamDataChart && sender == ChartOne)
            {
                {
                    HandleRectangleChangedEvent(e.NewRect, e.OldRect, true);
                }
            }

            // Graph records show more decimals as the window gets shorter, with looser thresholds
            // when the Y range starts below zero. Example: height 0.03 gives F2 if FirstMinimumY
            // is at least 0 but F3 if it is negative; 0.0008 gives F4 in both cases.
            if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
            {
                if (viewModel.FirstMinimumY < 0)
                {
                    if (e.NewRect.Height <= 0.005)
                    {
                        viewModel.YAxisResolution = "F4";
                    }
                    else if (e.NewRect.Height <= 0.05)
                    {
                        viewModel.YAxisResolution = "F3";
                    }
                    else
                    {
                        viewModel.YAxisResolution = "F2";
                    }
                }
                else
                {
                    if (e.NewRect.Height <= 0.001)
                    {
                        viewModel.YAxisResolution = "F4";
                    }
                    else if (e.NewRect.Height <= 0.01)
                    {
                        viewModel.YAxisResolution = "F3";
                    }
                    else
                    {
                        viewModel.YAxisResolution = "F2";
                    }
                }
            }
            else
            {
                viewModel.YAxisResolution = "F2";
            }
        }

        /// <summary>
        /// Passes isChartOne false, so no paging starts; the format uses the same thresholds and
        /// chart one's FirstMinimumY.
        /// </summary>
        private void ChartTwoWindowRectChanged(object sender, Infragistics.RectChangedEventArgs e)
        {
            if (sender != null && sender is XamDataChart && sender == ChartTwo)
            {
                {
                    HandleRectangleChangedEvent(e.NewRect, e.OldRect, false);
                }
            }

            if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
            {
                if (viewModel.FirstMinimumY < 0)
                {
                    if (e.NewRect.Height <= 0.005)
                    {
                        viewModel.YAxisResolution = "F4";
                    }
                    else if (e.NewRect.Height <= 0.05)
                    {
                        viewModel.YAxisResolution = "F3";
                    }
                    else
                    {
                        viewModel.YAxisResolution = "F2";
                    }
                }
                else
                {
                    if (e.NewRect.Height <= 0.001)
                    {
                        viewModel.YAxisResolution = "F4";
                    }
                    else if (e.NewRect.Height <= 0.01)
                    {
                        viewModel.YAxisResolution = "F3";
                    }
                    else
                    {
                        viewModel.YAxisResolution = "F2";
                    }
                }
            }
            else
            {
                viewModel.YAxisResolution = "F2";
            }
        }

        /// <summary>
        /// DragPan with both zoom axes; this also replaces a DragZoom set earlier by
        /// ZoomTypeSelection.
        /// </summary>
        private void EnableChartsInteraction()
        {
            ChartOne.DefaultInteraction = Infragistics.Controls.InteractionState.DragPan;
            ChartOne.VerticalZoomable = true;
            ChartOne.HorizontalZoomable = true;

            ChartTwo.DefaultInteraction = Infragistics.Controls.InteractionState.DragPan;
            ChartTwo.VerticalZoomable = true;
            ChartTwo.HorizontalZoomable = true;
        }

        /// <summary>
        /// Blocks dragging and zooming on both charts while a load runs, so no new window change
        /// arrives mid-load.
        /// </summary>
        private void DisableChartsInteraction()
        {
            ChartOne.DefaultInteraction = Infragistics.Controls.InteractionState.None;
            ChartOne.VerticalZoomable = false;
            ChartOne.HorizontalZoomable = false;

            ChartTwo.DefaultInteraction = Infragistics.Controls.InteractionState.None;
            ChartTwo.VerticalZoomable = false;
            ChartTwo.HorizontalZoomable = false;
        }

        /// <summary>
        /// Rebuilds every series from the current file type and settings; graph records get fixed
        /// scatter series, other files one line series per selected line plus the crosshair series.
        /// </summary>
        void ViewModelUpdateChartInformation(object sender, EventArgs e)
        {
            // Bindings are cleared on line series before removal; scatter series are removed
            // without this step.
            foreach (Series series in ChartOne.Series.Concat(ChartTwo.Series))
            {
                if (series is LineSeries)
                {
                    BindingOperations.ClearAllBindings(series);
                }
            }

            ChartOne.Series.Clear();
            ChartTwo.Series.Clear();
            // IndicesToRead is rebuilt below for other file types and stays empty for graph
            // records.
            viewModel.ChartSettings.IndicesToRead.Clear();

            if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
            {
                // Graph records have fixed series, so the settings, legend and cursor buttons are
                // hidden and legend and marker flags are off.
                viewModel.ActivateLegend = false;
                viewModel.ActivateMarker = false;

                settingsButton.Visibility = Visibility.Hidden;
                EnableLegendsButton.Visibility = Visibility.Hidden;
                EnableCursorButton.Visibility = Visibility.Hidden;

                // One brush for the first series and one for the second series of a chart.
                SolidColorBrush brushLinearPowerMeasurement = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0063B1"));
                SolidColorBrush brushRingPowerMeasurement = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C50F1F"));

                // The three graph-record data shapes are checked in order Data, DataCHs,
                // DataWithPos; the first non-empty one is drawn and the method returns.
                if (viewModel.GraphRecord.Data.Count > 0)
                {
                    HideSecondChart();
                    CreateScatterSeries(ChartOne.Series, "GraphRecord.Data", "Item1", "Item2", "xAxisPrecision", "yAxis", brushLinearPowerMeasurement);
                    return;
                }

                if (viewModel.GraphRecord.DataCHs.Count > 0)
                {
                    HideSecondChart();
                    // Channel data: two series on chart one, Item2 and Item3 against Item1.
                    CreateScatterSeries(ChartOne.Series, "GraphRecord.DataCHs", "Item1", "Item2", "Item3", "xAxisPrecision", "yAxis", brushLinearPowerMeasurement, brushRingPowerMeasurement);
                    return;
                }

                if (viewModel.GraphRecord.DataWithPos.Count > 0)
                {
                    // Position data: Item2 on chart one, Item3 and Item4 on chart two against the
                    // same Item1.
                    CreateScatterSeries(ChartOne.Series, "GraphRecord.DataWithPos", "Item1", "Item2", "xAxisPrecision", "yAxis", brushLinearPowerMeasurement);

                    CreateScatterSeries(ChartTwo.Series, "GraphRecord.DataWithPos", "Item1", "Item3", "xAxis2Precision", "yAxis2", brushLinearPowerMeasurement);
                    CreateScatterSeries(ChartTwo.Series, "GraphRecord.DataWithPos", "Item1", "Item4", "xAxis2Precision", "yAxis2", brushRingPowerMeasurement);
                    ShowSecondChart();

                    // A fixed two-entry legend replaces anything SetupLegend put there.
                    SecondLegendChartDivider.Visibility = Visibility.Visible;
                    LegendSecondChart.Visibility = Visibility.Visible;

                    LegendSecondChart.ColumnDefinitions.Clear();
                    LegendSecondChart.RowDefinitions.Clear();
                    LegendSecondChart.Children.Clear();

                    Rectangle col1_1 = new Rectangle() { Width = 15, Height = 15,
                        VerticalAlignment = VerticalAlignment.Center, Fill = brushLinearPowerMeasurement };
                    TextBlock col1_0 = new TextBlock() { Text = "Position X",
                        HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2, 5, 2, 5) };

                    Rectangle col2_1 = new Rectangle() { Width = 15, Height = 15, Fill = brushRingPowerMeasurement,
                        VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
                    TextBlock col2_0 = new TextBlock() { Text = "Position Y",
                        HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2, 5, 2, 5) };

                    StackPanel colDef0 = new StackPanel() { Orientation = Orientation.Horizontal };

                    colDef0.Children.Add(col1_1);
                    colDef0.Children.Add(col1_0);
                    colDef0.Children.Add(col2_1);
                    colDef0.Children.Add(col2_0);

                    LegendSecondChart.Children.Add(colDef0);

                    return;
                }

            }
            else
            {
                settingsButton.Visibility = Visibility.Visible;
                EnableLegendsButton.Visibility = Visibility.Visible;
                EnableCursorButton.Visibility = Visibility.Visible;

                // IndicesToRead becomes the union of file indices in first-seen order, first chart
                // then second, skipping duplicates.
                foreach (ChartLine chart in viewModel.ChartSettings.SubSettingsFirstChart.Lines)
                {
                    if (!viewModel.ChartSettings.IndicesToRead.Contains(chart.FileIndex))
                    {
                        viewModel.ChartSettings.IndicesToRead.Add(chart.FileIndex);
                    }
                }
                foreach (ChartLine chart in viewModel.ChartSettings.SubSettingsSecondChart.Lines)
                {
                    if (!viewModel.ChartSettings.IndicesToRead.Contains(chart.FileIndex))
                    {
                        viewModel.ChartSettings.IndicesToRead.Add(chart.FileIndex);
                    }
                }
                // Each selected line's ArrayIndex is its file index's position in that list.
                // Example: first chart 3 and 5, second chart 5 and 7 give [3, 5, 7], and the line
                // with file index 7 gets ArrayIndex 2.
                foreach (ChartLine chart in viewModel.ChartSettings.SubSettingsFirstChart.Lines)
                {
                    if (chart.Selected)
                    {
                        for (int index = 0; index < viewModel.ChartSettings.IndicesToRead.Count; ++index)
                        {
                            if (chart.FileIndex == viewModel.ChartSettings.IndicesToRead[index] && chart.Selected)
                            {
                                chart.ArrayIndex = index;
                                break;
                            }
                        }
                    }
                }
                foreach (ChartLine chart in viewModel.ChartSettings.SubSettingsSecondChart.Lines)
                {
                    if (chart.Selected)
                    {
                        for (int index = 0; index < viewModel.ChartSettings.IndicesToRead.Count; ++index)
                        {
                            if (chart.FileIndex == viewModel.ChartSettings.IndicesToRead[index] && chart.Selected)
                            {
                                chart.ArrayIndex = index;
                                break;
                            }
                        }
                    }
                }

                // Series, legends and value panels are built only when the view model has data
                // rows.
                if (viewModel.Data.Count > 0 && viewModel.ChartSettings != null)
                {
                    foreach (ChartLine chartLine in viewModel.ChartSettings.SubSettingsFirstChart.Lines)
                    {
                        if (chartLine.Selected)
                        {
                            CreateLineSeriesFromLine(ChartOne.Series, chartLine, "xAxis", "yAxis");
                        }
                    }

                    foreach (ChartLine chartLine in viewModel.ChartSettings.SubSettingsSecondChart.Lines)
                    {
                        if (chartLine.Selected)
                        {
                            CreateLineSeriesFromLine(ChartTwo.Series, chartLine, "xAxis2", "yAxis2");
                        }
                    }

                    SetupLegend(LegendFirstChart);
                    SetupLegend(LegendSecondChart);

                    // Crosshair series are added after the line series.
                    ChartOne.Series.Add(ChartOneCrosshair);
                    ChartTwo.Series.Add(ChartTwoCrosshair);
                    SetupMeasurementDisplay(CurrentValuesFirstChart);
                    SetupMeasurementDisplay(CurrentValuesSecondChart);
                }
            }
        }

        /// <summary>
        /// Adds one line series whose Y is the element at FileIndex of Item2 in each data row;
        /// FileIndex 4 gives the path "Item2[4]".
        /// </summary>
        private void CreateLineSeriesFromLine(SeriesCollection series, ChartLine line, string xAxisBinding, string yAxisBinding)
        {
            LineSeries lineSeries = new LineSeries();
            lineSeries.MarkerType = MarkerType.None;
            lineSeries.Brush = line.LineColorCurrentlyDisplayed;
            lineSeries.ValueMemberPath = "Item2[" + line.FileIndex.ToString() + "]";
            lineSeries.Resolution = 2.0;

            series.Add(lineSeries);

            // ItemsSource is bound to the view model's Data property, so replacing that collection
            // updates the series.
            Binding binding = new Binding("Data");
            binding.Source = viewModel;
            lineSeries.SetBinding(LineSeries.ItemsSourceProperty, binding);

            // Axes are bound by ElementName, so the names passed in must exist in this view's XAML
            // namescope.
            Binding xAxisBindingResult = new Binding();
            xAxisBindingResult.ElementName = xAxisBinding;
            lineSeries.SetBinding(LineSeries.XAxisProperty, xAxisBindingResult);

            Binding yAxisBindingResult = new Binding();
            yAxisBindingResult.ElementName = yAxisBinding;
            lineSeries.SetBinding(LineSeries.YAxisProperty, yAxisBindingResult);
        }

        /// <summary>
        /// Adds one scatter line series whose items come from a property path on the view model
        /// such as "GraphRecord.Data", with X and Y read by member path.
        /// </summary>
        private void CreateScatterSeries(SeriesCollection series, string source, string xMember, string yMember, string xAxisBinding, string yAxisBinding, SolidColorBrush brush)
        {
            ScatterLineSeries pointSeries = new ScatterLineSeries()
            {
                MarkerType = MarkerType.None,
                Brush = brush,
                Thickness = 1.0,
                Resolution = 3.0,
                XMemberPath = xMember,
                YMemberPath = yMember
            };

            series.Add(pointSeries);

            Binding bindingData = new Binding(source);
            bindingData.Source = viewModel;
            pointSeries.SetBinding(ScatterLineSeries.ItemsSourceProperty, bindingData);

            Binding bindingX = new Binding();
            bindingX.ElementName = xAxisBinding;
            pointSeries.SetBinding(ScatterLineSeries.XAxisProperty, bindingX);

            Binding bindingY = new Binding();
            bindingY.ElementName = yAxisBinding;
            pointSeries.SetBinding(ScatterLineSeries.YAxisProperty, bindingY);
        }

        /// <summary>
        /// Adds two scatter series sharing the source, X member and axes, differing only in Y
        /// member and brush.
        /// </summary>
        private void CreateScatterSeries(SeriesCollection series, string source, string xMember, string yCH1Member, string yCH2Member, string xAxisBinding, string yAxisBinding, 
            SolidColorBrush brushCH1, SolidColorBrush brushCH2)
        {
            {
                ScatterLineSeries pointSeries = new ScatterLineSeries()
                {
                    MarkerType = MarkerType.None,
                    Brush = brushCH1,
                    Thickness = 1.0,
                    Resolution = 3.0,
                    XMemberPath = xMember,
                    YMemberPath = yCH1Member
                };

                series.Add(pointSeries);

                Binding bindingData = new Binding(source);
                bindingData.Source = viewModel;
                pointSeries.SetBinding(ScatterLineSeries.ItemsSourceProperty, bindingData);

                Binding bindingX = new Binding();
                bindingX.ElementName = xAxisBinding;
                pointSeries.SetBinding(ScatterLineSeries.XAxisProperty, bindingX);

                Binding bindingY = new Binding();
                bindingY.ElementName = yAxisBinding;
                pointSeries.SetBinding(ScatterLineSeries.YAxisProperty, bindingY);
            }

            {
                ScatterLineSeries pointSeries = new ScatterLineSeries()
                {
                    MarkerType = MarkerType.None,
                    Brush = brushCH2,
                    Thickness = 1.0,
                    Resolution = 3.0,
                    XMemberPath = xMember,
                    YMemberPath = yCH2Member
                };

                series.Add(pointSeries);

                Binding bindingData = new Binding(source);
                bindingData.Source = viewModel;
                pointSeries.SetBinding(ScatterLineSeries.ItemsSourceProperty, bindingData);

                Binding bindingX = new Binding();
                bindingX.ElementName = xAxisBinding;
                pointSeries.SetBinding(ScatterLineSeries.XAxisProperty, bindingX);

                Binding bindingY = new Binding();
                bindingY.ElementName = yAxisBinding;
                pointSeries.SetBinding(ScatterLineSeries.YAxisProperty, bindingY);
            }
        }

        /// <summary>
        /// Opens the settings popup and snapshots the current settings so
        /// LoadedDataChartSettingsClosed can roll back a cancelled edit.
        /// </summary>
        private void OpenLiveChartSettings(object sender, RoutedEventArgs e)
        {
            ChartSettings.IsOpen = true;
            // Only OkClicked sets this back to true; any other way of closing rolls back.
            shouldSave = false;

            if (viewModel.ChartSettings != null)
            {
                OldChartSettings.IsSecondChartVisible = viewModel.ChartSettings.IsSecondChartVisible;

                OldChartSettings.SubSettingsFirstChart.Parameter = viewModel.ChartSettings.SubSettingsFirstChart.Parameter;
                OldChartSettings.SubSettingsFirstChart.Lines.Clear();
                foreach (var item in viewModel.ChartSettings.SubSettingsFirstChart.Lines)
                {
                    OldChartSettings.SubSettingsFirstChart.Lines.Add(new ChartLine(item));
                }

                OldChartSettings.SubSettingsSecondChart.Parameter = viewModel.ChartSettings.SubSettingsSecondChart.Parameter;
                OldChartSettings.SubSettingsSecondChart.Lines.Clear();
                foreach (var item in viewModel.ChartSettings.SubSettingsSecondChart.Lines)
                {
                    OldChartSettings.SubSettingsSecondChart.Lines.Add(new ChartLine(item));
                }

                OldChartSettings.IndicesToRead.Clear();
                foreach (var item in viewModel.ChartSettings.IndicesToRead)
                {
                    OldChartSettings.IndicesToRead.Add(item);
                }
            }
        }

        /// <summary>
        /// Closes the popup and marks the edit for saving; LoadedDataChartSettingsClosed reads the
        /// flag.
        /// </summary>
        private void OkClicked(object sender, RoutedEventArgs e)
        {
            ChartSettings.IsOpen = false;
            shouldSave = true;
        }

        /// <summary>
        /// Applies or rolls back the edit made in the popup, then rebuilds the charts when
        /// applying.
        /// </summary>
        private void LoadedDataChartSettingsClosed(object sender, EventArgs e)
        {
            if (viewModel.ChartSettings == null)
                return;

            try
            {
                // Applying requires the settings control's DataContext to be an
                // IChartSettingsManager with ActualSettings; without it the rollback path runs.
                var dataContextRef = this.Settings.DataContext as IChartSettingsManager;
                if (shouldSave && (viewModel.ChartSettings != null) && dataContextRef != null && dataContextRef.ActualSettings != null)
                {
                    // The pair says whether chart one (Item1) and chart two (Item2) changed; it is
                    // computed before UpdateCurrentlyStoredChartSettings alters the stored
                    // settings.
                    Tuple<bool, bool> FlagChangedCharts = ChartManager.ChartSettingsChangedParametersOrDevice(viewModel.ChartSettings, dataContextRef.ActualSettings);

                    viewModel.UpdateCurrentlyStoredChartSettings();

                    if (FlagChangedCharts.Item1)
                    {
                        ResetYAxis(ChartOne, ChartOne);
                    }
                    if (FlagChangedCharts.Item2)
                    {
                        // Chart two takes chart one's X extent with the full Y range.
                        ResetYAxis(ChartTwo, ChartOne);
                    }

                    //Update Chart Line Selections and Color (selections=visible never attribute has been changed)
                    foreach (ChartLine line in viewModel.ChartSettings.SubSettingsFirstChart.Lines)
                    {
                        // Displayed colour and Selected take the edited values only here, so a
                        // cancelled edit never reaches the charts.
                        line.LineColorCurrentlyDisplayed = line.LineColor;
                        line.Selected = line.SetSelected;
                    }
                    foreach (ChartLine line in viewModel.ChartSettings.SubSettingsSecondChart.Lines)
                    {
                        line.LineColorCurrentlyDisplayed = line.LineColor;
                        line.Selected = line.SetSelected;
                    }

                    //Change Graph Layout
                    if (viewModel.ChartSettings.IsSecondChartVisible)
                    {
                        ShowSecondChart();
                    }
                    else
                    {
                        HideSecondChart();
                    }

                    // Rebuilds series, legends and value panels from the applied settings.
                    this.ViewModelUpdateChartInformation(this, EventArgs.Empty);
                }
                else if ((viewModel.ChartSettings != null))
                {
                    // Rollback: every field saved in the snapshot is copied back, with lines
                    // rebuilt as new ChartLine objects.
                    viewModel.ChartSettings.IsSecondChartVisible = OldChartSettings.IsSecondChartVisible;

                    viewModel.ChartSettings.SubSettingsFirstChart.Parameter = OldChartSettings.SubSettingsFirstChart.Parameter;
                    viewModel.ChartSettings.SubSettingsFirstChart.Lines.Clear();
                    foreach (var item in OldChartSettings.SubSettingsFirstChart.Lines)
                    {
                        viewModel.ChartSettings.SubSettingsFirstChart.Lines.Add(new ChartLine(item));
                    }

                    viewModel.ChartSettings.SubSettingsSecondChart.Parameter = OldChartSettings.SubSettingsSecondChart.Parameter;
                    viewModel.ChartSettings.SubSettingsSecondChart.Lines.Clear();
                    foreach (var item in OldChartSettings.SubSettingsSecondChart.Lines)
                    {
                        viewModel.ChartSettings.SubSettingsSecondChart.Lines.Add(new ChartLine(item));
                    }

                    viewModel.ChartSettings.IndicesToRead.Clear();
                    foreach (var item in OldChartSettings.IndicesToRead)
                    {
                        viewModel.ChartSettings.IndicesToRead.Add(item);
                    }
                }
            }
            catch( Exception Ex )
            {
                // Exceptions are logged; the popup is already closed and keeps whatever state was
                // reached.
                this.logger.SaveOnLogfile( "Error On LoadedDataChartSettingsClosed : " + Ex.ToString() );
            }
        }

        private void XamDataChartSizeChanged(object sender, SizeChangedEventArgs e)
        {
            XamDataChart chart = sender as XamDataChart;
            // Left margin of -(2 × width - 90). Example: a chart 500 px wide gets a left margin of
            // -910.
            chart.VerticalZoombar.Margin = new Thickness(-(chart.ActualWidth * 2 - 90), 0, 0, 0);
        }

        /// <summary>
        /// Drag becomes a zoom rectangle; EnableChartsInteraction later sets DragPan again.
        /// </summary>
        private void ZoomTypeSelection(object sender, RoutedEventArgs e)
        {
            ChartOne.DefaultInteraction = Infragistics.Controls.InteractionState.DragZoom;
            ChartTwo.DefaultInteraction = Infragistics.Controls.InteractionState.DragZoom;

        }

        private void ZoomTypeMouseWheel(object sender, RoutedEventArgs e)
        {
            ChartOne.DefaultInteraction = Infragistics.Controls.InteractionState.DragPan;
            ChartTwo.DefaultInteraction = Infragistics.Controls.InteractionState.DragPan;
        }

        /// <summary>
        /// Any mouse press in the settings popup closes its colour pickers.
        /// </summary>
        private void SettingsMouseDown(object sender, MouseButtonEventArgs e)
        {
            Settings.DisableColorPickers();
        }

        /// <summary>
        /// Fills both value panels from the data row under the cursor; ignored while a load runs.
        /// </summary>
        private void ChartOne_SeriesCursorMouseMove(object sender, ChartCursorEventArgs e)
        {
            if(viewModel.IsBusy) { return; }

            // Only rows of type Tuple of DateTime and a list of doubles are handled, which are the
            // rows line series bind to; scatter rows are skipped.
            if (e.Item != null && e.Item is Tuple<DateTime, List<double>>)
            {
                DateTime time = (e.Item as Tuple<DateTime, List<double>>).Item1;
                List<double> data = (e.Item as Tuple<DateTime, List<double>>).Item2;

                DateTimeChartOne.Content = DateTimeParser.ToStringWithMilliseconds(time);
                DateTimeChartTwo.Content = DateTimeParser.ToStringWithMilliseconds(time);

                // j advances only when a value is written, so it follows the label slots filled in
                // order.
                int j = 0;
                for (int i = 0; i < viewModel.ChartSettings.SubSettingsFirstChart.Lines.Count; ++i)
                {
                    if (viewModel.ChartSettings.SubSettingsFirstChart.Lines[i].Selected)
                    {
                        // A selected line whose file index lies beyond the row's value count is
                        // skipped.
                        if (viewModel.ChartSettings.SubSettingsFirstChart.Lines[i].FileIndex < data.Count)
                        {
                            double dataAlt = data[viewModel.ChartSettings.SubSettingsFirstChart.Lines[i].FileIndex];
                            // Values are scaled by the chart's prefix factor and rounded to three
                            // decimals. Example: 0.00125 with a factor of 1000 shows "1.250".
                            double factor = MathRanges.GetFactorFromPrefix(viewModel.PrefixFirstChart);
                            MeasurementValueLabelsChartOne[j].Content = Math.Round(dataAlt * factor, 3).ToString("F3");
                            ++j;
                        }
                    }
                }

                j = 0;
                for (int i = 0; i < viewModel.ChartSettings.SubSettingsSecondChart.Lines.Count; ++i)
                {
                    if (viewModel.ChartSettings.SubSettingsSecondChart.Lines[i].Selected)
                    {
                        if (viewModel.ChartSettings.SubSettingsSecondChart.Lines[i].FileIndex < data.Count)
                        {
                            double dataAlt = data[viewModel.ChartSettings.SubSettingsSecondChart.Lines[i].FileIndex];
                            double factor = MathRanges.GetFactorFromPrefix(viewModel.PrefixSecondChart);
                            MeasurementValueLabelsChartTwo[j].Content = Math.Round(dataAlt * factor, 3).ToString("F3");
                            ++j;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the grab cursor on a chart only when the zoom switcher is off; the pan grid always
        /// gets it.
        /// </summary>
        private void ChartMouseEnter(object sender, MouseEventArgs e)
        {
            XamDataChart lineSeries = sender as XamDataChart;

            if (lineSeries != null)
            {
                if (zoomSwitcher.IsChecked.Value == false)
                {
                    // A new Cursor is built from the shared resources assembly on each event.
                    var openMemoryStream = Application.GetResourceStream(new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grab.cur", UriKind.RelativeOrAbsolute));

                    lineSeries.ForceCursor = true;
                    lineSeries.Cursor = new Cursor(openMemoryStream.Stream);
                }
            }

            if(sender != null && sender is Grid)
            {
                var openMemoryStream = Application.GetResourceStream(new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grab.cur", UriKind.RelativeOrAbsolute));

                (sender as Grid).ForceCursor = true;
                (sender as Grid).Cursor = new Cursor(openMemoryStream.Stream);
            }
        }

        /// <summary>
        /// Puts back the arrow cursor on a chart or the pan grid.
        /// </summary>
        private void ChartMouseLeave(object sender, MouseEventArgs e)
        {
            var lineSeries = sender as XamDataChart;

            if (lineSeries != null)
            {
                lineSeries.Cursor = Cursors.Arrow;
            }

            if (sender != null && sender is Grid)
            {
                (sender as Grid).Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Goes back from the grabbing to the grab cursor after a drag; charts only when the zoom
        /// switcher is off.
        /// </summary>
        private void ChartMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            XamDataChart lineSeries = sender as XamDataChart;

            if (lineSeries != null)
            {
                if (zoomSwitcher.IsChecked.Value == false)
                {
                    var openMemoryStream = Application.GetResourceStream(new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grab.cur", UriKind.RelativeOrAbsolute));

                    lineSeries.Cursor = new Cursor(openMemoryStream.Stream);
                }

            }

            if (sender != null && sender is Grid)
            {
                var openMemoryStream = Application.GetResourceStream(new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grab.cur", UriKind.RelativeOrAbsolute));

                (sender as Grid).Cursor = new Cursor(openMemoryStream.Stream);
            }
        }

        /// <summary>
        /// Shows the grabbing cursor; on the pan grid it also records the drag origin that
        /// GridMouseMove uses.
        /// </summary>
        private void ChartMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            XamDataChart lineSeries = sender as XamDataChart;

            if (lineSeries != null)
            {
                if (zoomSwitcher.IsChecked.Value == false)
                {
                    var openMemoryStream = Application.GetResourceStream(new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grabbing.cur", UriKind.RelativeOrAbsolute));

                    lineSeries.Cursor = new Cursor(openMemoryStream.Stream);
                }
            }

            if (sender != null && sender is Grid)
            {
                var openMemoryStream = Application.GetResourceStream(new Uri("pack://application:,,,/Thorlabs.PMGUI.SharedResources;component/Cursors/grabbing.cur", UriKind.RelativeOrAbsolute));

                (sender as Grid).Cursor = new Cursor(openMemoryStream.Stream);

                // Example: window X 0.3, width 0.2 and a press halfway across give downX 0.3 and
                // tmpDownChart 0.1.
                downX = ChartOne.ActualWindowRect.X;

                double rel = e.GetPosition(this).X / (sender as Grid).ActualWidth;
                tmpDownChart = rel * ChartOne.ActualWindowRect.Width;
            }

        }

        /// <summary>
        /// Swallows wheel input over the charts while a load runs so the chart does not zoom
        /// mid-load.
        /// </summary>
        private void ChartPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (viewModel.IsBusy)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Wheel over the pan grid: graph records resize the scrollbar range, other types zoom
        /// chart one's X about the mouse.
        /// </summary>
        private void GridPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // While busy the event is left unhandled and continues to route.
            if(viewModel != null && viewModel.IsBusy) { return; }

            e.Handled = true;
            if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
            {
                // Each notch narrows (up) or widens (down) the scrollbar by 0.005 per side.
                // Example: 0.2 to 0.6 becomes 0.205 to 0.595 on wheel up.
                double factor = 0.005;
                if (e.Delta > 0)
                {
                    double newMin = ChartOneScrollBar.Range.Minimum + factor;
                    double newMax = ChartOneScrollBar.Range.Maximum - factor;

                    // If the ends cross, the minimum is put 0.001 below the maximum. Example:
                    // 0.305 and 0.3 become 0.299 and 0.3.
                    if (newMin > newMax)
                    {
                        newMin = newMax - 0.001;
                    }

                    // Ranges entirely below 0 or above 1 are pulled back to a 0.01 span at that
                    // bound.
                    if (newMax < 0)
                    {
                        newMin = 0;
                        newMax = newMin + 0.01;
                    }

                    if (newMin > 1)
                    {
                        newMax = 1;
                        newMin = newMax - 0.01;
                    }

                    this.ChartOneScrollBar.Range.Minimum = newMin;
                    this.ChartOneScrollBar.Range.Maximum = newMax;
                }
                else if (e.Delta < 0)
                {
                    double newMin = ChartOneScrollBar.Range.Minimum - factor;
                    double newMax = ChartOneScrollBar.Range.Maximum + factor;

                    // Only when both ends overshoot is the range reset to 0 to 1; one end past its
                    // bound is passed through as is.
                    if (newMin < 0 && newMax > 1)
                    {
                        newMin = 0;
                        newMax = 1;
                    }

                    this.ChartOneScrollBar.Range.Minimum = newMin;
                    this.ChartOneScrollBar.Range.Maximum = newMax;
                }
            }
            else
            {
                // Other files zoom X about the mouse position. The position is mapped into
                // window units through the X axis width and the Y axis height.
                Point relative = e.GetPosition(ChartOne.Series.FirstOrDefault());
                // The mouse position over the first series is converted into window units through
                // the axis width and height.
                Rect rect = ChartOne.ActualWindowRect;
                Rect mapped = new Rect(0.0, 0.0, xAxis.ActualWidth, yAxis.ActualHeight);

                double x = rect.Left + rect.Width * relative.X / mapped.Width;
                double y = rect.Top + rect.Height * relative.Y / mapped.Height;

                // f is the scale of the distances to the window edges: a delta of 120 gives 0.9
                // (zoom in 10%), -120 gives 1.1, and the clamp keeps f between 0.5 and 1.5.
                double f = 1.0 - Infragistics.MathUtil.Clamp(e.Delta / 1200.0, -0.5, 0.5);

                // The variable named right holds the new left edge and left the new right edge.
                // Example: X 0.2, width 0.4, mouse at 0.4 and f 0.9 give 0.22 and 0.58, a width of
                // 0.36.
                double right = Math.Max(0.0, x - f * (x - rect.Left));
                double left = Math.Min(1.0, x + f * (rect.Right - x));

                ChartOne.WindowRect = new Rect(right, rect.Top, left - right, rect.Height);
            }
        }

        /// <summary>
        /// Drag-pans chart one through the pan grid; moving the mouse right decreases window X so
        /// the content follows the mouse.
        /// </summary>
        private void GridMouseMove(object sender, MouseEventArgs e)
        {
            if(viewModel == null || viewModel.IsBusy) { return; }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                double rel = e.GetPosition(this).X / (sender as Grid).ActualWidth * ChartOne.ActualWindowRect.Width;
                // Example: downX 0.3, width 0.2, tmpDownChart 0.1; moving to 75% of the grid gives
                // rel 0.15 and newDownX 0.25.
                double newDownX = downX + (tmpDownChart - rel);

                // The window is clamped into [0, 1 - width] so it never leaves the data.
                if (newDownX < 0) 
                {
                    newDownX = 0;
                }

                if (newDownX + ChartOne.ActualWindowRect.Width > 1) 
                {
                    newDownX = 1 - ChartOne.ActualWindowRect.Width;
                }

                // Assigning only on change avoids raising a rectangle change for every move event.
                if (newDownX != ChartOne.ActualWindowRect.X)
                {
                    ChartOne.WindowRect = new Rect(newDownX, ChartOne.ActualWindowRect.Top, ChartOne.ActualWindowRect.Width, ChartOne.ActualWindowRect.Height);
                }
            }
        }

        /// <summary>
        /// Graph records only: a pan-mode drag over a chart pages the data by 0.05 of the range per
        /// step.
        /// </summary>
        private void ChartMouseMove(object sender, MouseEventArgs e)
        {
            if (viewModel == null || viewModel.IsBusy || (viewModel.LoadedFileType != FileType.GraphRecord && viewModel.LoadedFileType != FileType.GraphRecordPM5020))
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (zoomSwitcher.IsChecked.Value == false)
                {
                    // Distance is previous minus current X, so moving left gives a positive
                    // distance and direction -1.
                    double distance = this.currentMousePositionX - e.GetPosition(sender as XamDataChart).X;
                    int direction = (distance > 0) ? -1 : 1; // -1 means to left, 1 to right /// adjustment of clicks direction with panning direction
                    this.currentMousePositionX = e.GetPosition(sender as XamDataChart).X;
                    // Needs more than 5 px of movement and a scrollbar that does not already cover
                    // 0 to 1.
                    if (Math.Abs(distance) > 5 && (ChartOneScrollBar.Range.Minimum > 0.0 || ChartOneScrollBar.Range.Maximum < 1.0))
                    {
                        HandlePanningForGraphRecordFile(0.05, direction);
                    }
                }
                else
                {
                    // In zoom mode the position is only tracked so a later pan measures from here.
                    this.currentMousePositionX = e.GetPosition(sender as XamDataChart).X;
                }
            }
            else
            {
                this.currentMousePositionX = e.GetPosition(sender as XamDataChart).X;
            }
        }

        /// <summary>
        /// Pages compressed graph-record data by factor. Direction -1 calls the view model's panning-right
        /// reload and 1 its panning-left reload. The scrollbar is then realigned to the loaded
        /// span.
        /// </summary>
        private void HandlePanningForGraphRecordFile(double factor, int direction) //-1 forces to the LEFT!  //1 forces to the right
        {
            // Only for graph records and only when no load runs, so rapid drags or key presses are
            // dropped rather than queued.
            if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
            {
                if (!viewModel.IsBusy)
                {
                    lastRectBeforeZoomInValid = false;
                    DisableChartsInteraction();

                    double minTime = double.NaN;
                    double maxTime = double.NaN;

                    double x, width;
                    // The current window is converted to a scrollbar position before the reload;
                    // oldRangeMin is used below to shift a scrollbar that would get too narrow.
                    viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, ChartOne.ActualWindowRect.X, ChartOne.ActualWindowRect.X + ChartOne.ActualWindowRect.Width,
                            out x, out width);

                    double oldRangeMin = 0.0;
                    double tmpNewCenter = 1.0;

                    viewModel.GraphRecord.ComputeRangeOfSelectedTimeSpans(x, width, out oldRangeMin, out tmpNewCenter);

                    //Logic to remember in the following two if statements:
                    //Compare the min and max of the times stamps with the min and max of the Scrollbar
                    if (direction == -1) //PAN TO LEFT
                    {
                        // When the view model refuses, the else branch only gives back chart
                        // interaction.
                        if (viewModel.GraphRecord.ReloadLoggingDataPanningRight(factor, out minTime, out maxTime))
                        {
                            viewModel.IsBusy = true;
                            DisableChartsInteraction();

                            // The load runs off the UI thread; the continuation realigns the
                            // scrollbar with the reloaded span on the UI thread.
                            Task t = new Task(() =>
                            {
                                viewModel.GraphRecord.LoadDataBetweenTwoTimeStamps(viewModel, minTime, maxTime, false, true);
                            });

                            t.GetAwaiter().OnCompleted(() =>
                            {
                                double tmpNewXValue = 0.0;
                                double tmpNewXWidth = 1.0;

                                viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, ChartOne.ActualWindowRect.X, ChartOne.ActualWindowRect.X + ChartOne.ActualWindowRect.Width,
                                        out tmpNewXValue, out tmpNewXWidth);

                                double newValue = 0.0;
                                double newBond = 1.0;

                                viewModel.GraphRecord.ComputeRangeOfSelectedTimeSpans(tmpNewXValue, tmpNewXWidth, out newValue, out newBond);

                                // If the new span is at least 0.04 the scrollbar shows it
                                // directly; otherwise the existing scrollbar keeps its width and
                                // moves by how far the span start moved.
                                if (newBond - newValue >= 0.04)
                                {
                                    ChartOneScrollBar.Range.Minimum = newValue;
                                    ChartOneScrollBar.Range.Maximum = newBond;
                                }
                                else
                                {
                                    //Calculate a handleble size for the new scrollbar  ->  Update Scrollbar
                                    double diference = newValue - oldRangeMin;

                                    // Example: range 0.9 to 0.93 moving by 0.1 would pass 1, so it
                                    // is pinned to 0.97 to 1 with the same 0.03 width.
                                    if (ChartOneScrollBar.Range.Maximum + diference > 1.0)
                                    {
                                        double tmpMin = 1.0 - (ChartOneScrollBar.Range.Maximum - ChartOneScrollBar.Range.Minimum);
                                        ChartOneScrollBar.Range.Minimum = tmpMin; 
                                        ChartOneScrollBar.Range.Maximum = 1.0;
                                    }
                                    else
                                    {
                                        ChartOneScrollBar.Range.Minimum = ChartOneScrollBar.Range.Minimum + diference;
                                        ChartOneScrollBar.Range.Maximum = ChartOneScrollBar.Range.Maximum + diference;
                                    }
                                }

                                //END of Scrollbar Update

                                EnableChartsInteraction();
                                viewModel.IsBusy = false;
                            });

                            t.Start();
                        }
                        else
                        {
                            EnableChartsInteraction(); //This function call is important when one presses too often in left or right direction
                        }
                    }
                    else if (direction == 1) // PAN TO RIGHT
                    {
                        // Same flow for the other direction; the shift is subtracted and pinned at
                        // 0.
                        if (viewModel.GraphRecord.ReloadLoggingDataPanningLeft(factor, out minTime, out maxTime))
                        {
                            viewModel.IsBusy = true;
                            DisableChartsInteraction();

                            Task t = new Task(() =>
                            {
                                viewModel.GraphRecord.LoadDataBetweenTwoTimeStamps(viewModel, minTime, maxTime, true);
                            });

                            t.GetAwaiter().OnCompleted(() =>
                            {
                                double tmpNewXValue = 0.0;
                                double tmpNewXWidth = 1.0;

                                viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, ChartOne.ActualWindowRect.X, ChartOne.ActualWindowRect.X + ChartOne.ActualWindowRect.Width,
                                        out tmpNewXValue, out tmpNewXWidth);

                                double newValue = 0.0;
                                double newBond = 1.0;

                                viewModel.GraphRecord.ComputeRangeOfSelectedTimeSpans(tmpNewXValue, tmpNewXWidth, out newValue, out newBond);

                                if (newBond - newValue >= 0.04)
                                {
                                    ChartOneScrollBar.Range.Minimum = newValue;
                                    ChartOneScrollBar.Range.Maximum = newBond;
                                }
                                else 
                                {
                                    // Example: range 0.02 to 0.05 moving by 0.04 would go below 0,
                                    // so it becomes 0 to 0.03.
                                    double diference = oldRangeMin - newValue;
                                    if (ChartOneScrollBar.Range.Minimum - diference < 0.0)
                                    {
                                        double tmpMax = ChartOneScrollBar.Range.Maximum - ChartOneScrollBar.Range.Minimum;

                                        ChartOneScrollBar.Range.Minimum = 0.0;
                                        ChartOneScrollBar.Range.Maximum = tmpMax;
                                    }
                                    else
                                    {
                                        ChartOneScrollBar.Range.Minimum = ChartOneScrollBar.Range.Minimum - diference;
                                        ChartOneScrollBar.Range.Maximum = ChartOneScrollBar.Range.Maximum - diference;
                                    }

                                }

                                EnableChartsInteraction();
                                viewModel.IsBusy = false;
                            });

                            t.Start();
                        }
                        else
                        {
                            EnableChartsInteraction(); //This function call is important when one presses too often in left or right direction
                        }
                    }
                    else
                    {
                        EnableChartsInteraction(); //This function call is important when one presses too often in left or right direction
                    }
                }
            }
        }

        /// <summary>
        /// Right click resets by zone, measured from the data grid's top-left: the left 100 px
        /// resets Y, the bottom band resets X and the scrollbar, elsewhere the pre-zoom window is
        /// restored once.
        /// </summary>
        private void YAxisMouseRightButtonDownGrid(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.IsBusy) { return; }

            Point relativeToChart = e.GetPosition(loadedDataGrid);

            // Left strip of chart one, 20 px in from its top and bottom.
            if (relativeToChart.X <= 100 && relativeToChart.Y > 20 && relativeToChart.Y < ChartOne.ActualHeight - 20)
            {
                UpdateChartRectWindow(ChartOne.ActualWindowRect.X, ChartOne.ActualWindowRect.Width, 0.0, 1.0);
            }
            else if(relativeToChart.X > 100  && relativeToChart.Y > ChartOne.ActualHeight - 100 && relativeToChart.Y < ChartOne.ActualHeight + 20)
            {
                // Bottom band of chart one, from 100 px above its bottom to 20 px below it; IsBusy
                // is held so the window change starts no reload.
                viewModel.IsBusy = true;

                viewModel.GraphRecord.RealScrollbarX = 0.0;
                viewModel.GraphRecord.RealScrollbarWidth = 1.0;

                UpdateChartRectWindow(0.0, 1.0, ChartOne.ActualWindowRect.Y, ChartOne.ActualWindowRect.Height);
                
                viewModel.IsBusy = false;

                ChartOneScrollBar.Range = new Infragistics.Controls.Range() { Minimum = 0.0, Maximum = 1.0 };
            }
            else if (lastRectBeforeZoomInValid)
            {
                // Restore is one-shot and applies to chart one only.
                ChartOne.WindowRect = lastRectBeforeZoomIn;
                lastRectBeforeZoomInValid = false;
            }

            if (ChartTwo.Visibility == Visibility.Visible)
            {
                // Zones for chart two lie below chart one, so chart one's height is added to each
                // bound.
                if (relativeToChart.X <= 100 && relativeToChart.Y > ChartOne.ActualHeight + 20 && relativeToChart.Y < ChartOne.ActualHeight + ChartTwo.ActualHeight + 10)
                {
                    UpdateChartRectWindow(ChartOne.ActualWindowRect.X, ChartOne.ActualWindowRect.Width, 0.0, 1.0);
                }
                else if(relativeToChart.X > 100 && relativeToChart.Y > ChartOne.ActualHeight + ChartTwo.ActualHeight - 60  && relativeToChart.Y < ChartOne.ActualHeight + ChartTwo.ActualHeight + 20)
                {
                    // Resets X on both charts without resetting the scrollbar range.
                    UpdateChartRectWindow(0.0, 1.0, ChartOne.ActualWindowRect.Y, ChartOne.ActualWindowRect.Height);
                }
                else if (lastRectBeforeZoomInValid)
                {
                    ChartOne.WindowRect = lastRectBeforeZoomIn;
                    lastRectBeforeZoomInValid = false;
                }
            }
        }

        /// <summary>
        /// Gives both charts the same window rectangle, which keeps their X and Y extents in step.
        /// </summary>
        private void UpdateChartRectWindow(double x, double width, double y, double height)
        {
            Rect newRect = new Rect
            {
                X = x,
                Width = width,
                Y = y,
                Height = height
            };

            ChartOne.WindowRect = newRect;
            ChartTwo.WindowRect = newRect;       
        }

        /// <summary>
        /// Graph-record files only: the wheel over the left 100 px adjusts the vertical zoombar, and over the
        /// bottom 60 px the horizontal one, in steps of 0.005 per side with the same limits as the
        /// scrollbar wheel.
        /// </summary>
        private void AxisMouseWheelZoomOne(object sender, MouseWheelEventArgs e)
        {
            // Any axis wheel zoom forgets the zoom-in restore window, even for file types where
            // the wheel does nothing.
            lastRectBeforeZoomInValid = false;
            Grid scaleAxis = sender as Grid;

            if (viewModel.LoadedFileType != FileType.GraphRecord && viewModel.LoadedFileType != FileType.GraphRecordPM5020)
            {
                return;
            }

            Point relativeToChart = e.GetPosition(scaleAxis);
            double factor = 0.005;

            // Zoombar ranges follow the same limits as the scrollbar wheel. Example: vertical 0 to
            // 1 becomes 0.005 to 0.995 after one notch up.
            if (relativeToChart.X <= 100)
            {
                if (e.Delta > 0)
                {
                    double newMin = ChartOne.VerticalZoombar.Range.Minimum + factor;
                    double newMax = ChartOne.VerticalZoombar.Range.Maximum - factor;

                    if (newMin > newMax)
                    {
                        newMin = newMax - 0.001;
                    }

                    if (newMax < 0)
                    {
                        newMin = 0;
                        newMax = newMin + 0.01;
                    }

                    if (newMin > 1)
                    {
                        newMax = 1;
                        newMin = newMax - 0.01;
                    }

                    this.ChartOne.VerticalZoombar.Range.Minimum = newMin;
                    this.ChartOne.VerticalZoombar.Range.Maximum = newMax;
                }
                else if (e.Delta < 0)
                {
                    double newMin = ChartOne.VerticalZoombar.Range.Minimum - factor;
                    double newMax = ChartOne.VerticalZoombar.Range.Maximum + factor;

                    if (newMin < 0 && newMax > 1)
                    {
                        newMin = 0;
                        newMax = 1;
                    }

                    this.ChartOne.VerticalZoombar.Range.Minimum = newMin;
                    this.ChartOne.VerticalZoombar.Range.Maximum = newMax;
                }
            }
            else if (relativeToChart.X > 100 && relativeToChart.Y > ChartOne.ActualHeight - 60)
            {
                // Horizontal band: the bottom 60 px of the chart area right of the 100 px strip.
                if (e.Delta > 0)
                {
                    double newMin = ChartOne.HorizontalZoombar.Range.Minimum + factor;
                    double newMax = ChartOne.HorizontalZoombar.Range.Maximum - factor;

                    if (newMin > newMax)
                    {
                        newMin = newMax - 0.001;
                    }

                    if (newMax < 0)
                    {
                        newMin = 0;
                        newMax = newMin + 0.01;
                    }

                    if (newMin > 1)
                    {
                        newMax = 1;
                        newMin = newMax - 0.01;
                    }

                    this.ChartOne.HorizontalZoombar.Range.Minimum = newMin;
                    this.ChartOne.HorizontalZoombar.Range.Maximum = newMax;
                }
                else if (e.Delta < 0)
                {
                    double newMin = ChartOne.HorizontalZoombar.Range.Minimum - factor;
                    double newMax = ChartOne.HorizontalZoombar.Range.Maximum + factor;

                    if (newMin < 0 && newMax > 1)
                    {
                        newMin = 0;
                        newMax = 1;
                    }

                    this.ChartOne.HorizontalZoombar.Range.Minimum = newMin;
                    this.ChartOne.HorizontalZoombar.Range.Maximum = newMax;
                }
            }
        }

        /// <summary>
        /// Same wheel zoom as AxisMouseWheelZoomOne, applied to chart two's zoombars and measured
        /// against chart two's height.
        /// </summary>
        private void AxisMouseWheelZoomTwo(object sender, MouseWheelEventArgs e)
        {
            lastRectBeforeZoomInValid = false;
            Grid scaleAxis = sender as Grid;

            if (viewModel.LoadedFileType != FileType.GraphRecord && viewModel.LoadedFileType != FileType.GraphRecordPM5020)
            {
                return;
            }

            Point relativeToChart = e.GetPosition(scaleAxis);
            double factor = 0.005;

            if (relativeToChart.X <= 100)
            {
                if (e.Delta > 0)
                {
                    double newMin = ChartTwo.VerticalZoombar.Range.Minimum + factor;
                    double newMax = ChartTwo.VerticalZoombar.Range.Maximum - factor;

                    if (newMin > newMax)
                    {
                        newMin = newMax - 0.001;
                    }

                    if (newMax < 0)
                    {
                        newMin = 0;
                        newMax = newMin + 0.01;
                    }

                    if (newMin > 1)
                    {
                        newMax = 1;
                        newMin = newMax - 0.01;
                    }

                    this.ChartTwo.VerticalZoombar.Range.Minimum = newMin;
                    this.ChartTwo.VerticalZoombar.Range.Maximum = newMax;
                }
                else if (e.Delta < 0)
                {
                    double newMin = ChartTwo.VerticalZoombar.Range.Minimum - factor;
                    double newMax = ChartTwo.VerticalZoombar.Range.Maximum + factor;

                    if (newMin < 0 && newMax > 1)
                    {
                        newMin = 0;
                        newMax = 1;
                    }

                    this.ChartTwo.VerticalZoombar.Range.Minimum = newMin;
                    this.ChartTwo.VerticalZoombar.Range.Maximum = newMax;
                }
            }
            else if (relativeToChart.X > 100 && relativeToChart.Y > ChartTwo.ActualHeight - 60)
            {
                if (e.Delta > 0)
                {
                    double newMin = ChartTwo.HorizontalZoombar.Range.Minimum + factor;
                    double newMax = ChartTwo.HorizontalZoombar.Range.Maximum - factor;

                    if (newMin > newMax)
                    {
                        newMin = newMax - 0.001;
                    }

                    if (newMax < 0)
                    {
                        newMin = 0;
                        newMax = newMin + 0.01;
                    }

                    if (newMin > 1)
                    {
                        newMax = 1;
                        newMin = newMax - 0.01;
                    }

                    this.ChartTwo.HorizontalZoombar.Range.Minimum = newMin;
                    this.ChartTwo.HorizontalZoombar.Range.Maximum = newMax;
                }
                else if (e.Delta < 0)
                {
                    double newMin = ChartTwo.HorizontalZoombar.Range.Minimum - factor;
                    double newMax = ChartTwo.HorizontalZoombar.Range.Maximum + factor;

                    if (newMin < 0 && newMax > 1)
                    {
                        newMin = 0;
                        newMax = 1;
                    }

                    this.ChartTwo.HorizontalZoombar.Range.Minimum = newMin;
                    this.ChartTwo.HorizontalZoombar.Range.Maximum = newMax;
                }
            }
        }

        /// <summary>
        /// Arrow keys page graph records by 0.05: Left passes direction 1 and Right passes -1;
        /// other keys and other file types do nothing.
        /// </summary>
        private void ChartOneKeyDown(object sender, KeyEventArgs e)
        {
            if (viewModel.LoadedFileType == FileType.GraphRecord || viewModel.LoadedFileType == FileType.GraphRecordPM5020)
            {
                double panningFactor = new double();
                panningFactor = 0.05;

                if (e.Key == Key.Left)
                {
                    HandlePanningForGraphRecordFile(panningFactor, 1);
                    return;
                }
                else if (e.Key == Key.Right)
                {
                    HandlePanningForGraphRecordFile(panningFactor, -1);
                    return;
                }
            }
        }

        /// <summary>
        /// Picks a csv file and hands its path to the view model, refusing files that are locked by
        /// another process.
        /// </summary>
        private void LoadFile(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog d = new OpenFileDialog();
                d.Filter = "OPM, PM5020, PM400 or PM100D files (*.csv)|*.csv";
                d.FileName = "sample";
                // With ValidateNames off the dialog returns the typed name without checking it, so
                // the existence and lock check below runs first.
                d.ValidateNames = false;
                if (d.ShowDialog() == true)
                {
                    // A locked existing file shows a warning and stops; a name that does not exist
                    // is passed on as is.
                    if (File.Exists(d.FileName) && ControlUtilities.IsFileLocked(new FileInfo(d.FileName)))
                    {
                        logger.DisplayOnMessageBox(LocalizationProvider.GetLocalizedValue("CantReadSettingsFile"), true, Prism.Logging.Category.Warn);
                        return;
                    }
                    viewModel.SendPathOfFileToLoad(d.FileName);
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Scrollbar moved by the user: compressed graph records reload the span under the new
        /// range, uncompressed data just moves the window; the new range always becomes the next
        /// baseline.
        /// </summary>
        private void ChartOneScrollBarZoomChanged(object sender, Infragistics.Controls.ZoomChangedEventArgs e)
        {
            if (!viewModel.IsBusy)
            {
                lastRectBeforeZoomInValid = false;
                if (viewModel.GraphRecord.IsDataCompressed())
                {
                    double oldEnd;
                    double oldStart;
                    // Time span of the window as shown before the move; its length is reused after
                    // the reload so the visible duration stays the same.
                    viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, ChartOne.ActualWindowRect.X, ChartOne.ActualWindowRect.X + ChartOne.ActualWindowRect.Width,
                        out oldStart, out oldEnd);

                    double newWidth = e.NewRange.Maximum - e.NewRange.Minimum;
                    double oldWidth = oldMaximum - oldMinimum;
                    // A width change below 0.00001 counts as a pure pan.
                    bool justPanning = Math.Abs(newWidth - oldWidth) < 0.00001;

                    // -1 when the new minimum is not left of the old one; a minimum pinned at 0
                    // forces -1 and a maximum pinned at 1 forces 1, the latter taking precedence.
                    int isZoomOut = ((e.NewRange.Minimum < oldMinimum) ? 1 : -1);
                    if (e.NewRange.Minimum == 0 && oldMinimum == 0)
                    {
                        isZoomOut = -1;
                    }
                    if (e.NewRange.Maximum == 1 && oldMaximum == 1)
                    {
                        isZoomOut = 1;
                    }

                    double minTime = double.NaN;
                    double maxTime = double.NaN;
                    // Converts the new scrollbar range to the time bounds to load.
                    viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(e.NewRange.Minimum, e.NewRange.Maximum,
                        out minTime, out maxTime);

                    // The full range loads everything and resets the window to full width if it is
                    // not already.
                    if (e.NewRange.Minimum == 0 && e.NewRange.Maximum == 1)
                    {
                        viewModel.IsBusy = true;
                        DisableChartsInteraction();

                        Task t = new Task(() =>
                        {
                            viewModel.GraphRecord.LoadDataBetweenTwoTimeStamps(viewModel, minTime, maxTime);
                        });

                        t.GetAwaiter().OnCompleted(() =>
                        {
                            if( ChartOne.ActualWindowRect.X > 0.0 || ChartOne.ActualWindowRect.Width < 1.0 )
                            {
                                this.UpdateChartRectWindow(0, 1, this.ChartOne.ActualWindowRect.Y, this.ChartOne.ActualWindowRect.Height);
                            }

                            EnableChartsInteraction();
                            viewModel.IsBusy = false;
                        });

                        t.Start();
                    }
                    else if (isZoomOut == -1)
                    {
                        // A pure pan loads one current axis length starting at the new start time.
                        if (justPanning == true)
                        {
                            maxTime = minTime + (viewModel.GraphRecord.MaxXAxis - viewModel.GraphRecord.MinXAxis);
                        }

                        viewModel.IsBusy = true;
                        DisableChartsInteraction();

                        Task t = new Task(() =>
                        {
                            viewModel.GraphRecord.LoadDataBetweenTwoTimeStamps(viewModel, minTime, maxTime, false, true);
                        });

                        t.GetAwaiter().OnCompleted(() =>
                        {
                            double newXValue = 0.0;
                            double newXWidth = 1.0;
                            viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, e.NewRange.Minimum, e.NewRange.Maximum,
                                out newXValue, out newXWidth);

                            // The window end becomes its start plus the old window's length, so
                            // the same duration stays on screen.
                            newXWidth = newXValue + (oldEnd - oldStart);

                            double newXVal = 0.0;
                            double newXBond = 1.0;
                            viewModel.GraphRecord.ComputeRectOfSelectedTimeSpans(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, newXValue, newXWidth,
                                out newXVal, out newXBond);

                            // For a pan the window is set to that duration at its new position.
                            if (justPanning == true)
                            {
                                UpdateChartRectWindow(newXVal, newXBond, ChartOne.ActualWindowRect.Y, ChartOne.ActualWindowRect.Height);
                            }

                            // Above 0.25 the scrollbar's own width is used as the window width.
                            if (newWidth > 0.25)
                            {
                                newXBond = newWidth;
                            }

                            // A range pinned at 0 puts the window at the left edge, one pinned at
                            // 1 at the right edge.
                            if (e.NewRange.Minimum == 0)
                            {
                                UpdateChartRectWindow(0, newXBond, ChartOne.ActualWindowRect.Y, ChartOne.ActualWindowRect.Height);
                            }
                            if (e.NewRange.Maximum == 1)
                            {
                                UpdateChartRectWindow(1 - newXBond, newXBond, ChartOne.ActualWindowRect.Y, ChartOne.ActualWindowRect.Height);
                            }

                            EnableChartsInteraction();
                            viewModel.IsBusy = false;
                        });

                        t.Start();
                    }
                    else
                    {
                        if (justPanning == true)
                        {
                            // A pure pan here loads one axis length ending at the new end time,
                            // mirroring the branch above.
                            minTime = maxTime - (viewModel.GraphRecord.MaxXAxis - viewModel.GraphRecord.MinXAxis);
                        }

                        viewModel.IsBusy = true;
                        DisableChartsInteraction();

                        Task t = new Task(() =>
                        {
                            viewModel.GraphRecord.LoadDataBetweenTwoTimeStamps(viewModel, minTime, maxTime, true);
                        });

                        t.GetAwaiter().OnCompleted(() =>
                        {
                            double oldXValue = 0.0;
                            double oldXWidth = 1.0;
                            viewModel.GraphRecord.ComputeTimeSpansOfSelectedRange(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, e.NewRange.Minimum, e.NewRange.Maximum,
                                out oldXValue, out oldXWidth);

                            // As above, the end is start plus the old window's duration before
                            // mapping back to window units.
                            oldXWidth = oldXValue + (oldEnd - oldStart);

                            double newXValue = 0.0;
                            double newXWidth = 1.0;
                            viewModel.GraphRecord.ComputeRectOfSelectedTimeSpans(viewModel.GraphRecord.MinXAxis, viewModel.GraphRecord.MaxXAxis, oldXValue, oldXWidth,
                                out newXValue, out newXWidth);

                            if (justPanning == true)
                            {
                                UpdateChartRectWindow(newXValue, newXWidth, ChartOne.ActualWindowRect.Y, ChartOne.ActualWindowRect.Height);
                            }

                            if (newWidth > 0.25)
                            {
                                newXWidth = newWidth;
                            }

                            if (e.NewRange.Minimum == 0)
                            {
                                UpdateChartRectWindow(0, newXWidth, ChartOne.ActualWindowRect.Y, ChartOne.ActualWindowRect.Height);
                            }
                            if (e.NewRange.Maximum == 1)
                            {
                                UpdateChartRectWindow(1 - newXWidth, newXWidth, ChartOne.ActualWindowRect.Y, ChartOne.ActualWindowRect.Height);
                            }

                            EnableChartsInteraction();
                            viewModel.IsBusy = false;
                        });

                        t.Start();
                    }
                }
                else
                {
                    // Uncompressed: IsBusy is held so the window changes below do not reach the
                    // graph-record logic in HandleRectangleChangedEvent.
                    viewModel.IsBusy = true;

                    //FractionPosition Update

                    if (!double.IsNaN(oldMinimum) && !double.IsNaN(oldMaximum) && viewModel.GraphRecord.RealScrollbarWidth < 0.04 && Math.Abs(oldMinimum - e.NewRange.Minimum) > 0.000001 && Math.Abs(oldMaximum - e.NewRange.Maximum) > 0.000001)
                    {
                        // A true window narrower than 0.04 moves by the scrollbar's shift and
                        // keeps its own width. Example: real X 0.5, width 0.01 and a minimum
                        // moving from 0.48 to 0.5 give X 0.52.
                        double difference = e.NewRange.Minimum - oldMinimum;

                        difference = viewModel.GraphRecord.RealScrollbarX + difference;

                        ChartOne.WindowRect = new Rect()
                        {
                            X = difference,
                            Width = viewModel.GraphRecord.RealScrollbarWidth,
                            Y = ChartOne.ActualWindowRect.Y,
                            Height = ChartOne.ActualWindowRect.Height
                        };
                        // The stored real X is advanced so the next shift starts from the moved
                        // window.
                        viewModel.GraphRecord.RealScrollbarX = difference;
                    }
                    else if (e.NewRange.Maximum - e.NewRange.Minimum >= 0.04)
                    {
                        // Otherwise the window equals the scrollbar range, which is at least 0.04
                        // wide.
                        ChartOne.WindowRect = new Rect()
                        {
                            X = e.NewRange.Minimum,
                            Width = e.NewRange.Maximum - e.NewRange.Minimum,
                            Y = ChartOne.ActualWindowRect.Y,
                            Height = ChartOne.ActualWindowRect.Height
                        };
                    }

                    viewModel.IsBusy = false;
                }
            }

            // The baseline is recorded even while busy, so scrollbar writes made by continuations
            // become the next comparison point.
            oldMinimum = e.NewRange.Minimum;
            oldMaximum = e.NewRange.Maximum;
        }

        private void ChartOneScrollBarZoomChanging(object sender, Infragistics.Controls.ZoomChangeEventArgs e)
        {
            //Prevents the scrollbar from becoming to small!
            if (e.NewRange.Maximum - e.NewRange.Minimum < 0.04)
            {
                // Example: a change to 0.5 to 0.53 is cancelled, and the scrollbar keeps its
                // previous range.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Opens the conversion dialog; OkSavePM100DClicked runs the conversion and
        /// SetPM100DDialogToDefault closes it.
        /// </summary>
        private void SavePM100DFileAsClicked(object sender, RoutedEventArgs e)
        {
            this.SavePM100DFileSettings.IsOpen = true;
        }

        private void CancelSavePM100DClicked(object sender, RoutedEventArgs e)
        {
            this.SavePM100DFileSettings.IsOpen = false;
        }

        /// <summary>
        /// Locks the dialog and runs the conversion on a background task; the outcome is reported
        /// on the UI thread.
        /// </summary>
        private void OkSavePM100DClicked(object sender, RoutedEventArgs e)
        {
            // StaysOpen keeps the popup open on outside clicks while the conversion runs.
            this.SavePM100DFileSettings.StaysOpen = true;
            this.ConvertBtn.IsEnabled = false;
            this.CancelBtn.IsEnabled = false;
            this.ExportPM100D.IsEnabled = false;

            this.beamAreaEditor.IsEnabled = false;
            this.convertionAnimation.Visibility = Visibility.Visible;

            // The editor value is read on the UI thread before the task starts, since the task
            // must not touch controls.
            double beamArea = (double)this.beamAreaEditor.Value;

            Task task = new Task(() =>
            {
                try
                {
                    // Success restores the dialog, shows the success message and returns before
                    // the failure path.
                    if ( this.viewModel.ConvertPM100DFile( beamArea ) == true )
                    {
                        Common.FireActionOnUI(() =>
                        {
                            this.SetPM100DDialogToDefault();
                            MessageBox.Show( Application.Current?.MainWindow, LocalizationProvider.GetLocalizedValue("PM100DConvertedSucceeded"), "Optical Parameter Monitor", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                        }, DispatcherPriority.Normal);

                        return;
                    }

                }
                catch( Exception ex )
                {
                    // An exception is logged and then falls through to the failure message, as a
                    // false result does.
                    this.logger.SaveOnLogfile( ex.ToString() );
                }

                Common.FireActionOnUI(() =>
                {
                    this.SetPM100DDialogToDefault();
                    MessageBox.Show(Application.Current?.MainWindow, LocalizationProvider.GetLocalizedValue("PM100DConvertedFailed"), "Optical Parameter Monitor", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                }, DispatcherPriority.Normal);
            });

            task.Start();
        }

        /// <summary>
        /// Puts the dialog back to its closed, editable state; called on the UI thread after either
        /// outcome.
        /// </summary>
        private void SetPM100DDialogToDefault()
        {
            this.SavePM100DFileSettings.StaysOpen = false;
            this.SavePM100DFileSettings.IsOpen = false;
            this.ConvertBtn.IsEnabled = true;
            this.CancelBtn.IsEnabled = true;
            this.ExportPM100D.IsEnabled = true;

            this.beamAreaEditor.IsEnabled = true;
            this.convertionAnimation.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the default view and clears the loaded data in the view model.
        /// </summary>
        private void CloseLoadData(object sender, RoutedEventArgs e)
        {
 
            this.viewModel.DefaultView = System.Windows.Visibility.Visible;
            this.viewModel.ClearData();
        }

    }
}
