/*
 * Manages the main window's list of devices and runs device actions over it. The constructor
 * builds one IPC.Talrilia per stored device and wires its completion events to this class.
 * NewDevice, EditDevice and RemoveDevice keep Devices and Program.InternalData.Devices in step and
 * save after each change. Batch actions take the selected devices that are not busy, mark them in
 * progress and start only the first one. The list travels as the call's user state, and each
 * completion handler updates the head, removes it and starts the next, so devices are processed
 * one after another. Downloads write formatted records to a file chosen in a dialog, and
 * ImportFromFile converts a tab-separated file into the same record format on a worker thread.
 */
using System.IO;
using System.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Solmevel.Presentation;
using Minolin.Talrilia.Face.IPC;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Globalization;
using Solmevel.Localization;
using Minolin.Talrilia.Face.Properties;

namespace Minolin.Talrilia.Face
{
    /// <summary>
    /// View model for the main window: owns one IPC.Talrilia per device and runs device operations one
    /// device at a time over a shared list.
    /// </summary>
    public class MainWindowViewModel : PresentationEntity
    {
        #region Constructors (1) 

        /// <summary>
        /// Dialog settings are fixed once here and reused by ImportFromFile. The open dialog
        /// accepts one existing file, and the save dialog is limited to .txt files.
        /// </summary>
        public MainWindowViewModel(MainWindow mainWindow)
        {
            ImportFromFileEnabled = true;
            prvSaveFileDialog = new SaveFileDialog();
            prvOpenFileDialog = new OpenFileDialog();
            prvOpenFileDialog.CheckFileExists = true;
            prvOpenFileDialog.CheckPathExists = true;
            prvOpenFileDialog.Multiselect = false;
            prvOpenFileDialog.RestoreDirectory = true;
            prvSaveFileDialog.CheckPathExists = true;
            prvSaveFileDialog.Filter = "Text File|*.txt";
            prvOpenFileDialog.Title = Resources.OpenFileDialogTitle;
            try
            {
                // If building any device throws, the exception is logged and Devices keeps the
                // devices added before it. The constructor still goes on to create the selection
                // list and command.
                Devices = new ObservableCollection<DeviceItemModel>();
                foreach (DeviceEntity entity in Program.InternalData.Devices)
                {
                    // Each device gets its own IPC.Talrilia bound to the window dispatcher; the same
                    // six handlers are wired here and in NewDevice and unwired in RemoveDevice, so
                    // the three places must stay in step.
                    var talrilia = new IPC.Talrilia(mainWindow.Dispatcher, entity);
                    talrilia.OnClearLogsCompleted += new EventHandler<OnDefualtEventArgs>(Talrilia_OnClearLogsCompleted);
                    talrilia.OnConnectionStateChanged += new EventHandler<OnConnectionStateChangedEventArgs>(Talrilia_OnConnectionStateChanged);
                    talrilia.OnGetDateTimeCompleted += new EventHandler<OnGetDateTimeEventArgs>(Talrilia_OnGetDateTimeCompleted);
                    talrilia.OnGetNewTrafficsCompleted += new EventHandler<OnGetNewTrafficEventArgs>(Talrilia_OnGetNewTrafficsCompleted);
                    talrilia.OnGetTrafficsCompleted += new EventHandler<OnGetNewTrafficEventArgs>(Talrilia_OnGetTrafficsCompleted);
                    talrilia.OnSetDateTimeToCurrentCompleted += new EventHandler<OnDefualtEventArgs>(Talrilia_OnSetDateTimeToCurrentCompleted);
                    Devices.Add(new DeviceItemModel(entity, talrilia));
                }
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("Get device plugin info error", ex);
            }
            // SelectedDevices is created once and handed to the command, which fills it in place.
            // Replacing this list later would detach it from the command.
            SelectedDevices = new List<DeviceItemModel>();
            SelectedItemsCommand = new SelectedItemsChangedCommand(SelectedDevices);
            prvMainWindow = mainWindow;
        }

