/*
 * Prism module with load priority 6. On Initialize it registers TuningViewManager in the Unity
 * container with a container-controlled lifetime and resolves it at once, so the manager exists
 * before TuningView is added to the "DevicesTabViewsRegion" region.
 */
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.Tuning.ViewModels;
using Thorlabs.PMGUI.Tuning.Views;

namespace Thorlabs.PMGUI.Tuning
{
    [Module(ModuleName = "TuningModule")]
    [Priority(6)]
    public class TuningModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly Thorlabs.PMGUI.BaseDevice.IMessenger logger;

        public TuningModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            // Runs before the view registration, so the manager already exists when the region
            // builds TuningView.
            InitializeModelsAndManagers();
            this.regionManager.RegisterViewWithRegion("DevicesTabViewsRegion", typeof(TuningView));
        }

        private void InitializeModelsAndManagers()
        {
            // ContainerControlledLifetimeManager makes this container hand out one shared instance
            // on every resolve.
            container.RegisterType<TuningViewManager>(new ContainerControlledLifetimeManager());
            // The result is discarded; this call only forces the single instance to be created
            // now.
            container.Resolve<TuningViewManager>();
        }
    }
}
