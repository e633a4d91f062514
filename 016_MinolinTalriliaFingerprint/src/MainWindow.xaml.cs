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
    }
}
