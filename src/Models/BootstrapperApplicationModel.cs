using System;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace DorreRel.Models
{
    /// <summary>
    /// Simple model for BA engine which facilitates all communication between 
    /// bundle and BA forms.
    /// </summary>
    public class BootstrapperApplicationModel
    {
        /// <summary>
        /// Stored reference to the parent application for variable and control management.
        /// </summary>
        private readonly Application bsa;

        /// <summary>
        /// Bootstrapper Engine reference for internal commands.
        /// </summary>
        private readonly Engine engine;

        private IWin32Window _mWindow;

        private bool _mQuiet;

        /// <summary>
        /// IWin32Window wrapper of Application instance.
        /// </summary>
        public IWin32Window Window {
            get => _mWindow;
            private set => _mWindow = value;
        }

        /// <summary>
        /// Whether quiet mode is on, i.e. no user interactions
        /// </summary>
        public bool Quiet {
            get => _mQuiet;
            private set => _mQuiet = value;
        }

        /// <summary>
        /// Constructor to wrap bootstrapper event handlers and core Engine and
        /// Bootsrapper Application.
        /// </summary>
        /// <param name="bsa">Hosting BootstrapperApplication</param>
        /// <param name="installDir">User install path provided as command line argument or
        /// null for default install path</param>
        /// <param name="dtIconNeeded">Whether desktop icon should be created or not</param>
        /// <param name="quiet">Whether no user interaction is needed</param>
        public BootstrapperApplicationModel(Application bsa, string installDir, bool dtIconNeeded, bool quiet)
        {
            // Application implements IWin32Window, so the application itself serves as the window
            // wrapper.
            Window = bsa;
            this.bsa = bsa;
            engine = bsa.Engine;
            Quiet = quiet;
            // null keeps whatever INSTALLFOLDER the bundle already defines.
            if (installDir != null)
            {
                SetInstallFolder(installDir);
            }
            // DTICONNEEDED is always written, as 1 or 0, so the bundle never sees it unset from
            // here.
            SetDesktopIconNeeded(dtIconNeeded);
        }

        /// <summary>
        /// Get string variable for key 'WixBundleProviderKey'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetBundleId()
        {
            return bsa.GetStringVariable("WixBundleProviderKey");
        }

        /// <summary>
        /// Get string variable for key 'WixBundleVersion'
        /// </summary>
        /// <returns>the property string</returns>
        public Version GetBundleVersion()
        {
            return bsa.GetVersionVariable("WixBundleVersion");
        }

        /// <summary>
        /// Get numerical variable for key 'WixBundleInstalled'
        /// </summary>
        /// <returns>whether bundle is installed</returns>
        public bool IsBundleInstalled()
        {
            // Only the exact value 1 counts as installed, and a missing variable reads as 0.
            return bsa.GetNumericVariable("WixBundleInstalled") == 1;
        }

        /// <summary>
        /// Get string variable for key 'INSTALLFOLDER'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetInstallFolder()
        {
            return bsa.GetStringVariable("INSTALLFOLDER");
        }

        /// <summary>
        /// Sets string variable for key 'INSTALLFOLDER'
        /// </summary>
        /// <param name="folder">value to write</param>
        public void SetInstallFolder(string folder)
        {
            bsa.SetStringVariable("INSTALLFOLDER", folder);
        }

        /// <summary>
        /// Set numerical variable for key 'DTICONNEEDED'
        /// </summary>
        /// <param name="needed">iis desktop icon needed</param>
        public void SetDesktopIconNeeded(bool needed)
        {
            bsa.SetNumericVariable("DTICONNEEDED", needed ? 1 : 0);
        }

        /// <summary>
        /// Get string variable for key 'JVMPROGRAMPATH'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetJvmProgramPath()
        {
            return bsa.GetStringVariable("JVMPROGRAMPATH");
        }

        /// <summary>
        /// Get string variable for key 'JVMLIBRARYPATHS'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetJvmLibraryPaths()
        {
            return bsa.GetStringVariable("JVMLIBRARYPATHS");
        }

        /// <summary>
        /// Get string variable for key 'APPMAINCLASS'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetAppMainClass()
        {
            return bsa.GetStringVariable("APPMAINCLASS");
        }

        /// <summary>
        /// Get string variable for key 'BACKGROUNDSOURCE'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetBackgroundSource()
        {
            return bsa.GetStringVariable("BACKGROUNDSOURCE");
        }

        /// <summary>
        /// Get string variable for key 'WixBundleName'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetBundleName()
        {
            return bsa.GetStringVariable("WixBundleName");
        }

        /// <summary>
        /// Get string variable for key 'LicenseFileName'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetLicenseFileName()
        {
            return bsa.GetStringVariable("LicenseFileName");
        }

        /// <summary>
        /// Get string variable for key 'ReleaseFileName'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetReleaseFileName()
        {
            return bsa.GetStringVariable("ReleaseFileName");
        }

        /// <summary>
        /// Get string variable for key 'WixBundleTag'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetBundleTag()
        {
            return bsa.GetStringVariable("WixBundleTag");
        }

        /// <summary>
        /// Get string variable for key 'BundleUpgradeCode'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetBundleUpgradeCode()
        {
            return bsa.GetStringVariable("BundleUpgradeCode");
        }

        /// <summary>
        /// Get string variable for key 'ReleaseBaseName'
        /// </summary>
        /// <returns>the property string</returns>
        public string GetReleaseBaseName()
        {
            return bsa.GetStringVariable("ReleaseBaseName");
        }

        /// <summary>
        /// Simple wrapper to target BA result at bundle model
        /// </summary>
        public int FinalResult { get; set; }

        /// <summary>
        /// Forwarder to bundle Engine to plan the bundle for install or uninstall.
        /// </summary>
        /// <param name="action">Action to plan. <see cref="LaunchAction"/>.</param>
        public void PlanAction(LaunchAction action)
        {
            engine.Plan(action);
        }

        /// <summary>
        /// Forwarder to bundle Engine to execute planned actions and install or uninstall bundle.
        /// </summary>
        public void ApplyAction()
        {
            // Handle is IntPtr.Zero in quiet mode, because the window is never shown.
            engine.Apply(bsa.Handle);
        }

        /// <summary>
        /// Log messages
        /// </summary>
        /// <param name="message">The actual message</param>
        public void LogMessage(String message) {
            // Messages are dropped unless logging was switched on. The ">>>>>>>>>> " prefix
            // matches the lines Application writes itself.
            if (bsa.Logging)
            {
                engine.Log(LogLevel.Standard, ">>>>>>>>>> " + message);
            }
        }

        /// <summary>
        /// Shut down the Dispatcher and stop message event pumping.
        /// </summary>
        public void InvokeShutdown()
        {
            // This ends Dispatcher.Run in Application.Run, which then quits the engine with
            // FinalResult.
            bsa.Dispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Wrapper to components Dispatcher to invoke an action on the UI thread.
        /// </summary>
        /// <param name="action">Action to execute</param>
        /// <param name="args">Paramaters to run</param>
        public void InvokeAction(Action action, params object[] args)
        {
            // Dispatcher.Invoke is synchronous: the calling thread waits until the action has run
            // on the UI thread.
            bsa.Dispatcher.Invoke(action, args);
        }

        /// <summary>
        /// Attach an IBootstrapperEventHandler to the base application, dispatching all events to it's respective methods.
        /// </summary>
        /// <param name="handler">Event Handler to attach.</param>
        public void InitEventHandler(IBootStrapperEventHandler handler)
        {
            // Every += adds another subscription, so calling this twice with the same handler
            // makes each event reach it twice. Nothing here ever unsubscribes.
            bsa.LaunchApprovedExeComplete += handler.LaunchApprovedExeComplete;
            bsa.PlanMsiFeature += handler.PlanMsiFeature;
            bsa.PlanTargetMsiPackage += handler.PlanTargetMsiPackage;
            bsa.PlanCompatiblePackage += handler.PlanCompatiblePackage;
            bsa.PlanPackageBegin += handler.PlanPackageBegin;
            bsa.PlanRelatedBundle += handler.PlanRelatedBundle;
            bsa.PlanBegin += handler.PlanBegin;
            bsa.DetectComplete += handler.DetectComplete;
            bsa.DetectPackageComplete += handler.DetectPackageComplete;
            bsa.DetectMsiFeature += handler.DetectMsiFeature;
            bsa.DetectTargetMsiPackage += handler.DetectTargetMsiPackage;
            bsa.PlanPackageComplete += handler.PlanPackageComplete;
            bsa.DetectRelatedMsiPackage += handler.DetectRelatedMsiPackage;
            bsa.DetectPackageBegin += handler.DetectPackageBegin;
            bsa.DetectRelatedBundle += handler.DetectRelatedBundle;
            bsa.DetectPriorBundle += handler.DetectPriorBundle;
            bsa.DetectUpdateComplete += handler.DetectUpdateComplete;
            bsa.DetectUpdate += handler.DetectUpdate;
            bsa.DetectUpdateBegin += handler.DetectUpdateBegin;
            bsa.DetectForwardCompatibleBundle += handler.DetectForwardCompatibleBundle;
            bsa.DetectBegin += handler.DetectBegin;
            bsa.SystemShutdown += handler.SystemShutdown;
            bsa.Shutdown += handler.Shutdown;
            bsa.DetectCompatiblePackage += handler.DetectCompatiblePackage;
            bsa.PlanComplete += handler.PlanComplete;
            bsa.ApplyBegin += handler.ApplyBegin;
            bsa.ApplyPhaseCount += handler.ApplyPhaseCount;
            bsa.ExecutePackageComplete += handler.ExecutePackageComplete;
            bsa.ExecuteFilesInUse += handler.ExecuteFilesInUse;
            bsa.ExecuteMsiMessage += handler.ExecuteMsiMessage;
            bsa.Progress += handler.Progress;
            bsa.Error += handler.Error;
            bsa.ExecutePatchTarget += handler.ExecutePatchTarget;
            bsa.ExecutePackageBegin += handler.ExecutePackageBegin;
            bsa.ExecuteBegin += handler.ExecuteBegin;
            bsa.CacheComplete += handler.CacheComplete;
            bsa.CachePackageComplete += handler.CachePackageComplete;
            bsa.CacheVerifyComplete += handler.CacheVerifyComplete;
            bsa.CacheVerifyBegin += handler.CacheVerifyBegin;
            bsa.CacheAcquireComplete += handler.CacheAcquireComplete;
            bsa.ResolveSource += handler.ResolveSource;
            bsa.CacheAcquireProgress += handler.CacheAcquireProgress;
            bsa.CacheAcquireBegin += handler.CacheAcquireBegin;
            bsa.CachePackageBegin += handler.CachePackageBegin;
            bsa.CacheBegin += handler.CacheBegin;
            bsa.UnregisterComplete += handler.UnregisterComplete;
            bsa.UnregisterBegin += handler.UnregisterBegin;
            bsa.RegisterComplete += handler.RegisterComplete;
            bsa.RegisterBegin += handler.RegisterBegin;
            bsa.Elevate += handler.Elevate;
            bsa.Startup += handler.Startup;
            bsa.ExecuteComplete += handler.ExecuteComplete;
            bsa.LaunchApprovedExeBegin += handler.LaunchApprovedExeBegin;
            bsa.RestartRequired += handler.RestartRequired;
            bsa.ExecuteProgress += handler.ExecuteProgress;
            bsa.ApplyComplete += handler.ApplyComplete;
        }
    }
}
