/*
 * Starts the process either through InstallHelper's service handling or as a single-instance WPF
 * app. Main loads the stored data first, so the password dialog can tell first run from sign-in.
 * The UI starts only when InstallHelper reports NotHandled and no /td switch is given.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using Solmevel;
using Solmevel.ServiceProcess;
using Minolin.Talrilia.Face.Service;
using DeviceService=Minolin.Talrilia.Face.Service.MinolinTalriliaFaceService;

namespace Minolin.Talrilia.Face
{
   static class Program
   {
      public static App App;
      public static readonly Logger Logger=new Logger();
      public static readonly string AppKey=@"eroitybmoitjyhe";
      public static readonly InternalData InternalData=new InternalData();
      public static bool IsService=true;
      #region Entry Point
      [STAThread]
      static int Main(string[] args)
      {
         InternalData.LoadData();
         var result=InstallHelper.MakeSelfInstallableWithStatus<DeviceService>(args,Logger,"Calvitro Face Device Service",ServiceStartMode.Automatic,ServiceAccount.LocalSystem,"",null,null,false,true,false);
         Thread.CurrentThread.CurrentUICulture=Thread.CurrentThread.CurrentCulture;

         if(args.Select(n=>n.ToLower()).Any(n=>n=="/td"))
         {
            // The /td switch is matched case-insensitively, and the argument after it is the
            // folder. If /td is the last argument, args[tdIndex+1] throws, and the catch shows the
            // error in a message box.
            var tdIndex=args.Select(n=>n.ToLower()).IndexOf("/td");

            try
            {
               Minolin.Installer.InstallerHelper.SetFolderFullPermission(args[tdIndex+1],"everyone");
            }
            catch (Exception ex)
            {
               MessageBox.Show(String.Format("Set Permission Error Message:{0}",ex.Message));
            }
         }
         else if(result==InstallHelper.ExitCode.NotHandled)
         {
            IsService=false;
            ProgramHelper.OnNotifyNewInstance+=ProgramHelper_OnNotifyNewInstance;
            if (ProgramHelper.CheckForSingleInstanceAndNotify(AppKey))
            {
               Logger.Prefix="UI";
               App=new App();
               App.Run();
            }
         }
         return (int)result;
      }

      private static void ProgramHelper_OnNotifyNewInstance(object sender,OnNotifyEventArgs e)
      {
         // Invoke runs the activation on App's dispatcher thread, which owns MainWindow.
         App.Dispatcher.Invoke(()=>App.MainWindow.Activate());
      }
      #endregion
   }
}
