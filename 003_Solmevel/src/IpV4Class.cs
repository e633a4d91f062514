/*
 * Names the five IPv4 address classes, A through E, numbered zero to four.
 */
namespace Solmevel
{
    public enum IpV4Class
    {
        A, 

        B, 

        C, 

        D, 

        E
    }
}
