using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DorreRel.Models;
using DorreRel.ViewModels;
using DorreRel.Views;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Linq;

[assembly: BootstrapperApplication(typeof(DorreRel.Application))]

namespace DorreRel
{
    /// <summary>
    /// Custom bootstrapper application
    /// </summary>
    public class Application : BootstrapperApplication, System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Window handle of the main view, used as parent when applying the bundle.
        /// </summary>
        private IntPtr _mHandle;

        /// <summary>
        /// Since we show a WPF UI from the bootstrapper we need to create a Dispatcher and start its message pump.
        /// </summary>
        private Dispatcher _mDispatcher;

        /// <summary>
        /// Logging switch set when passive input "l" or "log" are supplied in command line arguments
        /// </summary>
        private bool _mLogging;

        /// <summary>
        /// Window handle of the main view, used as parent when applying the bundle.
        /// </summary>
        public IntPtr Handle
        {
            get => _mHandle;
            private set => _mHandle = value;
        }

        /// <summary>
        /// Since we show a WPF UI from the bootstrapper we need to create a Dispatcher and start its message pump.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get => _mDispatcher;
            private set => _mDispatcher = value;
        }

        public bool Logging
        {
            get => _mLogging;
            private set => _mLogging = value;
        }

        /// <summary>
        /// Main entry point for the Bootstrapper Application.
        /// </summary>
        protected override void Run()
        {
            // MainView's resources are resolved through ResourceAssembly, so it is pointed at the
            // assembly that holds MainView. A value that is already set is left alone.
            if (System.Windows.Application.ResourceAssembly == null)
            {
                System.Windows.Application.ResourceAssembly = typeof(MainView).Assembly;
            }
            // Without administrator rights, this instance only relaunches itself elevated, waits
            // for that copy, and quits with its exit code. No UI is shown here.
            if (WindowsIdentity.GetCurrent() is var winId && winId != null
                    && new WindowsPrincipal(winId) is var principal
                    && !principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                int exitCode;
                var arguments = "";
                var head = "";
                try {
                    // Logging starts on when the engine was given a log path, and a log switch can
                    // still turn it on below.
                    Logging = GetStringVariable("WixBundleLog").Length > 0;
                    foreach (var arg in Environment.GetCommandLineArgs())
                    {
                        var childArg = arg;
                        // head holds the previous argument minus its switch character. After "-l"
                        // or "/log", this argument is the log path, and the child gets a "_2" name
                        // so both processes don't write one file. For example, "C:\t\setup.log"
                        // becomes "C:\t\setup_2.log".
                        if (head.Equals("l") || head.Equals("log"))
                        {
                            Logging = true;
                            childArg = Path.Combine(Path.GetDirectoryName(arg), Path.GetFileNameWithoutExtension(arg) + "_2" + Path.GetExtension(arg));
                        }
                        head = arg.Length > 0 ? arg.Substring(1) : "";
                        // Arguments containing a space, and empty ones, are wrapped in quotes so
                        // the child sees them as one argument.
                        var quoted = childArg.Contains(" ") || childArg.Length == 0 ? "\"" + childArg + "\"" : childArg;
                        // Arguments whose text after the switch character starts with "burn." are
                        // dropped. Everything else is joined with single spaces.
                        arguments += head.StartsWith("burn.") ? "" : ((arguments.Length > 0) ? " " : "") + quoted;
                    }
                    if (Logging)
                    {
                        Engine.Log(LogLevel.Standard, ">>>>>>>>>> Elevating Privilege");
                    }
                    var process = new Process();
                    process.StartInfo.FileName = GetStringVariable("WixBundleSourceProcessPath");
                    process.StartInfo.Arguments = arguments;
                    // The "runas" verb asks for elevation, so the user may see a consent prompt.
                    process.StartInfo.Verb = "runas";
                    process.Start();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                } catch (Exception ex) {
                    // Any failure to start or wait for the elevated copy is reported to the engine
                    // as -1.
                    exitCode = -1;
                    // A message containing "cancel" is taken as the user declining elevation, and
                    // no dialog is shown for it.
                    if (!ex.Message.Contains("cancel")) {
                        var msg = ex.ToString();
                        if (Logging)
                        {
                            Engine.Log(LogLevel.Standard, ">>>>>>>>>> Elevation failed: " + msg);
                        }
                        MessageBox.Show("Error occurred in start up:" + Environment.NewLine + msg);
                    }
                }
                Engine.Quit(exitCode);
            } else {
                var doUninstall = false;
                var quiet = false;
                var tstdir = false;
                String loadInstallFolder = null;
                String badInstallFolder = null;
                var makeDesktopShortcut = true;
                Logging = GetStringVariable("WixBundleLog").Length > 0;
                foreach (var arg in Environment.GetCommandLineArgs())
                {
                    // tstdir was set by a preceding "installdir" switch, so this argument is the
                    // folder. The folder is accepted only if it is not an existing file and is
                    // either missing or empty. Invalid path characters make FileInfo throw, and
                    // the folder is then recorded as bad.
                    if (tstdir)
                    {
                        tstdir = false;
                        try {
                            new FileInfo(arg);
                            if (File.Exists(arg))
                            {
                                throw new System.IO.IOException("Folder exists as a file");
                            }
                            if (Directory.Exists(arg) && Directory.GetFileSystemEntries(arg).Length > 0)
                            {
                                throw new System.IO.IOException("Folder exists and is not empty");
                            }
                            loadInstallFolder = arg;
                        }
                        catch (Exception ex) {
                            // A rejected folder is only logged, and INSTALLFOLDER keeps the bundle
                            // default. If "installdir" appears again, a later valid folder still
                            // wins.
                            badInstallFolder = "'" + arg + "': " + ex.Message;
                        }
                    }
                    else {
                        // Unknown switches are ignored, and so is the first character of every
                        // argument.
                        var head = arg.Length > 0 ? arg.Substring(1) : "";

                        if (head.Equals("uninstall"))
                        {
                            doUninstall = true;
                        }
                        else if (head.Equals("installdir"))
                        {
                            tstdir = true;
                        }
                        else if (head.Equals("nodticon"))
                        {
                            makeDesktopShortcut = false;
                        }
                        else if (head.Equals("quiet"))
                        {
                            quiet = true;
                        }
                        else if (head.Equals("l") || head.Equals("log"))
                        {
                            Logging = true;
                        }
                    }
                }

                // This must run before the model is created, because InvokeAction and
                // InvokeShutdown go through this Dispatcher.
                Dispatcher = Dispatcher.CurrentDispatcher;
                var model = new BootstrapperApplicationModel(this, loadInstallFolder, makeDesktopShortcut, quiet);
                if (loadInstallFolder != null)
                {
                    model.LogMessage("Using install folder '" + loadInstallFolder + "'");
                }
                else if (badInstallFolder != null)
                {
                    model.LogMessage("Invalid install folder " + badInstallFolder);
                }
                // Detect starts only after the model and view model exist, so anything they hook
                // up is in place before detect events arrive.
                var mainView = new MainView(new MainViewModel(model, doUninstall));
                model.LogMessage("Detecting Products");
                Engine.Detect();
                // In quiet mode no window is shown and Handle stays IntPtr.Zero, so Apply gets no
                // parent window.
                if (!quiet)
                {
                    model.LogMessage("Showing Views");
                    mainView.Show();
                    Handle = new WindowInteropHelper(mainView).Handle;
                }
                model.LogMessage("Starting Event Loop");
                // This blocks until InvokeShutdown is called, and FinalResult must be set before
                // then because it becomes the exit code.
                Dispatcher.Run();
                model.LogMessage("Exiting Application");
                Engine.Quit(model.FinalResult);
            }
        }

        /// <summary>
        /// Get variable by name and return as version.
        /// </summary>
        /// <param name="name">Key of variable to get</param>
        /// <returns>Version value of variable</returns>
        public Version GetVersionVariable(string name)
        {
            return Engine.VersionVariables[name];
        }

        /// <summary>
        /// Get variable by name and return as long numeric value.
        /// </summary>
        /// <param name="name">Key of variable to get</param>
        /// <returns>Numeric value of variable</returns>
        public long GetNumericVariable(string name)
        {
            // A missing numeric variable reads as 0.
            return Engine.NumericVariables.Contains(name) ? Engine.NumericVariables[name] : 0;
        }

        /// <summary>
        /// Set variable by name using numeric value.
        /// </summary>
        /// <param name="name">Key of variable to set</param>
        /// <param name="value">Value to set</param>
        public void SetNumericVariable(string name, long value)
        {
            Engine.NumericVariables[name] = value;
        }

        /// <summary>
        /// Get variable by name and return as resloved string.
        /// </summary>
        /// <param name="name">Key of variable to get</param>
        /// <returns>Resolved string of variable</returns>
        public string GetStringVariable(string name)
        {
            string value;
            // A missing or empty variable returns "". A non-empty value goes through FormatString,
            // so embedded [Variable] references are resolved.
            if (Engine.StringVariables.Contains(name) && (value = Engine.StringVariables[name]).Length > 0)
            {
                return Engine.FormatString(value);
            }
            return "";
        }

        /// <summary>
        /// Set variable by name using string value.
        /// </summary>
        /// <param name="name">Key of variable to set</param>
        /// <param name="value">Value to set</param>
        public void SetStringVariable(string name, string value)
        {
            Engine.StringVariables[name] = value;
        }
    }
}
