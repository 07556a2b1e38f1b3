/*
 * Prism module that, on initialization, registers SPCNTMeasurementManager in the Unity container
 * with a container-controlled lifetime, resolves it once so the instance exists at startup, and
 * attaches the tab view and the full-screen view to their named regions.
 */
using Unity;
using Unity.Lifetime;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;

using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.SPCNTMeasurement.ViewModels;
using Thorlabs.PMGUI.SPCNTMeasurement.Views;
namespace Thorlabs.PMGUI.SPCNTMeasurement
{
    [Priority(7)]
    [Module(ModuleName = "SPCNTMeasurementModule")]
    public class SPCNTMeasurementModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly ILoggerFacade logger;

        public SPCNTMeasurementModule(IUnityContainer container, IRegionManager regionManager, ILoggerFacade logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            this.container.RegisterType<SPCNTMeasurementManager>(new ContainerControlledLifetimeManager());
            // Resolving right after registration creates the single instance now, so any later
            // resolution from this container, such as a view taking the manager in its
            // constructor, gets this same object.
            container.Resolve<SPCNTMeasurementManager>();
            regionManager.RegisterViewWithRegion("DevicesTabSPCNTRegion", typeof(MeasurementView));
            regionManager.RegisterViewWithRegion("SPCNTMeasurementFullScreenRegion", typeof(MeasurementFullScreenView));
        }
    }
}
