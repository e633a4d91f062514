/*
 * Serializable record of one device: numeric ID, name, IPv4 address and port, plus flags for
 * automatic time adjustment and pinging.
 */
using Solmevel;
using System;

namespace Minolin.Talrilia.DFace.IPC
{
    [Serializable]
    public class DeviceEntity
    {
        #region Properties
        public uint ID { get; set; }
        public string Name { get; set; }
        public IPv4 IpAddress { get; set; }
        public ushort Port { get; set; }
        public bool AutoTimeAdjust { get; set; }
        public bool PingDevice { get; set; }
        #endregion
    }
}
