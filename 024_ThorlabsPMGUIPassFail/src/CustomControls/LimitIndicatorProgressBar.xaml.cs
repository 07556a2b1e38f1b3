/*
 * Exposes two limit strings, a bar value and a bar color string as dependency properties so they
 * can be bound, and on each resize moves the upper and lower limit lines and their labels to a
 * height scaled from the progress bar's Maximum.
 */
using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.PMGUI.PassFail.CustomControls
{
    /// <summary>
    /// Interaction logic for LimitIndicatorProgressBar.xaml
    /// </summary>
    public partial class LimitIndicatorProgressBar : UserControl
    {
        public string LimitMinString
        {
            get { return (string)GetValue(LimitMinStringProperty); }
            set { SetValue(LimitMinStringProperty, value); }
        }

        public string LimitMaxString
        {
            get { return (string)GetValue(LimitMaxStringProperty); }
            set { SetValue(LimitMaxStringProperty, value); }
        }
        /// <summary>
        /// Data bound to the value of the progress bar.  
        /// </summary>
        public double ProgressBarValue
        {
            get { return (double)GetValue(ProgressBarValueProperty); }
            set { SetValue(ProgressBarValueProperty, value); }
        }
        /// <summary>
        /// Data bound to the background color of the progress bar.  
        /// </summary>
        public string ProgressBarColor
        {
            get { return (string)GetValue(ProgressBarColorProperty); }
            set { SetValue(ProgressBarColorProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the two strings default to null and ProgressBarValue to
        /// 0.
        /// </summary>
        public static readonly DependencyProperty LimitMinStringProperty =
            DependencyProperty.Register("LimitMinString", typeof(string), typeof(LimitIndicatorProgressBar));

        public static readonly DependencyProperty LimitMaxStringProperty =
            DependencyProperty.Register("LimitMaxString", typeof(string), typeof(LimitIndicatorProgressBar));

        public static readonly DependencyProperty ProgressBarValueProperty =
            DependencyProperty.Register("ProgressBarValue", typeof(double), typeof(LimitIndicatorProgressBar));

        public static readonly DependencyProperty ProgressBarColorProperty =
            DependencyProperty.Register("ProgressBarColor", typeof(string), typeof(LimitIndicatorProgressBar));

        public LimitIndicatorProgressBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Treats values above 100 on LimitIndicator as headroom: the offset is that excess as a
        /// fraction of ActualHeight, e.g. height 200 and Maximum 120 give 200*20/100 = 40.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double margin = LimitIndicator.ActualHeight * (LimitIndicator.Maximum - 100) / 100;
            // In that example the max line sits 40 from the top, and its labels are lifted 15
            // more, to 25.
            LimitLineMax.Margin = new Thickness(44, margin, 0, 0);
            LabelMax.Margin = new Thickness(0, margin - 15, 12, 0);
            LabelMaxString.Margin = new Thickness(14, margin - 15, 0, 0);
            // The lower offset reuses the same Maximum-based value less 3, so 37 here, applied as
            // a bottom margin; its labels take 10 less, 27.
            margin = LimitIndicator.ActualHeight * (LimitIndicator.Maximum - 100) / 100 - 3;
            LimitLineMin.Margin = new Thickness(44, 0, 0, margin);
            LabelMin.Margin = new Thickness(0, 0, 12, margin - 10);
            LabelMinString.Margin = new Thickness(14, 0, 0, margin - 10);
        }
    }
}
