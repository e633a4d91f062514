/*
 * Creates the settings window and a view model, which sets itself as the window's data context.
 */
using System.Windows;

namespace Minolin.Talrilia.Face
{
   
    public partial class SettingsWindow : Window
    {
        SettingViewModel prvViewModel;

        public SettingsWindow()
        {
            InitializeComponent();
            prvViewModel = new SettingViewModel(this);
        }
    }
}
