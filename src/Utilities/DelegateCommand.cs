using System;

namespace DorreRel.Utilities
{
    /// <summary>
    /// Helper base class for handling command logic for buttions within the presentation logic.
    /// </summary>
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        private readonly Action executionAction;
        private readonly Func<bool> canExecutePredicate;

        /// <summary>
        /// Initialisation class to set actions to perform and whether a developer controlled
        /// predicate can execute this command workflow.
        /// </summary>
        /// <param name="execute">Action to perform on command execution</param>
        public DelegateCommand(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initialisation class to set actions to perform and whether a developer controlled
        /// predicate can execute this command workflow.
        /// </summary>
        /// <param name="execute">Action to perform on command execution</param>
        /// <param name="canExecute">Predicate which controls whther this command can be performed.</param>
        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            // execute is required. canExecute may be null, and null means the command is always
            // executable.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.executionAction = execute;
            this.canExecutePredicate = canExecute;
        }

        /// <summary>
        /// UI thread attached event handler to indicate whther UI controls should be able to perform this command.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Invokes the CanExecuteChanged event to notify UI controls.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot leave a null reference.
            var changed = CanExecuteChanged;
            if (changed != null)
            {
                changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Indicates whether this command instance is in a workable state.
        /// </summary>
        /// <param name="parameter">Parameter to question pertainign to whether this command can be performed.</param>
        /// <returns>true if item can be executed, false if not</returns>
        public bool CanExecute(object parameter)
        {
            // parameter is ignored, and the answer comes only from the predicate.
            return this.canExecutePredicate == null ? true : this.canExecutePredicate();
        }

        /// <summary>
        /// Action to perform upon invokation, will throw InvalidOperationException if this command is in an invalid state.
        /// </summary>
        /// <param name="parameter">Parameter to question pertainign to whether this command can be performed.</param>
        public void Execute(object parameter)
        {
            // Execute re-checks the predicate and throws rather than silently doing nothing.
            if (!this.CanExecute(parameter))
            {
                throw new InvalidOperationException("The command is not valid for execution, check the CanExecute method before attempting to execute.");
            }

            this.executionAction();
        }
    }
}
