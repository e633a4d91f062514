/*
 * Defines the connection settings of one device and the outcome codes that device operations
 * report.
 */
using System;

namespace Minolin.Talrilia.Face.IPC
{
    [Serializable]
    public class DeviceEntity
    {
        /// <summary>
        /// Used as the device number in every Api call, and copied into each Traffic and each event
        /// argument.
        /// </summary>
        public uint ID { get; set; }
        public string Name { get; set; }
        public Solmevel.IPv4 IpAddress { get; set; }
        public UInt16 Port { get; set; }
        public bool AutoTimeAdjust { get; set; }
        public bool PingDevice { get; set; }
    }
    /// <summary>
    /// Reported in completion events; DeviceConnectionError means no device call was made because
    /// the last reachability check did not leave the device marked reachable.
    /// </summary>
    public enum ActionResult
    {
        Success,
        NoHandler,
        NotSupported,
        InternalError,
        IncorrectPassword,
        InvalidSerialNumber,
        DeviceConnectionError
    }
}
