/*
 * Manages a list of devices, each paired with an IPC.Talrilia, and runs batch operations on the
 * selected devices one device at a time. A command marks the devices in progress, registers the
 * list through StartQueue, and starts the operation on the first device. Each completion handler
 * then writes the head device's result, removes it, starts the same operation on the next device
 * and calls QueueStep. The same list object is passed as UserState and kept in prvQueues, so
 * CancelOperation can trim a running queue. A DispatcherTimer polls a Windows service every two
 * seconds to drive the start and stop buttons. File import runs on a thread-pool thread and
 * reports back through the window's Dispatcher.
 */
using Solmevel.Localization;
using Solmevel.Presentation;
using Solmevel.ServiceProcess;
using Minolin.Talrilia.Face.IPC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Minolin.Talrilia.Face
{
    /// <summary>
    /// Each attribute names a derived property (StopEnabled or StartEnabled) together with the two
    /// properties it is computed from at the end of the class.
    /// </summary>
    [Solmevel.Presentation.Dependency(nameof(StopEnabled), nameof(ServiceOperationEnabled), nameof(StopEnabledInternal))]
    [Solmevel.Presentation.Dependency(nameof(StartEnabled), nameof(ServiceOperationEnabled), nameof(StartEnabledInternal))]
    public class MainWindowViewModel : PresentationEntity
    {
        #region Constructors
        /// <summary>
        /// Builds one device model and one IPC.Talrilia per saved device, subscribes to all completion
        /// events, and starts polling the collection service every two seconds.
        /// </summary>
        public MainWindowViewModel(MainWindow mainWindow)
        {
            // Import starts enabled; ImportFromFile turns this off while its worker runs and turns
            // it back on when the worker finishes or fails.
            ImportFromFileEnabled = true;

            // Both dialogs are created once and reused by ImportFromFile, so their settings and
            // last-used folders persist between imports.
            prvSaveFileDialog = new Microsoft.Win32.SaveFileDialog();
            prvOpenFileDialog = new Microsoft.Win32.OpenFileDialog();
            prvOpenFileDialog.CheckFileExists = true;
            prvOpenFileDialog.CheckPathExists = true;
            prvOpenFileDialog.Multiselect = false;
            prvOpenFileDialog.RestoreDirectory = true;
            prvSaveFileDialog.CheckPathExists = true;
            prvSaveFileDialog.Filter = "Text File|*.txt";
            prvOpenFileDialog.Title = Properties.Resources.OpenFileDialogTitle;

            // If building a device throws, the devices added so far stay in Devices and the rest
            // are skipped; the error is logged and the constructor carries on, so the timer still
            // starts.
            try
            {
                Devices = new ObservableCollection<DeviceItemModel>();
                foreach (var device in Program.InternalData.Devices)
                {
                    // Each Talrilia is built from the saved device and is given the window's
                    // Dispatcher.
                    var talrilia = new IPC.Talrilia(mainWindow.Dispatcher, device);
                    Devices.Add(new DeviceItemModel(device, talrilia));
                    // These six subscriptions must match the ones in NewDevice and the
                    // unsubscriptions in RemoveDevice; a missing handler would leave that
                    // operation's queue unfinished.
                    talrilia.OnClearLogsCompleted += Talrilia_OnClearLogsCompleted;
                    talrilia.OnConnectionStateChanged += Talrilia_OnConnectionStateChanged;
                    talrilia.OnGetDateTimeCompleted += Talrilia_OnGetDateTimeCompleted;
                    talrilia.OnGetNewTrafficsCompleted += Talrilia_OnGetNewTrafficsCompleted;
                    talrilia.OnGetTrafficsCompleted += Talrilia_OnGetTrafficsCompleted;
                    talrilia.OnSetDateTimeToCurrentCompleted += Talrilia_OnSetDateTimeToCurrentCompleted;
                }
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("Get device plugin info error", ex);
            }
            // The command fills this same list instance in place, because SelectedDevices has only
            // a getter.
            SelectedDevices = new List<DeviceItemModel>();
            SelectedItemsCommand = new SelectedItemsChangedCommand(SelectedDevices);

            prvMainWindow = mainWindow;

            // The controller is bound to the fixed ServiceName and is polled by Timer_Tick.
            prvServiceController = new ServiceController(ServiceName);
            prvTimer = new DispatcherTimer();
            prvTimer.Tick += Timer_Tick;
            // The tick interval is two seconds: hours 0, minutes 0, seconds 2.
            prvTimer.Interval = new TimeSpan(0, 0, 2);
            prvTimer.Start();
        }
        #endregion

        #region Methods
#region TimerTick

        /// <summary>
        /// The timer is stopped while the status is read so ticks do not overlap; it is restarted
        /// in every branch.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped for the whole tick, and every branch below starts it again
            // before returning.
            prvTimer.Stop();
            try
            {
                // Refresh is required because ServiceController caches Status; without it the
                // reported state would never change.
                prvServiceController.Refresh();

                // The status enum name, such as "Running" or "StopPending", is used as a resource
                // key, so each state needs a matching resource string.
                ServiceStatus = Properties.Resources.ResourceManager.GetString(prvServiceController.Status.ToString());

                if (prvServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    ServiceOperationEnabled = true;

                    // Stopped leaves only Start usable; StartEnabled and StopEnabled also require
                    // ServiceOperationEnabled.
                    StopEnabledInternal = false;
                    StartEnabledInternal = true;

                    prvTimer.Start();
                }
                else if (prvServiceController.Status == ServiceControllerStatus.Running)
                {
                    // Running leaves only Stop usable.
                    ServiceOperationEnabled = true;

                    StopEnabledInternal = true;
                    StartEnabledInternal = false;

                    prvTimer.Start();
                }
                else
                {
                    // Pending and paused states disable both buttons through
                    // ServiceOperationEnabled and leave the two internal flags as they were.
                    ServiceOperationEnabled = false;
                    prvTimer.Start();
                }
            }
            catch
            {
                // Status throws when no service with this name exists, so any exception is shown
                // as not installed, with both buttons off.
                ServiceOperationEnabled = false;
                ServiceStatus = Properties.Resources.NotInstalled;
                StopEnabledInternal = false;
                StartEnabledInternal = false;
                prvTimer.Start();
            }
        }

        /// <summary>
        /// UserState is the queue list that SetTime passed in; devices[0] is always the device
        /// whose request just completed.
        /// </summary>
        private void Talrilia_OnSetDateTimeToCurrentCompleted(object sender, OnDefualtEventArgs e)
        {
            IList<DeviceItemModel> devices = e.UserState as List<DeviceItemModel>;

            if (e.Result == ActionResult.Success)
            {
                devices[0].Operation = Properties.Resources.Done;
            }
            else
            {
                // A failed result is shown by looking up the ActionResult name as a resource key.
                devices[0].Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
            }

            devices[0].InProgress = false;
            // The head is removed before the next call, so the new head is the device that the
            // next completion refers to. For example, [A,B,C] becomes [B,C] and B is started.
            devices.RemoveAt(0);
            if (devices.Count > 0)
            {
                // The same list is passed on as UserState, so prvQueues and CancelOperation keep
                // seeing the live queue.
                devices[0].Talrilia.SetDateTimeToCurrentAsync(e.UserState);
            }
            // QueueStep drops the queue once it is empty and recomputes CancelEnabled.
            QueueStep(devices);
        }

        private void Talrilia_OnGetTrafficsCompleted(object sender, OnGetNewTrafficEventArgs e)
        {
            // UserState is the object[] built by the two download commands: index 0 is the queue,
            // 1 and 2 are the date range, and 3 is true for a database export and false for a file
            // export.
            var args = e.UserState as object[];
            var devices = args[0] as List<DeviceItemModel>;

            // The range is unpacked here so the next device can be queried with the same dates.
            DateTime? fromDate = (DateTime?)args[1];
            DateTime? toDate = (DateTime?)args[2];

            bool toDatabase = (bool)args[3];

            // Counts only the rows actually inserted, so duplicates skipped by Utility.Exists are
            // not included.
            int count = 0;

            if (e.Result == ActionResult.Success)
            {
                if (!toDatabase)
                {
                    // File export appends this device's logs to the file named by prvFileName, in
                    // the same line format as ToTimax1.
                    var traffics = ToTimax(e.Traffics);
                    // Append mode adds each device's lines in turn to the file that
                    // DownloadAttendanceLogDeviceToFile emptied at the start.
                    using (var stream = new StreamWriter(prvFileName, true))
                    {
                        foreach (var item in traffics)
                            stream.WriteLine(item);
                        stream.Flush();
                    }
                    devices[0].Operation = Properties.Resources.Done;
                }
                else
                {
                    // Each device opens its own connection, which is closed in the finally block
                    // below.
                    var connection = new SqlConnection(Program.InternalData.ConnectionString);
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception ex)
                    {
                        // A failed Open only sets the message; the state check below then skips
                        // the insert, and the queue still advances.
                        Program.Logger.AddLog("Sql Connection Error", ex);
                        devices[0].Operation = Properties.Resources.ConnectionFailMessage;
                    }

                    if (connection.State == ConnectionState.Open)
                    {
                        try
                        {
                            foreach (var traffic in e.Traffics)
                            {
                                // Each traffic is checked against the database first, so running
                                // the same download twice does not add duplicate rows.
                                if (!Utility.Exists(traffic, connection))
                                {
                                    count++;
                                    Utility.Insert(traffic, traffic.DeviceID.ToString(), connection);
                                }
                            }
                            devices[0].Operation = Properties.Resources.Done;
                        }
                        catch (Exception ex)
                        {
                            Program.Logger.AddLog("Insert error", ex);
                            // After an insert error, the message is formatted with the total
                            // number received and the number inserted before the error, for
                            // example 50 and 20.
                            devices[0].Operation = string.Format(Properties.Resources.ExportToDatabaseDone, e.Traffics.Count, count);
                        }
                        finally
                        {
                            connection.Close();
                        }
                    }
                }
            }
            else
            {
                // A device-side failure is shown through the ActionResult name resource, and no
                // file or database work is done.
                devices[0].Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
            }
            devices[0].InProgress = false;
            devices.RemoveAt(0);
            if (devices.Count > 0)
            {
                // The next device gets the same date range and the same object[] UserState,
                // including the export target flag.
                devices[0].Talrilia.GetTrafficsAsync(fromDate, toDate, e.UserState);
            }
            QueueStep(devices);
        }


        /// <summary>
        /// Raises when we try to get new logs from the device.
        /// </summary>
        /// <param name="sender"><see cref="IPC.Talrilia"/></param>
        /// <param name="e"></param>
        private void Talrilia_OnGetNewTrafficsCompleted(object sender, OnGetNewTrafficEventArgs e)
        {
            // This event is not part of a queue: the device is found by e.DeviceID, and First
            // throws if no device in Devices has that ID.
            if (e.Result == ActionResult.Success)
            {
                Devices.First(n => n.ID == e.DeviceID).Operation = Properties.Resources.Done;
            }
            else
            {
                Devices.First(n => n.ID == e.DeviceID).Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
            }

            Devices.First(n => n.ID == e.DeviceID).InProgress = false;
        }
        /// <summary>
        /// Raises when we try to get date time of the device.
        /// </summary>
        private void Talrilia_OnGetDateTimeCompleted(object sender, OnGetDateTimeEventArgs e)
        {
            // The queue is handled the same way as in Talrilia_OnSetDateTimeToCurrentCompleted.
            IList<DeviceItemModel> devices = e.UserState as List<DeviceItemModel>;

            if (e.Result == ActionResult.Success)
            {
                // On success the result is the ShamsiDate text followed by a 24-hour time, for
                // example " 14:05"; this relies on e.DateTime having a value whenever Result is
                // Success.
                devices[0].Operation = ShamsiDate.FromGregorian(e.DateTime.Value).ToString() + " " + e.DateTime.Value.ToString("HH:mm");
            }
            else
            {
                devices[0].Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
            }
            devices[0].InProgress = false;
            devices.RemoveAt(0);
            if (devices.Count > 0)
            {
                devices[0].Talrilia.GetDateTimeAsync(e.UserState);
            }
            QueueStep(devices);
        }

        /// <summary>
        /// Raises when connection state of a device has changed.
        /// </summary>
        /// <param name="sender"><see cref="IPC.Talrilia"/></param>
        /// <param name="e"></param>
        private void Talrilia_OnConnectionStateChanged(object sender, OnConnectionStateChangedEventArgs e)
        {
            // Connection events are matched by device ID rather than by a queue, because they are
            // not tied to a command.
            DeviceItemModel device = Devices.First(n => n.ID == e.DeviceID);

            // Devices with PingDevice off always show Unknown. Otherwise Status true gives
            // Reachable, false gives Unreachable and null gives Error.
            if (device.PingDevice)
            {
                if (e.Status.HasValue)
                {
                    if (e.Status.Value)
                    {
                        device.NetworkState = DeviceNetworkState.Reachable;
                    }
                    else
                    {
                        device.NetworkState = DeviceNetworkState.Unreachable;
                    }
                }
                else
                {
                    device.NetworkState = DeviceNetworkState.Error;
                }
            }
            else
            {
                device.NetworkState = DeviceNetworkState.Unknown;
            }

            // Clears InProgress in every case, including when PingDevice is off.
            device.InProgress = false;
        }

        private void Talrilia_OnClearLogsCompleted(object sender, OnDefualtEventArgs e)
        {
            // The queue is handled the same way as in the other completion handlers: report on the
            // head, remove it, start the next, then step.
            IList<DeviceItemModel> devices = e.UserState as List<DeviceItemModel>;

            if (e.Result == ActionResult.Success)
            {
                devices[0].Operation = Properties.Resources.Done;
            }
            else
            {
                devices[0].Operation = Properties.Resources.ResourceManager.GetString(e.Result.ToString());
            }
            devices[0].InProgress = false;
            devices.RemoveAt(0);
            if (devices.Count > 0)
            {
                devices[0].Talrilia.ClearLogsAsync(e.UserState);
            }
            QueueStep(devices);
        }
