/*
 * Hosts the export dialog and owns PeriodDataEntity, into which the view model built with this
 * window writes the accepted dates.
 */
using System.Windows;
using System.Windows.Controls;

namespace Minolin.Talrilia.DFace
{
    public partial class ExportTrafficWindow : Window
    {
        public ExportTraffic PeriodDataEntity { get; } = new ExportTraffic();
        public ExportTrafficWindow()

        {
            InitializeComponent();
            DataContext = new ExportTrafficViewModel(this);
        }
    }
}
