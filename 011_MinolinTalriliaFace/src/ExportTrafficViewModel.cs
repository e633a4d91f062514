/*
 * Drives the export-period dialog. Two flags switch the optional from and to dates on, and
 * Validation reports any date that is switched on but left empty. OK copies the dates into the
 * window's ExportTraffic object before closing. When the dialog is opened with toCenter, the
 * window closes right after validation. Otherwise a save-file dialog must be confirmed first, and
 * its chosen path is kept in FileName for the window to read.
 */
using Solmevel;
using Solmevel.Presentation;
using Minolin.Talrilia.Face.IPC;
using Minolin.Talrilia.Face.Properties;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Minolin.Talrilia.Face
{
    [Dependency("ErrorVisibility", "ErrorItems")]
    public class ExportTrafficViewModel : PresentationEntity
    {
        private ExportTrafficWindow prvPeriodDateWindow;
        private Microsoft.Win32.SaveFileDialog prvSaveDialog;
        private bool prvToCenter;

        public ExportTrafficViewModel(ExportTrafficWindow periodDateWindow, bool toCenter)
        {
            prvPeriodDateWindow = periodDateWindow;
            // The save dialog is created once and reused, accepting only .txt names in an existing
            // folder.
            prvSaveDialog = new Microsoft.Win32.SaveFileDialog();
            prvSaveDialog.CheckPathExists = true;
            prvSaveDialog.Filter = "Text File|*.txt";
            prvToCenter = toCenter;
        }

        public bool IsFromDate { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsToDate { get => GetValue<bool>(); set => SetValue(value); }

        /// <summary>
        /// A date whose flag is off reads as null even if a value was entered, so OK passes null
        /// for that side of the period.
        /// </summary>
        public DateTime? FromDate
        { get => IsFromDate ? GetValue<DateTime?>() : (DateTime?)null; set => SetValue(value); }
        public DateTime? ToDate
        { get => IsToDate ? GetValue<DateTime?>() : (DateTime?)null; set => SetValue(value); }
        public System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel> ErrorItems { get => GetValue<System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel>>(); set => SetValue(value); }
        public Visibility ErrorVisibility => ErrorItems == null ? Visibility.Collapsed : Visibility.Visible;
        public string FileName { get => GetValue<string>(); set => SetValue(value); }

        private bool Validation()
        {
            bool result = true;
            // The collection is created on the first run, or after CloseError has set it to null.
            // On later runs it is cleared and reused.
            if (ErrorItems == null)
            {
                ErrorItems = new System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel>();
            }
            else
            {
                ErrorItems.Clear();
            }

            if (IsFromDate && !FromDate.HasValue)
            {
                result = false;
                ErrorItems.Add(new ErrorItemViewModel() { Title = Resources.FromDate, Description = Resources.InvalidDate });
            }
            if (IsToDate && !ToDate.HasValue)
            {
                result = false;
                ErrorItems.Add(new ErrorItemViewModel() { Title = Resources.ToDate, Description = Resources.InvalidDate });
            }

            return result;
        }
        private void CloseError()
        {
            ErrorItems = null;
        }
        private void OK()
        {
            if (Validation())
            {
                prvPeriodDateWindow.PeriodDataEntity.FromDate = FromDate;
                prvPeriodDateWindow.PeriodDataEntity.ToDate = ToDate;
                if (prvToCenter)
                {
                    prvPeriodDateWindow.DialogResult = true;
                }
                else
                {
                    // If the save dialog is cancelled, no result is set and the window stays open,
                    // so the user can try again or cancel.
                    if (prvSaveDialog.ShowDialog() == true)
                    {
                        FileName = prvSaveDialog.FileName;
                        prvPeriodDateWindow.DialogResult = true;
                    }
                }
            }
        }
        private void Cancel() => prvPeriodDateWindow.DialogResult = false;
    }
}
