/*
 * Command-line handler for /sccmd that starts or stops a Windows service. Process first raises
 * RequireValues so a subscriber can supply the command, service name and wait flag. Any slot that
 * is not filled with a value of the requested type is taken from the dash-separated argument
 * instead. It then opens a ServiceController and runs the command. Failures are logged into the
 * output buffer, and the method returns 0 on success or errorBaseCode plus 1, 2 or 3.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using System.Text;
namespace Solmevel.ServiceProcess
{
	public class ServiceProcessCommand : ICommandLineProcessor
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
				return new String[] { "sccmd" };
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
				string s = string.Concat("/sccmd:[cmd]-[Service Name]-wait    Executes service controller command specified by [cmd] on service specified by [Service Name]]",
				"\r\n\t[cmd]:\r\n\tstart     starts the service.\r\n\tstop      stops the service\r\nwait (optional) if used in parameter, application waits to service controller command executed");
				return s;
			}
		}

		int ICommandLineProcessor.Process(string arg, System.Text.StringBuilder output, int errorBaseCode)
		{
			string serviceName = null;
			string command = null;
			bool waitForDone = false;
			// The three requested types line up with the slots read below: command, service name
			// and wait flag.
			RequireValuesEventArgs rve = new RequireValuesEventArgs(new Type[3] { typeof(string),typeof(string), typeof(bool) });
			// The event is invoked without a null check, so a handler must be attached before
			// Process runs.
			prvRequireValues(this, rve);
			// For example, "stop-MyService-wait" gives command stop, service name MyService and
			// waitForDone true.
			string[] args = arg.Split('-');
			if (rve.RequiredValues[0] is string)
			{
				command = rve.RequiredValues[0] as string;
			}
			else if (args.Length > 0)
			{
				command = args[0];
			}
			else
			{
				output.AppendLine("Invalid argument provided value.");
				return errorBaseCode + 2;
			}
			if (rve.RequiredValues[1] is string)
			{
				serviceName = rve.RequiredValues[1] as string;
			}
			else if (args.Length > 1)
			{
				serviceName = args[1];
			}
			else
			{
				output.AppendLine("Invalid argument provided value.");
				return errorBaseCode + 2;
			}
			if(rve.RequiredValues[2] is bool)
			{
				waitForDone = (bool)rve.RequiredValues[2];
			}
			else if(args.Length > 2)
			{
				// Only the exact lowercase word wait turns waiting on.
				waitForDone = args[2] == "wait";
			}
			ServiceController sc = null;
			try
			{ sc = new ServiceController(serviceName); }
			catch(Exception e)
			{
				Logger.AddExceptionLog(output, "Service not found.", e);
				return errorBaseCode + 3;

			}
			try
			{
			// A command other than start or stop matches no case and falls through to return 0.
			switch (command)
			{
					case "start":
					sc.Start();
					// WaitForStatus without a timeout blocks until the service reaches that state.
					if (waitForDone) sc.WaitForStatus(ServiceControllerStatus.Running);
					break;
					case "stop":
					sc.Stop();
					if (waitForDone) sc.WaitForStatus(ServiceControllerStatus.Stopped);
					break;
				}
			}
			catch(Exception e)
			{
				Logger.AddExceptionLog(output, "Failed to execute command.", e);
				return errorBaseCode + 1;

			}
			return 0;
		}
	}
}
