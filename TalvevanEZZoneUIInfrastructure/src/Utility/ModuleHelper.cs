using System;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.Prism.Modularity;
using CommonServiceLocator;

namespace Talvevan.EZZone.UI.Infrastructure.Utility
{
    public static class ModuleHelper
    {
        /// <summary>
        /// Determines whether a module is registered in the module catalog.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <returns>
        ///   <c>true</c> if [is module registered] [the specified module name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsModuleRegistered(string moduleName)
        {
            var catalog = ServiceLocator.Current.GetInstance<IModuleCatalog>();
            return catalog.Modules.Any(m => m.ModuleName == moduleName);
        }

        public static bool IsModuleVersionValid(string moduleName)
        {
            var hostVersion = Assembly.GetExecutingAssembly().GetName().Version;

            var catalog = ServiceLocator.Current.GetInstance<IModuleCatalog>();
            var module = catalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName);
            if (module == null)
            {
                return false;
            }

            var moduleRef = module.Ref.Replace("file:///", string.Empty);
            var moduleAssemblyName = AssemblyName.GetAssemblyName(moduleRef);
            var moduleVersion = moduleAssemblyName.Version;

            return hostVersion == moduleVersion;
        }
    }
}