        /// <summary>
        /// Handles one step of a set-time chain. UserState is the list passed by SetTime, and its
        /// head is the device that just finished. For example, with [A, B, C], A is marked and
        /// removed, then B is started with the same list. When C finishes the list is empty and the
        /// chain stops.
        /// </summary>
        void Talrilia_OnSetDateTimeToCurrentCompleted(object sender, OnDefualtEventArgs e)
        {
            var list = e.UserState as List<DeviceItemModel>;
            if (e.Result == ActionResult.Success)
            {
                list[0].Operation = Resources.Done;
            }
            else
            {
                // On failure, the text shown is the resource whose name matches the ActionResult
                // member. ResourceManager.GetString returns null when no such resource exists.
                list[0].Operation = Resources.ResourceManager.GetString(e.Result.ToString());
            }
            list[0].InProgress = false;
            list.RemoveAt(0);
            // The same list object is passed on, so every later completion sees the shortened
            // list.
            if (list.Count > 0)
                list[0].Talrilia.SetDateTimeToCurrentAsync(e.UserState);
        }

        /// <summary>
        /// UserState here is the array built by DownloadAttendanceLogDevice: the device list, then
        /// the period start and end. The period values are read back so the next device is asked
        /// for the same period.
        /// </summary>
        void Talrilia_OnGetTrafficsCompleted(object sender, OnGetNewTrafficEventArgs e)
        {
            var objs = e.UserState as object[];
            var list = objs[0] as List<DeviceItemModel>;
            var from = (DateTime?)objs[1];
            var to = (DateTime?)objs[2];

            if (e.Result == ActionResult.Success)
            {
                var traffics = ToTimax(e.Traffics);
                // The first successful device of a download creates the file; each following
                // device appends its records to it.
                using (var sw = new StreamWriter(prvFileName, prvAppendToFile))
                {
                    foreach (var traffic in traffics)
                    {
                        sw.WriteLine(traffic);
                    }
                    sw.Flush();
                }
                prvAppendToFile = true;

                list[0].Operation = Resources.Done;
            }
            else
            {
                // A failed device writes nothing and leaves prvAppendToFile unchanged. So if the
                // first device fails, the next successful one still creates the file.
                list[0].Operation = Resources.ResourceManager.GetString(e.Result.ToString());
            }
            list[0].InProgress = false;
            list.RemoveAt(0);
            if (list.Count > 0)
                list[0].Talrilia.GetTrafficsAsync(from, to, e.UserState);
        }

        /// <summary>
        /// Unlike the chained handlers, this one finds its device by e.DeviceID in Devices and
        /// starts nothing next. First throws if no device has that ID.
        /// </summary>
        void Talrilia_OnGetNewTrafficsCompleted(object sender, OnGetNewTrafficEventArgs e)
        {            
            if (e.Result == ActionResult.Success)
            {
                Devices.First(n => n.ID == e.DeviceID).Operation = Resources.Done;
            }
            else
            {
                Devices.First(n => n.ID == e.DeviceID).Operation = Resources.ResourceManager.GetString(e.Result.ToString());
            }
            Devices.First(n => n.ID == e.DeviceID).InProgress = false;
        }

        /// <summary>
        /// On success e.DateTime is read with .Value, so a success result must carry a time. The
        /// text is the ShamsiDate of that time followed by hours and minutes; for example, a device
        /// time of 14:07:55 shows the date and 14:07.
        /// </summary>
        void Talrilia_OnGetDateTimeCompleted(object sender, OnGetDateTimeEventArgs e)
        {
            var list = e.UserState as List<DeviceItemModel>;
            if (e.Result == ActionResult.Success)
            {
                list[0].Operation = ShamsiDate.FromGregorian(e.DateTime.Value).ToString() + " " + e.DateTime.Value.ToString("HH:mm");
            }
            else
            {
                list[0].Operation = Resources.ResourceManager.GetString(e.Result.ToString());
            }
            list[0].InProgress = false;
            list.RemoveAt(0);
            if (list.Count > 0)
                list[0].Talrilia.GetDateTimeAsync(e.UserState);
        }

        /// <summary>
        /// Maps the boolean status to Reachable or Unreachable and clears InProgress. The device is
        /// looked up by ID, as in the new-traffic handler.
        /// </summary>
        void Talrilia_OnConnectionStateChanged(object sender, OnConnectionStateChangedEventArgs e)
        {
            if (e.Status)
            {
                Devices.First(n => n.ID == e.DeviceID).NetworkState = DeviceNetworkState.Reachable;
            }
            else
            {
                Devices.First(n => n.ID == e.DeviceID).NetworkState = DeviceNetworkState.Unreachable;
            }
            Devices.First(n => n.ID == e.DeviceID).InProgress = false;
        }

