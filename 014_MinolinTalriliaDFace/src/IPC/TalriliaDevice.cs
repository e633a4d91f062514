/*
 * Wraps one device reached through TalriliaSDK calls. A timer that re-arms itself pings the
 * device's address, or simply reports it as up when pinging is off, and caches the outcome. Each
 * public method ending in Async queues a fixed sequence onto a dispatcher that every instance
 * shares: connect, disable, one SDK call, enable, disconnect. The sequence runs only when the
 * cached state is true, and the completion is posted through the dispatcher given to the
 * constructor. The SDK handle is kept in a field that Connect sets and that Disconnect or
 * CloseAfterException set back to zero.
 */
using Solmevel;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Threading;
using Minolin.Talrilia.DFace.Service;

namespace Minolin.Talrilia.DFace.IPC
{
    /// <summary>
    /// One instance per DeviceEntity. Every device operation goes through the shared static
    /// dispatcher, and every completion event is raised through the instance dispatcher.
    /// </summary>
    public class TalriliaDevice
    {
        public event EventHandler<OnConnectionStateChangedEventArgs> OnConnectionStateChanged;
        public event EventHandler<OnGetDateTimeEventArgs> OnGetDateTimeCompleted;
        public event EventHandler<OnGetNewTrafficEventArgs> OnGetNewTrafficsCompleted;
        public event EventHandler<OnGetNewTrafficEventArgs> OnGetTrafficsCompleted;
        public event EventHandler<OnDefualtEventArgs> OnSetDateTimeToCurrentCompleted;
        public event EventHandler<OnDefualtEventArgs> OnClearLogsCompleted;

        /// <summary>
        /// Created once in the static constructor and shared by every instance. Pings and device
        /// sequences for all devices are queued onto it with BeginInvoke.
        /// </summary>
        private static readonly Solmevel.Threading.Dispatcher DispatcherPrivate;

        /// <summary>
        /// Receives the completion events so that subscribers handle them on this dispatcher's
        /// thread, not on the shared worker dispatcher.
        /// </summary>
        private readonly Dispatcher prvDispatcher;
        private readonly DeviceEntity prvDeviceEntity;
        /// <summary>
        /// Stays null until DisableDevice reads it successfully, and is then reused for every later
        /// Traffic. Traffics built before a successful read carry a null serial.
        /// </summary>
        private string prvSerialNumber;
        private readonly Ping prvPing;
        /// <summary>
        /// Delay in milliseconds between the end of one connection check and the next timer firing.
        /// </summary>
        private readonly int prvInterval = 2000;
        /// <summary>
        /// Null means no check has finished yet or the last ping threw. False means the ping
        /// failed, and true means reachable. Device operations run only on true.
        /// </summary>
        private bool? prvConnectionState;
        private readonly Timer prvTimer;
        /// <summary>
        /// Volatile because StopTimer may set it from another thread while the queued ping work
        /// reads it.
        /// </summary>
        private volatile bool prvIsStopTimer = false;
        /// <summary>
        /// Device handle returned by Connect. Zero means not connected, which CloseAfterException
        /// relies on to skip cleanup.
        /// </summary>
        private int prvHandelInternal;

        /// <summary>
        /// Creates the shared dispatcher with an STA apartment before any instance uses it.
        /// </summary>
        static TalriliaDevice()
        {
            DispatcherPrivate = Solmevel.Threading.Dispatcher.Create(ApartmentState.STA, ThreadPriority.Normal);
        }

        /// <summary>
        /// Stores both dependencies, checks that the shared dispatcher accepts work, and starts the
        /// connection-check timer.
        /// </summary>
        public TalriliaDevice(Dispatcher dispatcher, DeviceEntity deviceEntity)
        {
            prvDispatcher = dispatcher;
            prvDeviceEntity = deviceEntity;

            // The empty action only tests that Invoke on the shared dispatcher returns a usable
            // code. It does no work itself.
            Action action = () =>
            {
            };
            var excCode = DispatcherPrivate.Invoke(action);
            // A result of uint.MaxValue gets exactly one retry after 100 ms. Any nonzero code that
            // remains is only logged, and construction continues.
            if (excCode == uint.MaxValue)
            {
                Thread.Sleep(100);
                excCode = DispatcherPrivate.Invoke(action);
            }
            if (excCode != 0)
            {
                Program.Logger.AddLog($"Initialize OCX Invokation Exception Code:{excCode}", LoggingLevel.Critical);
            }

            // A due time of 0 with an infinite period fires the callback once at once. Each
            // callback then re-arms the timer itself, so checks never overlap.
            prvTimer = new Timer(TimerCallback, null, 0, Timeout.Infinite);
            prvPing = new Ping();
        }

