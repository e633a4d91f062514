/*
 * Lets the user set the clock of one or more devices through the client's service channel. The
 * constructor stores the device IDs and client and binds a DeviceSettingsViewModel. On load, the
 * current clock of a single device is read and shown, and the refresh button repeats that read. OK
 * does one of three things: it sends the PC's current time, sends an entered date and time, or
 * changes only the date or only the time while keeping the other part as read back from each
 * device. Every device is tried in turn; any failure keeps the window open with an error message,
 * otherwise the window closes.
 */
using Minolin.Timax.DeviceManager.Server.Common;
using Minolin.Timax.DeviceManager.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Minolin.Timax.DeviceManager.Server.Properties;

namespace Minolin.Timax.DeviceManager.Server.UI
{
    /// <summary>
    /// Interaction logic for DeviceSettings.xaml
    /// </summary>
    public partial class DeviceSettings : Window
    {
        #region Private Fields
        /// <summary>
        /// Kept as passed in; the OK handler loops over a copy made with ToList.
        /// </summary>
        List<int> prvDeviceIDs;
        DeviceSettingsViewModel prvViewModel;
        TimaxClient prvClient;
        /// <summary>
        /// Set by any device that fails during the current OK run and reset at the start of each
        /// run; it decides whether the window closes.
        /// </summary>
        bool prvSomeError = false;
        #endregion

        #region Constructor
        public DeviceSettings(TimaxClient client, List<int> deviceIDs)
        {
            prvDeviceIDs = deviceIDs;
            prvClient = client;
            this.InitializeComponent();
            prvViewModel = new DeviceSettingsViewModel();
            this.DataContext = prvViewModel;
            // Refresh reads only the first device, so it is disabled when several devices are
            // selected.
            if(deviceIDs.Count > 1)
            {
                uxRefreshButton.IsEnabled = false;
            }
        }
        #endregion

