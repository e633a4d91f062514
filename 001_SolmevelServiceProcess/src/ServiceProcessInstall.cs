/*
 * Command-line handler for /install that registers a service assembly through the installer tools.
 * A RequireValues subscriber may supply the path; otherwise the argument is used. When that is
 * empty, the path of the running executable is built from the application base directory and the
 * domain friendly name.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Configuration.Install;
namespace Solmevel.ServiceProcess
{
	public class ServiceProcessInstall : ICommandLineProcessor
	{
		private RequireValuesEventHandler prvRequireValues;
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
		string[] ICommandLineProcessor.QualifiedCommands
		{
			get
			{
				return new String[] { "install" };
			}
		}

		bool ICommandLineProcessor.IsAdminRequired
		{
			get
			{
				return true;
			}
		}

		string ICommandLineProcessor.HelpString
		{
			get
			{
				return "/install:[File Path] installs the service from [File Path] address";
			}
		}

		int ICommandLineProcessor.Process(string arg, System.Text.StringBuilder output, int errorBaseCode)
		{
			RequireValuesEventArgs rve = new RequireValuesEventArgs(new Type[1] { typeof(string) });
			// As in the service-command handler, the event is invoked directly, so a subscriber is
			// required.
			prvRequireValues(this, rve);
			if (rve.RequiredValues[0] is string)
			{
				arg = rve.RequiredValues[0] as string;
			}

			if (String.IsNullOrEmpty(arg))
			{
				arg = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;

			}
			try
			{
				ManagedInstallerClass.InstallHelper(new string[] { arg });
				return 0;
			}
			catch(Exception e)
			{
				Logger.AddExceptionLog(output, "Failed to install service.", e);
				// Install errors are logged into output and reported as errorBaseCode + 1.
				return errorBaseCode + 1;
			}
		}
	}
}
