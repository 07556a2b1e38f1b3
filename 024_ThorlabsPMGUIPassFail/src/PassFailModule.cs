/*
 * Sets up the pass/fail feature when the Prism module loads: Initialize registers PassFailManager
 * as one shared instance in the Unity container, creates it at once, and places PassFailView in
 * the devices tab region.
 */
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.PassFail.ViewModels;
using Thorlabs.PMGUI.PassFail.Views;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.PassFail
{
    [Priority(13)]
    [Module(ModuleName = "PassFailModule")]
    public class PassFailModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IMessenger logger;

        public PassFailModule(
            IUnityContainer container,
            IRegionManager regionManager,
            IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            this.container.RegisterType<PassFailManager>(new ContainerControlledLifetimeManager());
            // Resolving straight after registration builds the single manager now; without this it
            // would only exist once something else requested it.
            this.container.Resolve<PassFailManager>();
            this.regionManager.RegisterViewWithRegion("DevicesTabViewsRegion", typeof(PassFailView));
        }
    }
}
