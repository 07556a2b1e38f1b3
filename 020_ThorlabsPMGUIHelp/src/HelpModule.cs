using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Help.ViewModels;
using Thorlabs.PMGUI.Help.Views;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Help
{
    /// <summary>
    /// Priority sets this module's place in the load order relative to the other modules.
    /// </summary>
    [Priority(4)]
    [Module(ModuleName = "HelpModule")]
    public class HelpModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IMessenger logger;

        /// <summary>
        /// Diese Methode wird Aufgerufen, wenn das Module die erste Mal aktiviert wird.
        /// Im Konstruktor sollen lediglich alle Abhängigkeiten mitgegeben und ggf. Instanzvariablen gesetzt werden.
        /// </summary>
        public HelpModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        /// <summary>
        /// Diese Methode wird aufgerufen, wenn das Module die das erste Mal nach dem Start geladen wird.
        /// </summary>
        public void Initialize()
        {
            InitializeModelsAndManagers();
            // Order matters: the manager must be in the container before the view is created,
            // because resolving the view or its view model may need the HelpManager.
            CreateItemsForModule();
        }

        /// <summary>
        /// Hier werden alle Manager und ggf. andere dienstleistende Klassen eines Moduls als Singleton im Conatiner registriert.
        /// </summary>
        private void InitializeModelsAndManagers()
        {
            // ContainerControlledLifetimeManager makes this a singleton, so every resolve shares
            // one HelpManager instance.
            container.RegisterType<HelpManager>(new ContainerControlledLifetimeManager());
        }

        private void CreateItemsForModule()
        {
            // The view is not created here; Prism builds it through the container when
            // "MainTabRegion" is first shown.
            regionManager.RegisterViewWithRegion("MainTabRegion", typeof(HelpView));
        }
    }
}
