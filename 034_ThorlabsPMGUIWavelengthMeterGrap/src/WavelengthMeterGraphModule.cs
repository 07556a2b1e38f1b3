/*
 * Prism module that, when initialized, registers the wavelength-meter statistics scope manager as
 * a single shared container instance and starts its background communication.
 */
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
namespace Thorlabs.PMGUI.WavelengthMeterGraph {
    [Priority(9)]
    [Module(ModuleName = "WavelengthMeterGraphModule")]
    public class WavelengthMeterGraphModule : IModule {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IMessenger logger;
        public WavelengthMeterGraphModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger) {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }
        public void Initialize() {

            // A repeat initialization finds the type registered and skips both registering it and
            // starting communication again.
            if (!container.IsRegistered<StatisticsScopeManagerInstanceWavelengthMeter>()) {
                // Container-controlled lifetime keeps one instance, so the object resolved below
                // is the same one that later resolves receive.
                container.RegisterType<StatisticsScopeManagerInstanceWavelengthMeter>(new ContainerControlledLifetimeManager());
                ((StatisticsScopeManager)container.Resolve<StatisticsScopeManagerInstanceWavelengthMeter>()).StartBackgroundCommunication();
            }
        }
    }
}
