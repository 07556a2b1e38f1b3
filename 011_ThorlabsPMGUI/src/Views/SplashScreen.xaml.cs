using System.Windows.Controls;

namespace Thorlabs.PMGUI.Views
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml: shown on its own thread while the Bootstrapper runs.
    /// </summary>
    public partial class SplashScreen : UserControl
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
