/*
 * Writes attendance records to tblInOutData through either OLE DB or SQL Server, chosen by
 * Program.InternalData.IsOleDb. CheckCommands lazily builds a per-thread pair of parameterized
 * commands: a duplicate-count query and an insert. Exists and Insert reuse these commands by
 * attaching the caller's connection and filling the parameters by position. Timestamps are encoded
 * as integer date and time values, and the traffic type as one byte.
 */
using Minolin.Talrilia.DFace.IPC;
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Minolin.Talrilia.DFace
{
    public static class Utility
    {
        /// <summary>
        /// ThreadStatic gives each thread its own commands, which start null on every thread, so
        /// one thread's filled parameters never reach another.
        /// </summary>
        [ThreadStatic]
        private static DbCommand CheckCommandPrivate;

        [ThreadStatic]
        private static DbCommand InsertCommandPrivate;

        /// <summary>
        /// Rebuilds the commands when IsOleDb changes, but only the copies that belong to the
        /// thread raising the event.
        /// </summary>
        private static void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOleDb")
                CheckCommands(true);
        }
        private static void CheckCommands(bool overrideThread = false)
        {
            // The non-short-circuit | evaluates both sides. Either a missing command on this
            // thread or a forced rebuild recreates both commands together.
            if (CheckCommandPrivate == null | overrideThread)
            {
                if (Program.InternalData.IsOleDb)
                {
                    // OLE DB binds ? markers by position, so the order of the Add calls must match
                    // the order of the markers in the SQL.
                    CheckCommandPrivate = new OleDbCommand("SELECT COUNT(*) FROM dbo.tblInOutData WHERE (CardID = ?) AND (Date = ?) AND (Time = ?)");
                    CheckCommandPrivate.CommandType = System.Data.CommandType.Text;
                    (CheckCommandPrivate as OleDbCommand).Parameters.Add("CardID", OleDbType.BigInt);
                    (CheckCommandPrivate as OleDbCommand).Parameters.Add("Date", OleDbType.Integer);
                    (CheckCommandPrivate as OleDbCommand).Parameters.Add("Time", OleDbType.Integer);

                    InsertCommandPrivate = new OleDbCommand("INSERT INTO tblInOutData (CardID, Date, Time, InOutType, ReaderType, DeviceName, ReadCounter) VALUES (?,?,?,?,?,?, 0)");
                    InsertCommandPrivate.CommandType = System.Data.CommandType.Text;
                    (InsertCommandPrivate as OleDbCommand).Parameters.Add("CardID", OleDbType.BigInt);
                    (InsertCommandPrivate as OleDbCommand).Parameters.Add("Date", OleDbType.Integer);
                    (InsertCommandPrivate as OleDbCommand).Parameters.Add("Time", OleDbType.Integer);
                    (InsertCommandPrivate as OleDbCommand).Parameters.Add("InOutType", OleDbType.UnsignedTinyInt);
                    (InsertCommandPrivate as OleDbCommand).Parameters.Add("ReaderType", OleDbType.UnsignedTinyInt);
                    (InsertCommandPrivate as OleDbCommand).Parameters.Add("DeviceName", OleDbType.WChar, 50);
                }
                else
                {
                    // SqlClient names its parameters, but Exists and Insert still set values by
                    // index, so the Add order must match the OLE DB branch.
                    CheckCommandPrivate = new SqlCommand("SELECT COUNT(*) FROM dbo.tblInOutData WHERE (CardID = @CardID) AND (Date = @Date) AND (Time = @Time)");
                    CheckCommandPrivate.CommandType = System.Data.CommandType.Text;
                    (CheckCommandPrivate as SqlCommand).Parameters.Add("@CardID", System.Data.SqlDbType.BigInt);
                    (CheckCommandPrivate as SqlCommand).Parameters.Add("@Date", System.Data.SqlDbType.Int);
                    (CheckCommandPrivate as SqlCommand).Parameters.Add("@Time", System.Data.SqlDbType.Int);

                    InsertCommandPrivate = new SqlCommand("INSERT INTO tblInOutData (CardID, Date, Time, InOutType, ReaderType, DeviceName, ReadCounter) VALUES (@CardID,@Date,@Time,@InOutType,@ReaderType,@DeviceName, 0)");
                    InsertCommandPrivate.CommandType = System.Data.CommandType.Text;
                    (InsertCommandPrivate as SqlCommand).Parameters.Add("@CardID", System.Data.SqlDbType.BigInt);
                    (InsertCommandPrivate as SqlCommand).Parameters.Add("@Date", System.Data.SqlDbType.Int);
                    (InsertCommandPrivate as SqlCommand).Parameters.Add("@Time", System.Data.SqlDbType.Int);
                    (InsertCommandPrivate as SqlCommand).Parameters.Add("@InOutType", System.Data.SqlDbType.TinyInt);
                    (InsertCommandPrivate as SqlCommand).Parameters.Add("@ReaderType", System.Data.SqlDbType.TinyInt);
                    (InsertCommandPrivate as SqlCommand).Parameters.Add("@DeviceName", System.Data.SqlDbType.NChar, 50);
                }
            }
        }

        /// <summary>
        /// Returns true when a row already has this card, date and time. The cast expects
        /// ExecuteScalar to return a boxed int.
        /// </summary>
        public static bool Exists(Traffic log, DbConnection connection)
        {
            CheckCommands();
            CheckCommandPrivate.Connection = connection;
            CheckCommandPrivate.Parameters[0].Value = log.PersonelCode;
            CheckCommandPrivate.Parameters[1].Value = ConvertDate(log.DateTime);
            CheckCommandPrivate.Parameters[2].Value = ConvertTime(log.DateTime);
            int i = (int)CheckCommandPrivate.ExecuteScalar();
            return i > 0;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery. ReadCounter is written as a literal
        /// 0 in the SQL, not as a parameter.
        /// </summary>
        public static int Insert(Traffic log, string deviceName, DbConnection connection)
        {
            CheckCommands();
            InsertCommandPrivate.Connection = connection;
            InsertCommandPrivate.Parameters[0].Value = log.PersonelCode;
            InsertCommandPrivate.Parameters[1].Value = ConvertDate(log.DateTime);
            InsertCommandPrivate.Parameters[2].Value = ConvertTime(log.DateTime);
            InsertCommandPrivate.Parameters[3].Value = ConvertInOut(log.TrafficType);
            // ReaderType is the constant 8 for every inserted row.
            InsertCommandPrivate.Parameters[4].Value = 8;
            InsertCommandPrivate.Parameters[5].Value = deviceName;
            return InsertCommandPrivate.ExecuteNonQuery();
        }
        private static int ConvertDate(DateTime dateTime)
        {
            // Builds YYMMDD as an integer from the two-digit year times 10000, plus the month
            // times 100, plus the day. Years ending 00 to 09 lose their leading zero and give
            // fewer than six digits.
            return (((dateTime.Year % 100) * 10000) + (dateTime.Month * 100) + dateTime.Day);
        }
        private static int ConvertTime(DateTime dateTime)
        {
            // Builds HHMMSS the same way: 14:05:09 gives 140000 + 500 + 9 = 140509, and times
            // before 10:00 have fewer than six digits.
            return ((dateTime.Hour * 10000) + (dateTime.Minute * 100) + dateTime.Second);
        }

        /// <summary>
        /// Maps each traffic type to a fixed byte stored as InOutType. Normal and any unlisted
        /// value share one code.
        /// </summary>
        public static byte ConvertInOut(TrafficType inOutMode)
        {
            switch (inOutMode)
            {
                case TrafficType.Enter:
                    return 0xE2;
                case TrafficType.Exit:
                    return 0xEB;
                case TrafficType.ServiceDelay:
                    return 0xCA;
                case TrafficType.Mission:
                    return 0xCC;
                case TrafficType.Vacation:
                    return 0xEC;
                case TrafficType.Normal:
                    return 0xED;
                default:
                    return 0xED;
            }
        }

        /// <summary>
        /// A single English CultureInfo, created once and shared through this public static field.
        /// </summary>
        public static System.Globalization.CultureInfo EnCulture = new System.Globalization.CultureInfo("en");
    }
}
