/*
 * Declares the entry points of the native SBXPCDLL.dll library for working with a terminal:
 * enabling it, reading its general logs, connecting over TCP/IP, reading or setting its clock, and
 * fetching its serial number and last error. Every call takes the terminal's machine number first,
 * and Talrilia passes the device ID there. Booleans cross the boundary as single bytes and strings
 * as BSTRs. Talrilia reads logs in two phases: one Read call, then the matching Get call repeated
 * once per record until it returns false.
 */
using System;
using System.Runtime.InteropServices;

namespace Minolin.Talrilia.Face.IPC
{
    static class Api
    {
        #region Device

        /// <summary>
        /// Talrilia passes false to lock the terminal at the start of a session and true to release
        /// it afterwards.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_EnableDevice")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool EnableDevice(int machineNumber, [MarshalAs(UnmanagedType.U1)] bool enable);

        #endregion

        #region GeneralLog

        /// <summary>
        /// Talrilia always passes true for bReadMark before looping over GetGeneralLogData.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_ReadGeneralLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ReadGeneralLogData(Int32 dwMachineNumber, [MarshalAs(UnmanagedType.U1)] bool bReadMark);

        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetGeneralLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetGeneralLogData(Int32 dwMachineNumber, out Int32 dwTMachineNumber, out Int32 dwEnrollNumber, out Int32 dwEMachineNumber, out Int32 dwVerifyMode,
                                                    out Int32 dwYear, out Int32 dwMonth, out Int32 dwDay, out Int32 dwHour, out Int32 dwMinute, out Int32 dwSecond);

        [DllImport("SBXPCDLL.dll", EntryPoint = "_ReadAllGLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ReadAllGLogData(Int32 dwMachineNumber);

        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetAllGLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetAllGLogData(Int32 dwMachineNumber, out Int32 dwTMachineNumber, out Int32 dwEnrollNumber, out Int32 dwEMachineNumber, out Int32 dwVerifyMode, 
                                                 out Int32 dwYear, out Int32 dwMonth, out Int32 dwDay, out Int32 dwHour, out Int32 dwMinute, out Int32 dwSecond);

        #endregion

        #region Network

        /// <summary>
        /// The address is passed by reference as a BSTR, so callers need an assignable string
        /// local; Talrilia always passes password 0.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_ConnectTcpip")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ConnectTcpip(Int32 dwMachineNumber, [MarshalAs(UnmanagedType.BStr)] ref String lpszIPAddress, Int32 dwPortNumber, Int32 dwPassword);

        [DllImport("SBXPCDLL.dll", EntryPoint = "_Disconnect")]
        public static extern void Disconnect(Int32 dwMachineNumber);

        #endregion

        #region DateTime

        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetDeviceTime")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetDeviceTime(Int32 dwMachineNumber, out Int32 dwYear, out Int32 dwMonth, out Int32 dwDay, out Int32 dwHour, out Int32 dwMinute, 
                                                out Int32 dwSecond, out Int32 dwDayOfWeek);

        /// <summary>
        /// Takes only the machine number, with no time fields.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_SetDeviceTime")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetDeviceTime(Int32 dwMachineNumber);

        #endregion

        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetSerialNumber")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetSerialNumber(Int32 dwMachineNumber, [MarshalAs(UnmanagedType.BStr)] out String lpszSerialNumber);

        /// <summary>
        /// Writes the code of the last failed call to dwErrorCode; Talrilia discards the returned
        /// byte and maps the code with FormErrorStr.
        /// </summary>
        [DllImport("SBXPCDLL.dll", EntryPoint = "_GetLastError")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern Byte GetLastError(Int32 dwMachineNumber, out Int32 dwErrorCode);

        [DllImport("SBXPCDLL.dll", EntryPoint = "_EmptyGeneralLogData")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern Boolean EmptyGeneralLogData(Int32 dwMachineNumber);
    }
}
