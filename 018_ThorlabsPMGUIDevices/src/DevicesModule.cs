#region Imports
using System.Windows.Controls;
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts;
using Thorlabs.PMGUI.Devices.ViewModels;
using Thorlabs.PMGUI.Devices.Views;
using Thorlabs.PMGUI.SharedResources;
#endregion

namespace Thorlabs.PMGUI.Devices
{
	/// <summary>
	/// The main module for the Devices module.
	/// </summary>
	[Priority(1)]
	[Module(ModuleName = "DevicesModule")]
	public class DevicesModule : IModule
	{
		#region Constructors

		/// <summary>
		/// Constructor for the Devices module
		/// </summary>
		/// <param name="container">Dependency Injection Container</param>
		/// <param name="regionManager">Manager for UI regions</param>
		/// <param name="logger">THE Logger</param>
		public DevicesModule(IUnityContainer container, IRegionManager regionManager, IMessenger logger)
        {
			this.container = container;
			this.regionManager = regionManager;
			this.logger = logger;
        }

		#endregion

		#region Fields
		/// <summary>
		/// Dependency Injection Container
		/// </summary>
		private readonly IUnityContainer container;
		/// <summary>
		/// Manager for UI regions
		/// </summary>
		private readonly IRegionManager regionManager;
		/// <summary>
		/// THE Logger. There is only one Logger instance
		/// </summary>
		private readonly IMessenger logger;
		#endregion 

		#region Methods

		/// <summary>
		/// Initializes the module by registering all the types & views needed by this module.
		/// </summary>
		public void Initialize()
		{
			// Managers must be registered before the views are created and before
			// DevicesViewManager is resolved below; otherwise Unity would build a fresh transient
			// instance instead of the shared one.
			InitializeModelsAndManagers();
			CreateItemsForModule();
			// Start Monitor for Reconnect. Now regardless of the device list visibility
			container.Resolve<DevicesViewManager>().DevicesReconnectWatcherStart();
		}

		/// <summary>
		/// Initializes the managers for this module
		/// Registers the manager registry for instantiation when resolved by the container.
		/// The manager container registration ensures that all the instantiated 
		/// instances of managers resolved are singletons.
		/// </summary>
		public void InitializeModelsAndManagers()
		{
			// ContainerControlledLifetimeManager makes every Resolve return the same instance, so
			// views and the reconnect watcher share one manager each.
			container.RegisterType<DeviceInformationManager>(new ContainerControlledLifetimeManager());
			container.RegisterType<DeviceSettingsManager>(new ContainerControlledLifetimeManager());
			container.RegisterType<DevicesViewManager>(new ContainerControlledLifetimeManager());
		}

		/// <summary>
		/// Register an instance of each view type with the region manager & creates instances of UI controls like menu, tabs.
		/// </summary>
		public void CreateItemsForModule()
		{
            // Each view is created by the region manager when its region appears, not here.
            regionManager.RegisterViewWithRegion("MainTabRegion", typeof(DevicesView));
            regionManager.RegisterViewWithRegion("DeviceListRegion", typeof(DevicesListView));
            regionManager.RegisterViewWithRegion("SettingsRegion", typeof(SettingsView));
            regionManager.RegisterViewWithRegion("DeviceInformationRegion", typeof(DeviceInformation));
			// A throwaway control is added, activated and removed so that the "MainDialog" region
			// is touched once at start-up. The region must already exist, or the Regions indexer
			// throws.
			UserControl c = new UserControl();
			regionManager.Regions["MainDialog"].Add(c);
			regionManager.Regions["MainDialog"].Activate(c);
			regionManager.Regions["MainDialog"].Remove(c);
		}
		#endregion

	}
}
