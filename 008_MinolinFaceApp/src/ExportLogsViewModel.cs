/*
 * Bindable state for the export window, with each property stored through DataEntity's
 * GetValue/SetValue under a string key equal to the property name. ExportLogs reads the range
 * flags, date range and selected device to start a fetch and to choose the file layout. It writes
 * back StatusMessage, NoProgress, AttendanceLogs and SelectAll.
 */
using System;
using System.Windows;
using Solmevel.Localization;

namespace Minolin.Face.App
{
    public class ExportLogsViewModel : Solmevel.DataEntity
    {
		#region Public Properties
        public int? SelectedDeviceID
        {
            get { return GetValue<int?>("SelectedDeviceID"); }
            set { SetValue<int?>("SelectedDeviceID", value); }
        }

        public string StatusMessage
        {
            get { return GetValue<string>("StatusMessage"); }
            set { SetValue<string>("StatusMessage", value); }
        }

        public Visibility ProgressVisibility
        {
            get { return GetValue<Visibility>("ProgressVisibility"); }
            set { SetValue<Visibility>("ProgressVisibility", value); }
        }

        public System.Collections.Generic.List<Minolin.Face.Socket.AttendanceLog> AttendanceLogs
        {
            get { return GetValue<System.Collections.Generic.List<Minolin.Face.Socket.AttendanceLog>>("AttendanceLogs"); }
            set { SetValue<System.Collections.Generic.List<Minolin.Face.Socket.AttendanceLog>>("AttendanceLogs", value); }
        }

        /// <summary>
        /// Tri-state value: true or false when all selected rows agree, null when they are mixed.
        /// ExportLogs matches PropertyChanged on the literal name "SelectAll", so renaming the key
        /// stops the row updates.
        /// </summary>
        public bool? SelectAll
        {
            get { return GetValue<bool?>("SelectAll"); }
            set { SetValue<bool?>("SelectAll", value); }
        }

        public bool NoProgress
        {
            get { return GetValue<bool>("NoProgress"); }
            set { SetValue<bool>("NoProgress", value); }
        }

        /// <summary>
        /// IsAll, IsToday and IsRange pick the fetch range. The window tests IsAll, then IsToday,
        /// and treats every other state as a range.
        /// </summary>
        public bool IsAll
        {
            get { return GetValue<bool>("IsAll"); }
            set { SetValue<bool>("IsAll", value); }
        }

        public bool IsToday
        {
            get { return GetValue<bool>("IsToday"); }
            set { SetValue<bool>("IsToday", value); }
        }

        public bool IsRange
        {
            get { return GetValue<bool>("IsRange"); }
            set { SetValue<bool>("IsRange", value); }
        }

        public DateTime? FromDate
        {
            get { return GetValue<DateTime?>("FromDate"); }
            set { SetValue<DateTime?>("FromDate", value); }
        }

        public DateTime? ToDate
        {
            get { return GetValue<DateTime?>("ToDate"); }
            set { SetValue<DateTime?>("ToDate", value); }
        }


        /// <summary>
        /// IsOldFormat, IsCompleteFormat and IsZKFormat pick the export layout. The window tests
        /// IsOldFormat, then IsZKFormat, and uses the complete layout otherwise.
        /// </summary>
        public bool IsOldFormat
        {
            get { return GetValue<bool>("IsOldFormat"); }
            set { SetValue<bool>("IsOldFormat", value); }
        }

        public bool IsCompleteFormat
        {
            get { return GetValue<bool>("IsCompleteFormat"); }
            set { SetValue<bool>("IsCompleteFormat", value); }
        }

        public bool IsZKFormat
        {
            get { return GetValue<bool>("IsZKFormat"); }
            set { SetValue<bool>("IsZKFormat", value); }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Defaults are no progress shown, fetch all logs and the old layout.
        /// </summary>
        public ExportLogsViewModel()
        {
            ProgressVisibility = Visibility.Hidden;
            NoProgress = true;
            IsAll = true;
            IsOldFormat = true;
        }
        #endregion
        
        #region Protected Methods
        /// <summary>
        /// Gives DataEntity a new instance that carries these constructor defaults.
        /// </summary>
        protected override Solmevel.DataEntity CreateInstance()
        {
            return new ExportLogsViewModel();
        }
        #endregion
    }
}
