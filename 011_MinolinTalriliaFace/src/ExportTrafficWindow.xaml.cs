/*
 * Opens the export-period dialog with its view model, which fills PeriodDataEntity on OK. FileName
 * reads the save path back from that view model; OK does not set it when toCenter skips the save
 * dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Minolin.Talrilia.Face
{
    public partial class ExportTrafficWindow : Window
    {
        public ExportTraffic PeriodDataEntity { get; } = new ExportTraffic();

        public ExportTrafficWindow(bool toCenter = false)
        {
            InitializeComponent();

            DataContext = new ExportTrafficViewModel(this, toCenter);
        }

        public string FileName => (DataContext as ExportTrafficViewModel).FileName;
    }

    public class ExportTraffic
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
