/*
 * Plugs the TSP01 measurement feature into a Prism application. Its constructor receives the
 * container, region manager and logger. Initialize registers TSPMeasurementManager as a singleton
 * and resolves it straight away, and it attaches MeasurementView to the "DevicesTabTSPRegion"
 * region.
 */
using Unity;
using Unity.Lifetime;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.TSPmeasurement.ViewModels;
using Thorlabs.PMGUI.TSPmeasurement.Views;

namespace Thorlabs.PMGUI.TSPmeasurement
{
    [Module(ModuleName = "TSPMeasurementModule")]
    [Priority(8)]
    public class TSPMeasurementModule : IModule
    {
        readonly IUnityContainer container;
        readonly IRegionManager regionManager;
        readonly ILoggerFacade logger;

        public TSPMeasurementModule(IUnityContainer container, IRegionManager regionManager, ILoggerFacade logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            // ContainerControlledLifetimeManager makes every later resolve return this same
            // manager instance.
            container.RegisterType<TSPMeasurementManager>(new ContainerControlledLifetimeManager());
            // Resolving immediately builds the manager now, so its event subscriptions exist
            // before any device change is published.
            container.Resolve<TSPMeasurementManager>();

            regionManager.RegisterViewWithRegion("DevicesTabTSPRegion", typeof(MeasurementView));
        }
    }
}
