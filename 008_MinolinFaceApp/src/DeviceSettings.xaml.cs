/*
 * Sets the clock of one or more devices through the asynchronous get and set calls of IFaceService
 * and shows the current device time when exactly one device is open. OK either sends the local
 * clock, sends a new date joined with a new time, or, when only one part changes, reads each
 * device's clock first and writes it back with the other part kept. Each batch call carries a
 * tuple of one shared copy of the ID list and its device ID. The completion handlers remove the ID
 * from that list, and once it is empty the window either shows a failure or closes. Handlers are
 * attached on Loaded and detached on Closing, and a null user state marks a single-device display
 * read.
 */
namespace Minolin.Face.App;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using Solmevel;
using Minolin.Face.Socket;
using Solmevel.Localization;
using Solmevel.ServiceModel;
using Solmevel.Presentation;

/// <summary>
/// Interaction logic for DeviceSettings.xaml
/// </summary>
public partial class DeviceSettings : Window
{
    private List<int> prvDeviceIDs;
    private DeviceSettingsViewModel prvViewModel;
    private IFaceService prvService;
    /// <summary>
    /// Cleared when a batch starts and set by any failed read or write in it. It is checked only
    /// when the batch's last device has answered.
    /// </summary>
    private bool prvSomeError;
    public DeviceSettings(IFaceService service, List<int> deviceIDs)
    {
        prvDeviceIDs = deviceIDs;
        prvService = service;
        InitializeComponent();
        prvViewModel = new DeviceSettingsViewModel();
        this.DataContext = prvViewModel;
        // Refresh and the startup read only query the first ID, so they have nothing to show when
        // several devices are selected.
        if (deviceIDs.Count > 1)
        {
            uxRefreshButton.IsEnabled = false;
        }
    }
    private void uxOkButton_Click(object sender, RoutedEventArgs e)
    {
        if (prvViewModel.SystemDateTime)
        {
            prvSomeError = false;
            // All devices in this batch share this copy. Completions shrink it while prvDeviceIDs
            // stays whole for later batches.
            var ids = prvDeviceIDs.ToList();
            foreach (var deviceID in ids)
            {
                prvService.SetDeviceDateTimeAsync(deviceID, DateTime.Now, Tuple.Create(ids, deviceID));
            }
        }
        else
        {
            if (!prvViewModel.ChangeTime && !prvViewModel.ChangeDate)
            {
                MessageBox.Show("لطفا یکی از مقادیر تاریخ یا ساعت را جهت تغییر انتخاب کنید.", "خطا", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else if (prvViewModel.ChangeTime && prvViewModel.NewTime == null)
            {
                MessageBox.Show("مقدار ساعت معتبر نمی باشد", "خطا", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else if (prvViewModel.ChangeDate && prvViewModel.NewDate == null)
            {
                MessageBox.Show("مقدار تاریخ معتبر نمی باشد", "خطا", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
            }
            else
            {
                if (prvViewModel.ChangeDate)
                {
                    // When the year that ShamsiDate.FromGregorian reports for the chosen date is
                    // below 100, 1300 years are added to the date.
                    if (ShamsiDate.FromGregorian(prvViewModel.NewDate.Value).Year < 100)
                    {
                        prvViewModel.NewDate = prvViewModel.NewDate.Value.AddYears(1300);
                    }
                }
                if (prvViewModel.ChangeTime && prvViewModel.ChangeDate)
                {
                    prvSomeError = false;
                    var ids = prvDeviceIDs.ToList();
                    // The Time value is cast to TimeSpan and added to the date, so that date at
                    // midnight plus 08:30 gives that day at 08:30.
                    var dateTime = prvViewModel.NewDate.Value + (TimeSpan)prvViewModel.NewTime.Value;
                    foreach (var deviceID in ids)
                    {
                        prvService.SetDeviceDateTimeAsync(deviceID, dateTime, Tuple.Create(ids, deviceID));
                    }
                }
                else
                {
                    prvSomeError = false;
                    var ids = prvDeviceIDs.ToList();
                    foreach (var deviceID in ids)
                    {
                        // Only one part changes, so each device's clock is read first.
                        // prvService_GetDeviceDateTimeCompleted then writes the merged value using
                        // the same tuple.
                        prvService.GetDeviceDateTimeAsync(deviceID, Tuple.Create(ids, deviceID));
                    }
                }
            }
        }
    }
    private void uxCancelButton_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        prvService.GetDeviceDateTimeCompleted += new EventHandler<GetDeviceDateTimeCompletedEventArgs>(prvService_GetDeviceDateTimeCompleted);
        prvService.SetDeviceDateTimeCompleted += new EventHandler<SetDeviceDateTimeCompletedEventArgs>(prvService_SetDeviceDateTimeCompleted);
        if (prvDeviceIDs.Count == 1)
        {
            // Stays false until prvService_GetDeviceDateTimeCompleted sets it back to true.
            prvViewModel.NotInProgress = false;
            prvViewModel.StatusMessage = "در حال دریافت اطلاعات...";
            prvService.GetDeviceDateTimeAsync(prvDeviceIDs[0], null);
        }
    }
    private void prvService_SetDeviceDateTimeCompleted(object sender, SetDeviceDateTimeCompletedEventArgs e)
    {
        prvViewModel.NotInProgress = true;
        // Every set call in this class passes a tuple of the shared ID list and the device ID as
        // its user state.
        var par = (Tuple<List<int>, int>)e.UserState;
        par.Item1.Remove(par.Item2);
        if (e.Error != null || e.OperationResult != OperationResult.Success)
        {
            prvSomeError = true;
        }
        // With IDs {3, 5}, the first completion leaves {5} and the second leaves an empty list.
        // Only then does the batch end, closing the window if no device failed.
        if (par.Item1.Count == 0)
        {
            if (prvSomeError)
            {
                prvViewModel.StatusMessage = "ارسال تنظیمات با خطا مواجه شد.";
            }
            else
            {
                Close();
            }
        }
    }
    /// <summary>
    /// Serves two roles. A null user state is the display read from Window_Loaded or Refresh, and a
    /// tuple is the first step of a one-part batch change.
    /// </summary>
    private void prvService_GetDeviceDateTimeCompleted(object sender, GetDeviceDateTimeCompletedEventArgs e)
    {
        // A batch read that the device did not answer goes to the failed-read branch below.
        if (e.Error == null && (e.UserState == null || e.OperationResult == OperationResult.Success))
        {
            if (e.UserState == null)
            {
                prvViewModel.NotInProgress = true;
                // Results not listed here leave the message and the shown time unchanged.
                switch (e.OperationResult)
                {
                    case OperationResult.NotConnected:
                        prvViewModel.StatusMessage = "اتصال با دستگاه برقرار نشده است.";
                        prvViewModel.OldDateTime = null;
                        break;
                    case OperationResult.TimeOut:
                        prvViewModel.StatusMessage = "ارتباط با دستگاه با مشکل مواجه شد.";
                        prvViewModel.OldDateTime = null;
                        break;
                    case OperationResult.Success:
                        prvViewModel.StatusMessage = "";
                        prvViewModel.OldDateTime = e.DateTime;
                        break;
                    case OperationResult.Error:
                        prvViewModel.StatusMessage = "خطای داخلی";
                        prvViewModel.OldDateTime = null;
                        break;
                }
            }
            else
            {
                var par = (Tuple<List<int>, int>)e.UserState;
                // ChangeDate is true here only without ChangeTime, because the both-parts case
                // never reads. The device's own time of day is kept, and otherwise its own date is
                // kept under the new time.
                if (prvViewModel.ChangeDate)
                {
                    prvService.SetDeviceDateTimeAsync(par.Item2, prvViewModel.NewDate.Value + e.DateTime.Value.TimeOfDay, par);
                }
                else
                {
                    prvService.SetDeviceDateTimeAsync(par.Item2, e.DateTime.Value.Date + (TimeSpan)prvViewModel.NewTime.Value, par);
                }
            }
        }
        else
        {
            if (e.UserState == null)
            {
                // A missing service endpoint gets its own message and is not logged, while every
                // other error is written to Program.Logger.
                if (e.Error is EndpointNotFoundException)
                {
                    prvViewModel.StatusMessage = "سرویس دستگاهها یافت نشد.";
                }
                else
                {
                    prvViewModel.StatusMessage = "دریافت اطلاعات با خطا مواجه شد...";
                    Program.Logger.AddLog("Error:", e.Error);
                }
                prvViewModel.NotInProgress = true;
            }
            else
            {
                // A failed read means no write follows, so the ID is removed here for the batch to
                // finish. The window stays open to show the failure.
                prvSomeError = true;
                var par = (Tuple<List<int>, int>)e.UserState;
                par.Item1.Remove(par.Item2);
                if (par.Item1.Count == 0)
                {
                    prvViewModel.StatusMessage = "ارسال تنظیمات با خطا مواجه شد.";
                }
            }
        }
    }
    private void Window_Closing(object sender, CancelEventArgs e)
    {
        // Newly created delegates compare equal to the attached ones because target and method
        // match, so removal works. After this the window no longer reacts to completions from a
        // service passed in from outside.
        prvService.GetDeviceDateTimeCompleted -= new EventHandler<GetDeviceDateTimeCompletedEventArgs>(prvService_GetDeviceDateTimeCompleted);
        prvService.SetDeviceDateTimeCompleted -= new EventHandler<SetDeviceDateTimeCompletedEventArgs>(prvService_SetDeviceDateTimeCompleted);
    }
    private void uxRefreshButton_Click(object sender, RoutedEventArgs e)
    {
        prvViewModel.NotInProgress = false;
        prvViewModel.StatusMessage = "در حال دریافت اطلاعات...";
        // This is the same single-device read as at startup, and its null user state routes the
        // result to the display branch.
        prvService.GetDeviceDateTimeAsync(prvDeviceIDs[0], null);
    }
}
/// <summary>
/// Each property is stored through DataEntity's GetValue and SetValue under a key equal to its own
/// name.
/// </summary>
public class DeviceSettingsViewModel : DataEntity
{
    public DeviceSettingsViewModel()
    {
        // The window opens with sending the system clock chosen and no read running.
        SystemDateTime = true;
        NotInProgress = true;
    }
    public bool SystemDateTime
    {
        get { return GetValue<bool>("SystemDateTime"); }
        set { SetValue("SystemDateTime", value); }
    }
    public bool ChangeTime
    {
        get { return GetValue<bool>("ChangeTime"); }
        set { SetValue("ChangeTime", value); }
    }
    /// <summary>
    /// Holds the last clock read from the device, and becomes null when that read reports a
    /// failure.
    /// </summary>
    public DateTime? OldDateTime
    {
        get { return GetValue<DateTime?>("OldDateTime"); }
        set { SetValue("OldDateTime", value); }
    }
    public bool ChangeDate
    {
        get { return GetValue<bool>("ChangeDate"); }
        set { SetValue("ChangeDate", value); }
    }
    /// <summary>
    /// Null means the time field holds no valid value, and OK rejects it only when ChangeTime is
    /// set.
    /// </summary>
    public Time? NewTime
    {
        get { return GetValue<Time?>("NewTime"); }
        set { SetValue("NewTime", value); }
    }
    public DateTime? NewDate
    {
        get { return GetValue<DateTime?>("NewDate"); }
        set { SetValue("NewDate", value); }
    }
    /// <summary>
    /// False while a single-device read or the startup read is running. Completion handlers set it
    /// back to true.
    /// </summary>
    public bool NotInProgress
    {
        get { return GetValue<bool>("NotInProgress"); }
        set { SetValue("NotInProgress", value); }
    }
    public string StatusMessage
    {
        get { return GetValue<string>("StatusMessage"); }
        set { SetValue("StatusMessage", value); }
    }
}
