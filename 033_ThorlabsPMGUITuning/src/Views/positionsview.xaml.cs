/*
 * Code-behind for a WPF user control that switches between a dark and a light display mode. Each
 * switch method sets the public ActualColor string to that mode's hex color. It then flips the
 * visibility of two fixed sets of named XAML elements: the outer set has five circles and four
 * labels, and the inner set has four circles and four labels. The two methods are exact mirrors,
 * so calling either one fully sets both sets, whatever the earlier state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.PMGUI.Tuning.Views
{
    /// <summary>
    /// Interaction logic for PositionsView.xaml
    /// </summary>
    public partial class PositionsView : UserControl
    {
        /// <summary>
        /// Holds the hex color string of the current mode; the setter only stores the value and
        /// raises no change event.
        /// </summary>
        public string ActualColor { get; set; }
        private string darkColor;
        private string lightColor;

        public PositionsView()
        {
            // InitializeComponent must run first, because it creates the named elements that the
            // switch methods touch.
            InitializeComponent();
            darkColor = "#2B2B2B";
            lightColor = "#003966";
            // The control starts in dark mode, but only ActualColor is set here; the element
            // visibilities stay as the XAML declares them until a switch method runs.
            ActualColor = darkColor;
        }

        public void SwitchDarkColor()
        {
            ActualColor = darkColor;
            outCircle1.Visibility = Visibility.Visible;
            outCircle2.Visibility = Visibility.Visible;
            outCircle3.Visibility = Visibility.Visible;
            outCircle4.Visibility = Visibility.Visible;
            outCircle5.Visibility = Visibility.Visible;

            outtext1.Visibility = Visibility.Visible;
            outtext2.Visibility = Visibility.Visible;
            outtext3.Visibility = Visibility.Visible;
            outtext4.Visibility = Visibility.Visible;

            // Hidden rather than Collapsed, so the inner elements keep their layout space and
            // showing them again does not move the other elements.
            innerCircle1.Visibility = Visibility.Hidden;
            innerCircle2.Visibility = Visibility.Hidden;
            innerCircle3.Visibility = Visibility.Hidden;
            innerCircle4.Visibility = Visibility.Hidden;
            innertext1.Visibility = Visibility.Hidden;
            innertext2.Visibility = Visibility.Hidden;
            innertext3.Visibility = Visibility.Hidden;
            innertext4.Visibility = Visibility.Hidden;
        }

        public void SwitchLightColor()
        {
            ActualColor = lightColor;
            outCircle1.Visibility = Visibility.Hidden;
            outCircle2.Visibility = Visibility.Hidden;
            outCircle3.Visibility = Visibility.Hidden;
            outCircle4.Visibility = Visibility.Hidden;
            outCircle5.Visibility = Visibility.Hidden;

            outtext1.Visibility = Visibility.Hidden;
            outtext2.Visibility = Visibility.Hidden;
            outtext3.Visibility = Visibility.Hidden;
            outtext4.Visibility = Visibility.Hidden;

            innerCircle1.Visibility = Visibility.Visible;
            innerCircle2.Visibility = Visibility.Visible;
            innerCircle3.Visibility = Visibility.Visible;
            innerCircle4.Visibility = Visibility.Visible;
            innertext1.Visibility = Visibility.Visible;
            innertext2.Visibility = Visibility.Visible;
            innertext3.Visibility = Visibility.Visible;
            innertext4.Visibility = Visibility.Visible;
        }
    }
}
