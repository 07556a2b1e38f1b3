using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Monitoring.ViewModels;
using Thorlabs.PMGUI.Monitoring.Views;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Monitoring
{
    /// <summary>
    /// Priority sets this module's place in the load order, and so its tab's place, after the Devices module.
    /// </summary>
    [Priority(2)]
    [Module(ModuleName = "MonitoringModule")]
    public class MonitoringModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IMessenger logger;

        public MonitoringModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            InitializeModelsAndManagers();
            CreateItemsForModule();
        }

        private void InitializeModelsAndManagers()
        {
            // Singletons, so the table, the chart, the logger and the picker share one InformationManager and
            // each view gets the one manager the others talk to through events.
            container.RegisterType<InformationManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<Configurator>(new ContainerControlledLifetimeManager());
            container.RegisterType<MonitoringViewManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<MeasurementLoggerManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<LiveChartManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<MonitoringMainViewManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<MonitoringMainView>(new ContainerControlledLifetimeManager());

            // The worker collects the values of the connected devices from now on.
            container.Resolve<InformationManager>().StartThread();
        }

        private void CreateItemsForModule()
        {
            // The main view hosts the table, the live chart and the logging configuration in its placeholders; the
            // region gets this same instance, since the view is registered as a singleton.
            MonitoringMainView mainView = container.Resolve<MonitoringMainView>();
            MonitoringView tableView = container.Resolve<MonitoringView>();
            tableView.TableConfigurationPH.Content = container.Resolve<TableConfigurationView>();
            mainView.TableViewPH.Content = tableView;
            mainView.LiveChartViewPH.Content = container.Resolve<LiveChartView>();
            mainView.LoggingConfigurationViewPH.Content = container.Resolve<LoggingConfigurationView>();

            regionManager.RegisterViewWithRegion("MainTabRegion", typeof(MonitoringMainView));
        }
    }
}
