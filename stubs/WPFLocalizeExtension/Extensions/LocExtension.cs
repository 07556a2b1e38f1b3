// Stands in for WPFLocalizeExtension (WPFLocalizeExtension.Extensions.LocExtension), which no registry serves:
// only the members the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        private static readonly Dictionary<string, ResourceManager> resourceManagers = new Dictionary<string, ResourceManager>();

        /// <summary>
        /// Looks up a key "Assembly:Dictionary:Key" in the current culture of LocalizeDictionary.
        /// </summary>
        public static TValue GetLocalizedValue<TValue>(string key)
        {
            return GetLocalizedValue<TValue>(key, LocalizeDictionary.Instance.Culture);
        }

        /// <summary>
        /// Looks up a key "Assembly:Dictionary:Key" in the resource "Assembly.Dictionary" of that
        /// assembly, for the given culture. A missing entry gives default(TValue).
        /// </summary>
        public static TValue GetLocalizedValue<TValue>(string key, CultureInfo targetCulture)
        {
            string[] parts = key.Split(':');
            if (parts.Length != 3)
                throw new ArgumentException("The key must have the form Assembly:Dictionary:Key.", nameof(key));
            ResourceManager resourceManager;
            lock (resourceManagers)
            {
                string baseName = parts[0] + "." + parts[1];
                if (!resourceManagers.TryGetValue(baseName, out resourceManager))
                {
                    resourceManager = new ResourceManager(baseName, FindAssembly(parts[0]));
                    resourceManagers.Add(baseName, resourceManager);
                }
            }
            object value = resourceManager.GetObject(parts[2], targetCulture);
            if (value == null)
                return default(TValue);
            return (TValue)value;
        }

        private static Assembly FindAssembly(string assemblyName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == assemblyName)
                    return assembly;
            }
            return Assembly.Load(assemblyName);
        }
    }
}