        /// <summary>
        /// Runs on a timer thread but moves all work to the shared dispatcher, so
        /// prvConnectionState is written on the same queue that the device operations read it from.
        /// </summary>
        private void TimerCallback(object state)
        {
            if (prvDeviceEntity.PingDevice)
            {
                // Ping.Send blocks, so it runs inside the queued action. While it runs, other work
                // queued on the shared dispatcher waits behind it.
                DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
                {
                    PingReply pingReply = null;
                    try
                    {
                        pingReply = prvPing.Send(prvDeviceEntity.IpAddress.ToString());
                    }
                    catch (Exception ex)
                    {
                        Program.Logger.AddLog("Ping Error.", ex, LoggingLevel.Critical);
                    }
                    // A thrown ping leaves pingReply null, so the state becomes null instead of
                    // false. Subscribers can then tell an error apart from an unreachable device.
                    prvConnectionState = pingReply != null ? pingReply.Status == IPStatus.Success : (bool?)null;
                    Thread.MemoryBarrier();
                    // Raised on the shared dispatcher's thread, not on prvDispatcher, unlike the
                    // completion events. It fires on every check, even when the state has not
                    // changed.
                    OnConnectionStateChanged?.Invoke(
                            this,
                            new OnConnectionStateChangedEventArgs(prvDeviceEntity.ID, prvConnectionState)
                        );
                    // The next check is scheduled only after this one finishes. Once StopTimer has
                    // run, the check in progress still reports, and then the timer stays idle.
                    if (!prvIsStopTimer)
                    {
                        prvTimer.Change(prvInterval, Timeout.Infinite);
                    }
                }), state);
            }
            else
            {
                DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
                {
                    // With pinging disabled the device is always treated as connected, so
                    // operations will try Connect every time.
                    prvConnectionState = true;
                    OnConnectionStateChanged?.Invoke(
                            this,
                            new OnConnectionStateChangedEventArgs(prvDeviceEntity.ID, prvConnectionState)
                        );
                    if (!prvIsStopTimer)
                    {
                        prvTimer.Change(prvInterval, Timeout.Infinite);
                    }
                }), state);

            }
        }

        /// <summary>
        /// Empties the device's general log. The result stays DeviceConnectionError when the cached
        /// state is not true, becomes InternalError when any SDK step or an exception fails, and
        /// otherwise is Success.
        /// </summary>
        public void ClearLogsAsync(object state)
        {
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                ActionResult result = ActionResult.DeviceConnectionError;
                // Forces a fresh read of prvConnectionState, which the timer's queued work writes.
                Thread.MemoryBarrier();
                if (prvConnectionState == true)
                {
                    try
                    {
                        result = Connect();
                        if (result == ActionResult.Success)
                        {
                            result = DisableDevice();
                            if (result == ActionResult.Success)
                            {
                                // Runs only after Connect and DisableDevice have both succeeded.
                                // An SDK return other than 1 counts as failure.
                                if (TalriliaSDK.EmptyGeneralLogData(prvHandelInternal) != 1)
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog($"EmptyGeneralLogData Error({GetLastError()}).", LoggingLevel.Critical);
                                }

                                // Runs whether the clear succeeded or not, so a device that was
                                // disabled earlier is not left disabled.
                                EnableDevice();
                            }
                        }
                        // Here Disconnect runs even when Connect failed, and then it only sets the
                        // handle back to zero after the SDK call.
                        Disconnect();
                    }
                    catch (Exception ex)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("ClearLogs Exception", ex, LoggingLevel.Critical);
                        // Tries to enable and disconnect the device so that the handle is not left
                        // open after the exception.
                        CloseAfterException();
                    }
                }

                // Posts nothing when no one is subscribed. The second null check inside covers
                // subscribers who unsubscribe before the posted action runs.
                if (OnClearLogsCompleted != null)
                {
                    prvDispatcher.BeginInvoke(new Action(() =>
                    {
                        // The captured state object n comes back to the caller as UserState, so
                        // callers can match completions to requests.
                        OnClearLogsCompleted?.Invoke(this, new OnDefualtEventArgs(result, prvDeviceEntity.ID, n));
                    }));
                }
            }), state);
        }

        /// <summary>
        /// Reads the device clock. The time is non-null only when the whole sequence, including
        /// GetDeviceTime, returned success.
        /// </summary>
        public void GetDateTimeAsync(object state)
        {
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                DateTime? dateTime = null;
                ActionResult result = ActionResult.DeviceConnectionError;
                Thread.MemoryBarrier();
                if (prvConnectionState == true)
                {
                    try
                    {
                        result = Connect();
                        if (result == ActionResult.Success)
                        {
                            DateTime deviceDateTime = new DateTime();
                            result = DisableDevice();
                            if (result == ActionResult.Success)
                            {
                                // The SDK fills deviceDateTime through the ref argument. The
                                // default DateTime is only a placeholder until then.
                                if (TalriliaSDK.GetDeviceTime(prvHandelInternal, ref deviceDateTime) == 1)
                                {
                                    dateTime = deviceDateTime;
                                }
                                else
                                {
                                    Program.Logger.AddLog($"GetDeviceTime Error({GetLastError()}).", LoggingLevel.Critical);
                                    result = ActionResult.InternalError;
                                }
                                EnableDevice();
                            }
                            // Unlike ClearLogsAsync, Disconnect here sits inside the
                            // Connect-success branch, so a failed Connect skips it.
                            Disconnect();
                        }
                    }
                    catch (Exception ex)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("GetDateTime Exception", ex, LoggingLevel.Critical);
                        CloseAfterException();
                    }
                }

                if (OnGetDateTimeCompleted != null)
                {
                    prvDispatcher.BeginInvoke(new Action(() =>
                    {
                        OnGetDateTimeCompleted?.Invoke(this, new OnGetDateTimeEventArgs(result, prvDeviceEntity.ID, dateTime, n));
                    }));
                }
            }), state);
        }

        /// <summary>
        /// Reads log records into Traffic objects with no date filter. It sets the load mode to 1
        /// where GetTrafficsAsync uses 0, and otherwise follows the same sequence.
        /// </summary>
        public void GetNewTrafficsAsync(object state)
        {
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                ActionResult result = ActionResult.DeviceConnectionError;
                // Created before the connection check, so subscribers always get a list. It is
                // empty on any failure and may hold a partial set if an exception stops the read
                // loop.
                List<Traffic> traffics = new List<Traffic>();
                Thread.MemoryBarrier();
                if (prvConnectionState == true)
                {
                    try
                    {
                        result = Connect();
                        if (result == ActionResult.Success)
                        {
                            result = DisableDevice();
                            if (result == ActionResult.Success)
                            {
                                if (TalriliaSDK.LoadGeneralLogData(prvHandelInternal, 1) == 1)
                                {
                                    int personalNo = 0, verifyMode = 0, inOutMode = 0;
                                    DateTime generalDateTime = new DateTime();
                                    // Each call that returns 1 fills the ref variables with the
                                    // next record, and any other return ends the loop. The loop
                                    // never reads inOutMode.
                                    while (TalriliaSDK.GetGeneralLogData(prvHandelInternal, ref personalNo, ref verifyMode, ref inOutMode, ref generalDateTime) == 1)
                                    {
                                        Traffic traffic = new Traffic()
                                        {
                                            DeviceSerial = prvSerialNumber,
                                            DateTime = generalDateTime,
                                            DeviceID = prvDeviceEntity.ID,
                                            PersonelCode = personalNo,
                                            ReceiveDateTime = DateTime.Now
                                        };
                                        // The type code is always 0 here, so every record gets
                                        // TrafficType.Normal.
                                        InitializeTraffic(traffic, verifyMode, 0);
                                        traffics.Add(traffic);
                                    }
                                }
                                else
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog($"ReadGeneralLogData Error({GetLastError()}).", LoggingLevel.Critical);
                                }
                                EnableDevice();
                            }
                            Disconnect();
                        }
                    }
                    catch (Exception ex)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("GetNewTraffics Exception", ex, LoggingLevel.Critical);
                        CloseAfterException();
                    }
                }

                if (OnGetNewTrafficsCompleted != null)
                {
                    prvDispatcher.BeginInvoke(new Action(() =>
                    {
                        OnGetNewTrafficsCompleted?.Invoke(this, new OnGetNewTrafficEventArgs(result, prvDeviceEntity.ID, traffics, n));
                    }));
                }
            }), state);
        }

        /// <summary>
        /// Reads all log records, with load mode 0, and keeps those from start (inclusive) up to
        /// the adjusted end (exclusive). A null bound leaves that side open.
        /// </summary>
        public void GetTrafficsAsync(DateTime? start, DateTime? end, object state)
        {
            if (end != null)
            {
                // Moving end forward one day makes the end date inclusive. An end at midnight of
                // day D becomes midnight of D+1, so a record at 23:59 on D passes the less-than
                // test below. If end has a time part, the whole 24 hours are still added.
                end = end.Value.AddDays(1);
            }
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                Program.Logger.AddLog("GetTraffics", LoggingLevel.Critical);
                ActionResult result = ActionResult.DeviceConnectionError;
                List<Traffic> traffics = new List<Traffic>();
                Thread.MemoryBarrier();
                if (prvConnectionState == true)
                {
                    try
                    {
                        result = Connect();
                        Program.Logger.AddLog("GetTraffics Network Connected", LoggingLevel.Critical);
                        if (result == ActionResult.Success)
                        {
                            result = DisableDevice();
                            if (result == ActionResult.Success)
                            {
                                if (TalriliaSDK.LoadGeneralLogData(prvHandelInternal, 0) == 1)
                                {
                                    int personalNo = 0, verifyMode = 0, inOutMode = 0;
                                    DateTime generalDateTime = new DateTime();
                                    Program.Logger.AddLog("GetTraffics Network ReadAllGLogData", LoggingLevel.Critical);
                                    while (TalriliaSDK.GetGeneralLogData(prvHandelInternal, ref personalNo, ref verifyMode, ref inOutMode, ref generalDateTime) == 1)
                                    {
                                        // Example: with start at midnight of D and a null end, a
                                        // record at 08:00 on D is kept, and one at 23:00 on D-1 is
                                        // skipped. The filter is applied on the client side after
                                        // each record is read.
                                        if ((start == null || generalDateTime >= start.Value) && (end == null || generalDateTime < end.Value))
                                        {
                                            Traffic traffic = new Traffic()
                                            {
                                                DeviceSerial = prvSerialNumber,
                                                DateTime = generalDateTime,
                                                DeviceID = prvDeviceEntity.ID,
                                                PersonelCode = personalNo,
                                                ReceiveDateTime = DateTime.Now
                                            };
                                            InitializeTraffic(traffic, verifyMode, 0);
                                            traffics.Add(traffic);
                                        }
                                    }
                                }
                                else
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog($"ReadAllGLogData Error({GetLastError()}).", LoggingLevel.Critical);
                                }
                                EnableDevice();
                                Program.Logger.AddLog("GetTraffics Network EnableDevice", LoggingLevel.Critical);
                            }
                            Disconnect();
                        }
                    }
                    catch (Exception ex)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("GetTraffics Exception", ex, LoggingLevel.Critical);
                        CloseAfterException();
                    }
                }

                if (OnGetTrafficsCompleted != null)
                {
                    prvDispatcher.BeginInvoke(new Action(() =>
                    {
                        OnGetTrafficsCompleted?.Invoke(this, new OnGetNewTrafficEventArgs(result, prvDeviceEntity.ID, traffics, n));
                    }));
                }
            }), state);
        }

        /// <summary>
        /// Sets the device clock to the local DateTime.Now, taken on the shared dispatcher thread
        /// when the queued action runs, not when the method is called.
        /// </summary>
        public void SetDateTimeToCurrentAsync(object state)
        {
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                ActionResult result = ActionResult.DeviceConnectionError;
                Thread.MemoryBarrier();
                if (prvConnectionState == true)
                {
                    try
                    {
                        result = Connect();
                        if (result == ActionResult.Success)
                        {
                            result = DisableDevice();
                            if (result == ActionResult.Success)
                            {
                                if (TalriliaSDK.SetDeviceTime(prvHandelInternal, DateTime.Now) != 1)
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog($"SetDateTimeToCurrent Error({GetLastError()}).", LoggingLevel.Critical);
                                }
                                EnableDevice();
                            }
                            Disconnect();
                        }
                    }
                    catch (Exception ex)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("SetDateTimeToCurrent Exception", ex, LoggingLevel.Critical);
                        CloseAfterException();
                    }
                }

                if (OnSetDateTimeToCurrentCompleted != null)
                {
                    prvDispatcher.BeginInvoke(new Action(() =>
                    {
                        OnSetDateTimeToCurrentCompleted?.Invoke(this, new OnDefualtEventArgs(result, prvDeviceEntity.ID, n));
                    }));
                }
            }), state);
        }

        /// <summary>
        /// Only sets the flag. A timer firing already queued still runs once and then does not
        /// re-arm. The timer and the Ping are not disposed here.
        /// </summary>
        public void StopTimer()
        {
            prvIsStopTimer = true;
        }

        /// <summary>
        /// Passes the current handle field and the entity's IP and port to the SDK. A handle of 0
        /// or less logs the SDK error and returns InternalError, leaving the field unchanged.
        /// </summary>
        private ActionResult Connect()
        {
            ActionResult result = ActionResult.Success;

            string ipAdds = prvDeviceEntity.IpAddress.ToString();
            // The literal numeric arguments are passed as they stand. Their meaning is defined by
            // the SDK.
            int HandleIn = TalriliaSDK.Connect(prvHandelInternal, ipAdds, prvDeviceEntity.Port, 5000, 0, 0, 1262);
            if (HandleIn <= 0)
            {
                Program.Logger.AddLog($"SetIPAddress Error({GetLastError()})", LoggingLevel.Critical);
                return ActionResult.InternalError;
            }
            prvHandelInternal = HandleIn;
            return result;
        }

        /// <summary>
        /// Cleanup after an exception. It does nothing when no handle is held, and it wraps enable
        /// and disconnect in separate try blocks so that a failure in one still lets the other run.
        /// It always ends with the handle at zero.
        /// </summary>
        private void CloseAfterException()
        {
            if (prvHandelInternal == 0)
            {
                return;
            }
            try
            {
                EnableDevice();
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("EnableDevice Exception", ex, LoggingLevel.Critical);
            }
            try
            {
                Disconnect();
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("Disconnect Exception", ex, LoggingLevel.Critical);
            }
            prvHandelInternal = 0;
        }

        /// <summary>
        /// Sets the handle back to zero after the SDK call, so a later CloseAfterException sees
        /// that nothing is open.
        /// </summary>
        private void Disconnect()
        {
            TalriliaSDK.Disconnect(prvHandelInternal);
            prvHandelInternal = 0;
            Program.Logger.AddLog("Disconnected", LoggingLevel.Critical);
        }

        /// <summary>
        /// Calls the SDK EnableDevice with 0, which the operations here treat as the disable step
        /// before log or clock access. On success it reads the serial number the first time only.
        /// </summary>
        private ActionResult DisableDevice()
        {
            ActionResult result = ActionResult.Success;
            if (TalriliaSDK.EnableDevice(prvHandelInternal, 0) != 1)
            {
                result = ActionResult.InternalError;
                Program.Logger.AddLog($"EnableDevice Error({GetLastError()}).", LoggingLevel.Critical);
            }
            else
            {
                if (prvSerialNumber == null)
                {
                    //Read SerialNumber
                    string SerialNumber = new string(' ', 256);
                    long Ret = TalriliaSDK.GetProductData(prvHandelInternal, 1, ref SerialNumber);
                    if (Ret == 1)
                    {
                        prvSerialNumber = SerialNumber.Trim();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Calls the SDK EnableDevice with 1. Callers run it after every successful disable,
        /// whatever the outcome of the step in between.
        /// </summary>
        private ActionResult EnableDevice()
        {
            ActionResult result = ActionResult.Success;
            if (TalriliaSDK.EnableDevice(prvHandelInternal, 1) != 1)
            {
                result = ActionResult.InternalError;
                Program.Logger.AddLog($"EnableDevice Error({GetLastError()}).", LoggingLevel.Critical);
            }

            return result;
        }

        /// <summary>
        /// Reads the SDK error for the current handle and turns it into a name through
        /// FormErrorStr. After Disconnect the handle passed is 0.
        /// </summary>
        private string GetLastError()
        {
            int errorCode = 0;
            errorCode = TalriliaSDK.GetLastError(prvHandelInternal);

            return FormErrorStr(errorCode);
        }

        /// <summary>
        /// Maps codes 0 to 8 to fixed names. Any other value, negative ones included, returns the
        /// fallback text.
        /// </summary>
        internal static string FormErrorStr(int nErrorCode)
        {
            switch (nErrorCode)
            {
                case 0:
                    return "SUCCESS";
                case 1:
                    return "ERR_COMPORT_ERROR";
                case 2:
                    return "ERR_WRITE_FAIL";
                case 3:
                    return "ERR_READ_FAIL";
                case 4:
                    return "ERR_INVALID_PARAM";
                case 5:
                    return "ERR_NON_CARRYOUT";
                case 6:
                    return "ERR_LOG_END";
                case 7:
                    return "ERR_MEMORY";
                case 8:
                    return "ERR_MULTIUSER";
            }
            return "Not My Fault";
        }
        /// <summary>
        /// Stores ev as TrafficTypeCode and derives TrafficType from it. For example, 3 and 6 both
        /// give Vacation, 4 and 5 give Mission, and 7 or any negative value gives Custom.
        /// </summary>
        internal static void InitializeTraffic(Traffic traffic, int verifyMode, int ev)
        {
            traffic.TrafficTypeCode = ev;
            switch (traffic.TrafficTypeCode)
            {
                case 0:
                    {
                        traffic.TrafficType = TrafficType.Normal;
                        break;
                    }
                case 1:
                    {
                        traffic.TrafficType = TrafficType.Enter;
                        break;
                    }
                case 2:
                    {
                        traffic.TrafficType = TrafficType.Exit;
                        break;
                    }
                case 3:
                case 6:
                    {
                        traffic.TrafficType = TrafficType.Vacation;
                        break;
                    }
                case 4:
                case 5:
                    {
                        traffic.TrafficType = TrafficType.Mission;
                        break;
                    }
                default:
                    {
                        traffic.TrafficType = TrafficType.Custom;
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Sent by the connection check after every ping or forced status. Status follows the same
    /// null, false and true meanings as the cached state.
    /// </summary>
    public class OnConnectionStateChangedEventArgs : EventArgs
    {
        public OnConnectionStateChangedEventArgs(uint deviceID, bool? status)
        {
            DeviceID = deviceID;
            Status = status;
        }

        public uint DeviceID { get; private set; }
        public bool? Status { get; private set; }
    }

    /// <summary>
    /// Base completion payload: the operation result, the device it concerns, and the state object
    /// the caller passed to the Async method.
    /// </summary>
    public class OnDefualtEventArgs : EventArgs
    {
        public OnDefualtEventArgs(ActionResult result, uint deviceID, object state)
        {
            Result = result;
            DeviceID = deviceID;
            UserState = state;
        }

        public ActionResult Result { get; private set; }
        public uint DeviceID { get; private set; }
        public object UserState { get; private set; }
    }

    /// <summary>
    /// DateTime is null unless the read succeeded.
    /// </summary>
    public class OnGetDateTimeEventArgs : OnDefualtEventArgs
    {
        public OnGetDateTimeEventArgs(ActionResult result, uint deviceID, DateTime? dateTime, object state) : base(result, deviceID, state)
        {
            DateTime = dateTime;
        }

        public DateTime? DateTime { get; private set; }
    }

    /// <summary>
    /// Used by both traffic reads. The list is the same instance built on the worker side and is
    /// handed over without copying.
    /// </summary>
    public class OnGetNewTrafficEventArgs : OnDefualtEventArgs
    {
        public OnGetNewTrafficEventArgs(ActionResult result, uint deviceID, List<Traffic> traffic, object state) : base(result, deviceID, state)
        {
            Traffics = traffic;
        }

        public List<Traffic> Traffics { get; private set; }
    }
}
