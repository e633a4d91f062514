/*
 * Collects an optional date range and an output file for a traffic export. Each bound of the range
 * is switched on by IsFromDate or IsToDate, and a switched-off bound reads as null. OK checks that
 * every switched-on bound has a date and writes both bounds as DateTime values into the window's
 * PeriodDataEntity. It then asks for a text file and closes the dialog with true only if one is
 * chosen. The caller reads PeriodDataEntity and FileName afterwards.
 */
using System;
using System.Windows;
using Solmevel;
using Solmevel.Presentation;
using Solmevel.Localization;
using Minolin.Talrilia.Fingerprint.IPC;

namespace Minolin.Talrilia.Fingerprint
{
    public partial class ExportTrafficWindow : Window
    {
        public ExportTraffic PeriodDataEntity { get; } = new ExportTraffic();
        public ExportTrafficWindow()
        {
            InitializeComponent();
            var viewModel = new ExportTrafficViewModel(this);
            DataContext = viewModel;
        }

        public string FileName
        {
            get
            {
                // FileName stays null until OK has accepted a file in the save dialog.
                return (string)(DataContext as ExportTrafficViewModel).FileName;
            }
        }
    }

    public class ExportTraffic
    {
        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }
    }

    [Dependency("ErrorVisibility", "ErrorItems")]
    public class ExportTrafficViewModel : PresentationEntity
    {
        private ExportTrafficWindow prvPeriodDateWindow;
        private Microsoft.Win32.SaveFileDialog prvSaveDialog;

        public ExportTrafficViewModel(ExportTrafficWindow periodDateWindow)
        {
            prvPeriodDateWindow = periodDateWindow;
            // One dialog is kept for the model's lifetime and reused on each OK; it offers only
            // .txt files and requires the chosen folder to exist.
            prvSaveDialog = new Microsoft.Win32.SaveFileDialog();
            prvSaveDialog.CheckPathExists = true;
            prvSaveDialog.Filter = "Text File|*.txt";
        }

        public bool IsFromDate
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsToDate
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public ShamsiDate? FromDate
        {
            get
            {
                // The stored date survives while the switch is off, so turning it back on shows
                // the earlier value again.
                if (IsFromDate == false) return null;
                return GetValue<ShamsiDate?>();
            }
            set { SetValue(value); }
        }

        public ShamsiDate? ToDate
        {
            get
            {
                if (IsToDate == false) return null;
                return GetValue<ShamsiDate?>();
            }
            set { SetValue(value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel> ErrorItems
        {
            get { return GetValue<System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel>>(); }
            set { SetValue(value); }
        }

        public Visibility ErrorVisibility
        {
            get
            {
                return ErrorItems == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string FileName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        private bool Validation()
        {
            bool result = true;
            // The collection is created once and then cleared in place; after any validation it is
            // never null, so ErrorVisibility stays Visible until CloseError resets it.
            if (ErrorItems == null)
            {
                ErrorItems = new System.Collections.ObjectModel.ObservableCollection<ErrorItemViewModel>();
            }
            else
            {
                ErrorItems.Clear();
            }

            // FromDate returns null when IsFromDate is off, so this fires only for a switched-on
            // bound with no date entered.
            if (IsFromDate && FromDate == null)
            {
                result = false;
                ErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Properties.Resources.FromDate,
                    Description = Properties.Resources.InvalidDate
                });
            }

            if (IsToDate && ToDate == null)
            {
                result = false;
                ErrorItems.Add(new ErrorItemViewModel()
                {
                    Title = Properties.Resources.ToDate,
                    Description = Properties.Resources.InvalidDate
                });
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
                // The dates are written before the save dialog opens, so they are already set even
                // if the user then cancels it and the window stays open.
                prvPeriodDateWindow.PeriodDataEntity.FromDate = FromDate?.ToDateTime();
                prvPeriodDateWindow.PeriodDataEntity.ToDate = ToDate?.ToDateTime();
                if (prvSaveDialog.ShowDialog() == true)
                {
                    FileName = prvSaveDialog.FileName;
                    prvPeriodDateWindow.DialogResult = true;
                }
            }
        }

        private void Cancel()
        {
            prvPeriodDateWindow.DialogResult = false;
        }
    }
}
