/*
 * Holds what every wizard page shares: header texts, background image, the enabled state and label
 * of the Back, Next and Cancel buttons, and their commands. Subclasses supply the next and back
 * pages and their action commands; CreateCommand builds navigation commands that check a
 * condition, switch the model's current page and run an optional action.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using DorreRel.Utilities;

namespace DorreRel.ViewModels
{
    public abstract class ViewModelBase : PropertyHandler
    {
        private string headerTitle;
        private string firstHeader;
        private string secondHeader;
        private ImageSource backgroundImage;
        private bool backEnabled;
        private string nextLabel;
        private bool nextEnabled;
        private bool cancelEnabled;
        private ICommand backCommand;
        private ICommand nextCommand;
        private ICommand cancelCommand;

        /// <summary>
        /// Each page returns the page its Next or Back command goes to; pages that return null
        /// never pass that method to CreateCommand.
        /// </summary>
        protected abstract ViewModelBase GetNextViewModel(MainViewModel model);
        protected abstract ViewModelBase GetBackViewModel(MainViewModel model);

        public string HeaderTitle
        {
            get { return this.headerTitle; }
            set { this.headerTitle = value; }
        }

        public string FirstHeader
        {
            get { return this.firstHeader; }
            set { this.firstHeader = value; }
        }

        public string SecondHeader
        {
            get { return this.secondHeader; }
            set { this.secondHeader = value; }
        }

        public ImageSource BackgroundImage
        {
            get { return this.backgroundImage; }
            private set { this.backgroundImage = value; }
        }

        public bool BackEnabled
        {
            get { return this.backEnabled; }
            set { this.backEnabled = value; }
        }

        public string NextLabel
        {
            get { return this.nextLabel; }
            set { this.nextLabel = value; }
        }

        public bool NextEnabled
        {
            get { return this.nextEnabled; }
            set { this.nextEnabled = value; }
        }

        public bool CancelEnabled
        {
            get { return this.cancelEnabled; }
            set { this.cancelEnabled = value; }
        }

        public ICommand BackCommand
        {
            get { return this.backCommand; }
            set { this.backCommand = value; }
        }

        public ICommand NextCommand
        {
            get { return this.nextCommand; }
            set { this.nextCommand = value; }
        }

        public ICommand CancelCommand
        {
            get { return this.cancelCommand; }
            set { this.cancelCommand = value; }
        }

        /// <summary>
        /// Every page takes the model's background image and cancel command, so Cancel behaves the
        /// same on each page.
        /// </summary>
        protected ViewModelBase(MainViewModel model)
        {
            this.BackgroundImage = model.BackgroundImage;
            this.CancelCommand = model.CancelCommand;
        }

        public abstract ICommand[] GetActionCommands();


        // Create a delegate command that enables the command when the GUI
        // thread is not busy.  It also switches to the new view model after
        // executing and optional action
        protected delegate ViewModelBase ViewModelGetter(MainViewModel model);
        /// <summary>
        /// When run, the command does nothing if a condition is given and returns false; otherwise
        /// it sets the model's CurrentViewModel from viewModelGetter and then runs action, either
        /// of which may be null. Because the switch comes first, an action runs with the new page
        /// already current. The command can run only while model.Busy is false.
        /// </summary>
        protected DelegateCommand CreateCommand(MainViewModel model,
            ViewModelGetter viewModelGetter, Action action,
            Func<bool> condition)
        {
            return new DelegateCommand(delegate
            {
                if (condition == null || condition())
                {
                    if (viewModelGetter != null)
                    {
                        model.CurrentViewModel = viewModelGetter(model);
                    }
                    if (action != null)
                    {
                        action();
                    }
                }
            },
            delegate
            {
                return !model.Busy;
            });
        }
    }
}
