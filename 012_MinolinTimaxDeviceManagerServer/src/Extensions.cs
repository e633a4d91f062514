/*
 * Creates the trace log folder and one shared logger the first time the class is used. Log sends a
 * message, with or without an exception, to that logger. The two ToByte overloads turn a weekday
 * or an attendance type into a one-byte code.
 */
using System;

namespace Minolin.Timax.DeviceManager.Server
{
    public static class Extensions
    {
        public static Solmevel.Logger Logger;
        /// <summary>
        /// Runs once, before any member is first used. If creating the folder or setting its access
        /// fails, the type fails to initialize, and every later call throws
        /// TypeInitializationException.
        /// </summary>
        static Extensions()
        {
            if(!System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Trace Program Log\"))
            {
                System.IO.DirectoryInfo directoryInfo = System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Trace Program Log\");

                System.Security.AccessControl.DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
                // Grants the account named "everyone" Modify rights, but only when the folder is
                // newly created; a folder that already exists keeps its access list.
                directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("everyone", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.AccessControlType.Allow));
                directoryInfo.SetAccessControl(directorySecurity);
            }
            Logger = new Solmevel.Logger(@"Trace Program Log\Power Managment");
        }
        /// <summary>
        /// The receiver is never used; making this an extension on object lets any class simply
        /// write this.Log(...).
        /// </summary>
        public static void Log(this object any, Solmevel.LoggingLevel level, string log, Exception exception = null)
        {
            if (exception == null)
            {
                Logger.AddLog(log, level);
            }
            else
            {
                Logger.AddLog(log, exception, level);
            }
        }

        /// <summary>
        /// Numbers the week from Saturday = 0 up to Friday = 6, so Tuesday gives 3. The final
        /// return 0 is reached only for values outside the enum.
        /// </summary>
        public static byte ToByte(this DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Friday: return 6;
                case DayOfWeek.Monday: return 2;
                case DayOfWeek.Saturday: return 0;
                case DayOfWeek.Sunday: return 1;
                case DayOfWeek.Thursday: return 5;
                case DayOfWeek.Tuesday: return 3;
                case DayOfWeek.Wednesday: return 4;
            }
            return 0;
        }
        public static byte ToByte(this Common.AttendanceType ttype)
        {
            switch (ttype)
            {
                case Common.AttendanceType.Enter: return 0x2;
                case Common.AttendanceType.Exit: return 0x3;
                case Common.AttendanceType.ServiceDelay: return 0x6;
                case Common.AttendanceType.Mission: return 0x5;
                case Common.AttendanceType.Vacation: return 0x4;
                case Common.AttendanceType.General: return 0x1;


            }
            // Any attendance type not listed falls back to 0x1, the same code that General gets.
            return 0x1;
        }
    }
}
