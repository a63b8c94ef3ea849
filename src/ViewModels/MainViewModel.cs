/*
 * Runs the user interface side of a WiX Burn bootstrapper: the engine raises events into the
 * handler methods here, and the class turns their results into screen changes, exit codes and
 * follow-up engine calls. Detection comes first. DetectRelatedBundle fills detectedProducts, then
 * DetectComplete uses that list to block duplicates, downgrades or patches with no target, or to
 * show the first screen. Install or Uninstall then starts planning; PlanRelatedBundle and
 * PlanComplete decide what is removed and whether to apply. ApplyComplete finishes the job: it
 * writes the launcher .ini, firewall rules and registry values, removes the replaced product's
 * folders and shows the end screen. The handlers share errorMsg and the cancelled/cancelAcked
 * pair, so an error or cancel raised early is reported at the end.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using DorreRel.Models;
using DorreRel.Utilities;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

using Forms = System.Windows.Forms;

namespace DorreRel.ViewModels
{
	/// <summary>
	/// Receives every engine callback through IBootStrapperEventHandler once the constructor has
	/// called model.InitEventHandler(this); handlers with empty bodies leave the engine's default
	/// result unchanged.
	/// </summary>
	public class MainViewModel : PropertyHandler, IBootStrapperEventHandler
	{
        private BootstrapperApplicationModel model;
        private string winTitle;
        /// <summary>
        /// Used as the rule-name prefix both when firewall rules are added in ApplyComplete and
        /// when they are deleted in DeleteUninstalledFolders, so the two names must stay identical.
        /// </summary>
        private string supportServiceName = "Productivity Support Service";
        /// <summary>
        /// Relative path; ApplyComplete joins it to the install folder to get the program path for
        /// the support service's firewall rules.
        /// </summary>
        private string supportServiceProg = Path.Combine("service", "ProductivityService.exe");
        private ViewModelBase _currentViewModel;
        private Boolean _busy;
        /// <summary>
        /// Filled only by DetectRelatedBundle, then read by DetectComplete to pick the first screen
        /// and by PlanRelatedBundle to pick which related bundles are removed.
        /// </summary>
        private List<Product> detectedProducts;
        /// <summary>
        /// Stays null until the first error is recorded; ApplyComplete treats null as "no error so
        /// far", so any recorded message blocks the post-install steps.
        /// </summary>
        private string errorMsg;
        /// <summary>
        /// Set by the user or by a failed uninstaller launch, and acted on later at the next
        /// CheckCancelState call; cancelAcked makes sure "cancelled by user" is added only once.
        /// </summary>
        private bool cancelled;
        private bool cancelAcked;
        /// <summary>
        /// ProductCode of the product a patch applies to, taken from a Dependent related bundle
        /// during detection; UpdatePatchTargetVersion writes to that product's Uninstall registry
        /// key.
        /// </summary>
        private string patchTargetId;

        public string WinTitle
        {
            get { return winTitle; }
            set
            {
                winTitle = value;
                OnPropertyChanged<string>(() => WinTitle);
            }

        }

        public ViewModelBase CurrentViewModel
        {
            get { return _currentViewModel; }
            set
            {
                _currentViewModel = value;
                OnPropertyChanged<ViewModelBase>(() => CurrentViewModel);
            }
        }

        /// <summary>
        /// Passes straight through to the model, so reading and writing this property uses whatever
        /// folder the model currently holds.
        /// </summary>
        public string InstallFolder
        {
            get { return model.GetInstallFolder(); }
            set { model.SetInstallFolder(value); }
        }

        public BitmapImage BackgroundImage { get; private set; }

        public Product UninstallingProduct { get; set; }

        public PackageAction CurrentPackageAction { get; private set; }

        public PackageType CurrentPackageType { get; set; }

        /// <summary>
        /// The setter does not raise PropertyChanged for Busy; it asks each action command of the
        /// current screen to re-query CanExecute, so buttons enable or disable as the busy state
        /// changes.
        /// </summary>
        public Boolean Busy
        {
            get { return _busy; }
            set
            {
                // The notification is routed through model.InvokeAction because Busy is also set
                // from engine callbacks; only commands that are DelegateCommand are notified, and
                // others are skipped.
                _busy = value;

                // if actions become in valid during install
                model.InvokeAction(
                () =>
                {
                    if (CurrentViewModel != null)
                    {
                        ICommand[] commands = CurrentViewModel.GetActionCommands();
                        if (commands != null)
                        {
                            foreach(ICommand c in commands) {
                                DelegateCommand dc = c as DelegateCommand;
                                if (dc != null) { dc.OnCanExecuteChanged(); }
                            }
                        }
                    }
                });
            }
        }

        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Close casts these to int for the process exit code, so their values follow declaration
        /// order, from Success = 0 to InvalidInvocation = 4. A quiet apply can instead exit with
        /// the raw engine status.
        /// </summary>
        public enum ExitType
        {
            Success,
            Cancelled,
            Duplicate,
            NoTarget,
            InvalidInvocation
        }

        /// <summary>
        /// Builds the background image from an embedded resource, fixes the action and package
        /// type, and registers this object with the model last, so any event it delivers finds
        /// detectedProducts and CancelCommand already set up.
        /// </summary>
        public MainViewModel(BootstrapperApplicationModel model, Boolean uninstalling)
        {
			this.model = model;

			// Manifest resource names use dots for folders. Namespace "DorreRel.ViewModels" with
			// source "Images\bg.png" gives "DorreRel.Images.bg.png". A namespace with no dot gives
			// an empty prefix.
			string assemblyName = this.GetType().Namespace;
			string resource = assemblyName.Substring(0, (assemblyName.IndexOf(".") + 1)) +
				model.GetBackgroundSource().Replace("\\", ".");
			BackgroundImage = new BitmapImage();
			BackgroundImage.BeginInit();
			BackgroundImage.StreamSource =
				Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
			BackgroundImage.EndInit();

			this.detectedProducts = new List<Product>();
            this.CurrentPackageAction = uninstalling ? PackageAction.Uninstall : PackageAction.Install;
            // A non-empty bundle tag marks this bundle as a patch; the tag holds the version of
            // the product it targets, which DetectRelatedBundle and ApplyComplete parse.
            this.CurrentPackageType = model.GetBundleTag().Length > 0 ?
                PackageType.Patch : PackageType.Product;
            _busy = false;

            // Cancel goes through WarnAndClose, which only sets a flag while busy and otherwise
            // asks for confirmation before shutting down.
            CancelCommand = new DelegateCommand(() => WarnAndClose());

            this.model.InitEventHandler(this);
        }

        /// <summary>
        /// These pass-throughs let the screen view models read bundle data and log through this
        /// object.
        /// </summary>
        public string GetProductName() { return model.GetBundleName(); }
        public string GetLicenseFileName() { return model.GetLicenseFileName(); }
        public string GetReleaseFileName() { return model.GetReleaseFileName(); }
        public string GetBundleUpgradeCode() { return model.GetBundleUpgradeCode(); }
        public Forms.IWin32Window GetWindow() { return model.Window; }
        public void LogMessage(string message) { model.LogMessage(message); }

        /// <summary>
        /// Sets Busy before any planning. When the product being replaced has no BundleId, its own
        /// uninstaller must run to completion first; otherwise the install is planned at once and
        /// the engine carries on through PlanRelatedBundle and PlanComplete.
        /// </summary>
        public void Install()
        {
            Busy = true;
            if (UninstallingProduct != null && UninstallingProduct.BundleId == null)
            {
                // We don't want to block the UI, but we need to join
                // the uninstall data folder deletion with the install
                // of the most recent version. We'll launch a backround
                // thread
                Thread t = new Thread(() =>
                {
                    // Runs on the worker thread; the closing PlanAction call is marshalled back
                    // with model.InvokeAction, and planning happens even after a failed uninstall,
                    // because the cancel is picked up in PlanComplete.
                    String installFolder = InstallFolder;
                    // While waiting on the old uninstaller, the progress screen shows, for
                    // example, "App 1.0 uninstallation".
                    ProgressViewModel.GetInstance(this).TargetString = UninstallingProduct.Name + " uninstallation";
                    Process uninstProc = new Process();
                    uninstProc.StartInfo.FileName = UninstallingProduct.UninstallString;
                    uninstProc.StartInfo.Arguments = UninstallingProduct.UninstallArgs;
                    uninstProc.StartInfo.Verb = "runas";
                    try
                    {
                        uninstProc.Start();

                        // Wait for the uninstall of the previous version to finish
                        uninstProc.WaitForExit();
                    }
                    catch (Exception ouch)
                    {
                        // A declined elevation prompt, or an uninstaller that cannot start,
                        // cancels the install at PlanComplete.
                        AddErrorMsg("cannot uninstall " + UninstallingProduct.Name + ": " + ouch.Message);
                        // An uninstaller that exits with a failure code does not get here; only an
                        // exception from Start or WaitForExit sets the cancel flag.
                        cancelled = true;
                    }

                    // Install the most recent version
                    model.InvokeAction(() => { model.PlanAction(LaunchAction.Install); });
                });
                t.Start();
            }
            else
            {
                model.PlanAction(LaunchAction.Install);
            }
        }

        /// <summary>
        /// Installs the bundled driver with pnputil and waits for it to finish. Any exit code other
        /// than 0 or 259 is shown in a message box; for example, code 5 shows the Win32 text
        /// followed by "(0x5)".
        /// </summary>
        public void InstallUsbDriver()
        {
            try {
                string pnputil = @"C:\Windows\SysNative\pnputil.exe"; // For 64-bit OS
                if (!File.Exists(pnputil))
                {
                    pnputil = @"C:\Windows\System32\pnputil.exe"; // For 32-bit OS
                }
                Process usbInstProc = new Process();
                usbInstProc.StartInfo.FileName = pnputil;
                // The .inf path is wrapped in quotes so an install folder containing spaces
                // reaches pnputil as one argument.
                usbInstProc.StartInfo.Arguments = "-i -a \"" + model.GetInstallFolder() + @"\data\usb\adcup.inf" + "\"";
                usbInstProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                usbInstProc.Start();
                usbInstProc.WaitForExit();
                int statusCode = usbInstProc.ExitCode;
                if (statusCode != 0 && statusCode != 259) // ERROR_NO_MORE_ITEMS
                {
                    Forms.MessageBox.Show(GetWindow(), "Driver installation finished with message: " +
                        new Win32Exception(statusCode).Message + "(0x" + statusCode.ToString("x") + ")");
                }
            }
            catch (Exception ouch)
            {
                // In quiet mode an exception here is neither logged nor shown, and the caller goes
                // on to close with Success.
                if (!model.Quiet)
                {
                    string errorMessage = "Cannot install USB driver: ";
                    LogMessage(errorMessage + Environment.NewLine + ouch.ToString());
                    Forms.MessageBox.Show(GetWindow(), errorMessage + ouch.Message);
                }
            }
        }

        public void Uninstall()
        {
            Busy = true;
            model.PlanAction(LaunchAction.Uninstall);
        }

		/// <summary>
		/// Records the exit code on the model before asking it to shut down; callers pass an
		/// ExitType value or a raw engine status.
		/// </summary>
		public void Close(int exitCode)
		{
			LogMessage("Shutdown");
			model.FinalResult = exitCode;

			model.InvokeShutdown();
		}

		/// <summary>
		/// Skips the confirmation dialog when the end screen is already showing, so it closes at
		/// once with the Cancelled code of 1.
		/// </summary>
		public void WarnAndClose()
		{
			if (Busy)
			{
				// Nothing stops here. The engine is cancelled at the next ExecutePackageBegin,
				// ExecutePackageComplete or PlanComplete, when CheckCancelState returns true.
				cancelled = true;
			}
			else if (CurrentViewModel is EndViewModel ||
                     Forms.MessageBox.Show(GetWindow(), "Are you sure you want to quit?", "Cancel",
                        Forms.MessageBoxButtons.YesNo) == Forms.DialogResult.Yes)
			{
				LogMessage("Cancelled");
				Close((int)ExitType.Cancelled);
			}
		}

        /// <summary>
        /// Appends one line to errorMsg. Only the first code is used; for example,
        /// AddErrorMsg("cannot verify package X", 2) gives "cannot verify package X - " followed by
        /// the Win32 message for 2 and "(0x2)".
        /// </summary>
        private void AddErrorMsg(string msg, params int[] codes)
        {
            if (codes.Length > 0) {
                msg = msg + " - " + new Win32Exception(codes[0]).Message + "(0x" + codes[0].ToString("x") + ")";
            }
            // Earlier messages are kept and the new one goes on a new line, so several package
            // failures all reach the end screen.
            errorMsg = (errorMsg != null ? errorMsg + System.Environment.NewLine : "") + msg;
        }

        /// <summary>
        /// Returns the cancel flag and, the first time it sees a cancel, records "cancelled by
        /// user"; later calls return true without adding the text again.
        /// </summary>
        private bool CheckCancelState()
        {
            if (cancelled)
            {
                if (!cancelAcked)
                {
                    AddErrorMsg("cancelled by user");
                }
                cancelAcked = true;
            }   
            return cancelled;
        }

        /// <summary>
        /// Only works when UninstallingProduct is set; each delete failure is logged and does not
        /// stop the next step.
        /// </summary>
        private void DeleteUninstalledFolders()
        {
            if (UninstallingProduct != null)
            {
                string productFolder = UninstallingProduct.Location;
                try
                {
                    System.IO.Directory.Delete(productFolder, true);
                }
                catch (System.Exception)
                {
                    LogMessage("Unable to delete product folder: " + productFolder);
                }

                // The data folder mirrors the last two parts of the product location under
                // CommonApplicationData. For example, "C:\Apps\Suite\App 1.2\" has an empty file
                // name, so it is trimmed to "C:\Apps\Suite\App 1.2", giving dataPath "Suite" and
                // the target "<CommonApplicationData>\Suite\App 1.2".
                string dataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                try
                {
                    // remove the last \ or /
                    string trimmedProductFolder = System.IO.Path.GetFileName(productFolder).Equals(string.Empty)
                        ? System.IO.Path.GetDirectoryName(productFolder)
                        : productFolder;

                    // trim off the product folder
                    string dataPath = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(trimmedProductFolder));

                    // return the combined path
                    dataFolder = System.IO.Path.Combine(System.IO.Path.Combine(dataFolder, dataPath),
                        System.IO.Path.GetFileName(trimmedProductFolder));
                    System.IO.Directory.Delete(dataFolder, true);
                }
                catch (Exception)
                {
                    LogMessage("Unable to delete data folder: " + dataFolder);
                }

                // Remove firewall exceptions.  We can't tell the difference between a program
                // choosing not to use a rule vs USB/Driver not installed, so we're aggressive
                // at trying to delete the rules.  But, left over rules can't hurt.

                string deleteRuleFormat = "delete rule name=\"{0}\"";

                // These rule names match those built in ApplyComplete, "<name> <version>", but use
                // the old product's version; there is no message box, and a missing rule only
                // returns false.
                ExecuteFirewall(false, deleteRuleFormat, this.model.GetReleaseBaseName() + " " + UninstallingProduct.Version);
                ExecuteFirewall(false, deleteRuleFormat, this.supportServiceName + " " + UninstallingProduct.Version);
            }
        }

        /// <summary>
        /// Sets DisplayVersion on the patch target's Uninstall key. If the key does not exist,
        /// nothing is written; any exception, such as a denied write, is only logged.
        /// </summary>
        private void UpdatePatchTargetVersion(Version targetVer)
        {
            try
            {
                string unregKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + this.patchTargetId;
                using (RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(unregKey, true))
                {
                    if (uninstallKey != null)
                    {
                        uninstallKey.SetValue("DisplayVersion", targetVer.ToString());
                    }
                }
            }
            catch (Exception)
            {
                LogMessage("Unable to update DisplayVersion in registry");
            }
        }

        /// <summary>
        /// Runs "netsh advfirewall firewall" with the formatted arguments and returns true only for
        /// exit code 0. This lets the same call check whether a rule exists with "show rule" and
        /// add or delete one.
        /// </summary>
        private bool ExecuteFirewall(bool showingMsg, string format, params string[] args)
        {
            try
            {
                string netsh = @"C:\Windows\System32\netsh.exe";
                using (Process firewallProc = new Process())
                {
                    firewallProc.StartInfo.FileName = netsh;
                    // string.Format fills the placeholders in order; for example, "delete rule
                    // name=\"{0}\"" with "App 2.0" becomes delete rule name="App 2.0".
                    firewallProc.StartInfo.Arguments = "advfirewall firewall " + string.Format(format, args);
                    firewallProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    firewallProc.Start();
                    firewallProc.WaitForExit();
                    int statusCode = firewallProc.ExitCode;
                    // A non-zero exit shows a message box only when showingMsg is true, so failed
                    // lookups and deletions stay silent.
                    if (statusCode == 0) {
                        return true;
                    }
                    else if (showingMsg) {
                        Forms.MessageBox.Show(GetWindow(), "Firewall configuration finished with message: " +
                            new Win32Exception(statusCode).Message + "(0x" + statusCode.ToString("x") + ")");
                    }
                }
            }
            catch (Exception ouch)
            {
                if (showingMsg || !model.Quiet)
                {
                    string errorMessage = "Cannot configure firewall: ";
                    LogMessage(errorMessage + Environment.NewLine + ouch.ToString());
                    Forms.MessageBox.Show(GetWindow(), errorMessage + ouch.Message);
                }
            }
            return false;
        }

        #region Event Handlers

		public void ApplyBegin(object sender, ApplyBeginEventArgs args) {
            LogMessage("ApplyBegin: " + args.Result.GetTypeCode());
        }
        /// <summary>
        /// Finishes an apply. It first fills errorMsg when the engine failed without an earlier
        /// message. The post-install steps run only for a clean install: status 0 and no recorded
        /// error. Every other outcome, including cancels, failures and uninstalls, ends on the else
        /// branch with an exit code or the end screen.
        /// </summary>
        public void ApplyComplete(object sender, ApplyCompleteEventArgs args) {
            LogMessage("ApplyComplete: " + args.Status);

            this.Busy = false;

            // A cancel already adds its own text in CheckCancelState, and an earlier package error
            // is more specific, so the generic code text is only built when neither exists.
            if (!CheckCancelState() && args.Status != 0 && errorMsg == null) {
                errorMsg = "error code: " + args.Status + ", message: " + new Win32Exception(args.Status).Message;
            }

            // A zero status with errorMsg already set, for example from a failed cache or package
            // step, still goes to the error branch.
            if (this.CurrentPackageAction == PackageAction.Install &&
                args.Status == 0 &&
                errorMsg == null)
            {
                // For a patch, we have to update the target version to the patch version
                if (this.CurrentPackageType == PackageType.Patch)
                {
                    Version patchVer = this.model.GetBundleVersion();
                    Version patchTag = new Version(this.model.GetBundleTag());
                    Version patchedVer = new Version(patchTag.Major, patchTag.Minor,
                        patchVer.Build, patchVer.Revision);
                    UpdatePatchTargetVersion(patchedVer);
                }
                else
                {
                    // Write configuration file
                    try {
                        // Creates or overwrites "<ReleaseBaseName>.ini" in the install folder,
                        // with blank lines between its entries.
                        using (StreamWriter outputFile = new StreamWriter(
                            Path.Combine(this.model.GetInstallFolder(), this.model.GetReleaseBaseName() + ".ini")))
                        {
                            // Backslashes are doubled, so "C:\Java\bin\javaw.exe" is written as
                            // "C:\\Java\\bin\\javaw.exe".
                            outputFile.WriteLine("Vm=" + this.model.GetJvmProgramPath().Replace("\\", "\\\\"));
                            outputFile.WriteLine();
                            outputFile.WriteLine("Class-Path=" + this.model.GetJvmLibraryPaths());
                            outputFile.WriteLine();
                            outputFile.WriteLine("Main-Class=" + this.model.GetAppMainClass());
                            outputFile.WriteLine();
                            outputFile.WriteLine("Arguments=-Xmx1024m -Xss768k -Dsun.awt.keepWorkingSetOnMinimize=true -Dsun.java2d.d3d=false -Dhmisimulator.path=service -Dhmiserver.path=service -Djava.util.Arrays.useLegacyMergeSort=true");
                        }

                        // Add firewall exceptions

                        string firewallFormat = "add rule name=\"{0}\" dir={1} action=allow protocol={2}" +
                            " profile=any edge={3} description=\"{0}\" program=\"{4}\"";
                        string installFolder = this.model.GetInstallFolder();
                        Version versionNum = this.model.GetBundleVersion();
                        // ruleList and progList are matched by index: entry 0 is the main
                        // executable named after the release, and entry 1 is the support service.
                        string[] ruleList = new string[] {this.model.GetReleaseBaseName(), this.supportServiceName };
                        string[] progList = new string[] { Path.Combine(installFolder, ruleList[0] + ".exe"),
                            Path.Combine(installFolder, supportServiceProg) };

                        for (int i = 0; i < ruleList.Length; i++)
                        {
                            string ruleName = ruleList[i] + " " + versionNum;

                            // Rules are added only when "show rule" fails for the versioned name,
                            // so a reinstall of the same version does not create duplicates.
                            if (!ExecuteFirewall(false, "show rule name=\"{0}\"", ruleName))
                            {
                                string ruleProg = progList[i];
                                // Each missing program gets four rules: UDP and TCP, each inbound
                                // with edge=deferuser and outbound with edge=no. Failures show a
                                // message box but do not throw.
                                foreach (string ruleProto in new string[] {"udp", "tcp"})
                                {
                                    foreach (string[] ruleEdge in new string[][]
                                    {new string[] { "in", "deferuser" }, new string[] { "out", "no" }})
                                    {
                                        ExecuteFirewall(true, firewallFormat, ruleName, ruleEdge[0],
                                            ruleProto, ruleEdge[1], ruleProg);
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        // Reached by any exception in the .ini write or the firewall loop; the
                        // install still counts as successful.
                        string configError = "Error creating launcher config file. " +
                            "Application may not run correctly.";
                        LogMessage(configError);
                        Forms.MessageBox.Show(GetWindow(), configError);
                    }

                    // Record installation location in the registry
                    try {
                        string unregKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + this.model.GetBundleId();
                        using (RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(unregKey, true))
                        {
                            // If the key does not exist, OpenSubKey returns null and the call
                            // throws; the catch below then logs the failure.
                            uninstallKey.SetValue("InstallLocation", this.model.GetInstallFolder(), RegistryValueKind.String);
                        }
                    }
                    catch (System.Exception ouch) {
                        this.LogMessage("Error writing InstallLocation to registry: " + ouch.Message);
                    }
                }

                // A quiet install installs the USB driver and exits with Success; it does not
                // clear out the replaced product's folders.
                if (model.Quiet)
                {
                    InstallUsbDriver();
                    Close((int)ExitType.Success);
                }
                else
                {
                    // The release notes screen is shown only when it reports notes; otherwise the
                    // install end screen is shown.
                    DeleteUninstalledFolders();
                    ReleaseNotesViewModel releaseNotesScreen = ReleaseNotesViewModel.GetInstance(this);
                    if(releaseNotesScreen.NotesAvailable)
                    {
                        CurrentViewModel = releaseNotesScreen;
                    }
                    else
                    {
                        CurrentViewModel = InstallEndViewModel.GetInstance(this);
                    }
                }
            }
            else
            {
                if (CurrentPackageAction == PackageAction.Uninstall &&
                    args.Status == 0)
                {
                    // After a patch is removed, the target's DisplayVersion goes back to the patch
                    // tag, which is the target product's own version.
                    if (this.CurrentPackageType == PackageType.Patch)
                    {
                        // For patches, reset the related product version in the registry
                        Version rollbackVer = new Version(this.model.GetBundleTag());
                        UpdatePatchTargetVersion(rollbackVer);
                    }
                    DeleteUninstalledFolders();
                }
                // A quiet run exits with the engine status itself, so a failed apply returns its
                // Win32 code instead of an ExitType value.
                if (model.Quiet)
                {
                    Close(args.Status);
                }
                else
                {
                    CurrentViewModel = EndViewModel.GetInstance(this, true, errorMsg, args.Status);
                }
            }
        }

        /// <summary>
        /// The progress handlers only forward figures to the progress screen obtained from
        /// ProgressViewModel.GetInstance(this).
        /// </summary>
        public void ApplyPhaseCount(object sender, ApplyPhaseCountArgs args) {
            ProgressViewModel.GetInstance(this).PhaseCount = args.PhaseCount;
        }

        public void CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs args) { }

        public void CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs args) { }

        public void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs args) {
            ProgressViewModel.GetInstance(this).SetCacheProgress(args.OverallPercentage);
        }

        public void CacheBegin(object sender, CacheBeginEventArgs args) { }

        public void CacheComplete(object sender, CacheCompleteEventArgs args) { }

        public void CachePackageBegin(object sender, CachePackageBeginEventArgs args) { }

        /// <summary>
        /// Records the failure with its status code but leaves args.Result alone; the message
        /// appears at ApplyComplete.
        /// </summary>
        public void CachePackageComplete(object sender, CachePackageCompleteEventArgs args) {
            if (args.Status != 0)
            {
                AddErrorMsg("cannot resolve package " + args.PackageId, args.Status);
            }
        }

        public void CacheVerifyBegin(object sender, CacheVerifyBeginEventArgs args) { }

        /// <summary>
        /// Same as CachePackageComplete: the error is recorded and shown on the end screen after
        /// the apply.
        /// </summary>
        public void CacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs args) {
            if (args.Status != 0)
            {
                AddErrorMsg("cannot verify package " + args.PackageId, args.Status);
            }
        }

        public void DetectBegin(object sender, DetectBeginEventArgs args) { }

        public void DetectCompatiblePackage(object sender, DetectCompatiblePackageEventArgs args) { }

		/// <summary>
		/// Picks the first screen from what detection found. For an install it checks, in order:
		/// already installed, downgrade of a patch, patch with no target, and otherwise ready. For
		/// an uninstall it requires the bundle to be registered. Quiet runs close or plan directly
		/// instead of showing a screen.
		/// </summary>
		public void DetectComplete(object sender, DetectCompleteEventArgs args)
		{
            LogMessage("DetectComplete: " + args.Status);

            if(CurrentPackageAction == PackageAction.Install)
            {

                var currentVersion = model.GetBundleVersion();
                // && binds tighter than ||. The result is true when the bundle itself is
                // registered, when a product install found any matching related entry, or when a
                // patch install found a patch of exactly this version.
                Boolean alreadyInstalled = model.IsBundleInstalled() ||
                    CurrentPackageType == PackageType.Product && detectedProducts.Count > 0 ||
                    CurrentPackageType == PackageType.Patch && detectedProducts.Exists(p => {
                        return p.PackageType == PackageType.Patch &&
                            p.Version.Equals(model.GetBundleVersion());
                    });

                if (alreadyInstalled ||
                    CurrentPackageType == PackageType.Patch && detectedProducts.Exists(p =>
                    {
                        return p.PackageType == PackageType.Patch &&
                            p.Version.CompareTo(currentVersion) > 0;
                    }))
                {
                    if (model.Quiet)
                    {
                        Close((int)ExitType.Duplicate);
                    }
                    else if (alreadyInstalled) {
                        CurrentViewModel = EndViewModel.GetInstance(this, false, CurrentPackageType
                            + " '"+GetProductName()+"' exists on the computer and cannot be installed again.",
                            (int)ExitType.Duplicate);
                    }
                    else {
                        CurrentViewModel = EndViewModel.GetInstance(this, false, CurrentPackageType +
                            " '" + GetProductName() + "' cannot downgrade an existing patch.",
                            (int)ExitType.Duplicate);
                    }
                }
                else if (CurrentPackageType == PackageType.Patch && !detectedProducts.Exists(p =>
                {
                    return p.PackageType == PackageType.Product;
                }))
                {
                    // Reached when a patch install found no related product whose version equals
                    // the patch tag.
                    if (model.Quiet)
                    {
                        Close((int)ExitType.NoTarget);
                    }
                    else
                    {
                        CurrentViewModel = EndViewModel.GetInstance(this, false,
                            "Product does not exist for '" + GetProductName() + "' to patch.",
                            (int)ExitType.NoTarget);
                    }
                }
                else if (model.Quiet)
                {
                    // A quiet install skips the welcome screen and plans at once, without setting
                    // Busy.
                    model.PlanAction(LaunchAction.Install);
                }
                else
                {
                    CurrentViewModel = WelcomeViewModel.GetInstance(this);
                }
                WinTitle = "Installing " + model.GetReleaseBaseName() + " " + CurrentPackageType + " " + model.GetBundleVersion();
            }
            else
            {
                // Uninstall needs the bundle to be registered already; otherwise the run ends with
                // InvalidInvocation.
                if (model.IsBundleInstalled() == false)
                {
                    if (model.Quiet)
                    {
                        Close((int)ExitType.InvalidInvocation);
                    }
                    else
                    {
                        CurrentViewModel = EndViewModel.GetInstance(this, false,
                            "Please use Add/Remove Programs on the Control Panel to remove the product.",
                            (int)ExitType.InvalidInvocation);
                    }
                }
                else if (model.Quiet)
                {
                    model.PlanAction(LaunchAction.Uninstall);
                }
                else
                {
                    if (this.CurrentPackageType == PackageType.Product)
                    {
                        // Only an interactive product uninstall fills UninstallingProduct here,
                        // looked up by version, so that DeleteUninstalledFolders and
                        // PlanRelatedBundle know which product is being removed.
                        this.UninstallingProduct = InstallFolderViewModel.GetInstance(this).GetProduct(this.model.GetBundleVersion());
                    }
                    CurrentViewModel = UninstallReadyViewModel.GetInstance(this);
                }
                WinTitle = "Uninstalling " + model.GetReleaseBaseName() + " " + CurrentPackageType + " " + model.GetBundleVersion();
            }
        }

        public void DetectForwardCompatibleBundle(object sender, DetectForwardCompatibleBundleEventArgs args) { }

        public void DetectMsiFeature(object sender, DetectMsiFeatureEventArgs args) { }

        public void DetectPackageBegin(object sender, DetectPackageBeginEventArgs args) { }

        public void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs args) { }

        public void DetectPriorBundle(object sender, DetectPriorBundleEventArgs args) { }

        /// <summary>
        /// Classifies each related bundle against the running bundle and keeps only recognised
        /// ones. Detected products carry just Version, BundleId and PackageType; they have no name
        /// or location.
        /// </summary>
        public void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs args) {
            LogMessage("DetectRelatedBundle: " + String.Join("|", new string[]{
                args.ProductCode, args.Version.ToString(),
                args.RelationType.ToString(), args.BundleTag
            }));
            // Add the product to the list of detected packages. This is required
            // to identify if a related patch or product exists for a patch/product
            // installation. BundleTag is set based on the contents of the registry
            // value DisplayVersion (which is controlled by the installer build). 
            // bundleVersion is not set if the bundle already exists. As a result,
            // the bundleVersion is set to '0.0.0'. Since related bundles uses
            // "Version" field as UpgradeCode, use "ProductCode" field as bundle 
            // ID and "BundleTag" field as DisplayVersion registry entry value
            PackageType productType = PackageType.Unknown;
            if (CurrentPackageType == PackageType.Product)
            {
                if (args.RelationType == RelationType.Upgrade &&
                    this.model.GetBundleVersion().Equals(args.Version))
                {
                    productType = PackageType.Product;
                }
                else if (args.RelationType == RelationType.Patch &&
                    this.model.GetBundleVersion().ToString().Equals(args.BundleTag))
                {
                    productType = PackageType.Patch;
                }
            }
            else if (CurrentPackageType == PackageType.Patch) {
                // For a patch install, every Upgrade-related bundle is taken as another patch of
                // the same family, whatever its version.
                if (args.RelationType == RelationType.Upgrade) {
                    productType = PackageType.Patch;
                }
                else if (args.RelationType == RelationType.Dependent &&
                    this.model.GetBundleTag().Equals(args.Version.ToString()))
                {
                    // A Dependent bundle whose version string equals the patch tag is the product
                    // being patched; its ProductCode is kept for the registry updates.
                    this.patchTargetId = args.ProductCode;
                    productType = PackageType.Product;
                }
            }

            // Unknown means none of the rules matched, and the bundle is ignored.
            if (productType != PackageType.Unknown)
            {
                detectedProducts.Add(new Product()
                {
                    Version = args.Version,
                    BundleId = args.ProductCode,
                    PackageType = productType
                });
            }
        }

        public void DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs args) { }

        public void DetectTargetMsiPackage(object sender, DetectTargetMsiPackageEventArgs args) { }

        public void DetectUpdate(object sender, DetectUpdateEventArgs args) { }

        public void DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs args) { }

        public void DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs args) { }

        public void Elevate(object sender, ElevateEventArgs args) { }

        public void Error(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs args) { }

        public void ExecuteBegin(object sender, ExecuteBeginEventArgs args) { }

        public void ExecuteComplete(object sender, ExecuteCompleteEventArgs args) { }

        public void ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs args) { }

        public void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs args) { }

        public void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs args)
        {
            LogMessage("ExecutePackageBegin: " + args.PackageId);
            string stepName = args.PackageId;
            // Sets the progress label: package ids beginning with "{" show "removal of package",
            // "Jvm" shows "Java Runtime package", and any other id is shown as is.
            string progressTarget =
                stepName.StartsWith("{") ? "removal of" :
                stepName.Equals("Jvm") ? "Java Runtime" : stepName;
            ProgressViewModel.GetInstance(this).TargetString = progressTarget + " package";

            // Checked before each package, so a cancel during execute stops before the next
            // package starts.
            if (CheckCancelState())
            {
                args.Result = Result.Cancel;
            }
        }

        public void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs args) {
            LogMessage("ExecutePackageComplete: " + args.PackageId + "|" + args.Status);

            // A cancel takes precedence, so a package that failed after the user cancelled records
            // only the cancel text.
            if (CheckCancelState())
            {
                args.Result = Result.Cancel;
            }
            else if (args.Status != 0)
            {
                AddErrorMsg("cannot execute package " + args.PackageId, args.Status);
            }
        }

        public void ExecutePatchTarget(object sender, ExecutePatchTargetEventArgs args) { }

        public void ExecuteProgress(object sender, ExecuteProgressEventArgs args) {
            ProgressViewModel.GetInstance(this).SetExecuteProgress(args.OverallPercentage);
        }

        public void LaunchApprovedExeBegin(object sender, LaunchApprovedExeBeginArgs args) { }

        public void LaunchApprovedExeComplete(object sender, LaunchApprovedExeCompleteArgs args) { }

        public void PlanBegin(object sender, PlanBeginEventArgs args) { }

        public void PlanCompatiblePackage(object sender, PlanCompatiblePackageEventArgs args) { }

        /// <summary>
        /// Applies the plan unless a cancel is pending, for example from the user or from the
        /// failed launch of the old uninstaller. In that case it clears Busy and shows the end
        /// screen with the Cancelled code, and ApplyAction is never called.
        /// </summary>
        public void PlanComplete(object sender, PlanCompleteEventArgs args) {
            LogMessage("PlanComplete: " + args.Status);
            // In quiet mode a cancel here still only changes CurrentViewModel; Close is not
            // called.
            if (CheckCancelState())
            {
                this.Busy = false;
                CurrentViewModel = EndViewModel.GetInstance(this, true, errorMsg, (int)ExitType.Cancelled);
            }
            else
            {
               model.ApplyAction();
            }
        }

        public void PlanMsiFeature(object sender, PlanMsiFeatureEventArgs args) { }

        public void PlanPackageBegin(object sender, PlanPackageBeginEventArgs args) { }

        public void PlanPackageComplete(object sender, PlanPackageCompleteEventArgs args) { }

        /// <summary>
        /// During an install, a related bundle is removed only if it is the bundle being replaced
        /// or a detected patch. During a product uninstall, every related bundle found in
        /// detectedProducts is removed. All others get no request.
        /// </summary>
        public void PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs args)
        {
            LogMessage("PlanRelatedBundle: " + args.BundleId);
            if (this.CurrentPackageAction == PackageAction.Install)
            {
                // Remove the related bundle being replaced, as well as any
                // detected patch bundle with the same id

                string uninstallBundleId = this.UninstallingProduct == null ?
                    null : this.UninstallingProduct.BundleId;

                // && binds tighter than ||, so a detected patch with this id is removed even when
                // no product is being replaced.
                if (uninstallBundleId != null &&
                    args.BundleId.Equals(uninstallBundleId) ||
                    this.detectedProducts.Exists(p =>
                {
                    return (p.PackageType == PackageType.Patch) &&
                        p.BundleId.Equals(args.BundleId);
                }))
                {
                    args.State = RequestState.Absent;
                }
                else
                {
                    args.State = RequestState.None;
                }
            }
            else if (this.CurrentPackageType == PackageType.Product && this.detectedProducts.Find(product =>
            {
                // Only a product uninstall reaches this lookup; a patch uninstall requests nothing
                // from related bundles.
                return product.BundleId.Equals(args.BundleId);
            }) != null)
            {
                // Abort if the version has been detected, but is unchanged for
                // an uninstalled patch/update
                args.State = RequestState.Absent;
            }
            else
            {
                // Don't request an action
                args.State = RequestState.None;
            }
        }

        public void PlanTargetMsiPackage(object sender, PlanTargetMsiPackageEventArgs args) { }

        public void Progress(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ProgressEventArgs args) { }

        public void RegisterBegin(object sender, RegisterBeginEventArgs args) { }

        public void RegisterComplete(object sender, RegisterCompleteEventArgs args) { }

        /// <summary>
        /// Asks the engine to download a payload only when the local file is missing and a download
        /// source is given; otherwise the engine's default result stands.
        /// </summary>
        public void ResolveSource(object sender, ResolveSourceEventArgs args) {
            if (!File.Exists(args.LocalSource) && !String.IsNullOrEmpty(args.DownloadSource))
            {
                args.Result = Result.Download;
            }
        }

        public void RestartRequired(object sender, RestartRequiredEventArgs args) { }

        public void Shutdown(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ShutdownEventArgs args) { }

        public void Startup(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.StartupEventArgs args) { }

        public void SystemShutdown(object sender, SystemShutdownEventArgs args) { }

        public void UnregisterBegin(object sender, UnregisterBeginEventArgs args) { }

        public void UnregisterComplete(object sender, UnregisterCompleteEventArgs args) { }

        #endregion
    }
}
