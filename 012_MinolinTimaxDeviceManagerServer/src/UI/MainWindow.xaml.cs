/*
 * Main window of a WPF tool that manages a Windows service and the devices it talks to. A
 * five-second dispatcher timer polls the service status and asks the TimaxClient channel for
 * device connection states. Devices in Setting.Instance are added, edited and deleted here.
 * Starting or stopping the service relaunches this executable with /Start or /Stop and reports its
 * exit code. Exporting fetches each selected device's logs over the channel, then a background
 * task copies records from a temp file into one or two SQL databases inside transactions. A shared
 * prvIsStopping flag, set by the cancel button, can end that export early.
 */
using Solmevel;
using Solmevel.ServiceModel;
using Solmevel.ServiceProcess;
using Minolin.Timax.DeviceManager.Server.Common;
using Minolin.Timax.DeviceManager.Server.Properties;
using Minolin.Timax.DeviceManager.Server.UI.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Minolin.Timax.DeviceManager.Server.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields

        /// <summary>
        /// Fires every five seconds on this window's dispatcher, so TimerCallback runs on the UI
        /// thread and may touch controls directly; it runs from Window_Loaded until Window_Closing.
        /// </summary>
        private DispatcherTimer prvTimer;
        /// <summary>
        /// One client shared by the timer, the log export, the clear action and the child dialogs
        /// that receive it.
        /// </summary>
        private TimaxClient prvClient;
        /// <summary>
        /// Cancel flag for the export: set by uxCancelButton_Click and reset at the start of each
        /// export. It is read both by the per-device loop on the UI thread and by the per-record
        /// loop inside the Task.Run body.
        /// </summary>
        private bool prvIsStopping;
        /// <summary>
        /// One Process object reused for every /Start and /Stop launch; only its StartInfo is
        /// replaced before each Start, and its single Exited handler reports the outcome.
        /// </summary>
        private Process prvServiceManager;
        /// <summary>
        /// View model holding the Start and Stop enable flags that the timer and the service
        /// buttons toggle.
        /// </summary>
        private MainWindowViewModel prvVM;

        #endregion Fields

        #region Constructors

        public MainWindow()
        {
            // The helper process is wired up once here so that each later launch raises Exited
            // without subscribing again.
            prvServiceManager = new Process();
            // Without EnableRaisingEvents the Process never raises Exited, and the exit-code
            // messages would never appear.
            prvServiceManager.EnableRaisingEvents = true;
            prvServiceManager.Exited += prvServiceManager_Exited;

            // The timer is created here but only started in Window_Loaded, so no poll touches
            // controls before they exist.
            prvTimer = new DispatcherTimer(new TimeSpan(0, 0, 5), DispatcherPriority.Normal, TimerCallback, this.Dispatcher);
            BindingOptionsClass bindingOptions = new BindingOptionsClass();
            // 0x7fffffff is Int32.MaxValue, which lifts the message and buffer size limits so that
            // large log results are not rejected by the binding.
            bindingOptions.MaxReceivedMessageSize = 0x7fffffff;
            bindingOptions.MaxBufferPoolSize = 0x7fffffff;
            bindingOptions.MaxBufferSize = 0x7fffffff;
            // A ten-minute send timeout leaves room for slow log transfers from devices.
            bindingOptions.SendTimeout = new TimeSpan(0, 10, 0);
            bindingOptions.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            prvClient = new TimaxClient(Settings.Default.EndPointName, bindingOptions);
            prvVM = new MainWindowViewModel();
            // The data context is set before InitializeComponent, so bindings resolve against the
            // view model as soon as the XAML loads.
            DataContext = prvVM;
            InitializeComponent();

            // The clear-logs button appears only when the CriticalItems setting is on.
            uxClearButton.Visibility = Settings.Default.CriticalItems ? Visibility.Visible : Visibility.Collapsed;
            uxServiceVersionTextBox.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Shows the result of the helper process started with /Start or /Stop, which exits with
        /// its InstallHelper.ExitCode. Exit codes not listed here show no message.
        /// </summary>
        private void prvServiceManager_Exited(object sender, EventArgs e)
        {
            Process tempProcess = (Process)sender;
            var code = (InstallHelper.ExitCode)tempProcess.ExitCode;
            switch (code)
            {
                case InstallHelper.ExitCode.ServiceNotFound:
                    MessageBox.Show("سرویس پیدا نشد.");
                    break;

                case InstallHelper.ExitCode.Error:
                    MessageBox.Show("خطا در اجرای دستور.");
                    break;

                case InstallHelper.ExitCode.InvalidOperation:
                    MessageBox.Show("امکان اجرای فرمان وجود ندارد.");
                    break;

                case InstallHelper.ExitCode.IsNotRunning:
                    MessageBox.Show("سرویس متوقف است.");
                    break;

                case InstallHelper.ExitCode.IsNotStopped:
                    MessageBox.Show("سرویس در حال اجراست.");
                    break;
            }
        }

        /// <summary>
        /// Stage one of a device export: fetch the logs over the channel, then hand the record
        /// count to ExportToDatabase. Progress is set to 20 after a successful fetch, and
        /// ExportToDatabase fills the remaining 80. Any failure collapses the device's progress
        /// indicator, resets progress to 0 and writes a status message instead of throwing, so the
        /// caller's loop continues with the next device.
        /// </summary>
        private async Task ExportDeviceLogs(DeviceData device, bool IsNewTrafic, DateTime? from, DateTime? to)
        {
            DeviceLogsResult trafficResult;
            try
            {
                trafficResult = await prvClient.ClientChannel.GetDeviceLogs(device.DeviceID.Value, IsNewTrafic, from, to);
            }
            catch (Exception ex)
            {
                device.InProgress = Visibility.Collapsed;
                device.Operation = "خطا در دریافت تردد.";
                device.Progress = 0;
                this.Log(LoggingLevel.Error, "Export To Database.", ex);
                return;
            }
            // Only a Success result goes on to the database step; NotConnected and every other
            // result just get different status texts.
            if (trafficResult.Result == OperationResult.Success)
            {
                device.Progress = 20;
                device.Operation = "در حال ارسال به پایگاه داده...";
                try
                {
                    // The count passed here becomes the divisor for the per-record progress in
                    // ExportToDatabase.
                    await ExportToDatabase(device, trafficResult.Count);
                }
                catch (Exception ex)
                {
                    device.InProgress = Visibility.Collapsed;
                    device.Operation = "خطا در ارسال به پایگاه داده.";
                    device.Progress = 0;
                    this.Log(LoggingLevel.Error, "Export To Database.", ex);
                }
            }
            else
            {
                if (trafficResult.Result == OperationResult.NotConnected)
                {
                    device.Operation = "ارتباط با دستگاه هنوز برقرار نشده است.";
                }
                else
                {
                    device.Operation = "اشکال در ارتباط با دستگاه.";
                }
                device.InProgress = Visibility.Collapsed;
                device.Progress = 0;
            }
        }

        /// <summary>
        /// Copies connection states from the service result onto every configured device, matching
        /// on DeviceID. A device that is missing from a successful result is marked Unknown. For
        /// example, with devices 1, 2 and 3 and a result listing only 1 and 3, device 2 becomes
        /// Unknown. A failed result marks every device Unknown.
        /// </summary>
        private void UpdateDeviceStates(DeviceStatesResult deviceState)
        {
            if (deviceState.Result == OperationResult.Success)
            {
                foreach (DeviceData item in Setting.Instance.Devices)
                {
                    DeviceStateInfo state = deviceState.DevciceStatus.FirstOrDefault(n => n.DeviceID == item.DeviceID);
                    if (state != null)
                    {
                        item.ConnectionState = state.ConnectionState;
                    }
                    else
                    {
                        item.ConnectionState = ConnectionState.Unknown;
                    }
                }
            }
            else
            {
                foreach (DeviceData item in Setting.Instance.Devices)
                {
                    item.ConnectionState = ConnectionState.Unknown;
                }
            }
        }

        /// <summary>
        /// Polls the service by name and sets the status text, the Start and Stop enables and the
        /// service menu to match. Device states are requested only when the service is missing or
        /// Running. Pending, Stopped and other states skip the request and fall through to the loop
        /// at the end, which marks every device Unknown.
        /// </summary>
        private async void TimerCallback(object sender, EventArgs e)
        {
            ServiceController[] svs = ServiceController.GetServices();
            ServiceController s = svs.FirstOrDefault(n => n.ServiceName == "MinolinTimaxPlusManament");
            // With no such service installed, the Start, Stop and service menu controls are
            // disabled, but device states are still requested from the channel; any error is
            // logged and the tick ends.
            if (s == null)
            {
                uxServiceStatusTextBox.Text = "وجود ندارد";
                prvVM.IsStartEnable = false;
                prvVM.IsStopEnable = false;
                uxServiceMenuItem.IsEnabled = false;

                try
                {
                    DeviceStatesResult statuses = await prvClient.ClientChannel.GetDeviceStates();
                    UpdateDeviceStates(statuses);
                }
                catch (Exception ex)
                {
                    this.Log(LoggingLevel.Error, "Get devaice states error.", ex);
                }
                return;
            }
            uxServiceMenuItem.IsEnabled = true;
            switch (s.Status)
            {
                case ServiceControllerStatus.Running:
                    uxServiceStatusTextBox.Text = "در حال اجرا";
                    prvVM.IsStartEnable = false;
                    prvVM.IsStopEnable = true;
                    {
                        // The Running case returns after this block, so the Unknown reset at the
                        // end of the method never overwrites the states just received.
                        try
                        {
                            DeviceStatesResult statuses = await prvClient.ClientChannel.GetDeviceStates();
                            UpdateDeviceStates(statuses);
                        }
                        catch (Exception ex)
                        {
                            this.Log(LoggingLevel.Error, "Get devaice states error.", ex);
                        }
                    }
                    return;

                case ServiceControllerStatus.StartPending:
                    uxServiceStatusTextBox.Text = "منتظر اجرا";
                    prvVM.IsStartEnable = false;
                    prvVM.IsStopEnable = false;
                    break;

                case ServiceControllerStatus.StopPending:
                    uxServiceStatusTextBox.Text = "منتظر توقف";
                    prvVM.IsStartEnable = false;
                    prvVM.IsStopEnable = false;
                    break;

                case ServiceControllerStatus.Stopped:
                    uxServiceStatusTextBox.Text = "متوقف";
                    prvVM.IsStartEnable = true;
                    prvVM.IsStopEnable = false;
                    break;

                // Any other status, such as Paused, clears the text and disables both buttons.
                default:
                    uxServiceStatusTextBox.Text = "";
                    prvVM.IsStartEnable = false;
                    prvVM.IsStopEnable = false;
                    break;
            }
            // Reached for the pending, stopped and other statuses: no states are requested, so
            // every device is shown as Unknown.
            foreach (DeviceData item in Setting.Instance.Devices)
            {
                item.ConnectionState = ConnectionState.Unknown;
            }
        }

        #endregion Event Handlers

        #region Invocation Methods

        private void uxExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion Invocation Methods

        #region Invokes

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            prvTimer.Start();
            uxDeviceListDataGrid.ItemsSource = Setting.Instance.Devices;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping the timer keeps callbacks from touching controls while the window closes.
            prvTimer.Stop();
        }

        private void uxNewDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing null opens the device dialog for a new device; settings are saved only when
            // it returns true.
            DeviceWindow window = new DeviceWindow(null);
            window.Owner = this;
            window.ShowDialog();
            if (window.DialogResult.HasValue && window.DialogResult.Value)
            {
                Setting.Instance.SaveData();
            }
        }

        /// <summary>
        /// Both buttons are disabled first so a second launch cannot start while the helper runs.
        /// The next timer tick sets them again from the real service status.
        /// </summary>
        private void uxStopServiceButton_Click(object sender, RoutedEventArgs e)
        {
            prvVM.IsStopEnable = false;
            uxServiceMenuItem.IsEnabled = false;
            // The helper is this same executable, started again with a /Stop argument; its exit
            // code is shown by prvServiceManager_Exited.
            prvServiceManager.StartInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "/Stop");
            try
            {
                prvServiceManager.Start();
            }
            catch (Exception ex)
            {
                this.Log(LoggingLevel.Error, "Service Manager.", ex);
                MessageBox.Show("خطای داخلی.");
            }
        }

        private void uxStartServiceButton_Click(object sender, RoutedEventArgs e)
        {
            prvVM.IsStartEnable = false;
            uxServiceMenuItem.IsEnabled = false;
            // Same pattern as stop, using the /Start argument.
            prvServiceManager.StartInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "/Start");
            try
            {
                prvServiceManager.Start();
            }
            catch (Exception ex)
            {
                this.Log(LoggingLevel.Error, "Service Manager.", ex);
                MessageBox.Show("خطای داخلی.");
            }
        }

        private void uxEditDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            // Editing needs exactly one selected row; zero and several selections each get their
            // own message.
            if (uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show("لطفا یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else
                if (uxDeviceListDataGrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show("لطفا فقط یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                }
                else
                {
                    DeviceWindow window = new DeviceWindow((DeviceData)uxDeviceListDataGrid.SelectedItem);
                    window.Owner = this;
                    window.ShowDialog();
                    if (window.DialogResult.HasValue && window.DialogResult.Value)
                    {
                        Setting.Instance.SaveData();
                    }
                }
        }

        private void uxDeleteDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            if (uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show("لطفا یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                return;
            }
            if (MessageBox.Show("آیا از حذف این دستگاه(ها) اطمینان دارید؟", "سوال", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.RtlReading) == MessageBoxResult.Yes)
            {
                // The selection is copied to a list first, because removing devices from the bound
                // collection changes SelectedItems while it is being enumerated.
                foreach (DeviceData item in uxDeviceListDataGrid.SelectedItems.Cast<DeviceData>().ToList())
                {
                    Setting.Instance.Devices.Remove(item);
                }
                // Settings are saved once, after all removals.
                Setting.Instance.SaveData();
            }
        }

        private void uxSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow window = new SettingsWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// Exports the selected devices one after another. Toolbar, menu and exit are locked by
        /// StartProgress and released by EndProgress after the loop, including when it breaks
        /// early.
        /// </summary>
        private async void uxExportToDatabaseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show(Properties.Resources.PlleaseSelectAtLastOneDevice, Properties.Resources.Message, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                return;
            }

            TrafficOptionWindow trOption = new TrafficOptionWindow();
            bool? result = trOption.ShowDialog();
            // A null dialog result is treated the same as true, so only an explicit false cancels
            // the export.
            if (result ?? true)
            {
                List<DeviceData> devices = uxDeviceListDataGrid.SelectedItems.Cast<DeviceData>().ToList();
                StartProgress();
                // The flag is reset before the loop so that a cancel from an earlier export does
                // not stop this one at once.
                prvIsStopping = false;
                foreach (DeviceData device in devices)
                {
                    device.InProgress = Visibility.Visible;
                    device.Operation = "درحال دریافت ترددها...";
                    await ExportDeviceLogs(device, trOption.Result.IsNew, trOption.Result.From, trOption.Result.To);
                    // Devices are exported one at a time. Program.IsStopping or the cancel button
                    // ends the loop after the current device; the cancel button also acts per
                    // record inside ExportToDatabase.
                    if (Program.IsStopping || prvIsStopping)
                        break;
                }
                EndProgress();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread through Task.Run. It opens a connection and transaction for
        /// each database enabled in Setting.Instance, reads records from Utility.TempFile and
        /// inserts each record only when the matching exists check returns false. It commits once
        /// at the end. An exception thrown here faults the returned task, which ExportDeviceLogs
        /// catches.
        /// </summary>
        private Task ExportToDatabase(DeviceData device, int count)
        {
            return Task.Run(() =>
            {
                SqlConnection connCenter = null;
                SqlConnection connTime = null;
                SqlTransaction transCenter = null;
                SqlTransaction transTime = null;
                try
                {
                    int current = 0;
                    // The center connection is opened first; if it fails, the exception is
                    // rethrown before any transaction exists.
                    if (Setting.Instance.CenterHasDatabase)
                    {
                        connCenter = new SqlConnection(Setting.Instance.CenterConnectionString);
                        try
                        {
                            connCenter.Open();
                        }
                        catch (Exception ex)
                        {
                            this.Log(LoggingLevel.Error, "Time Database connection faild:", ex);
                            throw;
                        }
                        transCenter = connCenter.BeginTransaction();
                    }
                    if (Setting.Instance.TimeHasDatabase)
                    {
                        connTime = new SqlConnection(Setting.Instance.TimeConnectionString);
                        try
                        {
                            connTime.Open();
                        }
                        catch (Exception ex)
                        {
                            this.Log(LoggingLevel.Error, "Time Database connection faild:", ex);
                            // If the time connection fails, the already open center connection is
                            // closed before rethrowing.
                            if (Setting.Instance.CenterHasDatabase)
                            {
                                connCenter.Close();
                            }
                            throw;
                        }
                        transTime = connTime.BeginTransaction();
                    }
                    // FileShare.None holds the temp file exclusively while it is read.
                    using (System.IO.FileStream reader = new System.IO.FileStream(Utility.TempFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                    {
                        AttendanceLog item;
                        System.IO.StreamReader streamReader = new System.IO.StreamReader(reader);
                        string line = string.Empty;
                        // The loop runs until Utility.Read returns false; current counts the
                        // records processed so far.
                        while (Utility.Read(streamReader, out item, out line))
                        {
                            current++;
                            if (Setting.Instance.TimeHasDatabase)
                            {
                                if (!Utility.TimeExists(item, connTime, transTime))
                                {
                                    Utility.TimeInsert(item, connTime, transTime);
                                }
                            }
                            if (Setting.Instance.CenterHasDatabase)
                            {
                                if (Utility.CenterExists(item, connCenter, transCenter) == false)
                                {
                                    Utility.CenterInsert(item, device.Name, connCenter, transCenter);
                                }
                            }

                            // DeviceData is bound to the grid, so progress is posted to the UI
                            // dispatcher rather than set from this thread. current * 80 / count is
                            // integer division: with count 200 and current 50 it gives 4000 / 200
                            // = 20, so progress becomes 40, and the last record brings it to 100.
                            Dispatcher.BeginInvoke(new Action<DeviceData, double>((DeviceData d, double pr) =>
                            {
                                d.Progress = 20 + pr;
                            }), device, current * 80 / count);
                            // Cancel is checked after each record. A break still reaches the
                            // commits below, so records processed before the cancel are committed.
                            if (prvIsStopping)
                                break;
                        }
                    }
                    if (Setting.Instance.TimeHasDatabase)
                    {
                        transTime.Commit();
                        connTime.Close();
                        // Setting the connection to null after Close keeps the finally block from
                        // closing it a second time.
                        connTime = null;
                    }
                    if (Setting.Instance.CenterHasDatabase)
                    {
                        transCenter.Commit();
                        connCenter.Close();
                        connCenter = null;
                    }
                }
                finally
                {
                    // Reached with a non-null connection only when an exception skipped the
                    // commits, so the connection is closed without a commit.
                    if (connCenter != null)
                    {
                        connCenter.Close();
                    }
                    if (connTime != null)
                    {
                        connTime.Close();
                    }
                }
            });
        }

        /// <summary>
        /// Locks navigation during an export and enables cancel, the only control that should act
        /// mid-export; EndProgress reverses each setting.
        /// </summary>
        private void StartProgress()
        {
            uxToolbar.IsEnabled = false;
            uxMenu.IsEnabled = false;
            uxExitButton.IsEnabled = false;
            uxCancelButton.IsEnabled = true;
        }

        private void EndProgress()
        {
            uxToolbar.IsEnabled = true;
            uxMenu.IsEnabled = true;
            uxExitButton.IsEnabled = true;
            uxCancelButton.IsEnabled = false;
        }

        private void uxExportToFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ExportLogs exLog = new ExportLogs(prvClient);
            exLog.Owner = this;
            exLog.ShowDialog();
        }

        private void uxCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled at once; the export stops after the current record or device,
            // not instantly.
            prvIsStopping = true;
            uxCancelButton.IsEnabled = false;
        }

        /// <summary>
        /// Clears stored logs on the selected devices after a yes/no question and a password check.
        /// Devices are handled one at a time. A communication exception marks that device and moves
        /// on to the next, and Program.IsStopping ends the loop early. The cancel button is not
        /// enabled here, so this loop ignores prvIsStopping.
        /// </summary>
        private async void uxClearButton_Click(object sender, RoutedEventArgs e)
        {
            if (uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show("لطفا حداقل یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                return;
            }
            if (MessageBox.Show("آیا از حذف اطلاعات ترددها از این دستگاه(ها) اطمینان دارید؟", "سوال", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.RtlReading) == MessageBoxResult.Yes)
            {
                Password pass = new Password(PasswordWindowType.Authenticate);
                pass.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                pass.Owner = (Window)this;
                bool? result = pass.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    uxMenu.IsEnabled = false;
                    uxToolbar.IsEnabled = false;
                    List<DeviceData> devices = uxDeviceListDataGrid.SelectedItems.Cast<DeviceData>().ToList();
                    foreach (DeviceData item in devices)
                    {
                        item.Operation = "در حال حذف ترددها...";
                        OperationResultData result1;
                        try
                        {
                            result1 = await prvClient.ClientChannel.ClearLogs(item.DeviceID.Value);
                        }
                        catch (Exception ex)
                        {
                            this.Log(LoggingLevel.Error, "Clear logs.", ex);
                            item.Operation = "خطای ارتباط با دستگاه";
                            continue;
                        }
                        if (result1.Result == OperationResult.Success)
                        {
                            item.Operation = "ترددها حذف گردید.";
                        }
                        else
                        {
                            item.Operation = "خطای ارتباط با دستگاه";
                        }
                        if (Program.IsStopping)
                            break;
                    }
                    uxMenu.IsEnabled = true;
                    uxToolbar.IsEnabled = true;
                }
            }
        }

        private void uxDeviceSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (uxDeviceListDataGrid.SelectedItems.Count == 0)
            {
                MessageBox.Show("لطفا حداقل یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                return;
            }
            // The dialog receives only the IDs of the selected devices, read through
            // DeviceID.Value.
            DeviceSettings deviceSettings = new DeviceSettings(prvClient, uxDeviceListDataGrid.SelectedItems.Cast<DeviceData>().Select(n => n.DeviceID.Value).ToList());
            deviceSettings.Owner = this;
            deviceSettings.ShowDialog();
        }

        private void uxChengePassword_Click(object sender, RoutedEventArgs e)
        {
            // The same Password dialog opened in change mode; its result is not checked here.
            Password pass = new Password(PasswordWindowType.ChangePassword);
            pass.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            pass.Owner = (Window)this;
            pass.ShowDialog();
        }

        #endregion Invokes
    }
}
