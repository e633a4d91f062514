/*
 * Holds process-wide state for the service: the logger, the IsStopping flag polled by worker
 * threads, and a traffic-type table built once from settings. Main hooks unhandled-exception
 * logging, then hands the args to MakeSelfInstallable with FaceService.
 */
using Solmevel;
using Solmevel.Localization;
using Solmevel.ServiceProcess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace Minolin.Face.Service {
    internal static class Program {
        internal const string LogFileName = "MinolinFaceService";
        /// <summary>
        /// Volatile because timer and device threads read it while OnStop sets it from another
        /// thread.
        /// </summary>
        internal volatile static bool IsStopping = false;
        /// <summary>
        /// Declared before the lookup and initialized before the static constructor body runs, so
        /// the constructor can log.
        /// </summary>
        internal readonly static Logger Logger = new Logger(LogFileName);
        private static readonly Dictionary<int, Minolin.Face.Socket.InOutMode> TrafficTypeLookup = new Dictionary<int, Minolin.Face.Socket.InOutMode>();
        static Program() {
            // Each entry has the form "id,mode", for example "3,Exit". The mode name is not
            // case-sensitive. Malformed entries are skipped quietly, and for duplicate ids the
            // first one wins.
            foreach (var item in Properties.Settings.Default.TrafficTypeLookup) {
                var xFields = item.Split(',');
                int xID;
                Minolin.Face.Socket.InOutMode xType;
                if (xFields.Length > 1 && int.TryParse(xFields[0], out xID) && Enum.TryParse(xFields[1], true, out xType)) {
                    Logger.AddLog(string.Format("Adding Traffic Type Lookup: {0} to {1}", xID, xType), Solmevel.LoggingLevel.Normal);
                    if (TrafficTypeLookup.ContainsKey(xID)) {
                        Logger.AddLog(string.Format("Duplicate Traffic Type Lookup: {0}", xID), Solmevel.LoggingLevel.Normal);
                    } else {
                        TrafficTypeLookup.Add(xID, xType);
                    }
                }
            }
        }
        /// <summary>
        /// Ids with no lookup entry map to Normal.
        /// </summary>
        internal static Minolin.Face.Socket.InOutMode GetInOutMode(int id) {
            // With entry "3,Exit", id 3 gives Exit and id 4 gives Normal.
            if (TrafficTypeLookup.ContainsKey(id)) {
                return TrafficTypeLookup[id];
            } else {
                return Minolin.Face.Socket.InOutMode.Normal;
            }
        }
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args) {
            // Attached first so exceptions during install or service runs are logged.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            InstallHelper.MakeSelfInstallable<FaceService>(args, Logger, "Minolin Face Service", ServiceStartMode.Automatic, ServiceAccount.LocalSystem);
            return 0;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // An exception object that is not an Exception is logged through its ToString text.
            if (e.ExceptionObject is Exception) {
                Program.Logger.AddLog("Unhandled Error", e.ExceptionObject as Exception, Solmevel.LoggingLevel.Normal);
            } else {
                Program.Logger.AddLog("Unhandled Error", Solmevel.LoggingLevel.Normal);
                Program.Logger.AddLog(e.ExceptionObject.ToString(), Solmevel.LoggingLevel.Normal);
            }
        }

    }
}
