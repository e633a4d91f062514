/*
 * Enumerations for a record's verification method, a device's network state and a traffic
 * category; AuthenticationType members combine by bitwise AND, not OR.
 */
using System;

namespace Minolin.Talrilia.Face.IPC
{
    [Flags]
    public enum AuthenticationType : byte
    {
        Unknown = 0xFF,
        Password = 0xFE,
        Card = 0xFD,
        Fingerprint = 0xFB,
        Face = 0xF7,
        Iris = 0xEF
    }

    public enum DeviceNetworkState
    {
        Unknown,
        Reachable,
        Unreachable,
        Connecting,
        Connected,
        Error
    }

    public enum TrafficType
    {
        Normal,
        Enter,
        Exit,
        Mission,
        Vacation,
        ServiceDelay,
        Custom
    }
}
