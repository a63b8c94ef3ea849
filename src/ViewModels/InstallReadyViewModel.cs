/*
 * Holds the wizard's "ready to install" page state. One shared instance is built on the first
 * GetInstance call, and every later call reuses it and copies fresh values from MainViewModel.
 * Those values are the name of any product being uninstalled, the package label, the product name,
 * the install folder and two visibility flags. The Next command leads to the progress page with
 * the install action, and Back returns to the folder or license page depending on the package
 * type.
 */
using System.Windows;
using System.Windows.Input;
using DorreRel.Utilities;

namespace DorreRel.ViewModels
{
    /// <summary>
    /// This class contains the ViewModel for the InstallReadyPage.
    /// </summary>
    public class InstallReadyViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only on the first GetInstance call, so the constructor's headers and commands are
        /// built once, while the per-call properties below are overwritten on every call.
        /// </summary>
        private static InstallReadyViewModel instance = null;

        private string oldProductName;

        private string productLabel;

        private string productName;

        private string installFolder;

        private Visibility installing;

        private Visibility isUninstallingOld;

        /// <summary>
        /// The method that gets the instance of InstallReadyViewModel and
        /// initalizes it.
        /// </summary>
        /// <param name="model">The MainViewModel class, which contains 
        /// the View's DataContext.</param>
        /// <returns>Returns the InstallReadyViewModel, which contains
        /// the View's DataContext.</returns>
        public static InstallReadyViewModel GetInstance(MainViewModel model)
        {
            model.LogMessage("Install Ready View");
            if (instance == null)
            {
                instance = new InstallReadyViewModel(model);
            }
            // A null UninstallingProduct means nothing is being replaced, so the old name becomes
            // null and its row is Hidden, which in WPF still keeps its layout space, unlike
            // Collapsed.
            instance.OldProductName = model.UninstallingProduct == null ? null : model.UninstallingProduct.Name;
            instance.UninstallingOld = model.UninstallingProduct == null ?
                Visibility.Hidden : Visibility.Visible;
            // The label is the enum member's name; when an old product is being uninstalled it is
            // lowercased, so Product becomes "product".
            string label = model.CurrentPackageType.ToString();
            if (model.UninstallingProduct != null)
            {
                label = label.ToLower();
            }
            instance.ProductLabel = label;
            instance.ProductName = model.GetProductName();
            instance.InstallFolder = model.InstallFolder;
            // Only a Patch hides the installing element; every other package type shows it.
            instance.Installing = (model.CurrentPackageType == PackageType.Patch) ?
                Visibility.Hidden : Visibility.Visible;
            return instance;
        }

        public string OldProductName
        {
            get { return oldProductName; }

            set { oldProductName = value; }
        }

        public Visibility UninstallingOld
        {
            get { return isUninstallingOld; }

            set { isUninstallingOld = value; }
        }

        public string ProductLabel
        {
            get { return productLabel; }

            set { productLabel = value; }
        }

        public string ProductName
        {
            get { return productName; }

            set { productName = value; }
        }

        public string InstallFolder
        {
            get { return installFolder; }

            set { installFolder = value; }
        }

        public Visibility Installing
        {
            get { return installing; }
            set { installing = value; }
        }

        #region Constructors and Destructors

        /// <summary>
        /// The constructor of the InstallReadyViewModel class.
        /// </summary>
        /// <param name="model">The MainViewModel class, which contains 
        /// the View's DataContext.</param>
        private InstallReadyViewModel(MainViewModel model)
            : base(model)
        {
            // These texts are set once and kept for the life of the shared instance.
            HeaderTitle = "Ready to Install";
            FirstHeader = "Click Install to start installation, Back to change installation settings,";
            SecondHeader = "or Cancel to exit the wizard.";

            BackEnabled = true;
            NextLabel = "Install";
            NextEnabled = true;
            CancelEnabled = true;

            // The next-page factory, the install call and a null are handed to CreateCommand from
            // the base class, which decides when each runs.
            NextCommand = CreateCommand(
                model,
                GetNextViewModel,
                () => model.Install(),
                null);

            BackCommand = CreateCommand(
                model,
                GetBackViewModel,
                null,
                null);
        }
        #endregion
        #region Methods Implementing Abstracts for ViewModelBase
        /// <summary>
        /// Next is the only command reported as an action command; Back is left out.
        /// </summary>
        public override ICommand[] GetActionCommands()
        {
            return new[] { NextCommand };
        }
        #endregion

        protected override ViewModelBase GetNextViewModel(MainViewModel model)
        {
            return ProgressViewModel.GetInstance(model, PackageAction.Install, true);
        }

        /// <summary>
        /// Any package type other than Product, not only Patch, goes back to the license page.
        /// </summary>
        protected override ViewModelBase GetBackViewModel(MainViewModel model)
        {
            // A patch came from the license screen, as it has no folder screen.
            return (model.CurrentPackageType == PackageType.Product)
                ? (ViewModelBase) InstallFolderViewModel.GetInstance(model)
                : LicenseViewModel.GetInstance(model);
        }
    }
}
