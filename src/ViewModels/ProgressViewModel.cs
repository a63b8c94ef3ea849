/*
 * Shows install or uninstall progress as one percentage built from two phase values, with no
 * action buttons while it runs. One instance is kept, so the header chosen from the package action
 * at first construction stays for later calls; GetInstance can clear the target text when the
 * instance is reused.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DorreRel.Utilities;

namespace DorreRel.ViewModels
{
    class ProgressViewModel : ViewModelBase
    {
        private static ProgressViewModel instance;

        private int progress;
        private int cacheProgress;
        private int executeProgress;
        private string targetStr;
        private int phaseCount;

        public static ProgressViewModel GetInstance(MainViewModel model)
        {
            return GetInstance(model, model.CurrentPackageAction, false);
        }

        public static ProgressViewModel GetInstance(MainViewModel model,
            PackageAction pkgAction, bool clearTarget)
        {
            model.LogMessage("Progress View");
            if (instance == null)
            {
                instance = new ProgressViewModel(model, pkgAction);
            }
            if (clearTarget)
            {
                instance.TargetString = "";
            }
            return instance;
        }

        public int PhaseCount
        {
            get { return this.phaseCount; }
            set { this.phaseCount = value; }
        }

        public int PercProgress
        {
            get { return this.progress; }
            set
            {
                this.progress = value;
                OnPropertyChanged(() => PercProgress);
            }
        }

        public string TargetString
        {
            get { return this.targetStr; }
            set
            {
                this.targetStr = value;
                OnPropertyChanged(() => TargetString);
            }
        }

        private ProgressViewModel(MainViewModel model,
            PackageAction pkgAction)
            : base(model)
        {
            // The action name plus "ing": Install gives "Installing", Uninstall gives
            // "Uninstalling".
            HeaderTitle = $"{pkgAction}ing";
            BackEnabled = false;
            NextLabel = "Next";
            NextEnabled = false;
            CancelEnabled = true;
        }

        public override ICommand[] GetActionCommands()
        {
            // Returns null rather than an array, so no button commands are offered for this page.
            return null;
        }

        /// <summary>
        /// Both setters average the two phases: with PhaseCount 2, cache 100 and execute 50 give
        /// (100 + 50) / 2 = 75, truncated by integer division. PhaseCount must be set nonzero
        /// first, since zero makes the division throw.
        /// </summary>
        public void SetCacheProgress(int progress)
        {
            cacheProgress = progress;
            PercProgress = (cacheProgress + executeProgress) / PhaseCount;
        }

        public void SetExecuteProgress(int progress)
        {
            executeProgress = progress;
            PercProgress = (cacheProgress + executeProgress) / PhaseCount;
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
