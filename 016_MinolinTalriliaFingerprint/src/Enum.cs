/*
 * Enumerations shared by the fingerprint client: password window modes, results of device actions,
 * authentication kinds, device network states and traffic types.
 */
using System;
using Solmevel;

namespace Minolin.Talrilia.Fingerprint
{
	public enum PasswordWindowType
	{
		Authenticate, ChangePassword, FirstTime
	}
}

namespace Minolin.Talrilia.Fingerprint.IPC
{
	public enum ActionResult
	{
		Success = 0,
		NoHandler,
		NotSupported,
		InternalError,
		IncorrectPassword,
		InvalidSerialNumber,
		DeviceConnectionError
	}

	[Flags]
	public enum AuthenticationType : byte
	{
		/// <summary>
		/// Each kind clears one bit of 0xFF, so kinds combine with &amp;; for example, Fingerprint
		/// &amp; Card is 0xF9.
		/// </summary>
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
		Normal, Enter, Exit, Mission, Vacation, ServiceDelay, Custom
	}
}
