/*
 * Declares a handler for a sender and System.ComponentModel's property-changing event arguments.
 */
using System.ComponentModel;

namespace Solmevel
{
    public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
