using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Thorlabs.PMGUI.Monitoring.ViewModels;

namespace Thorlabs.PMGUI.Monitoring.Views
{
    /// <summary>
    /// Class is used as interaction logic for MonitoringMainView.xaml.
    /// </summary>
    public partial class MonitoringMainView
    {
        #region Fields
        /// <summary>
        /// Indicates, whether the configuration tab is shown.
        /// </summary>
        public bool ConfigurationIsVisible;
        /// <summary>
        /// Indicates, whether the configuration button is shown.
        /// </summary>
        public bool ConfigureButtonIsVisible = true;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor is used to load the components of this view.
        /// </summary>
        public MonitoringMainView(MonitoringMainViewManager vieModel)
        {
            this.InitializeComponent();

            this.DataContext = vieModel;

            this.SizeChanged += this.MonitoringMainView_SizeChanged;
        }

        /// <summary>
        /// Runs on every resize of the whole view; the work is shared with the logging panel
        /// handler below, which applies the same rule.
        /// </summary>
        private void MonitoringMainView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double viewWidth = this.TableViewPH.ActualWidth + this.LiveChartViewPH.ActualWidth + this.LoggingConfigurationViewPH.ActualWidth;
            // Application.Current is null when the view is hosted outside a WPF application, so
            // the check happens before MainWindow is read.
            if (Application.Current != null)
            {
                double mainWindowWidth = Application.Current.MainWindow.ActualWidth;
                double minWindowWidth = Application.Current.MainWindow.MinWidth;
                // Columns are reset only when their content is wider than both the main window and
                // its minimum width. Otherwise the layout the user dragged is kept.
                if (viewWidth > minWindowWidth && viewWidth > mainWindowWidth)
                {
                    // Setting a fixed width first and then a star width makes the grid drop the
                    // pixel size the splitter left behind, so both columns share the space again.
                    this.viewGrid.ColumnDefinitions[1].Width = new GridLength(320);
                    this.viewGrid.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);          // this prevents the GridSplitter moving to the right empty space
                    this.viewGrid.ColumnDefinitions[2].Width = new GridLength(150);
                    this.viewGrid.ColumnDefinitions[2].Width = new GridLength(1.0, GridUnitType.Star);
                } 
            }
        }


        private void LoggingConfigurationViewPH_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // there is an issue with Collapsed but not Invisible ControlTemplates not being removed which results in negative sizes!
            if (this.LoggingConfigurationViewPH.ActualWidth < 25)
                return;

            // Sums the same three placeholders as the view's own SizeChanged handler, so both
            // handlers decide the same way.
            double viewWidth = this.TableViewPH.ActualWidth + this.LiveChartViewPH.ActualWidth + this.LoggingConfigurationViewPH.ActualWidth;
            if (Application.Current != null)
            {
                double mainWindowWidth = Application.Current.MainWindow.ActualWidth;
                double minWindowWidth = Application.Current.MainWindow.MinWidth;
                if (viewWidth > minWindowWidth && viewWidth > mainWindowWidth)
                {
                    this.viewGrid.ColumnDefinitions[1].Width = new GridLength(320);
                    this.viewGrid.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);          // this prevents the GridSplitter moving to the right empty space column
                    this.viewGrid.ColumnDefinitions[2].Width = new GridLength(150);
                    this.viewGrid.ColumnDefinitions[2].Width = new GridLength(1.0, GridUnitType.Star);
                } 
            }
        }
        #endregion
    }
}
