/*
 * Sets up the SPCNT statistics feature when Prism loads this module. Initialize makes the
 * statistics scope manager a container singleton and starts its background communication, then
 * makes the statistics view a singleton, focuses it and attaches it to the SPCNT devices tab
 * region.
 */
namespace Thorlabs.PMGUI.SPCNTStatistics
{
    using Unity;
    using Unity.Lifetime;
    using Prism.Modularity;
    using Prism.Regions;
    using SharedResources;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.PMGUI.SPCNTStatistics.Views;

    [Priority(8)]
    [Module(ModuleName = "SPCNTStatisticsModule")]
    public class SPCNTStatisticsModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IMessenger logger;

        public SPCNTStatisticsModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            // Register the Statistics Scope Manager instance for SPCNT
            if (!container.IsRegistered<StatisticsScopeManagerInstanceSPCNT>())
            {
                // With ContainerControlledLifetimeManager every later resolve returns this one
                // instance, so the manager started below is shared.
                container.RegisterType<StatisticsScopeManagerInstanceSPCNT>(new ContainerControlledLifetimeManager());

                var instance = (StatisticsScopeManager)container.Resolve<StatisticsScopeManagerInstanceSPCNT>();
                // Sitting inside the IsRegistered guard, this start runs only on first
                // registration, not on a repeated Initialize.
                instance.StartBackgroundCommunication();
            }

            // Register the SPCNTStatistics View
            container.RegisterType<SPCNTStatisticsView>(new ContainerControlledLifetimeManager());

            var spcntStatisticsView = container.Resolve<SPCNTStatisticsView>();
            spcntStatisticsView.Focus();

            // Add the SPCNTStatisticsView to the DevicesTabSPCNTRegion.
            regionManager.RegisterViewWithRegion("DevicesTabSPCNTRegion", typeof(SPCNTStatisticsView));
        }
    }
}
