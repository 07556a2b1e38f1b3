// Stand-in for MahApps.Metro (no registry serves it): the MahApps.Metro.Controls the project uses, as
// plain WPF controls. MetroWindow is a Window holding the title-bar settings the project makes (it
// draws no title bar of its own); ToggleSwitch is a two-state toggle button; ProgressRing and
// MetroProgressBar are progress indicators.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Window with settings for its title bar.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty TitleCharacterCasingProperty = DependencyProperty.Register(
            "TitleCharacterCasing", typeof(CharacterCasing), typeof(MetroWindow), new PropertyMetadata(CharacterCasing.Upper));

        public static readonly DependencyProperty TitleForegroundProperty = DependencyProperty.Register(
            "TitleForeground", typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowMinButtonProperty = DependencyProperty.Register(
            "ShowMinButton", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            "ShowCloseButton", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public CharacterCasing TitleCharacterCasing
        {
            get { return (CharacterCasing)GetValue(TitleCharacterCasingProperty); }
            set { SetValue(TitleCharacterCasingProperty, value); }
        }

        public Brush TitleForeground
        {
            get { return (Brush)GetValue(TitleForegroundProperty); }
            set { SetValue(TitleForegroundProperty, value); }
        }

        public bool ShowMinButton
        {
            get { return (bool)GetValue(ShowMinButtonProperty); }
            set { SetValue(ShowMinButtonProperty, value); }
        }

        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }
    }

    /// <summary>
    /// On/off switch: IsChecked and Click come from ToggleButton.
    /// </summary>
    public class ToggleSwitch : ToggleButton
    {
    }

    /// <summary>
    /// Busy indicator.
    /// </summary>
    public class ProgressRing : Control
    {
    }

    /// <summary>
    /// Progress bar.
    /// </summary>
    public class MetroProgressBar : ProgressBar
    {
    }
}
