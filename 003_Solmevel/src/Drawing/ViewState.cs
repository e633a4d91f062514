/*
 * Lists the visual states a drawn element can take, numbered zero to four.
 */
namespace Solmevel.Drawing
{
    public enum ViewState
    {
        Normal = 0,
        Hot = 1,
        Disabled = 2,
        ReadOnly = 3,
        Focused = 4,
    }
}
