/*
 * Hosts the device SDK calls on the service's dispatcher thread and streams attendance log records
 * from one device at a time to a callback supplied by the caller. GetNewTraffics and GetTraffics
 * follow the same sequence: connect, disable the device, load its general log, hand each record
 * over as a Traffic, then re-enable and disconnect. They differ only in the flag passed to
 * LoadGeneralLogData. Both log their failures and report them as false instead of throwing.
 */
using System;
using System.Windows.Forms;

namespace Minolin.Talrilia.DFace.Service
{
    public partial class OcxHostForm : Form
    {
        public OcxHostForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the logged error text with FormErrorStr, passing a zero code.
        /// </summary>
        string GetLastError()
        {
            int nVerify = 0;
            return Minolin.Talrilia.DFace.IPC.TalriliaDevice.FormErrorStr(nVerify);
        }

        /// <summary>
        /// The service calls this once at startup. It returns true only when connect, disable and
        /// load all succeeded and every record was handed over without an exception.
        /// </summary>
        public bool GetNewTraffics(Minolin.Talrilia.DFace.IPC.DeviceEntity entity, Action<Minolin.Talrilia.DFace.IPC.Traffic> trafficAvailable)
        {
            try
            {
                int nRet;
                int nMachineNo, nBegin, nVerify, nEnrollNum;
                DateTime cEnrollDate;

                string cIPAdd = entity.IpAddress.ToString();
                // The returned handle is used by every later SDK call; zero or less means the
                // connection failed and nothing needs releasing.
                nRet = TalriliaSDK.Connect((int)entity.ID, cIPAdd, entity.Port, 5000, 0, 0, 1262);
                if (nRet <= 0)
                {
                    Program.Logger.AddLog(string.Format("SetIPAddress Error({0})", GetLastError()));
                    return false;
                }
                // Passing 0 disables the device while its log is read; if that fails, only the
                // connection is released.
                if (TalriliaSDK.EnableDevice(nRet, 0) != 1)
                {
                    TalriliaSDK.Disconnect(nRet);
                    Program.Logger.AddLog(string.Format("EnableDevice Error({0}).", GetLastError()));
                    return false;
                }
                if (TalriliaSDK.LoadGeneralLogData(nRet, 1) == 1)
                {
                    nMachineNo = 0;
                    nBegin = 0;
                    nVerify = 0;
                    nEnrollNum = 0;
                    cEnrollDate = new DateTime();
                    // Each call refills the ref variables, and the loop ends when the call stops
                    // returning 1, so an empty log produces no callbacks and still returns true.
                    while (TalriliaSDK.GetGeneralLogData(nRet, ref nMachineNo, ref nBegin, ref nVerify, ref cEnrollDate) == 1)
                    {
                        Minolin.Talrilia.DFace.IPC.Traffic att = new IPC.Traffic()
                        {
                            DateTime = cEnrollDate,
                            DeviceID = entity.ID,
                            PersonelCode = nMachineNo,
                            ReceiveDateTime = DateTime.Now
                        };
                        Minolin.Talrilia.DFace.IPC.TalriliaDevice.InitializeTraffic(att, nBegin, nEnrollNum);
                        try
                        {
                            trafficAvailable(att);
                        }
                        catch
                        {
                            // A callback failure, such as a database error, re-enables and
                            // disconnects the device before rethrowing; the outer catch then logs
                            // it and returns false, so the remaining records are not read.
                            TalriliaSDK.EnableDevice(nRet, 1);
                            TalriliaSDK.Disconnect(nRet);
                            throw;
                        }
                    }
                }
                else
                {
                    // The device was disabled above, so it is re-enabled as well as disconnected
                    // when the log cannot be loaded.
                    TalriliaSDK.EnableDevice(nRet, 1);
                    TalriliaSDK.Disconnect(nRet);
                    Program.Logger.AddLog(string.Format("ReadGeneralLogData Error({0}).", GetLastError()));
                    return false;
                }

                TalriliaSDK.EnableDevice(nRet, 1);
                TalriliaSDK.Disconnect(nRet);
                return true;
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("GetNewTraffics Exception", ex);
                return false;
            }
        }

        /// <summary>
        /// Same sequence as GetNewTraffics, with 0 instead of 1 passed to LoadGeneralLogData; the
        /// service's timer run uses this one.
        /// </summary>
        public bool GetTraffics(Minolin.Talrilia.DFace.IPC.DeviceEntity entity, Action<Minolin.Talrilia.DFace.IPC.Traffic> trafficAvailable)
        {
            try
            {
                int nRet;
                int nMachineNo, nBegin, nVerify, nEnrollNum;
                DateTime cEnrollDate;

                string cIPAdd = entity.IpAddress.ToString();
                nRet = TalriliaSDK.Connect((int)entity.ID, cIPAdd, entity.Port, 5000, 0, 0, 1262);
                if (nRet <= 0)
                {
                    Program.Logger.AddLog(string.Format("SetIPAddress Error({0})", GetLastError()));
                    return false;
                }
                if (TalriliaSDK.EnableDevice(nRet, 0) != 1)
                {
                    TalriliaSDK.Disconnect(nRet);
                    Program.Logger.AddLog(string.Format("EnableDevice Error({0}).", GetLastError()));
                    return false;
                }
                if (TalriliaSDK.LoadGeneralLogData(nRet, 0) == 1)
                {
                    nMachineNo = 0;
                    nBegin = 0;
                    nVerify = 0;
                    nEnrollNum = 0;
                    cEnrollDate = new DateTime();
                    while (TalriliaSDK.GetGeneralLogData(nRet, ref nMachineNo, ref nBegin, ref nVerify, ref cEnrollDate) == 1)
                    {
                        Minolin.Talrilia.DFace.IPC.Traffic att = new IPC.Traffic()
                        {
                            DateTime = cEnrollDate,
                            DeviceID = entity.ID,
                            PersonelCode = nMachineNo,
                            ReceiveDateTime = DateTime.Now
                        };
                        Minolin.Talrilia.DFace.IPC.TalriliaDevice.InitializeTraffic(att, nBegin, nEnrollNum);
                        try
                        {
                            trafficAvailable(att);
                        }
                        catch
                        {
                            TalriliaSDK.EnableDevice(nRet, 1);
                            TalriliaSDK.Disconnect(nRet);
                            throw;
                        }
                    }
                }
                else
                {
                    TalriliaSDK.EnableDevice(nRet, 1);
                    TalriliaSDK.Disconnect(nRet);
                    Program.Logger.AddLog(string.Format("ReadGeneralLogData Error({0}).", GetLastError()));
                    return false;
                }

                TalriliaSDK.EnableDevice(nRet, 1);
                TalriliaSDK.Disconnect(nRet);
                return true;
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("GetNewTraffics Exception", ex);
                return false;
            }
        }
    }
}
