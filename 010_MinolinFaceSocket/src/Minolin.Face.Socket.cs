/*
 * Exposes the device operations (clear logs, read device states and logs, update devices, get and
 * set the device clock, check and reconnect) through one class that acts as either the host or a
 * client, chosen by IsHost. On the host, each synchronous call raises the matching On... event,
 * lets the subscriber fill in the event args, and returns their ReturnValue, or NoHandler when
 * nothing is subscribed. On a client, the same call goes to Channel, and the Async, Begin and End
 * forms work only there. The Async forms give InvokeAsync a private Begin/End helper pair that
 * packs arguments and results into object arrays.
 */
using System;
using Solmevel;
using System.Windows;
using System.ServiceModel;
using Solmevel.ServiceModel;

namespace Minolin.Face.Socket
	{
	/// <summary>
	/// Host members (the public On... events) and client members (the explicit IFaceService events
	/// and async methods) throw InvalidOperationException when used in the other role; the explicit
	/// members are reachable only through an IFaceService reference.
	/// </summary>
	public class FaceServiceWCF : WcfSingletonServiceBase<IFaceService, NetNamedPipeBinding>, IFaceService
		{
		/// <summary>
		/// Backing delegates: each On... field is invoked on the host path, and each ...Completed
		/// field is handed to InvokeAsync on the client path.
		/// </summary>
		EventHandler<OnClearLogsEventArgs> prvOnClearLogs;
		EventHandler<ClearLogsCompletedEventArgs> prvClearLogsCompleted;
		EventHandler<OnGetDeviceStatesEventArgs> prvOnGetDeviceStates;
		EventHandler<GetDeviceStatesCompletedEventArgs> prvGetDeviceStatesCompleted;
		EventHandler<OnGetDeviceLogsEventArgs> prvOnGetDeviceLogs;
		EventHandler<GetDeviceLogsCompletedEventArgs> prvGetDeviceLogsCompleted;
		EventHandler<HostOperationEventArgs> prvOnUpdateDevices;
		EventHandler<OperationCompletedEventArgs> prvUpdateDevicesCompleted;
		EventHandler<OnGetDeviceDateTimeEventArgs> prvOnGetDeviceDateTime;
		EventHandler<GetDeviceDateTimeCompletedEventArgs> prvGetDeviceDateTimeCompleted;
		EventHandler<OnSetDeviceDateTimeEventArgs> prvOnSetDeviceDateTime;
		EventHandler<SetDeviceDateTimeCompletedEventArgs> prvSetDeviceDateTimeCompleted;
		EventHandler<OnCheckAndReconnectEventArgs> prvOnCheckAndReconnect;
		EventHandler<OperationCompletedEventArgs> prvCheckAndReconnectCompleted;

		
		/// <summary>
		/// The role comes from isHost; the address overload below always builds a client.
		/// </summary>
		public FaceServiceWCF(bool isHost, string key, BindingOptionsClass bindingOptions, ServiceOptionsClass serviceOptions)
			: base(isHost, false, key, bindingOptions, serviceOptions)
			{
			}

		/// <summary>
		/// Always a client: it passes false for the role and null service options, and connects by
		/// address.
		/// </summary>
		public FaceServiceWCF(string address, BindingOptionsClass bindingOptions)
			: base(false, false, address, bindingOptions, null)
			{
			}

		#region IFaceService Members

		public event EventHandler<OnClearLogsEventArgs> OnClearLogs
			{
			add
				{
				// Only a host may answer ClearLogs requests, so subscribing on a client throws.
				if (!IsHost)
					throw new InvalidOperationException();

				this.prvOnClearLogs += value;
				}
			remove
				{
				// Removal has no role check, so unsubscribing never throws here.
				this.prvOnClearLogs -= value;
				}
			}

		event EventHandler<ClearLogsCompletedEventArgs> IFaceService.ClearLogsCompleted
			{
			add
				{
				// Completion notifications belong to a client, where ClearLogsAsync raises them
				// through InvokeAsync.
				if (IsHost)
					throw new InvalidOperationException();

				this.prvClearLogsCompleted += value;
				}

			remove
				{
				this.prvClearLogsCompleted -= value;
				}
			}

		/// <summary>
		/// One method serves both roles: the host answers locally through the event, and a client
		/// forwards to the service.
		/// </summary>
		OperationResult IFaceService.ClearLogs(int deviceID)
			{
			if (IsHost)
				{
				// The delegate is copied before the null check, so an unsubscribe on another
				// thread between the check and the call cannot leave it null.
				var eh = this.prvOnClearLogs;

				if (eh != null)
					{
					var e = new OnClearLogsEventArgs(deviceID);

					// Handlers run synchronously on this thread and report back through e; with
					// several subscribers they all share e, so the last one to set ReturnValue
					// decides the result.
					eh(this, e);

					return e.ReturnValue;
					}
				else
					return OperationResult.NoHandler;
				}
			else
				return this.Channel.ClearLogs(deviceID);
			}

		void IFaceService.ClearLogsAsync(int deviceID, Object userState)
			{
			if (IsHost)
				throw new InvalidOperationException();

			// Passes the delegate as it is now; delegates are immutable, so handlers added after
			// this call are not notified for this operation. deviceID becomes args[0] of
			// BeginClearLogsOperation.
			this.InvokeAsync(this.BeginClearLogsOperation, this.EndClearLogsOperation, this.prvClearLogsCompleted, userState, deviceID);
			}

		IAsyncResult IFaceService.BeginClearLogs(int deviceID, AsyncCallback callback, object asyncState)
			{
			if (IsHost)
				throw new InvalidOperationException();

			return this.Channel.BeginClearLogs(deviceID, callback, asyncState);
			}

		OperationResult IFaceService.EndClearLogs(IAsyncResult result)
			{
			if (IsHost)
				throw new InvalidOperationException();

			return this.Channel.EndClearLogs(result);
			}

		public event EventHandler<OnGetDeviceStatesEventArgs> OnGetDeviceStates
			{
			add
				{
				if (!IsHost)
					throw new InvalidOperationException();

				this.prvOnGetDeviceStates += value;
				}
			remove
				{
				this.prvOnGetDeviceStates -= value;
				}
			}

		event EventHandler<GetDeviceStatesCompletedEventArgs> IFaceService.GetDeviceStatesCompleted
			{
			add
				{
				if (IsHost)
					throw new InvalidOperationException();

				this.prvGetDeviceStatesCompleted += value;
				}

			remove
				{
				this.prvGetDeviceStatesCompleted -= value;
				}
			}

		OperationResult IFaceService.GetDeviceStates(out DeviceStateInfo[] deviceInfoes)
			{
			if (IsHost)
				{
				var eh = this.prvOnGetDeviceStates;

				if (eh != null)
					{
					var e = new OnGetDeviceStatesEventArgs();

					eh(this, e);

					// The out array is taken from e after every handler has returned.
					deviceInfoes = e.DeviceInfoes;

					return e.ReturnValue;
					}
				else
					{
					// The out parameter must be assigned on every path; with no handler, callers
					// get null, not an empty array.
					deviceInfoes = null;

					return OperationResult.NoHandler;
					}
				}
			else
				return this.Channel.GetDeviceStates(out deviceInfoes);
			}

		void IFaceService.GetDeviceStatesAsync(Object userState)
			{
			if (IsHost)
				throw new InvalidOperationException();

			// Nothing follows userState, so the helper gets no arguments to unpack.
			this.InvokeAsync(this.BeginGetDeviceStatesOperation, this.EndGetDeviceStatesOperation, this.prvGetDeviceStatesCompleted, userState);
			}

		IAsyncResult IFaceService.BeginGetDeviceStates(AsyncCallback callback, object asyncState)
			{
			if (IsHost)
				throw new InvalidOperationException();

			return this.Channel.BeginGetDeviceStates(callback, asyncState);
			}

		OperationResult IFaceService.EndGetDeviceStates(out DeviceStateInfo[] deviceInfoes, IAsyncResult result)
			{
			if (IsHost)
				throw new InvalidOperationException();

			return this.Channel.EndGetDeviceStates(out deviceInfoes, result);
			}


		public event EventHandler<OnGetDeviceLogsEventArgs> OnGetDeviceLogs
			{
			add
				{
				if (!IsHost)
					throw new InvalidOperationException();

				this.prvOnGetDeviceLogs += value;
				}
			remove
				{
				this.prvOnGetDeviceLogs -= value;
				}
			}

		event EventHandler<GetDeviceLogsCompletedEventArgs> IFaceService.GetDeviceLogsCompleted
			{
			add
				{
				if (IsHost)
					throw new InvalidOperationException();

				this.prvGetDeviceLogsCompleted += value;
				}

			remove
				{
				this.prvGetDeviceLogsCompleted -= value;
				}
			}

		OperationResult IFaceService.GetDeviceLogs(int deviceID, DateTime? fromDate, DateTime? toDate, out int count)
			{
			if (IsHost)
				{
				var eh = this.prvOnGetDeviceLogs;

				if (eh != null)
					{
					var e = new OnGetDeviceLogsEventArgs(deviceID, fromDate, toDate);

					eh(this, e);

					// Only a count comes back through e.Count; this call returns no log entries
					// themselves.
					count = e.Count;

					return e.ReturnValue;
					}
				else
					{
					// Count is 0 both here and when a handler finds no logs, so callers must check
					// the returned result to tell the two apart.
					count = 0;

					return OperationResult.NoHandler;
					}
				}
			else
				return this.Channel.GetDeviceLogs(deviceID, fromDate, toDate, out count);
			}

		void IFaceService.GetDeviceLogsAsync(int deviceID, DateTime? fromDate, DateTime? toDate, Object userState)
			{
			if (IsHost)
				throw new InvalidOperationException();

			// Packed in this order and read back by position: deviceID, fromDate and toDate land
			// in args[0], args[1] and args[2]. Reordering either side breaks the casts in
			// BeginGetDeviceLogsOperation.
			this.InvokeAsync(this.BeginGetDeviceLogsOperation, this.EndGetDeviceLogsOperation, this.prvGetDeviceLogsCompleted, userState, deviceID, fromDate, toDate);
			}

		IAsyncResult IFaceService.BeginGetDeviceLogs(int deviceID, DateTime? fromDate, DateTime? toDate, AsyncCallback callback, object asyncState)
			{
			if (IsHost)
				throw new InvalidOperationException();

			return this.Channel.BeginGetDeviceLogs(deviceID, fromDate, toDate, callback, asyncState);
			}

		OperationResult IFaceService.EndGetDeviceLogs(out int count, IAsyncResult result)
			{
			if (IsHost)
				throw new InvalidOperationException();

			return this.Channel.EndGetDeviceLogs(out count, result);
			}



		public event EventHandler<HostOperationEventArgs> OnUpdateDevices
			{
			add
				{
				if (!IsHost)
					throw new InvalidOperationException();

				this.prvOnUpdateDevices += value;
				}
			remove
				{
				this.prvOnUpdateDevices -= value;
				}
			}

		event EventHandler<OperationCompletedEventArgs> IFaceService.UpdateDevicesCompleted
			{
			add
				{
				if (IsHost)
					throw new InvalidOperationException();

				this.prvUpdateDevicesCompleted += value;
				}

			remove
				{
				this.prvUpdateDevicesCompleted -= value;
				}
			}

		void IFaceService.UpdateDevices()
			{
			if (IsHost)
				{
				// UpdateDevices returns nothing, so unlike the result-returning calls, a missing
				// handler on the host is ignored without any signal.
				var eh = this.prvOnUpdateDevices;

				if (eh != null)
					eh(this, new HostOperationEventArgs());
				}
			else
				this.Channel.UpdateDevices();
			}

		void IFaceService.UpdateDevicesAsync(Object userState)
			{
			if (IsHost)
				throw new InvalidOperationException();

			// Unlike the other Async methods, this passes the channel's own Begin and End methods
			// directly; there are no arguments to unpack and no results to pack.
			this.InvokeAsync(this.Channel.BeginUpdateDevices, this.Channel.EndUpdateDevices, this.prvUpdateDevicesCompleted, userState);
			}

		IAsyncResult IFaceService.BeginUpdateDevices(AsyncCallback callback, object asyncState)
			{
			if (IsHost)
				throw new InvalidOperationException();

			return this.Channel.BeginUpdateDevices(callback, asyncState);
			}

		void IFaceService.EndUpdateDevices(IAsyncResult result)
			{
			if (IsHost)
				throw new InvalidOperationException();

			this.Channel.EndUpdateDevices(result);
			}

	    public event EventHandler<OnGetDeviceDateTimeEventArgs> OnGetDeviceDateTime
	        {
	        add
	            {
	            if (!IsHost)
	                throw new InvalidOperationException();

	            this.prvOnGetDeviceDateTime += value;
	            }
	        remove
	            {
	            this.prvOnGetDeviceDateTime -= value;
	            }
	        }

	    event EventHandler<GetDeviceDateTimeCompletedEventArgs> IFaceService.GetDeviceDateTimeCompleted
	        {
	        add
	            {
	            if (IsHost)
	                throw new InvalidOperationException();

	            this.prvGetDeviceDateTimeCompleted += value;
	            }

	        remove
	            {
	            this.prvGetDeviceDateTimeCompleted -= value;
	            }
	        }

	    OperationResult IFaceService.GetDeviceDateTime(int deviceID, out DateTime? dateTime)
	        {
	        if (IsHost)
	            {
	            var eh = prvOnGetDeviceDateTime;

	            if (eh != null)
	                {
	                var e = new OnGetDeviceDateTimeEventArgs(deviceID);

	                eh(this, e);

	                // dateTime may be null here when the handler leaves it unset, as well as on
	                // the no-handler path below.
	                dateTime = e.DateTime;

	                return e.ReturnValue;
	                }

	            // Reached only when nothing is subscribed; the out parameter still has to be
	            // assigned before returning.
	            dateTime = null;

	            return OperationResult.NoHandler;
	            }

	        return Channel.GetDeviceDateTime(deviceID, out dateTime);
	        }

	    void IFaceService.GetDeviceDateTimeAsync(int deviceID, object userState)
	        {
	        if (IsHost)
	            throw new InvalidOperationException();

	        InvokeAsync(BeginGetDeviceDateTimeOperation, EndGetDeviceDateTimeOperation, prvGetDeviceDateTimeCompleted, userState, deviceID);
	        }

	    IAsyncResult IFaceService.BeginGetDeviceDateTime(int deviceID, AsyncCallback callback, object asyncState)
	        {
	        if (IsHost)
	            throw new InvalidOperationException();

	        return Channel.BeginGetDeviceDateTime(deviceID, callback, asyncState);
	        }

	    OperationResult IFaceService.EndGetDeviceDateTime(out DateTime? dateTime, IAsyncResult result)
	        {
	        if (IsHost)
	            throw new InvalidOperationException();

	        return Channel.EndGetDeviceDateTime(out dateTime, result);
	        }

	    public event EventHandler<OnSetDeviceDateTimeEventArgs> OnSetDeviceDateTime
	        {
	        add
	            {
	            if (!IsHost)
	                throw new InvalidOperationException();

	            prvOnSetDeviceDateTime += value;
	            }
	        remove
	            {
	            prvOnSetDeviceDateTime -= value;
	            }
	        }

	    event EventHandler<SetDeviceDateTimeCompletedEventArgs> IFaceService.SetDeviceDateTimeCompleted
	        {
	        add
	            {
	            if (IsHost)
	                throw new InvalidOperationException();

	            prvSetDeviceDateTimeCompleted += value;
	            }

	        remove
	            {
	            prvSetDeviceDateTimeCompleted -= value;
	            }
	        }

	    OperationResult IFaceService.SetDeviceDateTime(int deviceID, DateTime dateTime)
	        {
	        if (IsHost)
	            {
	            var eh = prvOnSetDeviceDateTime;

	            if (eh != null)
	                {
	                // The requested time reaches the handler inside e, and only ReturnValue is
	                // read back.
	                var e = new OnSetDeviceDateTimeEventArgs(deviceID, dateTime);

	                eh(this, e);

	                return e.ReturnValue;
	                }

	            return OperationResult.NoHandler;
	            }

	        return Channel.SetDeviceDateTime(deviceID, dateTime);
	        }

	    void IFaceService.SetDeviceDateTimeAsync(int deviceID, DateTime dateTime, object userState)
	        {
	        if (IsHost)
	            throw new InvalidOperationException();

	        // deviceID and dateTime become args[0] and args[1]; the helper unboxes args[1] as a
	        // non-nullable DateTime.
	        InvokeAsync(BeginSetDeviceDateTimeOperation, EndSetDeviceDateTimeOperation, prvSetDeviceDateTimeCompleted, userState, deviceID, dateTime);
	        }

	    IAsyncResult IFaceService.BeginSetDeviceDateTime(int deviceID, DateTime dateTime, AsyncCallback callback, object asyncState)
	        {
	        if (IsHost)
	            throw new InvalidOperationException();

	        return Channel.BeginSetDeviceDateTime(deviceID, dateTime, callback, asyncState);
	        }

	    OperationResult IFaceService.EndSetDeviceDateTime(IAsyncResult result)
	        {
	        if (IsHost)
	            throw new InvalidOperationException();

	        return Channel.EndSetDeviceDateTime(result);
	        }


	    public event EventHandler<OnCheckAndReconnectEventArgs> OnCheckAndReconnect
	        {
	        add
	            {
	            if (!IsHost)
	                throw new InvalidOperationException();

	            prvOnCheckAndReconnect += value;
	            }
	        remove
	            {
	            prvOnCheckAndReconnect -= value;
	            }
	        }

	    event EventHandler<OperationCompletedEventArgs> IFaceService.CheckAndReconnectCompleted
	        {
	        add
	            {
	            if (IsHost)
	                throw new InvalidOperationException();

	            prvCheckAndReconnectCompleted += value;
	            }

	        remove
	            {
	            prvCheckAndReconnectCompleted -= value;
	            }
	        }

	    void IFaceService.CheckAndReconnect(int? deviceID)
	        {
	        if (IsHost)
	            {
	            var eh = prvOnCheckAndReconnect;

	            if (eh != null)
	                {
	                // The args are built and passed to handlers, but nothing is read back, since
	                // CheckAndReconnect returns void.
	                var e = new OnCheckAndReconnectEventArgs(deviceID);

	                eh(this, e);
	                }
	            }
	        else
	            Channel.CheckAndReconnect(deviceID);
	        }

	    void IFaceService.CheckAndReconnectAsync(int? deviceID, object userState)
	        {
	        if (IsHost)
	            throw new InvalidOperationException();

	        // A null deviceID is boxed as null and cast back to int? by the helper, which accepts
	        // it.
	        InvokeAsync(BeginCheckAndReconnectOperation, EndCheckAndReconnectOperation, prvCheckAndReconnectCompleted, userState, deviceID);
	        }

	    IAsyncResult IFaceService.BeginCheckAndReconnect(int? deviceID, AsyncCallback callback, object asyncState)
	        {
	        if (IsHost)
	            throw new InvalidOperationException();

	        return Channel.BeginCheckAndReconnect(deviceID, callback, asyncState);
	        }

	    void IFaceService.EndCheckAndReconnect(IAsyncResult result)
	        {
	        if (IsHost)
	            throw new InvalidOperationException();

	        Channel.EndCheckAndReconnect(result);
	        }

	    #endregion

		#region Async Operation Helpers

		/// <summary>
		/// Used only through InvokeAsync: each Begin...Operation unpacks args by position and
		/// starts the channel call, and each End...Operation returns the channel's return value
		/// first, followed by any out values.
		/// </summary>
		private void BeginClearLogsOperation(object[] args, AsyncCallback callback, object asyncState)
			{
			// The unboxing cast needs args[0] to be a boxed int, which ClearLogsAsync supplies by
			// passing deviceID.
			this.Channel.BeginClearLogs((int)args[0], callback, asyncState);
			}

		private object[] EndClearLogsOperation(IAsyncResult result)
			{
			var returnValue = this.Channel.EndClearLogs(result);

			return new object[] { returnValue };
			}

		private void BeginGetDeviceStatesOperation(object[] args, AsyncCallback callback, object asyncState)
			{
			// args is ignored because GetDeviceStates takes no parameters.
			this.Channel.BeginGetDeviceStates(callback, asyncState);
			}

		private object[] EndGetDeviceStatesOperation(IAsyncResult result)
			{
			DeviceStateInfo[] deviceInfoes;
			var returnValue = this.Channel.EndGetDeviceStates(out deviceInfoes, result);

			// The order is return value, then out array, for example { OperationResult,
			// DeviceStateInfo[] }.
			return new object[] { returnValue, deviceInfoes };
			}

		private void BeginGetDeviceLogsOperation(object[] args, AsyncCallback callback, object asyncState)
			{
			// The nullable casts turn a null element back into a null date, so an open-ended date
			// range survives the packing.
			this.Channel.BeginGetDeviceLogs((int)args[0], (DateTime?)args[1], (DateTime?)args[2], callback, asyncState);
			}

		private object[] EndGetDeviceLogsOperation(IAsyncResult result)
			{
			int count;
			var returnValue = this.Channel.EndGetDeviceLogs(out count, result);

			// count is boxed as the second element, after the OperationResult.
			return new object[] { returnValue, count };
			}

		private void BeginGetDeviceDateTimeOperation(object[] args, AsyncCallback callback, object asyncState)
			{
			this.Channel.BeginGetDeviceDateTime((int)args[0], callback, asyncState);
			}

		private object[] EndGetDeviceDateTimeOperation(IAsyncResult result)
			{
			DateTime? dateTime;
			var returnValue = this.Channel.EndGetDeviceDateTime(out dateTime, result);

			return new object[] { returnValue, dateTime };
			}

		private void BeginSetDeviceDateTimeOperation(object[] args, AsyncCallback callback, object asyncState)
			{
			// The non-nullable cast needs args[1] to hold a boxed DateTime, which
			// SetDeviceDateTimeAsync always supplies because its parameter is not nullable.
			this.Channel.BeginSetDeviceDateTime((int)args[0], (DateTime)args[1], callback, asyncState);
			}

		private object[] EndSetDeviceDateTimeOperation(IAsyncResult result)
			{
			var returnValue = this.Channel.EndSetDeviceDateTime(result);

			return new object[] { returnValue };
			}

		private void BeginCheckAndReconnectOperation(object[] args, AsyncCallback callback, object asyncState)
			{
			this.Channel.BeginCheckAndReconnect((int?)args[0], callback, asyncState);
			}

		private object[] EndCheckAndReconnectOperation(IAsyncResult result)
			{
			this.Channel.EndCheckAndReconnect(result);

			// Returns null instead of an array because CheckAndReconnect has no return value and
			// no out values.
			return null;
			}

		#endregion
		}
	}
