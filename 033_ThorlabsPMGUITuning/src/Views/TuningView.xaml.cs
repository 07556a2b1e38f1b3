/*
 * Drives a WPF tuning tab that shows a radial gauge, a position chart and value cards for the view
 * model's selected item. The constructor makes the TuningViewManager the DataContext and
 * subscribes to its device-update, device-changed and resolution events and to culture changes. It
 * also binds two min/max ranges on the gauge. Visibility changes start or stop the view model's
 * timer depending on whether the parent TabControl has this tab selected. ReorderItems is the
 * shared layout routine: device, visibility, delta-mode and trigger events call it with force set,
 * and grid resizing calls it without force. It sizes fonts, margins and the gauge from the main
 * window and primary screen dimensions, while DeviceUpdate redraws the position trace on each
 * update.
 */
using Prism.Events;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.Tuning.ViewModels;
using Color = System.Windows.Media.Color;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using ColorConverter = System.Windows.Media.ColorConverter;
using Infragistics;
using Infragistics.Controls.Gauges;
using static Thorlabs.PMGUI.Tuning.ViewModels.TuningViewManager;
using Thorlabs.PMGUI.Contracts;
using System.Windows.Controls.Primitives;
using WPFLocalizeExtension.Engine;
using Powermeter;

namespace Thorlabs.PMGUI.Tuning.Views
{
    /// <summary>
    ///     Interaction logic for TuningView.xaml
    /// </summary>
    public partial class TuningView : UserControl
    {
        /// <summary>
        /// Tab position inside the parent TabControl at which this view counts as selected;
        /// TuningView_IsVisibleChanged compares SelectedIndex against it to decide whether to start
        /// or stop the view model timer.
        /// </summary>
        private const int TAB_INDEX = 1;

        #region Properties

        /// <summary>
        /// Holds the localized tab title; it is set from titleString in the constructor and
        /// refreshed whenever the localization dictionary raises PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(TuningView));
        /// <summary>
        /// Registered without metadata, so its default value is false.
        /// </summary>
        public static readonly DependencyProperty IsUserSelectedProperty = DependencyProperty.Register("IsUserSelected", typeof(bool), typeof(TuningView));

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public bool IsUserSelected
        {
            get
            {
                return (bool)GetValue(IsUserSelectedProperty);
            }
            set
            {
                SetValue(IsUserSelectedProperty, value);
            }
        }

        #endregion Properties

        /// <summary>
        /// Same instance as DataContext; it is the Source of the gauge range bindings and the
        /// sender of the events handled below.
        /// </summary>
        private TuningViewManager viewModel;
        /// <summary>
        /// Lookup key passed to LocalizationProvider; the displayed Title is its localized value,
        /// not this literal.
        /// </summary>
        private string titleString = "Tuning";

        #region Constructors

        /// <summary>
        ///     default constructors
        /// </summary>
        public TuningView(TuningViewManager viewModel, IEventAggregator eventAggregator)
        {
            // Must run first so that the named XAML elements such as radialGauge exist before
            // createMinMaxMarkers touches them.
            InitializeComponent();
            DataContext = viewModel;
            // Assigned before createMinMaxMarkers runs, because that method uses this field as the
            // binding Source; reversing the order would bind to a null source.
            this.viewModel = viewModel;
            this.viewModel.DeviceUpdate += ViewModelDeviceUpdate;
            this.viewModel.DeviceChanged += ViewModelDeviceChanged;
            this.viewModel.ResolutionChanged += ViewModelResolutionChanged;
            this.Title = LocalizationProvider.GetLocalizedValue(titleString);
            // Any property change on the shared localization dictionary, such as a culture switch,
            // re-reads the title through InstancePropertyChanged.
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;
            // Adds the min and max range markers to the gauge; this relies on the XAML already
            // defining a range at index 0.
            createMinMaxMarkers();
            this.IsVisibleChanged += TuningView_IsVisibleChanged;
        }