        #region Event Handlers
        private async void uxOkButton_Click(object sender, RoutedEventArgs e)
        {
            // System-time path: each device gets DateTime.Now at the moment of its own call, so
            // later devices receive slightly later times.
            if (prvViewModel.SystemDateTime)
            {
                prvSomeError = false;
                // Looping over a copy means the loop is not disturbed if the caller's list changes
                // during the awaits.
                var deviceIDs = prvDeviceIDs.ToList();
                foreach (var deviceID in deviceIDs)
                {
                    try
                    {
                        var SetResult = await prvClient.ClientChannel.SetDeviceDateTime(deviceID, DateTime.Now);
                        if (SetResult.Result != OperationResult.Success)
                        {
                            prvSomeError = true;
                        }
                    }
                    catch
                    {
                        // An exception from the channel counts as a failure, the same as a
                        // non-success result, and the loop moves on to the next device.
                        prvSomeError = true;
                    }
                }
                if (prvSomeError)
                {
                    prvViewModel.StatusMessage = Properties.Resources.ErrorSubmittingSettings;
                }
                else
                {
                    this.Close();
                }
            }
            else
            {
                // When the system time is not used, at least one of the date or time options must
                // be ticked.
                if (!prvViewModel.ChangeTime && !prvViewModel.ChangeDate)
                {
                    MessageBox.Show(Properties.Resources.PleaseSelectOneDateMB, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                }
                else if ((prvViewModel.ChangeTime && prvViewModel.NewTime == null) || (prvViewModel.ChangeDate && prvViewModel.NewDate == null))
                {
                    MessageBox.Show(Properties.Resources.InvalidClockValueMB, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                }
                else if (prvViewModel.ChangeTime && prvViewModel.ChangeDate)
                {
                    prvSomeError = false;
                    var deviceIDs = prvDeviceIDs.ToList();
                    // Adds the chosen time span to the chosen date: a date at midnight plus 08:30
                    // gives that day at 08:30. The same value goes to every device.
                    var viewDate = prvViewModel.NewDate.Value + prvViewModel.NewTime.Value;
                    foreach (var deviceID in deviceIDs)
                    {
                        try
                        {
                            var SetResult = await prvClient.ClientChannel.SetDeviceDateTime(deviceID, viewDate);
                            if (SetResult.Result != OperationResult.Success)
                            {
                                prvSomeError = true;
                            }
                        }
                        catch
                        {
                            prvSomeError = true;
                        }
                    }
                    if (prvSomeError)
                    {
                        prvViewModel.StatusMessage = Properties.Resources.ErrorSubmittingSettings;
                    }
                    else
                    {
                        this.Close();
                    }

                }
                else
                {
                    prvSomeError = false;
                    var deviceIDs = prvDeviceIDs.ToList();
                    foreach (var deviceID in deviceIDs)
                    {
                        try
                        {
                            // Only one part is changing, so the device's own clock is read first
                            // to keep the other part. If the read returns no Time, .Value throws
                            // and the catch counts the device as failed.
                            var GetResult = await prvClient.ClientChannel.GetDeviceDateTime(deviceID);
                            OperationResultData SetResult;
                            if (prvViewModel.ChangeDate)
                            {
                                // Combines the new date with the device's current time of day, so
                                // a device at 14:05 stays at 14:05 on the new date.
                                SetResult = await prvClient.ClientChannel.SetDeviceDateTime(deviceID, prvViewModel.NewDate.Value + GetResult.Time.Value.TimeOfDay);
                            }
                            else
                            {
                                // Combines the device's current date with the new time span, so
                                // only the time of day changes.
                                SetResult = await prvClient.ClientChannel.SetDeviceDateTime(deviceID, GetResult.Time.Value.Date + prvViewModel.NewTime.Value);
                            }
                            if (SetResult.Result != OperationResult.Success)
                            {
                                prvSomeError = true;
                            }
                        }
                        catch
                        {
                            prvSomeError = true;
                        }
                    }
                    if (prvSomeError)
                    {
                        prvViewModel.StatusMessage = Properties.Resources.ErrorSubmittingSettings;
                    }
                    else
                    {
                        this.Close();
                    }
                }
            }
               
        }

        private void uxCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The current clock is shown only when a single device is selected; with several
            // devices nothing is read.
            if (prvDeviceIDs.Count == 1)
            {
                // Marks a read as in progress. GetDeviceDateTimeResult sets this back to true when
                // a reply arrives, and the catch below does so on failure.
                prvViewModel.NotInProgress = false;
                prvViewModel.StatusMessage = Properties.Resources.GettingInformation;
                try
                {
                    var result = await prvClient.ClientChannel.GetDeviceDateTime(prvDeviceIDs[0]);
                    GetDeviceDateTimeResult(result);
                }
                catch (Exception ex)
                {
                    // A missing server endpoint only changes the status message; any other
                    // exception is also logged.
                    if(ex is EndpointNotFoundException)
                    {
                        prvViewModel.StatusMessage = Properties.Resources.DeviceServerNotFound;
                    }
                    else
                    {
                        prvViewModel.StatusMessage = Properties.Resources.ErrorGettingInfo;
                        this.Log(Solmevel.LoggingLevel.Error, "Error:", ex);
                    }
                    prvViewModel.NotInProgress = true;
                }
            }
        }

        /// <summary>
        /// Maps the read outcome to a status message and shows the device time only on success. Any
        /// result value not listed leaves both fields unchanged.
        /// </summary>
        private void GetDeviceDateTimeResult(DeviceDateTimeResult result)
        {
            prvViewModel.NotInProgress = true;
            switch (result.Result)
            {
                case OperationResult.NotConnected:
                    prvViewModel.StatusMessage = Properties.Resources.DeviceConnectionFail;
                    prvViewModel.OldDateTime = null;
                    break;
                case OperationResult.TimeOut:
                    prvViewModel.StatusMessage = Properties.Resources.ProblemToDeviceConnection;
                    prvViewModel.OldDateTime = null;
                    break;
                case OperationResult.Success:
                    prvViewModel.StatusMessage = "";
                    prvViewModel.OldDateTime = result.Time;
                    break;
                case OperationResult.Error:
                    prvViewModel.StatusMessage = Properties.Resources.InternalError;
                    prvViewModel.OldDateTime = null;
                    break;
            }
        }

        private async void uxRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads the first device only, which is the single device this button is enabled
            // for.
            prvViewModel.NotInProgress = false;
            prvViewModel.StatusMessage = Properties.Resources.GettingInformation;
            var result =  await prvClient.ClientChannel.GetDeviceDateTime(prvDeviceIDs[0]);
            GetDeviceDateTimeResult(result);
        }
        #endregion
    }
}
