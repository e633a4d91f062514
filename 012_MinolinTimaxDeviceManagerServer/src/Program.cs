/*
 * Hands the command line first to an install helper bound to the service type, and acts on its own
 * only when that helper returns NotHandled. With no arguments it allows one instance per mutex
 * name, loads the shared WPF theme from embedded resources and asks for a password. Only after the
 * password dialog succeeds does it build the tray icon and run the WPF application. The tray menu,
 * a double-click on the icon and a balloon click all open or focus a single MainWindow. The
 * application's Exit event, raised by the Exit menu item's Shutdown call, disposes the tray
 * objects.
 */
using Solmevel;
using Solmevel.ServiceProcess;
using Minolin.Installer;
using Minolin.Timax.DeviceManager.Server.Common;
using Minolin.Timax.DeviceManager.Server.Service;
using Minolin.Timax.DeviceManager.Server.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Xaml;
using System.Resources;
using System.Reflection;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Minolin.Timax.DeviceManager.Server.Properties;

namespace Minolin.Timax.DeviceManager.Server
{
    static class Program
    {
        /// <summary>
        /// The "Local\" prefix puts the mutex in the current logon session's namespace, so the
        /// single-instance check applies per session.
        /// </summary>
        const string MutexName = "Local\\Minolin@1399TimaxClientApp";
        public const string ServiceName = "MinolinTimaxPlusManament";
        internal static bool IsStopping = false;
        static NotifyIcon NotifyIcon;
        static ContextMenuStrip ContextMenu;
        static System.Resources.ResourceManager ResourceManager;
        /// <summary>
        /// Holds the only open MainWindow, or null once it has closed.
        /// </summary>
        static MainWindow CurrentWindow = null;
        static System.Windows.Application App;

