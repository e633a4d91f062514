/*
 * Drives attendance devices over TCP through the Api wrapper and reports each outcome as an event.
 * Each instance checks its device's reachability on a timer that re-arms itself. Each public
 * ...Async method queues a session on one static dispatcher shared by all instances: Connect,
 * DisableDevice, the device call, EnableDevice, Disconnect. The session runs only when the last
 * check left prvConnectionState true. Completion events go back through the dispatcher given to
 * the constructor and carry an ActionResult, the device ID and the caller's state object. A static
 * part starts once per process in service mode with online traffic enabled, parses pushed XML
 * events and raises OnOnlineTrafficReceive.
 */
using Solmevel;
using Solmevel.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Minolin.Talrilia.Face.IPC
{
    public class Talrilia
    {
        /// <summary>
        /// Every instance queues its reachability checks and device sessions on this one static
        /// dispatcher, created with an STA apartment. Device work from all instances therefore goes
        /// through the same queue rather than running on the callers' threads.
        /// </summary>
        private static readonly Solmevel.Threading.Dispatcher DispatcherPrivate = Solmevel.Threading.Dispatcher.Create(ApartmentState.STA, ThreadPriority.Normal);
        /// <summary>
        /// Keeps the native callback delegate referenced for the life of the process. A delegate
        /// handed to unmanaged code must stay reachable, or the garbage collector can reclaim it
        /// while the native side still calls it.
        /// </summary>
        private static EventCallback OTCallBack;
        /// <summary>
        /// Runs once, on first use of the class. It registers for pushed network events on the
        /// configured server port only in service mode with online traffic enabled; otherwise no
        /// capture starts and OnOnlineTrafficReceive never fires.
        /// </summary>
        static Talrilia()
        {
            if (Program.IsService && Program.InternalData.OnlineTraffic)
            {
                OTCallBack = new EventCallback(OnlineTrafficCallBack); // must declare as static
                Api.StartEventCapture(CommunicationType.Network, 0, Program.InternalData.ServerPort, OTCallBack, IntPtr.Zero);
            }
        }
        /// <summary>
        /// Called from native code with a pointer to an ANSI XML fragment. Only events whose
        /// EventType is Verification Success become OnOnlineEventArgs, and other types are ignored.
        /// A missing field (First throws) or a non-numeric value (int.Parse throws) is caught and
        /// logged, so no exception returns to the native caller.
        /// </summary>
        private static void OnlineTrafficCallBack(nint context, nint xml)
        {
            if (xml != IntPtr.Zero)
            {                
                try
                {
                    string str = Marshal.PtrToStringAnsi(xml);
                    // The payload is a run of sibling elements with no single root, so it is
                    // wrapped in Root to make it parseable. For example,
                    // <EventType>…</EventType><Year>…</Year> becomes a document whose Root
                    // children are EventType and Year.
                    XDocument doc = XDocument.Parse("<Root>" + str + "</Root>");
                    var nodes = doc.Element(XName.Get("Root")).Elements();
                    // FirstOrDefault with ?. leaves type null when EventType is absent, which just
                    // fails the comparison below instead of throwing.
                    string type = nodes.FirstOrDefault(n => n.Name == "EventType")?.Value;

                    if (type == "Verification Success")
                    {
                        string y = nodes.First(n => n.Name == "Year").Value;
                        string m = nodes.First(n => n.Name == "Month").Value;
                        string d = nodes.First(n => n.Name == "Day").Value;

                        string h = nodes.First(n => n.Name == "Hour").Value;
                        string min = nodes.First(n => n.Name == "Minute").Value;
                        string s = nodes.First(n => n.Name == "Second").Value;

                        string userID = nodes.First(n => n.Name == "UserID").Value;
                        string vmode = nodes.First(n => n.Name == "VerificationMode").Value;
                        string machineID = nodes.First(n => n.Name == "MachineID").Value;

                        // Builds the timestamp with second precision. An out-of-range part, such
                        // as month 13, makes the DateTime constructor throw into the catch below.
                        DateTime dateTime = new DateTime(int.Parse(y), int.Parse(m), int.Parse(d), int.Parse(h), int.Parse(min), int.Parse(s));
                        // Raised with a null sender on whatever thread the native callback runs
                        // on; handlers are not marshalled to any dispatcher.
                        OnOnlineTrafficReceive?.Invoke(null, new OnOnlineEventArgs(int.Parse(machineID), int.Parse(userID), dateTime, vmode));
                    }
                }
                catch (Exception ex)
                {
                    Program.Logger.AddLog("Online traffic Receive Exception", ex);
                }
            }
        }
        public static event EventHandler<OnOnlineEventArgs> OnOnlineTrafficReceive;

        /// <summary>
        /// Raised on the shared private dispatcher after each reachability check, not through the
        /// constructor's dispatcher.
        /// </summary>
        public event EventHandler<OnConnectionStateChangedEventArgs> OnConnectionStateChanged;
        public event EventHandler<OnGetDateTimeEventArgs> OnGetDateTimeCompleted;
        public event EventHandler<OnGetNewTrafficEventArgs> OnGetNewTrafficsCompleted;
        public event EventHandler<OnGetNewTrafficEventArgs> OnGetTrafficsCompleted;
        public event EventHandler<OnDefualtEventArgs> OnSetDateTimeToCurrentCompleted;
        public event EventHandler<OnDefualtEventArgs> OnClearLogsCompleted;

        /// <summary>
        /// Dispatcher of the owner, used to post completion events back to its thread. It may be
        /// null; GetTrafficsAsync then raises its event directly.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher prvDispatcher;
        private readonly DeviceEntity prvDeviceEntity;
        /// <summary>
        /// Delay in milliseconds between the end of one reachability check and the start of the
        /// next.
        /// </summary>
        private readonly int prvInterval = 2000;

        /// <summary>
        /// Read from the device once, on the first successful DisableDevice, then cached and
        /// stamped into every Traffic. It stays null until then.
        /// </summary>
        private string prvSerialNumber;
        private readonly Ping prvPing;
        /// <summary>
        /// Result of the last reachability check. True means reachable, false means a ping reply
        /// with a non-success status, and null means no check has finished yet or Send threw.
        /// Device operations go ahead only when it is exactly true.
        /// </summary>
        private bool? prvConnectionState = null;
        private readonly Timer prvTimer;
        /// <summary>
        /// Set by StopTimer from any thread and read on the dispatcher, hence volatile.
        /// </summary>
        private volatile bool prvIsStopTimer = false;

        public Talrilia(System.Windows.Threading.Dispatcher dispatcher, DeviceEntity deviceEntity)
        {
            prvDispatcher = dispatcher;
            prvDeviceEntity = deviceEntity;
            // Due time 0 with period Infinite fires one check at once. TimerCallback re-arms the
            // timer itself, so two checks never overlap.
            prvTimer = new Timer(TimerCallback, null, 0, Timeout.Infinite);
            prvPing = new Ping();
        }

        /// <summary>
        /// Queues the check on the private dispatcher instead of blocking the timer thread. With
        /// PingDevice set, a successful ping sets the state true, any other reply sets it false,
        /// and an exception sets it null. Without PingDevice the device is treated as reachable and
        /// the state is always true. In both branches the timer is armed for one more shot unless
        /// StopTimer has been called.
        /// </summary>
        private void TimerCallback(object state)
        {
            if (prvDeviceEntity.PingDevice)
            {
                DispatcherPrivate.BeginInvoke((Object n) =>
                {
                    PingReply reply = null;
                    try
                    {
                        reply = prvPing.Send(prvDeviceEntity.IpAddress.ToString());
                    }
                    catch (Exception ex)
                    {
                        Program.Logger.AddLog("Ping Error.", ex);
                    }
                    // reply stays null only when Send threw, which is what makes the state null
                    // rather than false.
                    prvConnectionState = reply != null ? reply.Status == System.Net.NetworkInformation.IPStatus.Success : (bool?)null;

                    // Full fence so the new state is published before listeners run and before
                    // later operations read it.
                    Thread.MemoryBarrier();
                    OnConnectionStateChanged?.Invoke(this, new OnConnectionStateChangedEventArgs(prvDeviceEntity.ID,prvConnectionState));
                    
                    if (!prvIsStopTimer)
                    {
                        // One-shot re-arm: the next check starts prvInterval (2000 ms) after this
                        // one finished, not on a fixed period.
                        prvTimer.Change(prvInterval, Timeout.Infinite);
                    }
                }, state);
            }
            else
            {
                DispatcherPrivate.BeginInvoke((Object n) =>
                {
                    prvConnectionState = true;
                    Thread.MemoryBarrier();
                    OnConnectionStateChanged?.Invoke(this, new OnConnectionStateChangedEventArgs(prvDeviceEntity.ID, prvConnectionState));

                    if (!prvIsStopTimer)
                    {
                        prvTimer.Change(prvInterval, Timeout.Infinite);
                    }
                }, state);
            }
        }

        /// <summary>
        /// Maps a device error code to its symbolic name for log text. Codes 0 to 8 have names;
        /// anything else, negatives included, falls to the default string.
        /// </summary>
        private String FormErrorStr(int nErrorCode)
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
                default:
                    return "Not My Fault";
            }
        }

        #region MainMethods
        /// <summary>
        /// Clears the device's general log on the private dispatcher. When the last check did not
        /// leave prvConnectionState true, no device call is made and DeviceConnectionError is
        /// reported. The state argument travels unchanged and comes back as UserState.
        /// </summary>
        public void ClearLogsAsync(object state)
        {
            DispatcherPrivate.BeginInvoke((Object n) =>
                {
                    ActionResult result = ActionResult.DeviceConnectionError;
                    // Barrier before reading prvConnectionState, so the value written by the
                    // latest reachability check is seen.
                    Thread.MemoryBarrier();
                    if (prvConnectionState == true)
                    {
                        try
                        {
                            // Each step runs only if the previous one returned Success, so result
                            // ends up holding the first failing step's InternalError.
                            result = Connect();
                            if (result == ActionResult.Success)
                            {
                                result = DisableDevice();
                                if (result == ActionResult.Success)
                                {
                                    if (!Api.EmptyGeneralLogData((int)prvDeviceEntity.ID))
                                    {
                                        result = ActionResult.InternalError;
                                        Program.Logger.AddLog(String.Format("EmptyGeneralLogData Error({0}).", GetLastError()));
                                    }
                                    // Re-enables the device whether or not the clear succeeded, so
                                    // a failed clear does not leave it disabled.
                                    EnableDevice();
                                }
                            }
                            Disconnect();
                        }
                        catch (Exception ex)
                        {
                            Program.Logger.AddLog("ClearLogs Exception", ex);
                        }
                    }

                    // Posting through prvDispatcher delivers the event on the owner's thread;
                    // result and n are captured by the closure.
                    if (OnClearLogsCompleted != null)
                        prvDispatcher.BeginInvoke(new Action(() =>
                        {
                            OnClearLogsCompleted(this, new OnDefualtEventArgs(result, prvDeviceEntity.ID, n));
                        }));
                }, state);
        }
        /// <summary>
        /// Reads the device clock and reports it in OnGetDateTimeEventArgs. Its DateTime stays null
        /// unless GetDeviceTime succeeded.
        /// </summary>
        public void GetDateTimeAsync(object state)
        {
            DispatcherPrivate.BeginInvoke((Object n) =>
            {
                ActionResult result = ActionResult.DeviceConnectionError;
                DateTime? dateTime = null;
                Thread.MemoryBarrier();
                if (prvConnectionState == true)
                {
                    try
                    {
                        result = Connect();
                        if (result == ActionResult.Success)
                        {
                            Int32 nYear = 0, nMonth = 0, nDay = 0, nHour = 0, nMinute = 0, nSecond = 0, nDayOfWeek = 0;
                            result = DisableDevice();
                            if (result == ActionResult.Success)
                            {
                                if (Api.GetDeviceTime((int)prvDeviceEntity.ID, out nYear, out nMonth, out nDay, out nHour, out nMinute, out nSecond, out nDayOfWeek))
                                {
                                    // The seconds component is set to zero, so the reported time
                                    // has minute precision.
                                    dateTime = new DateTime(nYear, nMonth, nDay, nHour, nMinute, 0);
                                }
                                else
                                {
                                    Program.Logger.AddLog(String.Format("GetDeviceTime Error({0}).", GetLastError()));
                                    result = ActionResult.InternalError;
                                }
                                EnableDevice();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including a DateTime built from invalid device fields, is
                        // reported as InternalError.
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("GetDateTime Exception", ex);
                    }
                    // Disconnect runs after a failed Connect too, as long as the device was marked
                    // reachable.
                    Disconnect();
                }
                if (OnGetDateTimeCompleted != null)
                    prvDispatcher.BeginInvoke(new Action(() =>
                    {
                        OnGetDateTimeCompleted(this, new OnGetDateTimeEventArgs(result, prvDeviceEntity.ID, dateTime, n));
                    }));
            }, state);
        }
        /// <summary>
        /// Downloads log records through ReadGeneralLogData with its flag set and reports them in
        /// OnGetNewTrafficsCompleted. The list is created up front, so handlers get an empty list
        /// rather than null on failure. It can also hold records read before an exception.
        /// </summary>
        public void GetNewTrafficsAsync(object state)
        {
            DispatcherPrivate.BeginInvoke((Object n) =>
            {
                ActionResult result = ActionResult.DeviceConnectionError;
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
                                if (Api.ReadGeneralLogData((int)prvDeviceEntity.ID, true))
                                {
                                    Int32 dwTMachineNumber = 0,
                                        dwEnrollNumber = 0,
                                        dwEMachineNumber = 0,
                                        dwVerifyMode = 0,
                                        dwYear = 0,
                                        dwMonth = 0,
                                        dwDay = 0,
                                        dwHour = 0,
                                        dwMinute = 0,
                                        dwSecond = 0;
                                    // Each true return fills the out values with one record; the
                                    // loop stops at the first false.
                                    while (Api.GetGeneralLogData((int)prvDeviceEntity.ID, out dwTMachineNumber, out dwEnrollNumber, out dwEMachineNumber,
                                        out dwVerifyMode, out dwYear, out dwMonth, out dwDay, out dwHour, out dwMinute, out dwSecond))
                                    {
                                        // DeviceSerial is the serial cached by DisableDevice, and
                                        // ReceiveDateTime is the local time at which the record
                                        // was read.
                                        Traffic traffic = new Traffic
                                        {
                                            DeviceSerial = prvSerialNumber,
                                            DateTime = new DateTime(dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond),
                                            DeviceID = prvDeviceEntity.ID,
                                            PersonelCode = dwEnrollNumber,
                                            ReceiveDateTime = DateTime.Now
                                        };
                                        // Sets AuthenticationType from the raw verify mode.
                                        InitializeTraffic(traffic, dwVerifyMode);
                                        traffics.Add(traffic);
                                    }
                                }
                                else
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog(String.Format("ReadGeneralLogData Error({0}).", GetLastError()));
                                }
                                EnableDevice();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("GetNewTraffics Exception", ex);
                        // Re-enables the device here because an exception inside the read loop
                        // skips the EnableDevice above.
                        EnableDevice();
                    }
                    Disconnect();
                }
                if (OnGetNewTrafficsCompleted != null)
                    prvDispatcher.BeginInvoke(new Action(() =>
                    {
                        OnGetNewTrafficsCompleted(this, new OnGetNewTrafficEventArgs(result, prvDeviceEntity.ID, traffics, n));
                    }));
            }, state);
        }
        /// <summary>
        /// Reads every log record and keeps those whose time falls in [start, end + 1 day). A null
        /// bound leaves that side open, so passing null for both, as the service's scheduler does,
        /// returns every record.
        /// </summary>
        public void GetTrafficsAsync(DateTime? start, DateTime? end, object state)
        {
            // Makes the end date inclusive: an end of day D at 00:00 becomes D+1 at 00:00, so a
            // record at D 23:59:59 passes the < test below. Any time part on end is kept, so the
            // window reaches a full day past it.
            if (end != null)
                end = end.Value.AddDays(1);
            DispatcherPrivate.BeginInvoke((Object n) =>
            {
                Program.Logger.AddLog("GetTraffics");
                ActionResult result = ActionResult.DeviceConnectionError;
                List<Traffic> traffics = new List<Traffic>();
                Thread.MemoryBarrier();
                if (prvConnectionState == true)
                {
                    try
                    {
                        result = Connect();
                        Program.Logger.AddLog("GetTraffics Network Connected");
                        if (result == ActionResult.Success)
                        {
                            result = DisableDevice();
                            if (result == ActionResult.Success)
                            {
                                if (Api.ReadAllGLogData((int)prvDeviceEntity.ID))
                                {
                                    Int32 dwTMachineNumber = 0,
                                        dwEnrollNumber = 0,
                                        dwEMachineNumber = 0,
                                        dwVerifyMode = 0,
                                        dwYear = 0,
                                        dwMonth = 0,
                                        dwDay = 0,
                                        dwHour = 0,
                                        dwMinute = 0,
                                        dwSecond = 0;
                                    Program.Logger.AddLog("GetTraffics Network ReadAllGLogData");
                                    while (Api.GetAllGLogData((int)prvDeviceEntity.ID, out dwTMachineNumber, out dwEnrollNumber, out dwEMachineNumber,
                                        out dwVerifyMode, out dwYear, out dwMonth, out dwDay, out dwHour, out dwMinute, out dwSecond))
                                    {
                                        DateTime dateTime = new DateTime(dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond);
                                        // Start is inclusive (>=) and the adjusted end exclusive
                                        // (<). Records outside the window are still read from the
                                        // device but dropped.
                                        if ((start == null || dateTime >= start.Value) &&
                                            (end == null || dateTime < end))
                                        {
                                            Traffic traffic = new Traffic
                                            {
                                                DeviceSerial = prvSerialNumber,
                                                DateTime = dateTime,
                                                DeviceID = prvDeviceEntity.ID,
                                                PersonelCode = dwEnrollNumber,
                                                ReceiveDateTime = DateTime.Now
                                            };
                                            InitializeTraffic(traffic, dwVerifyMode);
                                            traffics.Add(traffic);
                                        }
                                    }
                                }
                                else
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog($"ReadAllGLogData Error({this.GetLastError()}).");
                                }
                                EnableDevice();
                                Program.Logger.AddLog("GetTraffics Network EnableDevice");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        result = ActionResult.InternalError;
                        Program.Logger.AddLog("GetTraffics Exception", ex);
                        EnableDevice();
                    }
                    Disconnect();
                }
                if (OnGetTrafficsCompleted != null)
                {
                    // When no owner dispatcher was given, as when the service constructs the
                    // instance with null, the event is raised directly on the private dispatcher's
                    // thread.
                    if(prvDispatcher != null)
                        prvDispatcher.BeginInvoke((Action)(() =>
                        {
                            OnGetTrafficsCompleted(this, new OnGetNewTrafficEventArgs(result, prvDeviceEntity.ID, traffics, n));
                        }));
                    else
                        OnGetTrafficsCompleted(this, new OnGetNewTrafficEventArgs(result, prvDeviceEntity.ID, traffics, n));
                }
            }, state);
        }
        /// <summary>
        /// Asks the device API to set the device time, behind the same reachability check and
        /// session order as the other operations. The outcome is reported through
        /// OnSetDateTimeToCurrentCompleted.
        /// </summary>
        public void SetDateTimeToCurrentAsync(object state)
        {
            DispatcherPrivate.BeginInvoke((Object n) =>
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
                                if (!Api.SetDeviceTime((int)prvDeviceEntity.ID))
                                {
                                    result = ActionResult.InternalError;
                                    Program.Logger.AddLog(String.Format("SetDateTimeToCurrent Error({0}).", GetLastError()));
                                }
                                EnableDevice();
                            }
                            // Here Disconnect runs only after a successful Connect.
                            Disconnect();
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.Logger.AddLog("SetDateTimeToCurrent Exception", ex);
                    }
                }
                if (OnSetDateTimeToCurrentCompleted != null)
                    prvDispatcher.BeginInvoke(new Action(() =>
                    {
                        OnSetDateTimeToCurrentCompleted(this, new OnDefualtEventArgs(result, prvDeviceEntity.ID, n));
                    }));
            }, state);
        }
        /// <summary>
        /// Only stops re-arming. A check already queued or running still completes and raises
        /// OnConnectionStateChanged once more, and nothing restarts the checks afterwards.
        /// </summary>
        public void StopTimer()
        {
            prvIsStopTimer = true;
        }
        /// <summary>
        /// Opens a TCP session to the entity's IP address and port. A failure is logged with the
        /// device's last error and returned as InternalError.
        /// </summary>
        private ActionResult Connect()
        {
            ActionResult result = ActionResult.Success;
            string ip = prvDeviceEntity.IpAddress.ToString();
            if (!Api.ConnectTcpip((int)prvDeviceEntity.ID, ref ip, prvDeviceEntity.Port, 0))
            {
                result = ActionResult.InternalError;
                Program.Logger.AddLog(String.Format("ConnectTcpip Error({0})", GetLastError()));
            }
            return result;
        }
        private void Disconnect()
        {
            Api.Disconnect((int)prvDeviceEntity.ID);
            Program.Logger.AddLog("Disconnected");
        }
        /// <summary>
        /// Disables the device for the session through Api.EnableDevice with false. On success it
        /// also fetches the serial number the first time, so Traffic records carry a serial only
        /// after some session has got this far.
        /// </summary>
        private ActionResult DisableDevice()
        {
            ActionResult result = ActionResult.Success;
            if (!Api.EnableDevice((int)prvDeviceEntity.ID, false))
            {
                result = ActionResult.InternalError;
                Program.Logger.AddLog(String.Format("EnableDevice Error({0}).", GetLastError()));
            }
            else
            {
                if (prvSerialNumber == null)
                {
                    Api.GetSerialNumber((int)prvDeviceEntity.ID, out prvSerialNumber);
                }
            }
            return result;
        }
        private ActionResult EnableDevice()
        {
            ActionResult result = ActionResult.Success;
            if (!Api.EnableDevice((int)prvDeviceEntity.ID, true))
            {
                result = ActionResult.InternalError;
                Program.Logger.AddLog(String.Format("EnableDevice Error({0}).", GetLastError()));
            }
            return result;
        }
        /// <summary>
        /// Keeps only the low byte of the verify mode before matching. For example, 0x133 (307)
        /// &amp; 0xFF gives 0x33 (51), which is in the Fingerprint group. Fingerprint, Password and
        /// Card are each reached from four codes spaced 50 apart, and any code not listed becomes
        /// Unknown.
        /// </summary>
        private void InitializeTraffic(Traffic traffic, int verifyMode)
        {
            switch (verifyMode & 0xFF)
            {
                case 1: //finger
                case 51:
                case 101:
                case 151:
                    traffic.AuthenticationType = AuthenticationType.Fingerprint;
                    break;
                case 2:// password
                case 52:
                case 102:
                case 152:
                    traffic.AuthenticationType = AuthenticationType.Password;
                    break;
                case 3:// card
                case 53:
                case 103:
                case 153:
                    traffic.AuthenticationType = AuthenticationType.Card;
                    break;
                case 4:// fingerprint and card
                    traffic.AuthenticationType = AuthenticationType.Card & AuthenticationType.Fingerprint;
                    break;
                case 5:// fingerprint and password
                    traffic.AuthenticationType = AuthenticationType.Fingerprint & AuthenticationType.Password;
                    break;
                case 6:// card and password
                    traffic.AuthenticationType = AuthenticationType.Card & AuthenticationType.Password;
                    break;
                case 7:// card and fingerprint and password
                    traffic.AuthenticationType = AuthenticationType.Card & AuthenticationType.Fingerprint & AuthenticationType.Password;
                    break;
                case 30://FACE only face
                    traffic.AuthenticationType = AuthenticationType.Face;
                    break;
                case 31://card and face
                    traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Card;
                    break;
                case 32://password and face
                    traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Password;
                    break;
                case 33://card and password and face
                    traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Card & AuthenticationType.Password;
                    break;
                case 34://finger and face
                    traffic.AuthenticationType = AuthenticationType.Face & AuthenticationType.Fingerprint;
                    break;
                default:
                    traffic.AuthenticationType = AuthenticationType.Unknown;
                    break;
            }

        }
        /// <summary>
        /// Fetches the last error code for this device and turns it into a name through
        /// FormErrorStr. Every caller invokes it right after the Api call that failed.
        /// </summary>
        private string GetLastError()
        {
            int error = 0;
            Api.GetLastError((int)prvDeviceEntity.ID, out error);
            return FormErrorStr(error);
        }
        #endregion
    }
    /// <summary>
    /// Status carries prvConnectionState, so null means no result: the ping threw.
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
    /// Base for the completion events; UserState is the object handed to the ...Async method,
    /// returned unchanged.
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
    /// DeviceID comes from the MachineID field and VerificationMode is the raw text of the pushed
    /// event.
    /// </summary>
    public class OnOnlineEventArgs : EventArgs
    {
        public OnOnlineEventArgs(int deviceID, int userID, DateTime dateTime, string verificationMode)
        {
            DeviceID = deviceID;
            UserID = userID;
            DateTime = dateTime;
            VerificationMode = verificationMode;
        }
        public int DeviceID { get; private set; }
        public int UserID { get; private set; }
        public DateTime DateTime { get; private set; }
        public string VerificationMode { get; private set; }
    }
    /// <summary>
    /// DateTime is null unless the device read succeeded.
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
    /// Used by both traffic download events. The shown callers always pass a list, which is empty
    /// when the download failed.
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
