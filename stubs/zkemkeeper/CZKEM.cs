// Stand-in for the zkemkeeper SDK (the interop assembly of its COM class CZKEM): only the members
// MinolinFaceService (009, FaceItem) calls, in the shapes it calls them. Every call works on the
// simulated device kept in memory for the connected address (SimulatedDevice). It is not a device
// protocol. Every call returns true on success and false on failure; calls fail until Connect_Net
// has succeeded.
using System;
using System.Collections.Generic;

namespace zkemkeeper
{
    /// <summary>
    /// The real-time attendance event: the enroll number, the valid flag, the attendance state,
    /// the verify method, the date and time parts and the work code of a new punch.
    /// </summary>
    public delegate void _IZKEMEvents_OnAttTransactionExEventHandler(string EnrollNumber, int IsInValid, int AttState, int VerifyMethod, int Year, int Month, int Day, int Hour, int Minute, int Second, int WorkCode);

    public class CZKEM
    {
        private const int ErrorNotConnected = -1;
        private const int ErrorInvalidParameter = -4;

        private SimulatedDevice prvDevice;
        /// <summary>
        /// Error code of the last call: 0 when it succeeded, or when a log read found no records.
        /// </summary>
        private int prvLastError;
        private Queue<SimulatedDevice.Record> prvBuffer = new Queue<SimulatedDevice.Record>();

        /// <summary>
        /// Raised for each new punch of the connected device once RegEvent has been called.
        /// </summary>
        public event _IZKEMEvents_OnAttTransactionExEventHandler OnAttTransactionEx;

        public bool Connect_Net(string IPAdd, int Portl)
        {
            System.Net.IPAddress ip;
            if (!System.Net.IPAddress.TryParse(IPAdd ?? "", out ip) || Portl < 1 || Portl > 65535)
            {
                prvLastError = ErrorInvalidParameter;
                return false;
            }
            this.Disconnect();
            prvDevice = SimulatedDevice.Get(ip.ToString(), Portl);
            prvLastError = 0;
            return true;
        }

        public void Disconnect()
        {
            if (prvDevice != null)
            {
                prvDevice.Unregister(this);
                prvDevice = null;
            }
        }

        public bool GetLastError(ref int dwErrorCode)
        {
            dwErrorCode = prvLastError;
            return true;
        }

        /// <summary>
        /// Subscribes this object to the device's real-time events (the mask is not looked at:
        /// only the attendance event exists here).
        /// </summary>
        public bool RegEvent(int dwMachineNumber, int EventMask)
        {
            if (!CheckConnected())
                return false;
            prvDevice.Register(this);
            return true;
        }

        public bool EnableDevice(int dwMachineNumber, bool bFlag)
        {
            if (!CheckConnected())
                return false;
            prvDevice.SetEnabled(bFlag);
            return true;
        }

        public bool ClearGLog(int dwMachineNumber)
        {
            if (!CheckConnected())
                return false;
            prvDevice.Clear();
            return true;
        }

        /// <summary>
        /// Sets the device clock to this machine's clock.
        /// </summary>
        public bool SetDeviceTime(int dwMachineNumber)
        {
            if (!CheckConnected())
                return false;
            prvDevice.SetClock(DateTime.Now);
            return true;
        }

        public bool SetDeviceTime2(int dwMachineNumber, int dwYear, int dwMonth, int dwDay, int dwHour, int dwMinute, int dwSecond)
        {
            if (!CheckConnected())
                return false;
            DateTime value;
            try
            {
                value = new DateTime(dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond);
            }
            catch (ArgumentOutOfRangeException)
            {
                prvLastError = ErrorInvalidParameter;
                return false;
            }
            prvDevice.SetClock(value);
            return true;
        }

        public bool GetDeviceTime(int dwMachineNumber, ref int dwYear, ref int dwMonth, ref int dwDay, ref int dwHour, ref int dwMinute, ref int dwSecond)
        {
            if (!CheckConnected())
                return false;
            var now = prvDevice.Clock;
            dwYear = now.Year;
            dwMonth = now.Month;
            dwDay = now.Day;
            dwHour = now.Hour;
            dwMinute = now.Minute;
            dwSecond = now.Second;
            return true;
        }

        public bool RefreshData(int dwMachineNumber)
        {
            return CheckConnected();
        }

        /// <summary>
        /// Loads the device's attendance records into the buffer that SSR_GetGeneralLogData walks.
        /// With no records it returns false and leaves the error code at 0.
        /// </summary>
        public bool ReadAllGLogData(int dwMachineNumber)
        {
            if (!CheckConnected())
                return false;
            prvBuffer = new Queue<SimulatedDevice.Record>(prvDevice.GetRecords());
            return prvBuffer.Count > 0;
        }

        /// <summary>
        /// Returns the next buffered record, and false after the last one.
        /// </summary>
        public bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode, out int dwInOutMode, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, ref int dwWorkCode)
        {
            dwEnrollNumber = null;
            dwVerifyMode = dwInOutMode = dwYear = dwMonth = dwDay = dwHour = dwMinute = dwSecond = 0;
            if (!CheckConnected() || prvBuffer.Count == 0)
                return false;
            var record = prvBuffer.Dequeue();
            dwEnrollNumber = record.EnrollNumber;
            dwVerifyMode = record.VerifyMode;
            dwInOutMode = record.InOutMode;
            dwYear = record.DateTime.Year;
            dwMonth = record.DateTime.Month;
            dwDay = record.DateTime.Day;
            dwHour = record.DateTime.Hour;
            dwMinute = record.DateTime.Minute;
            dwSecond = record.DateTime.Second;
            dwWorkCode = record.WorkCode;
            return true;
        }

        internal void RaiseAttTransaction(SimulatedDevice.Record record)
        {
            var e = this.OnAttTransactionEx;
            if (e != null)
                e(record.EnrollNumber, 0, record.InOutMode, record.VerifyMode, record.DateTime.Year, record.DateTime.Month, record.DateTime.Day, record.DateTime.Hour, record.DateTime.Minute, record.DateTime.Second, record.WorkCode);
        }

        private bool CheckConnected()
        {
            prvLastError = prvDevice == null ? ErrorNotConnected : 0;
            return prvDevice != null;
        }
    }
}
