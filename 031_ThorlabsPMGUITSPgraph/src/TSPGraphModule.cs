/*
 * Registers this module's services and view with the Prism/Unity host when the framework
 * initializes the module. A single container-owned TSPGraphManager is registered and created at
 * once, and GraphView is attached to the "DevicesTabTSPRegion" region so that it appears there
 * whenever the region is shown.
 */
using Unity;
using Unity.Lifetime;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.TSPgraph.Views;
using Thorlabs.PMGUI.TSPgraph.ViewModels;

namespace Thorlabs.PMGUI.TSPgraph
{
    /// <summary>
    /// The module will be initialized by the framework when the application
    /// has started.
    /// </summary>
    [Priority(9)]
    [Module(ModuleName = "TSPGraphModule")]
    public class TSPGraphModule : IModule
    {
        #region Fields
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly ILoggerFacade logger;
        #endregion

        #region Ctor
        /// <summary>
        /// The container supplies these services when it loads the module; Initialize does the
        /// work.
        /// </summary>
        public TSPGraphModule(IUnityContainer container, IRegionManager regionManager, ILoggerFacade logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }
        #endregion

        #region IModule

        public void Initialize()
        {
            // TSPGraphManager
            container.RegisterType<TSPGraphManager>(new ContainerControlledLifetimeManager());
            // Resolving right after registering creates the one shared instance now rather than on
            // its first request. The result is discarded because the container keeps it.
            container.Resolve<TSPGraphManager>();

            // GraphView
            this.regionManager.RegisterViewWithRegion("DevicesTabTSPRegion", typeof(GraphView));
        }
        #endregion

    }
}
