using System;

namespace DorreRel.Utilities
{
    /// <summary>
    /// Simple container product class for wrapping detected product related elements, such as environments paths etc.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Version of product.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Name of product.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Executable required to invoke the product uninstaller wizard.
        /// </summary>
        public string UninstallString { get; set; }

        /// <summary>
        /// Any parameters the uninstall executable requires.
        /// </summary>
        public string UninstallArgs { get; set; }

        /// <summary>
        /// Bundle Identifier.
        /// </summary>
        public string BundleId { get; set; }

        /// <summary>
        /// Installational path of the product.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Package Type of the product.
        /// </summary>
        public PackageType PackageType { get; set; }

        /// <summary>
        /// Overriden to string method used in detection, version sorting and views convention.
        /// </summary>
        /// <returns>Version formatted as major.minor.build</returns>
        public override string ToString()
        {
            // Version must be set first, because a null Version throws here. The output has as
            // many parts as the Version holds: Version(1,2,3) gives "1.2.3", and four components
            // give four parts.
            return this.Version.ToString();
        }
    }
}
