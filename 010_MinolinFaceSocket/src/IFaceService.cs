/*
 * Defines the face service contract for device work: clearing logs, reading device states,
 * fetching logs for a date range, updating devices, reading and setting a device clock, and
 * checking connections. Each operation is offered as a synchronous method, a Begin/End pair, and
 * an Async method taking a userState, with a Completed event named after it. A separate On event
 * per operation carries args that hold the inputs and writable result fields. Out values come back
 * as out arguments on the synchronous and End methods.
 */
using System;
using System.ServiceModel;
using Solmevel.ServiceModel;

namespace Minolin.Face.Socket
{
	[ServiceContract(Namespace = @"http://www.vendor.example/faceservice")]
	public interface IFaceService
	{
		event EventHandler<OnClearLogsEventArgs> OnClearLogs;

		event EventHandler<ClearLogsCompletedEventArgs> ClearLogsCompleted;

		[OperationContract]
		OperationResult ClearLogs(int deviceID);

		void ClearLogsAsync(int deviceID, object userState);

		/// <summary>
		/// With AsyncPattern set, WCF treats BeginClearLogs and EndClearLogs as the asynchronous
		/// form of the ClearLogs operation, so both forms must keep the same parameters apart from
		/// callback and state.
		/// </summary>
		[OperationContract(AsyncPattern=true)]
		IAsyncResult BeginClearLogs(int deviceID, AsyncCallback callback, object asyncState);

		OperationResult EndClearLogs(IAsyncResult result);

		event EventHandler<OnGetDeviceStatesEventArgs> OnGetDeviceStates;

		event EventHandler<GetDeviceStatesCompletedEventArgs> GetDeviceStatesCompleted;

		[OperationContract]
		OperationResult GetDeviceStates(out DeviceStateInfo[] deviceInfoes);

		void GetDeviceStatesAsync(object userState);

		[OperationContract(AsyncPattern=true)]
		IAsyncResult BeginGetDeviceStates(AsyncCallback callback, object asyncState);

		/// <summary>
		/// The out array comes before the IAsyncResult, the order WCF expects in End methods:
		/// outputs first, the async result last.
		/// </summary>
		OperationResult EndGetDeviceStates(out DeviceStateInfo[] deviceInfoes, IAsyncResult result);

		event EventHandler<OnGetDeviceLogsEventArgs> OnGetDeviceLogs;

		event EventHandler<GetDeviceLogsCompletedEventArgs> GetDeviceLogsCompleted;

		[OperationContract]
		OperationResult GetDeviceLogs(int deviceID, DateTime? fromDate, DateTime? toDate, out int count);

		void GetDeviceLogsAsync(int deviceID, DateTime? fromDate, DateTime? toDate, object userState);

		[OperationContract(AsyncPattern=true)]
		IAsyncResult BeginGetDeviceLogs(int deviceID, DateTime? fromDate, DateTime? toDate, AsyncCallback callback, object asyncState);

		OperationResult EndGetDeviceLogs(out int count, IAsyncResult result);

		event EventHandler<HostOperationEventArgs> OnUpdateDevices;

		event EventHandler<OperationCompletedEventArgs> UpdateDevicesCompleted;

		[OperationContract]
		void UpdateDevices();

		void UpdateDevicesAsync(object userState);

		[OperationContract(AsyncPattern=true)]
		IAsyncResult BeginUpdateDevices(AsyncCallback callback, object asyncState);

		void EndUpdateDevices(IAsyncResult result);

		event EventHandler<OnGetDeviceDateTimeEventArgs> OnGetDeviceDateTime;

		event EventHandler<GetDeviceDateTimeCompletedEventArgs> GetDeviceDateTimeCompleted;

		[OperationContract]
		OperationResult GetDeviceDateTime(int deviceID, out DateTime? dateTime);

		void GetDeviceDateTimeAsync(int deviceID, object userState);

		[OperationContract(AsyncPattern=true)]
		IAsyncResult BeginGetDeviceDateTime(int deviceID, AsyncCallback callback, object asyncState);

		OperationResult EndGetDeviceDateTime(out DateTime? dateTime, IAsyncResult result);

		event EventHandler<OnSetDeviceDateTimeEventArgs> OnSetDeviceDateTime;

		event EventHandler<SetDeviceDateTimeCompletedEventArgs> SetDeviceDateTimeCompleted;

		[OperationContract]
		OperationResult SetDeviceDateTime(int deviceID, DateTime dateTime);

		void SetDeviceDateTimeAsync(int deviceID, DateTime dateTime, object userState);

		[OperationContract(AsyncPattern=true)]
		IAsyncResult BeginSetDeviceDateTime(int deviceID, DateTime dateTime, AsyncCallback callback, object asyncState);

		OperationResult EndSetDeviceDateTime(IAsyncResult result);

		event EventHandler<OnCheckAndReconnectEventArgs> OnCheckAndReconnect;

		event EventHandler<OperationCompletedEventArgs> CheckAndReconnectCompleted;

		[OperationContract]
		void CheckAndReconnect(int? deviceID);

		void CheckAndReconnectAsync(int? deviceID, object userState);

		[OperationContract(AsyncPattern=true)]
		IAsyncResult BeginCheckAndReconnect(int? deviceID, AsyncCallback callback, object asyncState);

		void EndCheckAndReconnect(IAsyncResult result);
	}
}
