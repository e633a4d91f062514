/*
 * Lists the lifecycle states that a TransparentLink reports through its State property.
 */
namespace Solmevel.Threading
{
    public enum LinkState
    {
        Stopped = 0,
        Started = 1,
        Stopping = 2
    }
}
