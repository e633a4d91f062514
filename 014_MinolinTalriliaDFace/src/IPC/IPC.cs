/*
 * Defines byte- and Int32-backed enumerations for authentication method, traffic kind, action
 * outcome and device network state.
 */
using System;

namespace Minolin.Talrilia.DFace.IPC
{
    [Flags]
    public enum AuthenticationType:byte
    {
        Unknown = 255,
        /// <summary>
        /// Each value is 255 with one bit cleared: Password clears bit 0, Iris bit 4.
        /// </summary>
        Password = 254,
        Card = 253,
        Fingerprint = 251,
        Face = 247,
        Iris = 239,
    }
    public enum TrafficType : Int32
    {
        Normal = 0,
        Enter = 1,
        Exit = 2,
        Mission = 3,
        Vacation = 4,
        ServiceDelay = 5,
        Custom = 6,
    }
    public enum ActionResult : Int32
    {
        Success = 0,
        NoHandler = 1,
        /// <summary>
        /// Unnumbered members continue from NoHandler: NotSupported is 2, DeviceConnectionError 6.
        /// </summary>
        NotSupported,
        InternalError,
        IncorrectPassword,
        InvalidSerialNumber,
        DeviceConnectionError,
    }
    public enum DeviceNetworkState : Int32
    {
        Unknown,
        Reachable,
        Unreachable,
        Connecting,
        Connected,
        Error,
    }
}
