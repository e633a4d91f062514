/*
 * Entry point shared by the MinolinTalriliaDFaceService service and the desktop UI. Main first
 * passes the arguments to InstallHelper. Only a NotHandled result goes on to the code below.
 * There, a /td switch grants everyone full permission on the folder named by the next argument.
 * Otherwise stored data loads and one WPF App runs, while a later launch signals the running copy
 * to activate its main window. Logger, InternalData and App are static state read by the other
 * classes.
 */
using Solmevel;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Solmevel.ServiceProcess;
using System.ServiceProcess;
using Minolin.Talrilia.DFace.Service;
using Minolin.Installer;

namespace Minolin.Talrilia.DFace
{
    public static class Program
    {
        #region Public Fields
        public readonly static Solmevel.Logger Logger = new Solmevel.Logger();
        public readonly static string AppKey = "eroitybmoitjghyheewfr";
        public readonly static InternalData InternalData = new InternalData();
        public static App App;
        #endregion

        #region Methods
        [STAThread]
        private static int Main(string[] args)
        {
            // Main Culture For All Threads!
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;

            Logger.Prefix = "Service";
            // The result is both the gate for the code below and, without /installer, the exit
            // code.
            var result = InstallHelper.MakeSelfInstallableWithStatus<MinolinTalriliaDFaceService>(args, Logger, "Calvitro Delta Face Device Service", ServiceStartMode.Automatic, ServiceAccount.LocalSystem, managerWithoutSwitch: false);
            if (result == InstallHelper.ExitCode.NotHandled)
            {
                if (args.Any(n => n.ToLower() == "/td"))
                {
                    var condifgPosition = args.Select(n => n.ToLower()).IndexOf("/td");
                    try
                    {
                        // The folder path is the argument after /td. If /td is the last argument,
                        // the index goes out of range inside the try and the error is shown in the
                        // message box.
                        InstallerHelper.SetFolderFullPermission(args[condifgPosition + 1], "everyone");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format("Set Permission Error Message:{0}", ex.Message));
                    }
                }
                else
                {
                    InternalData.LoadData();
                    Logger.Prefix = "UI";
                    // The handler dereferences App and its MainWindow, so it relies on both having
                    // been set by the time a notification arrives.
                    ProgramHelper.OnNotifyNewInstance += ProgramHelper_OnNotifyNewInstance;
                    // A later copy only brings the running one to the front.
                    if (ProgramHelper.CheckForSingleInstanceAndNotify(AppKey))
                    {
                        App = new App();
                        App.Run();
                    }
                }
            }


            // With /installer the exit code is always 0; otherwise it is the InstallHelper result,
            // which is NotHandled after a UI or /td run.
            return args.Any(n => n.ToLower() == "/installer") ? 0 : (int)result;
        }

        private static void ProgramHelper_OnNotifyNewInstance(object sender, OnNotifyEventArgs e)
        {
            // WPF windows must be touched on their dispatcher's thread, so Activate is invoked
            // through App.Dispatcher.
            Program.App.Dispatcher.Invoke(new Action(() => Program.App.MainWindow.Activate()));
        }
        #endregion
    }
}
