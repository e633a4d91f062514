using Solmevel;
using System.Runtime.Serialization;

namespace Minolin.Timax.DeviceManager.Server.Common
{
    /// <summary>
    /// اطلاعات وضعیت اتصال دستگاه
    /// </summary>
    [DataContract(Namespace= "http://www.vendor.example/Timax/client/definition")]
    public class DeviceStateInfo
    {
        /// <summary>
        /// شماره سریال و شخص دستگاه
        /// </summary>
        [DataMember]
        public int DeviceID { get; set; }
        /// <summary>
        /// وضعیت اتصال
        /// </summary>
        [DataMember]
        public ConnectionState ConnectionState { get; set; }
        /// <summary>
        /// آدرس آی پی
        /// </summary>
        [DataMember]
        public IPv4 IPAddress { get; set; }
    }
}
