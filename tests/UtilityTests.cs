using System.Collections.Generic;
using InfrastructureExample;
using Microsoft.Practices.Prism.Modularity;
using Talvevan.EZZone.UI.Infrastructure.Services;
using Talvevan.EZZone.UI.Infrastructure.Utility;
using Unity;
using Xunit;

namespace TalvevanEZZone.Tests
{
    /// <summary>
    /// The file dialogs' type filters and the Prism module check, through the shell's container.
    /// </summary>
    public class UtilityTests
    {
        [Fact]
        public void FileTypeFiltersNameEachExtensionWithItsDot()
        {
            FileService fileService = Shell.Create().Resolve<FileService>();

            Assert.Equal("Images|*.jpg;*.jpeg;*.png;*.gif;*.bmp", fileService.GetImageFileFilter("Images"));
            Assert.Equal("Data logs|*.enc;*.csv", fileService.GetDataLogFileFilter("Data logs"));
        }

        [Fact]
        public void ModuleIsRegisteredOnlyWhenTheCatalogListsIt()
        {
            IUnityContainer container = Shell.Create();
            container.RegisterInstance<IModuleCatalog>(new Catalog());

            Assert.True(ModuleHelper.IsModuleRegistered("Trending"));
            Assert.False(ModuleHelper.IsModuleRegistered("Profiles"));
        }

        private class Catalog : IModuleCatalog
        {
            public IEnumerable<ModuleInfo> Modules
            {
                get { return new[] { new ModuleInfo { ModuleName = "Trending" } }; }
            }
        }
    }
}
