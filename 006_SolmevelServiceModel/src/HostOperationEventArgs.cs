using System;

namespace Solmevel.ServiceModel
{
    /// <summary>
    /// Base of the arguments of the events a hosted service raises for its incoming requests.
    /// </summary>
    public class HostOperationEventArgs : EventArgs
    {
    }
}
