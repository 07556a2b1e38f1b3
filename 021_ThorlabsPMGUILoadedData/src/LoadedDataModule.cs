/*
 * Adds the loaded-data view to the application as a Prism module. Initialize registers one shared
 * LoadedDataManager and the view for navigation in the Unity container, then places the view in
 * the main tab region.
 */
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Unity.Lifetime;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.LoadedData.ViewModels;

namespace Thorlabs.PMGUI.LoadedData
{
    [PriorityAttribute(3)]
    [Module(ModuleName = "LoadedDataModule")]
    public class LoadedDataModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IMessenger logger;

        public LoadedDataModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            // Registrations run first so they are already in the container when the region creates
            // the view.
            InitializeModelsAndManagers();
            CreateItemsForModule();
        }

        private void InitializeModelsAndManagers()
        {
            // ContainerControlledLifetimeManager makes the container return one LoadedDataManager
            // instance for every resolve.
            container.RegisterType<LoadedDataManager>(new ContainerControlledLifetimeManager());

            container.RegisterTypeForNavigation<Views.LoadedDataView>();
        }

        private void CreateItemsForModule()
        {
            // Prism creates the view through the container once the region named "MainTabRegion"
            // exists.
            regionManager.RegisterViewWithRegion("MainTabRegion", typeof(Views.LoadedDataView));
        }
    }
}
