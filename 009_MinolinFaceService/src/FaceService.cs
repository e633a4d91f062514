/*
 * Runs a Windows service that moves attendance records from devices into a database.
 * PrepareService loads settings, opens a WCF host and starts one FaceItem per configured device.
 * The host's events (clear logs, read logs, device states, date and time, reconnect, device-list
 * reload) are answered from the shared prvDevices list. Records reach the database by per-event
 * inserts when real-time attendance is on, and by a scheduled full sync whose one-shot timer
 * re-arms from GetNextSchedule. A separate periodic export writes database rows to a text file.
 * Program.IsStopping, set on stop, is polled by the long loops so they end early.
 */
using Solmevel.ServiceModel;
using Solmevel.ServiceProcess;
using Minolin.Face.Socket;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Xml;

namespace Minolin.Face.Service {
    public class FaceService : ServiceBase {

        /// <summary>
        /// Current device wrappers; replaced as a whole by prvService_OnUpdateDevices, and null
        /// until PrepareService gets past settings loading.
        /// </summary>
        private List<FaceItem> prvDevices;
        private FaceServiceWCF prvService;
        /// <summary>
        /// Loaded once at start; the device-list reload reads a fresh copy only for its Devices.
        /// </summary>
        private Settings prvSettings;
        /// <summary>
        /// Both timers are one-shot: Change is always given Timeout.Infinite as period, so each
        /// callback must re-arm its own timer.
        /// </summary>
        private Timer prvTimer;
        /// <summary>
        /// Drives UpdateFile, the text export, every OnlineAttendancePeriod seconds.
        /// </summary>
        private Timer prvLogTimer;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.AutoLog = false;
            this.ServiceName = "MinolinFaceService";
            prvTimer = new Timer(TimerCallback);
            prvLogTimer = new Timer(UpdateFile);
        }

        private IContainer components = null;

        public FaceService() {
            InitializeComponent();
        }

        protected override void OnStart(string[] args) {
            PrepareService();
        }

        protected override void OnStop() {
            // Set before PrivateStop so timer callbacks and device loops already running see the
            // flag and stop early.
            Program.IsStopping = true;
            PrivateStop();
        }

