/*
 * Shows the license agreement text and keeps Next disabled until the user agrees. The text is read
 * once, when the single instance is built, from a file beside the running assembly; each visit
 * through GetInstance resets Agreed, so consent must be given again after going back. Next leads
 * to the folder page for product installs and straight to the ready page otherwise.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using DorreRel.Utilities;

namespace DorreRel.ViewModels
{
    public class LicenseViewModel : ViewModelBase
    {
        private static LicenseViewModel instance;

        private bool agreed;
        private String license;

        public static LicenseViewModel GetInstance(MainViewModel model)
        {
            model.LogMessage("License View");
            if (instance == null)
            {
                instance = new LicenseViewModel(model);
            }
            instance.Agreed = false;

            return instance;
        }

        public string License
        {
            get { return this.license; }
            set { this.license = value; }
        }

        public bool Agreed
        {
            get { return this.agreed; }
            set
            {
                this.agreed = value;
                // NextEnabled is tied to Agreed and notified here, since the base property raises
                // no notification of its own.
                NextEnabled = agreed;
                OnPropertyChanged(() => NextEnabled);
            }
        }

        private LicenseViewModel(MainViewModel model)
            : base(model)
        {
            // CodeBase is a URI, so its path is unescaped to turn sequences such as %20 back into
            // spaces before the directory is taken.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            // Read license file
            string licenseFile = Path.Combine(path, model.GetLicenseFileName());
            // true asks the reader to detect the encoding from a byte order mark, using
            // Encoding.Default when none is found.
            using (var reader = new StreamReader(licenseFile,
                    Encoding.Default, true))
            {
                License = reader.ReadToEnd();
            }

            HeaderTitle = "End-User License Agreement";
            FirstHeader = "Please read the following license agreement and" +
                " accept the terms.";
            BackEnabled = true;
            NextLabel = "Next";
            NextEnabled = true;
            CancelEnabled = true;

            NextCommand = CreateCommand(model, GetNextViewModel, null, null);
            BackCommand = CreateCommand(model, GetBackViewModel, null, null);
        }

        public override ICommand[] GetActionCommands()
        {
            return new ICommand[] { NextCommand };
        }

        protected override ViewModelBase GetNextViewModel(MainViewModel model)
        {
            return (model.CurrentPackageType == PackageType.Product)
                ? (ViewModelBase) InstallFolderViewModel.GetInstance(model)
                : InstallReadyViewModel.GetInstance(model);
        }

        protected override ViewModelBase GetBackViewModel(MainViewModel model)
        {
            return WelcomeViewModel.GetInstance(model);
        }
    }
}
