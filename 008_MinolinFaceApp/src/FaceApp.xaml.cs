using System.Windows;

namespace Minolin.Face.App
{
    /// <summary>
    /// Interaction logic for FaceApp.xaml
    /// </summary>
    public partial class FaceApp : Application
    {
        public FaceApp()
        {
            // Loads the application resources declared in FaceApp.xaml.
            InitializeComponent();
        }
    }
}
