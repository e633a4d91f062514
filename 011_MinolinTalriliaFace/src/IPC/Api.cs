/*
 * Declares P/Invoke entry points into the native SBXPCDLL library, each bound to an explicit
 * underscore-prefixed export name. Every call takes a machine number that selects the target
 * device. Results come back either as a one-byte success flag or through out parameters that split
 * records and clock readings into separate integers. The class holds no managed state of its own.
 */
using System.Runtime.InteropServices;

namespace Minolin.Talrilia.Face.IPC
{
    internal static class Api
    {
        /// <summary>
        /// Booleans are marshalled as UnmanagedType.U1, a single byte, because the default bool
        /// marshalling is a four-byte Win32 BOOL. The same attribute pattern repeats on the other
        /// flag-returning calls.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_EnableDevice")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool EnableDevice(
            int machineNumber,
            [MarshalAs(UnmanagedType.U1)] bool enable
            );

        [DllImport("SBXPCDLL.dll", EntryPoint = "_ReadGeneralLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ReadGeneralLogData(
            int dwMachineNumber,
            [MarshalAs(UnmanagedType.U1)] bool bReadMark
            );

        /// <summary>
        /// Fills one log record with the device numbers, the enroll number, the verify mode and a
        /// timestamp split into year, month, day, hour, minute and second.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetGeneralLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetGeneralLogData(
            int dwMachineNumber,
            out int dwTMachineNumber,
            out int dwEnrollNumber,
            out int dwEMachineNumber,
            out int dwVerifyMode,
            out int dwYear,
            out int dwMonth,
            out int dwDay,
            out int dwHour,
            out int dwMinute,
            out int dwSecond
            );

        [DllImport("SBXPCDLL.dll", EntryPoint = "_ReadAllGLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ReadAllGLogData(int dwMachineNumber);

        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetAllGLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetAllGLogData(
            int dwMachineNumber,
            out int dwTMachineNumber,
            out int dwEnrollNumber,
            out int dwEMachineNumber,
            out int dwVerifyMode,
            out int dwYear,
            out int dwMonth,
            out int dwDay,
            out int dwHour,
            out int dwMinute,
            out int dwSecond
            );

        /// <summary>
        /// The address travels as a BSTR passed by reference, so native code receives a pointer to
        /// the BSTR. The password is a plain integer.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_ConnectTcpip")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ConnectTcpip(
            int dwMachineNumber,
            [MarshalAs(UnmanagedType.BStr)] ref string lpszIPAddress,
            int dwPortNumber,
            int dwPassword
           );

        [DllImport("SBXPCDLL.dll", EntryPoint = "_Disconnect")]
        public static extern void Disconnect(int dwMachineNumber);

        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetDeviceTime")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetDeviceTime(
            int dwMachineNumber,
            out int dwYear,
            out int dwMonth,
            out int dwDay,
            out int dwHour,
            out int dwMinute,
            out int dwSecond,
            out int dwDayOfWeek);

        [DllImport("SBXPCDLL.dll", EntryPoint = "_SetDeviceTime")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetDeviceTime(int dwMachineNumber);

        /// <summary>
        /// The serial number comes back as a BSTR, which the marshaller converts to a managed
        /// string and frees.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetSerialNumber")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetSerialNumber(
            int dwMachineNumber,
            [MarshalAs(UnmanagedType.BStr)] out string lpszSerialNumber
            );

        /// <summary>
        /// Unlike the other calls, the return is declared as a raw byte rather than bool. The error
        /// code arrives through dwErrorCode.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetLastError")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern byte GetLastError(
            int dwMachineNumber,
            out int dwErrorCode
            );

        [DllImport("SBXPCDLL.dll", EntryPoint = "_EmptyGeneralLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool EmptyGeneralLogData(int dwMachineNumber);

        /// <summary>
        /// CommunicationType marshals as its underlying int, and the address is passed as an
        /// integer. The CallBack delegate becomes a native function pointer that does not keep the
        /// delegate alive, so the caller must hold a reference for as long as capture may invoke
        /// it.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_StartEventCapture")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool StartEventCapture(
            CommunicationType CommunicationType,
            int IPAddress,
            int Port,
            EventCallback CallBack,
            nint context
            );
    }
}
