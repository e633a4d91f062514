/*
 * Drives one networked terminal: a one-shot timer pings the device every two seconds and reports
 * reachability, and asynchronous methods fetch log records, read or set the device clock and clear
 * its logs. Each async call is queued on the shared static dispatcher and follows one sequence:
 * connect over TCP/IP, disable the device, do the native work, enable it, disconnect. Results
 * return through events marshalled to the dispatcher given to the constructor, carrying the
 * caller's state object. The last ping result gates every operation: while it is false, no native
 * call is made and the event reports DeviceConnectionError.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using Solmevel;
using Solmevel.Threading;

namespace Minolin.Talrilia.Face.IPC
{
    public class Talrilia
    {
        /// <summary>
        /// One static STA queue is shared by every Talrilia instance, so pings and device sessions for
        /// all terminals run one at a time, never overlapping on the native library.
        /// </summary>
        static readonly Dispatcher DispatcherPrivate = Dispatcher.Create(ApartmentState.STA, ThreadPriority.Normal);

        #region Variables

        /// <summary>
        /// The caller's UI dispatcher; every completion event except OnConnectionStateChanged is
        /// raised through it.
        /// </summary>
        System.Windows.Threading.Dispatcher prvDispatcher;
        DeviceEntity prvDeviceEntity;
        /// <summary>
        /// Cached by DisableDevice on its first success and copied into every Traffic built
        /// afterwards.
        /// </summary>
        string prvSerialNumber;
        Ping prvPing;
        /// <summary>
        /// Result of the latest ping; false until the first ping completes, so an operation queued
        /// before then reports DeviceConnectionError without touching the device.
        /// </summary>
        bool prvConnectionState;
        /// <summary>
        /// One-shot timer: its period is Timeout.Infinite, so each ping re-arms it for another
        /// prvInterval milliseconds instead of firing on a fixed schedule, and pings cannot pile up
        /// behind slow device sessions.
        /// </summary>
        Timer prvTimer;
        int prvInterval = 2000;
        /// <summary>
        /// Set by StopTimer and checked only after a ping, so a ping already queued still runs and
        /// raises its event.
        /// </summary>
        bool prvIsStopTimer = false;

        #endregion

        #region Events

        public event EventHandler<OnConnectionStateChangedEventArgs> OnConnectionStateChanged;
        public event EventHandler<OnGetDateTimeEventArgs> OnGetDateTimeCompleted;
        public event EventHandler<OnGetNewTrafficEventArgs> OnGetNewTrafficsCompleted;
        public event EventHandler<OnGetNewTrafficEventArgs> OnGetTrafficsCompleted;
        public event EventHandler<OnDefualtEventArgs> OnSetDateTimeToCurrentCompleted;
        public event EventHandler<OnDefualtEventArgs> OnClearLogsCompleted;

        #endregion

        #region Constructor(s)

        public Talrilia(System.Windows.Threading.Dispatcher dispatcher, DeviceEntity deviceEntity)
        {
            this.prvDispatcher = dispatcher;
            this.prvDeviceEntity = deviceEntity;

            // The first ping is scheduled 2000 ms after construction.
            prvTimer = new Timer(TimerCallback, null, prvInterval, Timeout.Infinite);
            prvPing = new Ping();
        }

        #endregion Constructor(s)

        #region Private Functions

        /// <summary>
        /// Runs on a timer thread and only queues the ping onto the shared dispatcher, so a ping
        /// waits behind any device session in progress. If no handler is attached when it fires, it
        /// returns without re-arming the timer and polling ends for this instance.
        /// </summary>
        void TimerCallback(object state)
        {
            if (OnConnectionStateChanged == null)
                return;

            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                try
                {
                    // Ping.Send blocks the dispatcher thread until a reply or timeout; any status
                    // other than Success counts as unreachable.
                    PingReply result = prvPing.Send(prvDeviceEntity.IpAddress.ToString());
                    prvConnectionState = (result.Status == IPStatus.Success);
                }
                catch (PingException ex)
                {
                    prvConnectionState = false;
                    Program.Logger.AddLog("Ping Exception", ex, LoggingLevel.Trace);
                }
                // Raised directly on the shared dispatcher thread, not on prvDispatcher, so
                // handlers that touch UI must marshal the call themselves.
                OnConnectionStateChanged(this, new OnConnectionStateChangedEventArgs(prvDeviceEntity.ID, prvConnectionState));
                // Re-arming after the event means the next ping starts 2000 ms after this one
                // finished.
                if (!prvIsStopTimer)
                {
                    prvTimer.Change(prvInterval, Timeout.Infinite);
                }
            }), state);
        }

        /// <summary>
        /// Maps native error codes 0 to 8 to fixed names for log messages; any other code,
        /// negatives included, falls through to the fallback string.
        /// </summary>
        string FormErrorStr(int nErrorCode)
        {
            switch (nErrorCode)
            {
                case 0:
                    {
                        return "SUCCESS";
                    }
                case 1:
                    {
                        return "ERR_COMPORT_ERROR";
                    }
                case 2:
                    {
                        return "ERR_WRITE_FAIL";
                    }
                case 3:
                    {
                        return "ERR_READ_FAIL";
                    }
                case 4:
                    {
                        return "ERR_INVALID_PARAM";
                    }
                case 5:
                    {
                        return "ERR_NON_CARRYOUT";
                    }
                case 6:
                    {
                        return "ERR_LOG_END";
                    }
                case 7:
                    {
                        return "ERR_MEMORY";
                    }
                case 8:
                    {
                        return "ERR_MULTIUSER";
                    }

            }
            return "Not My Fault";
        }

        /// <summary>
        /// Empties the device's general log in one session. Disconnect sits inside the try, so it
        /// runs on every path that does not throw, including a failed Connect; an exception is only
        /// logged.
        /// </summary>
        public void ClearLogsAsync(object state)
        {
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                ActionResult result = ActionResult.DeviceConnectionError;

                if (prvConnectionState)
                {
                    try
                    {
                        result = Connect();

                        if (result == ActionResult.Success)
                        {
                            result = DisableDevice();

                            if (result == ActionResult.Success)
                            {
                                // Reached only after DisableDevice succeeded; a failure sets
                                // InternalError, but EnableDevice still runs so the terminal is
                                // released.
                                if (!Api.EmptyGeneralLogData((int)prvDeviceEntity.ID))
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog(String.Format("EmptyGeneralLogData Error({0}).", GetLastError()), LoggingLevel.Trace);
                                }
                                EnableDevice();
                            }
                        }
                        Disconnect();
                    }
                    catch (Exception e)
                    {
                        Program.Logger.AddLog("ClearLogs Exception", e, LoggingLevel.Trace);
                    }
                }

                // The handler check happens on the worker thread; the handler runs later on
                // prvDispatcher, with the state object passed back as UserState.
                if (OnClearLogsCompleted != null)
                {
                    prvDispatcher.BeginInvoke(new Action(() =>
                        OnClearLogsCompleted(this, new OnDefualtEventArgs(result, prvDeviceEntity.ID, n))), null);
                }
            }), state);
        }

        /// <summary>
        /// Reads the device clock; the event carries a null DateTime unless GetDeviceTime
        /// succeeded. Disconnect follows the try here, so it also runs after an exception, and an
        /// exception sets InternalError.
        /// </summary>
        public void GetDateTimeAsync(object state)
        {
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                ActionResult result = ActionResult.DeviceConnectionError;
                DateTime? dateTime = null;

                if (prvConnectionState)
                {
                    try
                    {
                        result = Connect();

                        if (result == ActionResult.Success)
                        {
                            Int32 year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0, dayOfWeek = 0;

                            result = DisableDevice();

                            if (result == ActionResult.Success)
                            {
                                if (Api.GetDeviceTime((int)prvDeviceEntity.ID, out year, out month, out day, out hour, out minute, out second, out dayOfWeek))
                                {
                                    // The DateTime is built with seconds set to 0, so a device
                                    // time of 10:42:37 is reported as 10:42:00; out-of-range
                                    // fields make the constructor throw, and the catch turns that
                                    // into InternalError.
                                    dateTime = new DateTime(year, month, day, hour, minute, 0);
                                }
                                else
                                {
                                    Program.Logger.AddLog(String.Format("GetDeviceTime Error({0}).", GetLastError()), LoggingLevel.Trace);
                                    result = ActionResult.InternalError;
                                }

                                EnableDevice();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("GetDateTime Exception", e, LoggingLevel.Trace);
                    }

                    Disconnect();
                }

                if (OnGetDateTimeCompleted != null)
                {
                    prvDispatcher.BeginInvoke(new Action(
                        () => OnGetDateTimeCompleted(this, new OnGetDateTimeEventArgs(result, prvDeviceEntity.ID, dateTime, n))),
                        null);
                }
            }), state);
        }

        /// <summary>
        /// Reads log records through ReadGeneralLogData and returns them as Traffic objects in one
        /// list. On an exception the result becomes InternalError, EnableDevice is called again to
        /// release the terminal, and records already added stay in the list handed to the event.
        /// </summary>
        public void GetNewTrafficsAsync(object state)
        {
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                ActionResult result = ActionResult.DeviceConnectionError;
                List<Traffic> traffics = new List<Traffic>();

                if (prvConnectionState)
                {
                    try
                    {
                        result = Connect();

                        if (result == ActionResult.Success)
                        {
                            result = DisableDevice();

                            if (result == ActionResult.Success)
                            {
                                if (Api.ReadGeneralLogData((int)prvDeviceEntity.ID, true))
                                {
                                    Int32 eMachineNumber, personelCode, vMachineNumber, verifyMode, year, month, day, hour, minute, second;
                                    // Each call yields one record and false ends the loop; an
                                    // empty log leaves traffics empty while the result stays
                                    // Success.
                                    while (Api.GetGeneralLogData((int)prvDeviceEntity.ID, out eMachineNumber, out personelCode,
                                        out vMachineNumber, out verifyMode, out year, out month, out day, out hour, out minute, out second))
                                    {
                                        // ReceiveDateTime is the PC's local time at reading, while
                                        // DateTime comes from the device's log fields; an invalid
                                        // date from the device throws into the catch.
                                        Traffic traffic = new Traffic()
                                        {
                                            DeviceSerial = prvSerialNumber,
                                            DateTime = new DateTime(year, month, day, hour, minute, second),
                                            DeviceID = prvDeviceEntity.ID,
                                            PersonelCode = personelCode,
                                            ReceiveDateTime = DateTime.Now
                                        };

                                        // AuthenticationType is set after the initializer because
                                        // it needs the verify-mode switch.
                                        InitializeTraffic(traffic, verifyMode);
                                        traffics.Add(traffic);
                                    }
                                }
                                else
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog(String.Format("ReadGeneralLogData Error({0}).", GetLastError()), LoggingLevel.Trace);
                                }

                                EnableDevice();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("GetNewTraffics Exception", e, LoggingLevel.Trace);
                        EnableDevice();
                    }

                    Disconnect();
                }

                if (OnGetNewTrafficsCompleted != null)
                {
                    prvDispatcher.BeginInvoke(new Action(() =>
                        OnGetNewTrafficsCompleted(this, new OnGetNewTrafficEventArgs(result, prvDeviceEntity.ID, traffics, n))), null);
                }
            }), state);
        }

        /// <summary>
        /// Follows the same session and record building as GetNewTrafficsAsync, but loads records
        /// with ReadAllGLogData, iterates GetAllGLogData, and logs a trace line at each stage;
        /// completion goes through OnGetTrafficsCompleted with the same args type.
        /// </summary>
        public void GetTrafficsAsync(DateTime? start, DateTime? end, object state)
        {
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                Program.Logger.AddLog("GetTraffics", LoggingLevel.Trace);
                ActionResult result = ActionResult.DeviceConnectionError;
                List<Traffic> traffics = new List<Traffic>();

                if (prvConnectionState)
                {
                    try
                    {
                        result = Connect();
                        Program.Logger.AddLog("GetTraffics Network Connected", LoggingLevel.Trace);

                        if (result == ActionResult.Success)
                        {
                            result = DisableDevice();

                            if (result == ActionResult.Success)
                            {
                                if (Api.ReadAllGLogData((int)prvDeviceEntity.ID))
                                {
                                    Int32 eMachineNumber, personelCode, vMachineNumber, verifyMode, year, month, day, hour, minute, second;
                                    Program.Logger.AddLog("GetTraffics Network ReadAllGLogData", LoggingLevel.Trace);
                                    while (Api.GetAllGLogData((int)prvDeviceEntity.ID, out eMachineNumber, out personelCode,
                                        out vMachineNumber, out verifyMode, out year, out month, out day, out hour, out minute, out second))
                                    {
                                        Traffic traffic = new Traffic()
                                        {
                                            DeviceSerial = prvSerialNumber,
                                            DateTime = new DateTime(year, month, day, hour, minute, second),
                                            DeviceID = prvDeviceEntity.ID,
                                            PersonelCode = personelCode,
                                            ReceiveDateTime = DateTime.Now
                                        };

                                        InitializeTraffic(traffic, verifyMode);
                                        traffics.Add(traffic);
                                    }
                                }
                                else
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog(String.Format("ReadAllGLogData Error({0}).", GetLastError()), LoggingLevel.Trace);
                                }

                                EnableDevice();
                                Program.Logger.AddLog("GetTraffics Network EnableDevice", LoggingLevel.Trace);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("GetTraffics Exception", e, LoggingLevel.Trace);
                        EnableDevice();
                    }

                    Disconnect();
                }

                if (OnGetTrafficsCompleted != null)
                {
                    prvDispatcher.BeginInvoke(new Action(() =>
                        OnGetTrafficsCompleted(this, new OnGetNewTrafficEventArgs(result, prvDeviceEntity.ID, traffics, n))), null);
                }
            }), state);
        }

        /// <summary>
        /// Asks the device to set its clock with SetDeviceTime, which takes no time value.
        /// Disconnect is called only when Connect succeeded, and an exception is logged without
        /// changing result.
        /// </summary>
        public void SetDateTimeToCurrentAsync(object state)
        {
            DispatcherPrivate.BeginInvoke(new Action<object>((n) =>
            {
                ActionResult result = ActionResult.DeviceConnectionError;

                if (prvConnectionState)
                {
                    try
                    {
                        result = Connect();

                        if (result == ActionResult.Success)
                        {
                            result = DisableDevice();

                            if (result == ActionResult.Success)
                            {
                                if (!Api.SetDeviceTime((int)prvDeviceEntity.ID))
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog(String.Format("SetDateTimeToCurrent Error({0}).", GetLastError()), LoggingLevel.Trace);
                                }

                                EnableDevice();
                            }

                            Disconnect();
                        }
                    }
                    catch (Exception e)
                    {
                        Program.Logger.AddLog("SetDateTimeToCurrent Exception", e, LoggingLevel.Trace);
                    }
                }

                if (OnSetDateTimeToCurrentCompleted != null)
                {
                    // Passes the outer state rather than the lambda's n; both hold the same object
                    // because BeginInvoke was given state.
                    prvDispatcher.BeginInvoke(new Action(() =>
                        OnSetDateTimeToCurrentCompleted(this, new OnDefualtEventArgs(result, prvDeviceEntity.ID, state))), null);
                }
            }), state);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Only stops re-arming: an already scheduled ping still runs and raises
        /// OnConnectionStateChanged once more.
        /// </summary>
        public void StopTimer()
        {
            prvIsStopTimer = true;
        }

        /// <summary>
        /// Opens the TCP/IP session with the device ID as machine number, its IP and port, and
        /// password 0; the IP string goes through a local because the native call takes it by
        /// reference. A failed call is logged with the decoded last error and returned as
        /// InternalError.
        /// </summary>
        ActionResult Connect()
        {
            ActionResult result = ActionResult.Success;
            var ipAddress = prvDeviceEntity.IpAddress.ToString();
            if (!Api.ConnectTcpip((int)prvDeviceEntity.ID, ref ipAddress, prvDeviceEntity.Port, 0))
            {
                result = ActionResult.InternalError;
                Program.Logger.AddLog(String.Format("ConnectTcpip Error({0})", GetLastError()), LoggingLevel.Trace);
            }

            return result;
        }

        /// <summary>
        /// The native call returns nothing, so a failed disconnect is not detected; the trace line
        /// is written either way.
        /// </summary>
        void Disconnect()
        {
            Api.Disconnect((int)prvDeviceEntity.ID);
            Program.Logger.AddLog("Disconnected", LoggingLevel.Trace);
        }

        /// <summary>
        /// Locks the device for the session and, on the first success, caches its serial number.
        /// The GetSerialNumber result is ignored, and a later success fetches the serial again only
        /// while prvSerialNumber is still null.
        /// </summary>
        ActionResult DisableDevice()
        {
            ActionResult result = ActionResult.Success;
            if (!Api.EnableDevice((int)prvDeviceEntity.ID, false))
            {
                result = ActionResult.InternalError;
                Program.Logger.AddLog(String.Format("EnableDevice Error({0}).", GetLastError()), LoggingLevel.Trace);
            }
            else
            {
                if (prvSerialNumber == null)
                    Api.GetSerialNumber((int)prvDeviceEntity.ID, out prvSerialNumber);
            }
            return result;
        }

        /// <summary>
        /// Releases the device; callers ignore the returned result, so a failed release shows only
        /// in the log.
        /// </summary>
        ActionResult EnableDevice()
        {
            ActionResult result = ActionResult.Success;
            if (!Api.EnableDevice((int)prvDeviceEntity.ID, true))
            {
                result = ActionResult.InternalError;
                Program.Logger.AddLog(String.Format("EnableDevice Error({0}).", GetLastError()), LoggingLevel.Trace);
            }
            return result;
        }

        /// <summary>
        /// Keeps the low byte of verifyMode and maps it to an AuthenticationType. Each single
        /// method has four codes. Combinations AND the complemented flags, so Card &amp;
        /// Fingerprint is 0xFD &amp; 0xFB = 0xF9, one cleared bit per method. Unlisted codes, 0
        /// included, become Unknown (0xFF, no bits cleared).
        /// </summary>
        void InitializeTraffic(Traffic traffic, int verifyMode)
        {
            // For example, a verifyMode of 0x1234 is masked to 0x34, which maps to Password.
            switch (verifyMode & 0x00FF)
            {
                case 1:
                case 0x33:
                case 0x65:
                case 0x97:
                    traffic.AuthenticationType = AuthenticationType.Fingerprint;
                    break;
                case 0x02:
                case 0x34:
                case 0x66:
                case 0x98:
                    traffic.AuthenticationType = AuthenticationType.Password;
                    break;
                case 0x03:
                case 0x35:
                case 0x67:
                case 0x99:
                    traffic.AuthenticationType = AuthenticationType.Card;
                    break;
                case 0x04:
                    traffic.AuthenticationType = AuthenticationType.Card & AuthenticationType.Fingerprint;
                    break;
                case 0x05:
                    traffic.AuthenticationType = AuthenticationType.Fingerprint & AuthenticationType.Password;
                    break;
                case 0x06:
                    traffic.AuthenticationType = AuthenticationType.Card & AuthenticationType.Password;
                    break;
                case 0x07:
                    traffic.AuthenticationType = AuthenticationType.Card & AuthenticationType.Fingerprint & AuthenticationType.Password;
                    break;
                case 0x1E:
                    traffic.AuthenticationType = AuthenticationType.Face;
                    break;
                case 0x1F:
                    traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Card;
                    break;
                case 0x20:
                    traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Password;
                    break;
                case 0x21:
                    traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Card & AuthenticationType.Password;
                    break;
                case 0x22:
                    traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Fingerprint;
                    break;
                default:
                    traffic.AuthenticationType = AuthenticationType.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Reads the native error code for this device and turns it into a name for log messages;
        /// the byte returned by the native call is discarded.
        /// </summary>
        string GetLastError()
        {
            Int32 errorCode = 0;
            Api.GetLastError((int)prvDeviceEntity.ID, out errorCode);
            return FormErrorStr(errorCode);
        }

        #endregion

    }

    #region EventsArgs

    /// <summary>
    /// Carries the device ID and whether the latest ping got a Success reply.
    /// </summary>
    public class OnConnectionStateChangedEventArgs : EventArgs
    {
        public OnConnectionStateChangedEventArgs(uint deviceID, bool status)
        {
            DeviceID = deviceID;
            Status = status;
        }

        public uint DeviceID { get; private set; }
        public bool Status { get; private set; }
    }
    
    /// <summary>
    /// Base args for operation results: the ActionResult, the device ID, and the caller's state
    /// object returned as UserState.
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
    
    public class OnGetDateTimeEventArgs : OnDefualtEventArgs
    {
        public OnGetDateTimeEventArgs(ActionResult result, uint deviceID, DateTime? dateTime, object state) : base(result, deviceID, state)
        {
            DateTime = dateTime;
        }
        /// <summary>
        /// Null unless GetDeviceTime succeeded and its fields formed a valid date.
        /// </summary>
        public DateTime? DateTime { get; private set; }
    }

    public class OnGetNewTrafficEventArgs : OnDefualtEventArgs
    {
        public OnGetNewTrafficEventArgs(ActionResult result, uint deviceID, List<Traffic> traffic, object state) : base(result, deviceID, state)
        {
            Traffics = traffic;
        }
        /// <summary>
        /// Never null as raised by Talrilia: empty on failure, possibly partial after an exception.
        /// </summary>
        public List<Traffic> Traffics { get; private set; }
    }

    #endregion

    #region Enums

    /// <summary>
    /// Talrilia itself produces only Success, InternalError and DeviceConnectionError.
    /// </summary>
    public enum ActionResult
    {
        Success, NoHandler, NotSupported, InternalError, IncorrectPassword, InvalidSerialNumber, DeviceConnectionError
    }
    
    #endregion
}