#endregion

        private void NewDevice()
        {
            var deviceItemModel = new DeviceItemModel();
            // The dialog gets the whole Devices collection as well as the new, empty model.
            var deviceWindow = new DeviceWindow(deviceItemModel, Devices);
            deviceWindow.Owner = prvMainWindow;
            if (deviceWindow.ShowDialog() == true)
            {
                // The edited values are copied into Entity before the Talrilia is built from that
                // entity.
                deviceItemModel.LoadToEntity();

                // A new device needs the same Talrilia and the same event subscriptions as devices
                // loaded at startup, or its operations would never report completion.
                deviceItemModel.Talrilia = new IPC.Talrilia(prvMainWindow.Dispatcher, deviceItemModel.Entity);
                // The device is added both to the saved data and to the bound collection; SaveData
                // below then writes the saved data.
                Program.InternalData.Devices.Add(deviceItemModel.Entity);
                Devices.Add(deviceItemModel);

                deviceItemModel.Talrilia.OnClearLogsCompleted += Talrilia_OnClearLogsCompleted;
                deviceItemModel.Talrilia.OnConnectionStateChanged += Talrilia_OnConnectionStateChanged;
                deviceItemModel.Talrilia.OnGetDateTimeCompleted += Talrilia_OnGetDateTimeCompleted;
                deviceItemModel.Talrilia.OnGetNewTrafficsCompleted += Talrilia_OnGetNewTrafficsCompleted;
                deviceItemModel.Talrilia.OnGetTrafficsCompleted += Talrilia_OnGetTrafficsCompleted;
                deviceItemModel.Talrilia.OnSetDateTimeToCurrentCompleted += Talrilia_OnSetDateTimeToCurrentCompleted;

                Program.InternalData.SaveData();
            }
        }
        private void EditDevice()
        {
            // Editing needs exactly one selected device; zero and more than one each show their
            // own message.
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Properties.Resources.SelectOne);
            }
            else if (SelectedDevices.Count > 1)
            {
                MessageBox.Show(Properties.Resources.JustSelectOneItem);
            }
            else
            {
                var deviceItemModel = SelectedDevices[0];
                var deviceWindow = new DeviceWindow(deviceItemModel, Devices);
                deviceWindow.Owner = prvMainWindow;
                if (deviceWindow.ShowDialog() == true)
                {
                    // Only the entity is updated and saved; the device keeps the Talrilia it
                    // already had.
                    deviceItemModel.LoadToEntity();
                    
                    Program.InternalData.SaveData();
                }
            }
        }
        private void RemoveDevice()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Properties.Resources.AtLeastSelectOne);
            }
            else
            {
                if (MessageBox.Show(prvMainWindow, Properties.Resources.DeleteConfirmation
                    , Properties.Resources.Device, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // A copy is iterated, so changes to SelectedDevices during removal do not
                    // disturb the loop.
                    var list = SelectedDevices.ToList();
                    foreach (var item in list)
                    {
                        // The Talrilia timer is stopped and every handler is detached so a removed
                        // device can no longer raise events into this view model.
                        item.Talrilia.StopTimer();
                        // Unsubscribing all six handlers mirrors the subscriptions made in the
                        // constructor and NewDevice.
                        item.Talrilia.OnClearLogsCompleted -= Talrilia_OnClearLogsCompleted;
                        item.Talrilia.OnConnectionStateChanged -= Talrilia_OnConnectionStateChanged;
                        item.Talrilia.OnGetDateTimeCompleted -= Talrilia_OnGetDateTimeCompleted;
                        item.Talrilia.OnGetNewTrafficsCompleted -= Talrilia_OnGetNewTrafficsCompleted;
                        item.Talrilia.OnGetTrafficsCompleted -= Talrilia_OnGetTrafficsCompleted;
                        item.Talrilia.OnSetDateTimeToCurrentCompleted -= Talrilia_OnSetDateTimeToCurrentCompleted;
                        // The device is removed from both the saved data and the bound collection,
                        // and the data is saved once after the loop.
                        Program.InternalData.Devices.Remove(item.Entity);
                        Devices.Remove(item);
                    }
                    Program.InternalData.SaveData();
                }
            }
        }
        private void SetTime()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Properties.Resources.AtLeastSelectOne);
            }
            else
            {
                // Devices already busy are left out, so no device is ever in two queues at once.
                // For example, selecting A (busy), B and C queues [B,C].
                var devices = SelectedDevices.Where(n => n.InProgress == false).ToList();
                if (devices.Count > 0)
                {
                    // Every queued device is marked busy right away, so other commands skip it
                    // until its own completion clears the flag.
                    devices.ForEach(n => n.InProgress = true);
                    // The list registered here is the same object that is passed as UserState
                    // below, so the handlers and CancelOperation all act on one list.
                    StartQueue(devices);
                    // Only the first device is started; the completion handler starts each
                    // following device.
                    devices.First().Talrilia.SetDateTimeToCurrentAsync(devices);
                }
            }
        }
        private void GetTime()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Properties.Resources.AtLeastSelectOne);
            }
            else
            {
                // Follows the same queue pattern as SetTime, completed by
                // Talrilia_OnGetDateTimeCompleted.
                var devices = SelectedDevices.Where(n => n.InProgress == false).ToList();
                if (devices.Count > 0)
                {
                    devices.ForEach(n => n.InProgress = true);
                    StartQueue(devices);
                    devices.First().Talrilia.GetDateTimeAsync(devices);
                }
            }
        }
        private void ChangePassword()
        {
            // The true argument is passed on to PasswordWindow unchanged.
            var passwordWindow = new PasswordWindow(true);
            passwordWindow.Owner = prvMainWindow;
            passwordWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            passwordWindow.ShowDialog();
        }

        private void DownloadAttendanceLogDeviceToFile()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Properties.Resources.AtLeastSelectOne);
            }
            else
            {
                var exportTrafficWindow = new ExportTrafficWindow(false);
                exportTrafficWindow.Owner = prvMainWindow;
                if (exportTrafficWindow.ShowDialog() == true)
                {
                    // The file name is kept in a field because the completion handler writes the
                    // file later, after the dialog has closed. It is emptied once here, and each
                    // device appends to it.
                    prvFileName = exportTrafficWindow.FileName;
                    // The file is emptied even when every selected device turns out to be busy, in
                    // which case it stays empty.
                    File.WriteAllText(prvFileName, "");
                    var devices = SelectedDevices.Where(n => n.InProgress == false).ToList();
                    if (devices.Count > 0)
                    {
                        devices.ForEach(n =>
                        {
                            n.InProgress = true;
                            // The receiving message is shown on every queued device at once, not
                            // only on the device being read.
                            n.Operation = Properties.Resources.RecievingTraffics;
                        });
                        StartQueue(devices);
                        // The element order of this array must match the unpacking in
                        // Talrilia_OnGetTrafficsCompleted; the final false selects file output.
                        devices.First().Talrilia.GetTrafficsAsync(exportTrafficWindow.PeriodDataEntity.FromDate, exportTrafficWindow.PeriodDataEntity.ToDate
                            , new object[] { devices, exportTrafficWindow.PeriodDataEntity.FromDate, exportTrafficWindow.PeriodDataEntity.ToDate, false });
                    }
                }
            }
        }
        private void DownloadAttendanceLogDeviceToDatabase()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Properties.Resources.AtLeastSelectOne);
            }
            else
            {
                // Unlike the file export, no file is chosen here; the window is built with true.
                var exportTrafficWindow = new ExportTrafficWindow(true);
                exportTrafficWindow.Owner = prvMainWindow;
                if (exportTrafficWindow.ShowDialog() == true)
                {
                    var devices = SelectedDevices.Where(n => n.InProgress == false).ToList();
                    if (devices.Count > 0)
                    {
                        devices.ForEach(n =>
                        {
                            n.InProgress = true;
                            n.Operation = Properties.Resources.RecievingTraffics;
                        });
                        StartQueue(devices);
                        // The final true makes the completion handler insert into the database
                        // instead of writing a file.
                        devices.First().Talrilia.GetTrafficsAsync(exportTrafficWindow.PeriodDataEntity.FromDate, exportTrafficWindow.PeriodDataEntity.ToDate
                            , new object[] { devices, exportTrafficWindow.PeriodDataEntity.FromDate, exportTrafficWindow.PeriodDataEntity.ToDate, true });
                    }
                }
            }
        }
        private void ClearDeviceTraffics()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Properties.Resources.AtLeastSelectOne);
            }
            else if (MessageBox.Show(Properties.Resources.ClearLogConfirmation
                , Properties.Resources.Device, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Follows the same queue pattern, completed by Talrilia_OnClearLogsCompleted.
                var devices = SelectedDevices.Where(n => n.InProgress == false).ToList();
                if (devices.Count > 0)
                {
                    devices.ForEach(n => n.InProgress = true);
                    StartQueue(devices);
                    devices.First().Talrilia.ClearLogsAsync(devices);
                }
            }
        }

        private void ImportFromFile()
        {
            if (prvOpenFileDialog.ShowDialog(prvMainWindow) == true)
            {
                if (prvSaveFileDialog.ShowDialog(prvMainWindow) == true)
                {
                    // The output is opened with FileMode.Create, which truncates the file, so
                    // choosing the input path as the output would destroy the input before it is
                    // read.
                    if (prvSaveFileDialog.FileName == prvOpenFileDialog.FileName)
                    {
                        MessageBox.Show(Properties.Resources.CannotSaveTheFile);
                        return;
                    }
                    StatusBarMessage = Properties.Resources.RecievingTraffics;
                    // Import stays disabled until the worker posts its result back to the UI
                    // thread.
                    ImportFromFileEnabled = false;
                    // These locals are captured by the worker lambda and are only written inside
                    // it.
                    int deviceId = 0;
                    int personelCode = 0;
                    DateTime dateTime;
                    // The paths are copied into locals so the worker does not touch the dialog
                    // objects from another thread.
                    string openFileName = prvOpenFileDialog.FileName;
                    string saveFileName = prvSaveFileDialog.FileName;
                    // Parsing runs on a thread-pool thread; every UI update below goes through
                    // Dispatcher.BeginInvoke.
                    ThreadPool.QueueUserWorkItem(n =>
                    {
                        try
                        {
                            using (var openFileStream = new FileStream(openFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                using (var saveFileStream = new FileStream(saveFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                                {
                                    using (var openedFileStream = new StreamReader(openFileStream))
                                    {
                                        using (var savedFileStream = new StreamWriter(saveFileStream))
                                        {

                                            // The first line is read and discarded as a header.
                                            openedFileStream.ReadLine();

                                            string line;
                                            // Reading stops at end of file or at the first empty
                                            // line, so anything after a blank line is not
                                            // imported.
                                            while (!string.IsNullOrEmpty(line = openedFileStream.ReadLine()))
                                            {
                                                var splittedLine = line.Split('\t');
                                                // Only lines with exactly ten tab-separated fields
                                                // are used. Field 1 is the device ID, field 2 the
                                                // personnel code and field 9 the timestamp; lines
                                                // that fail any parse are skipped without notice.
                                                if (splittedLine.Length == 10)
                                                {
                                                    if (int.TryParse(splittedLine[1], out deviceId) &&
                                                        int.TryParse(splittedLine[2], out personelCode))
                                                    {
                                                        // The timestamp must match "yyyy-MM-dd HH:mm:ss"
                                                        // exactly; a null provider means the current culture
                                                        // is used.
                                                        if (DateTime.TryParseExact(splittedLine[9], "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out dateTime))
                                                        {
                                                            // Only PersonelCode and DateTime reach the output
                                                            // line; the other fields set here do not appear in
                                                            // it.
                                                            savedFileStream.WriteLine(ToTimax1(new Traffic()
                                                            {
                                                                DeviceID = (UInt32)deviceId,
                                                                DateTime = dateTime,
                                                                PersonelCode = personelCode,
                                                                ReceiveDateTime = DateTime.Now,
                                                                TrafficType = TrafficType.Normal
                                                            }));
                                                        }
                                                    }
                                                }
                                            }
                                            // The writer is flushed before the streams close, so
                                            // all lines reach the output file.
                                            savedFileStream.Flush();
                                        }
                                    }
                                }
                            }
                            // Success is reported on the UI thread, which enables import again.
                            prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ImportFromFileEnabled = true;
                                StatusBarMessage = Properties.Resources.Done;
                            }));
                        }
                        catch (Exception exp)
                        {
                            // Any I/O or parse exception is logged and shown on the UI thread, the
                            // status is cleared, and import is enabled again.
                            prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Program.Logger.AddLog("Import From File Exception", exp);
                                MessageBox.Show(Properties.Resources.UnexpectedError);
                                StatusBarMessage = "";
                                ImportFromFileEnabled = true;
                            }));
                        }

                    });
                }
            }
        }
        /// <summary>
        /// Empties every running queue but its head, so each queue stops after the device in hand;
        /// the dropped devices are released and marked as cancelled.
        /// </summary>
        private void CancelOperation()
        {
            // The head at index 0 is left alone because its request is already running; when it
            // completes, its handler finds the list empty, starts nothing more, and QueueStep
            // removes the queue. For example, [A,B,C] becomes [A].
            foreach (var queue in prvQueues)
            {
                while (queue.Count > 1)
                {
                    // Dropped devices are marked not busy and shown as cancelled, so later
                    // commands can pick them up.
                    queue[1].InProgress = false;
                    queue[1].Operation = Properties.Resources.Cancel;
                    queue.RemoveAt(1);
                }
            }
        }
        /// <summary>
        /// Called when a device queue is started; Cancel stays enabled while any queue runs.
        /// </summary>
        private void StartQueue(IList<DeviceItemModel> devices)
        {
            // CancelEnabled is set to true as soon as one queue is registered.
            prvQueues.Add(devices);
            CancelEnabled = true;
        }
        /// <summary>
        /// Called by the completion handlers after the finished head is removed.
        /// </summary>
        private void QueueStep(IList<DeviceItemModel> devices)
        {
            // A queue is removed only once it has no devices left; the list is matched as the same
            // object.
            if (devices.Count == 0)
                prvQueues.Remove(devices);
            // Cancel stays enabled while any other queue is still running.
            CancelEnabled = prvQueues.Count > 0;
        }

        private void StopService()
        {
            // The timer is stopped so a poll cannot re-enable the buttons while the stop command
            // runs.
            prvTimer.Stop();
            ServiceOperationEnabled = false;

            // The callback's work is marshalled to the UI Dispatcher, and the timer restarts
            // whatever the outcome; the next tick then sets the buttons from the real service
            // state.
            InstallHelper.RunServiceCommand(InstallHelper.Command.Stop, (n) =>
            {
                prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (n == InstallHelper.ExitCode.Error)
                    {
                        Solmevel.Presentation.Controls.ExMessageBoxWpf.ShowMessageBox(prvMainWindow, Properties.Resources.ServiceCanNotBeStopped, Properties.Resources.Error);
                    }
                    prvTimer.Start();
                }));
            }, null, Program.Logger);
        }
        private void StartService()
        {
            // Mirrors StopService: polling is paused, both buttons are disabled, and the timer
            // restarts in the callback.
            prvTimer.Stop();
            ServiceOperationEnabled = false;

            InstallHelper.RunServiceCommand(InstallHelper.Command.Start, (n) =>
              {
                  prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
                  {
                      if (n == InstallHelper.ExitCode.Error)
                      {
                          Solmevel.Presentation.Controls.ExMessageBoxWpf.ShowMessageBox(prvMainWindow, Properties.Resources.ServiceCanNotBeStarted, Properties.Resources.Error);
                      }
                      prvTimer.Start();
                  }));
              }, null, Program.Logger);
        }
        private void Exit()
        {
            prvMainWindow.Close();
        }
        public void ApplicationSettings()
        {
            // The settings window is shown without an owner.
            var settingsWindow = new SettingsWindow();
            settingsWindow.ShowDialog();
        }
        /// <summary>
        /// Builds one line per traffic, in the same format as ToTimax1.
        /// </summary>
        private List<string> ToTimax(List<Traffic> traffics)
        {
            var result = new List<string>();

            foreach (var traffic in traffics)
            {
                string status = "ED";
                // The fields are the personnel code padded to ten digits, the time of day, the
                // ShamsiDate in yyyy/MM/dd, then the fixed values "ED", "08" and "000", each
                // quoted and separated by commas. For example, code 42 at 08:30:05 starts with
                // "0000000042","08:30:05".
                result.Add($"\"{traffic.PersonelCode.ToString("D10")}\",\"{traffic.DateTime.TimeOfDay.ToString(@"hh\:mm\:ss")}\"," +
                    $"\"{ShamsiDate.FromGregorian(traffic.DateTime).ToString("yyyy/MM/dd", (IFormatProvider)null)}\",\"{status}\",\"08\",\"000\"");
            }
            
            return result;
        }
        /// <summary>
        /// Gives the single-traffic version of the ToTimax line, used by ImportFromFile.
        /// </summary>
        private string ToTimax1(Traffic traffic)
        {
            string result = "";
            string status = "ED";
            result = $"\"{traffic.PersonelCode.ToString("D10")}\",\"{traffic.DateTime.TimeOfDay.ToString(@"hh\:mm\:ss")}\"," +
                $"\"{ShamsiDate.FromGregorian(traffic.DateTime).ToString("yyyy/MM/dd", (IFormatProvider)null)}\",\"{status}\",\"08\",\"000\"";

            return result;
        }
        #endregion
        #region Members
        private static CultureInfo EnCulture = new CultureInfo("en");
        /// <summary>
        /// Supplies the owner for dialogs, the Dispatcher for Talrilia and background callbacks,
        /// and the window to close on Exit.
        /// </summary>
        private MainWindow prvMainWindow;
        private Microsoft.Win32.OpenFileDialog prvOpenFileDialog;
        private Microsoft.Win32.SaveFileDialog prvSaveFileDialog;
        /// <summary>
        /// Set by DownloadAttendanceLogDeviceToFile and read later by
        /// Talrilia_OnGetTrafficsCompleted when each device's logs are appended.
        /// </summary>
        private string prvFileName;
        /// <summary>
        /// The device queues now running (the lists passed as UserState), for CancelOperation.
        /// </summary>
        private readonly List<IList<DeviceItemModel>> prvQueues = new List<IList<DeviceItemModel>>();

        /// <summary>
        /// Polls the service status; StopService and StartService pause it while their commands
        /// run.
        /// </summary>
        private DispatcherTimer prvTimer;
        /// <summary>
        /// Refreshed on every tick before its Status is read.
        /// </summary>
        private ServiceController prvServiceController;
