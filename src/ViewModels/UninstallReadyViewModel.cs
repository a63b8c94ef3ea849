/*
 * Confirms an uninstall: its Uninstall button switches to the progress page, clearing the target
 * text, and then starts the model's uninstall. One instance is kept, but the product name is
 * refreshed on every visit.
 */
using System.Windows.Input;
using DorreRel.Utilities;

namespace DorreRel.ViewModels
{
    public class UninstallReadyViewModel : ViewModelBase
    {
        private static UninstallReadyViewModel instance;

        private string productName;

        public static UninstallReadyViewModel GetInstance(MainViewModel model)
        {
            model.LogMessage("Uninstall Ready View");
            if (instance == null)
            {
                instance = new UninstallReadyViewModel(model);
            }
            instance.ProductName = model.GetProductName();
            return instance;
        }

        public string ProductName
        {
            get { return this.productName; }
            set { this.productName = value; }
        }

        private UninstallReadyViewModel(MainViewModel model)
            : base(model)
        {
            // Back is disabled and no Back command is built, so this page has no way back.
            BackEnabled = false;
            NextLabel = "Uninstall";
            NextEnabled = true;
            CancelEnabled = true;

            // CreateCommand switches the view before running the action, so the progress page is
            // already current when the uninstall starts.
            NextCommand = CreateCommand(model, GetNextViewModel, delegate {
                    // Uninstall the given product
                    model.Uninstall();
                }, null);
        }

        public override ICommand[] GetActionCommands()
        {
            return new ICommand[] { NextCommand };
        }

        protected override ViewModelBase GetNextViewModel(MainViewModel model)
        {
            return ProgressViewModel.GetInstance(model,
                    PackageAction.Uninstall, true);
        }

        protected override ViewModelBase GetBackViewModel(MainViewModel model)
        {
            return null;
        }
    }
}
