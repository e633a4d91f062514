/*
 * Drives the export date-range dialog, where each end of the range has a checkbox flag and a
 * stored date. The date getters return null whenever their flag is off, so every reader sees an
 * unchecked bound as null. OK runs Validation, which requires a date for each checked bound. On
 * success it writes both dates into the owning window's PeriodDataEntity and sets a true
 * DialogResult; Cancel sets false.
 */
using Solmevel;
using Solmevel.Presentation;
using Minolin.Talrilia.DFace.IPC;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace Minolin.Talrilia.DFace
{
    [Dependency(nameof(ErrorVisibility), nameof(ErrorItems))]
    public class ExportTrafficViewModel : PresentationEntity
    {
        public ExportTrafficViewModel(ExportTrafficWindow periodDateWindow)
        {
            prvPeriodDateWindow = periodDateWindow;
            prvSaveDialog = new Microsoft.Win32.SaveFileDialog();
            prvSaveDialog.CheckPathExists = true;
            prvSaveDialog.Filter = "Text File|*.txt";
        }

        ExportTrafficWindow prvPeriodDateWindow;
        Microsoft.Win32.SaveFileDialog prvSaveDialog;

        public bool IsFromDate
        {
            get { return GetValue<bool>(nameof(IsFromDate)); }
            set { SetValue(nameof(IsFromDate), value); }
        }

        public bool IsToDate
        {
            get { return GetValue<bool>(nameof(IsToDate)); }
            set { SetValue(nameof(IsToDate), value); }
        }

        public Nullable<DateTime> FromDate
        {
            // The stored date survives while the flag is off, so checking the box again brings the
            // earlier date back; only the getter masks it.
            get { return IsFromDate ? GetValue<Nullable<DateTime>>(nameof(FromDate)) : null; }
            set { SetValue(nameof(FromDate), value); }
        }

        public Nullable<DateTime> ToDate
        {
            get { return IsToDate ? GetValue<Nullable<DateTime>>(nameof(ToDate)) : null; }
            set { SetValue(nameof(ToDate), value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel> ErrorItems
        {
            get { return GetValue<System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel>>(nameof(ErrorItems)); }
            set { SetValue(nameof(ErrorItems), value); }
        }

        public Visibility ErrorVisibility
        {
            get { return ErrorItems == null ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>
        /// Rebuilds ErrorItems on every call rather than adding to it, so fixed errors disappear on
        /// the next attempt.
        /// </summary>
        private bool Validation()
        {
            bool isvalid = true;
            var error = new System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel>();
            if (IsFromDate)
            {
                // This reads through the getter, which returns the stored value here because
                // IsFromDate is true, so null means no date was entered.
                if (FromDate == null)
                {
                    isvalid = false;
                    error.Add(new ErrorItemViewModel()
                    {
                        Title = Properties.Resources.FromDate,
                        Description = Properties.Resources.InvalidDate
                    });
                }
            }
            if (IsToDate)
            {
                if (ToDate == null)
                {
                    isvalid = false;
                    error.Add(new ErrorItemViewModel()
                    {
                        Title = Properties.Resources.ToDate,
                        Description = Properties.Resources.InvalidDate
                    });
                }
            }

            // Example: FromDate checked without a date and ToDate checked with one gives a single
            // FromDate error and a false result; with no errors the panel is hidden by setting
            // null.
            if (error.Count > 0)
            {
                ErrorItems = error;
            }
            else
            {
                ErrorItems = null;
            }

            return isvalid;
        }


        private void CloseError()
        {
            ErrorItems = null;
        }

        private void OK()
        {
            if (Validation())
            {
                    // Because of the masking getters, an unchecked end is written as null even if
                    // a date was picked earlier.
                    prvPeriodDateWindow.PeriodDataEntity.FromDate = FromDate;
                    prvPeriodDateWindow.PeriodDataEntity.ToDate = ToDate;

                    prvPeriodDateWindow.DialogResult = true;
            }
        }

        private void Cancel()
        {
            prvPeriodDateWindow.DialogResult = false;
        }
    }
}