        /// <summary>
        /// Uses the same chain pattern as the set-time handler, for lists started by
        /// ClearDeviceTraffics.
        /// </summary>
        void Talrilia_OnClearLogsCompleted(object sender, OnDefualtEventArgs e)
        {
            var list = e.UserState as List<DeviceItemModel>;
            if (e.Result == ActionResult.Success)
            {
                list[0].Operation = Resources.Done;
            }
            else
            {
                list[0].Operation = Resources.ResourceManager.GetString(e.Result.ToString());
            }
            list[0].InProgress = false;
            list.RemoveAt(0);
            if (list.Count > 0)
                list[0].Talrilia.ClearLogsAsync(e.UserState);
        }
        #endregion Constructors 

        #region Properties (5) 

        /// <summary>
        /// Backed by PresentationEntity's named value store, so the string key must match the
        /// property name. The other stored properties below follow the same rule.
        /// </summary>
        public ObservableCollection<DeviceItemModel> Devices
        {
            get { return GetValue<ObservableCollection<DeviceItemModel>>("Devices"); }
            set { SetValue("Devices", value); }
        }

        public bool CancelEnabled
        {
            get { return GetValue<bool>("CancelEnabled"); }
            set { SetValue("CancelEnabled", value); }
        }

        /// <summary>
        /// Read from the entry assembly on each get rather than from the store, and has no setter.
        /// </summary>
        public Version Version
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Turned off while an import runs and turned back on when the import ends, whether it
        /// succeeds or fails.
        /// </summary>
        public bool ImportFromFileEnabled
        {
            get { return GetValue<bool>("ImportFromFileEnabled"); }
            set { SetValue("ImportFromFileEnabled", value); }
        }

        public string StatusBarMessage
        {
            get { return GetValue<string>("StatusBarMessage"); }
            set { SetValue("StatusBarMessage", value); }
        }
        #endregion Properties 

        #region Methods (13) 

        // Private Methods (13) 

        private void CancelOperation()
        {
        }

