/*
 * Entry point: with a "/td" argument it only sets full permission on the folder named by the next
 * argument and exits. Otherwise it loads the stored data, lets a single instance run and starts
 * the WPF application.
 */
using System;
using System.Linq;
using System.Threading;
using Minolin.Installer;
using Solmevel;

namespace Minolin.Talrilia.Fingerprint
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
			// The flag is matched without regard to case; a missing folder argument or a failed
			// permission call is swallowed, and the process returns either way.
			if (args.Any(n => n.ToLower() == "/td"))
			{
				var index = Solmevel.Extention.IndexOf(args.Select(n => n.ToLower()), "/td");
				try
				{
					InstallerHelper.SetFolderFullPermission(args[index + 1], "everyone");
				}
				catch (Exception)
				{
				}
				return;
			}
			InternalData.LoadData();
			Logger.Prefix = "UI";

			ProgramHelper.OnNotifyNewInstance += ProgramHelper_OnNotifyNewInstance;
			// A later copy only asks the running one to come to the front.
			if (!ProgramHelper.CheckForSingleInstanceAndNotify(AppKey, null))
				return;
			App = new App();
			App.Run();
		}

		static void ProgramHelper_OnNotifyNewInstance(object sender, OnNotifyEventArgs e)
		{
			// Activation goes through the application's dispatcher so the main window is used on
			// its own thread.
			App.Dispatcher.Invoke(() => App.MainWindow.Activate());
		}

		public readonly static Logger Logger = new Logger();
		public readonly static string AppKey = "eroitybmoitjfpyhe";
		public static App App;
		public readonly static InternalData InternalData = new InternalData();
	}
}