#endregion

        #region Properties
        public ObservableCollection<DeviceItemModel> Devices { get => GetValue<ObservableCollection<DeviceItemModel>>(); set => SetValue(value); }
        /// <summary>
        /// True while prvQueues holds at least one queue; kept up to date by StartQueue and
        /// QueueStep.
        /// </summary>
        public bool CancelEnabled { get => GetValue<bool>(); set => SetValue(value); }
        /// <summary>
        /// Read from the entry assembly's version.
        /// </summary>
        public Version Version => Assembly.GetEntryAssembly().GetName().Version;
        public bool ImportFromFileEnabled { get => GetValue<bool>(); set => SetValue(value); }
        public string StatusBarMessage { get => GetValue<string>(); set => SetValue(value); }
        
        /// <summary>
        /// Kept as one list instance that SelectedItemsChangedCommand clears and refills.
        /// </summary>
        public List<DeviceItemModel> SelectedDevices { get; }
        public ICommand SelectedItemsCommand { get; }

        /// <summary>
        /// Holds localized status text from Timer_Tick, or the not-installed text when polling
        /// fails.
        /// </summary>
        public string ServiceStatus { get => GetValue<string>(); set => SetValue(value); }
        public bool ServiceOperationEnabled { get => GetValue<bool>(); set => SetValue(value); }
        public bool StopEnabledInternal { get => GetValue<bool>(); set => SetValue(value); }
        public bool StartEnabledInternal { get => GetValue<bool>(); set => SetValue(value); }
        /// <summary>
        /// Both derived flags need ServiceOperationEnabled, so during pending states or a running
        /// command both buttons are off.
        /// </summary>
        public bool StartEnabled => ServiceOperationEnabled && StartEnabledInternal;
        public bool StopEnabled => ServiceOperationEnabled && StopEnabledInternal;

        /// <summary>
        /// The service that Timer_Tick polls; also used to create prvServiceController in the
        /// constructor.
        /// </summary>
        const string ServiceName = "MinolinTFaceDeviceService";

        #endregion

        #region Classes
        /// <summary>
        /// Copies the view's selected items into the view model's SelectedDevices list.
        /// </summary>
        private class SelectedItemsChangedCommand : ICommand
        {
            public SelectedItemsChangedCommand(List<DeviceItemModel> selectedDevices)
            {
                this.prvSelectedDevices = selectedDevices;
            }

            private List<DeviceItemModel> prvSelectedDevices;

            /// <summary>
            /// Subscriptions are ignored, because CanExecute never changes.
            /// </summary>
            event EventHandler ICommand.CanExecuteChanged
            {
                add { }
                remove { }
            }

            bool ICommand.CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// The parameter must be an IList whose items are all DeviceItemModel, or the cast
            /// throws.
            /// </summary>
            void ICommand.Execute(object parameter)
            {
                // The list is cleared and refilled in place rather than replaced, so the reference
                // held by the view model stays valid.
                prvSelectedDevices.Clear();
                prvSelectedDevices.AddRange(((System.Collections.IList)parameter).Cast<DeviceItemModel>());
            }
        }
        #endregion
    }

    
}
