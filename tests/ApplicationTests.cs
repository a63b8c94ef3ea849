/*
 * Builds the BA through the factory on a BurnEngine over a shared dictionary, then checks what the
 * model writes into the bundle variables and how string and installed-state reads resolve. Because
 * the engine holds this very dictionary, each test can write inputs into it and read results out
 * of it.
 */
using System.Collections.Generic;
using DorreRel.Models;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Stubs;
using Xunit;

namespace DorreRel.Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so edits made by one test do not reach
        /// another.
        /// </summary>
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>
        {
            { "WixBundleName", "Product" },
            { "INSTALLFOLDER", @"C:\Program Files\Product" },
        };

        /// <summary>
        /// Creates the BA as Burn's managed host does: the factory reads the config section and
        /// the assembly's attribute.
        /// </summary>
        private Application CreateApplication()
        {
            var command = new Command();
            return (Application)new BootstrapperApplicationFactory().Create(new BurnEngine(variables), ref command);
        }

        [Fact]
        public void FactoryCreatesTheApplicationNamedByConfigAndAttribute()
        {
            var application = Assert.IsType<Application>(CreateApplication());
            Assert.Equal("Product", application.GetStringVariable("WixBundleName"));
        }

        [Fact]
        public void ModelWritesInstallFolderAndDesktopIconChoices()
        {
            // SetVariableNumeric stores the long it is given, so the icon choice is compared as 0L
            // or 1L.
            new BootstrapperApplicationModel(CreateApplication(), @"D:\Apps\Product", false, true);

            Assert.Equal(@"D:\Apps\Product", variables["INSTALLFOLDER"]);
            Assert.Equal(0L, variables["DTICONNEEDED"]);
        }

        [Fact]
        public void ModelKeepsBundleInstallFolderWhenNoneGiven()
        {
            // A null folder leaves the value that came from this dictionary in place.
            new BootstrapperApplicationModel(CreateApplication(), null, true, false);

            Assert.Equal(@"C:\Program Files\Product", variables["INSTALLFOLDER"]);
            Assert.Equal(1L, variables["DTICONNEEDED"]);
        }

        [Fact]
        public void StringReadsResolveReferencesAndMissingIsEmpty()
        {
            // FormatString replaces [WixBundleName] with "Product", giving "Product notes.txt". A
            // variable that does not exist reads as "".
            variables["ReleaseFileName"] = "[WixBundleName] notes.txt";
            var application = CreateApplication();

            Assert.Equal("Product notes.txt", application.GetStringVariable("ReleaseFileName"));
            Assert.Equal("", application.GetStringVariable("ReleaseBaseName"));
        }

        [Fact]
        public void BundleIsInstalledOnlyForOne()
        {
            var model = new BootstrapperApplicationModel(CreateApplication(), null, true, false);

            // With no WixBundleInstalled key the engine returns its not-found code, and the test
            // expects false. Of the values set afterward, only 1 counts as installed.
            Assert.False(model.IsBundleInstalled());
            variables["WixBundleInstalled"] = 2L;
            Assert.False(model.IsBundleInstalled());
            variables["WixBundleInstalled"] = 1L;
            Assert.True(model.IsBundleInstalled());
        }
    }
}
