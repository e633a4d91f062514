/*
 * Checks whether a traffic record already exists in tblInOutData and inserts it, through two
 * parameterised SQL Server commands. CheckCommands builds both commands together for each thread.
 * Exists and Insert first ensure the commands exist, then set the connection and bind parameters
 * by index. Parameter order in CheckCommands must therefore match the indexes used. Date and time
 * are packed into integers and the traffic type into a byte code.
 */
using Solmevel;
using Minolin.Talrilia.Face.IPC;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;

namespace Minolin.Talrilia.Face
{
    public static class Utility
    {
        /// <summary>
        /// ThreadStatic gives each thread its own command pair, which starts null on every thread
        /// until CheckCommands runs there.
        /// </summary>
        [ThreadStatic]
        static DbCommand CheckCommandPrivate;
        [ThreadStatic]
        static DbCommand InsertCommandPrivate;

        /// <summary>
        /// Rebuilds only the calling thread's commands when IsOleDb changes. The rebuilt commands
        /// are still SqlCommand.
        /// </summary>
        private static void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOleDb")
                CheckCommands(true);
        }

        private static void CheckCommands(bool overrideThread = false)
        {
            // Checking only CheckCommandPrivate is enough because both commands are always created
            // together. overrideThread forces a rebuild even when they already exist.
            if (CheckCommandPrivate == null | overrideThread)
            {
                CheckCommandPrivate = new SqlCommand("SELECT COUNT(*) FROM dbo.tblInOutData WHERE (CardID = @CardID) AND (Date = @Date) AND (Time = @Time)");
                CheckCommandPrivate.CommandType = CommandType.Text;
                ((SqlCommand)(object)CheckCommandPrivate).Parameters.Add("@CardID", SqlDbType.BigInt);
                ((SqlCommand)(object)CheckCommandPrivate).Parameters.Add("@Date", SqlDbType.Int);
                ((SqlCommand)(object)CheckCommandPrivate).Parameters.Add("@Time", SqlDbType.Int);

                InsertCommandPrivate = new SqlCommand("INSERT INTO tblInOutData (CardID, Date, Time, InOutType, ReaderType, DeviceName, ReadCounter) VALUES (@CardID,@Date,@Time,@InOutType,@ReaderType,@DeviceName, 0)");
                InsertCommandPrivate.CommandType = CommandType.Text;
                ((SqlCommand)(object)InsertCommandPrivate).Parameters.Add("@CardID", SqlDbType.BigInt);
                ((SqlCommand)(object)InsertCommandPrivate).Parameters.Add("@Date", SqlDbType.Int);
                ((SqlCommand)(object)InsertCommandPrivate).Parameters.Add("@Time", SqlDbType.Int);
                ((SqlCommand)(object)InsertCommandPrivate).Parameters.Add("@InOutType", SqlDbType.TinyInt);
                ((SqlCommand)(object)InsertCommandPrivate).Parameters.Add("@ReaderType", SqlDbType.TinyInt);
                ((SqlCommand)(object)InsertCommandPrivate).Parameters.Add("@DeviceName", SqlDbType.NChar, 50);
            }
        }

        public static bool Exists(Traffic log, DbConnection connection)
        {
            CheckCommands();
            CheckCommandPrivate.Connection = connection;
            CheckCommandPrivate.Parameters[0].Value = log.PersonelCode;
            CheckCommandPrivate.Parameters[1].Value = ConvertDate(log.DateTime);
            CheckCommandPrivate.Parameters[2].Value = ConvertTime(log.DateTime);
            // SQL Server returns COUNT(*) as int, which the cast relies on.
            int Result = (int)CheckCommandPrivate.ExecuteScalar();
            return Result > 0;
        }
        public static int Insert(Traffic log, string deviceName, DbConnection connection)
        {
            CheckCommands();
            InsertCommandPrivate.Connection = connection;
            // The indexes follow the order in which CheckCommands added the parameters: CardID,
            // Date, Time, InOutType, ReaderType, DeviceName.
            InsertCommandPrivate.Parameters[0].Value = log.PersonelCode;
            InsertCommandPrivate.Parameters[1].Value = ConvertDate(log.DateTime);
            InsertCommandPrivate.Parameters[2].Value = ConvertTime(log.DateTime);
            InsertCommandPrivate.Parameters[3].Value = ConvertInOut(log.TrafficType);
            InsertCommandPrivate.Parameters[4].Value = 8;
            InsertCommandPrivate.Parameters[5].Value = deviceName;
            return InsertCommandPrivate.ExecuteNonQuery();
        }

        private static int ConvertDate(DateTime dateTime)
        {
            // Two-digit year packing: 2024-03-07 becomes 24*10000 + 3*100 + 7 = 240307, so years a
            // century apart give the same value.
            return (dateTime.Year % 100) * 10000 + dateTime.Month * 100 + dateTime.Day;
        }
        private static int ConvertTime(DateTime dateTime)
        {
            // 14:05:09 becomes 14*10000 + 5*100 + 9 = 140509. Milliseconds are dropped, so Exists
            // matches any record in the same second.
            return dateTime.Hour * 10000 + dateTime.Minute * 100 + dateTime.Second;
        }
        public static byte ConvertInOut(TrafficType inOutMode)
        {
            switch (inOutMode)
            {
                case TrafficType.Enter:
                    return 226;
                case TrafficType.Exit:
                    return 235;
                case TrafficType.Mission:
                    return 204;
                case TrafficType.Vacation:
                    return 236;
                case TrafficType.Normal:
                    return 237;
                // Any type not listed gets the same code as Normal.
                default:
                    return 237;
            }
        }

        public static CultureInfo EnCulture = new CultureInfo("en");
    }
}
