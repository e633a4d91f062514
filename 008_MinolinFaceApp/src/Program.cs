/*
 * Starts the tray application. After a single-instance check, it builds the traffic-code lookup
 * from settings, loads the shared Settings, and loads compiled theme resources into a WPF
 * Application. The password dialog must then succeed before the tray icon is shown and the message
 * loop runs. The app stays alive with no windows open because shutdown is explicit, and in this
 * code only the tray Exit item calls it. The tray icon opens a single MainWindow tracked in
 * CurrentWindow, and CleanUp removes the icon on normal exit and on unhandled exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Threading;
using System.Xaml;
using SysImage = System.Drawing.Image;
using SysFont = System.Drawing.Font;
using System.Windows.Forms;
using System.Resources;
using ResourceManager = System.Resources.ResourceManager;
using System.IO.Pipes;
using Solmevel;
using Minolin.Face.Socket;
using System.Windows.Controls;
namespace Minolin.Face.App
{
    public static class Program
    {
        #region Fileds

        private const string MutexName = @"Local\Minolin@1393FaceApp";
        private const string LogFileName = "MinolinFaceApplication.log";

        /// <summary>
        /// Created in Main and shut down from the Exit menu item; CleanUp runs from its Exit event.
        /// </summary>
        private static System.Windows.Application App;
        private static NotifyIcon NotifyIcon;
        private static ContextMenuStrip ContextMenu;
        private static ResourceManager ResourceManager;
        /// <summary>
        /// The one open MainWindow, or null when none is open. It is set on first open and cleared
        /// by the window's Closed event.
        /// </summary>
        private static MainWindow CurrentWindow;
        /// <summary>
        /// Maps numeric traffic codes to InOutMode. It is filled once in Main before the app runs
        /// and afterwards is only read, by GetInOutMode.
        /// </summary>
        private static Dictionary<int, InOutMode> TrafficTypeLookup;

        /// <summary>
        /// Created first in Main so that later startup steps and SettingsWindow can log.
        /// </summary>
        internal static Logger Logger;

        #endregion

        #region Visual Part

        /// <summary>
        /// Builds the right-to-left tray menu and the tray icon. It needs ResourceManager, so Main
        /// calls it only after creating that and after a successful password check. Each image is
        /// copied into a new Bitmap before its stream is disposed, because an Image read from a
        /// stream needs that stream open for its whole lifetime.
        /// </summary>
        private static void InitializeNotifyIcon()
        {
            #region ContextMenuStrip
            ContextMenu = new ContextMenuStrip();
            ContextMenu.Font = new SysFont("Tahoma", 8);

            var closeMenuItem = new ToolStripMenuItem();
            var windowMenuItem = new ToolStripMenuItem();

            ContextMenu.Items.AddRange(new ToolStripItem[] { closeMenuItem, windowMenuItem });
            ContextMenu.ShowItemToolTips = false;
            ContextMenu.RightToLeft = RightToLeft.Yes;

            closeMenuItem.ShowShortcutKeys = false;
            closeMenuItem.Text = "خروج";
            closeMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            closeMenuItem.Click += ExitToolStripMenuItem_Click;
            using (var stream = ResourceManager.GetStream("images/close.png"))
            using (var image = SysImage.FromStream(stream))
                closeMenuItem.Image = new System.Drawing.Bitmap(image);

            windowMenuItem.ShowShortcutKeys = false;
            windowMenuItem.Text = "منوی اصلی";
            windowMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            windowMenuItem.Click += WindowToolStripMenuItem_Click;
            using (var stream = ResourceManager.GetStream("images/window.png"))
            using (var image = SysImage.FromStream(stream))
                windowMenuItem.Image = new System.Drawing.Bitmap(image);
            #endregion

            #region NotifyIcon
            NotifyIcon = new NotifyIcon();
            NotifyIcon.Text = "مدیر سرویس تشخیص چهره شرکت نمونه";

            using (var stream = ResourceManager.GetStream("icon/facedetection.ico"))
            {
                var icon = new System.Drawing.Icon(stream);
                NotifyIcon.Icon = icon;
            }

            NotifyIcon.ContextMenuStrip = ContextMenu;
            // Double-clicking the icon and clicking its balloon do the same as the main-menu item.
            NotifyIcon.DoubleClick += WindowToolStripMenuItem_Click;
            NotifyIcon.BalloonTipClicked += WindowToolStripMenuItem_Click;
            NotifyIcon.Visible = true;

            NotifyIcon.ShowBalloonTip(1, "مدیر سرویس تشخیص چهره شرکت نمونه", " ", ToolTipIcon.Info);
            #endregion
        }

        /// <summary>
        /// Opens at most one MainWindow; a later request activates the existing window instead of
        /// creating another.
        /// </summary>
        private static void WindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CurrentWindow == null)
            {
                CurrentWindow = new MainWindow();
                // Without this handler CurrentWindow would keep pointing at a closed window, and
                // later clicks would call Activate on it instead of opening a new one.
                CurrentWindow.Closed += CurrentWindow_Closed;
                CurrentWindow.Show();
            }
            else
            {
                CurrentWindow.Activate();
            }
        }

        private static void CurrentWindow_Closed(object sender, EventArgs e)
        {
            CurrentWindow = null;
        }

        #endregion

        private static void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Needed because ShutdownMode is OnExplicitShutdown, so closing windows never ends the
            // app. App_Exit then runs CleanUp.
            App.Shutdown();
        }

        [STAThread]
        public static void Main()
        {
            // The logger and the unhandled-exception handler are set up before anything else can
            // fail.
            Logger = new Logger(LogFileName);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // When the check returns false, Main returns at once and this process does nothing
            // more.
            if (ProgramHelper.CheckForSingleInstanceAndNotify(MutexName))
            {
                #region TrafficTypeLookup
                TrafficTypeLookup = new Dictionary<int, InOutMode>();
                // Each entry has the form "id,mode", matched without regard to case. For example,
                // "3,exit" maps 3 to Exit. Fields after the second are ignored. Malformed
                // entries are skipped without a log line. For a duplicate id, the first entry wins
                // and the duplicate is logged.
                foreach (var idv in Properties.Settings.Default.TrafficTypeLookup)
                {
                    var pair = idv.Split(',');
                    int id;
                    InOutMode value;
                    // Enum.TryParse also accepts a numeric second field, so "3,1" maps 3 to the
                    // mode whose underlying value is 1.
                    if (pair.Length > 1 && int.TryParse(pair[0], out id) && Enum.TryParse<InOutMode>(pair[1], true, out value))
                    {
                        // This line is written before the duplicate check, so a duplicate id logs
                        // both this line and the duplicate line.
                        Logger.AddLog(string.Format("Adding Traffic Type Lookup: {0} to {1}", id, value), LoggingLevel.AllData);
                        if (TrafficTypeLookup.ContainsKey(id))
                            Logger.AddLog(string.Format("Duplicate Traffic Type Lookup: {0}", id), LoggingLevel.AllData);
                        else
                            TrafficTypeLookup.Add(id, value);
                    }
                }
                #endregion

                // Settings must be loaded before Utility receives them and before the password
                // window reads Settings.Password.
                GlobalData.Settings = new Settings();
                GlobalData.Settings.LoadData();

                Utility.Settings = GlobalData.Settings;
                Utility.Initialize();

                // Reads the assembly's compiled WPF resource set (the .g resources), whose stream
                // names are lower-case paths such as themes/resources.baml.
                ResourceManager = new ResourceManager("Minolin.Face.App.g", Assembly.GetEntryAssembly());

                #region App
                App = new System.Windows.Application();
                App.Exit += App_Exit;
                // Keeps the app running when the password dialog or MainWindow closes; only
                // App.Shutdown ends it.
                App.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // Rebuilds the compiled resource dictionary node by node and installs it as
                // application-wide resources, so windows created later can resolve resources from
                // it.
                using (var readerStream = ResourceManager.GetStream("themes/resources.baml"))
                {
                    var reader = new Baml2006Reader(readerStream);
                    var writer = new XamlObjectWriter(reader.SchemaContext);
                    while (reader.Read())
                        writer.WriteNode(reader);

                    App.Resources = (ResourceDictionary)writer.Result;
                }
                #endregion

                // A null stored password selects first-time setup, and otherwise the user must
                // authenticate. The dialog runs before App.Run, and any result other than true
                // ends Main with no tray icon.
                var passwordWindow = GlobalData.Settings.Password == null
                    ? new Password(PasswordWindowType.FirstTime)
                    : new Password(PasswordWindowType.Authenticate);
                if (passwordWindow.ShowDialog() == true)
                {

                    // Subscribed only after login, together with creating the tray icon, because
                    // the handler uses NotifyIcon.
                    ProgramHelper.OnNotifyNewInstance += AppInterComm_OnNotify;
                    InitializeNotifyIcon();
                    App.Run();
                }
            }
        }

        /// <summary>
        /// Returns Normal for a non-numeric code or a code missing from the lookup.
        /// </summary>
        internal static InOutMode GetInOutMode(string ids)
        {
            int id;
            // Example: with "3,exit" configured, "3" gives Exit, while "7" or "abc" gives Normal.
            if (int.TryParse(ids, out id) && TrafficTypeLookup.ContainsKey(id))
                return TrafficTypeLookup[id];
            return InOutMode.Normal;
        }

        /// <summary>
        /// Hides the icon before disposing it so that it leaves the tray at once. NotifyIcon is
        /// null if startup ended before InitializeNotifyIcon, and ContextMenu is created in that
        /// same method, so one check covers both. Errors are swallowed because this also runs from
        /// the unhandled-exception handler.
        /// </summary>
        private static void CleanUp()
        {
            if (NotifyIcon != null)
            {
                try
                {
                    NotifyIcon.Visible = false;
                    NotifyIcon.Dispose();
                    ContextMenu.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Does not log or handle the exception; it only removes the tray icon.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            CleanUp();
        }

        private static void App_Exit(object sender, ExitEventArgs e)
        {
            CleanUp();
        }

        /// <summary>
        /// Visible is turned off and then on to register the icon with the tray again before the
        /// balloon is shown.
        /// </summary>
        private static void AppInterComm_OnNotify(object sender, EventArgs e)
        {
            NotifyIcon.Visible = false;
            NotifyIcon.Visible = true;
            NotifyIcon.ShowBalloonTip(1, "مدیر سرویس تشخیص چهره شرکت نمونه", " ", ToolTipIcon.Info);
        }
    }

}
