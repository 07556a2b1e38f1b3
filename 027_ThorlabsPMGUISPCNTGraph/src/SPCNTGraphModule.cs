using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.SPCNTGraph.Views;

namespace Thorlabs.PMGUI.SPCNTGraph
{
    /// <summary>Provides a platform to bootstrap the module</summary>
    /// <seealso cref="Prism.Modularity.IModule" />
    [Prism.Modularity.Module(ModuleName = "SPCNTGraphModule")]
    [Thorlabs.PMGUI.SharedResources.Priority(9)]
    public class SPCNTGraphModule : Prism.Modularity.IModule
    {
        private readonly Unity.IUnityContainer container;
        private readonly Prism.Regions.IRegionManager regionManager;
        private readonly Thorlabs.PMGUI.BaseDevice.IMessenger logger;

        /// <summary>Constructor of the module</summary>
        /// <param name="container">Contains all component registrations</param>
        /// <param name="regionManager">The region manager of the application</param>
        /// <param name="logger">The logger of this module</param>
        public SPCNTGraphModule(Unity.IUnityContainer container, Prism.Regions.IRegionManager regionManager, 
            Thorlabs.PMGUI.BaseDevice.IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger = logger;
        }

        /// <summary>Initialize the module. In this method we can add the view to a region</summary>
        public void Initialize()
        {
            // The IsRegistered check keeps this block to a single run, so only one background
            // collector is registered and started, even if another module or a second Initialize
            // call gets here first.
            if (false == container.IsRegistered<StatisticsScopeManagerInstanceSPCNT>())
            {
                // ContainerControlledLifetimeManager makes the container hold one shared instance,
                // so every later Resolve returns the collector started below.
                container.RegisterType<StatisticsScopeManagerInstanceSPCNT>(new ContainerControlledLifetimeManager());
                StatisticsScopeManagerInstanceSPCNT scopeManagerForNonVisa = container.Resolve<StatisticsScopeManagerInstanceSPCNT>();
                // Communication starts once here, when the instance is first created; later
                // resolves get the already running collector.
                scopeManagerForNonVisa.StartBackgroundCommunication();
            }

            container.RegisterType<SPCNTGraphView>();
            // The view appears when the region named "DevicesTabSPCNTRegion" is created; the name
            // must match the region declared in the shell.
            this.regionManager.RegisterViewWithRegion("DevicesTabSPCNTRegion", typeof(SPCNTGraphView));
        }
    }
}
