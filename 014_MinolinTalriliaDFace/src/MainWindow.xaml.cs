using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Minolin.Talrilia.DFace.IPC;

namespace Minolin.Talrilia.DFace
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The view model gets the window so it can open dialogs and own them.
            MainWindowViewModel viewmodel = new MainWindowViewModel(this);
            this.DataContext = viewmodel;
        }

        /// <summary>
        /// Hands the grid's selection to the view model, which keeps SelectedDevices in step with it.
        /// </summary>
        private void uxDevicesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((MainWindowViewModel)DataContext).SelectedItemsCommand.Execute(uxDevicesDataGrid.SelectedItems);
        }
    }
}
