// Stand-in for the TimaxDev SDK (TimaxDev.dll): CCommands, the command object of the SDK, with
// only the members Minolin.Timax.DeviceManager.Server (012) calls, in the shapes it calls them.
// Each command works on the simulated device kept in memory for the address (SimulatedDevice).
using System;
using System.Collections.Generic;

namespace TimaxDev
{
    public class CCommands
    {
        /// <summary>
        /// A punch pushed by a device: one traffic line and the device's dotted address.
        /// </summary>
        public delegate void OnlineTrafficHandler(string data, string deviceIP);

        public delegate void ServerModeHandler(byte[] data, CUDP.ServerModeDataType type, ulong? packetID, CUDP.ServerModeCommand command, string deviceIP);

        /// <summary>
        /// A connection event: "Device IP Connected: a.b.c.d" or "Device Disconnected: a.b.c.d".
        /// </summary>
        public delegate void TcpHandler(string info);

        internal readonly OnlineTrafficHandler OnlineTraffic;
        internal readonly ServerModeHandler ServerMode;
        internal readonly TcpHandler Tcp;

        /// <summary>
        /// Starts listening on the given port; the callbacks receive what the devices push.
        /// </summary>
        public CCommands(CUDP.ProtocolType protocol, int port, OnlineTrafficHandler onlineTraffic, ServerModeHandler serverMode, TcpHandler tcp)
        {
            if (port < 1 || port > 65535)
                throw new ArgumentOutOfRangeException(nameof(port));
            OnlineTraffic = onlineTraffic;
            ServerMode = serverMode;
            Tcp = tcp;
            SimulatedDevice.Listen(port, this);
        }

        /// <summary>
        /// Records dated from..to (days inclusive), one traffic line each, tagged marked or
        /// unmarked; with onlyNew only the unmarked ones. startBlock skips that many records.
        /// </summary>
        public CUDP.ResultCode GetLogData(bool onlyNew, DateTime from, DateTime to, string ip, int port, bool lan, int timeout, int retry, out List<string> lines, int startBlock, out int lastBlock)
        {
            lines = new List<string>();
            lastBlock = startBlock;
            SimulatedDevice device = SimulatedDevice.Reach(ip, port);
            if (device == null)
                return CUDP.ResultCode.fail;
            lock (device)
            {
                for (int i = startBlock; i < device.Records.Count; i++)
                {
                    SimulatedDevice.Record record = device.Records[i];
                    if (record.Time.Date < from.Date || record.Time.Date > to.Date || (onlyNew && record.Marked))
                        continue;
                    lines.Add(device.ToLine(record));
                    lastBlock = i + 1;
                }
            }
            return CUDP.ResultCode.ok;
        }

        /// <summary>
        /// Marks the record with this UNIC, so it no longer counts as new.
        /// </summary>
        public CUDP.ResultCode MarkRecordByUNIC(string unic, string ip, int port, bool lan, int timeout, int retry)
        {
            SimulatedDevice device = SimulatedDevice.Reach(ip, port);
            if (device == null || !long.TryParse(unic, out long id))
                return CUDP.ResultCode.fail;
            lock (device)
            {
                SimulatedDevice.Record record = device.Records.Find(n => n.Unic == id);
                if (record == null)
                    return CUDP.ResultCode.fail;
                record.Marked = true;
            }
            return CUDP.ResultCode.ok;
        }

        /// <summary>
        /// Deletes every record the device holds.
        /// </summary>
        public CUDP.ResultCode ClearLogData(string ip, int port, bool lan, int timeout, int retry)
        {
            SimulatedDevice device = SimulatedDevice.Reach(ip, port);
            if (device == null)
                return CUDP.ResultCode.fail;
            lock (device)
                device.Records.Clear();
            return CUDP.ResultCode.ok;
        }

        /// <summary>
        /// The device date in BCD: two-digit year, month, day (0x24, 0x03, 0x07 for 2024-03-07).
        /// </summary>
        public CUDP.ResultCode GetDate(string ip, int port, bool lan, int timeout, int retry, ref int year, ref int month, ref int day)
        {
            SimulatedDevice device = SimulatedDevice.Reach(ip, port);
            if (device == null)
                return CUDP.ResultCode.fail;
            DateTime now = device.Now;
            year = SimulatedDevice.ToBcd(now.Year % 100);
            month = SimulatedDevice.ToBcd(now.Month);
            day = SimulatedDevice.ToBcd(now.Day);
            return CUDP.ResultCode.ok;
        }

        /// <summary>
        /// The device time of day in BCD (0x23, 0x59, 0x07 for 23:59:07).
        /// </summary>
        public CUDP.ResultCode GetTime(string ip, int port, bool lan, int timeout, int retry, ref int hour, ref int minute, ref int second)
        {
            SimulatedDevice device = SimulatedDevice.Reach(ip, port);
            if (device == null)
                return CUDP.ResultCode.fail;
            DateTime now = device.Now;
            hour = SimulatedDevice.ToBcd(now.Hour);
            minute = SimulatedDevice.ToBcd(now.Minute);
            second = SimulatedDevice.ToBcd(now.Second);
            return CUDP.ResultCode.ok;
        }

        /// <summary>
        /// Sets the device date from BCD values and keeps its time of day. The device works out the
        /// day of the week (dayOfWeek, 0 for Sunday) from the date itself.
        /// </summary>
        public CUDP.ResultCode SetDate(int year, int month, int day, int dayOfWeek, string ip, int port, bool lan, int timeout, int retry)
        {
            SimulatedDevice device = SimulatedDevice.Reach(ip, port);
            if (device == null)
                return CUDP.ResultCode.fail;
            int y = SimulatedDevice.FromBcd(year), m = SimulatedDevice.FromBcd(month), d = SimulatedDevice.FromBcd(day);
            if (y < 0 || m < 1 || m > 12 || d < 1 || d > DateTime.DaysInMonth(2000 + y, m))
                return CUDP.ResultCode.fail;
            DateTime now = device.Now;
            device.Now = new DateTime(2000 + y, m, d) + now.TimeOfDay;
            return CUDP.ResultCode.ok;
        }

        /// <summary>
        /// Sets the device time of day from BCD values and keeps its date.
        /// </summary>
        public CUDP.ResultCode SetTime(int hour, int minute, int second, string ip, int port, bool lan, int timeout, int retry)
        {
            SimulatedDevice device = SimulatedDevice.Reach(ip, port);
            if (device == null)
                return CUDP.ResultCode.fail;
            int h = SimulatedDevice.FromBcd(hour), m = SimulatedDevice.FromBcd(minute), s = SimulatedDevice.FromBcd(second);
            if (h < 0 || h > 23 || m < 0 || m > 59 || s < 0 || s > 59)
                return CUDP.ResultCode.fail;
            device.Now = device.Now.Date + new TimeSpan(h, m, s);
            return CUDP.ResultCode.ok;
        }

        /// <summary>
        /// Shows the database icon on the device display for the given seconds.
        /// </summary>
        public CUDP.ResultCode ShowDatabaseIcon(byte seconds, string ip, int port, bool lan, int timeout, int retry)
        {
            SimulatedDevice device = SimulatedDevice.Reach(ip, port);
            if (device == null)
                return CUDP.ResultCode.fail;
            device.DatabaseIconUntil = DateTime.Now.AddSeconds(seconds);
            return CUDP.ResultCode.ok;
        }
    }
}
