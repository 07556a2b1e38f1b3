/*
 * Registers the scope manager and scope view as one-per-container instances, creates both as soon
 * as the module initializes, and places the view in the devices tab region.
 */
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using System.Runtime.CompilerServices;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Scope.ViewModels;
using Thorlabs.PMGUI.Scope.Views;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Scope
{
    [Priority(11)]
    [Module(ModuleName = "ScopeModule")]
    public class ScopeModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IMessenger logger;

        public ScopeModule(IUnityContainer container, IRegionManager regionManager,
                          IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;

        }

        public void Initialize()
        {
            // A container-controlled lifetime keeps a single instance; resolving it right away
            // creates the manager now instead of on first use.
            container.RegisterType<ScopeManager>(new ContainerControlledLifetimeManager());
            container.Resolve<ScopeManager>();

            container.RegisterType<ScopeView>(new ContainerControlledLifetimeManager());
            container.Resolve<ScopeView>().Focus();

            // The view is registered by type, so the region gets it from the container: the
            // singleton created above.
            regionManager.RegisterViewWithRegion("DevicesTabViewsRegion", typeof(ScopeView));
        }
    }
}
