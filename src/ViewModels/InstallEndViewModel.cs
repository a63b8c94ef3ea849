/*
 * Shows the closing page after an install, naming the product and its folder, and ends the
 * application with a success code when Done is pressed. One instance is kept for the run, so the
 * product name, folder and Installing visibility are read from the model only once, at first
 * construction. Back returns to the release notes page.
 */
using System.Windows;
using System.Windows.Input;
using DorreRel.Utilities;

namespace DorreRel.ViewModels
{
    class InstallEndViewModel : ViewModelBase
    {
        private static InstallEndViewModel instance;

        private string productName;
        private string installFolder;
        private Visibility installing;

        public static InstallEndViewModel GetInstance(MainViewModel model)
        {
            model.LogMessage("Install End View");
            return instance ?? (instance = new InstallEndViewModel(model));
        }

        public string ProductName
        {
            get { return this.productName; }
            set { this.productName = value; }
        }

        public string InstallFolder
        {
            get { return this.installFolder; }
            set { this.installFolder = value; }
        }

        public Visibility Installing
        {
            get { return this.installing; }
            set { this.installing = value; }
        }

        private InstallEndViewModel(MainViewModel model)
            : base(model)
        {
            BackEnabled = true;
            NextLabel = "Done";
            NextEnabled = true;
            CancelEnabled = false;

            BackCommand = CreateCommand(model, GetBackViewModel, null, null);
            // Package types other than Product skip the driver step and close straight away with
            // the success exit code.
            NextCommand = CreateCommand(model, null, delegate {
                if (model.CurrentPackageType == PackageType.Product)
                {
                    // Launch the installer for the USB driver after closing
                    // this app
                    model.InstallUsbDriver();
                }
                model.Close((int)MainViewModel.ExitType.Success);
            }, null);

            ProductName = model.GetProductName();
            InstallFolder = model.InstallFolder;
            // Hidden, unlike Collapsed, keeps the element's layout space, so the page layout stays
            // the same for every package type.
            Installing = (model.CurrentPackageType == PackageType.Product)
                ? Visibility.Visible : Visibility.Hidden;
        }

        public override ICommand[] GetActionCommands()
        {
            return new ICommand[] { BackCommand, NextCommand };
        }

        protected override ViewModelBase GetNextViewModel(MainViewModel model)
        {
            return null;
        }

        protected override ViewModelBase GetBackViewModel(MainViewModel model)
        {
            return ReleaseNotesViewModel.GetInstance(model);
        }
    }
}
