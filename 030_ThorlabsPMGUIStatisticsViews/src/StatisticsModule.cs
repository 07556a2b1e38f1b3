namespace Thorlabs.PMGUI.Statistics
{
    using Prism.Modularity;
    using Prism.Regions;
    using Unity;
    using Unity.Lifetime;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.PMGUI.SharedResources;
    using Thorlabs.PMGUI.Statistics.Views;

    /// <summary>
    /// Priority 7 loads it after the measurement (5) and tuning (6) modules, so the statistics
    /// tab is the third (StatisticsView TAB_INDEX 2), and before the graph module (8), which
    /// then finds the power-meter statistics manager registered.
    /// </summary>
    [Priority(7)]
    [Module(ModuleName = "StatisticsModule")]
    public class StatisticsModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IMessenger logger;

        public StatisticsModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            // Register the Statistics Scope Manager instance for power meters
            if (!container.IsRegistered<StatisticsScopeManagerInstancePowermeter>())
            {
                container.RegisterType<StatisticsScopeManagerInstancePowermeter>(new ContainerControlledLifetimeManager());
                container.Resolve<StatisticsScopeManagerInstancePowermeter>().StartBackgroundCommunication();
            }

            // Register the Statistics View
            container.RegisterType<StatisticsView>(new ContainerControlledLifetimeManager());
            var statisticsView = container.Resolve<StatisticsView>();
            statisticsView.Focus();

            // Add the StatisticsView to the power-meter tabs.
            regionManager.RegisterViewWithRegion("DevicesTabViewsRegion", typeof(StatisticsView));
        }
    }
}
