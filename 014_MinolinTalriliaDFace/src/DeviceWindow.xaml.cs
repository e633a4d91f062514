/*
 * Shows one device by giving a DeviceViewModel this window, the device and the shared device list
 * as its data context.
 */
using Solmevel.Presentation;
using System.Windows;

namespace Minolin.Talrilia.DFace
{
    /// <summary>
    /// Interaction logic for DeviceWindow.xaml
    /// </summary>
    public partial class DeviceWindow : Window
    {
        public DeviceWindow(DeviceItemModel device, ObservableCollection<DeviceItemModel> devices)
        {
            InitializeComponent();

            this.DataContext = new DeviceViewModel(this, device, devices);
        }
    }
}
