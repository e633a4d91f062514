// Stand-in for the TimaxDev SDK (TimaxDev.dll): the Timax devices on the LAN, simulated in
// memory, one per dotted address (its clock, its punches and their marks). A device comes into
// being the first time a command reaches its address. Punch, Connect and Disconnect act as the
// device does and raise the callbacks of every listening CCommands with the text 012 parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace TimaxDev
{
    public class SimulatedDevice
    {
        internal class Record
        {
            public long Unic;
            public int UserID;
            public DateTime Time;
            public byte Type;
            public byte Mode;
            public bool Marked;
        }

        static readonly Dictionary<string, SimulatedDevice> sDevices = new Dictionary<string, SimulatedDevice>();
        static readonly List<CCommands> sListeners = new List<CCommands>();

        readonly string prvAddress;
        TimeSpan prvClockOffset;
        long prvLastUnic;
        bool prvOnline = true;
        internal readonly List<Record> Records = new List<Record>();
        internal DateTime DatabaseIconUntil;

        SimulatedDevice(string address)
        {
            prvAddress = address;
        }

        /// <summary>
        /// The device clock.
        /// </summary>
        internal DateTime Now
        {
            get { return DateTime.Now + prvClockOffset; }
            set { prvClockOffset = value - DateTime.Now; }
        }

        internal static void Listen(int port, CCommands commands)
        {
            lock (sListeners)
                sListeners.Add(commands);
        }

        static SimulatedDevice Get(string ip)
        {
            if (ip == null || !IPAddress.TryParse(ip, out IPAddress address))
                return null;
            lock (sDevices)
            {
                if (!sDevices.TryGetValue(address.ToString(), out SimulatedDevice device))
                {
                    device = new SimulatedDevice(address.ToString());
                    sDevices.Add(address.ToString(), device);
                }
                return device;
            }
        }

        /// <summary>
        /// The device at this address when it answers commands, else null.
        /// </summary>
        internal static SimulatedDevice Reach(string ip, int port)
        {
            SimulatedDevice device = Get(ip);
            return device != null && device.prvOnline ? device : null;
        }

        internal static int ToBcd(int value)
        {
            return Convert.ToInt32(value.ToString(), 16);
        }

        /// <summary>
        /// -1 when a nibble is not a decimal digit.
        /// </summary>
        internal static int FromBcd(int value)
        {
            string hex = value.ToString("X");
            return int.TryParse(hex, NumberStyles.None, CultureInfo.InvariantCulture, out int result) ? result : -1;
        }

        internal string ToLine(Record record)
        {
            return string.Format(CultureInfo.InvariantCulture, "\"UNIC={0}\",\"{1}\",\"{2:HH:mm:ss}\",\"{2:yyyy/MM/dd}\",\"{3:X2}\",\"{4:X2}\",\"{5}\",\"{6}\"",
                record.Unic, record.UserID, record.Time, record.Type, record.Mode, prvAddress, record.Marked ? "marked" : "unmarked");
        }

        static void Raise(Action<CCommands> action)
        {
            CCommands[] listeners;
            lock (sListeners)
                listeners = sListeners.ToArray();
            foreach (CCommands listener in listeners)
                action(listener);
        }

        /// <summary>
        /// The device at ip comes on line and opens its connection to the server.
        /// </summary>
        public static void Connect(string ip)
        {
            SimulatedDevice device = Get(ip);
            if (device == null)
                throw new ArgumentException("Invalid address.", nameof(ip));
            device.prvOnline = true;
            Raise(n => n.Tcp?.Invoke("Device IP Connected: " + device.prvAddress));
        }

        /// <summary>
        /// The device at ip goes off line; it answers no command until Connect.
        /// </summary>
        public static void Disconnect(string ip)
        {
            SimulatedDevice device = Get(ip);
            if (device == null)
                throw new ArgumentException("Invalid address.", nameof(ip));
            device.prvOnline = false;
            Raise(n => n.Tcp?.Invoke("Device Disconnected: " + device.prvAddress));
        }

        /// <summary>
        /// A user punches on the device at ip: the record is stored unmarked at the device clock
        /// and pushed to the server. type is the traffic type code (0xE2 enter, 0xEB exit, ...),
        /// mode the verification code (0x08 fingerprint, 0x02 card, 0x20 password).
        /// </summary>
        public static void Punch(string ip, int userID, byte type, byte mode)
        {
            SimulatedDevice device = Get(ip);
            if (device == null)
                throw new ArgumentException("Invalid address.", nameof(ip));
            string line;
            lock (device)
            {
                DateTime now = device.Now;
                Record record = new Record
                {
                    Unic = ++device.prvLastUnic,
                    UserID = userID,
                    Time = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second),
                    Type = type,
                    Mode = mode
                };
                device.Records.Add(record);
                line = device.ToLine(record);
            }
            if (device.prvOnline)
                Raise(n => n.OnlineTraffic?.Invoke(line, device.prvAddress));
        }
    }
}
