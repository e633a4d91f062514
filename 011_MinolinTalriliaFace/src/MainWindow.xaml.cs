using Solmevel.Presentation;
using Minolin.Installer;
using System.Windows;
using System.Windows.Controls;

namespace Minolin.Talrilia.Face
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // The view model keeps a reference to this window so it can open dialogs owned by it.
            MainWindowViewModel viewModel = new MainWindowViewModel(this);
            DataContext = viewModel;
        }

        /// <summary>
        /// Hands the list's selection to the view model, whose device actions all read it.
        /// </summary>
        private void uxDevicesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((MainWindowViewModel)DataContext).SelectedItemsCommand.Execute(uxDevicesDataGrid.SelectedItems);
        }
    }
}
