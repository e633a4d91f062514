/*
 * A client for the ITimaxWcfService contract over named pipes. ClientChannel exposes the base
 * class's Channel to callers.
 */
using Solmevel.ServiceModel;
using Minolin.Timax.DeviceManager.Server.Common;
using System.ServiceModel;

namespace Minolin.Timax.DeviceManager.Server.Common
{
    public class TimaxClient : WcfClientBase<ITimaxWcfService, NetNamedPipeBinding>
    {
        public TimaxClient(string address, BindingOptionsClass bindingOptions)
            : base(address, false, bindingOptions)
        {
        }
        public ITimaxWcfService ClientChannel => Channel;
    }
}
