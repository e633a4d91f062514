/*
 * Event argument types for the face service events, in two kinds. The On...EventArgs classes carry
 * an operation's inputs in properties set by the constructor and privately, and expose settable
 * result properties such as ReturnValue for a handler to fill in. The ...CompletedEventArgs
 * classes override SetValues to unpack an object array of results, taking the OperationResult from
 * index 0 and any out value from index 1.
 */
using System;
using Solmevel.ServiceModel;

namespace Minolin.Face.Socket
{
	/// <summary>
	/// Carries only the device ID and has no result field, as the operation returns nothing.
	/// </summary>
	public class OnCheckAndReconnectEventArgs : HostOperationEventArgs
	{
		public OnCheckAndReconnectEventArgs(int? deviceID)
		{
			DeviceID = deviceID;
		}

		public int? DeviceID { get; private set; }
	}

	#region on Device DateTime Event Args

	public class SetDeviceDateTimeCompletedEventArgs : OperationCompletedEventArgs
	{
		public OperationResult OperationResult { get; private set; }

		/// <summary>
		/// results[0] must hold an OperationResult; an empty array throws IndexOutOfRangeException
		/// and another type throws InvalidCastException.
		/// </summary>
		protected override void SetValues(object[] results)
		{
			OperationResult = (OperationResult)results[0];
		}
	}

	public class OnSetDeviceDateTimeEventArgs : HostOperationEventArgs
	{
		public OnSetDeviceDateTimeEventArgs(int deviceID, DateTime dateTime)
		{
			DeviceID = deviceID;
			DateTime = dateTime;
		}

		public DateTime DateTime { get; private set; }

		public int DeviceID { get; private set; }

		public OperationResult ReturnValue { get; set; }
	}

	public class GetDeviceDateTimeCompletedEventArgs : OperationCompletedEventArgs
	{
		public DateTime? DateTime { get; private set; }

		public OperationResult OperationResult { get; private set; }

		protected override void SetValues(object[] results)
		{
			OperationResult = (OperationResult)results[0];
			// The cast to DateTime? lets a null at index 1 pass through as no value.
			DateTime = (DateTime?)results[1];
		}
	}

	public class OnGetDeviceDateTimeEventArgs : HostOperationEventArgs
	{
		public OnGetDeviceDateTimeEventArgs(int deviceID)
		{
			DeviceID = deviceID;
		}

		public int DeviceID { get; private set; }

		/// <summary>
		/// DateTime is the output a handler sets; it is nullable to match the out DateTime? of the
		/// service method.
		/// </summary>
		public DateTime? DateTime { get; set; }

		public OperationResult ReturnValue { get; set; }
	}

	#endregion

	#region on Device Logs Event Args

	public class GetDeviceLogsCompletedEventArgs : OperationCompletedEventArgs
	{
		public OperationResult OperationResult { get; set; }

		public int Count { get; private set; }

		protected override void SetValues(object[] results)
		{
			OperationResult = (OperationResult)results[0];
			// Unlike the nullable DateTime cast above, unboxing to int throws if index 1 holds
			// null.
			Count = (int)results[1];
		}
	}

	public class OnGetDeviceLogsEventArgs : HostOperationEventArgs
	{
		public OnGetDeviceLogsEventArgs(int deviceID, DateTime? fromDate, DateTime? toDate)
		{
			DeviceID = deviceID;
			FromDate = fromDate;
			ToDate = toDate;
		}

		public DateTime? FromDate { get; private set; }

		public DateTime? ToDate { get; private set; }

		public int DeviceID { get; private set; }

		public int Count { get; set; }

		public OperationResult ReturnValue { get; set; }
	}
	#endregion

	#region on Device States Event Args

	public class GetDeviceStatesCompletedEventArgs : OperationCompletedEventArgs
	{
		public DeviceStateInfo[] DeviceInfoes { get; private set; }

		public OperationResult OperationResult { get; private set; }

		protected override void SetValues(object[] results)
		{
			OperationResult = (OperationResult)results[0];
			DeviceInfoes = (DeviceStateInfo[])results[1];
		}
	}

	/// <summary>
	/// No constructor because GetDeviceStates takes no inputs; both properties are outputs for the
	/// handler to set.
	/// </summary>
	public class OnGetDeviceStatesEventArgs : HostOperationEventArgs
	{
		public DeviceStateInfo[] DeviceInfoes { get; set; }

		public OperationResult ReturnValue { get; set; }
	}
	#endregion

	#region Device Operations Event Args

	public class ClearLogsCompletedEventArgs : OperationCompletedEventArgs
	{
		public OperationResult OperationResult { get; set; }

		protected override void SetValues(object[] results)
		{
			OperationResult = (OperationResult)results[0];
		}
	}

	public class OnClearLogsEventArgs : HostOperationEventArgs
	{
		public OnClearLogsEventArgs(int deviceID)
		{
			DeviceID = deviceID;
		}

		public int DeviceID { get; private set; }

		public OperationResult ReturnValue { get; set; }
	}
	#endregion
}
