using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Stubs;

namespace Host
{
    /// <summary>
    /// Does the part of Burn's managed host: creates the BA through BootstrapperCore, starts it and
    /// exits with the code it quits with. The switches of this process reach the BA as Burn's do.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var settings = ConfigurationManager.AppSettings;
            var variables = new Dictionary<string, object>();
            foreach (string key in settings.AllKeys)
            {
                if (key != "Packages")
                {
                    variables[key] = settings[key];
                }
            }
            // The elevation relaunch starts this host again.
            variables["WixBundleSourceProcessPath"] = Assembly.GetExecutingAssembly().Location;

            var engine = new BurnEngine(variables, settings["Packages"].Split(';'));
            var command = new Command();
            engine.Application = new BootstrapperApplicationFactory().Create(engine, ref command);
            engine.Application.OnStartup();
            return engine.WaitForQuit();
        }
    }
}
