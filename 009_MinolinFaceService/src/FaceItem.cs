/*
 * Keeps a session with one attendance device and turns its calls into OperationResult values.
 * Start creates an STA dispatcher whose first handler opens the connection and registers for live
 * events. Every later device call is sent to that dispatcher, either waited on with Invoke or
 * queued with BeginInvoke by Reconnect. Each public operation reaches the device only when
 * ConnectionState is Connected; otherwise, or when the device call fails, it queues Reconnect and
 * reports NotConnected or TimeOut. A one-shot timer, re-armed after each check or reconnect
 * attempt, reads the device clock as a watchdog, and live attendance records go to subscribers on
 * thread-pool threads.
 */
using Solmevel.ServiceModel;
using Solmevel.Threading;
using Minolin.Face.Socket;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

namespace Minolin.Face.Service
{
    /// <summary>
    /// Carries one attendance record to OnAttendanceLog subscribers; the record is set once in the
    /// constructor and can't be replaced afterwards.
    /// </summary>
    public class OnAttendanceLogEventArgs : EventArgs
    {
        public OnAttendanceLogEventArgs(AttendanceLog log)
        {
            this.Log = log;
        }

        public AttendanceLog Log { get; private set; }
    }
    public class FaceItem
    {
        /// <summary>
        /// One minute, used as the due time of every arming; the period is always Infinite, so each
        /// firing has to re-arm the timer itself.
        /// </summary>
        private const int TimerTimeout = 60000;
        /// <summary>
        /// Owns the device object: after Start, every call on prvFace runs in this dispatcher's
        /// handlers or delegates.
        /// </summary>
        private Dispatcher prvDispatcher;
        /// <summary>
        /// Created in Start's connect handler and reused by Reconnect, which connects the same
        /// object again.
        /// </summary>
        private zkemkeeper.CZKEM prvFace;
        private AutoResetEvent prvSleep;
        /// <summary>
        /// One-shot watchdog, armed only by the connect handler, TimerCallback and Reconnect.
        /// </summary>
        private Timer prvTimer;

        /// <summary>
        /// Subscribers are called on a thread-pool thread, not on the dispatcher thread, so a slow
        /// handler doesn't hold up device calls.
        /// </summary>
        public event EventHandler<OnAttendanceLogEventArgs> OnAttendanceLog;

        /// <summary>
        /// The timer is created with no due time, so it stays idle until Start's connect handler
        /// arms it. ConnectionState stays Unknown until a connect succeeds or Reconnect fails.
        /// </summary>
        public FaceItem(DeviceData device)
        {
            this.Device = device;
            this.prvSleep = new AutoResetEvent(false);
            this.ConnectionState = ConnectionState.Unknown;
            this.prvTimer = new Timer(this.TimerCallback);
        }

        /// <summary>
        /// Runs on a timer thread and moves the clock read onto the dispatcher, so the device is
        /// only touched from that thread.
        /// </summary>
        private void TimerCallback(object state)
        {
            prvDispatcher.Invoke(() =>
            {
                DateTime? dt;

                if (this.GetDeviceDateTime(out dt) != OperationResult.Success)
                {
                    // The timer is not re-armed here. Reconnect arms it again after its attempt,
                    // so the device is checked once a minute whether or not it reconnects.
                    this.Reconnect();
                }
                else
                {
                    // While reads keep succeeding, this re-arming is what keeps the watchdog
                    // running minute after minute.
                    prvTimer.Change(FaceItem.TimerTimeout, Timeout.Infinite);
                }
            });
        }

        /// <summary>
        /// The watchdog's check on demand: reading the clock starts a reconnect when the device is
        /// not connected or the read fails.
        /// </summary>
        public void CheckAndReconnect()
        {
            // The read result is dropped; only the Reconnect that GetDeviceDateTime may queue
            // matters here.
            DateTime? dt;

            this.GetDeviceDateTime(out dt);
        }

        /// <summary>
        /// Stops the watchdog and the dispatcher, whose stop handler disconnects.
        /// </summary>
        public void Stop()
        {
            prvTimer.Change(Timeout.Infinite, Timeout.Infinite);
            prvDispatcher.Stop(false);
        }

