/*
 * Builds the final wizard page, reporting whether the package action finished or was interrupted,
 * and closes the application when its only button is pressed. GetInstance keeps one shared
 * instance and rewrites its label, title and description on every call, so the same object serves
 * both outcomes.
 */
using System.Windows.Input;

namespace DorreRel.ViewModels
{
    public class EndViewModel : ViewModelBase
    {
        protected static EndViewModel instance;

        private string statusTitle;
        private string endDescription;

        /// <summary>
        /// A null message means success. With actionInMsg true and the action Install, a null
        /// message gives "Install completed." and "disk full" gives "Install failed: disk full.";
        /// with actionInMsg false the description is the message itself.
        /// </summary>
        public static EndViewModel GetInstance(MainViewModel model,
            bool actionInMsg, string message, int exitCode)
        {
            model.LogMessage("End View");
            if (instance == null)
            {
                instance = new EndViewModel(model, exitCode);
            }
            instance.NextLabel = (message == null) ? "Done" : "Close";
            instance.StatusTitle = (message == null)
                ? "has Completed"
                : "was Interrupted";
            instance.EndDescription = actionInMsg
                ? $"{model.CurrentPackageAction}" +
                        ((message == null) ? " completed"
                        : " failed: " + message) + "."
                : message;
            return instance;
        }

        public string StatusTitle
        {
            get { return this.statusTitle; }
            set { this.statusTitle = value; }
        }

        public string EndDescription
        {
            get { return this.endDescription; }
            set { this.endDescription = value; }
        }

        private EndViewModel(MainViewModel model, int exitCode)
            : base(model)
        {
            BackEnabled = false;
            NextEnabled = true;
            CancelEnabled = false;

            // exitCode is captured only when the instance is first built; later GetInstance calls
            // change the texts but not the code passed to Close.
            NextCommand = CreateCommand(model, null, delegate
                    {
                        model.Close(exitCode);
                    }, null);
        }

        public override ICommand[] GetActionCommands()
        {
            return new ICommand[] { NextCommand };
        }
        
        protected override ViewModelBase GetNextViewModel(MainViewModel model)
        {
            return null;
        }

        protected override ViewModelBase GetBackViewModel(MainViewModel model)
        {
            return null;
        }
    }
}