        // Main Form Methods
        private static void InitializeNotifyIcon()
        {
            ContextMenu = new ContextMenuStrip();
            ContextMenu.Font = new Font("Tahoma", 8);
            ToolStripMenuItem ExitToolStripMenuItem = new ToolStripMenuItem();
            ToolStripMenuItem WindowToolStripMenuItem = new ToolStripMenuItem();

            // Items appear in this order, Exit first, and the strip is laid out right to left.
            ContextMenu.Items.AddRange(new ToolStripItem[] { ExitToolStripMenuItem, WindowToolStripMenuItem });
            ContextMenu.ShowItemToolTips = false;
            ContextMenu.RightToLeft = RightToLeft.Yes;

            ExitToolStripMenuItem.ShowShortcutKeys = false;
            ExitToolStripMenuItem.Text = "خروج";
            ExitToolStripMenuItem.TextAlign = ContentAlignment.MiddleLeft;
            ExitToolStripMenuItem.Click += new EventHandler(ExitToolStripMenuItem_Click);
            using (UnmanagedMemoryStream ums = ResourceManager.GetStream("ui/images/close.png"))
            {
                // Image.FromStream needs its stream to stay open for the image's lifetime, so a
                // Bitmap copy is kept and the resource stream and source image can be disposed.
                using (Image img = Image.FromStream(ums))
                    ExitToolStripMenuItem.Image = new Bitmap(img);
            }

            WindowToolStripMenuItem.ShowShortcutKeys = false;
            WindowToolStripMenuItem.Text = "منوی اصلی";
            WindowToolStripMenuItem.TextAlign = ContentAlignment.MiddleLeft;
            WindowToolStripMenuItem.Click += new EventHandler(WindowToolStripMenuItem_Click);
            using (UnmanagedMemoryStream ums = ResourceManager.GetStream("ui/images/window.png"))
            {
                using (Image img = Image.FromStream(ums))
                    WindowToolStripMenuItem.Image = new Bitmap(img);
            }

            NotifyIcon = new NotifyIcon();
            NotifyIcon.Text = "مدیر سرویس تایمکس پلاس پالیز افزار";
            using (UnmanagedMemoryStream ums = ResourceManager.GetStream("ui/icon/timaxplus.ico"))
            {
                System.Drawing.Icon icon = new System.Drawing.Icon(ums);
                NotifyIcon.Icon = icon;
            }

            NotifyIcon.ContextMenuStrip = ContextMenu;
            // Double-clicking the icon and clicking the balloon both reuse the menu's window
            // handler.
            NotifyIcon.DoubleClick += new EventHandler(WindowToolStripMenuItem_Click);
            NotifyIcon.BalloonTipClicked += new EventHandler(WindowToolStripMenuItem_Click);
            NotifyIcon.Visible = true;
            // The balloon's body text is a single space.
            NotifyIcon.ShowBalloonTip(1, "مدیر سرویس تایمکس پلاس پالیز افزار", " ", ToolTipIcon.Info);
        }
        private static void WindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Closed handler resets the field, so a later click creates a new window instead
            // of activating a closed one.
            if (CurrentWindow == null)
            {
                CurrentWindow = new MainWindow();
                CurrentWindow.Closed += (s, ee) => { CurrentWindow = null; };
                CurrentWindow.Show();
            }
            else
            {
                CurrentWindow.Activate();
            }
        }
        private static void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            App.Shutdown();
        }
        [STAThread]
        static int Main(string[] args)
        {
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            // Any result other than NotHandled is returned from Main as the process exit code.
            var InstallResukt = InstallHelper.MakeSelfInstallableWithStatus<MinolinTimaxService>(args, Extensions.Logger, "Minolin TimaxPlus TCP Management", ServiceStartMode.Automatic, ServiceAccount.LocalSystem, "نرم افزاری برای دریافت ترددهای دستگاه تایمکس پلاس ", ServiceName, null, false, true, false);
            if (InstallResukt == InstallHelper.ExitCode.NotHandled)
            {
                if (args.Length == 0)
                {
                    if (Solmevel.ProgramHelper.CheckForSingleInstanceAndNotify(MutexName))
                    {
                        // The "g" resource set holds the assembly's compiled WPF resources;
                        // InitializeNotifyIcon and the theme loading below read streams from it by
                        // lower-case path.
                        ResourceManager = new System.Resources.ResourceManager("Minolin.Timax.DeviceManager.Server.g", Assembly.GetEntryAssembly());

                        App = new System.Windows.Application();
                        App.Exit += (s, e) => { CleanUp(); };
                        // With explicit shutdown, closing the password dialog or MainWindow does
                        // not end the application; only App.Shutdown from the Exit item does.
                        App.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                        using (Stream rs = ResourceManager.GetStream("ui/themes/resources.baml"))
                        {
                            System.Windows.Baml2006.Baml2006Reader reader = new System.Windows.Baml2006.Baml2006Reader(rs);
                            XamlObjectWriter writer = new XamlObjectWriter(reader.SchemaContext);

                            // The compiled BAML is replayed node by node into an object writer,
                            // and the resulting ResourceDictionary becomes the application
                            // resources. This must happen before Password or MainWindow is created
                            // so their styles resolve.
                            while (reader.Read())
                                writer.WriteNode(reader);
                            App.Resources = (ResourceDictionary)writer.Result;
                        }
                        Password Password;
                        // A null stored password opens the dialog in first-time mode, and any
                        // other value opens it in authenticate mode.
                        if (Common.Setting.Instance.Password == null)
                        {
                            Password = new Password(PasswordWindowType.FirstTime);
                        }
                        else
                        {
                            Password = new Password(PasswordWindowType.Authenticate);
                        }
                        // ShowDialog runs its own message loop before App.Run. If it does not
                        // return true, Main returns 0 without a tray icon or a running
                        // application.
                        if (Password.ShowDialog() == true)
                        {
                            Solmevel.ProgramHelper.OnNotifyNewInstance += (s, e) =>
                            {
                                // Hiding and then showing the icon makes it reappear in the tray
                                // before the balloon is shown again.
                                NotifyIcon.Visible = false;
                                NotifyIcon.Visible = true;
                                NotifyIcon.ShowBalloonTip(1, "مدیر سرویس تایمکس پلاس پالیز افزار", " ", ToolTipIcon.Info);
                            };
                            InitializeNotifyIcon();
                            App.Run();
                        }
                    }
                }
                else if (args.Select(n => n.ToLower()).Any(n => n.IndexOf("/p") >= 0))
                {
                    // Only Settings.ini, which the tray program saves, is opened to every user; the
                    // folder that holds the service binary keeps its rights. Saving creates the file.
                    string settingsFile = AppDomain.CurrentDomain.BaseDirectory + "Settings.ini";
                    Common.Setting.Instance.SaveData();
                    var security = File.GetAccessControl(settingsFile);
                    // The Modify rule is added to the file's existing access list rather than
                    // replacing it.
                    security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("everyone", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.AccessControlType.Allow));
                    File.SetAccessControl(settingsFile, security);
                }
                // Both of the program's own paths report 0.
                return 0;
            }
            return (int)InstallResukt;
        }

        //Clean up
        private static void CleanUp()
        {
            // ContextMenu is created in the same method as NotifyIcon, so a non-null NotifyIcon
            // means there is a menu to dispose. Hiding the icon first takes it out of the tray,
            // and any exception is ignored so that shutdown goes on.
            if (NotifyIcon != null)
                try
                {
                    NotifyIcon.Visible = false;
                    NotifyIcon.Dispose();
                    ContextMenu.Dispose();
                }
                catch { }
        }
    }
}
