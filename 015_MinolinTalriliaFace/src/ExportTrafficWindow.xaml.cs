/*
 * Dialog that asks for an optional date range and an output text file for a traffic export. The
 * view model puts each date behind a checkbox flag and checks that every ticked date was actually
 * entered. It then writes the range as DateTime values into the window's PeriodDataEntity and asks
 * for a file name with a save dialog. Only after a file is chosen does it store FileName and close
 * with DialogResult true. A caller that gets true can therefore read both PeriodDataEntity and
 * FileName.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Solmevel.Presentation;
using Minolin.Talrilia.Face.Properties;
using System.Collections.ObjectModel;
using Minolin.Talrilia.Face.IPC;
using Solmevel;
using Solmevel.Localization;
using System.ComponentModel;
using System.IO;

namespace Minolin.Talrilia.Face
{
    /// <summary>
    /// Interaction logic for ExportTrafficWindow.xaml
    /// </summary>
    public partial class ExportTrafficWindow : Window
    {
        #region PeriodDataEntity
        /// <summary>
        /// Written by the view model's OK. A null date means the matching checkbox was off.
        /// </summary>
        public ExportTraffic PeriodDataEntity { get; } = new ExportTraffic();
        #endregion
        #region Constructors

        #region ExportTrafficWindow
        public ExportTrafficWindow()
        {
            InitializeComponent();
            this.DataContext = new ExportTrafficViewModel(this);

        }
        #endregion
        #endregion

        #region Methods

        #region FileName
        public string FileName
        {
            get
            {
                // Read through DataContext, so it only holds a path once OK has set the view
                // model's FileName.
                return (this.DataContext as ExportTrafficViewModel).FileName;
            }
        }
        #endregion

        #endregion

    }

    public class ExportTraffic
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }



    [Dependency("ErrorVisibility", "ErrorItems")]
    public class ExportTrafficViewModel : PresentationEntity
    {
        ExportTrafficWindow prvPeriodDateWindow;
        Microsoft.Win32.SaveFileDialog prvSaveDialog;

        #region ExportTrafficViewModel
        public ExportTrafficViewModel(ExportTrafficWindow periodDateWindow)
        {
            prvPeriodDateWindow = periodDateWindow;
            // One dialog object lives as long as the view model, so repeated OK attempts reuse the
            // same dialog and its settings.
            prvSaveDialog = new Microsoft.Win32.SaveFileDialog();
            // With CheckPathExists set, the dialog refuses a name in a folder that does not exist.
            // The filter lists only .txt files.
            prvSaveDialog.CheckPathExists = true;
            prvSaveDialog.Filter = "Text File|*.txt";
        }
        #endregion

        #region IsFromDate - Model
        public bool IsFromDate
        {
            get { return GetValue<bool>("IsFromDate"); }
            set { SetValue<bool>("IsFromDate", value); }
        }
        #endregion

        #region IsToDate - Model
        public bool IsToDate
        {
            get { return GetValue<bool>("IsToDate"); }
            set { SetValue<bool>("IsToDate", value); }
        }
        #endregion
        #region FromDate - Model
        /// <summary>
        /// Returns null whenever IsFromDate is off, even if a date was stored earlier. Unticking
        /// the box therefore drops the bound without erasing the stored value.
        /// </summary>
        public ShamsiDate? FromDate
        {
            get
            {
                if (!IsFromDate)
                {
                    return null;
                }
                // With the flag on, null here means no valid date was entered, which Validation
                // reports.
                return GetValue<ShamsiDate?>("FromDate");
            }
            set { SetValue<ShamsiDate?>("FromDate", value); }
        }
        #endregion

        #region ToDate - Model
        public ShamsiDate? ToDate
        {
            get
            {
                if (!IsToDate)
                {
                    return null;
                }
                return GetValue<ShamsiDate?>("ToDate");
            }
            set { SetValue<ShamsiDate?>("ToDate", value); }

        }
        #endregion


        #region ErrorItems - Model
        public ObservableCollection<ErrorItemViewModel> ErrorItems
        {
            get { return GetValue<ObservableCollection<ErrorItemViewModel>>("ErrorItems"); }
            set { SetValue<ObservableCollection<ErrorItemViewModel>>("ErrorItems", value); }
        }
        #endregion

        #region ErrorVisibility - Model
        public Visibility ErrorVisibility
        {
            get
            {
                return
                (ErrorItems == null) ?
                                Visibility.Collapsed : Visibility.Visible;
            }
        }
        #endregion

        #region FileName - Model
        public string FileName
        {
            get { return GetValue<string>("FileName"); }
            set { SetValue<string>("FileName", value); }
        }
        #endregion
        #region Validation
        /// <summary>
        /// Reuses the existing collection after clearing it, or creates one, so the bound list
        /// changes in place. Each failing check adds one entry before the result is returned.
        /// </summary>
        private bool Validation()
        {
            bool fSucceeded = true;
            if (ErrorItems == null)
            {
                ErrorItems = new ObservableCollection<ErrorItemViewModel>();
            }
            else
            {
                ErrorItems.Clear();
            }

            if (IsFromDate && FromDate == null)
            {
                fSucceeded = false;
                ErrorItems.Add(new ErrorItemViewModel() { Title = Resources.FromDate, Description = Resources.InvalidDate });
            }
            if (IsToDate && ToDate == null)
            {
                fSucceeded = false;
                ErrorItems.Add(new ErrorItemViewModel() { Title = Resources.ToDate, Description = Resources.InvalidDate });
            }


            return fSucceeded;
        }

        #region CloseError
        private void CloseError()
        {
            ErrorItems = null;
        }
        #endregion

        #endregion

        private void OK()
        {
            if (Validation())
            {
                // The null-conditional operator keeps an unticked bound as null rather than
                // converting some default date.
                prvPeriodDateWindow.PeriodDataEntity.FromDate = FromDate?.ToDateTime();
                prvPeriodDateWindow.PeriodDataEntity.ToDate = ToDate?.ToDateTime();
                // ShowDialog returns bool?, so == true treats a cancel and a null result alike. On
                // cancel the dates above are already written, but the window stays open.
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
