using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.Statistics.Views
{
    /// <summary>
    /// Interaction logic for StatisticsView.xaml
    /// </summary>
    public partial class StatisticsView : StatisticsScopeCommonControl
    {
        private const int TAB_INDEX = 2;

        #region Constructor
        public StatisticsView(StatisticsScopeManagerInstancePowermeter viewModel, IMessenger logger) :
            base(viewModel, logger)
        {
            InitializeComponent();
            this.Title = LocalizationProvider.GetLocalizedValue(titleString);
            popupView = this.PopupView;
            this.PopupView.Visibility = Visibility.Collapsed;
            this.viewModel.DeviceChanged += ViewModelDeviceChanged;
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;
            this.IsVisibleChanged += StatisticsViewIsVisibleChanged;
            this.SetLanguageForLabelsAndTextBlocks();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this key is already set when the
        /// constructor reads it for the title.
        /// </summary>
        private string titleString = "Statistics";

        /// <summary>
        /// Handles the IsVisibleChanged event of the StatisticsView.
        /// </summary>
        /// <param name="sender">Sender of the method.</param>
        /// <param name="e">Specifies properties that are defined before and after a change is made to the value of this DependencyProperty.</param>
        private void StatisticsViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Leaving view closes the settings popup and tells the view model to stop the
            // compute-interval update that the popup had started.
            if (this.PopupView.Visibility == Visibility.Visible)
            {
                this.PopupView.Visibility = Visibility.Collapsed;
                this.viewModel?.ComputeIntervalUpdate(false);
            }
            if (this.Visibility == Visibility.Visible && this.Parent != null && this.Parent is TabControl)
            {
                // Statistics only counts as the selected view when its hosting TabControl has this
                // tab (index 2) selected; any other tab deselects it, even while this control
                // stays visible.
                if ((this.Parent as TabControl).SelectedIndex == TAB_INDEX)
                    this.viewModel.SelectStatView(true);
                else
                    this.viewModel.SelectStatView(false);
            }
        }

        /// <summary>
        /// Handles the DeviceChanged event of the ViewModel.
        /// Will set the label for x and y positions to proper value. 
        /// mm for PMAnalog and PM400, blank when a four quadrant adapter is attached.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ViewModelDeviceChanged(object sender, EventArgs e)
        {
            if (this.viewModel != null && this.viewModel.Source != null)
            {
                // The handler changes controls, so the work goes through FireActionOnUI rather
                // than running on the thread that raised DeviceChanged.
                Common.FireActionOnUI(() =>
                {
                    this.Reorder();

                    // Devices other than PMAnalog and PM400 leave the unit labels as they were.
                    if (this.viewModel.Source is Powermeter.PMAnalog || this.viewModel.Source is Powermeter.PM400)
                    {
                        // Exact type comparison: only these two adapter types blank the unit, and
                        // a subclass of either still gets "mm". A null sensor also gets "mm".
                        string s = (((this.viewModel.Source as Powermeter.PMDevice).Sensor)?.GetType() == typeof(Powermeter.FourQuadrantAdapter)
                            ||  ((this.viewModel.Source as Powermeter.PMDevice).Sensor)?.GetType() == typeof(Powermeter.FourQAdapterPM102)
                            ? string.Empty : "mm");

                        this.posXUnit.Content = s;
                        this.posYUnit.Content = s;
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        private void SetLanguageForLabelsAndTextBlocks()
        {
            this.Title = LocalizationProvider.GetLocalizedValue(titleString);

            // Same unit rule as ViewModelDeviceChanged, repeated so a language change right after
            // startup still shows the right units.
            if (this.viewModel != null && this.viewModel.Source != null)
            {
                if (this.viewModel.Source is Powermeter.PMAnalog || this.viewModel.Source is Powermeter.PM400)
                {
                    if ((this.viewModel.Source as Powermeter.PMDevice).Sensor?.GetType() == typeof(Powermeter.FourQuadrantAdapter)
                        || (this.viewModel.Source as Powermeter.PMDevice).Sensor?.GetType() == typeof(Powermeter.FourQAdapterPM102))
                    {
                        this.posXUnit.Content = "";
                        this.posYUnit.Content = "";
                    }
                    else
                    {
                        this.posXUnit.Content = "mm";
                        this.posYUnit.Content = "mm";
                    }
                }
            }

            // Only Label and TextBlock children directly inside each card Grid get the culture;
            // deeper elements keep their own Language.
            foreach (UIElement grid in SecondGrid.Children)
            {
                if (grid is Grid)
                {
                    foreach (UIElement control in (grid as Grid).Children)
                    {
                        if (control is Label)
                            (control as Label).Language = System.Windows.Markup.XmlLanguage.GetLanguage(LocalizeDictionary.Instance.Culture.Name);
                        else if (control is TextBlock)
                            (control as TextBlock).Language = System.Windows.Markup.XmlLanguage.GetLanguage(LocalizeDictionary.Instance.Culture.Name);
                    }
                }
            }
        }

        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SetLanguageForLabelsAndTextBlocks();
        }
        private void GridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change of the root grid re-runs the card layout.
            this.Reorder();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Updates the grid children font size.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="titleSize">Size of the title.</param>
        /// <param name="valueSize">Size of the value.</param>
        /// <param name="unitSize">Size of the unit.</param>
        private void UpdateGridChildrenFontSize(UniformGrid grid, double width, double height, double titleSize, double valueSize, double unitSize)
        {
            // Every card Grid must have at least two children, with a TextBlock first, or the cast
            // or indexer here fails.
            foreach (var gridChild in grid.Children)
            {
                if (gridChild is Grid)
                {
                    Grid childGrid = gridChild as Grid;
                    childGrid.Width = width;
                    childGrid.Height = height;

                    (childGrid.Children[0] as TextBlock).FontSize = titleSize;
                    // StartCard differs from the others: its second line is sized as a title and
                    // its third as the value.
                    if (childGrid.Equals(StartCard))
                    {
                        (childGrid.Children[1] as TextBlock).FontSize = titleSize;
                        (childGrid.Children[2] as TextBlock).FontSize = valueSize;
                    }
                    else
                    {
                        if (childGrid.Children[1] is TextBlock)
                            (childGrid.Children[1] as TextBlock).FontSize = valueSize;
                        else if (childGrid.Children[1] is Label)
                            (childGrid.Children[1] as Label).FontSize = valueSize;

                        // SamplesCard and Ratio have only a title and a value, so they get no unit
                        // size.
                        if (childGrid.Children.Count > 2)
                        {
                            if (childGrid.Children[2] is TextBlock)
                                (childGrid.Children[2] as TextBlock).FontSize = unitSize;
                            else if (childGrid.Children[2] is Label)
                                (childGrid.Children[2] as Label).FontSize = unitSize;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the grid children font size.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="titleSize">Size of the title.</param>
        /// <param name="valueSize">Size of the value.</param>
        /// <param name="unitSize">Size of the unit.</param>
        private void UpdateGridChildrenFontSize(StackPanel grid, double width, double height, double titleSize, double valueSize, double unitSize)
        {
            foreach (var gridChild in grid.Children)
            {
                if (gridChild is Grid)
                {
                    Grid childGrid = gridChild as Grid;
                    childGrid.Width = width;
                    childGrid.Height = height;

                    (childGrid.Children[0] as TextBlock).FontSize = titleSize;
                    // Same layout rules as the UniformGrid overload; keep both in step when a card
                    // changes.
                    if (childGrid.Equals(StartCard))
                    {
                        (childGrid.Children[1] as TextBlock).FontSize = titleSize;
                        (childGrid.Children[2] as TextBlock).FontSize = valueSize;
                    }
                    else
                    {
                        if (childGrid.Children[1] is TextBlock)
                            (childGrid.Children[1] as TextBlock).FontSize = valueSize;
                        else if (childGrid.Children[1] is Label)
                            (childGrid.Children[1] as Label).FontSize = valueSize;

                        if (childGrid.Children.Count > 2)
                        {
                            if (childGrid.Children[2] is TextBlock)
                                (childGrid.Children[2] as TextBlock).FontSize = unitSize;
                            else if (childGrid.Children[2] is Label)
                                (childGrid.Children[2] as Label).FontSize = unitSize;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the ratiogrid last.
        /// </summary>
        private void PlaceRatiogridLast()
        {
            // With the XAML order, index 5 holds Ratio only after PlaceRatioGridFourth has moved
            // it there; otherwise the name check makes this a no-op.
            Grid ratio = SecondGrid.Children[5] as Grid;
            if (ratio.Name.Equals("Ratio"))
            {
                SecondGrid.Children.RemoveAt(5);
                // Add puts Ratio back at index 9, its XAML position, so PlaceRatioGridFourth can
                // find it again.
                SecondGrid.Children.Add(ratio);
            }
        }

        /// <summary>
        /// Places the ratio grid fourth.
        /// </summary>
        private void PlaceRatioGridFourth()
        {
            // Index 9 is the last of the ten cards; this only moves Ratio while it is still in its
            // XAML slot, so repeated calls do nothing.
            Grid ratio = SecondGrid.Children[9] as Grid;
            if (ratio.Name.Equals("Ratio"))
            {
                SecondGrid.Children.RemoveAt(9);
                // Inserting at 5 puts Ratio right after SamplesCard and ahead of MinCard.
                SecondGrid.Children.Insert(5, ratio);
            }
        }

        /// <summary>
        /// Displays the cards in a uniform grid of 3 or 4 columns, or in two rows when the window
        /// is short and wide. The position cards are shown together with the 2D histogram.
        /// </summary>
        private void Reorder()
        {
            // Nothing is laid out until the application, the cards and a source are present.
            if (Application.Current != null && SecondGrid != null && this.viewModel.Source != null)
            {
                double cardWidth = 292;
                double cardHeight = 90;
                double cardTitleSize = 25;
                double statisticsSize = 36;
                double statisticsUnitSize = 24;
                double statisticsUnitSizeNotViewbox = 22;

                PosXCard.Visibility = histo2D.Visibility;
                PosYCard.Visibility = histo2D.Visibility;

                var height = Application.Current.MainWindow.ActualHeight;
                var width = Application.Current.MainWindow.ActualWidth;

                // Same switch to the two-row layout as the wavelength-meter statistics: on a
                // 1920x1080 screen height < 702 and width > 1440, or width > 2400.
                if ((height < SystemParameters.PrimaryScreenHeight * 0.65 && width > SystemParameters.PrimaryScreenWidth * 0.75) || width > SystemParameters.PrimaryScreenWidth * 1.25)
                {
                    // All panels are cleared before any Add, because a card can have only one
                    // logical parent.
                    if (SecondGrid.Children.Count > 0 || notViewBox2.Children.Count == 0)
                    {
                        SecondGrid.Children.Clear();
                        notViewBox1.Children.Clear();
                        notViewBox2.Children.Clear();
                        notViewBox1.Children.Add(ValueReadCard);
                        notViewBox1.Children.Add(PosXCard);
                        notViewBox1.Children.Add(PosYCard);
                        notViewBox1.Children.Add(StartCard);
                        notViewBox1.Children.Add(SamplesCard);
                        notViewBox1.Children.Add(Ratio);
                        notViewBox2.Children.Add(MinCard);
                        notViewBox2.Children.Add(MaxCard);
                        notViewBox2.Children.Add(MeanCard);
                        notViewBox2.Children.Add(StdDevCard);
                    }

                    if (width <= SystemParameters.PrimaryScreenWidth * 0.7)
                    {
                        cardWidth = 182;
                        cardHeight = 80;
                        cardTitleSize = 16;
                        statisticsSize = statisticsUnitSize;
                        statisticsUnitSizeNotViewbox = 14;
                    }

                    UpdateGridChildrenFontSize(notViewBox1, cardWidth, cardHeight, cardTitleSize, statisticsSize, statisticsUnitSizeNotViewbox);
                    UpdateGridChildrenFontSize(notViewBox2, cardWidth, cardHeight, cardTitleSize, statisticsSize, statisticsUnitSizeNotViewbox);
                }
                else
                {
                    // The cards go back in their XAML order, so Ratio is at index 9 again.
                    if (notViewBox1.Children.Count > 0)
                    {
                        SecondGrid.Children.Clear();
                        notViewBox1.Children.Clear();
                        notViewBox2.Children.Clear();
                        SecondGrid.Children.Add(ValueReadCard);
                        SecondGrid.Children.Add(PosXCard);
                        SecondGrid.Children.Add(PosYCard);
                        SecondGrid.Children.Add(StartCard);
                        SecondGrid.Children.Add(SamplesCard);
                        SecondGrid.Children.Add(MinCard);
                        SecondGrid.Children.Add(MaxCard);
                        SecondGrid.Children.Add(MeanCard);
                        SecondGrid.Children.Add(StdDevCard);
                        SecondGrid.Children.Add(Ratio);
                    }

                    UpdateGridChildrenFontSize(SecondGrid, cardWidth, cardHeight, cardTitleSize, statisticsSize, statisticsUnitSizeNotViewbox);
                    // A chart 800 or more wide gives 4 columns with Ratio after Samples; anything
                    // narrower gives 3 columns with Ratio last.
                    if (ChartPanel.ActualWidth >= 800)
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
        #endregion

        /// <summary>
        /// Handles the IsVisibleChanged event of the 2D histogram.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Specifies properties that are defined before and after a change is made to the value of this DependencyProperty.</param>
        private void Histo2D_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing or hiding the 2D map changes the available space, so the cards are laid out
            // again.
            this.Reorder();
        }

        /// <summary>
        /// Callback method for the MouseLeftButtonDown event of the Chart.
        /// </summary>
        /// <param name="sender">Sender of the method.</param>
        /// <param name="e">Event information to send to registered event handlers.</param>
        private void ChartMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            //collapse the popup if visible.
            if (this.PopupView.Visibility == Visibility.Visible)
            {
                this.PopupView.Visibility = Visibility.Collapsed;
                // A click on the chart also closes the popup, with the same view model call as
                // when the view is hidden.
                this.viewModel?.ComputeIntervalUpdate(false);
            }
        }

        /// <summary>
        /// Callback for the popup close button. Closes the popup.
        /// </summary>
        /// <param name="sender">Sender of the button.</param>
        /// <param name="e">Argument for the GUI element if it's routed.</param>
        private void ClosePopUp(object sender, RoutedEventArgs e)
        {
            this.PopupView.Visibility = Visibility.Collapsed;
        }

        #region EventHandlers

        /// <summary>
        /// Event to handle the Save Data button click: writes the histogram, with the position
        /// histograms while a four-quadrant sensor shows positions.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void SaveHistogramData(object sender, RoutedEventArgs e)
        {
            if (this.viewModel.Source == null)
                return;
            // The live histogram is paused while saving and resumed afterwards, also after an error.
            var pause = false;
            try
            {
                if ((this.viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope) && this.viewModel.Playing)
                {
                    this.viewModel.Playing = false;
                    pause = true;
                }

                Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();

                saveDialog.Filter = "Histogram files (*.csv)|*.csv";
                saveDialog.FileName = "sample";
                var targetFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                   "\\" + "Thorlabs" + "\\" + "Optical Parameter Monitor";

                // A remembered folder is used only if it still exists.
                if (!String.IsNullOrEmpty(this.viewModel.SelectedDirectoryPath))
                {
                    if (System.IO.Directory.Exists(this.viewModel.SelectedDirectoryPath))
                    {
                        targetFolder = this.viewModel.SelectedDirectoryPath;
                    }
                }

                if (!System.IO.Directory.Exists(targetFolder))
                    System.IO.Directory.CreateDirectory(targetFolder);

                this.viewModel.SelectedDirectoryPath = targetFolder;

                saveDialog.InitialDirectory = targetFolder;

                if (saveDialog.ShowDialog() == true)
                {
                    targetFolder = System.IO.Path.GetDirectoryName(saveDialog.FileName);
                    this.viewModel.SelectedDirectoryPath = targetFolder;
                    if (!this.viewModel.HideCSVsettings)
                    {
                        if (!this.viewModel.LoggingStarted)
                        {
                            SelectCSVFormat();
                        }
                    }

                    if (this.viewModel.IsPositionDataDisplayed)
                    {
                        CSVCreator.Save4QHistogram(saveDialog.FileName, this.viewModel, this.logger);
                    }
                    else
                    {
                        CSVCreator.SaveHistogram(saveDialog.FileName, this.viewModel, this.logger);
                    }
                }
            }
            catch (System.IO.PathTooLongException)
            {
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

            if (pause)
                this.viewModel.Playing = true;
        }
        /// <summary>
        /// Callback when the value of numeric editor changes. Will keep it with the bounds.
        /// </summary>
        /// <param name="sender">Sender of the control.</param>
        /// <param name="e">Argument of the method.</param>
        private void NumericEditorValueChanged(object sender, EventArgs e)
        {
            try
            {
                var editor = sender as Infragistics.Controls.Editors.XamNumericInput;
                if (editor != null)
                {
                    double tempDouble = 0;
                    int tempInt = 0;
                    // A null or empty value is left untouched; the editor keeps it as entered.
                    if (editor.Value != null && !String.IsNullOrEmpty(editor.Value.ToString()))
                    {
                        bool IsDouble = double.TryParse(editor.Value.ToString(), out tempDouble);
                        if (IsDouble)
                        {
                            // Bounds come from the editor's ValueConstraint, read back through
                            // their string form so both double and int constraints can be
                            // compared.
                            double maxVal = double.Parse(editor.ValueConstraint.MaxInclusive.ToString());
                            double minVal = double.Parse(editor.ValueConstraint.MinInclusive.ToString());
                            // Example: with MaxInclusive 100, an entry of 250 becomes 100; with
                            // MinInclusive 1, an entry of 0 becomes 1.
                            if (tempDouble > maxVal)
                            {
                                // Writing the bound back raises ValueChanged again; that second
                                // pass is within range and changes nothing.
                                editor.Value = editor.ValueConstraint.MaxInclusive;
                            }
                            else if (tempDouble < minVal)
                            {
                                editor.Value = editor.ValueConstraint.MinInclusive;
                            }
                        }
                        else
                        {
                            bool IsInt = int.TryParse(editor.Value.ToString(), out tempInt);
                            if (IsInt)
                            {
                                int maxVal = int.Parse(editor.ValueConstraint.MaxInclusive.ToString());
                                int minVal = int.Parse(editor.ValueConstraint.MinInclusive.ToString());
                                if (tempInt > maxVal)
                                {
                                    editor.Value = editor.ValueConstraint.MaxInclusive;
                                }
                                else if (tempInt < minVal)
                                {
                                    editor.Value = editor.ValueConstraint.MinInclusive;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Avoid to crash the application
            }
        }
        #endregion EventHandlers
    }
}
