using System.Windows;

namespace Thorlabs.LaserCalculator
{
    public partial class App : Application
    {
    }
}
