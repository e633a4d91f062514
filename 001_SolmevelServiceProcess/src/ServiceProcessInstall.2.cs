/*
 * Runs the installers in the running executable when the "install" command is processed, passing
 * the executable's path to the .NET installer helper. Process first raises RequireValues so a
 * subscriber can supply one string value, then installs, and turns any exception into a logged
 * message and an error code.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.Configuration.Install;
using Solmevel.ServiceModel;
using Solmevel.ServiceProcess;

namespace Solmevel.ServiceProcess
{
    public class ServiceProcessInstall : ICommandLineProcessor
    {
        private event RequireValuesEventHandler prvRequireValues;
        event RequireValuesEventHandler ICommandLineProcessor.RequireValues
        {
            add
            {
                prvRequireValues += value;
            }
            remove
            {
                prvRequireValues -= value;
            }
        }

        string[] ICommandLineProcessor.QualifiedCommands { get { return new string[] { "install" }; } }
        bool ICommandLineProcessor.IsAdminRequired { get { return true; } }
        string ICommandLineProcessor.HelpString { get { return "/install"; } }
        int ICommandLineProcessor.Process(string arg, StringBuilder output, int errorBaseCode)
        {
            // Asks the subscriber for one string value; if it supplies a string in
            // RequiredValues[0], that string replaces arg.
            RequireValuesEventArgs args = new RequireValuesEventArgs(new Type[] { typeof(string) });
            prvRequireValues((ICommandLineProcessor)this, args);
            if (args.RequiredValues[0] is string)
            {
                arg = args.RequiredValues[0] as string;
            }

            try
            {
                string appBase = AppDomain.CurrentDomain.BaseDirectory;
                // The path is the base directory joined directly to the app domain's friendly
                // name, so it names the executable when that friendly name is its file name;
                // InstallHelper then runs the assembly's installers.
                ManagedInstallerClass.InstallHelper(new string[] { appBase + AppDomain.CurrentDomain.FriendlyName });
            }
            catch (Exception ex)
            {
                Logger.AddExceptionLog(output, "Failed to install service", ex);
                // Failure codes are offset from the caller's base, so base 100 gives 104; success
                // returns 0.
                return errorBaseCode + 4;
            }

            return 0;
        }
    }
}
