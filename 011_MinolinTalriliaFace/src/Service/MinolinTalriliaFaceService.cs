/*
 * Runs as a Windows service that gathers attendance records from each configured device into SQL
 * Server. OnStart builds one Talrilia per device with no UI dispatcher and arms a one-shot timer.
 * It also subscribes to the static online-traffic event, whose handler inserts each pushed
 * verification straight away. Each timer tick asks every device for all of its logs, the
 * completion handler inserts the records not already stored, and the tick re-arms the timer for
 * the delay GetNextTimer computes.
 */
using Solmevel;
using Minolin.Talrilia.Face.IPC;
using Minolin.Talrilia.Face.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace Minolin.Talrilia.Face.Service
{
    partial class MinolinTalriliaFaceService : ServiceBase
    {
        /// <summary>
        /// One-shot timer, re-armed after each run instead of being given a period.
        /// </summary>
        Timer prvDTST;
        List<DeviceItemModel> prvDevices;
        public MinolinTalriliaFaceService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // This constructor leaves the timer unarmed until Change is called.
            prvDTST = new Timer(DownloadTrafficSchedulingTimer);
            // With "no scheduling" chosen in the settings the timer is never armed.
            if (!Program.InternalData.IsSchedulingDisabled)
                prvDTST.Change(GetNextTimer(), Timeout.Infinite);
            
            // Touching the static event runs Talrilia's static constructor if it has not run yet,
            // and that is where online event capture starts.
            IPC.Talrilia.OnOnlineTrafficReceive += Talrilia_OnOnlineTrafficReceive;
            try
            {
                prvDevices = new List<DeviceItemModel>();
                foreach (var devloop in Program.InternalData.Devices)
                {
                    // With a null dispatcher, GetTrafficsAsync raises OnGetTrafficsCompleted
                    // directly on Talrilia's private dispatcher, so the handler below runs there.
                    // Creating the instance also starts its reachability checks.
                    var talrilia = new IPC.Talrilia(null, devloop);
                    prvDevices.Add(new DeviceItemModel(devloop, talrilia));

                    talrilia.OnGetTrafficsCompleted += Talrilia_OnGetTrafficsCompleted;
                }
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("Get device plugin info error", ex);
            }
        }

        /// <summary>
        /// Inserts each pushed verification without the Exists check used for downloaded logs,
        /// setting only time, device ID and personnel code. A failed Open is logged and the event
        /// is dropped.
        /// </summary>
        private void Talrilia_OnOnlineTrafficReceive(object sender, OnOnlineEventArgs e)
        {
            SqlConnection SQLcon = new SqlConnection(Program.InternalData.ConnectionString);
            try
            {
                SQLcon.Open();
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("Sql Connection Error", ex);
            }
            if (SQLcon.State == ConnectionState.Open)
            {
                try
                {
                    try
                    {
                        Traffic traffic = new Traffic
                        {
                            DateTime = e.DateTime,
                            DeviceID = (uint)e.DeviceID,
                            PersonelCode = e.UserID,
                        };
                        Utility.Insert(traffic, e.DeviceID.ToString(), SQLcon);
                    }
                    catch (Exception ex)
                    {
                        Program.Logger.AddLog("Insert error", ex);
                    }
                }
                finally
                {
                    SQLcon.Close();
                }
            }
        }

        /// <summary>
        /// Only a Success result is stored. Each record is checked with Utility.Exists and inserted
        /// only if absent, so records already present are skipped. An exception stops the rest of
        /// the batch, because the catch sits outside the loop.
        /// </summary>
        private void Talrilia_OnGetTrafficsCompleted(object sender, OnGetNewTrafficEventArgs e)
        {
            int i = 0;
            if (e.Result == ActionResult.Success)
            {
                SqlConnection SQLcon = new SqlConnection(Program.InternalData.ConnectionString);
                try
                {
                    SQLcon.Open();
                }
                catch (Exception ex)
                {
                    Program.Logger.AddLog("Sql Connection Error", ex);
                }
                if (SQLcon.State == ConnectionState.Open)
                {
                    try
                    {
                        try
                        {
                            foreach (var trafficLoop in e.Traffics)
                            {
                                if (!Utility.Exists(trafficLoop, SQLcon))
                                {
                                    i++;
                                    Utility.Insert(trafficLoop, trafficLoop.DeviceID.ToString(), SQLcon);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Program.Logger.AddLog("Insert error", ex);
                        }
                    }
                    finally
                    {
                        SQLcon.Close();
                    }
                }
            }
        }

        protected override void OnStop()
        {
        }

        /// <summary>
        /// Runs on a thread-pool thread. GetTrafficsAsync only queues work, so the loop returns
        /// quickly and the next run is scheduled right away.
        /// </summary>
        private void DownloadTrafficSchedulingTimer(object t)
        {
            for (int i = 0; i < prvDevices.Count; i++)
            {
                prvDevices[i].Talrilia.GetTrafficsAsync(null, null, null);
            }
            if (!Program.InternalData.IsSchedulingDisabled)
                prvDTST.Change(GetNextTimer(), Timeout.Infinite);
        }
        /// <summary>
        /// Returns the delay in milliseconds until the next download. With TimesOfDay it takes the
        /// earliest time today at least MinSchedulingDifference away, or else the first time
        /// tomorrow. Otherwise it uses Periode, or zero when Periode is unset, and the result is
        /// never below the minimum. Example: times 08:00 and 17:00, minimum 5 minutes, now 16:58.
        /// 17:00 is only 2 minutes ahead, so the target is 08:00 tomorrow, 15 h 2 min away,
        /// returned as 54,120,000.
        /// </summary>
        private int GetNextTimer()
        {            
            TimeSpan minSchedulingDifference = Settings.Default.MinSchedulingDifference;
            TimeSpan nextTimeSpan = TimeSpan.Zero;
            if (Program.InternalData.IsTimesOfDay)
            {
                // Sorted so the first match is the nearest upcoming time and index 0 is the
                // earliest time for the next day.
                List<TimeSpan> timesOfDay = Program.InternalData.TimesOfDay.OrderBy(n => n).ToList();
                DateTime nowDateTime = DateTime.Now;
                TimeSpan nowTS = nowDateTime.TimeOfDay;
                int toFindIndex;
                for (toFindIndex = 0; toFindIndex < timesOfDay.Count; toFindIndex++)
                {
                    nextTimeSpan = timesOfDay[toFindIndex] - nowTS;
                    if (nextTimeSpan >= minSchedulingDifference)
                        break;
                }
                if (toFindIndex == timesOfDay.Count)
                {
                    // No time left today with enough margin, so the earliest time tomorrow is
                    // used.
                    DateTime nextTimeOfDay = nowDateTime.Date.AddDays(1).Add(timesOfDay[0]);
                    nextTimeSpan = nextTimeOfDay - nowDateTime;
                    Program.Logger.AddLog($"Next Time is {nextTimeOfDay}");
                }
                else
                {
                    Program.Logger.AddLog($"Next Time is {nowDateTime.Date.Add(timesOfDay[toFindIndex])}");
                }
            }
            else
            {
                if (Program.InternalData.Periode.HasValue)
                    nextTimeSpan = Program.InternalData.Periode.Value;
            }

            // Also catches the zero left when Periode is unset.
            if (nextTimeSpan < minSchedulingDifference)
            {
                Program.Logger.AddLog($"Very low difference {nextTimeSpan} reset to minimum {minSchedulingDifference}");
                nextTimeSpan = minSchedulingDifference;
            }
            // Cast to int for Timer.Change; int milliseconds cover about 24.8 days.
            return (int)nextTimeSpan.TotalMilliseconds;
        }
    }
}
