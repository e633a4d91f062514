/*
 * Bindable flags for enabling the main window's start and stop controls. Each value is stored with
 * GetValue and SetValue under a key that must match the property name.
 */
namespace Minolin.Timax.DeviceManager.Server.UI
{
    public class MainWindowViewModel : Solmevel.Presentation.PresentationEntity
    {
        public bool IsStopEnable
        {
            get { return GetValue<bool>("IsStopEnable"); }
            set { SetValue("IsStopEnable", value); }
        }

        public bool IsStartEnable
        {
            get { return GetValue<bool>("IsStartEnable"); }
            set { SetValue("IsStartEnable", value); }
        }
    }
}
