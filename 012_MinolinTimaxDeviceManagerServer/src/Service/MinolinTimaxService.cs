/*
 * Runs as a service that manages networked Timax attendance devices through the TimaxDev SDK, and
 * exposes device operations over a WCF named-pipe endpoint. Every call into the SDK object,
 * including its creation in OnStart, goes through one Dispatcher. Each WCF operation runs on
 * Task.Run, finds the device by ID in Setting.Instance.Devices and maps the SDK ResultCode to a
 * result object, marking the device Disconnected on most failures. Attendance records reach the
 * databases in two ways: the SDK's online-traffic callback stores one record at a time, and a
 * one-shot scheduled timer downloads records from each Connected device. Both insert only rows
 * that are not already present, and they mark records on the device only after committing. A
 * second one-shot timer probes every device and updates its ConnectionState, which the scheduled
 * download depends on, and the Tcp callback also updates that state from connection messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Solmevel.ServiceProcess;
using Minolin.Timax.DeviceManager.Server.Common;
using System.Threading;
using System.Threading.Tasks;
using Solmevel.Threading;
using System.Data.SqlClient;
using TimaxDev;
using System.Net;
using Minolin.Timax.DeviceManager.Server.UI.Model;
using Solmevel;
using Solmevel.ServiceModel;
using System.Xml;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text.RegularExpressions;

namespace Minolin.Timax.DeviceManager.Server.Service
{
	/// <summary>
	/// TimaxPlus Manager Service class.
	/// </summary>
	public class MinolinTimaxService : WcfHostedService<ITimaxWcfService,NetNamedPipeBinding>,ITimaxWcfService
    {
        #region Fields
        /// <summary>
        /// Built lazily on the first Tcp callback. Matches connection messages of the form
        /// "&lt;words&gt; IP &lt;words&gt;: &lt;dotted digits&gt;" and captures the address in the
        /// IP group.
        /// </summary>
        static Regex IPRegex;
        /// <summary>
        /// Built together with IPRegex. Matches "&lt;words&gt; Disconnected: &lt;dotted digits&gt;"
        /// and is tried only when IPRegex finds no match.
        /// </summary>
        static Regex IPRegexDis;

        /// <summary>
        /// کتابخانه سمت تایمکس
        /// </summary>
        TimaxDev.CCommands prvTimax;

        /// <summary>
        /// زمان مرگ ارتباط
        /// </summary>
        const int TimaxTimeout = 2000;

        /// <summary>
        /// پورت دستگاه های تایمکس
        /// </summary>
        const int TimaxPort = 1000;

        /// <summary>
        /// تعداد تکرار ارسال دستور
        /// </summary>
        const int TimaxRetry = 3;

        /// <summary>
        /// تایمر
        /// </summary>
        System.Threading.Timer prvTimer;

        /// <summary>
        /// تایمر بررسی وضعیت دستگاه‌ها
        /// </summary>
        System.Threading.Timer prvCheckTimer;

        /// <summary>
        /// Dispatcher
        /// </summary>
        Dispatcher prvDispatcher;
        #endregion

        #region Ctor
        /// <summary>
        /// default constructor.
        /// </summary>
        public MinolinTimaxService()
        {
            ServiceName = "MinolinTimaxPlusManament";
            // Created once per service instance with an STA apartment. OnStart creates prvTimax
            // through it and every later SDK call goes through its Invoke, so all SDK access
            // shares this one dispatcher.
            prvDispatcher = Dispatcher.Create(ApartmentState.STA, ThreadPriority.Normal);
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// رخداد‌های دریافت تردد آنلاین
        /// </summary>
        /// <param name="data"></param>
        /// <param name="ins"></param>
        public void OnlineTraffic(string data, string ins)
        {
            // Declared outside the try so the finally block can close whichever connection is
            // still open. Each one is set back to null after its commit to show it is already
            // closed.
            SqlConnection datacn = null, timecn = null;
            SqlTransaction datast = null, timest = null;

            try
            {
                IPv4 ip = IPv4.Parse(ins);
                // Addresses are compared as UInt32 values. A device without an address gives null
                // and never matches, and a record from an unknown address is dropped without
                // logging or marking.
                var device = Setting.Instance.Devices.FirstOrDefault(n => n.IPAddress?.ToUInt32() == ip.ToUInt32());
                if (device == null)
                    return;
                // Each database is optional. The center and time stores are opened, each with its
                // own transaction, only when configured, so either, both or neither may receive
                // the record.
                if (Setting.Instance.CenterHasDatabase)
                {
                    datacn = new SqlConnection(Setting.Instance.CenterConnectionString);
                    try
                    {
                        datacn.Open();
                    }
                    catch (Exception ex)
                    {
                        // Returning here leaves the record neither stored nor marked, so it stays
                        // unmarked on the device.
                        this.Log(LoggingLevel.Error, "Time Database connection faild:", ex);
                        return;
                    }
                    datast = datacn.BeginTransaction();
                }
                if (Setting.Instance.TimeHasDatabase)
                {
                    timecn = new SqlConnection(Setting.Instance.TimeConnectionString);
                    try
                    {
                        timecn.Open();
                    }
                    catch (Exception ex)
                    {
                        // The center connection opened above is closed before returning. Nothing
                        // has been written yet, so its empty transaction is simply discarded.
                        this.Log(LoggingLevel.Error, "Time Database connection faild:", ex);
                        if (Setting.Instance.CenterHasDatabase)
                        {
                            datacn.Close();
                        }
                        return;
                    }
                    timest = timecn.BeginTransaction();
                }
                // TTraffic parses the raw record text, and its fields are copied into an
                // AttendanceLog tied to the matched device's ID. Each store inserts the log only
                // when its Exists check returns false, so a record delivered twice is stored once.
                var traffic = new TTraffic(data);
                var tran = new AttendanceLog
                {
                    DateTime = traffic.DateTime,
                    TrafficType = traffic.TType,
                    DeviceID = device.DeviceID.Value,
                    UserID = traffic.UserID,
                    VerifyMode = traffic.VMode
                };

                if (Setting.Instance.TimeHasDatabase)
                {
                    if (!Utility.TimeExists(tran, timecn, timest))
                    {
                        Utility.TimeInsert(tran, timecn, timest);
                    }
                }
                if (Setting.Instance.CenterHasDatabase)
                {
                    if (!Utility.CenterExists(tran, datacn, datast))
                    {
                        Utility.CenterInsert(tran, device.Name, datacn, datast);

                    }
                }
                // The time transaction commits before the center one. If the center commit throws,
                // the time rows stay committed while the record stays unmarked, and a later
                // delivery then passes the time Exists check without making a second row.
                if (Setting.Instance.TimeHasDatabase)
                {
                    timest.Commit();
                    timecn.Close();
                    timecn = null;
                }
                if (Setting.Instance.CenterHasDatabase)
                {
                    datast.Commit();
                    datacn.Close();
                    datacn = null;
                }
                // The device is asked to mark the record only after both commits, through the
                // shared dispatcher. The mark result is only logged and does not affect the stored
                // rows.
                prvDispatcher.Invoke(() =>
                {
                    CUDP.ResultCode resMark = prvTimax.MarkRecordByUNIC(traffic.TrafficID, device.IPAddress.Value.ToString(),
                        TimaxPort, true, TimaxTimeout, TimaxRetry);
                    this.Log(LoggingLevel.Verbose, ConvertResult(resMark, device.IPAddress.Value.ToString()));
                });
            }
            catch (Exception ex)
            {
                this.Log(LoggingLevel.Error, "Online traffic Failed:", ex);
            }
            finally
            {
                // A non-null connection here means the method left before that connection's
                // commit, through an exception or an early return. Closing the connection discards
                // its uncommitted transaction.
                if (datacn != null)
                {
                    datacn.Close();
                }
                if (timecn != null)
                {
                    timecn.Close();
                }
            }

        }

        /// <summary>
        /// رخداد‌های مربوط به ثبت آنلاین تردد
        /// </summary>
        /// <param name="data">محتوای داده</param>
        /// <param name="serverMode">نوع داده </param>
        /// <param name="pID">پکت آی دی</param>
        /// <param name="command">دستور</param>
        /// <param name="deviceIP">آدرس مبدا</param>
        public void ServerMode(byte[] data, CUDP.ServerModeDataType serverMode, ulong? pID, CUDP.ServerModeCommand command, string deviceIP)
        {
        }

        /// <summary>
        /// روخداد ارتباط ودستگاه
        /// </summary>
        /// <param name="deviceInfo"></param>
        public void Tcp(string deviceInfo)
        {
            // Both patterns are static, so they are shared by all instances and created on first
            // use.
            if (IPRegex == null)
            {
                IPRegex = new Regex(@"[\s\w]+IP[\s\w]+:\s*(?<IP>[\d\.]+)\s*");
                IPRegexDis = new Regex(@"[\s\w]+Disconnected\s*:\s*(?<IP>[\d\.]+)\s*");
            }
            this.Log(LoggingLevel.Verbose, $"ConnectionEventTimax TCP F {deviceInfo}");
            //Match the regular expressions pattern against a text string.
            var m = IPRegex.Matches(deviceInfo);
            var work = string.Empty;
            IPv4? IP = null, IPDis = null;
            // Only the first match is used. A message that matches the connect pattern is never
            // tested against the disconnect pattern, and if the captured text fails IPv4.TryParse
            // the address stays null and no device changes.
            if (m.Count > 0)
            {
                if (m[0].Groups.Count > 0)
                {
                    work = m[0].Groups["IP"].Value.Trim();
                    if (IPv4.TryParse(work, out var ip))
                        IP = ip;
                }
            }
            else
            {
                m = IPRegexDis.Matches(deviceInfo);
                if (m.Count > 0)
                {
                    if (m[0].Groups.Count > 0)
                    {
                        work = m[0].Groups["IP"].Value.Trim();
                        if (IPv4.TryParse(work, out var ip))
                            IPDis = ip;
                    }
                }
            }
            this.Log(LoggingLevel.Verbose, $"ConnectionEventTimax IP IPSplit {work}");
            // Device addresses are compared as nullable IPv4 values. The state is saved only when
            // it actually changes, so repeated connect messages cause no writes.
            if (IP != null && Setting.Instance.Devices.Any(n => n.IPAddress == IP))
            {
                var dev = Setting.Instance.Devices.First(n => n.IPAddress == IP);
                if (dev.ConnectionState != ConnectionState.Connected)
                {
                    dev.ConnectionState = ConnectionState.Connected;
                    Setting.Instance.SaveData();
                }
            }
            // A disconnect message moves only a Connected device to Disconnected. A device in the
            // Unknown state is left as it is.
            if (IPDis != null && Setting.Instance.Devices.Any(n => n.IPAddress == IPDis))
            {
                var dev = Setting.Instance.Devices.First(n => n.IPAddress == IPDis);
                if (dev.ConnectionState == ConnectionState.Connected)
                {
                    dev.ConnectionState = ConnectionState.Disconnected;
                    Setting.Instance.SaveData();
                }
            }
        }
        #endregion

        #region Public ITimaxWcfService Implementation
        /// <summary>
        /// بررسی قطع و وصل بودن دستگاه و اتصال مجدد در صورت نیاز
        /// </summary>
        /// <param name="deviceID">شماره دستگاه</param>
        public Task CheckAndReconnect(int deviceID)
        {
            // Runs on the thread pool so that both the WCF caller and TIMER_CheckDevices receive a
            // Task. The SDK call inside still waits on prvDispatcher.Invoke.
            return Task.Run(() =>
            {
                var device = Setting.Instance.Devices.FirstOrDefault(n => n.DeviceID == deviceID);
                if (device != null && device.IPAddress != null)
                {
                    // Preset to ok and overwritten inside the delegate. The code reads it right
                    // after Invoke returns, so it relies on Invoke finishing the delegate first.
                    var result = CUDP.ResultCode.ok;
                    prvDispatcher.Invoke(() =>
                    {
                        // ShowDatabaseIcon serves as the liveness probe. Its first argument is
                        // only the Seconds component of the CheckConnection period plus 2, cast to
                        // byte: a 30-second period gives 32, while a one-minute period has Seconds
                        // 0 and gives 2.
                        result = prvTimax.ShowDatabaseIcon((byte)(Properties.Settings.Default.CheckConnection.Seconds + 2), device.IPAddress.Value.ToString(), TimaxPort,
                            true, TimaxTimeout, TimaxRetry);

                    });

                    // The new state is set in memory only; unlike Tcp, this method does not call
                    // SaveData. Only a failed probe is logged.
                    if (result == CUDP.ResultCode.ok)
                    {
                        device.ConnectionState = ConnectionState.Connected;
                    }
                    else
                    {
                        device.ConnectionState = ConnectionState.Disconnected;
                        this.Log(LoggingLevel.Verbose, ConvertResult(result, device.IPAddress.Value.ToString(), memberName: nameof(CheckAndReconnect)));
                    }
                }
                else if (device == null)
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Not Find");
                }
                else
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Do not Have IP Address");

                }
            });
        }
        /// <summary>
        /// پاک کردن رخدادها در دستگاه
        /// </summary>
        /// <param name="deviceID">شماره دستگاه</param>
        /// <returns>نتیجه عملیات</returns>
        public Task<OperationResultData> ClearLogs(int deviceID)
        {
            // Uses the same lookup as the other device operations. A missing device, or one with
            // no address, returns Error without contacting anything.
            return Task.Run(() =>
            {
                var device = Setting.Instance.Devices.FirstOrDefault(n => n.DeviceID == deviceID);
                if (device != null && device.IPAddress != null)
                {
                    var result = CUDP.ResultCode.ok;
                    prvDispatcher.Invoke(() =>
                    {
                        result = prvTimax.ClearLogData(device.IPAddress.Value.ToString(), TimaxPort,
                            true, TimaxTimeout, TimaxRetry);
                    });
                    if (result == CUDP.ResultCode.ok)
                    {
                        return new OperationResultData { Result = OperationResult.Success };
                    }
                    // Any non-ok result, not only a timeout, marks the device Disconnected until a
                    // probe or a Tcp message sets it back.
                    device.ConnectionState = ConnectionState.Disconnected;
                    this.Log(LoggingLevel.Verbose, ConvertResult(result, device.IPAddress.Value.ToString(), memberName: nameof(ClearLogs)));
                    return new OperationResultData { Result = OperationResult.Error };
                }
                else if (device == null)
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Not Find");
                    return new OperationResultData { Result = OperationResult.Error };
                }
                else
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Do not Have IP Address");
                    return new OperationResultData { Result = OperationResult.Error };
                }
            });
        }

        /// <summary>
        /// دریافت زمان دستگاه
        /// </summary>
        /// <param name="deviceID">شماره دستگاه</param>
        /// <returns>زمان بازگشتی</returns>
        public Task<DeviceDateTimeResult> GetDeviceDateTime(int deviceID)
        {
            return Task.Run(() =>
            {
                var device = Setting.Instance.Devices.FirstOrDefault(n => n.DeviceID == deviceID);
                if (device != null && device.IPAddress != null)
                {
                    // GetDate fills day, month and year by ref, but they are read in another order
                    // below: the value returned in day becomes the year, month the month, and year
                    // the day of the month.
                    int day = 0, month = 0, year = 0;
                    int hour = 0, minute = 0, second = 0;
                    var result = CUDP.ResultCode.ok;
                    prvDispatcher.Invoke(() =>
                    {
                        result = prvTimax.GetDate(device.IPAddress.Value.ToString(), TimaxPort,
                            true, TimaxTimeout, TimaxRetry, ref day, ref month, ref year);
                    });
                    if (result == CUDP.ResultCode.ok)
                    {
                        // Each value is read as binary-coded decimal: its hex digits are parsed as
                        // decimal digits, so 0x12 formats as "12" and parses to 12. The year is
                        // built by putting "20" in front of the two hex digits of day. Hex digits
                        // A to F, or an out-of-range day or month, make this line throw inside the
                        // Task.
                        DateTime date = new DateTime(int.Parse("20" + day.ToString("X2")), int.Parse(month.ToString("X")), int.Parse(year.ToString("X")));

                        // The time is read in a second SDK call only after the date read
                        // succeeded. A failure in either step falls through to the shared error
                        // handling below.
                        prvDispatcher.Invoke(() =>
                        {
                            result = prvTimax.GetTime(device.IPAddress.Value.ToString(), TimaxPort,
                            true, TimaxTimeout, TimaxRetry, ref hour, ref minute, ref second);
                        });
                        if (result == CUDP.ResultCode.ok)
                        {

                            // Hours, minutes and seconds are decoded the same way, for example
                            // hour 0x09 gives 9, and are added to the date.
                            return new DeviceDateTimeResult
                            {
                                Result = OperationResult.Success,
                                Time = date.Add(new TimeSpan(int.Parse(hour.ToString("X")), int.Parse(minute.ToString("X")), int.Parse(second.ToString("X"))))
                            };

                        }
                    }
                    if (result != CUDP.ResultCode.ok)
                    {
                        device.ConnectionState = ConnectionState.Disconnected;
                        this.Log(LoggingLevel.Verbose, ConvertResult(result, device.IPAddress.Value.ToString(), memberName: nameof(GetDeviceDateTime)));
                    }
                    return new DeviceDateTimeResult { Result = OperationResult.Error };
                }
                else if (device == null)
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Not Find");
                    return new DeviceDateTimeResult { Result = OperationResult.Error };
                }
                else
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Do not Have IP Address");
                    return new DeviceDateTimeResult { Result = OperationResult.Error };

                }

            });
        }
        /// <summary>
        /// دریافت رخداد های دستگاه
        /// </summary>
        /// <param name="deviceID">شماره دستگاه</param>
        /// <param name="onlyNewTraffic">فقط جدید باشد</param>
        /// <param name="fromDate">شروع تاریخ</param>
        /// <param name="toDate">پایان تاریخ</param>
        /// <returns>تعداد رخداد های بازگشتی</returns>
        public Task<DeviceLogsResult> GetDeviceLogs(int deviceID, bool onlyNewTraffic, DateTime? fromDate, DateTime? toDate)
        {
            return Task.Run(() =>
            {
                var device = Setting.Instance.Devices.FirstOrDefault(n => n.DeviceID == deviceID);
                // Assigned on every branch and returned at the end. Count reports how many records
                // the device sent, even when the result is Error.
                DeviceLogsResult result = null;
                if (device != null && device.IPAddress != null)
                {
                    // Initialized so that Count can be read on every branch; GetLogData replaces
                    // it through its out parameter.
                    List<string> lsTraffics = new List<string>();
                    int LastBlockDownload = 0;
                    this.Log(LoggingLevel.Verbose, $"Get Traffic From Device Just new : {onlyNewTraffic} From : {fromDate} To : {toDate}");
                    CUDP.ResultCode res = CUDP.ResultCode.ok;
                    prvDispatcher.Invoke(() =>
                    {
                        // Null dates fall back to the fixed bounds written here, with the lower
                        // year taken from the TimaxTimeout constant.
                        res = prvTimax.GetLogData(onlyNewTraffic, fromDate ?? new DateTime(TimaxTimeout, 1, 1), toDate ?? new DateTime(2080, 1, 1),
                            device.IPAddress.Value.ToString(),
                            TimaxPort, true, TimaxTimeout, TimaxRetry, out lsTraffics, 0, out LastBlockDownload);
                    });
                    if (res == CUDP.ResultCode.ok)
                    {
                        try
                        {
                            int count = 0;
                            // FileMode.Create truncates Utility.TempFile, so each call replaces
                            // the previous download's file. FileShare.None keeps other openers out
                            // while it is written.
                            using (var fs = new FileStream(Utility.TempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                var str = new StreamWriter(fs);
                                this.Log(LoggingLevel.Verbose, $"result log Count : {lsTraffics.Count}");
                                lsTraffics.ForEach(n =>
                                {
                                    TTraffic traffic = new TTraffic(n);
                                    this.Log(LoggingLevel.Verbose, $"result log {n}");

                                    var tran = new AttendanceLog
                                    {
                                        DateTime = traffic.DateTime,
                                        TrafficType = traffic.TType,
                                        DeviceID = device.DeviceID.Value,
                                        UserID = traffic.UserID,
                                        VerifyMode = traffic.VMode
                                    };
                                    // With JustNormalTraffic set, every record's type is forced to
                                    // General before writing, whatever the device reported.
                                    if (Properties.Settings.Default.JustNormalTraffic)
                                    {
                                        tran.TrafficType = AttendanceType.General;
                                    }
                                    try
                                    {
                                        // Both the writer and the file stream are flushed after
                                        // each record, so count covers only records already pushed
                                        // to the file.
                                        Utility.Write(tran, str);
                                        str.Flush();
                                        fs.Flush();
                                        count++;

                                    }
                                    catch (Exception ex)
                                    {
                                        this.Log(LoggingLevel.Verbose, "Faild to write logs", ex);
                                        // A record that is not in the file stays unmarked, so a
                                        // later download gets it again.
                                        return;
                                    }
                                    // A record is marked only if it was written, the caller asked
                                    // for new traffic only, and the device has not marked it
                                    // already. The mark goes through the dispatcher, and its
                                    // result overwrites res but only feeds the log.
                                    if (onlyNewTraffic && !traffic.IsMark)
                                    {
                                        prvDispatcher.Invoke(() =>
                                        {
                                            res = prvTimax.MarkRecordByUNIC(traffic.TrafficID, device.IPAddress.Value.ToString(),
                                            TimaxPort, true, TimaxTimeout, TimaxRetry);
                                        });
                                        this.Log(LoggingLevel.Verbose, ConvertResult(res, device.IPAddress.Value.ToString(), "Mark Record By UNIC", nameof(GetDeviceLogs)));
                                    }

                                });
                            }
                            // Success needs every record written. One failed write makes the whole
                            // result Error while Count still reports the total received: 10
                            // received and 9 written gives Error with Count 10.
                            if (lsTraffics.Count == count)
                            {
                                result = new DeviceLogsResult { Result = OperationResult.Success, Count = lsTraffics.Count };
                            }
                            else
                            {
                                result = new DeviceLogsResult { Result = OperationResult.Error, Count = lsTraffics.Count };
                            }

                        }
                        catch (Exception ex)
                        {
                            this.Log(LoggingLevel.Error, "Download traffic Failed:", ex);
                            result = new DeviceLogsResult { Result = OperationResult.Error, Count = lsTraffics.Count };
                        }
                    }
                    else
                    {
                        this.Log(LoggingLevel.Verbose, ConvertResult(res, device.IPAddress.Value.ToString(), memberName: nameof(GetDeviceLogs)));
                        result = new DeviceLogsResult { Result = OperationResult.Error, Count = lsTraffics.Count };
                    }
                }
                else if (device == null)
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Not Find");
                    result = new DeviceLogsResult { Result = OperationResult.Error, Count = 0 };

                }
                else
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Do not Have IP Address");
                    result = new DeviceLogsResult { Result = OperationResult.Error, Count = 0 };

                }
                return result;
            });
        }

        /// <summary>
        /// دریافت وضعیت دستگاه‌ها
        /// </summary>
        /// <returns>وضعیت دستگاه ها</returns>
        public Task<DeviceStatesResult> GetDeviceStates()
        {
            // Answers synchronously from the in-memory device list without contacting any device,
            // so states are only as fresh as the last probe, Tcp message or failed operation.
            // Devices lacking an ID or an address are left out.
            return Task.FromResult(
                 new DeviceStatesResult
                 {
                     Result = OperationResult.Success,
                     DevciceStatus = Setting.Instance.Devices.Where(n => n.DeviceID != null && n.IPAddress != null).Select(n => new DeviceStateInfo
                     {
                         ConnectionState = n.ConnectionState,
                         DeviceID = n.DeviceID.Value,
                         IPAddress = n.IPAddress.Value
                     }).ToArray()
                 });
        }

        /// <summary>
        /// تنظیم زمان دستگاه
        /// </summary>
        /// <param name="deviceID">شماره دستگاه</param>
        /// <param name="dateTime">زمان مورد نظر</param>
        /// <returns>نتیجه عملیات</returns>
        public Task<OperationResultData> SetDeviceDateTime(int deviceID, DateTime dateTime)
        {
            return Task.Run(() =>
            {
                var device = Setting.Instance.Devices.FirstOrDefault(n => n.DeviceID == deviceID);
                if (device != null && device.IPAddress != null)
                {
                    // The device takes binary-coded decimal values, so each value's decimal digits
                    // are reparsed as hex. The year keeps only its last two digits, so a year
                    // ending in 25 is sent as 0x25 = 37, and a year below 1000 makes Substring
                    // throw.
                    int year = Convert.ToInt32(dateTime.Year.ToString().Substring(2, 2), 16);
                    int month = Convert.ToInt32(dateTime.Month.ToString(), 16);
                    // Day 31 becomes 0x31 = 49, and month 12 becomes 0x12 = 18.
                    int day = Convert.ToInt32(dateTime.Day.ToString(), 16);
                    var result = CUDP.ResultCode.ok;
                    prvDispatcher.Invoke(() =>
                   {
                       this.Log(LoggingLevel.Verbose, $"Set Date year:{dateTime.Year} month:{dateTime.Month} Day:{dateTime.Day}");
                       // DayOfWeek is passed as its enum value, from 0 for Sunday through 6 for
                       // Saturday.
                       result = prvTimax.SetDate(year, month, day, (int)dateTime.DayOfWeek,
                            device.IPAddress.Value.ToString(), TimaxPort,
                            true, TimaxTimeout, TimaxRetry);
                       this.Log(LoggingLevel.Verbose, $"Set Date result: {result}");

                   });
                    // The time is set only after the date succeeded. Either failure ends in the
                    // shared error branch below.
                    if (result == CUDP.ResultCode.ok)
                    {
                        // Uses the same conversion as the date, so hour 23 is sent as 0x23 = 35.
                        int hour = Convert.ToInt32(dateTime.TimeOfDay.Hours.ToString(), 16);
                        int minute = Convert.ToInt32(dateTime.TimeOfDay.Minutes.ToString(), 16);
                        int second = Convert.ToInt32(dateTime.TimeOfDay.Seconds.ToString(), 16);
                        prvDispatcher.Invoke(() =>
                       {

                           // A 100 ms pause on the dispatcher separates the SetDate and SetTime
                           // commands sent to the same device.
                           Thread.Sleep(100);
                           this.Log(LoggingLevel.Verbose, $"Set Time Hours:{ dateTime.TimeOfDay.Hours} Minutes:{dateTime.TimeOfDay.Minutes} Seconds:{dateTime.TimeOfDay.Seconds}");
                           result = prvTimax.SetTime(hour, minute, second,
                           device.IPAddress.Value.ToString(), TimaxPort,
                           true, TimaxTimeout, TimaxRetry);
                       });
                        if (result == CUDP.ResultCode.ok)
                        {
                            return new OperationResultData { Result = OperationResult.Success };
                        }
                    }
                    if (result != CUDP.ResultCode.ok)
                    {
                        // The state is changed only in memory, as in the other operations, and the
                        // failing result code is logged under this method's name.
                        device.ConnectionState = ConnectionState.Disconnected;
                        this.Log(LoggingLevel.Verbose, ConvertResult(result, device.IPAddress.Value.ToString(), memberName: nameof(SetDeviceDateTime)));
                    }
                    return new OperationResultData { Result = OperationResult.Error };
                }
                else if (device == null)
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Not Find");
                    return new OperationResultData { Result = OperationResult.Error };
                }
                else
                {
                    this.Log(LoggingLevel.Verbose, $"Device by ID:{deviceID} Do not Have IP Address");
                    return new OperationResultData { Result = OperationResult.Error };

                }
            });
        }
        #endregion

        #region Callbacks 

        protected override void GetWcfSettings(out string baseAddress, out ServiceOptions serviceOptions)
        {
            // Message, buffer and reader quotas are set to their maximums, so no size quota limits
            // a request or reply. Exception details are included in faults, and metadata is not
            // published.
            serviceOptions = new ServiceOptions()
            {
                IncludeExceptionDetail = true,
                EnableMetaData = false,
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
            // The base address comes from the EndPointName setting. The binding is
            // NetNamedPipeBinding, as given in the class's generic arguments.
            baseAddress = Properties.Settings.Default.EndPointName;
        }
        #endregion

        #region OnxStart and OnStop
        /// <summary>
        /// x when service starts, OnStart method is called.
        /// </summary>
        /// <param name="args">Start arguments.</param>
        protected override void OnStart(string[] args)
        {
            // Created without a due time, so it stays idle until a Change call below or in
            // TIMER_SynchronizeTraffic starts it.
            prvTimer = new System.Threading.Timer(TIMER_SynchronizeTraffic);
            //Initialize Timax SDK
            try
            {
                prvDispatcher.Invoke(() =>
                {
                    // The SDK is given ServerPort - 1 as its port, and OnlineTraffic, ServerMode
                    // and Tcp as its callbacks. If creation throws, the error is logged and
                    // start-up continues with prvTimax unset.
                    prvTimax = new CCommands(CUDP.ProtocolType.TIMAX_LAN, Setting.Instance.ServerPort - 1,
                    OnlineTraffic, ServerMode, Tcp);
                });
            }
            catch (Exception ex)
            {
                this.Log(LoggingLevel.Error, "Create Timax SDK Exception", ex);
            }
            // Every stored state is reset to Unknown and saved. Until a probe or a Tcp message
            // says otherwise, no device counts as Connected and the scheduled download skips all
            // devices.
            foreach (var item in Setting.Instance.Devices) {
                item.ConnectionState = Common.ConnectionState.Unknown;
            }

            Setting.Instance.SaveData();

            // The download scheduler starts only when both a schedule and a database are
            // configured.
            if (Setting.Instance.HasSchedule && Setting.Instance.HasDatabase)
            {
                this.Log(LoggingLevel.Verbose, "Starting Scheduler...");
                try
                {
                    // The GetNextSchedule value is multiplied by 10000 to make ticks, so it is
                    // taken as milliseconds. For example, 60000 gives 600,000,000 ticks, which is
                    // one minute, and the timer fires once after that.
                    TimeSpan ts = new TimeSpan(Setting.GetNextSchedule() * 10000);
                    this.Log(LoggingLevel.Verbose, $"Scheduled Task. Download Traffic Next: {ts}");
                    prvTimer.Change((long)ts.TotalMilliseconds, Timeout.Infinite);
                }
                catch (Exception ex)
                {
                    this.Log(LoggingLevel.Error, "Loading Settings Failed", ex);
                }
                this.Log(LoggingLevel.Verbose, "Done.");
            }

            this.Log(LoggingLevel.Verbose, "Starting Check Device State Timer...");
            // One-shot like the scheduler: each run probes every device and then schedules the
            // next run one CheckConnection period later.
            prvCheckTimer = new System.Threading.Timer(TIMER_CheckDevices);
            // A zero due time makes the first probe run right away on a pool thread.
            prvCheckTimer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
            
            // The base start runs last, after the SDK and both timers are in place.
            base.OnStart(args);
        }

        /// <summary>
        /// Device-state probe: CheckAndReconnect for every device that has an ID and an address.
        /// </summary>
        public void TIMER_CheckDevices(object data)
        {
            try
            {
                // WaitAll waits until every probe has finished. If any probe threw, the wait
                // throws an AggregateException, which is caught below.
                Task.WaitAll(Setting.Instance.Devices.Where(n => n.DeviceID != null && n.IPAddress != null)
                    .Select(n => CheckAndReconnect(n.DeviceID.Value)).ToArray());
            }
            catch (Exception ex)
            {
                this.Log(LoggingLevel.Error, "Check Device State Exception", ex);
            }
            // Rescheduled after the catch, so a failed round still leads to the next one. The
            // CheckConnection period is counted from the end of this round, not from its start.
            prvCheckTimer.Change(Properties.Settings.Default.CheckConnection, Timeout.InfiniteTimeSpan);
        }

        public void TIMER_SynchronizeTraffic(object data)
        {
            // These variables are shared across the device loop. Each connection is nulled after
            // its commit, so the finally for each device closes only what that device left open.
            List<string> lsTraffics = new List<string>();
            int LastBlockDownload = 0;
            SqlConnection datacn = null, timecn = null;
            SqlTransaction datast = null, timest =null;

          
            foreach (var device in Setting.Instance.Devices)
            {
                    // Only Connected devices are polled; the rest are skipped until a probe or a
                    // Tcp message marks them Connected. GetLogData gets true for its new-traffic
                    // flag and the same fixed date bounds as GetDeviceLogs.
                    if (device.ConnectionState == Common.ConnectionState.Connected) {
                        CUDP.ResultCode res = CUDP.ResultCode.ok;
                        prvDispatcher.Invoke(() =>
                        {
                            res = prvTimax.GetLogData(true, new DateTime(TimaxTimeout, 1, 1), new DateTime(2080, 1, 1),
                                device.IPAddress.Value.ToString(),
                                TimaxPort, true, TimaxTimeout, TimaxRetry, out lsTraffics, 0, out LastBlockDownload);
                        });
                        if (res == CUDP.ResultCode.ok)
                        {
                            // An empty download opens no database connections.
                            if (lsTraffics.Count > 0)
                            {
                                try
                                {
                                    if (Setting.Instance.CenterHasDatabase)
                                    {
                                        datacn = new SqlConnection(Setting.Instance.CenterConnectionString);
                                        try
                                        {
                                            datacn.Open();
                                        }
                                        catch (Exception ex)
                                        {
                                            this.Log(LoggingLevel.Error, "Time Database connection faild:", ex);
                                            // continue moves on to the next device, and the
                                            // finally below still runs first.
                                            continue;
                                        }
                                        datast = datacn.BeginTransaction();
                                    }
                                    if (Setting.Instance.TimeHasDatabase)
                                    {
                                        timecn = new SqlConnection(Setting.Instance.TimeConnectionString);
                                        try
                                        {
                                            timecn.Open();
                                        }
                                        catch (Exception ex)
                                        {
                                            this.Log(LoggingLevel.Error, "Time Database connection faild:", ex);
                                            if (Setting.Instance.CenterHasDatabase)
                                            {
                                                datacn.Close();
                                            }
                                            continue;
                                        }
                                        timest = timecn.BeginTransaction();
                                    }
                                    // All of one device's records share one transaction per
                                    // database. If any insert throws, that device's batch is left
                                    // uncommitted and is discarded when the finally block closes
                                    // the connections.
                                    foreach (string item in lsTraffics)
                                    {
                                        var traffic = new TTraffic(item);
                                        var tran = new AttendanceLog
                                        {
                                            DateTime = traffic.DateTime,
                                            TrafficType = traffic.TType,
                                            DeviceID = device.DeviceID.Value,
                                            UserID = traffic.UserID,
                                            VerifyMode = traffic.VMode
                                        };
                                        if (Setting.Instance.TimeHasDatabase)
                                        {

                                            if (!Utility.TimeExists(tran, timecn, timest))
                                            {
                                                Utility.TimeInsert(tran, timecn, timest);
                                            }
                                        }
                                        if (Setting.Instance.CenterHasDatabase)
                                        {

                                            if (!Utility.CenterExists(tran, datacn, datast))
                                            {
                                                Utility.CenterInsert(tran, device.Name, datacn, datast);

                                            }
                                        }
                                    }
                                    if (Setting.Instance.TimeHasDatabase)
                                    {
                                        timest.Commit();
                                        timecn.Close();
                                        timecn = null;
                                    }
                                    if (Setting.Instance.CenterHasDatabase)
                                    {
                                        datast.Commit();
                                        datacn.Close();
                                        datacn = null;
                                    }
                                    // The records are marked only after both commits succeed, as in
                                    // OnlineTraffic; if an insert or a commit throws, they stay
                                    // unmarked and the next run collects them again.
                                    foreach (string item in lsTraffics)
                                        prvDispatcher.Invoke(() =>
                                        {
                                            // Each raw record is parsed again to get its
                                            // TrafficID, which is converted to a string and marked
                                            // through the dispatcher. The mark result is not
                                            // checked.
                                            prvTimax.MarkRecordByUNIC(new TTraffic(item).TrafficID.ToString(), device.IPAddress.Value.ToString(),
                                             TimaxPort, true, TimaxTimeout, TimaxRetry);
                                        });
                                }
                                catch (Exception ex)
                                {
                                    this.Log(LoggingLevel.Error, "Online traffic Failed:", ex);
                                }
                                finally
                                {
                                    if (datacn != null)
                                    {
                                        datacn.Close();
                                    }
                                    if (timecn != null)
                                    {
                                        timecn.Close();
                                    }
                                }
                            }
                        }
                    }
            }

            // The next run is scheduled after the loop, whatever happened for each device, using
            // the same millisecond-to-tick conversion as OnStart.
            TimeSpan ts = new TimeSpan(Setting.GetNextSchedule() * 10000);
            this.Log(LoggingLevel.Verbose, $"Scheduled Task. Next: {ts}");
            prvTimer.Change((long)ts.TotalMilliseconds, Timeout.Infinite);
            this.Log(LoggingLevel.Verbose, "Starting Scheduled Task.");
        }

        /// <summary>
        /// called before service stops
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // The flag is set before base.OnStop, so code reading Program.IsStopping sees the
                // stop already under way. An exception from the base stop is logged and not
                // rethrown.
                Program.IsStopping = true;
                this.Log(LoggingLevel.Verbose, "Stopping Device service...");
                base.OnStop();
            }
            catch (Exception ex)
            {
                this.Log(LoggingLevel.Error, "stop service faile.", ex);
            }
        }
        #endregion

        #region Method

        private string ConvertResult(CUDP.ResultCode resCall, string IP, string description = null, [CallerMemberName] string memberName = "")
        {
            // Builds a log line from the result code: ok reads as success, fail is reported as a
            // timeout, and duplicated, fpfull and flashfull each get their own wording. When
            // memberName is not passed, the compiler fills in the calling member's name.
            if (resCall == CUDP.ResultCode.ok)
                return $"{memberName} Success IP:{IP} Success description : {description}";
            else if (resCall == CUDP.ResultCode.fail)
                return $"{memberName} fail IP:{IP} Timeout description : {description}";
            else if (resCall == CUDP.ResultCode.duplicated)
                return $"{memberName} fail IP:{IP} Duplicated description : {description}";
            else if (resCall == CUDP.ResultCode.fpfull)
                return $"{memberName} fail IP:{IP} Fingerprint Full description : {description}";
            else if (resCall == CUDP.ResultCode.flashfull)
                return $"{memberName} fail IP:{IP} Flash Full description : {description}";

            // Any other code falls back to its enum name.
            return $"{memberName} fail IP:{IP} {resCall.ToString()} description : {description}";
        }

        #endregion
    }
}
