/*
 * The main window of the driver switcher, where each handler forwards to one ShellManager that is
 * also the data context. Loading the window and pressing the rescan button both scan again, and
 * closing the window lets the view model run its closing step.
 */
using System.ComponentModel;
using System.Windows;
using Thorlabs.PMDriverSwitcher.ViewModels;

namespace Thorlabs.PMDriverSwitcher
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created together with the window, so the bindings and every handler share this one
        /// instance.
        /// </summary>
        private readonly ShellManager viewModel = new ShellManager();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => viewModel.ReScan();

        private void OnClosing(object sender, CancelEventArgs e) => viewModel.OnClosing();

        private void OnReScan(object sender, RoutedEventArgs e) => viewModel.ReScan();

        private void OnConvertAllToMPM(object sender, RoutedEventArgs e) => viewModel.ConvertAllToMPM();

        private void OnConvertAllToOPM(object sender, RoutedEventArgs e) => viewModel.ConvertAllToOPM();

        private void OnConvertSelected(object sender, RoutedEventArgs e) => viewModel.ConvertSelected();
    }
}
