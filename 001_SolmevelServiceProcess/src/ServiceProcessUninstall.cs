/*
 * Uninstalls the service when the "uninstall" command is processed, by running the .NET installer
 * helper with /u against the running executable. It follows the same steps as the install
 * processor: raise RequireValues for one string, run the helper, and map any exception to a logged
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
    public class ServiceProcessUninstall : ICommandLineProcessor
    {
        private event RequireValuesEventHandler prvRequireValues;
        event RequireValuesEventHandler ICommandLineProcessor.RequireValues
        {
            add { prvRequireValues += value; }
            remove { prvRequireValues -= value; }
        }

        string[] ICommandLineProcessor.QualifiedCommands { get { return new string[] { "uninstall" }; } }
        bool ICommandLineProcessor.IsAdminRequired { get { return true; } }
        string ICommandLineProcessor.HelpString { get { return "/uninstall uninstalls the service"; } }
        int ICommandLineProcessor.Process(string arg, StringBuilder output, int errorBaseCode)
        {
            RequireValuesEventArgs args = new RequireValuesEventArgs(new Type[] { typeof(string) });
            // Raising the event lets the handler place a string in RequiredValues[0]; any other
            // value leaves arg as it was passed.
            prvRequireValues((ICommandLineProcessor)this, args);
            if (args.RequiredValues[0] is string)
            {
                arg = args.RequiredValues[0] as string;
            }

            try
            {
                string appBase = AppDomain.CurrentDomain.BaseDirectory;
                // The /u switch makes InstallHelper run the assembly's installers in uninstall
                // mode; the executable path is built the same way as for install.
                ManagedInstallerClass.InstallHelper(new string[] { "/u", appBase + AppDomain.CurrentDomain.FriendlyName });
            }
            catch (Exception ex)
            {
                Logger.AddExceptionLog(output, "Failed to uninstall service", ex);
                // Uses the same offset of 4 as the install failure, so base 200 returns 204;
                // success returns 0.
                return errorBaseCode + 4;
            }

            return 0;
        }
    }
}