        /// <summary>
        /// Must run before any other member, because prvDispatcher is assigned only here and every
        /// operation and the timer callback use it. The first delegate connects, and the second
        /// disconnects when the dispatcher stops.
        /// </summary>
        public void Start()
        {
            prvDispatcher = Dispatcher.Create(
                (s, e) =>
                {
                    // Filled by GetLastError only for the log entry.
                    int idwErrorCode = 0;

                    prvFace = new zkemkeeper.CZKEM();
                    prvFace.OnAttTransactionEx += prvFace_OnAttTransactionEx;
                    // A failed connect leaves ConnectionState Unknown, so every operation returns
                    // NotConnected and queues Reconnect until an attempt succeeds.
                    if (prvFace.Connect_Net(this.Device.IPAddress?.ToString(), int.Parse(this.Device.Port.ToString())) == false)
                    {
                        prvFace.GetLastError(ref idwErrorCode);
                        Program.Logger.AddError(null, "Connect_Net failed", new { IP = this.Device.IPAddress?.ToString(), Port = this.Device.Port, ErrorCode = idwErrorCode });
                    }
                    else if (prvFace.RegEvent(1, 65535) == false)
                    {
                        prvFace.GetLastError(ref idwErrorCode);
                        Program.Logger.AddError(null, "RegEvent failed", new { IP = this.Device.IPAddress?.ToString(), Port = this.Device.Port, ErrorCode = idwErrorCode });
                        // Without event registration the connection is of no use, so it is dropped
                        // and the state stays Unknown.
                        prvFace.Disconnect();
                    }
                    else
                    {
                        // Setting Connected here is what lets the public operations reach the
                        // device.
                        this.ConnectionState = ConnectionState.Connected;
                        Program.Logger.AddLog("FaceItem : " + this.Device.DeviceID.ToString() + " Connected.");
                    }
                    // The watchdog checks the device from now on and retries a failed connect.
                    prvTimer.Change(FaceItem.TimerTimeout, Timeout.Infinite);
                },
                (s, e) =>
                {
                    // Disconnects only when the last known state is Connected; after a failed
                    // connect or a failed reconnect there is no open session to close.
                    if (ConnectionState == ConnectionState.Connected)
                        prvFace.Disconnect();
                },
                ApartmentState.STA, System.Threading.ThreadPriority.Normal);
        }

        /// <summary>
        /// IsInValid and WorkCode aren't used. The delegate is copied to a local so the null check
        /// and the queued call use the same handler list even if subscribers change in between.
        /// </summary>
        private void prvFace_OnAttTransactionEx(string EnrollNumber, int IsInValid, int AttState, int VerifyMethod, int Year, int Month, int Day, int Hour, int Minute, int Second, int WorkCode)
        {
            var e = this.OnAttendanceLog;

            if (e != null)
            {
                // long.Parse throws on a non-numeric enrollment number, and the DateTime
                // constructor throws on out-of-range fields, in both cases before anything is
                // queued.
                var ev = new OnAttendanceLogEventArgs(new AttendanceLog()
                    {
                        UserID = long.Parse(EnrollNumber),
                        DeviceID = this.Device.DeviceID,
                        VerifyMode = (VerifyMode)VerifyMethod,
                        InOutMode = Program.GetInOutMode(AttState),
                        DateTime = new DateTime(Year, Month, Day, Hour, Minute, Second)
                    });

                // The handler and its arguments travel as the work item's state in a Tuple and are
                // unpacked by a cast inside the callback.
                ThreadPool.QueueUserWorkItem(new WaitCallback((n) =>
                {
                    var x = (Tuple<EventHandler<OnAttendanceLogEventArgs>, OnAttendanceLogEventArgs>)n;
                    x.Item1(this, x.Item2);
                }), Tuple.Create(e, ev));
            }
        }

        public DeviceData Device { get; private set; }

        public ConnectionState ConnectionState { get; private set; }

        /// <summary>
        /// Queued with BeginInvoke, so callers return at once and the attempt runs later on the
        /// dispatcher. Both outcomes re-arm the timer, so a failed attempt is retried by the next
        /// watchdog check a minute later. The existing device object is connected again without a
        /// Disconnect first.
        /// </summary>
        private void Reconnect()
        {
            prvDispatcher.BeginInvoke(p =>
            {
                if (
                    this.prvFace.Connect_Net(this.Device.IPAddress?.ToString(), int.Parse(this.Device.Port.ToString())) == false ||
                    this.prvFace.RegEvent(1, 65535) == false)
                {
                    // Disconnected, as opposed to Unknown, is set only here.
                    this.ConnectionState = ConnectionState.Disconnected;
                    this.prvTimer.Change(FaceItem.TimerTimeout, Timeout.Infinite);
                }
                else
                {
                    this.ConnectionState = ConnectionState.Connected;
                    this.prvTimer.Change(FaceItem.TimerTimeout, Timeout.Infinite);
                }
            }, null);
        }

