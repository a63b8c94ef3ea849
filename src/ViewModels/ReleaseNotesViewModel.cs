/*
 * Shows the installed product's release notes after an install and then moves on to the closing
 * page. The notes are read once, when the single instance is built, from the help folder under the
 * model's install folder, so that folder must already be set in the model.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Input;
using DorreRel.Utilities;

namespace DorreRel.ViewModels
{
    class ReleaseNotesViewModel : ViewModelBase
    {
        private static ReleaseNotesViewModel instance;

        private string notes;
        private bool notesAvailable;

        public static ReleaseNotesViewModel GetInstance(MainViewModel model)
        {
            model.LogMessage("Release Note View");
            return instance ?? (instance = new ReleaseNotesViewModel(model));
        }

        public string Notes
        {
            get { return this.notes; }
            set { this.notes = value; }
        }

        public bool NotesAvailable
        {
            get { return this.notesAvailable; }
            private set { this.notesAvailable = value; }
        }

        private ReleaseNotesViewModel(MainViewModel model)
            : base(model)
        {
            // Read release note file
            string releasePath = Path.Combine(model.InstallFolder, "data");
            // The file is looked up as InstallFolder\data\help\ followed by the model's release
            // file name.
            releasePath = Path.Combine(releasePath, "help");
            string releaseFile = Path.Combine(releasePath,
                model.GetReleaseFileName());
            // Any exception while opening or reading, such as a missing file, is caught and
            // replaced by a fixed message, with NotesAvailable false so the view can tell the two
            // cases apart.
            try
            {
                using (var reader = new StreamReader(releaseFile,
                                Encoding.Default, true))
                {
                    Notes = reader.ReadToEnd();
                    NotesAvailable = true;
                }
            }
            catch (Exception)
            {
                Notes = "No release notes available.";
                NotesAvailable = false;
            }

            HeaderTitle = "Release Notes";
            FirstHeader = "Please read the release notes.";
            SecondHeader = "Click Next to continue or Cancel to exit the" +
                " wizard.";
            // Back is disabled and GetBackViewModel returns null; Next is the only command
            // offered.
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
            return InstallEndViewModel.GetInstance(model);
        }

        protected override ViewModelBase GetBackViewModel(MainViewModel model)
        {
            return null;
        }
    }
}
