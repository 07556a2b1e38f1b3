// Stands in for Prism (Prism.Unity), which no registry serves: only the members the project calls.
using System.Windows;
using Prism.Events;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    /// <summary>
    /// Starts a program: logger, module catalog, container with the shared services, shell with
    /// its regions, then the modules.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        protected ILoggerFacade Logger { get; set; }

        protected IModuleCatalog ModuleCatalog { get; set; }

        protected DependencyObject Shell { get; set; }

        public IUnityContainer Container { get; protected set; }

        public void Run()
        {
            this.Logger = new TextLogger();
            this.ModuleCatalog = new ModuleCatalog();
            this.ConfigureModuleCatalog();
            this.Container = new UnityContainer();
            this.ConfigureContainer();
            this.Shell = this.CreateShell();
            if (this.Shell != null)
            {
                RegionManager.SetRegionManager(this.Shell, this.Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
                this.InitializeShell();
            }
            this.InitializeModules();
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected virtual void ConfigureContainer()
        {
            this.Container.RegisterInstance<IUnityContainer>(this.Container);
            this.Container.RegisterInstance<ILoggerFacade>(this.Logger);
            this.Container.RegisterInstance<IModuleCatalog>(this.ModuleCatalog);
            this.Container.RegisterType<IModuleManager, ModuleManager>(new ContainerControlledLifetimeManager());
            this.Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            this.Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
            this.Container.Resolve<IModuleManager>().Run();
        }
    }

    public static class UnityExtensions
    {
        /// <summary>
        /// Registers the view type under its name, so a navigation target of that name resolves to it.
        /// </summary>
        public static IUnityContainer RegisterTypeForNavigation<T>(this IUnityContainer container)
        {
            return container.RegisterType(typeof(object), typeof(T), typeof(T).Name);
        }
    }
}
