/*
 * Serializable description of one device: its numeric ID, name, IPv4 address, port and an
 * automatic time adjustment flag; every property is a DataMember, so all of them take part in data
 * contract serialization.
 */
using Solmevel;
using System;
using System.Runtime.Serialization;

namespace Minolin.Talrilia.Fingerprint.IPC
{
    [DataContract(Namespace="http://devicemanager.example")]
    [Serializable]
    public class DeviceEntity
    {
        [DataMember]
        public UInt32 ID { get; set; }
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public IPv4 IpAddress { get; set; }
        [DataMember]
        public UInt16 Port { get; set; }
        [DataMember]
        public bool AutoTimeAdjust { get; set; }
    }
}
