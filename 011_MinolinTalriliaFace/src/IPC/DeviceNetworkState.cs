/*
 * Public states for a device's network link, with Unknown as the zero default.
 */
namespace Minolin.Talrilia.Face.IPC
{
#pragma warning disable SA1602
    public enum DeviceNetworkState
    {
        Unknown,
        Reachable,
        Unreachable,
        Connecting,
        Connected,
        Error
    }
#pragma warning restore SA1602
}
