// Stand-in for the FP_CLOCK ActiveX control wrapper (AxFP_CLOCKLib.AxFP_CLOCK): only the members
// 016_MinolinTalriliaFingerprint (IPC/Talrilia.cs) calls, in the shapes it calls them. Every device
// call works on the simulated clock kept in memory for the address given to SetIPAddress
// (SimulatedDevice). It is not a device protocol. Device calls return true on success and false on
// failure, leaving the control's error code for GetLastError; they throw, as the ActiveX host does,
// until CreateControl has been called.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxFP_CLOCKLib
{
    public class AxFP_CLOCK : ISupportInitialize
    {
        private const int SUCCESS = 0;
        private const int ERR_COMPORT_ERROR = 1;
        private const int ERR_INVALID_PARAM = 4;
        private const int ERR_LOG_END = 6;

        private bool prvCreated;
        private string prvIpAddress;
        private SimulatedDevice prvDevice;
        private int prvMachineNumber;
        private int prvLastError;
        private readonly Queue<SimulatedDevice.Record> prvBuffer = new Queue<SimulatedDevice.Record>();

        public bool Enabled { get; set; }

        public string Name { get; set; }

        public AxHost.State OcxState { get; set; }

        void ISupportInitialize.BeginInit() { }

        void ISupportInitialize.EndInit() { }

        public void CreateControl()
        {
            prvCreated = true;
        }

        /// <summary>
        /// Chooses the clock the next OpenCommPort reaches. The clock is found by its address;
        /// port and password are taken as given.
        /// </summary>
        public bool SetIPAddress(ref string ipAddress, int port, int password)
        {
            CheckCreated(nameof(SetIPAddress));
            if (SimulatedDevice.Get(ipAddress) == null || port < 1 || port > 65535)
                return Fail(ERR_INVALID_PARAM);
            prvIpAddress = ipAddress;
            return Succeed();
        }

        public bool OpenCommPort(int machineNumber)
        {
            CheckCreated(nameof(OpenCommPort));
            if (prvIpAddress == null)
                return Fail(ERR_COMPORT_ERROR);
            prvDevice = SimulatedDevice.Get(prvIpAddress);
            prvMachineNumber = machineNumber;
            prvBuffer.Clear();
            return Succeed();
        }

        public void CloseCommPort()
        {
            CheckCreated(nameof(CloseCommPort));
            prvDevice = null;
            prvBuffer.Clear();
        }

        /// <summary>
        /// 0 locks the clock's keypad and sensor, any other value unlocks them.
        /// </summary>
        public bool EnableDevice(int machineNumber, int enable)
        {
            SimulatedDevice device = Device(nameof(EnableDevice));
            if (device == null)
                return false;
            lock (device)
                device.Enabled = enable != 0;
            return Succeed();
        }

        public bool GetSerialNumber(int machineNumber, ref string serial)
        {
            SimulatedDevice device = Device(nameof(GetSerialNumber));
            if (device == null)
                return false;
            serial = device.SerialNumber;
            return Succeed();
        }

        public bool GetDeviceTime(int machineNumber, ref int year, ref int month, ref int day, ref int hour, ref int minute, ref int second)
        {
            SimulatedDevice device = Device(nameof(GetDeviceTime));
            if (device == null)
                return false;
            DateTime now = device.Now;
            year = now.Year;
            month = now.Month;
            day = now.Day;
            hour = now.Hour;
            minute = now.Minute;
            second = now.Second;
            return Succeed();
        }

        /// <summary>
        /// Sets the clock to the computer's time.
        /// </summary>
        public bool SetDeviceTime(int machineNumber)
        {
            SimulatedDevice device = Device(nameof(SetDeviceTime));
            if (device == null)
                return false;
            device.Now = DateTime.Now;
            return Succeed();
        }

        /// <summary>
        /// Deletes every record on the clock.
        /// </summary>
        public bool EmptyGeneralLogData(int machineNumber)
        {
            SimulatedDevice device = Device(nameof(EmptyGeneralLogData));
            if (device == null)
                return false;
            lock (device)
            {
                device.Records.Clear();
                device.ReadCount = 0;
            }
            return Succeed();
        }

        /// <summary>
        /// Reads the records no earlier ReadGeneralLogData has handed out; GetGeneralLogData then
        /// returns them one by one.
        /// </summary>
        public bool ReadGeneralLogData(int machineNumber)
        {
            SimulatedDevice device = Device(nameof(ReadGeneralLogData));
            if (device == null)
                return false;
            prvBuffer.Clear();
            lock (device)
            {
                for (int i = device.ReadCount; i < device.Records.Count; i++)
                    prvBuffer.Enqueue(device.Records[i]);
                device.ReadCount = device.Records.Count;
            }
            return Succeed();
        }

        public bool GetGeneralLogData(int machineNumber, ref int tMachineNumber, ref int enrollNumber, ref int enrollMachineNumber, ref int verifyMode,
            ref int year, ref int month, ref int day, ref int hour, ref int minute)
        {
            if (Device(nameof(GetGeneralLogData)) == null)
                return false;
            return NextRecord(ref tMachineNumber, ref enrollNumber, ref enrollMachineNumber, ref verifyMode, ref year, ref month, ref day, ref hour, ref minute);
        }

        /// <summary>
        /// Reads every record on the clock; GetAllGLogData then returns them one by one.
        /// </summary>
        public bool ReadAllGLogData(int machineNumber)
        {
            SimulatedDevice device = Device(nameof(ReadAllGLogData));
            if (device == null)
                return false;
            prvBuffer.Clear();
            lock (device)
                device.Records.ForEach(prvBuffer.Enqueue);
            return Succeed();
        }

        public bool GetAllGLogData(int machineNumber, ref int tMachineNumber, ref int enrollNumber, ref int enrollMachineNumber, ref int verifyMode,
            ref int year, ref int month, ref int day, ref int hour, ref int minute)
        {
            if (Device(nameof(GetAllGLogData)) == null)
                return false;
            return NextRecord(ref tMachineNumber, ref enrollNumber, ref enrollMachineNumber, ref verifyMode, ref year, ref month, ref day, ref hour, ref minute);
        }

        public bool GetLastError(ref int errorCode)
        {
            CheckCreated(nameof(GetLastError));
            errorCode = prvLastError;
            return true;
        }

        /// <summary>
        /// The next read record, or false with ERR_LOG_END once all are handed out.
        /// </summary>
        private bool NextRecord(ref int tMachineNumber, ref int enrollNumber, ref int enrollMachineNumber, ref int verifyMode,
            ref int year, ref int month, ref int day, ref int hour, ref int minute)
        {
            if (prvBuffer.Count == 0)
                return Fail(ERR_LOG_END);
            SimulatedDevice.Record record = prvBuffer.Dequeue();
            tMachineNumber = prvMachineNumber;
            enrollNumber = record.EnrollNumber;
            enrollMachineNumber = prvMachineNumber;
            verifyMode = record.VerifyMode;
            year = record.Time.Year;
            month = record.Time.Month;
            day = record.Time.Day;
            hour = record.Time.Hour;
            minute = record.Time.Minute;
            return Succeed();
        }

        /// <summary>
        /// The clock of the open port, or null with ERR_COMPORT_ERROR when no port is open.
        /// </summary>
        private SimulatedDevice Device(string method)
        {
            CheckCreated(method);
            if (prvDevice == null)
                Fail(ERR_COMPORT_ERROR);
            return prvDevice;
        }

        private void CheckCreated(string method)
        {
            if (!prvCreated)
                throw new AxHost.InvalidActiveXStateException(method, AxHost.ActiveXInvokeKind.MethodInvoke);
        }

        private bool Succeed()
        {
            prvLastError = SUCCESS;
            return true;
        }

        private bool Fail(int errorCode)
        {
            prvLastError = errorCode;
            return false;
        }
    }
}
