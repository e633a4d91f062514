/*
 * Main window of a desktop tool that watches a Windows service, shows each configured device's
 * connection state, and runs attendance-log jobs through an IFaceService WCF client. A one-second
 * dispatcher timer looks up the service by name and sets the start/stop controls from its status.
 * It asks the client for device states only while the service is missing or Running; otherwise it
 * marks every device Unknown. Export to database is a chain over one shared list of selected
 * devices: a log request for the head device, its completion handler, then ExportToDatabase on a
 * pool thread, which pops the head on the dispatcher and requests the next device. The
 * prvIsStopping flag, set by Cancel, is checked between records and between devices. The remaining
 * handlers edit the device list, launch an external helper that starts or stops the service, clear
 * device logs in parallel, and convert log files between a tab-separated layout and quoted
 * comma-separated layouts with Shamsi dates.
 */
namespace Minolin.Face.App
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using Face.Socket;
    using Solmevel;
    using Solmevel.Localization;
    using Solmevel.ServiceModel;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using Microsoft.Win32;
    using System.Windows.Threading;
    using System.Xml;
    using ExitCode = Minolin.Tools.ServiceManager.ExitCode;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Matched by exact name against every installed service on each timer tick; the helper
        /// command lines in the start and stop handlers spell out the same name themselves.
        /// </summary>
        private const string ServiceName = "MinolinFaceService";
        /// <summary>
        /// Ticks every second on this window's dispatcher. It is started in Window_Loaded and
        /// stopped in Window_Closing.
        /// </summary>
        private DispatcherTimer prvTimer;
        /// <summary>
        /// Shared client for every service call in this window and in the dialogs it opens; its
        /// completion handlers are attached once in the constructor.
        /// </summary>
        private IFaceService prvService;
        /// <summary>
        /// Replaced at the start of each export-to-database run, then opened and closed on a worker
        /// thread once per device in the queue.
        /// </summary>
        private DbConnection prvConnection;
        /// <summary>
        /// Cancel request shared by the UI thread and the ExportToDatabase worker; StartProgress
        /// clears it and uxCancelButton_Click sets it.
        /// </summary>
        private bool prvIsStopping;
        /// <summary>
        /// One Process object reused for every start/stop command; StartInfo is replaced before
        /// each Start, and Exited reports the helper's exit code.
        /// </summary>
        private Process prvServiceManager;
        /// <summary>
        /// The open and save dialogs are shared by the three converters, and each converter sets
        /// its own title, extension and filter before showing them.
        /// </summary>
        private OpenFileDialog prvOpenFileDialog;
        private SaveFileDialog prvSaveFileDialog;

        public MainWindow()
        {
            BitManager bitManager = new BitManager();
            prvServiceManager = new Process();
            // Without EnableRaisingEvents the Process would never raise Exited, so the exit-code
            // messages would not appear.
            prvServiceManager.EnableRaisingEvents = true;
            prvServiceManager.Exited += new EventHandler(prvServiceManager_Exited);

            // Created with the window's dispatcher, so TimerCallback runs on the UI thread and may
            // set controls directly; it does not tick until Start is called.
            prvTimer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, this.TimerCallback, this.Dispatcher);
            BindingOptionsClass bindingOptions = new BindingOptionsClass();
            // Size limits and reader quotas are raised to their maxima and the send timeout to ten
            // minutes, so large replies such as full log downloads stay within the binding's
            // limits.
            bindingOptions.MaxReceivedMessageSize = Int32.MaxValue;
            bindingOptions.MaxBufferPoolSize = Int32.MaxValue;
            bindingOptions.MaxBufferSize = Int32.MaxValue;
            bindingOptions.SendTimeout = new TimeSpan(0, 10, 0);
            bindingOptions.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            // The endpoint name comes from application settings, so the service address is
            // configured rather than fixed here.
            this.prvService = new FaceServiceWCF(Minolin.Face.App.Properties.Settings.Default.EndPointName, bindingOptions);
            prvService.GetDeviceStatesCompleted += new EventHandler<GetDeviceStatesCompletedEventArgs>(prvService_GetDeviceStatesCompleted);
            prvService.GetDeviceLogsCompleted += new EventHandler<GetDeviceLogsCompletedEventArgs>(prvService_GetDeviceLogsCompleted);
            prvService.ClearLogsCompleted += new EventHandler<ClearLogsCompletedEventArgs>(prvService_ClearLogsCompleted);


            InitializeComponent();
            // The Clear button is shown only when the CriticalItems setting is true; otherwise it
            // is collapsed and takes no layout space.
            uxClearButton.Visibility = Minolin.Face.App.Properties.Settings.Default.CriticalItems ? Visibility.Visible : Visibility.Collapsed;

            // Shows the entry assembly's version, which is the running executable's version.
            uxVersionTextBlock.Text = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();

            prvOpenFileDialog = new OpenFileDialog();
            prvOpenFileDialog.Filter = "Supported Files|*.txt;*.dat|All Files|*.*";
            prvOpenFileDialog.RestoreDirectory = true;
            prvOpenFileDialog.ValidateNames = true;
            // Only one file can be picked, because each converter reads a single stream.
            prvOpenFileDialog.Multiselect = false;

            prvSaveFileDialog = new SaveFileDialog();
            prvSaveFileDialog.OverwritePrompt = true;
            prvSaveFileDialog.RestoreDirectory = true;
            prvSaveFileDialog.Title = "ذخیره ترددها";
            prvSaveFileDialog.ValidateNames = true;
        }

        /// <summary>
        /// The UserState is a pair: the shared list of devices still waiting for a clear, and the
        /// device this reply is for. Each reply sets that device's status text and removes it from
        /// the list. The reply that empties the list turns menu and toolbar back on. For example,
        /// with three devices selected the third reply, whichever arrives last, leaves Count at 0.
        /// </summary>
        void prvService_ClearLogsCompleted(object sender, ClearLogsCompletedEventArgs e)
        {
            Tuple<List<DeviceData>, DeviceData> userState = (Tuple<List<DeviceData>, DeviceData>)e.UserState;
            // Success needs both no transport error and an OperationResult of Success; every other
            // outcome gets the communication-error text.
            if (e.Error == null && e.OperationResult == OperationResult.Success)
            {
                userState.Item2.Operation = "ترددها حذف گردید.";
            }
            else
            {
                userState.Item2.Operation = "خطای ارتباط با دستگاه";
            }

            userState.Item1.Remove(userState.Item2);
            if (userState.Item1.Count == 0)
            {
                uxMenu.IsEnabled = true;
                uxToolbar.IsEnabled = true;
            }
        }

        /// <summary>
        /// Turns the helper's exit code into a message box. Codes not listed show nothing. The
        /// buttons disabled at click time are not restored here; the next timer tick sets them from
        /// the service's real status.
        /// </summary>
        private void prvServiceManager_Exited(object sender, EventArgs e)
        {
            Process serviceManager = (Process)sender;
            switch ((ExitCode)serviceManager.ExitCode)
            {
                case ExitCode.ServiceNotFound:
                    MessageBox.Show("سرویس پیدا نشد.");
                    break;
                case ExitCode.UnknownError:
                    MessageBox.Show("خطا در اجرای دستور.");
                    break;
                case ExitCode.InvalidOperation:
                    MessageBox.Show("امکان اجرای فرمان وجود ندارد.");
                    break;
                case ExitCode.AlreadyStopped:
                    MessageBox.Show("سرویس متوقف است.");
                    break;
                case ExitCode.AlreadyStarted:
                    MessageBox.Show("سرویس در حال اجراست.");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The UserState is the export queue, and its head is the device whose logs just arrived.
        /// On success the device goes to ExportToDatabase, which pops it later. On any failure it
        /// is popped here and the next device is requested, so only one log request is in flight at
        /// a time.
        /// </summary>
        private void prvService_GetDeviceLogsCompleted(object sender, GetDeviceLogsCompletedEventArgs e)
        {
            List<DeviceData> deviceList = (List<DeviceData>)e.UserState;
            if (e.Error == null)
            {
                if (e.OperationResult == OperationResult.Success)
                {
                    // Progress 20 marks the download step as done; ExportToDatabase fills the
                    // remaining 80 points while it inserts.
                    deviceList[0].Progress = 20;
                    deviceList[0].Operation = "در حال ارسال به پایگاه داده...";
                    // e.Count is the number of records the service reported; it is the divisor for
                    // the insert progress.
                    this.ExportToDatabase(deviceList, e.Count);
                }
                else
                {
                    Minolin.Face.App.Program.Logger.AddLog("Get Device Log result is '" + e.OperationResult.ToString() + "'");
                    // NotConnected means the service has no connection to the device yet; other
                    // results are reported as a communication fault.
                    if (e.OperationResult ==  OperationResult.NotConnected)
                    {
                        deviceList[0].Operation = "ارتباط با دستگاه هنوز برقرار نشده است.";
                    }
                    else
                    {
                        deviceList[0].Operation = "اشکال در ارتباط با دستگاه.";
                    }

                    deviceList[0].InProgress = Visibility.Hidden;
                    deviceList[0].Progress = 0;
                    // The finished device is popped before the next request, so deviceList[0] now
                    // refers to the next device.
                    deviceList.RemoveAt(0);

                    // After Cancel the chain stops at this point; later devices in the list are
                    // left as they are.
                    if (deviceList.Count > 0 && !prvIsStopping)
                    {
                        this.prvService.GetDeviceLogsAsync(deviceList[0].DeviceID, null, null, deviceList);
                    }
                    else
                    {
                        this.EndProgress();
                    }
                }

            }
            else
            {
                // A transport error follows the same pop-and-continue path, with a different
                // status text, and the exception is logged.
                deviceList[0].InProgress = Visibility.Hidden;
                deviceList[0].Operation = "خطا در دریافت تردد.";
                deviceList[0].Progress = 0;
                Minolin.Face.App.Program.Logger.AddLog("Export To Database.", e.Error);

                deviceList.RemoveAt(0);
                if (deviceList.Count > 0 && !prvIsStopping)
                {
                    this.prvService.GetDeviceLogsAsync(deviceList[0].DeviceID, null, null, deviceList);
                }
                else
                {
                    this.EndProgress();
                }
            }
        }

        /// <summary>
        /// A device missing from the reply, or a failed call, shows as ConnectionState.Unknown rather
        /// than keeping a stale state.
        /// </summary>
        private void prvService_GetDeviceStatesCompleted(object sender, GetDeviceStatesCompletedEventArgs e)
        {
            if (e.Error == null && e.OperationResult == OperationResult.Success)
            {
                foreach (DeviceData item in GlobalData.Settings.Devices)
                {
                    // Devices are matched by DeviceID, and the first entry in the reply with that
                    // ID wins.
                    DeviceStateInfo state = e.DeviceInfoes.FirstOrDefault(n => n.DeviceID == item.DeviceID);
                    if (state == null)
                    {
                        item.ConnectionState = ConnectionState.Unknown;
                    }
                    else
                    {
                        item.ConnectionState = state.ConnectionState;
                    }
                }
            }
            else
            {
                foreach (DeviceData item in GlobalData.Settings.Devices)
                {
                    item.ConnectionState = ConnectionState.Unknown;
                }
            }
        }

        /// <summary>
        /// Runs every second. It finds the service by name and sets the status text plus the
        /// enabled state of the start/stop buttons and menu items. Only when the service is missing
        /// or Running does it ask the client for device states. For pending, stopped or other
        /// states it sets every device to Unknown directly.
        /// </summary>
        private void TimerCallback(object sender, EventArgs e)
        {
            // All services are enumerated on each tick, and the match is by exact ServiceName.
            ServiceController[] controllerList = ServiceController.GetServices();
            ServiceController controller = controllerList.FirstOrDefault(n => n.ServiceName == ServiceName);

            if (controller == null)
            {
                uxServiceStatusTextBox.Text = "وجود ندارد";
                uxStartServiceButton.IsEnabled = false;
                uxStopServiceButton.IsEnabled = false;
                // With no such service, the whole service menu is disabled because there is
                // nothing to start or stop.
                uxServiceMenuItem.IsEnabled = false;

                // Device states are still requested when the service is absent; if the call fails,
                // the completion handler sets every device to Unknown.
                prvService.GetDeviceStatesAsync(null);
            }
            else
            {
                uxServiceMenuItem.IsEnabled = true;
                switch (controller.Status)
                {
                    case ServiceControllerStatus.Running:
                        uxServiceStatusTextBox.Text = "در حال اجرا";
                        uxStartServiceButton.IsEnabled = false;
                        uxStopServiceButton.IsEnabled = true;

                        uxStartServiceMenuItem.IsEnabled = false;
                        uxStopServiceMenuItem.IsEnabled = true;
                        prvService.GetDeviceStatesAsync(null);
                        // The return skips the reset loop below, so while Running the device
                        // states come only from prvService_GetDeviceStatesCompleted.
                        return;

                    case ServiceControllerStatus.StartPending:
                        uxServiceStatusTextBox.Text = "منتظر اجرا";
                        uxStartServiceButton.IsEnabled = false;
                        uxStopServiceButton.IsEnabled = false;

                        uxStartServiceMenuItem.IsEnabled = false;
                        uxStopServiceMenuItem.IsEnabled = false;
                        break;

                    case ServiceControllerStatus.StopPending:
                        uxServiceStatusTextBox.Text = "منتظر توقف";
                        uxStartServiceButton.IsEnabled = false;
                        uxStopServiceButton.IsEnabled = false;

                        uxStartServiceMenuItem.IsEnabled = false;
                        uxStopServiceMenuItem.IsEnabled = false;
                        break;

                    case ServiceControllerStatus.Stopped:
                        uxServiceStatusTextBox.Text = "متوقف";
                        uxStartServiceButton.IsEnabled = true;
                        uxStopServiceButton.IsEnabled = false;

                        uxStartServiceMenuItem.IsEnabled = true;
                        uxStopServiceMenuItem.IsEnabled = false;
                        break;
                    default:
                        uxServiceStatusTextBox.Text = "";
                        uxStartServiceButton.IsEnabled = false;
                        uxStopServiceButton.IsEnabled = false;

                        uxStartServiceMenuItem.IsEnabled = false;
                        uxStopServiceMenuItem.IsEnabled = false;
                        break;
                }


                // No running service can be asked in these states, so every device is shown as
                // Unknown until the service runs again.
                foreach (DeviceData item in GlobalData.Settings.Devices)
                {
                    item.ConnectionState = ConnectionState.Unknown;
                }
            }
        }

        private void uxExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer starts only after the window has loaded, so the first tick finds the named
            // controls in place.
            this.prvTimer.Start();

            // The grid is bound to the shared device collection itself, so adds, removals and
            // property changes there show up in the grid.
            uxDeviceListDataGrid.ItemsSource = GlobalData.Settings.Devices;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops polling and clears each device's Operation text in the shared settings
            // collection.
            this.prvTimer.Stop();

            foreach (DeviceData item in GlobalData.Settings.Devices)
            {
                item.Operation = "";
            }
        }

        /// <summary>
        /// Passing null opens DeviceWindow for a new device. On OK the settings are saved before
        /// the client is told to update devices.
        /// </summary>
        private void uxNewDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow window = new DeviceWindow(null);
            window.Owner = this;
            window.ShowDialog();

            // DialogResult is nullable; only an explicit true counts as OK.
            if (window.DialogResult.HasValue && window.DialogResult.Value)
            {
                GlobalData.Settings.SaveData();
                // The running service reloads the saved device list.
                this.prvService.UpdateDevicesAsync(null);
            }
        }

        /// <summary>
        /// The button and menu are disabled first so a second click cannot launch the helper again;
        /// the timer re-enables them from the real status. If Start fails, for example when the
        /// helper executable cannot be found, the error is logged and a message is shown.
        /// </summary>
        private void uxStopServiceButton_Click(object sender, RoutedEventArgs e)
        {
            this.uxStopServiceButton.IsEnabled = false;
            this.uxServiceMenuItem.IsEnabled = false;

            this.prvServiceManager.StartInfo = new ProcessStartInfo("Minolin.Tools.ServiceManager.exe", "MinolinFaceService Stop");
            try
            {
                this.prvServiceManager.Start();
            }
            catch (Exception ex)
            {
                Minolin.Face.App.Program.Logger.AddLog("Service Manager.", ex);
                MessageBox.Show("خطای داخلی.");
            }
        }

        /// <summary>
        /// Same pattern as stop: disable, launch the helper with the start command, log and report
        /// if the launch itself fails.
        /// </summary>
        private void uxStartServiceButton_Click(object sender, RoutedEventArgs e)
        {
            this.uxStartServiceButton.IsEnabled = false;
            this.uxServiceMenuItem.IsEnabled = false;

            this.prvServiceManager.StartInfo = new ProcessStartInfo("Minolin.Tools.ServiceManager.exe", "MinolinFaceService Start");
            try
            {
                this.prvServiceManager.Start();
            }
            catch (Exception ex)
            {
                Minolin.Face.App.Program.Logger.AddLog("Service Manager.", ex);
                MessageBox.Show("خطای داخلی.");
            }
        }

        /// <summary>
        /// Editing needs exactly one selected row. The selected DeviceData instance itself is
        /// passed to DeviceWindow; on OK the settings are saved and the client is told to update
        /// devices.
        /// </summary>
        private void uxEditDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show("لطفا یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else if (this.uxDeviceListDataGrid.SelectedItems.Count > 1)
            {
                MessageBox.Show("لطفا فقط یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else
            {
                DeviceWindow window = new DeviceWindow((DeviceData)this.uxDeviceListDataGrid.SelectedItem);
                window.Owner = this;
                window.ShowDialog();

                if (window.DialogResult.HasValue && window.DialogResult.Value)
                {
                    GlobalData.Settings.SaveData();
                    this.prvService.UpdateDevicesAsync(null);
                }
            }
        }

        /// <summary>
        /// Deletion accepts any number of selected rows. The user must confirm, and the default
        /// answer is No.
        /// </summary>
        private void uxDeleteDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show("لطفا یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else
            {
                if (MessageBox.Show("آیا از حذف این دستگاه(ها) اطمینان دارید؟", "سوال", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.RtlReading) == MessageBoxResult.Yes)
                {
                    // The selection is copied with ToList first, because removing items from the
                    // bound collection also changes SelectedItems, which would break enumerating
                    // it.
                    foreach (DeviceData device in this.uxDeviceListDataGrid.SelectedItems.Cast<DeviceData>().ToList())
                    {
                        GlobalData.Settings.Devices.Remove(device);
                    }

                    GlobalData.Settings.SaveData();
                    this.prvService.UpdateDevicesAsync(null);
                }
            }
        }

        private void uxSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow settingWindow = new SettingsWindow();
            settingWindow.Owner = this;
            settingWindow.ShowDialog();
            // Cancel reloads the settings, which gives them a new device list.
            uxDeviceListDataGrid.ItemsSource = GlobalData.Settings.Devices;
        }

        /// <summary>
        /// Starts an export-to-database run. A connection of the configured provider is built, and
        /// the selection is filtered to devices whose last polled state is Connected. Only the
        /// first device's logs are requested here; the completion handlers walk the rest of the
        /// list. If no selected device is connected, nothing further happens and no message is
        /// shown.
        /// </summary>
        private void uxExportToDatabaseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show("لطفا حداقل یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else
            {
                if (MessageBox.Show("آیا از انتقال ترددها اطمینان دارید؟", "سوال", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.RtlReading) == MessageBoxResult.Yes)
                {

                    // IsOleDb chooses between an OleDb and a SqlClient connection over the same
                    // connection string.
                    if (GlobalData.Settings.IsOleDb)
                    {
                        prvConnection = new OleDbConnection(GlobalData.Settings.GetConnectionString(false));
                    }
                    else
                    {
                        prvConnection = new SqlConnection(GlobalData.Settings.GetConnectionString(false));
                    }

                    // Connection state here is the value set by the last timer poll.
                    List<DeviceData> deviceList = this.uxDeviceListDataGrid.SelectedItems.Cast<DeviceData>().Where(n => n.ConnectionState == ConnectionState.Connected).ToList();
                    if (deviceList.Count > 0)
                    {
                        StartProgress();
                        deviceList[0].InProgress = Visibility.Visible;
                        deviceList[0].Operation = "درحال دریافت ترددها...";
                        // The list is passed as UserState so every later step in the chain works
                        // on the same queue object.
                        this.prvService.GetDeviceLogsAsync(deviceList[0].DeviceID, null, null, deviceList);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It reads records one at a time from Utility.TempFile,
        /// inserts those Utility.Exists does not find, and tags each with the head device's name.
        /// Every UI change goes back through Dispatcher.BeginInvoke. Whatever the outcome, it ends
        /// by popping the head on the dispatcher and requesting the next device or ending progress.
        /// </summary>
        private void ExportToDatabase(List<DeviceData> list, int count)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((n) =>
            {
                try
                {
                    // Open failures are swallowed here and detected through State below, which
                    // leads to the database-error text.
                    this.prvConnection.Open();
                }
                catch
                {

                }

                if (this.prvConnection.State == System.Data.ConnectionState.Open)
                {
                    try
                    {
                        int count2 = 0;
                        // The temp file is opened read-only and unshared for the whole device.
                        using (FileStream stream = new FileStream(Utility.TempFile, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            AttendanceLog attendanceLog;
                            StreamReader sr = new StreamReader(stream);
                            string lineName = string.Empty;
                            while (Utility.Read(sr, out attendanceLog, out lineName))
                            {
                                count2++;
                                // Records already in the database are skipped, but each one still
                                // counts toward progress.
                                if (!Utility.Exists(attendanceLog, this.prvConnection))
                                {
                                    try
                                    {
                                        Utility.Insert(attendanceLog, list[0].Name, this.prvConnection);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A duplicate-key error is logged and the loop goes on.
                                        // Any other insert error is rethrown and ends this
                                        // device's export through the outer catch.
                                        if ((ex is SqlException || ex is OleDbException) && ex.Message.Contains("insert duplicate key"))
                                        {
                                            Program.Logger.AddLog("Export to database error1", ex);
                                        }
                                        else
                                        {
                                            throw;
                                        }
                                    }
                                }

                                // Progress is 20 + count2 * 80 / count in integer arithmetic. For
                                // example, with count 200 and count2 50 it is 20 + 4000 / 200 =
                                // 40; with count2 3 it is 20 + 240 / 200 = 21, so the division
                                // truncates.
                                this.Dispatcher.BeginInvoke(new Action<DeviceData, double>(delegate(DeviceData d, double pr)
                                {
                                    d.Progress = 20 + pr;
                                }), list[0], count2 * 80 / count);

                                // Cancel is checked after each record, so the current record
                                // finishes before the loop stops.
                                if (prvIsStopping)
                                {
                                    break;
                                }
                            }
                        }

                        // The final text depends on whether the loop ended through Cancel or by
                        // reaching the end of the file.
                        this.Dispatcher.BeginInvoke(new Action<DeviceData>(delegate(DeviceData d)
                        {
                            if (prvIsStopping)
                            {
                                d.Operation = "توقف توسط کاربر";
                            }
                            else
                            {
                                d.Operation = "ارسال موفق";
                            }
                        }), list[0]);
                    }
                    catch (Exception ex)
                    {
                        Program.Logger.AddLog("Export to database error", ex);
                        this.Dispatcher.BeginInvoke(new Action<DeviceData>(delegate(DeviceData d)
                        {
                            d.Operation = "ارسال با خطا مواجه شد";
                        }), list[0]);
                    }
                    finally
                    {
                        // The connection is closed for every device, so it is opened again for the
                        // next one.
                        this.prvConnection.Close();
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action<DeviceData>(delegate(DeviceData d)
                    {
                        d.Operation = "خطا در ارتباط با پایگاه داده";
                    }), list[0]);
                }

                // Queued on every path (success, error, or failed open), so the queue always moves
                // forward and progress always ends.
                this.Dispatcher.BeginInvoke(new Action<List<DeviceData>>(delegate(List<DeviceData> l)
                {
                    l[0].InProgress = Visibility.Hidden;
                    l[0].Progress = 0;
                    l.RemoveAt(0);

                    if (l.Count > 0 && !prvIsStopping)
                    {
                        l[0].InProgress = Visibility.Visible;
                        l[0].Operation = "درحال دریافت ترددها...";
                        // list and l are the same object, so the next completion handler receives
                        // the updated queue.
                        this.prvService.GetDeviceLogsAsync(l[0].DeviceID, null, null, list);
                    }
                    else
                    {
                        this.EndProgress();
                    }
                }), list);
            }));
        }

        /// <summary>
        /// Resets the cancel flag and locks toolbar, menu and exit while enabling Cancel;
        /// EndProgress undoes each of these, so Cancel is usable only during a run.
        /// </summary>
        private void StartProgress()
        {
            this.prvIsStopping = false;
            this.uxToolbar.IsEnabled = false;
            this.uxMenu.IsEnabled = false;
            this.uxExitButton.IsEnabled = false;
            this.uxCancelButton.IsEnabled = true;
        }

        private void EndProgress()
        {
            this.uxToolbar.IsEnabled = true;
            this.uxMenu.IsEnabled = true;
            this.uxExitButton.IsEnabled = true;
            this.uxCancelButton.IsEnabled = false;
        }

        /// <summary>
        /// The export-to-database handler is detached while the ExportLogs dialog uses the shared
        /// client, so that dialog's log replies do not start the database chain. It is reattached
        /// after the modal dialog closes. Delegates with the same target and method compare equal,
        /// so removing with a new delegate detaches the one added in the constructor.
        /// </summary>
        private void uxExportToFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.prvService.GetDeviceLogsCompleted -= new EventHandler<GetDeviceLogsCompletedEventArgs>(prvService_GetDeviceLogsCompleted);
            ExportLogs exportLogs = new ExportLogs(prvService);
            exportLogs.Owner = this;
            exportLogs.ShowDialog();
            this.prvService.GetDeviceLogsCompleted += new EventHandler<GetDeviceLogsCompletedEventArgs>(prvService_GetDeviceLogsCompleted);
        }

        private void uxCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the flag is set. An in-flight request still completes, and the worker stops at
            // its next check.
            this.prvIsStopping = true;
            this.uxCancelButton.IsEnabled = false;
        }

        /// <summary>
        /// Clearing logs needs a selection, a confirmation, and a successful Authenticate password
        /// dialog. Then one ClearLogsAsync call per selected device is sent at once, each carrying
        /// the shared list. Menu and toolbar are re-enabled only when the last reply removes the
        /// last entry.
        /// </summary>
        private void uxClearButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show("لطفا حداقل یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else
            {
                if (MessageBox.Show("آیا از حذف اطلاعات ترددها از این دستگاه(ها) اطمینان دارید؟", "سوال", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.RtlReading) == MessageBoxResult.Yes)
                {
                    Password password = new Password(PasswordWindowType.Authenticate);
                    password.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    password.Owner = this;
                    bool? passwordResult = password.ShowDialog();
                    if (passwordResult.HasValue && passwordResult.Value)
                    {
                        this.uxMenu.IsEnabled = false;
                        this.uxToolbar.IsEnabled = false;
                        List<DeviceData> deviceList = this.uxDeviceListDataGrid.SelectedItems.Cast<DeviceData>().ToList();
                        foreach (DeviceData device in deviceList)
                        {
                            device.Operation = "در حال حذف ترددها...";
                            this.prvService.ClearLogsAsync(device.DeviceID, new Tuple<List<DeviceData>, DeviceData>(deviceList, device));
                        }
                    }
                }
            }
        }

        private void uxDeviceSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show("لطفا حداقل یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else
            {
                // The dialog gets the shared client and the IDs of every selected device.
                DeviceSettings window = new DeviceSettings(this.prvService, this.uxDeviceListDataGrid.SelectedItems.Cast<DeviceData>().Select(n => n.DeviceID).ToList());
                window.Owner = this;
                window.ShowDialog();
            }
        }

        private void uxChengePassword_Click(object sender, RoutedEventArgs e)
        {
            Password window = new Password(PasswordWindowType.ChangePassword);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = this;
            window.ShowDialog();
        }

        private void uxCheckAndConnect_Click(object sender, RoutedEventArgs e)
        {
            // With exactly one row selected its DeviceID is sent; with none or several, a null ID
            // is sent instead.
            if (this.uxDeviceListDataGrid.SelectedItems.Count == 1)
            {
                this.prvService.CheckAndReconnectAsync(this.uxDeviceListDataGrid.SelectedItems.Cast<DeviceData>().Select(n => n.DeviceID).First(), null);
            }
            else
            {
                this.prvService.CheckAndReconnectAsync(null, null);
            }
        }

        /// <summary>
        /// Converts the tab-separated log layout into quoted comma-separated records. Each record
        /// holds a four-character user ID, an HHmm time, a yyMMdd Shamsi date, a two-digit hex
        /// in/out code and a device name. Lines whose first two fields fail to parse are skipped
        /// and not counted.
        /// </summary>
        private void uxToOldFormatMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.prvOpenFileDialog.Title = "انتخاب فایل با فرمت ZK";
            this.prvSaveFileDialog.DefaultExt = ".txt";
            this.prvSaveFileDialog.Filter = "Text Files|*.txt";
            int count = 0;
            try
            {
                // Both dialogs must return true; cancelling either one ends the method with
                // nothing written.
                if (this.prvOpenFileDialog.ShowDialog() == true && this.prvSaveFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        using (Stream stream = this.prvOpenFileDialog.OpenFile())
                        {
                            using (Stream saveStream = prvSaveFileDialog.OpenFile())
                            {
                                StreamReader streamReader = new StreamReader(stream);
                                StreamWriter streamWriter = new StreamWriter(saveStream);
                                while (!streamReader.EndOfStream)
                                {
                                    string line = streamReader.ReadLine();
                                    string[] lineParts;
                                    DateTime dt;
                                    ShamsiDate date;
                                    string logUserID;
                                    try
                                    {
                                        // Expected fields are user ID, Gregorian date-time, device
                                        // ID and in/out mode, in that order, separated by tabs.
                                        lineParts = line.Split('\t');
                                        dt = DateTime.ParseExact(lineParts[1], "yyyy-MM-dd HH:mm:ss", Utility.EnCulture);
                                        date = ShamsiDate.FromGregorian(dt);
                                        logUserID = lineParts[0].Trim();
                                        // The user ID is forced to four characters: "7" becomes
                                        // "0007", and "123456" keeps its last four, "3456".
                                        if (logUserID.Length < 4)
                                        {
                                            logUserID = logUserID.PadLeft(4, '0');
                                        }
                                        else if (logUserID.Length > 4)
                                        {
                                            logUserID = logUserID.Substring(logUserID.Length - 4);
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }

                                    streamWriter.Write("\"");
                                    streamWriter.Write(logUserID);
                                    streamWriter.Write("\",\"");
                                    streamWriter.Write(dt.ToString("HHmm", Utility.EnCulture));
                                    streamWriter.Write("\",\"");
                                    // Only the last two digits of the four-digit Shamsi year are
                                    // kept, so year 1402, month 3, day 15 is written as "020315".
                                    streamWriter.Write(date.Year.ToString("D4").Substring(2));
                                    streamWriter.Write(date.Month.ToString("D2"));
                                    streamWriter.Write(date.Day.ToString("D2"));
                                    streamWriter.Write("\",\"");
                                    // The in/out field goes through Program.GetInOutMode and
                                    // Utility.ConvertInOut, and the result is written as two
                                    // uppercase hex digits.
                                    streamWriter.Write(Utility.ConvertInOut(Program.GetInOutMode(lineParts[3])).ToString("X2"));
                                    streamWriter.Write("\",\"");

                                    int deviceId;
                                    string deviceName = lineParts[2];
                                    // A numeric device field is swapped for the configured
                                    // device's name, left-padded with zeros to three characters (a
                                    // name of "5" gives "005"); a non-numeric or unknown ID is
                                    // written unchanged.
                                    if (int.TryParse(lineParts[2], out deviceId))
                                    {
                                        DeviceData device = GlobalData.Settings.Devices.FirstOrDefault(n => n.DeviceID == deviceId);
                                        if (device != null)
                                        {
                                            deviceName = device.Name.PadLeft(3, '0');
                                        }
                                    }
                                    streamWriter.Write(deviceName);
                                    streamWriter.WriteLine("\"");
                                    count++;
                                }

                                // The writer wraps saveStream and is never disposed itself, so
                                // this Flush is what pushes its buffer out before the using block
                                // closes the stream.
                                streamWriter.Flush();
                            }
                        }

                        // Reports the number of lines written; skipped lines are not counted.
                        MessageBox.Show("تعداد " + count.ToString() + " تردد انتقال یافت");
                    }
                    catch (Exception exp)
                    {
                        Minolin.Face.App.Program.Logger.AddLog("Convert Error", exp);
                        MessageBox.Show("تبدیل با خطا مواجه شد");
                    }
                }
            }
            catch (Exception exp)
            {
                Minolin.Face.App.Program.Logger.AddLog("Error", exp);
            }
        }

        /// <summary>
        /// Converts quoted comma-separated records back into the tab-separated layout, mapping the
        /// hex in/out codes to InOutMode values and device names to device IDs.
        /// </summary>
        private void uxToStandardFormatMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.prvOpenFileDialog.Title = "انتخاب فایل با فرمت کامل";
            this.prvSaveFileDialog.DefaultExt = ".dat";
            this.prvSaveFileDialog.Filter = "Dat Files|*.dat";
            // One AttendanceLog is reused for every line, so any field not set on a line keeps its
            // earlier value. This applies to DeviceID when no device name matches, and VerifyMode
            // is never set here at all.
            AttendanceLog attendanceLog = new AttendanceLog();
            int count = 0;
            if (this.prvOpenFileDialog.ShowDialog() == true && this.prvSaveFileDialog.ShowDialog() == true)
            {
                try
                {
                    using (Stream stream = this.prvOpenFileDialog.OpenFile())
                    {
                        using (Stream saveStream = prvSaveFileDialog.OpenFile())
                        {
                            StreamReader streamReader = new StreamReader(stream);
                            StreamWriter streamWriter = new StreamWriter(saveStream);
                            while (!streamReader.EndOfStream)
                            {
                                string line = streamReader.ReadLine();
                                try
                                {
                                    // Field order is user ID, time, Shamsi date, in/out code, with
                                    // the device name at index 5. Quotes are trimmed from each
                                    // field before use.
                                    string[] lineParts = line.Split(',');
                                    string dateString = lineParts[2].Trim('\"');
                                    string timeString = lineParts[1].Trim('\"');

                                    // The time field is parsed as a TimeSpan and added whole to
                                    // the Shamsi date.
                                    attendanceLog.DateTime = ShamsiDate.Parse(dateString).ToDateTime().Add(TimeSpan.Parse(timeString));

                                    string logUserID = lineParts[0].Trim('\"');
                                    // A non-numeric user ID makes long.Parse throw, so the line is
                                    // skipped and not counted.
                                    attendanceLog.UserID = long.Parse(logUserID);

                                    // Unknown codes fall back to Normal rather than skipping the
                                    // line.
                                    switch (lineParts[3].Trim('\"'))
                                    {
                                        case "ED":
                                            attendanceLog.InOutMode = InOutMode.Normal;
                                            break;
                                        case "E2":
                                            attendanceLog.InOutMode = InOutMode.Enter;
                                            break;
                                        case "EB":
                                            attendanceLog.InOutMode = InOutMode.Exit;
                                            break;
                                        case "CA":
                                            attendanceLog.InOutMode = InOutMode.Service;
                                            break;
                                        case "CC":
                                            attendanceLog.InOutMode = InOutMode.Mission;
                                            break;
                                        case "EC":
                                            attendanceLog.InOutMode = InOutMode.Vacation;
                                            break;
                                        default:
                                            attendanceLog.InOutMode = InOutMode.Normal;
                                            break;
                                    }

                                    // Only the configured name is padded before comparing, so a
                                    // device named "5" matches a field of "005" but not "5".
                                    DeviceData device = GlobalData.Settings.Devices.FirstOrDefault(n => n.Name.PadLeft(3, '0') == lineParts[5].Trim('\"'));
                                    if (device != null)
                                    {
                                        attendanceLog.DeviceID = device.DeviceID;
                                    }

                                    // Counting happens inside the try, so only lines that parsed
                                    // fully are counted and written.
                                    count++;

                                }
                                catch
                                {
                                    continue;
                                }

                                // Each output line holds the user ID right-aligned to nine
                                // characters, the date-time, device ID, numeric in/out mode,
                                // numeric verify mode and a trailing 0, all tab-separated.
                                streamWriter.Write(attendanceLog.UserID.ToString().PadLeft(9, ' '));
                                streamWriter.Write('\t');
                                streamWriter.Write(attendanceLog.DateTime.ToString("yyyy-MM-dd HH:mm:ss", Utility.EnCulture));
                                streamWriter.Write('\t');
                                streamWriter.Write(attendanceLog.DeviceID);
                                streamWriter.Write('\t');
                                streamWriter.Write((int)attendanceLog.InOutMode);
                                streamWriter.Write('\t');
                                streamWriter.Write((int)attendanceLog.VerifyMode);
                                streamWriter.Write('\t');
                                streamWriter.WriteLine('0');
                            }

                            streamWriter.Flush();

                        }
                    }

                    MessageBox.Show("تعداد " + count.ToString() + " تردد انتقال یافت");
                }
                catch (Exception exp)
                {
                    Minolin.Face.App.Program.Logger.AddLog("Convert Error", exp);
                    MessageBox.Show("تبدیل با خطا مواجه شد");
                }
            }
        }

        /// <summary>
        /// Same input as the old-format converter, but each record has a ten-character user ID, an
        /// HH:mm:ss time, a yyyy/MM/dd Shamsi date, the hex in/out code, a fixed "08" field and the
        /// device name.
        /// </summary>
        private void uxToPerfectFormatMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.prvOpenFileDialog.Title = "انتخاب فایل با فرمت ZK";
            this.prvSaveFileDialog.DefaultExt = ".txt";
            this.prvSaveFileDialog.Filter = "Text Files|*.txt";
            int count = 0;
            if (this.prvOpenFileDialog.ShowDialog() == true && this.prvSaveFileDialog.ShowDialog() == true)
            {
                try
                {
                    using (Stream stream = this.prvOpenFileDialog.OpenFile())
                    {
                        using (Stream saveStream = prvSaveFileDialog.OpenFile())
                        {
                            StreamReader streamReader = new StreamReader(stream);
                            StreamWriter streamWriter = new StreamWriter(saveStream);
                            while (!streamReader.EndOfStream)
                            {
                                string line = streamReader.ReadLine();
                                string[] lineParts;
                                DateTime dt;
                                ShamsiDate date;
                                string logUserID;
                                try
                                {
                                    lineParts = line.Split('\t');
                                    dt = DateTime.ParseExact(lineParts[1], "yyyy-MM-dd HH:mm:ss", Utility.EnCulture);
                                    date = ShamsiDate.FromGregorian(dt);
                                    logUserID = lineParts[0].Trim();
                                    // The user ID is forced to ten characters: "12345" becomes
                                    // "0000012345", and longer IDs keep their last ten.
                                    if (logUserID.Length < 10)
                                    {
                                        logUserID = logUserID.PadLeft(10, '0');
                                    }
                                    else if (logUserID.Length > 10)
                                    {
                                        logUserID = logUserID.Substring(logUserID.Length - 10);
                                    }
                                }
                                catch
                                {
                                    continue;
                                }

                                streamWriter.Write("\"");
                                streamWriter.Write(logUserID);
                                streamWriter.Write("\",\"");
                                streamWriter.Write(dt.ToString("HH:mm:ss", Utility.EnCulture));
                                streamWriter.Write("\",\"");
                                streamWriter.Write(date.Year.ToString("D4"));
                                streamWriter.Write('/');
                                streamWriter.Write(date.Month.ToString("D2"));
                                streamWriter.Write('/');
                                streamWriter.Write(date.Day.ToString("D2"));
                                streamWriter.Write("\",\"");
                                streamWriter.Write(Utility.ConvertInOut(Program.GetInOutMode(lineParts[3])).ToString("X2"));
                                streamWriter.Write("\",\"");
                                // This column is the same constant on every line; it does not come
                                // from the input.
                                streamWriter.Write("08");
                                streamWriter.Write("\",\"");

                                int deviceId;
                                string deviceName = lineParts[2];
                                if (int.TryParse(lineParts[2], out deviceId))
                                {
                                    DeviceData device = GlobalData.Settings.Devices.FirstOrDefault(n => n.DeviceID == deviceId);
                                    if (device != null)
                                    {
                                        deviceName = device.Name.PadLeft(3, '0');
                                    }
                                }
                                streamWriter.Write(deviceName);
                                streamWriter.WriteLine("\"");
                                count++;
                            }

                            // Needed for the same reason as in the old-format converter: the
                            // writer is not disposed, so its buffer must be flushed before the
                            // stream closes.
                            streamWriter.Flush();
                        }
                    }

                    MessageBox.Show("تعداد " + count.ToString() + " تردد انتقال یافت");
                }
                catch (Exception exp)
                {
                    Minolin.Face.App.Program.Logger.AddLog("Convert Error", exp);
                    MessageBox.Show("تبدیل با خطا مواجه شد");
                }
            }
        }
    }
}
