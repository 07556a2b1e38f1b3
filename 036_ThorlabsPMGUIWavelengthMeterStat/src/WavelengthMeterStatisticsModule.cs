/*
 * Adds a wavelength-meter statistics tab to the Prism shell. On initialization it makes sure one
 * shared scope manager exists in the Unity container and starts its background communication. It
 * then registers the statistics view as a container singleton and attaches it to the devices tab
 * region.
 */
namespace Thorlabs.PMGUI.WavelengthMeterStatistics
{

    using Unity;
    using Unity.Lifetime;
    using Prism.Modularity;
    using Prism.Regions;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.PMGUI.SharedResources;
    using Thorlabs.PMGUI.WavelengthMeterStatistics.Views;
    [Priority(8)]
    [Module(ModuleName = "WavelengthMeterStatisticsModule")]
    public class WavelengthMeterStatisticsModule : IModule
    {
        readonly IUnityContainer container;
        readonly IRegionManager regionManager;
        readonly IMessenger logger;
        public WavelengthMeterStatisticsModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            // The guard skips both registration and the communication start when the manager type
            // is already registered, so an existing singleton is neither replaced nor started
            // twice.
            if (!container.IsRegistered<StatisticsScopeManagerInstanceWavelengthMeter>())
            {
                container.RegisterType<StatisticsScopeManagerInstanceWavelengthMeter>(new ContainerControlledLifetimeManager());
                ((StatisticsScopeManager)container.Resolve<StatisticsScopeManagerInstanceWavelengthMeter>()).StartBackgroundCommunication();
            }
            container.RegisterType<WavelengthMeterStatisticsView>(new ContainerControlledLifetimeManager());
            ((System.Windows.UIElement)container.Resolve<WavelengthMeterStatisticsView>()).Focus();
            // Registering by type lets the region resolve the view through the container, which
            // returns the same singleton focused above.
            regionManager.RegisterViewWithRegion("DevicesTabWAVERegion", typeof(WavelengthMeterStatisticsView));
        }
    }
}
