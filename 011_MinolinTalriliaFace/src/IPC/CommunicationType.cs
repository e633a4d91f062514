/*
 * Transport choice for StartEventCapture, where Network is 0 and ComPort is 1.
 */
namespace Minolin.Talrilia.Face.IPC
{
    internal enum CommunicationType
    {
        Network,
        ComPort
    }
}
