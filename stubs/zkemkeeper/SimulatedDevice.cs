// Stand-in for the zkemkeeper SDK: the attendance device a CZKEM object talks to, simulated in
// memory, one per address (ip and port). It keeps a clock, an enabled flag and its attendance
// records. Its punches come from a data file beside the program, "zkemkeeper_<ip>_<port>.txt",
// one punch a line:
//     enrollNumber,verifyMode,inOutMode,yyyy-MM-dd HH:mm:ss[,workCode]
// The file is read when the device is first reached, and then once a second while the device is
// enabled: each new line is a new record and is raised as a real-time event to the objects that
// called RegEvent. ClearGLog empties the records and removes their lines from the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace zkemkeeper
{
    internal class SimulatedDevice
    {
        internal class Record
        {
            public string EnrollNumber;
            public int VerifyMode;
            public int InOutMode;
            public DateTime DateTime;
            public int WorkCode;
        }

        private static readonly Dictionary<string, SimulatedDevice> Devices = new Dictionary<string, SimulatedDevice>();

        private readonly object prvLock = new object();
        private readonly string prvFile;
        private readonly List<Record> prvRecords = new List<Record>();
        private readonly List<CZKEM> prvRegistered = new List<CZKEM>();
        private readonly Timer prvTimer;
        private long prvPosition;
        private TimeSpan prvClockOffset;
        private bool prvEnabled = true;

        private SimulatedDevice(string ip, int port)
        {
            prvFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zkemkeeper_" + ip + "_" + port + ".txt");
            ReadNewLines();
            prvTimer = new Timer(n => ReadNewLines(), null, 1000, 1000);
        }

        public static SimulatedDevice Get(string ip, int port)
        {
            lock (Devices)
            {
                SimulatedDevice device;
                if (!Devices.TryGetValue(ip + ":" + port, out device))
                {
                    device = new SimulatedDevice(ip, port);
                    Devices.Add(ip + ":" + port, device);
                }
                return device;
            }
        }

        public DateTime Clock
        {
            get { lock (prvLock) return DateTime.Now + prvClockOffset; }
        }

        public void SetClock(DateTime value)
        {
            lock (prvLock) prvClockOffset = value - DateTime.Now;
        }

        /// <summary>
        /// A disabled device takes no punches: new lines wait in the file until it is enabled.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            lock (prvLock) prvEnabled = enabled;
        }

        public void Register(CZKEM face)
        {
            lock (prvLock)
            {
                if (!prvRegistered.Contains(face))
                    prvRegistered.Add(face);
            }
        }

        public void Unregister(CZKEM face)
        {
            lock (prvLock) prvRegistered.Remove(face);
        }

        public List<Record> GetRecords()
        {
            lock (prvLock) return prvRecords.ToList();
        }

        /// <summary>
        /// Empties the records. Lines not read yet stay in the file as the punches still to come.
        /// </summary>
        public void Clear()
        {
            lock (prvLock)
            {
                prvRecords.Clear();
                if (File.Exists(prvFile))
                {
                    var bytes = File.ReadAllBytes(prvFile);
                    File.WriteAllBytes(prvFile, bytes.Skip((int)Math.Min(prvPosition, bytes.Length)).ToArray());
                }
                prvPosition = 0;
            }
        }

        /// <summary>
        /// Reads the complete lines added to the data file since the last read. A line that does
        /// not have the record form is skipped.
        /// </summary>
        private void ReadNewLines()
        {
            var added = new List<Record>();
            CZKEM[] registered;
            lock (prvLock)
            {
                if (!prvEnabled || !File.Exists(prvFile))
                    return;
                byte[] bytes;
                try
                {
                    using (var stream = new FileStream(prvFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (stream.Length < prvPosition)
                            prvPosition = 0;
                        stream.Position = prvPosition;
                        bytes = new byte[stream.Length - prvPosition];
                        bytes = bytes.Take(stream.Read(bytes, 0, bytes.Length)).ToArray();
                    }
                }
                catch (IOException)
                {
                    return;
                }
                var end = Array.LastIndexOf(bytes, (byte)'\n') + 1;
                prvPosition += end;
                foreach (var line in Encoding.UTF8.GetString(bytes, 0, end).Split('\n'))
                {
                    var record = Parse(line.Trim());
                    if (record != null)
                    {
                        prvRecords.Add(record);
                        added.Add(record);
                    }
                }
                registered = prvRegistered.ToArray();
            }
            foreach (var record in added)
            {
                foreach (var face in registered)
                {
                    face.RaiseAttTransaction(record);
                }
            }
        }

        private static Record Parse(string line)
        {
            var fields = line.Split(',');
            long enroll;
            int verify, inOut, workCode = 0;
            DateTime dateTime;
            if (fields.Length < 4
                || !long.TryParse(fields[0], out enroll)
                || !int.TryParse(fields[1], out verify)
                || !int.TryParse(fields[2], out inOut)
                || !DateTime.TryParseExact(fields[3].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime)
                || (fields.Length > 4 && !int.TryParse(fields[4], out workCode)))
                return null;
            return new Record { EnrollNumber = fields[0].Trim(), VerifyMode = verify, InOutMode = inOut, DateTime = dateTime, WorkCode = workCode };
        }
    }
}
