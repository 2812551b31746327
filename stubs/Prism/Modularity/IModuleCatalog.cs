// Plain stand-in for the Prism 4 library (Microsoft.Practices.Prism.Modularity.IModuleCatalog, ModuleInfo), written from its callers.
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// The modules an application knows of.
    /// </summary>
    public interface IModuleCatalog
    {
        /// <summary>
        /// The modules.
        /// </summary>
        IEnumerable<ModuleInfo> Modules { get; }
    }

    /// <summary>
    /// One module of the catalog.
    /// </summary>
    public class ModuleInfo
    {
        /// <summary>
        /// The module's name.
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Where the module's assembly is, as a file URI (file:///...).
        /// </summary>
        public string Ref { get; set; }
    }
}
