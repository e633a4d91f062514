using Solmevel.Presentation;
using Solmevel.ProgramHelper;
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
    }
}
