/*
 * Window code that fetches attendance logs from a selected device through IFaceService and writes
 * the checked ones to a text file in one of three layouts. A fetch starts in
 * uxGetLogsButton_Click, and the service later raises GetDeviceLogsCompleted, which this window
 * subscribes to on load and drops on closing. On success the logs are read from Utility.TempFile
 * on a pool thread and handed back to the view model on the UI thread. Checkbox state follows the
 * grid selection through the view model's SelectAll value, and prvSuppressChange stops the two
 * handlers from feeding each other. Export joins the checked logs with the configured devices and
 * builds the file text in a StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Solmevel.Localization;
using Minolin.Face.Socket;
using System.Threading;
using System.IO;

namespace Minolin.Face.App
{
    /// <summary>
    /// Interaction logic for ExportLogs.xaml
    /// </summary>
    public partial class ExportLogs : Window
    {
        #region Fields
        private ExportLogsViewModel prvViewModel;
        private IFaceService prvService;
        /// <summary>
        /// Set while the selection handler writes SelectAll, so the PropertyChanged handler treats
        /// that computed value as a read-back and not as a user change.
        /// </summary>
        private bool prvSuppressChange = false;
        #endregion
        #region Public Methods

        /// <summary>
        /// The view model becomes the DataContext. The combo box is filled directly from
        /// GlobalData.Settings.Devices, the same list the export later joins against.
        /// </summary>
        public ExportLogs(IFaceService service)
        {
            InitializeComponent();
            prvService = service;
            prvViewModel = new ExportLogsViewModel();
            DataContext = prvViewModel;
            
            prvViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(prvViewModel_PropertyChanged);


            uxDevicesComboBox.ItemsSource = GlobalData.Settings.Devices;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Applies a SelectAll change only to the rows currently selected in the grid, not to every
        /// log. A null value, the mixed state, changes nothing, and values written by
        /// uxAttendanceListDataGrid_SelectionChanged are ignored through prvSuppressChange.
        /// </summary>
        void prvViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectAll"
                && !prvSuppressChange)
            {
                if (prvViewModel.SelectAll.HasValue)
                {
                    foreach (AttendanceLog item in uxAttendanceListDataGrid.SelectedItems)
                        item.IsChecked = prvViewModel.SelectAll.Value;
                }
            }
        }


        private void uxExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Export needs at least one checked log. A null list, an empty list or one with
            // nothing checked shows a right-to-left message and stops before the save dialog
            // opens.
            if (prvViewModel.AttendanceLogs == null
                || prvViewModel.AttendanceLogs.Count == 0
                || !prvViewModel.AttendanceLogs.Any(n => n.IsChecked))
            {
                MessageBox.Show("لطفا حداقل یک مورد را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                return;
            }

            var lvFileDialog = new Microsoft.Win32.SaveFileDialog();
            lvFileDialog.DefaultExt = ".txt";
            lvFileDialog.OverwritePrompt = true;
            lvFileDialog.RestoreDirectory = true;
            lvFileDialog.Title = "ارسال تردد ها";
            lvFileDialog.ValidateNames = true;
            lvFileDialog.Filter = "Text Files|*.txt";


            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // ends the export.
            if (lvFileDialog.ShowDialog() != true)
                return;

            var lvStringBuilder = new StringBuilder();

            // The format flags are tested in order, IsOldFormat then IsZKFormat, and any other
            // state falls to the last layout.
            if (prvViewModel.IsOldFormat)
            {
                // The inner join keeps only checked logs whose DeviceID matches a configured
                // device. A log from an unlisted device is left out, and a device ID listed twice
                // yields the log twice.
                foreach (var item in (from n in prvViewModel.AttendanceLogs
                                      where n.IsChecked
                                      join m in GlobalData.Settings.Devices
                                      on n.DeviceID equals m.DeviceID
                                      select new { Item = n, DeviceName = m.Name }))
                {
                    var lvShamsiDate = ShamsiDate.FromGregorian(item.Item.DateTime);

                    lvStringBuilder.Append("\"");
                    // The user ID is padded to four digits and, if longer, cut to its last four: 7
                    // gives 0007 and 12345 gives 2345.
                    string lvUserID = item.Item.UserID.ToString("D4");
                    if (lvUserID.Length > 4)
                        lvUserID = lvUserID.Substring(lvUserID.Length - 4);
                    // Each line holds quoted, comma-separated fields: user ID, time as HHmm,
                    // Shamsi date as yyMMdd (year 1402 gives 02), the ConvertInOut result as two
                    // hex digits, and the device name left-padded with zeros to three characters.
                    // Longer names are kept whole.
                    lvStringBuilder.Append(lvUserID)
                        .Append("\",\"")
                        .Append(item.Item.DateTime.ToString("HHmm", Utility.EnCulture))
                        .Append("\",\"")
                        .Append(lvShamsiDate.Year.ToString("D4").Substring(2))
                        .Append(lvShamsiDate.Month.ToString("D2"))
                        .Append(lvShamsiDate.Day.ToString("D2"))
                        .Append("\",\"")
                        .Append(Utility.ConvertInOut(item.Item.InOutMode).ToString("X2"))
                        .Append("\",\"")
                        .Append(item.DeviceName.PadLeft(3, '0'))
                        .AppendLine("\"");
                }
            }
            else if (prvViewModel.IsZKFormat)
            {
                foreach (var item in (from n in prvViewModel.AttendanceLogs
                                      where n.IsChecked
                                      join m in GlobalData.Settings.Devices
                                      on n.DeviceID equals m.DeviceID
                                      select new { Item = n, DeviceName = m.Name }))
                {
                    // The ZK layout right-aligns the user ID in nine characters of spaces without
                    // cutting it, so 42 becomes seven spaces followed by 42.
                    string lvUserID = item.Item.UserID.ToString().PadLeft(9, ' ');

                    // Tab-separated, unquoted fields: user ID, Gregorian date-time, numeric device
                    // ID, the in/out and verify modes as their integer enum values, and a fixed 0
                    // column.
                    lvStringBuilder.Append(lvUserID)
                        .Append("\t")
                        .Append(item.Item.DateTime.ToString("yyyy-MM-dd HH:mm:ss", Utility.EnCulture))
                        .Append("\t")
                        .Append(item.Item.DeviceID)
                        .Append("\t")
                        .Append((int)item.Item.InOutMode)
                        .Append("\t")
                        .Append((int)item.Item.VerifyMode)
                        .Append("\t")
                        .AppendLine("0");
                }
            }
            else
            {
                foreach (var item in (from n in prvViewModel.AttendanceLogs
                                      where n.IsChecked
                                      join m in GlobalData.Settings.Devices
                                      on n.DeviceID equals m.DeviceID
                                      select new { Item = n, DeviceName = m.Name }))
                {
                    var lvShamsiDate = ShamsiDate.FromGregorian(item.Item.DateTime);

                    lvStringBuilder.Append("\"");
                    // Follows the same cut-from-the-left rule as the old layout but is ten digits
                    // wide: 12345 gives 0000012345.
                    string lvUserID = item.Item.UserID.ToString("D10");
                    if (lvUserID.Length > 10)
                        lvUserID = lvUserID.Substring(lvUserID.Length - 10);
                    // Quoted fields with the full time HH:mm:ss and the Shamsi date yyyy/MM/dd,
                    // then the hex in/out code, a constant 08 field and the zero-padded device
                    // name.
                    lvStringBuilder.Append(lvUserID)
                                    .Append("\",\"")
                                    .Append(item.Item.DateTime.ToString("HH:mm:ss", Utility.EnCulture))
                                    .Append("\",\"")
                                    .Append(lvShamsiDate.Year.ToString("D4"))
                                    .Append('/')
                                    .Append(lvShamsiDate.Month.ToString("D2"))
                                    .Append('/')
                                    .Append(lvShamsiDate.Day.ToString("D2"))
                                    .Append("\",\"")
                                    .Append(Utility.ConvertInOut(item.Item.InOutMode).ToString("X2"))
                                    .Append("\",\"")
                                    .Append("08")
                                    .Append("\",\"")
                                    .Append(item.DeviceName.PadLeft(3, '0'))
                                    .AppendLine("\"");
                }
            }
            // A write failure is logged and reported in StatusMessage. The method returns before
            // the success message, so only one of the two messages is set.
            try
            {
                File.WriteAllText(lvFileDialog.FileName, lvStringBuilder.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("Export File Error:", ex);
                prvViewModel.StatusMessage = "نوشتن فایل با خطا مواجه شد.";
                return;
            }
            prvViewModel.StatusMessage = "نوشتن فایل با موفقیت انجام شد.";
        }
        
        private void uxExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Starts an asynchronous fetch for the selected device, and the result arrives later in
        /// prvService_GetDeviceLogsCompleted. NoProgress is cleared here and set again by that
        /// handler.
        /// </summary>
        private void uxGetLogsButton_Click(object sender, RoutedEventArgs e)
        {
            if (prvViewModel.SelectedDeviceID.HasValue)
            {
                prvViewModel.NoProgress = false;
                prvViewModel.StatusMessage = "در حال دریافت اطلاعات...";
                // IsAll passes no date bounds, IsToday passes today as both bounds, and any other
                // choice uses the FromDate/ToDate range.
                if (prvViewModel.IsAll)
                    prvService.GetDeviceLogsAsync(prvViewModel.SelectedDeviceID.Value, null, null, null);
                else if (prvViewModel.IsToday)
                    prvService.GetDeviceLogsAsync(prvViewModel.SelectedDeviceID.Value, DateTime.Today, DateTime.Today, null);
                else 
                {
                    // A date whose Shamsi year is under 100 is moved 1300 years later, so a date
                    // entered with a short year such as 2 lands near Shamsi 1302. The corrected
                    // value is written back to the view model before the call.
                    if (prvViewModel.FromDate.HasValue
                        && ShamsiDate.FromGregorian(prvViewModel.FromDate.Value).Year < 100)
                        prvViewModel.FromDate = prvViewModel.FromDate.Value.AddYears(1300);
                    if (prvViewModel.ToDate.HasValue
                        && ShamsiDate.FromGregorian(prvViewModel.ToDate.Value).Year < 100)
                        prvViewModel.ToDate = prvViewModel.ToDate.Value.AddYears(1300);
                    
                    prvService.GetDeviceLogsAsync(prvViewModel.SelectedDeviceID.Value, prvViewModel.FromDate, prvViewModel.ToDate, null); 
                }
            }
            else
            {
                MessageBox.Show("لطفا یک دستگاه را انتخاب نمایید.", "پیام", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
        }

        /// <summary>
        /// Derives the tri-state SelectAll from the selected rows by grouping them on IsChecked.
        /// One group gives that group's value, while no selection or a mix of checked and unchecked
        /// rows gives null. For example, three selected rows with two checked form two groups, so
        /// SelectAll becomes null.
        /// </summary>
        private void uxAttendanceListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lvGroups = (from AttendanceLog n in uxAttendanceListDataGrid.SelectedItems
                            group n by n.IsChecked into p
                            select new { IsCheck = p.Key }).ToList();
            // The flag must wrap the assignment so that prvViewModel_PropertyChanged leaves the
            // rows untouched while the value is read back from them.
            prvSuppressChange = true;
            if (lvGroups.Count == 1)
                prvViewModel.SelectAll = lvGroups[0].IsCheck;
            else
                prvViewModel.SelectAll = null;
            prvSuppressChange = false;
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing on load and unsubscribing in Window_Closing keeps a closed window from
            // receiving completions from the service it was given.
            prvService.GetDeviceLogsCompleted += new EventHandler<GetDeviceLogsCompletedEventArgs>(prvService_GetDeviceLogsCompleted);
        }

        private void prvService_GetDeviceLogsCompleted(object sender, GetDeviceLogsCompletedEventArgs e)
        {
            // e.Error covers failure of the call itself. When it is null, OperationResult tells
            // how the device exchange went.
            if (e.Error == null)
            {
                switch (e.OperationResult)
                {
                    case OperationResult.NotConnected:
                        prvViewModel.StatusMessage = "اتصال با دستگاه برقرار نشده است.";
                        break;
                    case OperationResult.TimeOut:
                        prvViewModel.StatusMessage = "ارتباط با دستگاه با مشکل مواجه شد.";
                        break;
                    case OperationResult.Success:
                        prvViewModel.StatusMessage = "";
                        // On success the logs are in Utility.TempFile. They are read on a pool
                        // thread so the UI keeps responding, and FileShare.None keeps others from
                        // opening the file during the read.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object n)
                        {
                            List<AttendanceLog> lvLogs = new List<AttendanceLog>();
                            try
                            {
                                using (FileStream lvFile = new FileStream(Utility.TempFile, FileMode.Open, FileAccess.Read, FileShare.None))
                                {
                                    AttendanceLog lvLog;
                                    StreamReader lvStreamReader = new StreamReader(lvFile);
                                    string lvErrorMessage = string.Empty;
                                    // Utility.Read yields logs until it returns false. Each log is
                                    // pre-checked, so an export made without changes includes
                                    // every fetched log.
                                    while (Utility.Read(lvStreamReader, out lvLog, out lvErrorMessage))
                                    {
                                        lvLog.IsChecked = true;
                                        lvLogs.Add(lvLog);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Program.Logger.AddLog("Faild to read logs 1", ex);
                                // MessageBox must run on the UI thread, hence Dispatcher.Invoke
                                // from the pool thread.
                                Dispatcher.Invoke(new Action(() => MessageBox.Show("دریافت ترددها با خطا مواجه شد.")));
                            }
                            // This also runs after a read error, so the grid receives whatever was
                            // read before the failure, possibly an empty list, in place of the
                            // previous logs.
                            Dispatcher.Invoke(new Action(() => prvViewModel.AttendanceLogs = lvLogs));
                        })); 
                        break;
                    case OperationResult.Error:
                        prvViewModel.StatusMessage = "خطای داخلی";
                        break;
                }
            }
            else
            {
                // An EndpointNotFoundException gets its own message, and any other error is also
                // written to the log.
                if (e.Error is System.ServiceModel.EndpointNotFoundException)
                {
                    prvViewModel.StatusMessage = "سرویس دستگاهها یافت نشد.";
                }
                else
                {
                    prvViewModel.StatusMessage = "خطای ناشناخته.";
                    Program.Logger.AddLog("Error:", e.Error);
                }
            }
            // Reached on every path. On Success it runs as soon as the read is queued, before the
            // logs reach the grid.
            prvViewModel.NoProgress = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removing a newly created delegate works because delegates for the same target and
            // method compare equal.
            prvService.GetDeviceLogsCompleted -= new EventHandler<GetDeviceLogsCompletedEventArgs>(prvService_GetDeviceLogsCompleted);
        }
    }
}