        /// <summary>
        /// Scheduled full sync: reads the logs of each connected device and inserts those the
        /// database lacks.
        /// </summary>
        private void TimerCallback(object state) {
            if (!Program.IsStopping) {
                DbConnection xConn;
                var xNext = GetNextSchedule();
                Program.Logger.AddLog(string.Format("Scheduled Task. Next: {0}", xNext), Solmevel.LoggingLevel.Normal);
                // Re-armed before the sync runs, so the next due time is measured from now and a
                // long or failing sync still leaves the schedule armed.
                prvTimer.Change(xNext, Timeout.Infinite);
                Program.Logger.AddLog("Starting Scheduled Task.", Solmevel.LoggingLevel.Normal);
                if (prvSettings.IsOleDb) {
                    xConn = new OleDbConnection(prvSettings.GetConnectionString(false));
                } else {
                    xConn = new SqlConnection(prvSettings.GetConnectionString(false));
                }
                try {
                    // Only the server and database are logged, not the full connection string.
                    string xCS = xConn.DataSource + ";" + xConn.Database;
                    Program.Logger.AddLog("Openning Connection: '" + xCS + "'", Solmevel.LoggingLevel.Normal);
                    xConn.Open();
                    Program.Logger.AddLog("Done.", Solmevel.LoggingLevel.Normal);
                } catch (Exception ex) {
                    Program.Logger.AddLog("Failed:", ex, Solmevel.LoggingLevel.Normal);
                }
                // An open failure is only logged above; this check skips the whole sync in that
                // case.
                if (xConn.State == System.Data.ConnectionState.Open) {
                    try {
                        foreach (var xItem in prvDevices) {
                            if (xItem.ConnectionState == Face.Socket.ConnectionState.Connected) {
                                Program.Logger.AddLog("Syncronizing Device: '" + xItem.Device.Name + "' ...", Solmevel.LoggingLevel.Verbose);
                                // The callback runs once per record. A duplicate-key insert error
                                // returns true like a success, since the row already exists; any
                                // other failure or a stop request returns false.
                                if (xItem.GetAttendanceLogs(null, null, n => {
                                    if (Face.Service.Properties.Settings.Default.JustNormalTraffic) { n.InOutMode = InOutMode.Normal; }
                                    try {
                                        // The duplicate-key catch below covers a row added between
                                        // this check and the insert, such as one stored meanwhile
                                        // by item_OnAttendanceLog.
                                        if (!Utility.Exists(n, xConn)) {
                                            try {
                                                Utility.Insert(n, xItem.Device.Name, xConn);
                                            } catch (Exception ex) {
                                                if ((ex is SqlException || ex is OleDbException) && ex.Message.Contains("insert duplicate key")) {
                                                    Program.Logger.AddLog("Failed1: '" + xItem.Device.Name + "' ", ex, Solmevel.LoggingLevel.Normal);
                                                    return true;
                                                } else {
                                                    throw;
                                                }
                                            }
                                        }
                                    } catch (Exception ex) {
                                        Program.Logger.AddLog("Failed: '" + xItem.Device.Name + "' ", ex, Solmevel.LoggingLevel.Normal);
                                        return false;
                                    }
                                    if (Program.IsStopping) {
                                        return false;
                                    }
                                    return true;
                                }) == OperationResult.Success) {
                                    // Clearing runs only when GetAttendanceLogs returned Success,
                                    // so a failed read leaves the device logs in place.
                                    if (prvSettings.ClearOnExport) {
                                        Program.Logger.AddLog("Clearing Device.", Solmevel.LoggingLevel.Normal);
                                        if (xItem.ClearLogs() != OperationResult.Success) {
                                            Program.Logger.AddLog("Clearing Device Timeouted.", Solmevel.LoggingLevel.Normal);
                                        }
                                    }
                                    Program.Logger.AddLog("Done.", Solmevel.LoggingLevel.Verbose);
                                } else {
                                    Program.Logger.AddLog("Failed to get logs from Device'" + xItem.Device.Name + "'", Solmevel.LoggingLevel.Normal);
                                }
                            } else {
                                Program.Logger.AddLog("Device: '" + xItem.Device.Name + "'n is not connected. State: '" + xItem.ConnectionState.ToString() + "'", Solmevel.LoggingLevel.Normal);
                            }
                            // Checked after each device so a stop ends the loop between devices.
                            if (Program.IsStopping) { break; }
                        }
                    } finally {
                        // Closes the connection even when a device step throws.
                        xConn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Startup sequence. Handlers are attached before Open so the host never serves a request
        /// with no subscriber. A settings failure returns at once, leaving prvDevices null, the
        /// host unopened and no timer armed.
        /// </summary>
        private void PrepareService() {
            ServiceOptionsClass xServiceOptions = new Solmevel.ServiceModel.ServiceOptionsClass();
            xServiceOptions.IncludeExceptionDetail = true;
            xServiceOptions.EnableMetaData = false;
            BindingOptionsClass xBindingOptions = new Solmevel.ServiceModel.BindingOptionsClass();
            // Message, buffer and reader quotas are set to their maxima so size limits do not
            // reject large log transfers.
            xBindingOptions.MaxReceivedMessageSize = int.MaxValue;
            xBindingOptions.MaxBufferPoolSize = int.MaxValue;
            xBindingOptions.MaxBufferSize = int.MaxValue;
            xBindingOptions.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            prvService = new Face.Socket.FaceServiceWCF(true, Face.Service.Properties.Settings.Default.EndPointName, xBindingOptions, xServiceOptions);
            prvService.OnClearLogs += prvService_OnClearLogs;
            prvService.OnGetDeviceLogs += prvService_OnGetDeviceLogs;
            prvService.OnGetDeviceStates += prvService_OnGetDeviceStates;
            prvService.OnUpdateDevices += prvService_OnUpdateDevices;
            prvService.OnGetDeviceDateTime += prvService_OnGetDeviceDateTime;
            prvService.OnSetDeviceDateTime += prvService_OnSetDeviceDateTime;
            prvService.OnCheckAndReconnect += prvService_OnCheckAndReconnect;
            Program.Logger.AddLog("Loading Settings...", Solmevel.LoggingLevel.Normal);
            try {
                prvSettings = new Settings();
                prvSettings.LoadData();
                // Utility shares these settings; Initialize runs only after they are assigned.
                Utility.Settings = prvSettings;
                Utility.Initialize();
            } catch (Exception ex) {
                Program.Logger.AddLog("Loading Settings Failed", ex, Solmevel.LoggingLevel.Normal);
                return;
            }
            Program.Logger.AddLog("Loading Settings Completed.", Solmevel.LoggingLevel.Normal);
            // The export timer is armed only with a database, an ExportType above zero and a
            // positive period; the period is in seconds, so 30 gives a 30000 ms due time.
            if (prvSettings.HasDatabase) {
                if (Face.Service.Properties.Settings.Default.ExportType > 0) {
                    if (Face.Service.Properties.Settings.Default.OnlineAttendancePeriod > 0) {
                        prvLogTimer.Change(Face.Service.Properties.Settings.Default.OnlineAttendancePeriod * 1000, Timeout.Infinite);
                    }
                }
            }
            Program.Logger.AddLog("Starting Pipe...", Solmevel.LoggingLevel.Normal);
            // A failed host open is logged and startup continues, so devices and timers still run
            // without the pipe.
            try {
                prvService.Open();
            } catch (Exception ex) {
                Program.Logger.AddLog("Starting Pipe Failed.", ex, Solmevel.LoggingLevel.Normal);
            }
            Program.Logger.AddLog("Starting Devices...", Solmevel.LoggingLevel.Normal);
            prvDevices = prvSettings.Devices.Select(n => new Face.Service.FaceItem(n)).ToList();
            Program.Logger.AddLog("Real Time Attendance is active.", Solmevel.LoggingLevel.Normal);
            StartDevices(prvDevices);
            Program.Logger.AddLog("Done.", Solmevel.LoggingLevel.Normal);
            // The scheduler needs both a schedule and a database; the try catches exceptions from
            // GetNextSchedule, such as First finding no enabled day.
            if (prvSettings.HasSchedule && prvSettings.HasDatabase) {
                Program.Logger.AddLog("Starting Scheduler...", Solmevel.LoggingLevel.Normal);
                try {
                    prvTimer.Change(GetNextSchedule(), Timeout.Infinite);
                } catch (Exception ex) {
                    Program.Logger.AddLog("Loading Settings Failed", ex, Solmevel.LoggingLevel.Normal);
                }
                Program.Logger.AddLog("Done.", Solmevel.LoggingLevel.Normal);
            }
            Program.Logger.AddLog("Starting Check Device State Timer...", Solmevel.LoggingLevel.Normal);
        }

        /// <summary>
        /// A null DeviceID reconnects every device; an unknown ID does nothing.
        /// </summary>
        private void prvService_OnCheckAndReconnect(object sender, OnCheckAndReconnectEventArgs e) {
            if (e.DeviceID.HasValue) {
                var xDevice = prvDevices.FirstOrDefault(n => n.Device.DeviceID == e.DeviceID);
                if (xDevice != null) {
                    xDevice.CheckAndReconnect();
                }
            } else {
                foreach (var xDevice in prvDevices) {
                    xDevice.CheckAndReconnect();
                }
            }
        }

        /// <summary>
        /// An unknown device ID answers Error; the get-time and clear-logs handlers use the same
        /// lookup.
        /// </summary>
        private void prvService_OnSetDeviceDateTime(object sender, OnSetDeviceDateTimeEventArgs e) {
            var xDevice = prvDevices.FirstOrDefault(n => n.Device.DeviceID == e.DeviceID);
            if (xDevice != null) {
                e.ReturnValue = xDevice.SetDeviceDateTime(e.DateTime);
            } else {
                e.ReturnValue = OperationResult.Error;
            }
        }

        private void prvService_OnGetDeviceDateTime(object sender, OnGetDeviceDateTimeEventArgs e) {
            var xDevice = prvDevices.FirstOrDefault(n => n.Device.DeviceID == e.DeviceID);
            if (xDevice != null) {
                // The device time comes back through the out value and is copied to the event
                // args.
                e.ReturnValue = xDevice.GetDeviceDateTime(out DateTime? xTime);
                e.DateTime = xTime;
            } else {
                e.ReturnValue = OperationResult.Error;
            }
        }

        private void prvService_OnClearLogs(object sender, OnClearLogsEventArgs e) {
            var xDevice = prvDevices.FirstOrDefault(n => n.Device.DeviceID == e.DeviceID);
            if (xDevice != null) {
                e.ReturnValue = xDevice.ClearLogs();
            } else {
                e.ReturnValue = OperationResult.Error;
            }
        }

        /// <summary>
        /// Export pass: each pending traffic row is appended to the text file, then passed to
        /// UpdateTraffic. Every path re-arms prvLogTimer, a failed open included, so exporting
        /// keeps retrying.
        /// </summary>
        private void UpdateFile(object data) {
            DbConnection xConn;
            if (prvSettings.IsOleDb) {
                xConn = new OleDbConnection(prvSettings.GetConnectionString(false));
            } else {
                xConn = new SqlConnection(prvSettings.GetConnectionString(false));
            }
            try {
                xConn.Open();
            } catch (Exception ex) {
                Program.Logger.AddLog("Connection for online text log failed", ex, Solmevel.LoggingLevel.Normal);
                prvLogTimer.Change(Face.Service.Properties.Settings.Default.OnlineAttendancePeriod * 1000, Timeout.Infinite);
                return;
            }
            try {
                DataTable xTable;
                try {
                    // AddTextLog runs before UpdateTraffic, so a row whose write throws never
                    // reaches UpdateTraffic, and the exception ends the pass for the remaining
                    // rows.
                    xTable = Face.Socket.Utility.GetTraffics(xConn);
                    foreach (DataRow xRow in xTable.Rows) {
                        AddTextLog(xRow);
                        Face.Socket.Utility.UpdateTraffic(xRow, xConn);
                    }
                } catch (Exception ex) {
                    Program.Logger.AddLog("Attendance text log failed", ex, Solmevel.LoggingLevel.Normal);
                }
            } finally {
                xConn.Close();
            }
            prvLogTimer.Change(Face.Service.Properties.Settings.Default.OnlineAttendancePeriod * 1000, Timeout.Infinite);
        }

        /// <summary>
        /// Formats one traffic row by ExportType and appends it to AttendanceLogs.txt in the
        /// application folder. The columns must hold exactly int Date and Time, long CardID, byte
        /// InOutType and string DeviceName, or the casts throw. ExportType values other than 1, 2
        /// and 3 leave the text empty, so nothing is added.
        /// </summary>
        private void AddTextLog(DataRow row) {
            var xInfo = new StringBuilder();
            // Date is an int yyMMdd padded to six digits, so 90409 becomes "090409", and the year
            // is taken as 2000 plus yy. Time is an int HHmmss padded the same way, so 93005
            // becomes "093005", which is 09:30:05.
            string xDate = ((int)row["Date"]).ToString("D6");
            string xTime = ((int)row["Time"]).ToString("D6");
            DateTime xDT = new DateTime(2000 + int.Parse(xDate.Substring(0, 2)), int.Parse(xDate.Substring(2, 2)), int.Parse(xDate.Substring(4, 2)), int.Parse(xTime.Substring(0, 2)), int.Parse(xTime.Substring(2, 2)), int.Parse(xTime.Substring(4, 2)));
            // Cases 1 and 2 print this Shamsi date; case 3 prints the Gregorian one.
            Solmevel.Localization.ShamsiDate xSDate = Solmevel.Localization.ShamsiDate.FromGregorian(xDT);
            switch (Face.Service.Properties.Settings.Default.ExportType) {
                case 1:
                    // The card is zero-padded, then cut to its last four digits: 42 gives "0042"
                    // and 123456 gives "3456".
                    string xCardCode = ((long)row["CardID"]).ToString("D4");
                    if (xCardCode.Length > 4) { xCardCode = xCardCode.Substring(xCardCode.Length - 4); }
                    // Quoted fields: card, HHmm time, Shamsi yyMMdd, InOutType as two hex digits
                    // (10 gives "0A") and the trimmed device name.
                    xInfo.Append("\"").Append(xCardCode).Append("\",\"")
                        .Append(xDT.ToString("HHmm", Face.Socket.Utility.EnCulture)).Append("\",\"")
                        .Append(xSDate.Year.ToString("D4").Substring(2)).Append(xSDate.Month.ToString("D2")).Append(xSDate.Day.ToString("D2")).Append("\",\"")
                        .Append(((byte)row["InOutType"]).ToString("X2")).Append("\",\"")
                        .Append(((string)row["DeviceName"]).Trim()).AppendLine("\"");
                    break;
                case 2:
                    // Same cut with ten digits: 12345678901 gives "2345678901".
                    string xCardCode2 = ((long)row["CardID"]).ToString("D10");
                    if (xCardCode2.Length > 10) { xCardCode2 = xCardCode2.Substring(xCardCode2.Length - 10); }
                    // Quoted fields: card, HH:mm:ss, Shamsi yyyy/MM/dd, hex InOutType, a fixed
                    // "08" field and the device name.
                    xInfo.Append("\"").Append(xCardCode2).Append("\",\"")
                        .Append(xDT.ToString("HH:mm:ss", Face.Socket.Utility.EnCulture)).Append("\",\"")
                        .Append(xSDate.Year.ToString("D4")).Append('/').Append(xSDate.Month.ToString("D2")).Append('/').Append(xSDate.Day.ToString("D2")).Append("\",\"")
                        .Append(((byte)row["InOutType"]).ToString("X2")).Append("\",\"")
                        .Append("08").Append("\",\"")
                        .Append(((string)row["DeviceName"]).Trim()).AppendLine("\"");
                    break;
                case 3:
                    var xInOut = Face.Socket.Utility.ConvertInOut((byte)row["InOutType"]);
                    int xChk;
                    // Every mode other than Exit, Normal included, is written as code
                    // 1.
                    switch (xInOut) {
                        case Minolin.Face.Socket.InOutMode.Enter:
                            xChk = 1;
                            break;
                        case Minolin.Face.Socket.InOutMode.Exit:
                            xChk = 2;
                            break;
                        default:
                            xChk = 1;
                            break;
                    }
                    string xCardCode3 = ((long)row["CardID"]).ToString("D10");
                    if (xCardCode3.Length > 10) { xCardCode3 = xCardCode3.Substring(xCardCode3.Length - 10); }
                    var xDevice = prvDevices.FirstOrDefault(n => n.Device.Name.Equals(row["DeviceName"]));
                    // Unquoted fixed-width line: "31", Gregorian yyyyMMddHHmm without seconds, the
                    // code as "0001" or "0002", the ten-digit card, then fixed "0001" and "18".
                    xInfo.Append("31")
                        .Append(xDT.Year.ToString("D4")).Append(xDT.Month.ToString("D2")).Append(xDT.Day.ToString("D2")).Append(xDT.Hour.ToString("D2")).Append(xDT.Minute.ToString("D2"))
                        .Append(xChk.ToString("D4"))
                        .Append(xCardCode3)
                        .Append("0001")
                        .Append("18")
                        .AppendLine();
                    break;
            }
            // Appended per row, so rows written before a failure stay in the file.
            System.IO.File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "AttendanceLogs.txt", xInfo.ToString());
        }

        /// <summary>
        /// Real-time path: attached to each FaceItem when RealTimeAttendance is on, it stores one
        /// log per event on its own connection, opened and closed each time. Failures are logged
        /// here and not thrown back to the device.
        /// </summary>
        private void item_OnAttendanceLog(object sender, OnAttendanceLogEventArgs e) {
            if (Face.Service.Properties.Settings.Default.JustNormalTraffic) { e.Log.InOutMode = InOutMode.Normal; }
            if (prvSettings.HasDatabase) {
                // sender is the FaceItem that raised the event, since StartDevices attaches this
                // handler to each item.
                FaceItem xItem = sender as FaceItem;
                DbConnection xConn;
                if (prvSettings.IsOleDb) {
                    xConn = new OleDbConnection(prvSettings.GetConnectionString(false));
                } else {
                    xConn = new SqlConnection(prvSettings.GetConnectionString(false));
                }
                try {
                    xConn.Open();
                    if (!Utility.Exists(e.Log, xConn)) {
                        try {
                            Utility.Insert(e.Log, xItem.Device.Name, xConn);
                        } catch (Exception ex) {
                            // A duplicate-key error means the row already exists and is only
                            // logged; other errors reach the outer catch.
                            if ((ex is SqlException || ex is OleDbException) && ex.Message.Contains("insert duplicate key")) {
                                Program.Logger.AddLog("Failed1: '" + xItem.Device.Name + "' ", ex, Solmevel.LoggingLevel.Normal);
                            } else {
                                throw;
                            }
                        }
                    }
                } catch (Exception ex) {
                    Program.Logger.AddLog("Online Synchronization Failed:", ex, Solmevel.LoggingLevel.Normal);
                } finally {
                    xConn.Close();
                }
            } else {
                Program.Logger.AddLog("Database not enabled.", Solmevel.LoggingLevel.Detailed);
            }
        }

        private void StartDevices(IEnumerable<Face.Service.FaceItem> devices) {
            foreach (var xItem in devices) {
                // Attaching before Start lets logs raised as soon as the device runs reach the
                // handler.
                if (Face.Service.Properties.Settings.Default.RealTimeAttendance) {
                    xItem.OnAttendanceLog += item_OnAttendanceLog;
                }
                xItem.Start();
            }
        }

        /// <summary>
        /// The application rewrites Settings.ini when a device is added, edited or deleted, so the
        /// device list is read again here: a device whose entry is gone or changed is stopped, and
        /// a new or changed one is started. The other settings stay as loaded at start.
        /// </summary>
        private void prvService_OnUpdateDevices(object sender, HostOperationEventArgs e) {
            Program.Logger.AddLog("Updating Devices...", Solmevel.LoggingLevel.Normal);
            var xSettings = new Settings();
            try {
                xSettings.LoadData();
            } catch (Exception ex) {
                Program.Logger.AddLog("Loading Settings Failed", ex, Solmevel.LoggingLevel.Normal);
                return;
            }
            // Two entries match only when ID, name, IP address and port all agree; any change
            // makes a device count as removed and added again.
            Func<DeviceData, DeviceData, bool> xSame = (x, y) => x.DeviceID == y.DeviceID && x.Name == y.Name && Equals(x.IPAddress, y.IPAddress) && x.Port == y.Port;
            // Kept items keep their running FaceItem and event subscription, so they are neither
            // stopped nor restarted.
            var xKept = prvDevices.Where(n => xSettings.Devices.Any(m => xSame(m, n.Device))).ToList();
            prvDevices.Except(xKept).ToList().ForEach(n => n.Stop());
            // The new list follows the file's order: with old A, B and new A, C and B on another
            // port, A is kept, the old B is stopped, and C and the new B are created and started.
            var xDevices = xSettings.Devices.Select(n => xKept.FirstOrDefault(m => xSame(n, m.Device)) ?? new Face.Service.FaceItem(n)).ToList();
            StartDevices(xDevices.Except(xKept));
            prvDevices = xDevices;
            Program.Logger.AddLog("Done.", Solmevel.LoggingLevel.Normal);
        }

        /// <summary>
        /// Reports ID, IP and connection state of every device, and always answers Success.
        /// </summary>
        private void prvService_OnGetDeviceStates(object sender, OnGetDeviceStatesEventArgs e) {
            e.ReturnValue = OperationResult.Success;
            e.DeviceInfoes = prvDevices.Select(n => new DeviceStateInfo {
                DeviceID = n.Device.DeviceID,
                IPAddress = n.Device.IPAddress.Value,
                ConnectionState = n.ConnectionState
            }).ToArray();
        }

        /// <summary>
        /// Writes one device's logs for the requested range to Utility.TempFile and reports the
        /// count. A missing or unconnected device answers NotConnected and the file is not touched.
        /// </summary>
        private void prvService_OnGetDeviceLogs(object sender, OnGetDeviceLogsEventArgs eGetDeviceLogs) {
            FaceItem xItem = prvDevices.FirstOrDefault(n => n.Device.DeviceID == eGetDeviceLogs.DeviceID);
            if (xItem != null && xItem.ConnectionState == Face.Socket.ConnectionState.Connected) {
                int xCount = 0;
                try {
                    // FileMode.Create truncates any previous file, and FileShare.None keeps others
                    // from opening it until the stream is disposed.
                    using (var fs = new System.IO.FileStream(Face.Socket.Utility.TempFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
                        var StreamWriter = new System.IO.StreamWriter(fs);
                        eGetDeviceLogs.ReturnValue = xItem.GetAttendanceLogs(
                            eGetDeviceLogs.FromDate, eGetDeviceLogs.ToDate,
                            n => {
                                if (Face.Service.Properties.Settings.Default.JustNormalTraffic) { n.InOutMode = InOutMode.Normal; }
                                try {
                                    Face.Socket.Utility.Write(n, StreamWriter);
                                    // Both writer and stream are flushed per record so each record
                                    // reaches the file as it is written.
                                    StreamWriter.Flush();
                                    fs.Flush();
                                } catch (Exception ex) {
                                    Program.Logger.AddLog("Faild to write logs", ex, Solmevel.LoggingLevel.Normal);
                                    return false;
                                }
                                xCount++;
                                // The callback returns false at the 100001st record; that record
                                // is still written and counted, so Count reads 100001.
                                if (xCount > 100000) { return false; }
                                return true;
                            });
                    }
                } catch (Exception ex) {
                    // An exception from the file or the read replaces any ReturnValue already set.
                    eGetDeviceLogs.ReturnValue = OperationResult.Error;
                    Program.Logger.AddLog("Faild to write logs 1", ex, Solmevel.LoggingLevel.Normal);
                }
                if (xCount > 100000) { Program.Logger.AddLog("Abnormal too many records " + xCount, Solmevel.LoggingLevel.Normal); }
                eGetDeviceLogs.Count = xCount;
            } else {
                eGetDeviceLogs.ReturnValue = OperationResult.NotConnected;
            }
        }

        /// <summary>
        /// Returns milliseconds from now to the next run. PeriodType 0 runs every DayPeriod days, 1
        /// on chosen weekdays, any other value on chosen Shamsi days of the month. A time of day
        /// counts only if more than five minutes ahead; otherwise the run moves to a later day at
        /// the earliest time.
        /// </summary>
        private long GetNextSchedule() {
            DateTime xNow = DateTime.Now;
            DateTime xNext = xNow.Date;
            TimeSpan xNow2 = xNow.TimeOfDay;
            TimeSpan xLeast = new TimeSpan(0, 5, 0);
            switch (prvSettings.PeriodType) {
                case (byte)0:
                    // Takes the first listed time past the margin: at 14:00 with times 08:00,
                    // 14:03 and 18:00, 14:03 is only three minutes ahead, so 18:00 is picked.
                    if (prvSettings.TimesOfTheDay.Any(n => n - xNow2 > xLeast)) {
                        TimeSpan xTOD = prvSettings.TimesOfTheDay.First(n => n - xNow2 > xLeast);
                        xNext = xNext + xTOD;
                    } else {
                        // No time left today: with DayPeriod 2 and times 08:00 and 18:00, the run
                        // is two days ahead at 08:00.
                        xNext = xNext.AddDays(prvSettings.DayPeriod.Value) + prvSettings.TimesOfTheDay.Min();
                    }
                    break;
                case (byte)1:
                    // Weekday indexes come from ConvertDayOfWeek; today qualifies only when
                    // enabled and a time remains.
                    if (prvSettings.WeekPeriod.Any(n => n.Value && n.Index == Face.Socket.Utility.ConvertDayOfWeek(xNext.DayOfWeek)) && prvSettings.TimesOfTheDay.Any(n => n - xNow2 > xLeast)) {
                        TimeSpan xTOD = prvSettings.TimesOfTheDay.First(n => n - xNow2 > xLeast);
                        xNext = xNext + xTOD;
                    } else {
                        // With today at index 2 and days 0 and 4 enabled, day 4 is two days ahead;
                        // with only 0 enabled, 0 - 2 + 7 gives five days.
                        if (prvSettings.WeekPeriod.Any(n => n.Value && n.Index > Face.Socket.Utility.ConvertDayOfWeek(xNext.DayOfWeek))) {
                            var xNextWeek = prvSettings.WeekPeriod.First(n => n.Value && n.Index > Face.Socket.Utility.ConvertDayOfWeek(xNext.DayOfWeek));
                            xNext = xNext.AddDays(xNextWeek.Index - Face.Socket.Utility.ConvertDayOfWeek(xNext.DayOfWeek)) + prvSettings.TimesOfTheDay.Min();
                        } else {
                            var xNextWeek = prvSettings.WeekPeriod.First(n => n.Value);
                            xNext = xNext.AddDays(xNextWeek.Index - Face.Socket.Utility.ConvertDayOfWeek(xNext.DayOfWeek) + 7) + prvSettings.TimesOfTheDay.Min();
                        }
                    }
                    break;
                default:
                    var xJNow = Solmevel.Localization.ShamsiDate.FromGregorian(xNext);
                    // MonthPeriod indexes start at zero, so Index 0 means day 1 of the Shamsi
                    // month.
                    if (prvSettings.MonthPeriod.Any(n => n.Value && n.Index + 1 == xJNow.Day) && prvSettings.TimesOfTheDay.Any(n => n - xNow2 > xLeast)) {
                        TimeSpan xTOD = prvSettings.TimesOfTheDay.First(n => n - xNow2 > xLeast);
                        xNext = xNext + xTOD;
                    } else {
                        // Today's day is kept for the search below, which looks for the next enabled
                        // day after it; Day is set to 1 before Year and Month are replaced.
                        byte xToday = xJNow.Day;
                        xJNow.Day = 1;
                        byte xMonth = xJNow.Month;
                        ushort xYear = xJNow.Year;
                        // A later enabled day this month is tried first; the loop moves on while a
                        // month is too short, so day 31 in a 30-day month moves forward, wrapping
                        // month 12 to 1 with the year.
                        if (prvSettings.MonthPeriod.Any(n => n.Value && n.Index + 1 > xToday)) {
                            var xNextMonth = prvSettings.MonthPeriod.First(n => n.Value && n.Index + 1 > xToday);
                            while (xNextMonth.Index + 1 > Solmevel.Localization.ShamsiDate.DaysInMonth(xMonth, xYear)) {
                                xMonth++;
                                if (xMonth > 12) {
                                    xMonth = 1;
                                    xYear++;
                                }
                            }
                            xJNow.Year = xYear;
                            xJNow.Month = xMonth;
                            xJNow.Day = (byte)(xNextMonth.Index + 1);
                        } else {
                            // No later day this month: start from next month with the first
                            // enabled day, skipping months too short for it.
                            xMonth++;
                            if (xMonth > 12) {
                                xMonth = 1;
                                xYear++;
                            }
                            var xNextMonth = prvSettings.MonthPeriod.First(n => n.Value);
                            while (xNextMonth.Index + 1 > Solmevel.Localization.ShamsiDate.DaysInMonth(xMonth, xYear)) {
                                xMonth++;
                                if (xMonth > 12) {
                                    xMonth = 1;
                                    xYear++;
                                }
                            }
                            xJNow.Year = xYear;
                            xJNow.Month = xMonth;
                            xJNow.Day = (byte)(xNextMonth.Index + 1);
                        }
                        // The run is placed at the earliest time of day on the date found.
                        xNext = xJNow.ToDateTime() + prvSettings.TimesOfTheDay.Min();
                    }
                    break;
            }
            Program.Logger.AddLog("Next Event: " + xNext.ToString() + " Interval:" + (xNext - xNow).ToString(), Solmevel.LoggingLevel.Normal);
            // The long result goes to Timer.Change as a one-shot due time.
            return (long)(xNext - xNow).TotalMilliseconds;
        }

        /// <summary>
        /// Shared stop path; it sets IsStopping itself so callers other than OnStop also halt
        /// running loops. The null check covers a start that failed while loading settings.
        /// </summary>
        internal void PrivateStop() {
            Program.IsStopping = true;
            prvService.Close();
            Program.Logger.AddLog("Stopping Devices...", Solmevel.LoggingLevel.Normal);
            if (prvDevices != null) {
                prvDevices.ForEach(n => n.Stop());
            }
        }
    }
}
