/*
 * Callback type used by StartEventCapture, whose two arguments arrive as native-sized pointers.
 */
namespace Minolin.Talrilia.Face.IPC
{
    public delegate void EventCallback(nint context, nint xml);
}
