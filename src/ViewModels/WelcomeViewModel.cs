/*
 * Builds the first install screen, whose headers include the product name, with Back disabled and
 * Next leading to the license screen.
 */
using System.Windows.Input;

namespace DorreRel.ViewModels
{
    /// <summary>
    /// First screen of an install. Next goes to the license agreement.
    /// </summary>
    public class WelcomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Created once per process. Later calls return this object, so its headers keep the
        /// product name read at the first call.
        /// </summary>
        private static WelcomeViewModel instance;

        public static WelcomeViewModel GetInstance(MainViewModel model)
        {
            // Logs on every call, including calls that return the cached instance.
            model.LogMessage("Welcome View");
            return instance ?? (instance = new WelcomeViewModel(model));
        }

        private WelcomeViewModel(MainViewModel model)
            : base(model)
        {
            HeaderTitle = "Welcome to the " + model.GetProductName() + " Setup Wizard";
            FirstHeader = "The Setup Wizard will install " + model.GetProductName() +
                " on your computer.";
            SecondHeader = "Click Next to continue or Cancel to exit the wizard.";
            BackEnabled = false;
            NextLabel = "Next";
            NextEnabled = true;
            CancelEnabled = true;

            NextCommand = CreateCommand(model, GetNextViewModel, null, null);
        }

        public override ICommand[] GetActionCommands()
        {
            return new ICommand[] { NextCommand };
        }

        protected override ViewModelBase GetNextViewModel(MainViewModel model)
        {
            return LicenseViewModel.GetInstance(model);
        }

        protected override ViewModelBase GetBackViewModel(MainViewModel model)
        {
            // No screen comes before this one, which matches BackEnabled being false.
            return null;
        }
    }
}
