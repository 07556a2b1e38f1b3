using System.Windows;

namespace Thorlabs.PMDriverSwitcher
{
    public partial class App : Application
    {
    }
}
