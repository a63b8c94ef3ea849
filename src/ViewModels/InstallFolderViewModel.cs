/*
 * Drives the destination-folder page for product installs: it proposes a missing or empty folder,
 * lets the user browse for another, and can pick an installed copy to replace. Each visit through
 * GetInstance clears the earlier selection and the model's uninstall target, recomputes a free
 * folder from the path seen at construction, and rescans the registry for installed copies, sorted
 * by their text. The Next command's condition checks the folder and the replace choice and writes
 * them to the model before the view switches to the ready page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Win32;
using DorreRel.Utilities;

namespace DorreRel.ViewModels
{
    class InstallFolderViewModel : ViewModelBase
    {
        private static InstallFolderViewModel instance;
        /// <summary>
        /// Trimmed model folder taken once at construction; every visit starts its search for a
        /// free folder from this, not from a folder chosen later.
        /// </summary>
        private string origInstallFolder;
        private string installFolder;
        private ICommand browseCommand;
        private Product selectedProduct;
        private bool replacingProduct;
        private List<Product> products;

        public static InstallFolderViewModel GetInstance(MainViewModel model)
        {
            model.LogMessage("Install Folder View");
            if (instance == null)
            {
                instance = new InstallFolderViewModel(model);
            }
            instance.SelectedProduct = null;
            model.UninstallingProduct = null;
            instance.FindValidFolder(instance.origInstallFolder, 0);
            // Set the list of possible products to uninstall
            instance.FindProducts(model);
            model.LogMessage("Find Products Complete");
            return instance;
        }

        public ICommand BrowseCommand
        {
            get { return this.browseCommand; }
            set { this.browseCommand = value; }
        }

        /// <summary>
        /// Setting it raises a change notification, which is how values from FindValidFolder and
        /// the browse dialog reach the view.
        /// </summary>
        public string InstallFolder
        {
            get { return this.installFolder; }
            set
            {
                this.installFolder = value;
                OnPropertyChanged(() => InstallFolder);
            }
        }

        public Product SelectedProduct
        {
            get { return this.selectedProduct; }
            set { this.selectedProduct = value; }
        }

        public bool ReplacingProduct
        {
            get { return this.replacingProduct; }
            set { this.replacingProduct = value; }
        }

        public List<Product> Products
        {
            get { return this.products; }
            set { this.products = value; }
        }

        private InstallFolderViewModel(MainViewModel model)
            : base(model)
        {
            origInstallFolder = (model.InstallFolder == null)
                ? "" : model.InstallFolder.Trim();
            Products = new List<Product>();

            HeaderTitle = "Destination Folder";
            FirstHeader = "Click Next to install to the default folder or"
                + " Browse to choose another.";
            SecondHeader = "An existing instance may be uninstalled at the "
                + "same time with Replace.";
            BackEnabled = true;
            NextLabel = "Next";
            NextEnabled = true;
            CancelEnabled = true;

            BackCommand = CreateCommand(model, GetBackViewModel, null, null);
            // The condition runs before the view switch; returning false shows a message and
            // leaves the user on this page.
            NextCommand = CreateCommand(model, GetNextViewModel, null, delegate {
                string installFolder = (InstallFolder == null)
                    ? "" : InstallFolder.Trim();
                if (installFolder.Length == 0)
                {
                    MessageBox.Show(model.GetWindow(), "The folder name is" +
                    " invalid.", "Invalid Folder");
                    return false;
                }
                // A path naming a file, or a directory with any entry, is refused; a missing or
                // empty directory is accepted.
                if (File.Exists(installFolder) || (Directory.Exists(
                    installFolder) && Directory.GetFileSystemEntries(
                    installFolder).Length > 0))
                {
                    MessageBox.Show(model.GetWindow(), "The folder already" +
                    " exists and is not empty." +
                    " Please choose a new or an empty folder.", "Invalid Folder");
                    return false;
                }
                // The folder is stored before the replace check, so a refused replace selection
                // still leaves the model holding this folder.
                model.InstallFolder = installFolder;
                // With Replace on, a copy must be chosen; it becomes the model's uninstall target,
                // which GetInstance clears again on the next visit.
                if (ReplacingProduct)
                {
                    if (SelectedProduct == null)
                    {
                        MessageBox.Show(model.GetWindow(),
                            "Please choose an instance to replace.",
                            "Invalid Selection");
                        return false;
                    }
                    model.UninstallingProduct = SelectedProduct;
                }
                return true;
            });
            BrowseCommand = new DelegateCommand(delegate {
                using (FolderBrowserDialog folderDialog = new
                            FolderBrowserDialog())
                {
                    DialogResult result = folderDialog.ShowDialog(
                        model.GetWindow());
                    string path;
                    // Only an OK result with a non-blank, existing directory changes
                    // InstallFolder; the assignments inside the condition trim the path before the
                    // length test.
                    if (result == DialogResult.OK
                        && (path = folderDialog.SelectedPath) !=
                        null && (path = path.Trim()).Length > 0 &&
                        Directory.Exists(path))
                    {
                        InstallFolder = path;
                    }
                }
            });
        }

        /// <summary>
        /// Tries folder, then folder(1), folder(2) and so on, recursing until a path is neither a
        /// file nor a non-empty directory. With C:\App non-empty and C:\App(1) missing, hits 0
        /// fails and hits 1 sets InstallFolder to C:\App(1).
        /// </summary>
        private void FindValidFolder(string folder, int hits)
        {
            string path = (hits > 0) ? folder + "(" + hits + ")" : folder;
            if (path.Length == 0 || File.Exists(path) || (Directory.Exists(
                path) && Directory.GetFileSystemEntries(path).Length > 0))
            {
                FindValidFolder(folder, hits + 1);
            }
            else
            {
                InstallFolder = path;
            }
        }

        public override ICommand[] GetActionCommands()
        {
            return new ICommand[] { NextCommand, BackCommand };
        }

        protected override ViewModelBase GetNextViewModel(MainViewModel model)
        {
            return InstallReadyViewModel.GetInstance(model);
        }

        protected override ViewModelBase GetBackViewModel(MainViewModel model)
        {
            return LicenseViewModel.GetInstance(model);
        }

        /// <summary>
        /// Returns the first scanned product whose Version equals the given one, or null if none
        /// match.
        /// </summary>
        public Product GetProduct(Version version)
        {
            return Products.Find(product => product.Version.Equals(version));
        }

        // Comparer for alpha-numeric string
        private class AlphaNumComparer<T> : IComparer<T>
        {
            /// <summary>
            /// enums holds one character enumerator per side for the current Compare, with null
            /// marking a side that is used up; typeNum records whether the last block read from
            /// each side was all digits.
            /// </summary>
            IEnumerator<char>[] enums;
            bool[] typeNum = new bool[2];

            /// <summary>
            /// Splits both ToString() texts into runs of digits and non-digits and compares them
            /// pairwise: two digit runs by numeric value, any other pair by string CompareTo. For
            /// "1.10" and "1.9" the blocks are "1"/"1", "."/"." and "10"/"9", giving 1, so 1.10
            /// sorts after 1.9.
            /// </summary>
            public int Compare(T t1, T t2)
            {
                string[] strArr = new string[] { t1.ToString(), t2.ToString() };
                enums = new IEnumerator<char>[] { strArr[0].GetEnumerator(),
                    strArr[1].GetEnumerator() };

                // Each enumerator is advanced once so getNextBlock can start from Current; an
                // empty string gives false and skips the loop.
                var expect = new [] { enums[0].MoveNext(),
                    enums[1].MoveNext() };
                while (expect[0] && expect[1])
                {
                    var blocks = new string[] { getNextBlock(0),
                        getNextBlock(1) };
                    int result = (typeNum[0] && typeNum[1])
                        ? (int.Parse(blocks[0]) - int.Parse(blocks[1]))
                        : blocks[0].CompareTo(blocks[1]);
                    if (result != 0)
                    {
                        return result;
                    }
                    expect[0] = (enums[0] != null);
                    expect[1] = (enums[1] != null);
                }
                // '2' longer than '1'
                return expect[0] ? 1 : (expect[1] ? -1 : 0);
            }

            /// <summary>
            /// Collects Current plus every following character of the same kind, leaving the
            /// enumerator on the first character of the next block. For "ab12" the first call gives
            /// "ab", the second "12", after which the slot is nulled.
            /// </summary>
            private string getNextBlock(int index)
            {
                var em = enums[index];

                char ch = em.Current;
                string str = new string(ch, 1);

                bool isNum = (typeNum[index] = Char.IsDigit(ch));

                bool expect;
                while ((expect = em.MoveNext())
                    && (isNum == Char.IsDigit(ch = em.Current)))
                {
                    str += ch;
                }

                if (!expect)
                {
                    enums[index] = null;
                }
                return str;
            }
        }

        // Search the registry for installed copies of the product
        private void FindProducts(MainViewModel model)
        {
            const string productId = "68edeca7-1ece-11b2-a513-a94662430643";
            // Lowercased here and compared with each registry value lowercased, so the bundle
            // match ignores case.
            string bundleUpgradeCode = model.GetBundleUpgradeCode().ToLower();
            Products.Clear();
            const string uninstallPath = @"SOFTWARE\Microsoft\Windows\" +
                @"CurrentVersion\Uninstall";

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                uninstallPath))
            {
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey subKey = key.OpenSubKey(name))
                    {
                        bool isPatch = false;
                        // Check if product to be searched
                        object id = subKey.GetValue("ProductID");
                        // && binds tighter than ||, so an entry matches by exact ProductID or else
                        // by any BundleUpgradeCode value equal to the model's code. isPatch is set
                        // only in the second branch, so a ProductID match keeps it false.
                        if (id is string && ((string)id).Equals(productId) ||
                            ((id = subKey.GetValue(
                            "BundleUpgradeCode")) is string[] && (isPatch =
                            ((string[])id).Any(c => c.ToLower().Equals(
                            bundleUpgradeCode)))))
                        {
                            // Set product data
                            string productName = (string)subKey.GetValue(
                                "DisplayName");
                            string productVersion = (string)subKey.GetValue(
                                "DisplayVersion");
                            // An entry whose DisplayVersion is missing or not a
                            // Version, such as "2", is skipped.
                            if (!Version.TryParse(productVersion, out Version version))
                            {
                                continue;
                            }
                            // Parse command string
                            string temp = (string)subKey.GetValue(
                                "UninstallString");
                            int first = temp.IndexOf('"');
                            int second = temp.IndexOf('"', first + 1);
                            string uninstallString = temp.Substring(
                                first + 1, second - first - 1);
                            // Bundle matches get /uninstall /quiet and their BundleProviderKey;
                            // ProductID matches get -i silent and no bundle id.
                            string uninstallArgs = isPatch ? "/uninstall " +
                                "/quiet" : "-i silent";
                            string bundleId = isPatch ? (string)subKey.
                                GetValue( "BundleProviderKey") : null;
                            string installLocation = (string)subKey.GetValue(
                                "InstallLocation");
                            Products.Add(new Product
                            {
                                Version = version,
                                Name = productName,
                                UninstallString = uninstallString,
                                UninstallArgs = uninstallArgs,
                                BundleId = bundleId,
                                Location = installLocation,
                                PackageType = PackageType.Product
                            });
                        }
                    }
                }
                // Sorted once after the scan, by the AlphaNumComparer order of each Product's
                // ToString() text.
                Products.Sort(new AlphaNumComparer<Product>());
            }
        }
    }
}