        /// <summary>
        /// Widens the first column of actualGridValue according to how many characters the
        /// Measurement string has. For example, "5" gets 1 star, "12" gets 1.1, "1.234" (5 chars)
        /// gets 1.5 and "12.345" (6 chars) gets 2. A null item or an empty string leaves the column
        /// unchanged.
        /// </summary>
        private void ViewModelResolutionChanged(object sender, EventArgs e)
        {
            if (viewModel.SelectedItem != null && !String.IsNullOrEmpty(viewModel.SelectedItem.Measurement))
            {
                // The ColumnDefinition at index 0 is replaced with a new object instead of having
                // its Width edited; each branch below picks the star factor.
                int valWidth = viewModel.SelectedItem.Measurement.Length;
                if (valWidth == 1)
                    actualGridValue.ColumnDefinitions[0] = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                else if (valWidth < 3)
                    actualGridValue.ColumnDefinitions[0] = new ColumnDefinition() { Width = new GridLength(1.1, GridUnitType.Star) };
                else if (valWidth < 6)
                    actualGridValue.ColumnDefinitions[0] = new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) };
                else
                    actualGridValue.ColumnDefinitions[0] = new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) };
            }
        }

        /// <summary>
        /// Tests the Visibility property and the parent type, not IsVisible. When the parent is a
        /// TabControl showing index 1, it marks the view selected and starts the timer; any other
        /// index stops it. ReorderItems(true) runs in every case, including when the parent is not
        /// a TabControl.
        /// </summary>
        private void TuningView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible && this.Parent != null && this.Parent is TabControl)
            {
                if ((this.Parent as TabControl).SelectedIndex == TAB_INDEX)
                {
                    viewModel.IsViewSelected = true;
                    viewModel.StartTimer();
                    // Gives the gauge a short transition right after the tab is shown; the
                    // background task below restores 500 after 1.5 seconds.
                    radialGauge.TransitionDuration = 20;
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(1500);
                        // The gauge is a UI element, so the restore is marshalled back through
                        // Common.FireAsyncActionOnUI instead of being set from the pool thread
                        // that slept.
                        Common.FireAsyncActionOnUI(() => { radialGauge.TransitionDuration = 500; }, DispatcherPriority.Normal);
                    });
                }
                else
                {
                    viewModel.IsViewSelected = false;
                    viewModel.StopTimer();
                }
            }
            ReorderItems(true);
        }

        /// <summary>
        /// Switches the position chart labels between unitless values and millimetre values.
        /// Sensors of type FourQuadrantAdapter or FourQAdapterPM102 get plain numbers and blank
        /// axis units; every other sensor gets "mm". The exact GetType comparison means subclasses
        /// of those adapters take the mm branch.
        /// </summary>
        private void ViewModelDeviceChanged(object sender, EventArgs e)
        {
            if (viewModel != null && viewModel.SelectedItem != null && viewModel.SelectedItem.Source != null && (viewModel.SelectedItem.Source as PMDevice).Sensor != null)
            {
                // Sensor is reached through an as-cast to PMDevice, repeated for each check.
                if (((viewModel.SelectedItem.Source as PMDevice).Sensor).GetType() == typeof(FourQuadrantAdapter) || ((viewModel.SelectedItem.Source as PMDevice).Sensor).GetType() == typeof(FourQAdapterPM102))
                {
                    this.PositionView.innertext1.Text = "0.8";
                    this.PositionView.innertext2.Text = "0.6";
                    this.PositionView.innertext3.Text = "0.4";
                    this.PositionView.innertext4.Text = "0.2";

                    this.PositionView.outtext1.Text = "1";
                    this.PositionView.outtext2.Text = "2";
                    this.PositionView.outtext3.Text = "3";
                    this.PositionView.outtext4.Text = "4";
                    this.PositionView.outtext5.Text = "5";
                    posXUnit.Content = "";
                    posYUnit.Content = "";
                }
                else
                {
                    this.PositionView.innertext1.Text = "0.8mm";
                    this.PositionView.innertext2.Text = "0.6mm";
                    this.PositionView.innertext3.Text = "0.4mm";
                    this.PositionView.innertext4.Text = "0.2mm";

                    this.PositionView.outtext1.Text = "1mm";
                    this.PositionView.outtext2.Text = "2mm";
                    this.PositionView.outtext3.Text = "3mm";
                    this.PositionView.outtext4.Text = "4mm";
                    this.PositionView.outtext5.Text = "5mm";
                    posXUnit.Content = "mm";
                    posYUnit.Content = "mm";
                }
                
            }
            // Runs even when the selected item or sensor is null, so the layout is refreshed on
            // every device change.
            ReorderItems(true);
        }

        /// <summary>
        /// Redraws the position chart from scratch on each update. If the trace is enabled, it
        /// draws a segment between each pair of consecutive Positions, using a distinct draw style
        /// for the first few segments. In every case it then marks the final tuple as the actual
        /// point. With no selected item nothing is cleared or drawn.
        /// </summary>
        private void ViewModelDeviceUpdate(object sender, EventArgs e)
        {
            if (viewModel.SelectedItem == null)
                return;

            // aktPos is the index of the current tuple; LastPosX/LastPosY hold the previous tuple,
            // so segment aktPos runs from tuple aktPos-1 to tuple aktPos.
            Int32 LastPosX = 0, LastPosY = 0, aktPos = 0;

            // Clears with the chart's current colour and the zoom toggle state, so earlier lines
            // never accumulate across updates.
            PositionView.Chart.Clear(PositionView.ActualColor, zoomInBtn.IsChecked.Value);

            int posX = 0, posY = 0;
            if (viewModel.SelectedItem.EnableTrace)
            {
                foreach (Tuple<int, int> tupl in viewModel.SelectedItem.Positions)
                {
                    posX = tupl.Item1;
                    posY = tupl.Item2;

                    // The first tuple only seeds the previous point; no segment ends at it.
                    if (aktPos == 0)
                    {
                        LastPosX = posX;
                        LastPosY = posY;
                    }
                    else
                    {
                        // Styles depend on the list length. With 8 or more tuples, segment 1 uses
                        // DrawLastLine, 2–3 use DrawBeforeLastLine, 4–5 use
                        // DrawBeforeBforeLastLine and the rest use DrawLine. With 6–7, segment 1
                        // uses DrawLastLine, 2–3 use DrawBeforeLastLine and the rest use DrawLine.
                        // With 4–5, segment 1 uses DrawLastLine, 2 uses DrawBeforeLastLine and the
                        // rest use DrawLine. With 3 or fewer tuples no branch matches and no
                        // segments are drawn.
                        if (viewModel.SelectedItem.Positions.Count > 7)
                        {
                            if (aktPos == 1)
                                PositionView.Chart.DrawLastLine(LastPosX, LastPosY, posX, posY);
                            else if (aktPos == 2 || aktPos == 3)
                                PositionView.Chart.DrawBeforeLastLine(LastPosX, LastPosY, posX, posY);
                            else if (aktPos == 4 || aktPos == 5)
                                PositionView.Chart.DrawBeforeBforeLastLine(LastPosX, LastPosY, posX, posY);
                            else
                                PositionView.Chart.DrawLine(LastPosX, LastPosY, posX, posY);
                        }
                        else if (viewModel.SelectedItem.Positions.Count > 5)
                        {
                            if (aktPos == 1)
                                PositionView.Chart.DrawLastLine(LastPosX, LastPosY, posX, posY);
                            else if (aktPos == 2 || aktPos == 3)
                                PositionView.Chart.DrawBeforeLastLine(LastPosX, LastPosY, posX, posY);
                            else
                                PositionView.Chart.DrawLine(LastPosX, LastPosY, posX, posY);
                        }
                        else if (viewModel.SelectedItem.Positions.Count > 3)
                        {
                            if (aktPos == 1)
                                PositionView.Chart.DrawLastLine(LastPosX, LastPosY, posX, posY);
                            else if (aktPos == 2)
                                PositionView.Chart.DrawBeforeLastLine(LastPosX, LastPosY, posX, posY);
                            else
                                PositionView.Chart.DrawLine(LastPosX, LastPosY, posX, posY);
                        }

                        // Updated even when no branch drew, so the next segment always starts at
                        // the immediately preceding tuple.
                        LastPosX = posX;
                        LastPosY = posY;
                    }

                    aktPos++;
                }
            }
            // Drawn regardless of EnableTrace, so the current position still shows with tracing
            // off; an empty list draws nothing.
            if (viewModel.SelectedItem.Positions.Count > 0)
            {
                posX = viewModel.SelectedItem.Positions[viewModel.SelectedItem.Positions.Count - 1].Item1;
                posY = viewModel.SelectedItem.Positions[viewModel.SelectedItem.Positions.Count - 1].Item2;
                PositionView.Chart.DrawActualPoint(posX, posY);
            }
        }

        /// <summary>
        /// Builds two gauge ranges bound to the view model. Range 0 spans from SelectedItem.Max to
        /// SecondMaxValueForGUI, and range 1 spans from SecondMinValueForGUI to SelectedItem.Min.
        /// Because the bindings use paths through SelectedItem, they follow a change of selected
        /// item without any code here.
        /// </summary>
        private void createMinMaxMarkers()
        {
            Binding barMaxBinding = new Binding("SelectedItem.Max");
            barMaxBinding.Source = viewModel;
            BindingOperations.SetBinding(radialGauge.Ranges[0], XamRadialGaugeRange.StartValueProperty, barMaxBinding);

            Binding barMaxBindingRed = new Binding("SelectedItem.SecondMaxValueForGUI");
            barMaxBindingRed.Source = viewModel;
            BindingOperations.SetBinding(radialGauge.Ranges[0], XamRadialGaugeRange.EndValueProperty, barMaxBindingRed);

            // The outer extent tapers from 0.57 at the start (Max) to 0.53 at the end, so the band
            // is a wedge thickest at the Max end.
            radialGauge.Ranges[0].InnerStartExtent = 0.53;
            radialGauge.Ranges[0].InnerEndExtent = 0.53;
            radialGauge.Ranges[0].OuterStartExtent = 0.57;
            radialGauge.Ranges[0].OuterEndExtent = 0.53;
            radialGauge.Ranges[0].Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0080FF"));


            // Creates index 1 for the lines below; calling this method a second time would append
            // yet another range.
            radialGauge.Ranges.Add(new XamRadialGaugeRange());

            Binding barMinBinding = new Binding("SelectedItem.SecondMinValueForGUI");
            barMinBinding.Source = viewModel;
            BindingOperations.SetBinding(radialGauge.Ranges[1], XamRadialGaugeRange.StartValueProperty, barMinBinding);

            Binding barMinBindingRed = new Binding("SelectedItem.Min");
            barMinBindingRed.Source = viewModel;
            BindingOperations.SetBinding(radialGauge.Ranges[1], XamRadialGaugeRange.EndValueProperty, barMinBindingRed);

            // Mirrors range 0: the outer extent grows from 0.53 to 0.57, so this wedge is thickest
            // at its end value, Min.
            radialGauge.Ranges[1].InnerStartExtent = 0.53;
            radialGauge.Ranges[1].InnerEndExtent = 0.53;
            radialGauge.Ranges[1].OuterStartExtent = 0.53;
            radialGauge.Ranges[1].OuterEndExtent = 0.57;
            radialGauge.Ranges[1].Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0080FF"));
        }


        /// <summary>
        /// Button handler; the null-conditional call makes it do nothing when there is no view
        /// model.
        /// </summary>
        private void ResetMinMax(object sender, RoutedEventArgs e)
        {
            viewModel?.ResetMinMaxValues();
        }

        /// <summary>
        /// True selects the light position colour scheme and false the dark one; the zoom handlers
        /// pass the item's ZoomIn flag.
        /// </summary>
        private void SwitchPosColor(bool zoom)
        {
            if (zoom)
            {
                PositionView.SwitchLightColor();
            }
            else
            {
                PositionView.SwitchDarkColor();
            }
        }

        #endregion Constructors

        /// <summary>
        /// Lays out the view in three passes from the main window size and the primary screen size:
        /// header fonts and margins, which container holds the value cards, and gauge sizing.
        /// Thickness is a struct, so each margin is copied to a local, edited and assigned back;
        /// editing the property's copy would change nothing. When force is false, the header pass
        /// runs only if the font size shows the mode has switched.
        /// </summary>
        private void ReorderItems(bool force = false)
        {

            if (Application.Current != null)
            {
                double windowH = Application.Current.MainWindow.ActualHeight;
                double windowW = Application.Current.MainWindow.ActualWidth;

                // The header threshold is 75% of the primary screen height, with a floor of 810. A
                // 1080 px screen gives 810, and a 1440 px screen gives 1080.
                double rangeH = SystemParameters.PrimaryScreenHeight * 0.75;
                if (rangeH < 810)
                    rangeH = 810;

                if (windowH < rangeH)
                {
                    // Compact header mode. The check against 46 skips the work when this mode is
                    // already applied, unless force is set.
                    if (MeasurementName.FontSize != 46 || force)
                    {
                        MeasurementName.FontSize = 46;
                        Thickness nameMargin = MeasurementName.Margin;
                        nameMargin.Top = -5;
                        MeasurementName.Margin = nameMargin;
                        Thickness wavelengthMargin = WavelengthBox.Margin;
                        wavelengthMargin.Top = 65;
                        WavelengthBox.Margin = wavelengthMargin;
                        WavelengthTitle.FontSize = 16;
                        WavelengthValue.FontSize = 16;
                        Thickness triggerMargin = TriggerValueBox.Margin;
                        triggerMargin.Top = 95;
                        TriggerValueBox.Margin = triggerMargin;
                        foreach (object child in TriggerValueBox.Children)
                        {
                            if (child is Label)
                                (child as Label).FontSize = 16;
                        }
                        Thickness referenceMargin = ReferenceBox.Margin;
                        Thickness referenceCheckMargin = ReferenceCheckBox.Margin;
                        // The reference box sits one row higher when the trigger box is collapsed
                        // (95/127 instead of 125/157), which is why trigger visibility changes
                        // force a relayout.
                        if (TriggerValueBox.Visibility == Visibility.Collapsed)
                        {
                            referenceMargin.Top = 95;
                            referenceCheckMargin.Top = 127;
                        }
                        else
                        {
                            referenceMargin.Top = 125;
                            referenceCheckMargin.Top = 157;
                        }
                        ReferenceBox.Margin = referenceMargin;
                        ReferenceCheckBox.Margin = referenceCheckMargin;
                    }
                }
                else if (MeasurementName.FontSize != 55 || force)
                {
                    MeasurementName.FontSize = 55;
                    Thickness nameMargin = MeasurementName.Margin;
                    nameMargin.Top = -5;
                    MeasurementName.Margin = nameMargin;
                    Thickness wavelengthMargin = WavelengthBox.Margin;
                    wavelengthMargin.Top = 100;
                    WavelengthBox.Margin = wavelengthMargin;
                    WavelengthTitle.FontSize = 20;
                    WavelengthValue.FontSize = 20;
                    Thickness triggerMargin = TriggerValueBox.Margin;
                    triggerMargin.Top = 135;
                    TriggerValueBox.Margin = triggerMargin;
                    foreach (object child in TriggerValueBox.Children)
                    {
                        if (child is Label)
                            (child as Label).FontSize = 20;
                    }
                    Thickness referenceMargin = ReferenceBox.Margin;
                    Thickness referenceCheckMargin = ReferenceCheckBox.Margin;
                    if (TriggerValueBox.Visibility == Visibility.Collapsed)
                    {
                        referenceMargin.Top = 135;
                        referenceCheckMargin.Top = 167;
                    }
                    else
                    {
                        referenceMargin.Top = 170;
                        referenceCheckMargin.Top = 202;
                    }
                    ReferenceBox.Margin = referenceMargin;
                    ReferenceCheckBox.Margin = referenceCheckMargin;
                }

                // The card-placement thresholds are 60% of screen height with a floor of 756, and
                // 55% of screen width with a cap of 1152. On a 1920×1080 screen these give 756 and
                // 1056, so a 1200×700 window moves the cards into notViewBox.
                rangeH = SystemParameters.PrimaryScreenHeight * 0.6;
                if (rangeH < 756)
                    rangeH = 756;
                double rangeW = SystemParameters.PrimaryScreenWidth * 0.55;
                if (rangeW > 1152)
                    rangeW = 1152;
                // Cards go to notViewBox when the window is both shorter than rangeH and wider
                // than rangeW, or wider than 1.25 times the screen width. Otherwise they go to
                // SecondGrid.
                if ((windowH < rangeH) && (windowW > rangeW) || windowW > SystemParameters.PrimaryScreenWidth * 1.25)
                {
                    // A move happens only when the other container still holds children, so the
                    // cards are moved once per switch. Both panels are cleared first because a WPF
                    // element can have only one parent, and adding it elsewhere while still
                    // attached would throw.
                    if (this.SecondGrid.Children.Count > 0)
                    {
                        this.SecondGrid.Children.Clear();
                        this.notViewBox.Children.Clear();
                        this.notViewBox.Children.Add(ValueReadCard);
                        this.notViewBox.Children.Add(PosXCard);
                        this.notViewBox.Children.Add(PosYCard);
                        Thickness m = ValueReadCard.Margin;
                        m.Left = 4;
                        m.Top = 0;
                        ValueReadCard.Margin = m;
                    }
                }
                else
                {
                    if (this.notViewBox.Children.Count > 0)
                    {
                        this.SecondGrid.Children.Clear();
                        this.notViewBox.Children.Clear();
                        this.SecondGrid.Children.Add(ValueReadCard);
                        this.SecondGrid.Children.Add(PosXCard);
                        this.SecondGrid.Children.Add(PosYCard);
                        Thickness m = ValueReadCard.Margin;
                        m.Left = 0;
                        m.Top = 5;
                        ValueReadCard.Margin = m;
                    }
                }

                Thickness m_radialGauge = radialGauge.Margin;
                Thickness m_value = value.Margin;
                Thickness m_valueUnit = valueUnit.Margin;
                // Windows under 720 px tall and over 1152 px wide get a wide-but-short gauge tier
                // keyed on width. Other windows fall to the else branch, which keys on both width
                // and height.
                if ((windowH < 720) && (windowW > 1152))
                {
                    if ((windowW > 1650) && (windowH < 720))
                    {
                        m_radialGauge.Top = -250;
                        radialGauge.Width = 2600;
                        radialGauge.Height = 1700;
                        radialGaugeNumbers.FontSize = 28;
                        value.FontSize = 26;
                        m_value.Top = 47;
                        valueUnit.FontSize = 16;
                        m_valueUnit.Top = 60;
                    }
                    else if ((windowW > 1450) && (windowH < 720))
                    {
                        m_radialGauge.Top = -250;
                        radialGauge.Width = 2600;
                        radialGauge.Height = 1700;
                        radialGaugeNumbers.FontSize = 26;
                        value.FontSize = 26;
                        m_value.Top = 47;
                        valueUnit.FontSize = 16;
                        m_valueUnit.Top = 60;
                    }
                    else if ((windowW > 1300) && (windowH < 720))
                    {
                        m_radialGauge.Top = -200;
                        radialGauge.Width = 2500;
                        radialGauge.Height = 1500;
                        radialGaugeNumbers.FontSize = 22;
                        value.FontSize = 24;
                        m_value.Top = 30;
                        valueUnit.FontSize = 16;
                        m_valueUnit.Top = 40;
                    }
                    else if ((windowW > 1200) && (windowH < 720))
                    {
                        m_radialGauge.Top = -150;
                        radialGauge.Width = 2400;
                        radialGauge.Height = 1500;
                        radialGaugeNumbers.FontSize = 22;
                        value.FontSize = 24;
                        m_value.Top = 30;
                        valueUnit.FontSize = 16;
                        m_valueUnit.Top = 40;
                    }
                    else if ((windowW > 1024) && (windowH < 720))
                    {
                        m_radialGauge.Top = -140;
                        radialGauge.Width = 2400;
                        radialGauge.Height = 1500;
                        radialGaugeNumbers.FontSize = 22;
                        value.FontSize = 24;
                        m_value.Top = 30;
                        valueUnit.FontSize = 16;
                        m_valueUnit.Top = 40;
                    }
                    else if ((windowW > 900) && (windowH < 720))
                    {
                        m_radialGauge.Top = -200;
                        radialGauge.Width = 2500;
                        radialGauge.Height = 1500;
                        radialGaugeNumbers.FontSize = 22;
                        value.FontSize = 24;
                        m_value.Top = 30;
                        valueUnit.FontSize = 16;
                        m_valueUnit.Top = 40;
                    }
                    else
                    {
                        m_radialGauge.Top = -200;
                        radialGauge.Width = 2500;
                        radialGauge.Height = 1500;
                        radialGaugeNumbers.FontSize = 22;
                        value.FontSize = 24;
                        m_value.Top = 30;
                        valueUnit.FontSize = 16;
                        m_valueUnit.Top = 40;
                    }
                }
                else
                {
                    value.FontSize = 32;
                    m_value.Top = 30;
                    valueUnit.FontSize = 22;
                    m_valueUnit.Top = 40;

                    if ((windowW > 1650) && (windowH > 1124))
                    {
                        m_radialGauge.Top = -340;
                        radialGauge.Width = 3500;
                        radialGauge.Height = 2400;
                        radialGaugeNumbers.FontSize = 48;
                    }
                    else if ((windowW > 1450) && (windowH > 900))
                    {
                        m_radialGauge.Top = -280;
                        radialGauge.Width = 3200;
                        radialGauge.Height = 2100;
                        radialGaugeNumbers.FontSize = 42;
                    }
                    else if ((windowW > 1300) && (windowH > 900))
                    {
                        m_radialGauge.Top = -160;
                        radialGauge.Width = 2900;
                        radialGauge.Height = 1800;
                        radialGaugeNumbers.FontSize = 36;
                    }
                    else if ((windowW > 1200) && (windowH > 900))
                    {
                        m_radialGauge.Top = -160;
                        radialGauge.Width = 2600;
                        radialGauge.Height = 1580;
                        radialGaugeNumbers.FontSize = 32;
                    }
                    else if ((windowW > 1024) && (windowH > 720))
                    {
                        m_radialGauge.Top = -60;
                        radialGauge.Width = 2250;
                        radialGauge.Height = 1250;
                        radialGaugeNumbers.FontSize = 28;
                    }
                    else if ((windowW > 900) && (windowH > 680))
                    {
                        m_radialGauge.Top = -25;
                        radialGauge.Width = 1950;
                        radialGauge.Height = 1050;
                        radialGaugeNumbers.FontSize = 24;
                    }
                    else if ((windowW > 860) && (windowH > 650))
                    {
                        m_radialGauge.Top = 0;
                        radialGauge.Width = 1600;
                        radialGauge.Height = 1000;
                        radialGaugeNumbers.FontSize = 20;
                    }
                    else
                    {
                        m_radialGauge.Top = 40;
                        radialGauge.Width = 1300;
                        radialGauge.Height = 800;
                        radialGaugeNumbers.FontSize = 18;
                    }
                }
                // The locals were edited as struct copies, so they only take effect once assigned
                // back here.
                radialGauge.Margin = m_radialGauge;
                value.Margin = m_value;
                valueUnit.Margin = m_valueUnit;

                // The four axis crosses shrink from 80 to 60 when the window is narrower than 1024
                // or shorter than 720.
                double cross = 80;
                if (windowW < 1024 || (windowH < 720))
                {
                    cross = 60;
                }
                XYCoords.Height = cross;
                XYCoords.Width = cross;
                XYCoords90.Height = cross;
                XYCoords90.Width = cross;
                XYCoords180.Height = cross;
                XYCoords180.Width = cross;
                XYCoordsMinus90.Height = cross;
                XYCoordsMinus90.Width = cross;

                {
                    // The numbers overlay and the base layer copy the gauge's margin and size so
                    // the three stacked layers stay aligned.
                    radialGaugeNumbers.Margin = radialGauge.Margin;
                    radialGaugeNumbers.Width = radialGauge.Width;
                    radialGaugeNumbers.Height = radialGauge.Height;

                    radialGaugeBase.Margin = radialGauge.Margin;
                    radialGaugeBase.Width = radialGauge.Width;
                    radialGaugeBase.Height = radialGauge.Height;
                }

            }
        }

        /// <summary>
        /// Size-change handler; it sets EnableView to false and relayouts without force, so the
        /// header pass reruns only on a mode switch while card and gauge passes always run.
        /// </summary>
        private void GridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.viewModel.EnableView = false;
            ReorderItems(false);
        }

        /// <summary>
        /// The zoom state is read from SelectedItem.ZoomIn, not from the button, and is passed both
        /// to the view model and to the chart colour switch.
        /// </summary>
        private void ZoomInBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (viewModel != null && viewModel.SelectedItem != null)
            {
                viewModel.ZoomView(viewModel.SelectedItem.ZoomIn);
                SwitchPosColor(viewModel.SelectedItem.ZoomIn);
            }
        }

        /// <summary>
        /// Identical to the Checked handler, so both toggle directions apply whatever ZoomIn
        /// currently holds.
        /// </summary>
        private void ZoomInBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (viewModel != null && viewModel.SelectedItem != null)
            {
                viewModel.ZoomView(viewModel.SelectedItem.ZoomIn);
                SwitchPosColor(viewModel.SelectedItem.ZoomIn);
            }
        }

        /// <summary>
        /// Reacts to every property change on the dictionary, not just the culture, by re-reading
        /// the localized title.
        /// </summary>
        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Title = LocalizationProvider.GetLocalizedValue(titleString);
        }

        /// <summary>
        /// Forced so the header margins are recomputed even though the font size has not changed.
        /// </summary>
        private void DeltaMode_Checked(object sender, RoutedEventArgs e)
        {
            ReorderItems(true);
        }

        private void DeltaMode_Unchecked(object sender, RoutedEventArgs e)
        {
            ReorderItems(true);
        }

        /// <summary>
        /// Forced because the reference box offsets depend on whether TriggerValueBox is collapsed.
        /// </summary>
        private void TriggerValueBoxIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ReorderItems(true);
        }

        /// <summary>
        /// Stops recording only when the selected item's source is a RecordData; for any other
        /// source the button does nothing.
        /// </summary>
        private void AbortRecording(object sender, RoutedEventArgs e)
        {
            if(viewModel != null && viewModel.SelectedItem != null && viewModel.SelectedItem.Source != null && viewModel.SelectedItem.Source is RecordData)
            {
                (viewModel.SelectedItem.Source as RecordData).StopRecording();
            }
        }

        /// <summary>
        /// Forces a redraw and an immediate layout pass of the gauge whenever its visibility
        /// toggles.
        /// </summary>
        private void RadialGaugeIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ( radialGauge != null)
            {
                radialGauge.InvalidateVisual();
                radialGauge.UpdateLayout();
            }
        }
    }
}
