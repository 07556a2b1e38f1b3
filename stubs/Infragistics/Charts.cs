// Stand-in for the Infragistics.Controls.Charts namespace of the Infragistics WPF controls: XamDataChart
// with its axes, series and layers. A renderer: it keeps the chart state the project reads and sets
// (window rectangle, zoom bars, interaction settings, bindings of series and axes) and hosts the axes
// and series as its children, but draws no plot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// Marker drawn at each data point.
    /// </summary>
    public enum MarkerType
    {
        /// <summary>
        /// This enum has only None, while the Infragistics MarkerType also lists marker shapes such
        /// as circles and triangles, so XAML that names any of those will not load against this
        /// stub.
        /// </summary>
        None
    }

    /// <summary>
    /// Where axis labels stand.
    /// </summary>
    public enum AxisLabelsLocation
    {
        /// <summary>
        /// This enum has only OutsideBottom, while the Infragistics enum also has other positions,
        /// such as outside the top, left and right of the plot.
        /// </summary>
        OutsideBottom
    }

    /// <summary>
    /// Event data of SeriesCursorMouseMove: the data item under the cursor.
    /// </summary>
    public class ChartCursorEventArgs : EventArgs
    {
        public ChartCursorEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    /// <summary>
    /// Chart that shows the part WindowRect (in units of the whole plot, 0 to 1) of its series. Setting
    /// WindowRect keeps it inside the unit square and at least WindowRectMinWidth wide, moves the zoom
    /// bars to it and raises WindowRectChanged; moving a zoom bar's Range sets WindowRect.
    /// </summary>
    public class XamDataChart : Control
    {
        public static readonly DependencyProperty WindowRectProperty = DependencyProperty.Register(
            "WindowRect", typeof(Rect), typeof(XamDataChart),
            new PropertyMetadata(new Rect(0, 0, 1, 1), OnWindowRectChanged, CoerceWindowRect));

        public static readonly DependencyProperty WindowRectMinWidthProperty = DependencyProperty.Register(
            "WindowRectMinWidth", typeof(double), typeof(XamDataChart),
            new PropertyMetadata(0.0, (d, e) => d.CoerceValue(WindowRectProperty)));

        public static readonly DependencyProperty PreviewRectProperty = DependencyProperty.Register(
            "PreviewRect", typeof(Rect), typeof(XamDataChart), new PropertyMetadata(Rect.Empty));

        /// <summary>
        /// HorizontalZoomable, VerticalZoomable and DefaultInteraction are only stored. The stub
        /// handles no mouse input, so unlike the Infragistics chart, a drag on the plot never zooms
        /// or pans it, whatever these values are. The window changes only through WindowRect,
        /// ResetZoom or a zoom bar's Range.
        /// </summary>
        public static readonly DependencyProperty HorizontalZoomableProperty = DependencyProperty.Register(
            "HorizontalZoomable", typeof(bool), typeof(XamDataChart), new PropertyMetadata(false));

        public static readonly DependencyProperty VerticalZoomableProperty = DependencyProperty.Register(
            "VerticalZoomable", typeof(bool), typeof(XamDataChart), new PropertyMetadata(false));

        public static readonly DependencyProperty CrosshairVisibilityProperty = DependencyProperty.Register(
            "CrosshairVisibility", typeof(Visibility), typeof(XamDataChart), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty DefaultInteractionProperty = DependencyProperty.Register(
            "DefaultInteraction", typeof(InteractionState), typeof(XamDataChart), new PropertyMetadata(InteractionState.DragZoom));

        // Axes and series, hosted as logical and visual children so that they inherit the chart's
        // DataContext, resolve ElementName bindings and get the chart's size.
        private readonly List<UIElement> children = new List<UIElement>();

        private bool movingZoombars;

        public XamDataChart()
        {
            Axes = new ObservableCollection<Axis>();
            Series = new SeriesCollection();
            Axes.CollectionChanged += (s, e) => UpdateChildren();
            Series.CollectionChanged += (s, e) => UpdateChildren();

            HorizontalZoombar = new XamZoombar();
            VerticalZoombar = new XamZoombar();
            HorizontalZoombar.ZoomChanged += (s, e) =>
            {
                if (!movingZoombars)
                {
                    Rect r = WindowRect;
                    WindowRect = new Rect(e.NewRange.Minimum, r.Y, Math.Max(0.0, e.NewRange.Maximum - e.NewRange.Minimum), r.Height);
                }
            };
            VerticalZoombar.ZoomChanged += (s, e) =>
            {
                if (!movingZoombars)
                {
                    Rect r = WindowRect;
                    WindowRect = new Rect(r.X, e.NewRange.Minimum, r.Width, Math.Max(0.0, e.NewRange.Maximum - e.NewRange.Minimum));
                }
            };
        }

        public event EventHandler<RectChangedEventArgs> WindowRectChanged;

        /// <summary>
        /// This event is declared but never raised in this stub, unlike Infragistics, where it
        /// fires as the mouse moves over a series. Handlers attached to it never run here.
        /// </summary>
        public event EventHandler<ChartCursorEventArgs> SeriesCursorMouseMove;

        public ObservableCollection<Axis> Axes { get; }

        public SeriesCollection Series { get; }

        public XamZoombar HorizontalZoombar { get; }

        public XamZoombar VerticalZoombar { get; }

        public Rect WindowRect
        {
            get { return (Rect)GetValue(WindowRectProperty); }
            set { SetValue(WindowRectProperty, value); }
        }

        /// <summary>
        /// The window actually shown: WindowRect after it was kept inside the plot.
        /// </summary>
        public Rect ActualWindowRect
        {
            get { return WindowRect; }
        }

        public double WindowRectMinWidth
        {
            get { return (double)GetValue(WindowRectMinWidthProperty); }
            set { SetValue(WindowRectMinWidthProperty, value); }
        }

        public Rect PreviewRect
        {
            get { return (Rect)GetValue(PreviewRectProperty); }
            set { SetValue(PreviewRectProperty, value); }
        }

        public bool HorizontalZoomable
        {
            get { return (bool)GetValue(HorizontalZoomableProperty); }
            set { SetValue(HorizontalZoomableProperty, value); }
        }

        public bool VerticalZoomable
        {
            get { return (bool)GetValue(VerticalZoomableProperty); }
            set { SetValue(VerticalZoomableProperty, value); }
        }

        public Visibility CrosshairVisibility
        {
            get { return (Visibility)GetValue(CrosshairVisibilityProperty); }
            set { SetValue(CrosshairVisibilityProperty, value); }
        }

        public InteractionState DefaultInteraction
        {
            get { return (InteractionState)GetValue(DefaultInteractionProperty); }
            set { SetValue(DefaultInteractionProperty, value); }
        }

        /// <summary>
        /// Shows the whole plot again.
        /// </summary>
        public void ResetZoom()
        {
            WindowRect = new Rect(0, 0, 1, 1);
        }

        protected override int VisualChildrenCount
        {
            get { return children.Count; }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return children.GetEnumerator(); }
        }

        protected override Visual GetVisualChild(int index)
        {
            return children[index];
        }

        protected override Size MeasureOverride(Size constraint)
        {
            foreach (UIElement child in children)
            {
                child.Measure(constraint);
            }

            return new Size();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            foreach (UIElement child in children)
            {
                child.Arrange(new Rect(arrangeBounds));
            }

            return arrangeBounds;
        }

        /// <summary>
        /// Fills the plot area so the chart receives the mouse events the views handle.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
        }

        private void UpdateChildren()
        {
            List<UIElement> wanted = Axes.Cast<UIElement>().Concat(Series).ToList();

            foreach (UIElement child in children.Where(c => !wanted.Contains(c)).ToList())
            {
                children.Remove(child);
                RemoveVisualChild(child);
                RemoveLogicalChild(child);
            }

            foreach (UIElement child in wanted.Where(c => !children.Contains(c)))
            {
                children.Add(child);
                AddLogicalChild(child);
                AddVisualChild(child);
            }

            InvalidateMeasure();
        }

        private static object CoerceWindowRect(DependencyObject d, object value)
        {
            XamDataChart chart = (XamDataChart)d;
            Rect r = (Rect)value;

            if (r.IsEmpty || double.IsNaN(r.X) || double.IsNaN(r.Y) || double.IsNaN(r.Width) || double.IsNaN(r.Height))
            {
                return DependencyProperty.UnsetValue;
            }

            // A window narrower than the minimum grows about its centre; then it is moved inside 0..1.
            double width = Math.Min(1.0, Math.Max(r.Width, chart.WindowRectMinWidth));
            double height = Math.Min(1.0, r.Height);
            double x = Math.Max(0.0, Math.Min(r.X + (r.Width - width) / 2.0, 1.0 - width));
            double y = Math.Max(0.0, Math.Min(r.Y, 1.0 - height));

            return new Rect(x, y, width, height);
        }

        private static void OnWindowRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamDataChart chart = (XamDataChart)d;
            Rect newRect = (Rect)e.NewValue;

            chart.movingZoombars = true;
            chart.HorizontalZoombar.Range.Minimum = newRect.Left;
            chart.HorizontalZoombar.Range.Maximum = newRect.Right;
            chart.VerticalZoombar.Range.Minimum = newRect.Top;
            chart.VerticalZoombar.Range.Maximum = newRect.Bottom;
            chart.movingZoombars = false;

            chart.WindowRectChanged?.Invoke(chart, new RectChangedEventArgs((Rect)e.OldValue, newRect));
        }
    }

    /// <summary>
    /// Label appearance of an axis.
    /// </summary>
    public class AxisLabelSettings
    {
        public Thickness Margin { get; set; }

        public Brush Foreground { get; set; }

        public bool IsHitTestVisible { get; set; }

        public double Extent { get; set; }

        public AxisLabelsLocation Location { get; set; }

        public Visibility Visibility { get; set; }
    }

    /// <summary>
    /// Title appearance of an axis.
    /// </summary>
    public class TitleSettings : AxisLabelSettings
    {
        public double Angle { get; set; }
    }

    /// <summary>
    /// Base of the chart axes.
    /// </summary>
    public abstract class Axis : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(object), typeof(Axis), new PropertyMetadata(null));

        protected Axis()
        {
            LabelSettings = new AxisLabelSettings();
        }

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public TitleSettings TitleSettings { get; set; }

        public AxisLabelSettings LabelSettings { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public Brush TickStroke { get; set; }

        public double TickStrokeThickness { get; set; }

        public Brush MajorStroke { get; set; }
    }

    /// <summary>
    /// Base of the axes that place the items of ItemsSource one after another.
    /// </summary>
    public abstract class CategoryAxisBase : Axis
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(CategoryAxisBase), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
    }

    public class CategoryXAxis : CategoryAxisBase
    {
    }

    public class CategoryDateTimeXAxis : CategoryAxisBase
    {
        public string DateTimeMemberPath { get; set; }
    }

    public class NumericXAxis : Axis
    {
        public double MinimumValue { get; set; }

        public double MaximumValue { get; set; }
    }

    public class NumericYAxis : Axis
    {
        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register(
            "MinimumValue", typeof(double), typeof(NumericYAxis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register(
            "MaximumValue", typeof(double), typeof(NumericYAxis), new PropertyMetadata(double.NaN));

        public double MinimumValue
        {
            get { return (double)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        public double MaximumValue
        {
            get { return (double)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }
    }

    /// <summary>
    /// Base of the chart series and layers.
    /// </summary>
    public abstract class Series : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(Series), new PropertyMetadata(null));

        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            "Brush", typeof(Brush), typeof(Series), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public double Thickness { get; set; }

        public double Resolution { get; set; }

        public MarkerType MarkerType { get; set; }

        public bool ShowDefaultTooltip { get; set; }
    }

    /// <summary>
    /// The series of a chart.
    /// </summary>
    public class SeriesCollection : ObservableCollection<Series>
    {
    }

    /// <summary>
    /// Base of the series that plot ValueMemberPath of each item over a category X axis.
    /// </summary>
    public abstract class HorizontalAnchoredCategorySeries : Series
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
            "XAxis", typeof(CategoryAxisBase), typeof(HorizontalAnchoredCategorySeries), new PropertyMetadata(null));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(
            "YAxis", typeof(NumericYAxis), typeof(HorizontalAnchoredCategorySeries), new PropertyMetadata(null));

        public CategoryAxisBase XAxis
        {
            get { return (CategoryAxisBase)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public NumericYAxis YAxis
        {
            get { return (NumericYAxis)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        public string ValueMemberPath { get; set; }
    }

    /// <summary>
    /// This class has an empty body, so it draws nothing. An Infragistics LineSeries draws its
    /// items' ValueMemberPath values as a line against its axes.
    /// </summary>
    public class LineSeries : HorizontalAnchoredCategorySeries
    {
    }

    /// <summary>
    /// Series that plots YMemberPath over XMemberPath of each item, joined by lines.
    /// </summary>
    public class ScatterLineSeries : Series
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
            "XAxis", typeof(NumericXAxis), typeof(ScatterLineSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(
            "YAxis", typeof(NumericYAxis), typeof(ScatterLineSeries), new PropertyMetadata(null));

        public NumericXAxis XAxis
        {
            get { return (NumericXAxis)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public NumericYAxis YAxis
        {
            get { return (NumericYAxis)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        public string XMemberPath { get; set; }

        public string YMemberPath { get; set; }
    }

    /// <summary>
    /// This class has an empty body, so it draws no crosshair lines, whatever the chart's
    /// CrosshairVisibility is set to.
    /// </summary>
    public class CrosshairLayer : Series
    {
    }

    /// <summary>
    /// This class has an empty body, so no tooltips appear for the item under the mouse, unlike the
    /// Infragistics layer.
    /// </summary>
    public class ItemToolTipLayer : Series
    {
    }
}
