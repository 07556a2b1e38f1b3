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
