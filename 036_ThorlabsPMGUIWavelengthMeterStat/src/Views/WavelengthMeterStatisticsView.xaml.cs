/*
 * Code-behind for a WPF view that shows wavelength-meter statistics as cards (read value, start,
 * samples, min, max, mean, standard deviation, ratio) and can save histogram data to CSV. The view
 * model passed to the base class supplies the data source and receives chart, playback and popup
 * state changes. Device changes, precision changes and grid size changes all lead to Reorder,
 * which moves the eight cards between one uniform grid and two stack panels. Reorder then scales
 * card sizes and fonts to the main window size and to the meter's measurement precision. Culture
 * changes reapply the language of the card labels, and numeric editors clamp typed values to their
 * own constraints.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Controls.Editors;
using Microsoft.Win32;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
using WavelengthMeter;
using WPFLocalizeExtension.Engine;
using static System.String;

namespace Thorlabs.PMGUI.WavelengthMeterStatistics.Views
{
    /// <summary>
    /// Interaction logic for WavelengthMeterStatisticsView.xaml
    /// </summary>
    public partial class WavelengthMeterStatisticsView : StatisticsScopeCommonControl
    {
        /// <summary>
        /// Meter whose PrecisionChanged event this view is subscribed to; kept so the handler can
        /// be detached when the view model's device changes.
        /// </summary>
        private WavelengthMeter.WavelengthMeter Source { get; set; }

        /// <summary>
        /// The title string
        /// </summary>
        private string titleString = "Statistics";

        /// <summary>
        /// Wires the view to its view model and localization engine; the view model and logger go
        /// to the base class, which exposes them as viewModel and logger.
        /// </summary>
        public WavelengthMeterStatisticsView(StatisticsScopeManagerInstanceWavelengthMeter viewModel, IMessenger logger) :
            base(viewModel, logger)
        {
            // Must run first, because PopupView, SecondGrid and the card elements are only set
            // once the XAML is loaded.
            InitializeComponent();
            Title = LocalizationProvider.GetLocalizedValue(titleString);
            // Hands the popup element to the base class field, then starts with it hidden.
            popupView = PopupView;
            PopupView.Visibility = Visibility.Collapsed;

            // Event handlers are attached here and none are detached in this class, so the view
            // model and the localization engine hold references to this view.
            this.viewModel.DeviceChanged += ViewModelDeviceChanged;
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;
            this.IsVisibleChanged += StatisticsViewIsVisibleChanged;
            // Applies the current culture once, since InstancePropertyChanged only fires on later
            // culture changes.
            SetLanguageForLabelsAndTextBlocks();
        }

        /// <summary>
        /// Runs on every IsVisibleChanged, both when the view is shown and when it is hidden.
        /// </summary>
        private void StatisticsViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // An open popup is closed on any visibility change, and the view model is told to stop
            // computing interval updates for it.
            if (PopupView.Visibility == Visibility.Visible)
            {
                PopupView.Visibility = Visibility.Collapsed;
                viewModel?.ComputeIntervalUpdate(false);
            }

            // When the view sits in a TabControl, the view model learns whether this view is the
            // selected tab, so it can tell whether the statistics view is active.
            if (Visibility == Visibility.Visible && Parent != null && Parent is TabControl)
            {
                if ((Parent as TabControl).SelectedItem == this)
                    viewModel.SelectStatView(true);
                else
                    viewModel.SelectStatView(false);
            }
        }

        /// <summary>
        /// Moves the PrecisionChanged subscription from the previous meter to the new one and then
        /// rebuilds the card layout.
        /// </summary>
        void ViewModelDeviceChanged(object sender, EventArgs e)
        {
            if (viewModel != null)
            {
                // The old handler is detached before Source is replaced, so a meter that was
                // swapped out no longer triggers Reorder.
                if (Source != null)
                {
                    Source.PrecisionChanged -= WlMeter_PrecisionChanged;
                    Source = null;
                }
                if (viewModel.Source != null)
                {
                    // Only a WavelengthMeter is subscribed; any other non-null source still gets a
                    // Reorder, which then uses the default font sizes.
                    if (viewModel.Source is WavelengthMeter.WavelengthMeter)
                    {
                        Source = viewModel.Source as WavelengthMeter.WavelengthMeter;
                        Source.PrecisionChanged += WlMeter_PrecisionChanged;
                    }
                    // Reorder touches UI elements, so it is queued through Common.FireActionOnUI
                    // at Normal dispatcher priority rather than called directly.
                    Common.FireActionOnUI(() =>
                    {
                        Reorder();
                    }, DispatcherPriority.Normal);
                }
            }
        }

        /// <summary>
        /// A precision change changes how many digits a value shows, so the fonts are recomputed
        /// through Reorder on the UI dispatcher.
        /// </summary>
        private void WlMeter_PrecisionChanged(object sender, EventArgs e)
        {
            Common.FireActionOnUI(() =>
            {
                Reorder();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Sets the XmlLanguage of labels and text blocks to the current culture, which is the
        /// culture WPF uses when it formats bound numbers for display.
        /// </summary>
        private void SetLanguageForLabelsAndTextBlocks()
        {
            Title = LocalizationProvider.GetLocalizedValue(titleString);
            // Only goes one level deep into Grid children of SecondGrid; cards that Reorder has
            // moved into notViewBox1 or notViewBox2 are not visited here.
            foreach (UIElement element in SecondGrid.Children)
            {
                if (element is Grid)
                {
                    foreach (var childElement in (element as Grid).Children)
                    {
                        if (childElement is System.Windows.Controls.Label)
                            (childElement as System.Windows.Controls.Label).Language =
                                System.Windows.Markup.XmlLanguage.GetLanguage(
                                    LocalizeDictionary.Instance.Culture.Name);
                        else if (childElement is System.Windows.Controls.TextBlock)
                            (childElement as System.Windows.Controls.TextBlock).Language =
                                System.Windows.Markup.XmlLanguage.GetLanguage(
                                    LocalizeDictionary.Instance.Culture.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Raised for any property change on the localize dictionary, not only the culture, and
        /// each one reapplies the language to every label.
        /// </summary>
        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetLanguageForLabelsAndTextBlocks();
        }

        /// <summary>
        /// Event to handle the Save Data button click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void SaveHistogramData(object sender, RoutedEventArgs e)
        {
            // With no device there is nothing to save, so the dialog is not shown.
            if (viewModel.Source == null)
                return;
            // Records whether this method paused scope playback, so that only a pause it made
            // itself is undone at the end.
            var pause = false;
            try
            {
                // Live scope playback is paused while the dialog is open, so the data does not
                // change while the user picks a file.
                if ((viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope) && viewModel.Playing)
                {
                    viewModel.Playing = false;
                    pause = true;
                }

                SaveFileDialog saveDialog = new SaveFileDialog();

                saveDialog.Filter = "Histogram files (*.csv)|*.csv";
                saveDialog.FileName = "sample";
                // Default folder is "Thorlabs\Optical Parameter Monitor" inside the user's
                // Documents folder; for example C:\Users\name\Documents\Thorlabs\Optical Parameter
                // Monitor.
                var targetFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                   "\\" + "Thorlabs" + "\\" + "Optical Parameter Monitor";

                // A folder remembered by the view model replaces the default, but only if that
                // folder still exists on disk.
                if (!IsNullOrEmpty(viewModel.SelectedDirectoryPath))
                {
                    if (System.IO.Directory.Exists(viewModel.SelectedDirectoryPath))
                    {
                        targetFolder = viewModel.SelectedDirectoryPath;
                    }
                }

                // The dialog is given a folder that is sure to exist, so it is created when
                // missing; failures here land in the catch blocks below.
                if (!System.IO.Directory.Exists(targetFolder))
                    System.IO.Directory.CreateDirectory(targetFolder);

                // The chosen folder is stored before the dialog opens, so the view model keeps it
                // even if the user cancels.
                viewModel.SelectedDirectoryPath = targetFolder;

                saveDialog.InitialDirectory = targetFolder;

                if (saveDialog.ShowDialog() == true)
                {
                    // After a file is picked, its folder becomes the remembered folder for the
                    // next save.
                    targetFolder = System.IO.Path.GetDirectoryName(saveDialog.FileName);
                    viewModel.SelectedDirectoryPath = targetFolder;
                    // The CSV format prompt is shown only when the view model does not hide the
                    // CSV settings and logging is not running.
                    if (!viewModel.HideCSVsettings)
                    {
                        if (!viewModel.LoggingStarted)
                        {
                            SelectCSVFormat();
                        }
                    }

                    // Both chart modes call the same CSVCreator.SaveHistogram overload with the
                    // chosen file name, the view model and the logger.
                    if (viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope)
                    {
                        CSVCreator.SaveHistogram(saveDialog.FileName, viewModel, logger);
                    }
                    else
                    {
                        CSVCreator.SaveHistogram(saveDialog.FileName, viewModel, logger);
                    }
                }
            }
            catch (System.IO.PathTooLongException)
            {
                // PathTooLongException is caught before the general Exception, so a long path
                // shows its own message and other errors show "CantWriteFile".
                MessageBox.Show(Application.Current.MainWindow,
                    LocalizationProvider.GetLocalizedValue("PathTooLong"),
                    LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception)
            {
                MessageBox.Show(Application.Current.MainWindow,
                    LocalizationProvider.GetLocalizedValue("CantWriteFile"),
                    LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Runs after the try and catch blocks, so playback resumes even when saving failed,
            // but only if the chart is still in scope mode.
            if (viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope & pause)
                viewModel.Playing = pause;
        }


        /// <summary>
        /// Event to handle the grid size changed event and reorder the statistic cards
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs" /> instance containing the event data.</param>
        private void GridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change rebuilds the layout, since the thresholds in Reorder depend on the
            // window and chart widths.
            Reorder();
        }

        /// <summary>
        /// Update the font size inside a uniform grid
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="width">card width</param>
        /// <param name="height">card height</param>
        /// <param name="titleSize">The titles font size.</param>
        /// /// <param name="valueSize">The value size</param>
        /// /// <param name="unitSize">The units size</param>
        private void UpdateGridChildrenFontSize(System.Windows.Controls.Primitives.UniformGrid grid, double width,
            double height, double titleSize, double valueSize, double unitSize)
        {

            // Each Grid child is a card: child 0 is the title, which must be a TextBlock, and the
            // next children hold the value and, if present, the unit.
            foreach (var element in grid.Children)
            {
                if (element is Grid)
                {
                    var g = element as Grid;
                    g.Width = width;
                    g.Height = height;

                    (g.Children[0] as TextBlock).FontSize = titleSize;

                    // StartCard has two text lines before its value, so its child 1 gets the title
                    // size and child 2 the value size instead of the unit size.
                    if (g.Equals(StartCard))
                    {
                        (g.Children[1] as TextBlock).FontSize = titleSize;
                        (g.Children[2] as TextBlock).FontSize = valueSize;
                    }
                    else
                    {
                        // Value and unit elements may be a TextBlock or a Label; elements of any
                        // other type keep their font size.
                        if (g.Children[1] is TextBlock)
                            (g.Children[1] as TextBlock).FontSize = valueSize;
                        else if (g.Children[1] is Label)
                            (g.Children[1] as Label).FontSize = valueSize;

                        // Cards with only a title and a value have no unit element to resize.
                        if (g.Children.Count > 2)
                        {
                            if (g.Children[2] is TextBlock)
                                (g.Children[2] as TextBlock).FontSize = unitSize;
                            else if (g.Children[2] is Label)
                                (g.Children[2] as Label).FontSize = unitSize;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the font size inside a Stack panel
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="width">card width</param>
        /// <param name="height">card height</param>
        /// <param name="titleSize">The titles font size.</param>
        /// /// <param name="valueSize">The value size</param>
        /// /// <param name="unitSize">The units size</param>
        private void UpdateGridChildrenFontSize(System.Windows.Controls.StackPanel grid, double width,
            double height, double titleSize, double valueSize, double unitSize)
        {

            // Same sizing rules as the UniformGrid overload, applied to the cards held in a stack
            // panel.
            foreach (var element in grid.Children)
            {
                if (element is Grid)
                {
                    var g = element as Grid;
                    g.Width = width;
                    g.Height = height;

                    (g.Children[0] as TextBlock).FontSize = titleSize;

                    if (g.Equals(StartCard))
                    {
                        (g.Children[1] as TextBlock).FontSize = titleSize;
                        (g.Children[2] as TextBlock).FontSize = valueSize;
                    }
                    else
                    {
                        if (g.Children[1] is TextBlock)
                            (g.Children[1] as TextBlock).FontSize = valueSize;
                        else if (g.Children[1] is Label)
                            (g.Children[1] as Label).FontSize = valueSize;

                        if (g.Children.Count > 2)
                        {
                            if (g.Children[2] is TextBlock)
                                (g.Children[2] as TextBlock).FontSize = unitSize;
                            else if (g.Children[2] is Label)
                                (g.Children[2] as Label).FontSize = unitSize;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Displays childern of uniform grid in a 3x3 grid or a 4x2 grid
        /// </summary>
        private void Reorder()
        {
            // Nothing is laid out without an application, the card grid and a data source.
            if (Application.Current != null && SecondGrid != null && viewModel.Source != null)
            {
                // Default card size and fonts; the switch below may lower the value and unit sizes
                // to fit more digits.
                double cardWidth = 292;
                double cardHeight = 90;
                double cardTitleSize = 25;
                double statisticsSize = 36;
                double statisticsSizeNotViewbox = 36;
                double statisticsUnitSize = 24;
                double statisticsUnitSizeNotViewbox = 22;

                if (viewModel.Source != null && viewModel.Source is WavelengthMeter.WavelengthMeter)
                {
                    // Each extra digit of precision from 6 to 10 lowers the value font by 2 and
                    // the unit font by 2; for example, precision 8 gives value size 30 and unit
                    // size 18, and any precision outside 6 to 10 keeps 36 and 24.
                    switch ((viewModel.Source as WavelengthMeter.WavelengthMeter).MeasurementPrecision)
                    {
                        case 6:
                            statisticsUnitSize = 22;
                            statisticsSizeNotViewbox = 34;
                            break;
                        case 7:
                            statisticsUnitSize = 20;
                            statisticsSizeNotViewbox = 32;
                            break;
                        case 8:
                            statisticsUnitSize = 18;
                            statisticsSizeNotViewbox = 30;
                            break;
                        case 9:
                            statisticsUnitSize = 16;
                            statisticsSizeNotViewbox = 28;
                            break;
                        case 10:
                            statisticsUnitSize = 14;
                            statisticsSizeNotViewbox = 26;
                            break;
                        default:
                            statisticsUnitSize = 24;
                            statisticsSizeNotViewbox = 36;
                            break;
                    }
                }

                // Value font for every card; statisticsUnitSize is only used as the value font in
                // the smaller card branch, while units use statisticsUnitSizeNotViewbox.
                statisticsSize = statisticsSizeNotViewbox;
                // Layout is chosen from the main window size, not from this view's own size.
                var height = Application.Current.MainWindow.ActualHeight;
                var width = Application.Current.MainWindow.ActualWidth;

                // The two-row layout is used for a short and wide window, or for one much wider
                // than the screen; on a 1920x1080 screen that means a window lower than 702 and
                // wider than 1440, or any window wider than 2400.
                if ((height < SystemParameters.PrimaryScreenHeight * 0.65 && width > SystemParameters.PrimaryScreenWidth * 0.75) || width > SystemParameters.PrimaryScreenWidth * 1.25)
                {
                    // The cards are rebuilt only when they still sit in SecondGrid or the second
                    // panel is empty; all three panels are cleared first, because a WPF element
                    // that already has a parent panel cannot be added to another.
                    if (SecondGrid.Children.Count > 0 || notViewBox2.Children.Count == 0)
                    {
                        SecondGrid.Children.Clear();
                        notViewBox1.Children.Clear();
                        notViewBox2.Children.Clear();
                        MinCard.Margin = new Thickness(4, 0, 0, 0);
                        // First row holds read value, start, samples and ratio; second row holds
                        // min, max, mean and standard deviation.
                        notViewBox1.Children.Add(ValueReadCard);
                        notViewBox1.Children.Add(StartCard);
                        notViewBox1.Children.Add(SamplesCard);
                        notViewBox1.Children.Add(Ratio);
                        notViewBox2.Children.Add(MinCard);
                        notViewBox2.Children.Add(MaxCard);
                        notViewBox2.Children.Add(MeanCard);
                        notViewBox2.Children.Add(StdDevCard);
                    }

                    // In the two-row layout the first cards drop their top margin, so both rows
                    // start at the same height.
                    if (ValueReadCard.Visibility != Visibility.Collapsed)
                    {
                        if (ValueReadCard.Margin.Top > 0)
                        {
                            ValueReadCard.Margin = new Thickness(4, 0, 0, 0);
                        }
                    }
                    // StartCard keeps a 5 unit top margin only while the read value card is shown
                    // next to it, and loses it when that card is collapsed.
                    if (ValueReadCard.Visibility == Visibility.Collapsed)
                    {
                        if (StartCard.Margin.Top > 0)
                        {
                            StartCard.Margin = new Thickness(4, 0, 0, 0);
                        }
                    }
                    else if(ValueReadCard.Visibility == Visibility.Visible)
                    {
                        if (StartCard.Margin.Top == 0)
                        {
                            StartCard.Margin = new Thickness(4, 5, 0, 0);
                        }
                    }

                    // Smaller cards of 182 by 80 with a 16 point title, using the reduced unit
                    // size as the value font and 14 as the unit font.
                    if (width <= SystemParameters.PrimaryScreenWidth * 0.7)
                    {
                        cardWidth = 182;
                        cardHeight = 80;
                        cardTitleSize = 16;
                        statisticsSize = statisticsUnitSize;
                        statisticsUnitSizeNotViewbox = 14;

                        (ValueReadCard.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, statisticsSize * 2, 0);
                        (MinCard.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, statisticsSize * 2, 0);
                        (MaxCard.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, statisticsSize * 2, 0);
                        (MeanCard.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, statisticsSize * 2, 0);
                        (SamplesCard.Children[1] as System.Windows.Controls.TextBlock).Margin = new Thickness(0, 20, 5, 0);
                        (Ratio.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, 62, 0);
                    }
                    else
                    {
                        (ValueReadCard.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, statisticsSize * 2, 0);
                        (MinCard.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, statisticsSize * 2, 0);
                        (MaxCard.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, statisticsSize * 2, 0);
                        (MeanCard.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, statisticsSize * 2, 0);
                        (SamplesCard.Children[1] as System.Windows.Controls.TextBlock).Margin = new Thickness(0, 20, 30, 0);
                        (Ratio.Children[1] as System.Windows.Controls.Label).Margin = new Thickness(0, 20, 92, 0);
                    }
                    // Sizes are applied to both rows after the cards and margins are settled.
                    UpdateGridChildrenFontSize(notViewBox1, cardWidth, cardHeight, cardTitleSize, statisticsSize, statisticsUnitSizeNotViewbox);
                    UpdateGridChildrenFontSize(notViewBox2, cardWidth, cardHeight, cardTitleSize, statisticsSize, statisticsUnitSizeNotViewbox);
                }
                else
                {
                    // The cards are moved back into SecondGrid only if they are still in the stack
                    // panels, in a fixed order of read, start, samples, min, max, mean, standard
                    // deviation, ratio.
                    if (notViewBox1.Children.Count > 0)
                    {
                        SecondGrid.Children.Clear();
                        notViewBox1.Children.Clear();
                        notViewBox2.Children.Clear();
                        SecondGrid.Children.Add(ValueReadCard);
                        SecondGrid.Children.Add(StartCard);
                        SecondGrid.Children.Add(SamplesCard);
                        SecondGrid.Children.Add(MinCard);
                        SecondGrid.Children.Add(MaxCard);
                        SecondGrid.Children.Add(MeanCard);
                        SecondGrid.Children.Add(StdDevCard);
                        SecondGrid.Children.Add(Ratio);
                    }
                    // In the grid layout the first cards get a 5 unit top margin back, which the
                    // two-row layout had removed.
                    if (ValueReadCard.Margin.Top == 0)
                    {
                        ValueReadCard.Margin = new Thickness(4, 5, 0, 0);
                    }
                    if (StartCard.Margin.Top == 0)
                    {
                        StartCard.Margin = new Thickness(4, 5, 0, 0);
                    }
                    if (MinCard.Margin.Top == 0)
                    {
                        MinCard.Margin = new Thickness(4, 5, 0, 0);
                    }

                    (ValueReadCard.Children[1] as System.Windows.Controls.Label).Margin = new System.Windows.Thickness(0, 20, statisticsSize * 2, 0);
                    (MinCard.Children[1] as System.Windows.Controls.Label).Margin = new System.Windows.Thickness(0, 20, statisticsSize * 2, 0);
                    (MaxCard.Children[1] as System.Windows.Controls.Label).Margin = new System.Windows.Thickness(0, 20, statisticsSize * 2, 0);
                    (MeanCard.Children[1] as System.Windows.Controls.Label).Margin = new System.Windows.Thickness(0, 20, statisticsSize * 2, 0);
                    (SamplesCard.Children[1] as System.Windows.Controls.TextBlock).Margin = new System.Windows.Thickness(0, 20, 30, 0);
                    (Ratio.Children[1] as System.Windows.Controls.Label).Margin = new System.Windows.Thickness(0, 20, 92, 0);

                    // Value labels keep a right margin of twice the value font size; for example,
                    // value size 30 gives a right margin of 60.
                    UpdateGridChildrenFontSize(SecondGrid, cardWidth, cardHeight, cardTitleSize, statisticsSize, statisticsUnitSizeNotViewbox);
                    var chartWidth = ChartPanel.ActualWidth;
                    // A chart panel at least 800 wide gives four columns; anything narrower gives
                    // three columns, with ratio moved towards the end.
                    if (chartWidth >= 1000)
                    {
                        SecondGrid.Columns = 4;
                        PlaceRatioGridFourth();
                    }
                    else if (chartWidth >= 900)
                    {
                        SecondGrid.Columns = 4;
                        PlaceRatioGridFourth();
                    }
                    else if (chartWidth >= 800)
                    {
                        SecondGrid.Columns = 4;
                        PlaceRatioGridFourth();
                    }
                    else
                    {
                        SecondGrid.Columns = 3;
                        PlaceRatiogridLast();
                    }
                }
            }
        }

        /// <summary>
        /// If the child at index 5 is the ratio card, it is moved to the end of SecondGrid; any
        /// other child at that index leaves the order unchanged.
        /// </summary>
        private void PlaceRatiogridLast()
        {
            var ratioElement = (SecondGrid.Children[5] as Grid);
            if (ratioElement.Name.Equals("Ratio"))
            {
                SecondGrid.Children.RemoveAt(5);
                SecondGrid.Children.Add(ratioElement);
            }
        }

        /// <summary>
        /// Acts only when SecondGrid holds more than nine children and the child at index 9 is the
        /// ratio card, which is then moved to index 5.
        /// </summary>
        private void PlaceRatioGridFourth()
        {
            if (SecondGrid.Children.Count > 9)
            {
                var ratioElement = (SecondGrid.Children[9] as Grid);
                if (ratioElement.Name.Equals("Ratio"))
                {
                    SecondGrid.Children.RemoveAt(9);
                    SecondGrid.Children.Insert(5, ratioElement);
                }
            }
        }

        /// <summary>
        /// A click on the chart closes an open popup and tells the view model to stop computing
        /// interval updates.
        /// </summary>
        private void ChartMouseLeftDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (PopupView.Visibility == Visibility.Visible)
            {
                PopupView.Visibility = Visibility.Collapsed;
                viewModel?.ComputeIntervalUpdate(false);
            }
        }

        /// <summary>
        /// Only hides the popup; unlike the chart click and visibility handlers, it does not call
        /// ComputeIntervalUpdate.
        /// </summary>
        private void ClosePopUp(object sender, System.Windows.RoutedEventArgs e)
        {
            PopupView.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Clamps a numeric editor's value to its ValueConstraint bounds; for example, with a
        /// maximum of 100, typing 150 sets the value to 100.
        /// </summary>
        private void NumericEditorValueChanged(object sender, EventArgs e)
        {
            try
            {
                var editor = sender as XamNumericInput;
                if (editor != null)
                {
                    double doubleValue = 0;
                    int intValue = 0;

                    // A null or empty value is left alone, so the user can clear the editor.
                    if (editor.Value != null && !IsNullOrEmpty(editor.Value.ToString()))
                    {
                        if (double.TryParse(editor.Value.ToString(), out doubleValue))
                        {
                            // Both bounds are read by turning the constraint values into text and
                            // parsing them back, so they must format as numbers; if parsing fails,
                            // the catch below drops the error and the value stays as typed.
                            var maxValue = double.Parse(editor.ValueConstraint.MaxInclusive.ToString());
                            var minValue = double.Parse(editor.ValueConstraint.MinInclusive.ToString());
                            if (doubleValue > maxValue)
                            {
                                // The bound itself is written back; if this raises the handler
                                // again, the new value lies inside the range and nothing more
                                // changes.
                                editor.Value = editor.ValueConstraint.MaxInclusive;
                            }
                            else if (doubleValue < minValue)
                            {
                                editor.Value = editor.ValueConstraint.MinInclusive;
                            }
                        }
                        else if (int.TryParse(editor.Value.ToString(), out intValue))
                        {
                            var maxValue = int.Parse(editor.ValueConstraint.MaxInclusive.ToString());
                            var minValue = int.Parse(editor.ValueConstraint.MinInclusive.ToString());
                            if (intValue > maxValue)
                            {
                                editor.Value = editor.ValueConstraint.MaxInclusive;
                            }
                            else if (intValue < minValue)
                            {
                                editor.Value = editor.ValueConstraint.MinInclusive;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
