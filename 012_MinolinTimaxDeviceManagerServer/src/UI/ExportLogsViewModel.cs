/*
 * Holds the state of a log-export screen as a view model derived from DataEntity: the chosen
 * device, a status message, progress display flags, the loaded attendance logs, the date filter
 * and the output format. Every property reads and writes through the base class's GetValue and
 * SetValue under a string key. The constructor sets the starting choices, and CreateInstance lets
 * the base class build new instances of this type.
 */
using Solmevel;
using Minolin.Timax.DeviceManager.Server.Common;
using System;
using System.Windows;

namespace Minolin.Timax.DeviceManager.Server.UI
{
    public class ExportLogsViewModel : DataEntity
    {
        /// <summary>
        /// Starts with progress hidden, the "all" date filter and the complete format chosen.
        /// NoProgress is set together with ProgressVisibility so that both flags describe the same
        /// idle state.
        /// </summary>
        public ExportLogsViewModel()
        {
            this.ProgressVisibility = Visibility.Hidden;
            this.NoProgress = true;
            this.IsAll = true;
            this.IsCompleteFormat = true;
        }

        /// <summary>
        /// Each property's key string matches its property name. Renaming one without the other
        /// would make the getter and setter use a different key.
        /// </summary>
        public int? SelectedDeviceID
        {
            get { return this.GetValue<int?>("SelectedDeviceID"); }
            set { this.SetValue<int?>("SelectedDeviceID", value); }
        }

        public string StatusMessage
        {
            get { return this.GetValue<string>("StatusMessage"); }
            set { this.SetValue<string>("StatusMessage", value); }
        }

        public Visibility ProgressVisibility
        {
            get { return this.GetValue<Visibility>("ProgressVisibility"); }
            set { this.SetValue<Visibility>("ProgressVisibility", value); }
        }

        public AttendanceLog[] AttendanceLogs
        {
            get { return this.GetValue<AttendanceLog[]>("AttendanceLogs"); }
            set { this.SetValue<AttendanceLog[]>("AttendanceLogs", value); }
        }

        /// <summary>
        /// Nullable, so it can hold a third, null state besides true and false.
        /// </summary>
        public bool? SelectAll
        {
            get { return this.GetValue<bool?>("SelectAll"); }
            set { this.SetValue<bool?>("SelectAll", value); }
        }

        public bool NoProgress
        {
            get { return this.GetValue<bool>("NoProgress"); }
            set { this.SetValue<bool>("NoProgress", value); }
        }

        public bool IsAll
        {
            get { return this.GetValue<bool>("IsAll"); }
            set { this.SetValue<bool>("IsAll", value); }
        }

        public bool IsToday
        {
            get { return this.GetValue<bool>("IsToday"); }
            set { this.SetValue<bool>("IsToday", value); }
        }

        public bool IsRange
        {
            get { return this.GetValue<bool>("IsRange"); }
            set { this.SetValue<bool>("IsRange", value); }
        }

        public DateTime? FromDate
        {
            get { return this.GetValue<DateTime?>("FromDate"); }
            set { this.SetValue<DateTime?>("FromDate", value); }
        }

        public DateTime? ToDate
        {
            get { return this.GetValue<DateTime?>("ToDate"); }
            set { this.SetValue<DateTime?>("ToDate", value); }
        }

        public bool IsOldFormat
        {
            get { return this.GetValue<bool>("IsOldFormat"); }
            set { this.SetValue<bool>("IsOldFormat", value); }
        }

        public bool IsCompleteFormat
        {
            get { return this.GetValue<bool>("IsCompleteFormat"); }
            set { this.SetValue<bool>("IsCompleteFormat", value); }
        }

        /// <summary>
        /// Returns a fresh ExportLogsViewModel, so it carries the constructor defaults rather than
        /// this instance's current values.
        /// </summary>
        protected override DataEntity CreateInstance()
        {
            return new ExportLogsViewModel();
        }
    }
}
