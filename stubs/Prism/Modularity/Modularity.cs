// Stands in for Prism (Prism.Modularity), which no registry serves: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using Prism.Logging;
using Unity;

namespace Prism.Modularity
{
    /// <summary>
    /// A module of the program: created through the container and then initialised once.
    /// </summary>
    public interface IModule
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    public class ModuleInfo
    {
        public ModuleInfo(string moduleName, string moduleType)
        {
            this.ModuleName = moduleName;
            this.ModuleType = moduleType;
        }

        public string ModuleName { get; set; }

        /// <summary>
        /// Assembly-qualified name of the module type.
        /// </summary>
        public string ModuleType { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
    }

    /// <summary>
    /// The modules to initialise, in the order they were added.
    /// </summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules
        {
            get { return this.modules; }
        }

        /// <summary>
        /// Adds a module type, named by its [Module] attribute or else by its type name.
        /// </summary>
        public ModuleCatalog AddModule(Type moduleType)
        {
            ModuleAttribute attribute = moduleType.GetCustomAttribute<ModuleAttribute>();
            string name = attribute != null && !string.IsNullOrEmpty(attribute.ModuleName) ? attribute.ModuleName : moduleType.Name;
            this.modules.Add(new ModuleInfo(name, moduleType.AssemblyQualifiedName));
            return this;
        }
    }

    public interface IModuleManager
    {
        void Run();
    }

    /// <summary>
    /// Creates each module of the catalog through the container and initialises it.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IUnityContainer container;
        private readonly IModuleCatalog moduleCatalog;
        private readonly ILoggerFacade logger;

        public ModuleManager(IUnityContainer container, IModuleCatalog moduleCatalog, ILoggerFacade logger)
        {
            this.container = container;
            this.moduleCatalog = moduleCatalog;
            this.logger = logger;
        }

        public void Run()
        {
            foreach (ModuleInfo moduleInfo in new List<ModuleInfo>(this.moduleCatalog.Modules))
            {
                Type moduleType = Type.GetType(moduleInfo.ModuleType, true);
                IModule module = (IModule)this.container.Resolve(moduleType);
                module.Initialize();
                this.logger.Log("Module " + moduleInfo.ModuleName + " initialized", Category.Debug, Priority.None);
            }
        }
    }
}
