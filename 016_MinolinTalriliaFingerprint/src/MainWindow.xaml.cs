using System.Windows;
using System.Windows.Controls;
using Solmevel.Presentation;

namespace Minolin.Talrilia.Fingerprint
{
    /// <summary>
    /// MainWindow.xaml etkileşim منطقی
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The view model gets the window so it can act on it directly.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            var viewModel = new MainWindowViewModel(this);
            DataContext = viewModel;
        }

        /// <summary>
        /// Hands the list's selection to the view model, whose device actions read SelectedDevices.
        /// </summary>
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((MainWindowViewModel)DataContext).SelectedItemsCommand.Execute(((ListView)sender).SelectedItems);
        }
    }
}
