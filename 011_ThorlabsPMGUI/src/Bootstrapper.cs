using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Prism.Logging;
using Prism.Modularity;
using Prism.Unity;
using Unity;
using Unity.Lifetime;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.ViewModels;
using Thorlabs.PMGUI.Views;

namespace Thorlabs.PMGUI
{
    /// <summary>
    /// Starts the program: the shared services, the device plug-ins, the Shell with its regions, then the modules
    /// found next to the exe, in the order of their Priority.
    /// </summary>
    public class Bootstrapper : UnityBootstrapper
    {
        /// <summary>
        /// Every module class of the Thorlabs.PMGUI.*.dll files in the program's folder joins the catalog, the
        /// lowest Priority first; a module without one comes last.
        /// </summary>
        protected override void ConfigureModuleCatalog()
        {
            List<Type> moduleTypes = new List<Type>();
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (string dllFilename in Directory.GetFiles(path, "Thorlabs.PMGUI.*.dll").OrderBy(f => f))
            {
                try
                {
                    moduleTypes.AddRange(Assembly.LoadFrom(dllFilename).GetTypes().Where(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract));
                }
                catch (Exception ex)
                {
                    Logger.Log("Error loading modules of " + dllFilename + " : " + ex.Message, Category.Exception, Priority.High);
                }
            }
            // OrderBy is stable: modules of equal Priority keep the order of their files.
            foreach (Type moduleType in moduleTypes.OrderBy(t => t.GetCustomAttribute<PriorityAttribute>()?.Priority ?? int.MaxValue))
            {
                ((ModuleCatalog)ModuleCatalog).AddModule(moduleType);
            }
        }

        /// <summary>
        /// One Messenger serves as Messenger and IMessenger. The device types are loaded before the modules'
        /// views, and the DeviceManager listens before anything asks it to connect.
        /// </summary>
        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();

            Messenger messenger = new Messenger();
            Container.RegisterInstance<Messenger>(messenger);
            Container.RegisterInstance<IMessenger>(messenger);
            Container.RegisterType<DeviceManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<DeviceSettingsBlocker>(new ContainerControlledLifetimeManager());
            Container.RegisterType<SettingsManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ShellManager>(new ContainerControlledLifetimeManager());

            DeviceManager deviceManager = Container.Resolve<DeviceManager>();
            deviceManager.LoadDevicesTypes();
            deviceManager.SubscribeForEvents();
            deviceManager.StartDeviceWatcherConnectionQueue();
        }

        protected override DependencyObject CreateShell()
        {
            return Container.Resolve<Shell>();
        }

        protected override void InitializeShell()
        {
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();
        }

        /// <summary>
        /// The saved settings are loaded once every module listens for them.
        /// </summary>
        protected override void InitializeModules()
        {
            base.InitializeModules();
            Container.Resolve<ShellManager>().LoadApplicationSettings("");
        }
    }
}
