/*
 * Holds the state of the device clock dialog as named values stored in the DataEntity base through
 * GetValue and SetValue; each property uses its own name as the key.
 */
using Solmevel;
using Minolin.Timax.DeviceManager.Server.Properties;
using System;

namespace Minolin.Timax.DeviceManager.Server.UI
{
    public class DeviceSettingsViewModel : DataEntity
    {
        /// <summary>
        /// Starts with the system-time option selected and no operation in progress, so pressing OK
        /// right away sends the PC's current time.
        /// </summary>
        public DeviceSettingsViewModel()
        {
            this.SystemDateTime = true;
            this.NotInProgress = true;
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
        /// The time last read from the device, or null when the read did not succeed.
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
        /// The dialog adds this to NewDate when both parts are changed, or to the device's current
        /// date when only the time is changed.
        /// </summary>
        public TimeSpan? NewTime
        {
            get { return GetValue<TimeSpan?>("NewTime"); }
            set { SetValue("NewTime", value); }
        }
        public DateTime? NewDate
        {
            get { return GetValue<DateTime?>("NewDate"); }
            set { SetValue("NewDate", value); }
        }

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
}