        /// <summary>
        /// While not connected, this only starts a reconnect and reports NotConnected. It never queues
        /// the clear for later.
        /// </summary>
        public OperationResult ClearLogs()
        {
            // The clear runs with the device disabled, and EnableDevice(0, true) is called only
            // when disabling succeeded. Any failed step maps to TimeOut, which queues Reconnect.
            if (this.ConnectionState == ConnectionState.Connected)
            {
                // Every path inside the delegate overwrites this value, so it comes back only if
                // the delegate never runs.
                var result = OperationResult.NotConnected;

                prvDispatcher.Invoke(p =>
                {
                    if (this.prvFace.EnableDevice(0, false))
                    {
                        if (this.prvFace.ClearGLog(0))
                        {
                            result = OperationResult.Success;
                        }
                        else
                        {
                            result = OperationResult.TimeOut;
                        }
                        // Re-enables whether or not the clear worked.
                        this.prvFace.EnableDevice(0, true);
                    }
                    else
                    {
                        result = OperationResult.TimeOut;
                    }
                }, null);
                if (result == OperationResult.TimeOut)
                {
                    this.Reconnect();
                }
                return result;
            }
            else
            {
                this.Reconnect();
                return OperationResult.NotConnected;
            }
        }

        /// <summary>
        /// Follows the same pattern as ClearLogs; RefreshData runs only after the time was set.
        /// </summary>
        public OperationResult SetDeviceDateTimeToLocal()
        {
            if (this.ConnectionState == ConnectionState.Connected)
            {
                var result = OperationResult.NotConnected;

                prvDispatcher.Invoke(p =>
                {
                    if (this.prvFace.SetDeviceTime(0))
                    {
                        this.prvFace.RefreshData(0);
                        result = OperationResult.Success;
                    }
                    else
                    {
                        result = OperationResult.TimeOut;
                    }
                }, null);
                if (result == OperationResult.TimeOut)
                {
                    this.Reconnect();
                }
                return result;
            }
            else
            {
                this.Reconnect();
                return OperationResult.NotConnected;
            }
        }

        /// <summary>
        /// Only the fields down to seconds are sent, so milliseconds and Kind are ignored: a value
        /// at 10:15:30.900 sets the device clock to 10:15:30.
        /// </summary>
        public OperationResult SetDeviceDateTime(DateTime dateTime)
        {
            if (this.ConnectionState == ConnectionState.Connected)
            {
                var result = OperationResult.NotConnected;

                prvDispatcher.Invoke(p =>
                {
                    if (this.prvFace.SetDeviceTime2(0, dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second))
                    {
                        result = OperationResult.Success;
                        this.prvFace.RefreshData(0);
                    }
                    else
                    {
                        result = OperationResult.TimeOut;
                    }
                }, null);
                if (result == OperationResult.TimeOut)
                {
                    this.Reconnect();
                }
                return result;
            }
            else
            {
                this.Reconnect();
                return OperationResult.NotConnected;
            }
        }

        /// <summary>
        /// The out value is assigned on every path and is null unless the result is Success.
        /// </summary>
        public OperationResult GetDeviceDateTime(out DateTime? dateTime)
        {
            if (this.ConnectionState == ConnectionState.Connected)
            {
                DateTime? dt = null;
                var result = OperationResult.NotConnected;

                prvDispatcher.Invoke(p =>
                {
                    int idwYear = 0;
                    int idwMonth = 0;
                    int idwDay = 0;
                    int idwHour = 0;
                    int idwMinute = 0;
                    int idwSecond = 0;

                    if (this.prvFace.GetDeviceTime(0, ref idwYear, ref idwMonth , ref idwDay, ref idwHour, ref idwMinute, ref idwSecond))
                    {
                        // The constructor throws if the device returns out-of-range fields, such
                        // as a zero month.
                        dt = new DateTime(idwYear, idwMonth, idwDay, idwHour, idwMinute, idwSecond);
                        result = OperationResult.Success;
                    }
                    else
                    {
                        result = OperationResult.TimeOut;
                    }
                }, null);
                // dt is copied out only after Invoke, since C# doesn't allow an out parameter to
                // be captured by the lambda.
                dateTime = dt;
                if (result == OperationResult.TimeOut)
                {
                    this.Reconnect();
                }
                return result;
            }
            else
            {
                dateTime = null;
                this.Reconnect();
                return OperationResult.NotConnected;
            }
        }


