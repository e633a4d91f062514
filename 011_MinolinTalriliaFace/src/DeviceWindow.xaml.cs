/*
 * Opens a window for one device, with a view model built from that device and the shared device
 * collection.
 */
using System.Windows;

namespace Minolin.Talrilia.Face
{
    public partial class DeviceWindow : Window
    {
        public DeviceWindow(DeviceItemModel device, Solmevel.Presentation.ObservableCollection<DeviceItemModel> devices)
        {
            InitializeComponent();
            DataContext = new DeviceViewModel(this, device, devices);
        }
    }
}
