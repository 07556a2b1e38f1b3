/*
 * Sets up the graph feature when Prism initializes the module. It first makes sure a single shared
 * power-meter statistics store exists and is running, then makes the graph view available to the
 * devices tab region.
 */
namespace Thorlabs.PMGUI.Graph
{
    using Prism.Modularity;
    using Prism.Regions;
    using Unity;
    using Unity.Lifetime;
    using Thorlabs.PMGUI.Graph.Views;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.PMGUI.SharedResources;

    [Priority(8)]
    [Module(ModuleName = "GraphModule")]
    public class GraphModule : IModule
    {
        readonly IUnityContainer container;
        readonly IRegionManager regionManager;
        readonly IMessenger logger;
        public GraphModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        public void Initialize()
        {
            // Instantiate and register the statistics data store, if this hasn't already been done by the Statistics module.
            if (!container.IsRegistered<StatisticsScopeManagerInstancePowermeter>())
            {
                // With a container-controlled lifetime, every later resolve returns this same
                // instance, so the store started on the next line is the one other consumers
                // receive.
                container.RegisterType<StatisticsScopeManagerInstancePowermeter>(new ContainerControlledLifetimeManager());
                container.Resolve<StatisticsScopeManagerInstancePowermeter>().StartBackgroundCommunication();
            }

            container.RegisterType<GraphView>();
            // Prism creates and shows the view through view discovery when this named region
            // appears.
            regionManager.RegisterViewWithRegion("DevicesTabViewsRegion", typeof(GraphView));
        }
    }
}
