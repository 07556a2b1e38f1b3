/*
 * Shows the unit converter, bound to a UnitConverterViewModel built with a new ShellManager's
 * logger.
 */
using System.Windows;
using Thorlabs.LaserCalculator.ViewModels;

namespace Thorlabs.LaserCalculator
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new UnitConverterViewModel(new ShellManager().GetLogger());
        }
    }
}
