/*
 * Runs as a Windows service that copies attendance traffic records from the configured devices
 * into a SQL Server database. OnStart loads settings, creates an STA dispatcher thread, builds
 * OcxHostForm on it synchronously and queues a first import from every device; unless scheduling
 * is disabled it then arms a one-shot timer. Each tick queues another read on the same dispatcher,
 * and that queued work re-arms the timer through GetNextTimer. A record is inserted only when
 * Utility.Exists does not find it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Minolin.Talrilia.DFace.IPC;
using System.Data;

namespace Minolin.Talrilia.DFace.Service
{
    partial class MinolinTalriliaDFaceService : ServiceBase
    {
        public MinolinTalriliaDFaceService()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Thread that owns prvForm; every device read is queued here so it runs on the thread that
        /// created the form.
        /// </summary>
        Solmevel.Threading.Dispatcher prvDispatcher;
        /// <summary>
        /// One-shot timer: both Change calls pass Timeout.Infinite as the period, and it is
        /// re-armed after each run.
        /// </summary>
        Timer prvTrafficSchedulingTimer;
        OcxHostForm prvForm;
        protected override void OnStart(string[] args)
        {
            Program.Logger.AddLog("Loading settings");
            try
            {
                // A failure is logged and startup continues with whatever InternalData holds.
                Program.InternalData.LoadData();
            }
            catch (Exception ex)
            {
                Program.Logger.AddLog("Loading settings error", ex);
            }
            
            // STA apartment because a Windows Forms form is created and used on this thread.
            prvDispatcher = Solmevel.Threading.Dispatcher.Create(ApartmentState.STA, ThreadPriority.Normal);
            Thread.Sleep(500);
            // Invoke waits until the form is built, so the import queued below finds prvForm set
            // unless construction threw.
            prvDispatcher.Invoke(() =>
            {
                try
                {
                    Program.Logger.AddLog("Initializing Ocx...");
                    prvForm = new OcxHostForm();
                    prvForm.Show();
                }
                catch (Exception ex)
                {
                    Program.Logger.AddLog("Ocx initialization error", ex);
                }
            });

            // BeginInvoke queues the startup import and returns, so OnStart does not wait on
            // devices or the database.
            prvDispatcher.BeginInvoke(new Action<object>((n) =>
            {
                SqlConnection connection = new SqlConnection(Program.InternalData.ConnectionString);
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    Program.Logger.AddLog("Sql Connection Error", ex);
                }
                // When Open failed the device loop is skipped and there is nothing to close.
                if (connection.State == ConnectionState.Open)
                {
                    try
                    {
                        foreach (DeviceEntity item in Program.InternalData.Devices)
                        {
                            // Checking Exists before Insert keeps a record already in the
                            // database, from this run or an earlier one, from being stored twice.
                            prvForm.GetNewTraffics(item, (Traffic att) =>
                            {
                                if (!Utility.Exists(att, connection))
                                {
                                    Utility.Insert(att, item.ID.ToString(), connection);
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.Logger.AddLog("Insert error", ex);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }), null);


            Program.Logger.AddLog("Starting Timer...");

            if (!Program.InternalData.IsSchedulingDisabled)
            {
                prvTrafficSchedulingTimer = new Timer(new TimerCallback(TrafficSchedulingTimerCallback));
                prvTrafficSchedulingTimer.Change(GetNextTimer(), Timeout.Infinite);
            }
        }

        void TrafficSchedulingTimerCallback(object state)
        {
            Program.Logger.AddLog("Starting Scheduled Traffic Operation...");
            // Moves the work off the timer thread onto the dispatcher, where prvForm lives.
            prvDispatcher.BeginInvoke(new Action<object>((n) =>
            {
                SqlConnection connection = new SqlConnection(Program.InternalData.ConnectionString);
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    Program.Logger.AddLog("Sql Connection Error", ex);
                }
                if (connection.State == ConnectionState.Open)
                {
                    try
                    {
                        foreach (DeviceEntity item in Program.InternalData.Devices)
                        {
                            prvForm.GetTraffics(item, (Traffic att) =>
                            {
                                if (!Utility.Exists(att, connection))
                                {
                                    Utility.Insert(att, item.ID.ToString(), connection);
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.Logger.AddLog("Insert error", ex);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
                // Re-armed at the end of the queued work and outside the connection check, so the
                // schedule continues after a failed connection and runs never overlap.
                prvTrafficSchedulingTimer.Change(GetNextTimer(), Timeout.Infinite);
            }), null);
        }

        /// <summary>
        /// Returns the delay in milliseconds until the next import, never less than
        /// MinSchedulingDifference. In times-of-day mode the sorted list is scanned for the first
        /// slot at least that far ahead: with times 08:00, 12:00 and 17:00, a 5-minute minimum and
        /// now 11:58, 08:00 gives a negative gap, 12:00 gives 2 minutes, and 17:00 gives 5h02m, so
        /// 18,120,000 is returned.
        /// </summary>
        private int GetNextTimer()
        {
            TimeSpan difference = Properties.Settings.Default.MinSchedulingDifference;
            TimeSpan nextTime = TimeSpan.Zero;
            if (Program.InternalData.IsTimesOfDay)
            {
                List<TimeSpan> times = Program.InternalData.TimesOfDay.OrderBy(n => n).ToList();
                int i;
                DateTime now = DateTime.Now;
                TimeSpan tm = now.TimeOfDay;
                for (i = 0; i < times.Count; i++)
                {
                    nextTime = times[i] - tm;
                    if (nextTime >= difference)
                        break;
                }
                // No slot today is far enough ahead, so the earliest slot tomorrow is used; at
                // 17:57 in the example that is 08:00 the next day, 14h03m away.
                if (i == times.Count)
                {
                    DateTime tmw = now.Date;
                    tmw = tmw.AddDays(1f);
                    DateTime tomorrow = tmw.Add(times[0]);
                    nextTime = tomorrow - now;
                    Program.Logger.AddLog(string.Format("Next Time is {0}", tomorrow));
                }
                else
                {
                    Program.Logger.AddLog(string.Format("Next Time is {0}", now.Date.Add(times[i])));
                }
            }
            else
            {
                nextTime = Program.InternalData.Periode.Value;
            }
            // Also raises a Periode shorter than the minimum up to the minimum.
            if (nextTime < difference)
            {
                Program.Logger.AddLog(string.Format("Very low difference {0} reset to minimum {1}", nextTime, difference));
                nextTime = difference;
            }

            return (int)nextTime.TotalMilliseconds;
        }
        protected override void OnStop()
        {
            prvDispatcher.Stop(false);
        }

        /// <summary>
        /// Maps the verify value by its remainder modulo 8: 9 gives 1 and so Enter, 3 and 6 both
        /// give Vacation, and 0, 7 or any negative value, whose remainder in C# is zero or
        /// negative, gives Normal.
        /// </summary>
        public static TrafficType ConvertToInOutMode(int nVerify,int nEnrollNum)
        {
            switch (nVerify % 8)
            {
                case 1:
                    return TrafficType.Enter;
                case 2:
                    return TrafficType.Exit;
                case 4:
                    return TrafficType.Mission;
                case 5:
                    return TrafficType.ServiceDelay;
                case 3:
                case 6:
                    return TrafficType.Vacation;
                default:
                    return TrafficType.Normal;
            }
        }
    }
}
