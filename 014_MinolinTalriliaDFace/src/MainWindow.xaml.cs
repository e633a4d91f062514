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
    }
}
