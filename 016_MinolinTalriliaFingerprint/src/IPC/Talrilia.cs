/*
 * Drives one network attendance device through an ActiveX clock control and reports each result as
 * an event. All control calls and pings run on one STA dispatcher thread shared by every instance,
 * and results are marshalled back to the dispatcher given to the constructor. A one-shot timer,
 * re-armed after each ping, stores reachability in prvConnectionState, and each asynchronous
 * operation checks that value before touching the device. On the success path each operation
 * connects, disables the device, does its work, re-enables the device and disconnects. It then
 * raises its completion event with the caller's state object.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Solmevel.Threading;
using Minolin.Installer;
using Minolin.Talrilia.Fingerprint.Properties;
using Minolin.Talrilia;

namespace Minolin.Talrilia.Fingerprint.IPC
{
	public class Talrilia
	{
		#region Members

		/// <summary>
		/// Created once in the static constructor with an STA apartment and shared by all
		/// instances; every control call and ping is queued through it.
		/// </summary>
		private static readonly Solmevel.Threading.Dispatcher DispatcherPrivate;
		/// <summary>
		/// Created on DispatcherPrivate's thread and used only from work queued there.
		/// </summary>
		private AxFP_CLOCKLib.AxFP_CLOCK prvTalrilia;
		private System.Windows.Threading.Dispatcher prvDispatcher;
		private DeviceEntity prvDeviceEntity;
		/// <summary>
		/// Null until the first successful DisableDevice reads it from the device; after that it is
		/// stamped on each Traffic as DeviceSerial.
		/// </summary>
		private String prvSerialNumber;
		private Ping prvPing;
		/// <summary>
		/// Last ping result, written only by the timer work. It is false until a ping succeeds, and
		/// while it is false every operation skips the device and reports DeviceConnectionError.
		/// </summary>
		private Boolean prvConnectionState;
		/// <summary>
		/// One-shot timer with period -1, re-armed after each ping finishes instead of firing
		/// periodically, so pings cannot pile up.
		/// </summary>
		private System.Threading.Timer prvTimer;

		#endregion Members

		#region Properties

		#endregion Properties

		#region Events

		public event EventHandler<OnConnectionStateChangedEventArgs> OnConnectionStateChanged;
		public event EventHandler<OnGetDateTimeEventArgs> OnGetDateTimeCompleted;
		public event EventHandler<OnGetNewTrafficEventArgs> OnGetNewTrafficsCompleted;
		public event EventHandler<OnGetNewTrafficEventArgs> OnGetTrafficsCompleted;
		public event EventHandler<OnDefualtEventArgs> OnSetDateTimeToCurrentCompleted;
		public event EventHandler<OnDefualtEventArgs> OnClearLogsCompleted;
		#endregion Events

		#region Initialize

		static Talrilia()
		{
			DispatcherPrivate = Solmevel.Threading.Dispatcher.Create(ApartmentState.STA, ThreadPriority.Normal);
		}

		/// <summary>
		/// Delay in milliseconds before the first ping, and the gap between the end of one ping and
		/// the start of the next.
		/// </summary>
		private Int32 prvInterval = 2000;
		/// <summary>
		/// Written by StopTimer on the caller's thread and read on the dispatcher thread after each
		/// ping.
		/// </summary>
		private bool prvIsStopTimer = false;
		/// <summary>
		/// Invoke runs synchronously, so the control exists before the constructor returns. If
		/// creation throws, the exception is only logged.
		/// </summary>
		public Talrilia(System.Windows.Threading.Dispatcher dispatcher, DeviceEntity deviceEntity)
		{
			prvDispatcher = dispatcher;
			prvDeviceEntity = deviceEntity;

			DispatcherPrivate.Invoke(new Action(() =>
			{
				try
				{
					prvTalrilia = new AxFP_CLOCKLib.AxFP_CLOCK();
					((System.ComponentModel.ISupportInitialize)(prvTalrilia)).BeginInit();
					prvTalrilia.Enabled = true;
					prvTalrilia.Name = "axFP_CLOCK";
					// Restores the control's saved state from resources between BeginInit and
					// EndInit; CreateControl then creates its window handle.
					prvTalrilia.OcxState = ((System.Windows.Forms.AxHost.State)(Resources.axFP_CLOCK_OcxState));
					((System.ComponentModel.ISupportInitialize)(prvTalrilia)).EndInit();
					prvTalrilia.CreateControl();
				}
				catch (Exception ex)
				{
					Program.Logger.AddLog("Initialize OCX Exception", ex);
				}
			}));

			// A due time of 2000 ms with period -1 fires once. prvPing is assigned on the next
			// line, well before that first callback.
			prvTimer = new System.Threading.Timer(TimerCallback, null, prvInterval, -1);
			prvPing = new Ping();
		}

		/// <summary>
		/// Runs on a thread-pool thread and only queues the ping onto the shared dispatcher, so
		/// pings and device operations take turns on one thread.
		/// </summary>
		private void TimerCallback(Object state)
		{
			// With no handler attached, nothing is queued and nothing re-arms the timer, so
			// polling ends for this instance.
			if (OnConnectionStateChanged != null)
				DispatcherPrivate.BeginInvoke(new Action<Object>(n =>
				{
					try
					{
						// Send is synchronous and blocks the shared thread, so a slow reply delays
						// any queued device operation.
						PingReply reply = prvPing.Send(prvDeviceEntity.IpAddress.ToString());
						prvConnectionState = reply.Status == IPStatus.Success;
					}
					catch (PingException ex)
					{
						prvConnectionState = false;
						Program.Logger.AddLog("Ping Exception", ex);
					}

					// Raised on the caller's dispatcher, as the other results are; the state is read
					// here, before the next ping can change it. A handler detached meanwhile is not
					// called.
					var args = new OnConnectionStateChangedEventArgs(prvDeviceEntity.ID, prvConnectionState);
					prvDispatcher.BeginInvoke((Action)delegate
					{
						OnConnectionStateChanged?.Invoke(this, args);
					});

					// Re-arming here, after the ping, keeps prvInterval as the gap between pings.
					// Once StopTimer has run, the timer stays idle.
					if (prvIsStopTimer == false)
					{
						prvTimer.Change(prvInterval, Timeout.Infinite);
					}
				}), state);
		}

		/// <summary>
		/// Maps control error codes 0 to 8 to their names, and any other code to a fixed default
		/// string. It is used only to build log text.
		/// </summary>
		private String FormErrorStr(Int32 nErrorCode)
		{
			switch (nErrorCode)
			{
				case 0x00: return "SUCCESS";
				case 0x01: return "ERR_COMPORT_ERROR";
				case 0x02: return "ERR_WRITE_FAIL";
				case 0x03: return "ERR_READ_FAIL";
				case 0x04: return "ERR_INVALID_PARAM";
				case 0x05: return "ERR_NON_CARRYOUT";
				case 0x06: return "ERR_LOG_END";
				case 0x07: return "ERR_MEMORY";
				case 0x08: return "ERR_MULTIUSER";
				default: return "Not My Fault";
			}
		}

		#endregion Initialize

		#region Methods

		/// <summary>
		/// Empties the device's general log. EnableDevice and Disconnect sit in finally blocks, so
		/// they run even when the clear call throws, and Disconnect runs even when Connect fails.
		/// An exception is only logged, so Result keeps whatever the last completed step set.
		/// </summary>
		public void ClearLogsAsync(Object state)
		{
			DispatcherPrivate.BeginInvoke(new Action<Object>(n =>
			{
				ActionResult error = ActionResult.DeviceConnectionError;

				// When the last ping failed the device is skipped, but the event still fires with
				// DeviceConnectionError.
				if (prvConnectionState == true)
				{
					try
					{
						error = Connect();
						if (error == ActionResult.Success)
						{
							error = DisableDevice();
							if (error == ActionResult.Success)
							{
								try
								{
									if (prvTalrilia.EmptyGeneralLogData((Int32)prvDeviceEntity.ID) == false)
									{
										error = ActionResult.InternalError;
										Program.Logger.AddLog(String.Format("EmptyGeneralLogData Error({0}).", GetLastError()));
									}
								}
								finally
								{
									EnableDevice();
								}
							}
						}
					}
					catch (Exception ex)
					{
						Program.Logger.AddLog("ClearLogs Exception", ex);
					}
					finally
					{
						Disconnect();
					}
				}

				if (OnClearLogsCompleted != null)
					prvDispatcher.BeginInvoke((Action)delegate
					{
						OnClearLogsCompleted(
						this,
						new OnDefualtEventArgs(error, prvDeviceEntity.ID, n));
					});
			}), state);
		}

		/// <summary>
		/// Reads the device clock into a nullable DateTime that stays null unless the read
		/// succeeds.
		/// </summary>
		public void GetDateTimeAsync(Object state)
		{
			DispatcherPrivate.BeginInvoke(new Action<Object>(n =>
			{
				ActionResult error = ActionResult.DeviceConnectionError;
				Nullable<DateTime> dateTime = null;

				if (prvConnectionState == true)
				{
					try
					{
						error = Connect();
						if (error == ActionResult.Success)
						{
							Int32 year = 0, month = 0, day = 0;
							Int32 hour = 0, minute = 0, second = 0;

							error = DisableDevice();
							if (error == ActionResult.Success)
							{
								// The second value read is not used, so the result has second 0.
								// Out-of-range fields make the DateTime constructor throw, and the
								// catch turns that into InternalError.
								if (prvTalrilia.GetDeviceTime((Int32)prvDeviceEntity.ID, ref year, ref month, ref day, ref hour, ref minute, ref second) == true)
									dateTime = new DateTime(year, month, day, hour, minute, 0);
								else
								{
									Program.Logger.AddLog(String.Format("GetDeviceTime Error({0}).", GetLastError()));
									error = ActionResult.InternalError;
								}

								EnableDevice();
							}

							Disconnect();
						}
					}
					catch (Exception ex)
					{
						error = ActionResult.InternalError;
						Program.Logger.AddLog("GetDateTime Exception", ex);
					}
				}

				if (OnGetDateTimeCompleted != null)
					prvDispatcher.BeginInvoke((Action)delegate
					{
						OnGetDateTimeCompleted(
						this,
						new OnGetDateTimeEventArgs(error, prvDeviceEntity.ID, dateTime, n));
					});
			}), state);
		}

		/// <summary>
		/// Reads the device's general log and returns one Traffic per record. The list is empty,
		/// never null, when nothing is read or the device is unreachable.
		/// </summary>
		public void GetNewTrafficsAsync(Object state)
		{
			DispatcherPrivate.BeginInvoke(new Action<Object>(n =>
			{
				ActionResult error = ActionResult.DeviceConnectionError;
				List<Traffic> traffics = new List<Traffic>();

				if (prvConnectionState == true)
				{
					try
					{
						error = Connect();
						if (error == ActionResult.Success)
						{
							error = DisableDevice();
							if (error == ActionResult.Success)
							{
								if (prvTalrilia.ReadGeneralLogData((Int32)prvDeviceEntity.ID) == true)
								{
									Int32 machineNumber = 0, enrollNumber = 0, enrollMachineNumber = 0, verifyMode = 0;
									Int32 year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;

									// Each call fills the ref variables with the next record, and
									// the same variables are reused across records; the loop ends
									// when the call returns false.
									while (prvTalrilia.GetGeneralLogData((Int32)prvDeviceEntity.ID, ref machineNumber, ref enrollNumber,
											ref enrollMachineNumber, ref verifyMode, ref year, ref month, ref day, ref hour, ref minute) == true)
									{
										// GetGeneralLogData takes no seconds argument, so second
										// stays 0 and DateTime has minute precision.
										// ReceiveDateTime is the local time of reading.
										Traffic traffic = new Traffic
										{
											DeviceSerial = prvSerialNumber,
											DateTime = new DateTime(year, month, day, hour, minute, second),
											DeviceID = prvDeviceEntity.ID,
											PersonelCode = enrollNumber,
											ReceiveDateTime = DateTime.Now
										};
										InitializeTraffic(traffic, verifyMode);
										traffics.Add(traffic);
									}
								}
								else
								{
									error = ActionResult.InternalError;
									Program.Logger.AddLog(String.Format("ReadGeneralLogData Error({0}).", GetLastError()));
								}

								EnableDevice();
							}

							Disconnect();
						}
					}
					catch (Exception ex)
					{
						error = ActionResult.InternalError;
						Program.Logger.AddLog("GetNewTraffics Exception", ex);
					}
				}

				if (OnGetNewTrafficsCompleted != null)
					prvDispatcher.BeginInvoke((Action)delegate
					{
						OnGetNewTrafficsCompleted(
							this,
							new OnGetNewTrafficEventArgs(error, prvDeviceEntity.ID, traffics, n));
					});
			}), state);
		}
		
		/// <summary>
		/// Reads every stored record with ReadAllGLogData and filters here by the optional range.
		/// start is inclusive, and end covers its whole day.
		/// </summary>
		public void GetTrafficsAsync(Nullable<DateTime> start, Nullable<DateTime> end, Object state)
		{
			// Done on the caller's thread before queuing. For example, an end at midnight becomes
			// midnight of the following day, so the < test below keeps every record of the end
			// day. A null bound leaves that side open.
			if (end != null)
				end = end.Value.AddDays(1);
			DispatcherPrivate.BeginInvoke(new Action<Object>(n =>
			{
				Program.Logger.AddLog("GetTraffics");
				ActionResult error = ActionResult.DeviceConnectionError;
				List<Traffic> traffics = new List<Traffic>();

				if (prvConnectionState == true)
				{
					try
					{
						error = Connect();
						Program.Logger.AddLog("GetTraffics Network Connected");

						if (error == ActionResult.Success)
						{
							error = DisableDevice();
							if (error == ActionResult.Success)
							{
								if (prvTalrilia.ReadAllGLogData((Int32)prvDeviceEntity.ID) == true)
								{
									Int32 machineNumber = 0, enrollNumber = 0, enrollMachineNumber = 0, verifyMode = 0;
									Int32 year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
									Program.Logger.AddLog("GetTraffics Network ReadAllGLogData");

									while (prvTalrilia.GetAllGLogData((Int32)prvDeviceEntity.ID, ref machineNumber, ref enrollNumber,
											ref enrollMachineNumber, ref verifyMode, ref year, ref month, ref day, ref hour, ref minute) == true)
									{
										Traffic traffic = new Traffic
										{
											DeviceSerial = prvSerialNumber,
											DateTime = new DateTime(year, month, day, hour, minute, second),
											DeviceID = prvDeviceEntity.ID,
											PersonelCode = enrollNumber,
											ReceiveDateTime = DateTime.Now
										};
										InitializeTraffic(traffic, verifyMode);
										// Records before start, or at or after the shifted end,
										// are dropped; with both bounds null every record is kept.
										if ((start == null || traffic.DateTime >= start.Value) && (end == null || traffic.DateTime < end))
											traffics.Add(traffic);
									}
								}
								else
								{
									error = ActionResult.InternalError;
									Program.Logger.AddLog(String.Format("ReadAllGLogData Error({0}).", GetLastError()));
								}
								EnableDevice();
								Program.Logger.AddLog("GetTraffics Network EnableDevice");
							}

							Disconnect();
						}
					}
					catch (Exception ex)
					{
						error = ActionResult.InternalError;
						Program.Logger.AddLog("GetTraffics Exception", ex);
					}
				}

				if (OnGetTrafficsCompleted != null)
					prvDispatcher.BeginInvoke((Action)delegate
					{
						OnGetTrafficsCompleted(
						this,
						new OnGetNewTrafficEventArgs(error, prvDeviceEntity.ID, traffics, n));
					});
			}), state);
		}

		/// <summary>
		/// SetDeviceTime receives only the device number, so no time value is passed from this
		/// code. Exceptions are only logged, so Result keeps the value set by the last completed
		/// step.
		/// </summary>
		public void SetDateTimeToCurrentAsync(Object state)
		{
			DispatcherPrivate.BeginInvoke(new Action<Object>(n =>
			{
				ActionResult error = ActionResult.DeviceConnectionError;

				if (prvConnectionState == true)
				{
					try
					{
						error = Connect();
						if (error == ActionResult.Success)
						{
							error = DisableDevice();
							if (error == ActionResult.Success)
							{
								if (prvTalrilia.SetDeviceTime((Int32)prvDeviceEntity.ID) == false)
								{
									error = ActionResult.InternalError;
									Program.Logger.AddLog(String.Format("SetDateTimeToCurrent Error({0}).", GetLastError()));
								}
								EnableDevice();
							}

							Disconnect();
						}
					}
					catch (Exception ex)
					{
						Program.Logger.AddLog("SetDateTimeToCurrent Exception", ex);
					}
				}

				if (OnSetDateTimeToCurrentCompleted != null)
					prvDispatcher.BeginInvoke((Action)delegate
					{
						OnSetDateTimeToCurrentCompleted(
						this,
						new OnDefualtEventArgs(error, prvDeviceEntity.ID, n));
					});
			}), state);
		}

		/// <summary>
		/// Only sets the flag. A ping already queued or running still completes and raises its
		/// event, but the timer is not re-armed afterwards.
		/// </summary>
		public void StopTimer()
		{
			prvIsStopTimer = true;
		}

		/// <summary>
		/// Points the control at the entity's IP address and port, then opens the port for the
		/// device ID. Both steps run even if the first fails, and either failure yields
		/// InternalError.
		/// </summary>
		private ActionResult Connect()
		{
			ActionResult error = ActionResult.Success;
			String ipAddress = prvDeviceEntity.IpAddress.ToString();

			if (prvTalrilia.SetIPAddress(ref ipAddress, (Int32)prvDeviceEntity.Port, 0) == false)
			{
				error = ActionResult.InternalError;
				Program.Logger.AddLog(String.Format("SetIPAddress Error({0})", GetLastError()));
			}

			if (prvTalrilia.OpenCommPort((Int32)prvDeviceEntity.ID) == false)
			{
				error = ActionResult.InternalError;
				Program.Logger.AddLog(String.Format("OpenCommPort Error({0})", GetLastError()));
			}
			return error;
		}

		/// <summary>
		/// Closes the port opened by Connect; the result of the close call is not checked.
		/// </summary>
		private void Disconnect()
		{
			prvTalrilia.CloseCommPort();
			Program.Logger.AddLog("Disconnected");
		}

		/// <summary>
		/// Calls the control's EnableDevice with 0, the counterpart of EnableDevice's 1. On success
		/// it also fetches the serial number once and caches it in prvSerialNumber for later
		/// Traffic records.
		/// </summary>
		private ActionResult DisableDevice()
		{
			ActionResult error = ActionResult.Success;

			if (prvTalrilia.EnableDevice((Int32)prvDeviceEntity.ID, 0) == false)
			{
				error = ActionResult.InternalError;
				Program.Logger.AddLog(String.Format("EnableDevice Error({0}).", GetLastError()));
			}
			else
			{
				if (prvSerialNumber == null)
				{
					prvTalrilia.GetSerialNumber((Int32)prvDeviceEntity.ID, ref prvSerialNumber);
				}
			}
			return error;
		}

		/// <summary>
		/// Every caller ignores this result, so a failure shows only in the log.
		/// </summary>
		private ActionResult EnableDevice()
		{
			ActionResult error = ActionResult.Success;

			if (prvTalrilia.EnableDevice((Int32)prvDeviceEntity.ID, 1) == false)
			{
				error = ActionResult.InternalError;
				Program.Logger.AddLog(String.Format("EnableDevice Error({0}).", GetLastError()));
			}

			return error;
		}

		/// <summary>
		/// Sets AuthenticationType from the low byte of the record's verify mode. Codes 1 to 3, and
		/// the same codes plus 50, 100 or 150, give a single kind; 30 gives Face; 4 to 7 and 31 to
		/// 34 give combinations; anything else gives Unknown.
		/// </summary>
		private void InitializeTraffic(Traffic traffic, Int32 verifyMode)
		{
			// Example: a verifyMode of 357 masks to 101, which maps to Fingerprint.
			switch (verifyMode & 0xFF)
			{
				case 1:
				case 51:
				case 101:
				case 151:
					traffic.AuthenticationType = AuthenticationType.Fingerprint;
					break;
				case 2:
				case 52:
				case 102:
				case 152:
					traffic.AuthenticationType = AuthenticationType.Password;
					break;
				case 3:
				case 53:
				case 103:
				case 153:
					traffic.AuthenticationType = AuthenticationType.Card;
					break;
				case 4:
					// Each kind clears one bit, so & merges them: Fingerprint (0xFB) & Card (0xFD)
					// is 0xF9, a value with no named member.
					traffic.AuthenticationType = AuthenticationType.Fingerprint & AuthenticationType.Card;
					break;
				case 5:
					traffic.AuthenticationType = AuthenticationType.Fingerprint & AuthenticationType.Password;
					break;
				case 6:
					traffic.AuthenticationType = AuthenticationType.Card & AuthenticationType.Password;
					break;
				case 7:
					traffic.AuthenticationType = AuthenticationType.Fingerprint & AuthenticationType.Card & AuthenticationType.Password;
					break;
				case 30:
					traffic.AuthenticationType = AuthenticationType.Face;
					break;
				case 31:
					traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Card;
					break;
				case 32:
					traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Password;
					break;
				case 33:
					traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Card & AuthenticationType.Password;
					break;
				case 34:
					traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Fingerprint;
					break;
				default:
					traffic.AuthenticationType = AuthenticationType.Unknown;
					break;
			}
		}

		/// <summary>
		/// Reads the control's last error code and formats it with FormErrorStr. It returns text
		/// for log messages, never an ActionResult.
		/// </summary>
		private String GetLastError()
		{
			Int32 nErrorCode = 0;
			prvTalrilia.GetLastError(ref nErrorCode);
			return FormErrorStr(nErrorCode);
		}
		#endregion Methods
	}

	#region EventArgs

	/// <summary>
	/// Payload of OnConnectionStateChanged: the device ID and whether the last ping succeeded.
	/// </summary>
	public class OnConnectionStateChangedEventArgs : EventArgs
	{
		public OnConnectionStateChangedEventArgs(UInt32 deviceID, Boolean status)
		{
			DeviceID = deviceID;
			Status = status;
		}

		public UInt32 DeviceID { get; private set; }
		public Boolean Status { get; private set; }
	}

	/// <summary>
	/// Base payload for completion events: the ActionResult, the device ID, and the state object
	/// passed to the Async call, returned as given.
	/// </summary>
	public class OnDefualtEventArgs : EventArgs
	{
		public OnDefualtEventArgs(ActionResult result, UInt32 deviceID, Object state)
		{
			Result = result;
			DeviceID = deviceID;
			UserState = state;
		}

		public ActionResult Result { get; private set; }
		public UInt32 DeviceID { get; private set; }
		public Object UserState { get; private set; }
	}

	/// <summary>
	/// Adds the device time, which is null when it was not read.
	/// </summary>
	public class OnGetDateTimeEventArgs : OnDefualtEventArgs
	{
		public OnGetDateTimeEventArgs(ActionResult result, UInt32 deviceID, Nullable<DateTime> dateTime, Object state)
			: base(result, deviceID, state)
		{
			DateTime = dateTime;
		}

		public Nullable<DateTime> DateTime { get; private set; }
	}

	/// <summary>
	/// Used by both traffic events. Traffics is the list built on the device thread, handed over
	/// after the operation ends.
	/// </summary>
	public class OnGetNewTrafficEventArgs : OnDefualtEventArgs
	{
		public OnGetNewTrafficEventArgs(ActionResult result, UInt32 deviceID, List<Traffic> traffic, Object state)
			: base(result, deviceID, state)
		{
			Traffics = traffic;
		}

		public List<Traffic> Traffics { get; private set; }
	}
	#endregion EventArgs
}