        /// <summary>
        /// Asks for confirmation, then chains a clear over the selected devices that are idle. Busy
        /// devices are skipped silently, and if every selected device is busy nothing starts.
        /// </summary>
        private void ClearDeviceTraffics()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Resources.AtLeastSelectOne);
                return;
            }

            if (MessageBox.Show((Resources.ClearLogConfirmation), Resources.Device,
                MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            
            var list = SelectedDevices.Where(n => !n.InProgress).ToList();
            if (list.Count > 0)
            {
                list.ForEach(n => n.InProgress = true);
                // Only the first device is started here; Talrilia_OnClearLogsCompleted starts each
                // next one from the same list.
                list.First().Talrilia.ClearLogsAsync(list);
            }
        }

        /// <summary>
        /// Asks for a period and a file name, then downloads records from each idle selected device
        /// in turn into that one file.
        /// </summary>
        private void DownloadAttendanceLogDevice()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Resources.AtLeastSelectOne);
                return;
            }

            var dateWindow = new ExportTrafficWindow();
            dateWindow.Owner = prvMainWindow;
            if (dateWindow.ShowDialog() != true)
                return;
            prvFileName = dateWindow.FileName;
            // Reset so that the first successful device of this download overwrites any existing
            // file instead of appending to it.
            prvAppendToFile = false;
            var list = SelectedDevices.Where(n => !n.InProgress).ToList();
            if (list.Count > 0)
            {
                list.ForEach(n=>
                                 {
                                     n.InProgress = true;
                                     n.Operation = Resources.RecievingTraffics;
                                 });
                // The period is packed into the user state next to the list so that
                // Talrilia_OnGetTrafficsCompleted can pass it to each next device.
                list.First().Talrilia.GetTrafficsAsync(dateWindow.PeriodDataEntity.FromDate, dateWindow.PeriodDataEntity.ToDate, new object[] { list, dateWindow.PeriodDataEntity.FromDate, dateWindow.PeriodDataEntity.ToDate});
            }
        }

        private void Exit()
        {
            prvMainWindow.Close();
        }

        private void ImportFromFile()
        {
            if (prvOpenFileDialog.ShowDialog(prvMainWindow) != true)
                return;

            if (prvSaveFileDialog.ShowDialog(prvMainWindow) != true)
                return;

            // The same path is refused because the output is opened with FileMode.Create, which
            // truncates an existing file.
            if (prvSaveFileDialog.FileName == prvOpenFileDialog.FileName)
            {
                MessageBox.Show(Resources.CannotSaveTheFile);
                return;
            }

            StatusBarMessage = Resources.RecievingTraffics;
            ImportFromFileEnabled = false;
            int deviceID = 0;
            int personelCode = 0;
            // The worker reads only these copies, not the dialog objects.
            var openFileName = prvOpenFileDialog.FileName;
            var saveFileName = prvSaveFileDialog.FileName;
            ThreadPool.QueueUserWorkItem(n =>
                                             {
                                                 try
                                                 {
                                                     using (FileStream stream = new FileStream(openFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                                                     {
                                                         using (FileStream sw = new FileStream(saveFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                                                         {
                                                             using (StreamReader sr = new StreamReader(stream))
                                                             {
                                                                 using (StreamWriter writer = new StreamWriter(sw))
                                                                 {
                                                                     // The first line is discarded, so data rows start on
                                                                     // the second line.
                                                                     sr.ReadLine();
                                                                     string line;
                                                                     // Reading stops at the first empty line as well as
                                                                     // at the end of the file, so any rows after a blank
                                                                     // line are ignored.
                                                                     while (!string.IsNullOrEmpty(line = sr.ReadLine()))
                                                                     {
                                                                         var parts = line.Split('\t');
                                                                         // Only rows with exactly ten tab-separated fields
                                                                         // are used: field 1 is the device ID, field 2 the
                                                                         // personnel code and field 9 the time. Rows that
                                                                         // fail any parse are skipped without notice.
                                                                         if (parts.Length == 10)
                                                                         {
                                                                             DateTime dateTime;
                                                                             if (int.TryParse(parts[1], out deviceID) && int.TryParse(parts[2], out personelCode) && DateTime.TryParseExact(parts[9], "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out dateTime))
                                                                             {
                                                                                 // Seconds are removed from the parsed time, so
                                                                                 // 08:15:42 becomes 08:15:00. ReceiveDateTime is set
                                                                                 // to the moment of import.
                                                                                 var result = ToTimax1(new Traffic()
                                                                                                           {
                                                                                                               DeviceID = (uint)deviceID,
                                                                                                               DateTime = dateTime.Subtract(new TimeSpan(0, 0,dateTime.Second)),
                                                                                                               PersonelCode = personelCode,
                                                                                                               ReceiveDateTime = DateTime.Now,
                                                                                                               TrafficType = TrafficType.Normal
                                                                                                           });
                                                                                 writer.WriteLine(result);
                                                                             }
                                                                         }
                                                                     }
                                                                     writer.Flush();
                                                                 }
                                                             }
                                                         }
                                                     }

                                                     // This code runs on a pool thread, so the UI-bound
                                                     // properties are set back through the window
                                                     // dispatcher.
                                                     prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
                                                     {
                                                         ImportFromFileEnabled = true;
                                                         StatusBarMessage = Resources.Done;
                                                     }), null);
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     // Any exception, including one from opening either
                                                     // file, is logged and reported on the UI thread, and
                                                     // the import command is enabled again.
                                                     prvMainWindow.Dispatcher.BeginInvoke(new Action(() =>
                                                     {
                                                         Program.Logger.AddLog("Import From File Exception", ex);
                                                         MessageBox.Show(Resources.UnexpectedError);
                                                         StatusBarMessage = "";
                                                         ImportFromFileEnabled = true;
                                                     }), null);                                                     
                                                 }
                                             });
        }

        private static CultureInfo EnCulture = new CultureInfo("en");
        
        /// <summary>
        /// Adds the device only if the dialog is confirmed. The new device is wired the same way as
        /// in the constructor, stored in both lists and saved.
        /// </summary>
        private void NewDevice()
        {
            var entity = new DeviceItemModel();
            var deviceWindow = new DeviceWindow(entity, Devices);
            deviceWindow.Owner = prvMainWindow;
            if (deviceWindow.ShowDialog() != true)
                return;
            // LoadToEntity must run before the Talrilia is built, because the Talrilia is created from
            // entity.Entity.
            entity.LoadToEntity();

            entity.Talrilia = new IPC.Talrilia(prvMainWindow.Dispatcher, entity.Entity);
            entity.Talrilia.OnClearLogsCompleted += new EventHandler<OnDefualtEventArgs>(Talrilia_OnClearLogsCompleted);
            entity.Talrilia.OnConnectionStateChanged += new EventHandler<OnConnectionStateChangedEventArgs>(Talrilia_OnConnectionStateChanged);
            entity.Talrilia.OnGetDateTimeCompleted += new EventHandler<OnGetDateTimeEventArgs>(Talrilia_OnGetDateTimeCompleted);
            entity.Talrilia.OnGetNewTrafficsCompleted += new EventHandler<OnGetNewTrafficEventArgs>(Talrilia_OnGetNewTrafficsCompleted);
            entity.Talrilia.OnGetTrafficsCompleted += new EventHandler<OnGetNewTrafficEventArgs>(Talrilia_OnGetTrafficsCompleted);
            entity.Talrilia.OnSetDateTimeToCurrentCompleted += new EventHandler<OnDefualtEventArgs>(Talrilia_OnSetDateTimeToCurrentCompleted);
            Program.InternalData.Devices.Add(entity.Entity);
            Devices.Add(entity);
            Program.InternalData.SaveData();
        }

        /// <summary>
        /// For each selected device, stops its timer, unwires its handlers and removes it from both
        /// lists, then saves once at the end.
        /// </summary>
        private void RemoveDevice()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Resources.AtLeastSelectOne);
                return;
            }

            if (MessageBox.Show(prvMainWindow, Resources.DeleteConfirmation, Resources.Device, 
                MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            // Loops over a copy so that changes to SelectedDevices during removal do not affect
            // the loop.
            var temp = SelectedDevices.ToList();
            foreach (var item in temp)
            {
                item.Talrilia.StopTimer();
                // Removing with a new delegate works because delegates compare equal when their
                // target and method match.
                item.Talrilia.OnClearLogsCompleted -= new EventHandler<OnDefualtEventArgs>(Talrilia_OnClearLogsCompleted);
                item.Talrilia.OnConnectionStateChanged -= new EventHandler<OnConnectionStateChangedEventArgs>(Talrilia_OnConnectionStateChanged);
                item.Talrilia.OnGetDateTimeCompleted -= new EventHandler<OnGetDateTimeEventArgs>(Talrilia_OnGetDateTimeCompleted);
                item.Talrilia.OnGetNewTrafficsCompleted -= new EventHandler<OnGetNewTrafficEventArgs>(Talrilia_OnGetNewTrafficsCompleted);
                item.Talrilia.OnGetTrafficsCompleted -= new EventHandler<OnGetNewTrafficEventArgs>(Talrilia_OnGetTrafficsCompleted);
                item.Talrilia.OnSetDateTimeToCurrentCompleted -= new EventHandler<OnDefualtEventArgs>(Talrilia_OnSetDateTimeToCurrentCompleted);
                Program.InternalData.Devices.Remove(item.Entity);                
                Devices.Remove(item);
            }
            Program.InternalData.SaveData();
        }

        /// <summary>
        /// Opens the password window in change-password mode, centred on the main window.
        /// </summary>
        private void ChangePassword()
        {
            var passwordWindow = new PasswordWindow(true);
            passwordWindow.Owner = prvMainWindow;
            passwordWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            passwordWindow.ShowDialog();
        }

        /// <summary>
        /// Target file of the current download. It is set in DownloadAttendanceLogDevice and read
        /// by every completion in that chain.
        /// </summary>
        private string prvFileName;

        /// <summary>
        /// False until the first successful device of a download has written the file, then true
        /// for the rest of the chain.
        /// </summary>
        private bool prvAppendToFile;

        /// <summary>
        /// Chains a time read over the idle selected devices, as ClearDeviceTraffics does, but
        /// without asking for confirmation.
        /// </summary>
        private void GetTime()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Resources.AtLeastSelectOne);
                return;
            }

            var list = SelectedDevices.Where(n=>!n.InProgress).ToList();
            if (list.Count > 0)
            {
                list.ForEach(n => n.InProgress = true);
                list.First().Talrilia.GetDateTimeAsync(list);
            }
        }

        private MainWindow prvMainWindow;

        /// <summary>
        /// Requires exactly one selected device. Changes are copied into its entity and saved only
        /// when the dialog is confirmed.
        /// </summary>
        private void EditDevice()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Resources.SelectOne);
                return;
            }

            if (SelectedDevices.Count > 1)
            {
                MessageBox.Show(Resources.JustSelectOneItem);
                return;
            }

            var device = SelectedDevices[0];

            var deviceWindow = new DeviceWindow(device, Devices);
            deviceWindow.Owner = prvMainWindow;
            if (deviceWindow.ShowDialog() != true)
                return;
            device.LoadToEntity();
            Program.InternalData.SaveData();
        }

        private OpenFileDialog prvOpenFileDialog;

        private SaveFileDialog prvSaveFileDialog;

        /// <summary>
        /// Always the same list instance; SelectedItemsCommand replaces its contents.
        /// </summary>
        public List<DeviceItemModel> SelectedDevices { get; private set; }

        public ICommand SelectedItemsCommand { get; private set; }

        /// <summary>
        /// Chains setting each idle selected device to the current time, one device after another.
        /// </summary>
        private void SetTime()
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show(Resources.AtLeastSelectOne);
                return;
            }

            var list = SelectedDevices.Where(n => !n.InProgress).ToList();
            if (list.Count > 0)
            {
                list.ForEach(n => n.InProgress = true);
                list.First().Talrilia.SetDateTimeToCurrentAsync(list);
            }
        }

        /// <summary>
        /// Builds one quoted, comma-separated line per record: the personnel code padded to ten
        /// digits, the time of day, the ShamsiDate, the type and two fixed fields. For example,
        /// code 42 at 08:15:00 gives a line that starts with "0000000042","08:15:00".
        /// </summary>
        private List<string> ToTimax(List<Traffic> traffics)
        {
            var result = new List<string>();
            foreach(var item in traffics)
            {
                var type = "ED";
                result.Add(
                    string.Format("\"{0}\",\"{1}\",", item.PersonelCode.ToString("D10"),item.DateTime.TimeOfDay.ToString(@"hh\:mm\:ss")) +
                    string.Format("\"{0}\",\"{1}\",\"08\",\"000\"", ShamsiDate.FromGregorian(item.DateTime).ToString("yyyy/mm/dd"), type));
            }

            return result;
        }
	
        /// <summary>
        /// Produces the same line as ToTimax, for a single record. Both must change together so
        /// that downloaded files and imported files match.
        /// </summary>
        private string ToTimax1(Traffic traffic)
        {
            var result = "";
            var type = "ED";
            result =
                string.Format("\"{0}\",\"{1}\",", traffic.PersonelCode.ToString("D10"), traffic.DateTime.TimeOfDay.ToString(@"hh\:mm\:ss")) +
                string.Format("\"{0}\",\"{1}\",\"08\",\"000\"", ShamsiDate.FromGregorian(traffic.DateTime).ToString("yyyy/mm/dd"), type);
            return result;
        }

        #endregion Methods 

        #region Nested Classes (1) 

        /// <summary>
        /// Keeps the view model's SelectedDevices in sync with the view's selection by refilling
        /// the shared list in place.
        /// </summary>
        private class SelectedItemsChangedCommand : ICommand
        {
            private List<DeviceItemModel> prvSelectedDevices;

            public SelectedItemsChangedCommand(List<DeviceItemModel> selectedDevices)
            {
                prvSelectedDevices = selectedDevices;
            }

            /// <summary>
            /// Add and remove do nothing, since CanExecute always returns true and never changes.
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
            /// The parameter must be an IList whose items are all DeviceItemModel; Cast throws on
            /// any other item.
            /// </summary>
            void ICommand.Execute(object parameter)
            {
                prvSelectedDevices.Clear();
                prvSelectedDevices.AddRange(((System.Collections.IList)parameter).Cast<DeviceItemModel>());
            }
        }

        #endregion
    }
}
