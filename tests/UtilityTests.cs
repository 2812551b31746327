/*
 * Builds services from the container that Shell.Create returns and checks the file dialog filters
 * and the module lookup against a catalog registered there. It then writes objects to a binary
 * file in the temp folder and reads them back by type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using InfrastructureExample;
using Microsoft.Practices.Prism.Modularity;
using Talvevan.EZZone.UI.Infrastructure.Services;
using Talvevan.EZZone.UI.Infrastructure.Utility;
using Unity;
using Xunit;

namespace TalvevanEZZone.Tests
{
    /// <summary>
    /// The file dialogs' type filters and the Prism module check, through the shell's container, and
    /// objects kept in binary files.
    /// </summary>
    public class UtilityTests
    {
        [Fact]
        public void FileTypeFiltersNameEachExtensionWithItsDot()
        {
            // Each filter is the given name, a bar, and then every extension as a *.ext pattern,
            // joined by semicolons.
            FileService fileService = Shell.Create().Resolve<FileService>();

            Assert.Equal("Images|*.jpg;*.jpeg;*.png;*.gif;*.bmp", fileService.GetImageFileFilter("Images"));
            Assert.Equal("Data logs|*.enc;*.csv", fileService.GetDataLogFileFilter("Data logs"));
        }

        [Fact]
        public void ModuleIsRegisteredOnlyWhenTheCatalogListsIt()
        {
            IUnityContainer container = Shell.Create();
            // The catalog instance is registered before the checks and lists only "Trending", so
            // "Profiles" has to come back false.
            container.RegisterInstance<IModuleCatalog>(new Catalog());

            Assert.True(ModuleHelper.IsModuleRegistered("Trending"));
            Assert.False(ModuleHelper.IsModuleRegistered("Profiles"));
        }

        /// <summary>
        /// A file that holds an object of another type than the one expected is refused.
        /// </summary>
        [Fact]
        public void BinaryFileReadsBackOnlyTheExpectedObject()
        {
            // One fixed file name in the temp folder is reused by both writes and is deleted in
            // the finally block, even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "UtilityTests.bin");
            try
            {
                Serialization.BinarySerialize(new Stored { Name = "Oven", Zones = new List<int> { 1, 2 } }, file);
                Assert.Equal(new[] { 1, 2 }, Serialization.BinaryDeserialize<Stored>(file).Zones);

                // Overwriting the same file with a Version leaves a stream whose object is not a
                // Stored, so reading it as Stored has to throw.
                Serialization.BinarySerialize(new Version(1, 2), file);
                Assert.Throws<SerializationException>(() => Serialization.BinaryDeserialize<Stored>(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Serializable]
        public class Stored
        {
            public string Name;

            public List<int> Zones;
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
