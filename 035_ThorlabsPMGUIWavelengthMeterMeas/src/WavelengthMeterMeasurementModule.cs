/*
 * Registers the wavelength meter measurement feature with the Prism host. It places the manager in
 * the Unity container as a single shared instance and creates it immediately. It then attaches the
 * tab view and the full-screen view to their named regions, so both views receive that same
 * manager.
 */
using Thorlabs.PMGUI.WavelengthMeterMeasurement.Views;
using Prism.Regions;
using Prism.Modularity;
using Unity;
using Unity.Lifetime;
using Prism.Logging;
using Thorlabs.PMGUI.WavelengthMeterMeasurement.ViewModels;
using Thorlabs.PMGUI.SharedResources;
using WavelengthMeter;

namespace Thorlabs.PMGUI.WavelengthMeterMeasurement
{
    [Priority(7)]
    [Module(ModuleName = "WavelengthMeterMeasurementModule")]
    public class WavelengthMeterMeasurementModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly ILoggerFacade logger;

        public WavelengthMeterMeasurementModule(IUnityContainer container, IRegionManager regionManager, ILoggerFacade logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            // ContainerControlledLifetimeManager makes every later Resolve return the one
            // instance, which is what lets both views share state.
            container.RegisterType<WavelengthMeterMeasurementManager>(new ContainerControlledLifetimeManager());
            // Resolving right away builds the manager during module start-up instead of waiting
            // for the first view to request it.
            container.Resolve<WavelengthMeterMeasurementManager>();
            regionManager.RegisterViewWithRegion("DevicesTabWAVERegion", typeof(MeasurementView));
            regionManager.RegisterViewWithRegion("WavelengthMeterMeasurementFullScreenRegion", typeof(MeasurementFullScreenView));
        }
        
    }
}
