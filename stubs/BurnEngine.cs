// Stand-in for the WiX v3 Burn engine, a Windows program that does not run here. It implements
// BootstrapperCore's IBootstrapperEngine so that the BA can be created and driven as Burn's
// managed host would: it holds the bundle's variables, resolves [Name] references in
// FormatString, writes Log lines to the console, runs Detect, Plan and Apply as a sequence of
// the BA's callbacks on a thread of its own, and records Quit's exit code for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Stubs
{
    public class BurnEngine : IBootstrapperEngine
    {
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        // HRESULT of ERROR_INSTALL_USEREXIT (1602), the status of an apply the BA cancelled.
        private const int E_USEREXIT = unchecked((int)0x80070642);

        // A variable holds a string, a long or a Version, and reads convert between them as Burn's
        // do. The dictionary is the caller's own, so it sees what the BA writes.
        private readonly IDictionary<string, object> variables;
        private readonly string[] packages;
        private readonly ManualResetEvent quit = new ManualResetEvent(false);
        private int exitCode;

        public BurnEngine(IDictionary<string, object> variables, params string[] packages)
        {
            this.variables = variables;
            this.packages = packages;
        }

        /// <summary>
        /// The BA whose callbacks Detect, Plan and Apply call, set by the host once it is created.
        /// </summary>
        public IBootstrapperApplication Application { get; set; }

        /// <summary>
        /// Blocks until the BA calls Quit and returns its exit code.
        /// </summary>
        public int WaitForQuit()
        {
            quit.WaitOne();
            return exitCode;
        }

        /// <summary>
        /// Like Burn, an operation returns at once and its callbacks follow on the engine's thread.
        /// </summary>
        private void OnEngineThread(ThreadStart callbacks)
        {
            new Thread(callbacks).Start();
        }

        public void Detect(IntPtr hwndParent)
        {
            OnEngineThread(() =>
            {
                long installed;
                Application.OnDetectBegin(GetVariableNumeric("WixBundleInstalled", out installed) == 0
                    && installed == 1, packages.Length);
                Application.OnDetectComplete(0);
            });
        }

        public void Plan(LaunchAction action)
        {
            OnEngineThread(() =>
            {
                Application.OnPlanBegin(packages.Length);
                Application.OnPlanComplete(0);
            });
        }

        /// <summary>
        /// Caches, then executes each package. A callback that answers Cancel stops the execution,
        /// and the apply completes with the user-exit status.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            OnEngineThread(() =>
            {
                Application.OnApplyBegin();
                Application.OnApplyPhaseCount(2);
                for (int percent = 0; percent <= 100; percent += 25)
                {
                    Application.OnCacheAcquireProgress("", "", percent, 100, percent);
                }
                int status = 0;
                for (int i = 0; i < packages.Length && status == 0; i++)
                {
                    if (Application.OnExecutePackageBegin(packages[i], true) == Result.Cancel
                        || Application.OnExecuteProgress(packages[i], 100, (i + 1) * 100 / packages.Length) == Result.Cancel
                        || Application.OnExecutePackageComplete(packages[i], 0, ApplyRestart.None, 0) == Result.Cancel)
                    {
                        status = E_USEREXIT;
                    }
                }
                Application.OnApplyComplete(status, ApplyRestart.None);
            });
        }

        private string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            object value;
            if (!variables.TryGetValue(wzVariable, out value))
            {
                return E_NOTFOUND;
            }
            string text = Text(value);
            if (wzValue == IntPtr.Zero || pcchValue <= text.Length)
            {
                pcchValue = text.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy(text.ToCharArray(), 0, wzValue, text.Length);
            Marshal.WriteInt16(wzValue, text.Length * 2, 0);
            return 0;
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            pllValue = 0;
            object value;
            if (!variables.TryGetValue(wzVariable, out value))
            {
                return E_NOTFOUND;
            }
            return long.TryParse(Text(value), NumberStyles.Integer, CultureInfo.InvariantCulture,
                out pllValue) ? 0 : E_INVALIDARG;
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            pqwValue = 0;
            object value;
            if (!variables.TryGetValue(wzVariable, out value))
            {
                return E_NOTFOUND;
            }
            Version version = value as Version;
            if (version == null && !Version.TryParse(Text(value), out version))
            {
                return E_INVALIDARG;
            }
            pqwValue = Engine.VersionToLong(Engine.NormalizeVersion(version));
            return 0;
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            variables[wzVariable] = llValue;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            variables[wzVariable] = Engine.LongToVersion(qwValue);
        }

        /// <summary>
        /// Each [Name] becomes the variable's text, and an unknown name becomes empty.
        /// </summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            string text = Regex.Replace(wzIn, @"\[([^\[\]]+)\]", match =>
            {
                object value;
                return variables.TryGetValue(match.Groups[1].Value, out value) ? Text(value) : "";
            });
            if (pcchOut <= text.Length)
            {
                pcchOut = text.Length;
                return E_MOREDATA;
            }
            wzOut.Clear().Append(text);
            return 0;
        }

        public void Log(LogLevel level, string wzMessage)
        {
            Console.WriteLine("[" + level + "] " + wzMessage);
        }

        public void Quit(int dwExitCode)
        {
            exitCode = dwExitCode;
            quit.Set();
        }

        public void GetPackageCount(out int pcPackages) { throw new NotSupportedException(); }
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotSupportedException(); }
        public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotSupportedException(); }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { throw new NotSupportedException(); }
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { throw new NotSupportedException(); }
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotSupportedException(); }
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { throw new NotSupportedException(); }
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { throw new NotSupportedException(); }
        public void CloseSplashScreen() { throw new NotSupportedException(); }
        public int Elevate(IntPtr hwndParent) { throw new NotSupportedException(); }
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { throw new NotSupportedException(); }
    }
}
