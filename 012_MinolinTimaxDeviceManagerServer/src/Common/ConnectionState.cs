/*
 * Lists the connection states sent over WCF. Unknown comes first, so it is the default value 0.
 */
using System.Runtime.Serialization;

namespace Minolin.Timax.DeviceManager.Server.Common
{
    [DataContract(Namespace = "http://www.calvitro.example/Timax/client/definition")]
    public enum ConnectionState
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Disconnected,
        [EnumMember]
        Connecting,
        [EnumMember]
        Connected
    }
}
