// Stand-in for the FP_CLOCK fingerprint clocks behind the AxFP_CLOCK control: the clocks on the
// LAN, simulated in memory, one per dotted address (its clock, its punches, clearing them). A clock
// comes into being the first time a control opens its address. Punch acts as a user at the clock.
using System;
using System.Collections.Generic;
using System.Net;

namespace AxFP_CLOCKLib
{
    public class SimulatedDevice
    {
        internal class Record
        {
            public int EnrollNumber;
            public int VerifyMode;
            public DateTime Time;
        }

        static readonly Dictionary<string, SimulatedDevice> sDevices = new Dictionary<string, SimulatedDevice>();

        TimeSpan prvClockOffset;
        internal readonly List<Record> Records = new List<Record>();
        /// <summary>
        /// How many of Records a read of new records has already handed out.
        /// </summary>
        internal int ReadCount;
        /// <summary>
        /// False while a control has locked the keypad and sensor (EnableDevice with 0).
        /// </summary>
        internal bool Enabled = true;
        internal readonly string SerialNumber;

        SimulatedDevice(IPAddress address)
        {
            SerialNumber = "FP" + BitConverter.ToString(address.GetAddressBytes()).Replace("-", "");
        }

        /// <summary>
        /// The clock of the device.
        /// </summary>
        internal DateTime Now
        {
            get { return DateTime.Now + prvClockOffset; }
            set { prvClockOffset = value - DateTime.Now; }
        }

        /// <summary>
        /// The clock at this address, or null when the address is not a dotted IPv4 address.
        /// </summary>
        internal static SimulatedDevice Get(string ip)
        {
            if (ip == null || !IPAddress.TryParse(ip, out IPAddress address) || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                return null;
            lock (sDevices)
            {
                if (!sDevices.TryGetValue(address.ToString(), out SimulatedDevice device))
                {
                    device = new SimulatedDevice(address);
                    sDevices.Add(address.ToString(), device);
                }
                return device;
            }
        }

        /// <summary>
        /// A user identifies on the clock at ip: the record is stored at the clock's time.
        /// verifyMode is the clock's code of the method (1 fingerprint, 2 password, 3 card, ...).
        /// Returns false while the clock is locked, as its sensor and keypad do not answer then.
        /// </summary>
        public static bool Punch(string ip, int enrollNumber, int verifyMode)
        {
            SimulatedDevice device = Get(ip);
            if (device == null)
                throw new ArgumentException("Invalid address.", nameof(ip));
            lock (device)
            {
                if (!device.Enabled)
                    return false;
                device.Records.Add(new Record { EnrollNumber = enrollNumber, VerifyMode = verifyMode, Time = device.Now });
                return true;
            }
        }
    }
}