        /// <summary>
        /// The callback receives each record that matches the filter, and returning false stops the
        /// read early. An early stop reports Error and still re-enables the device.
        /// </summary>
        public OperationResult GetAttendanceLogs(DateTime? fromDate, DateTime? toDate, Func<AttendanceLog, bool> log)
        {
            // Matching records are handed to the callback one by one as they are read, not
            // gathered first.
            if (this.ConnectionState == ConnectionState.Connected)
            {
                var result = OperationResult.NotConnected;
                var items = new List<AttendanceLog>();

                prvDispatcher.Invoke(p =>
                {
                    Program.Logger.AddLog("Dispatcher Invoke", Solmevel.LoggingLevel.Debug);
                    if (this.prvFace.EnableDevice(0, false))
                    {
                        Program.Logger.AddLog("Device Disabled Successfull", Solmevel.LoggingLevel.Debug);
                        try
                        {
                            if (this.prvFace.ReadAllGLogData(0))
                            {
                                Program.Logger.AddLog("ReadAllGLogData Successfull", Solmevel.LoggingLevel.Debug);
                                string
                                    dwEnrollNumber;
                                int

                                    idwVerifyMode,
                                    idwInOutMode,
                                    idwYear,
                                    idwMonth,
                                    idwDay,
                                    idwHour,
                                    idwMinute,
                                    idwSecond;
                                // dw is passed by ref to every read; the loop ends the first time
                                // SSR_GetGeneralLogData returns false.
                                int dw = 0;
                                var isFirstRead = true;

                                while (this.prvFace.SSR_GetGeneralLogData(0, out dwEnrollNumber, out idwVerifyMode, out idwInOutMode, out idwYear, out idwMonth, out idwDay, out idwHour, out idwMinute, out idwSecond, ref dw))
                                {
                                    if (isFirstRead)
                                    {
                                        Program.Logger.AddLog("First SSR_GetGeneralLogData Successfull", Solmevel.LoggingLevel.Debug);
                                        isFirstRead = false;
                                    }
                                    // Only the date part is kept for filtering, at midnight of the
                                    // record's day.
                                    var dt = new DateTime(idwYear, idwMonth, idwDay);

                                    // A record at 17:30 on toDate's day still passes when toDate
                                    // is that day's midnight, because only the record's date is
                                    // compared. A fromDate carrying 09:00 drops that whole day,
                                    // including records after 09:00.
                                    if ((fromDate.HasValue == false || dt >= fromDate) && (toDate.HasValue == false || dt <= toDate))
                                    {
                                        var item = new AttendanceLog()
                                        {
                                            UserID = long.Parse(dwEnrollNumber),
                                            DeviceID = this.Device.DeviceID,
                                            VerifyMode = (VerifyMode)idwVerifyMode,
                                            InOutMode = Program.GetInOutMode(idwInOutMode),
                                            DateTime = new DateTime(idwYear, idwMonth, idwDay, idwHour, idwMinute, idwSecond),
                                            IsChecked = true
                                        };

                                        prvDispatcher.DoEvents();

                                        if (log(item) == false)
                                        {
                                            // Error here marks a stop by the callback, not a
                                            // device fault, so it queues no Reconnect.
                                            result = OperationResult.Error;
                                            break;
                                        }
                                    }
                                }
                                Program.Logger.AddLog("SSR_GetGeneralLogData Successfull", Solmevel.LoggingLevel.Debug);
                                // A loop that finishes without a stop counts as Success, even when
                                // no record matched the filter.
                                if (result != OperationResult.Error)
                                    result = OperationResult.Success;
                            }
                            else
                            {
                                int idwErrorCode = 0;
                                this.prvFace.GetLastError(ref idwErrorCode);
                                // A failed bulk read with error code 0 is treated as an empty log
                                // and reported as Success; any other code gives TimeOut.
                                if (idwErrorCode == 0)
                                {
                                    Program.Logger.AddLog("NoDataAvailable", Solmevel.LoggingLevel.Debug);
                                    result = OperationResult.Success;
                                }
                                else
                                {
                                    result = OperationResult.TimeOut;
                                }
                            }
                        }
                        finally
                        {
                            // Re-enabled on the read, failure and exception paths, so the device is
                            // never left disabled once it was disabled here.
                            this.prvFace.EnableDevice(0, true);
                        }
                    }
                    else
                    {
                        // Disabling failed, so nothing was read and nothing needs re-enabling.
                        result = OperationResult.TimeOut;
                    }
                }, items);
                // Only TimeOut queues Reconnect; Error and Success leave the connection as it is.
                if (result == OperationResult.TimeOut)
                {
                    this.Reconnect();
                }
                return result;
            }
            else
            {
                this.Reconnect();
                return OperationResult.NotConnected;
            }
        }
    }
}
