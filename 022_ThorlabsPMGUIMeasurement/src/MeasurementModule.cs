/*
 * Registers the measurement view model as a single container-wide instance and resolves it at
 * start-up. It then places the full-screen, VFL and tab views into their named Prism regions. Each
 * of those views takes a MeasurementViewManager in its constructor, so all of them share that one
 * model and its state.
 */
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Measurement.ViewModels;
using Thorlabs.PMGUI.Measurement.Views;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Measurement
{
    [Priority(5)]
    [Module(ModuleName = "MeasurementModule")]
    public class MeasurementModule : IModule
    {
        /// <summary>
        /// Kept from construction for use in Initialize, which registers, resolves and places the
        /// views.
        /// </summary>
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IMessenger logger;

        public MeasurementModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.logger=logger;
         }

        public void Initialize()
        {
            ///
            /// Commit the ViewModel even if the user never clicks on the item in the list
            /// 
            container.RegisterType<MeasurementViewManager>(new ContainerControlledLifetimeManager());
            // Resolving here builds the singleton at start-up rather than when a view first asks
            // for it.
            var viewModel = container.Resolve<MeasurementViewManager>();

            // Views are registered after the singleton mapping, so each view the container builds
            // for a region receives the same model instance.
            regionManager.RegisterViewWithRegion("DevicesTabViewsRegion", typeof(MeasurementView));
            regionManager.RegisterViewWithRegion("MeasurementFullScreenRegion", typeof(MeasurementFullScreenView));
            regionManager.RegisterViewWithRegion("MeasurementVFLViewRegion", typeof(MeasurementVFLView));
            
        }
    }
}
