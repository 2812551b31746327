using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;

namespace Talvevan.EZZone.UI.Infrastructure.Utility
{
    public class ResourceHelper
    {
        public static Uri CreatePackUri(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }

            return CreatePackUri(null, null, resourceName);
        }

        public static Uri CreatePackUri(string folderName, string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }

            return CreatePackUri(null, folderName, resourceName);
        }

        /// <summary>
        /// Creates an application pack URI for resources.  If the resource is not in an external assembly,
        /// the resource may only be referenced from within the same assembly in which it is contained.  
        /// Pass an assembly name to create a URI for resources in external 
        /// assemblies.  
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>System.Uri</returns>
        public static Uri CreatePackUri(string assemblyName, string folderName, string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }

            var uriBuilder = new StringBuilder();
            uriBuilder.Append("pack://application:,,,/");

            if (!string.IsNullOrEmpty(assemblyName))
            {
                uriBuilder.Append(assemblyName);
                uriBuilder.Append(";component/");
            }

            if (!string.IsNullOrEmpty(folderName))
            {
                uriBuilder.Append(folderName);
                uriBuilder.Append("/");
            }

            uriBuilder.Append(resourceName);

            var uriString = Uri.EscapeUriString(uriBuilder.ToString());
            if (!Uri.IsWellFormedUriString(uriString, UriKind.Absolute))
            {
                throw new Exception(string.Format("Invalid URI: {0}", uriString));
            }

            return new Uri(uriString);
        }

        /// <summary>
        /// Determines whether the specified resource exists in the current assembly.
        /// </summary>
        /// <param name="resourcePath">The resource path.</param>
        public static bool ResourceExists(string resourcePath)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var isValid = ResourceExists(assembly, resourcePath);
            return isValid;
        }

        public static bool ResourceExists(Assembly assembly, string resourcePath)
        {
            string resourcePathLower = Uri.EscapeUriString(resourcePath.ToLower());
            var returnValue = GetResourcePaths(assembly).Contains(resourcePathLower);
            return returnValue;
        }

        public static IEnumerable<string> GetResourcePaths(Assembly assembly)
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            string resourceName = assembly.GetName().Name + ".g";
            ResourceManager resourceManager = new ResourceManager(resourceName, assembly);
            try
            {
                ResourceSet resourceSet = resourceManager.GetResourceSet(cultureInfo, true, true);
                foreach (DictionaryEntry resource in resourceSet)
                {
                    string resourcePath = resource.Key.ToString().ToLower();
                    yield return resourcePath;
                }
            }
            finally
            {
                resourceManager.ReleaseAllResources();
            }
        }
    }
}
