/*
 * Stores attendance logs through SQL commands and through a comma-separated line format for a
 * temporary file. Each check-and-insert pair matches rows in its own way. AttendanceLog matches on
 * exact time and device, Traffic on personnel code and minute, and tblInOutData on card plus
 * packed date and time integers. The commands sit in thread-static fields that CheckCommands
 * builds the first time a thread needs them. Every public method then binds the caller's
 * connection and optional transaction, fills the parameters from the log and executes. Read parses
 * the lines that Write produces.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;

namespace Minolin.Timax.DeviceManager.Server.Common
{
    public static class Utility
    {
        public static readonly CultureInfo EnCulture = new CultureInfo("en");
        /// <summary>
        /// Unlike the commands below, this is one static instance shared by all threads, rebound to
        /// the given connection on every CheckTable call. The SQL creates AttendanceLog only when
        /// it is absent, so repeated calls leave an existing table as it is.
        /// </summary>
        static SqlCommand CheckAndCreatePrivate = new SqlCommand("IF OBJECT_ID(N'dbo.AttendanceLog', N'U') IS NULL BEGIN CREATE TABLE [dbo].[AttendanceLog]([ID] [int] IDENTITY(1,1) NOT NULL,[UserID] [bigint] NOT NULL,[DateTime] [datetime] NOT NULL,[DeviceID] [int] NOT NULL,[AttendanceType] [int] NOT NULL,[AuthenticationType] [int] NOT NULL,[InsertDateTime] [datetime] NOT NULL,CONSTRAINT [PK_AttendanceLog] PRIMARY KEY([ID] ASC))END");
        public static void CheckTable(SqlConnection connection)
        {
            CheckAndCreatePrivate.Connection = connection;
            CheckAndCreatePrivate.ExecuteNonQuery();
        }
        /// <summary>
        /// ThreadStatic gives each thread its own commands, so parameter values and connections set
        /// on one thread stay apart from another's. A ThreadStatic field initializer runs on only
        /// one thread, which is why these start null and are built lazily.
        /// </summary>
        [ThreadStatic]
        private static SqlCommand CheckCommandPrivate;
        [ThreadStatic]
        private static SqlCommand InsertCommandPrivate;
        [ThreadStatic]
        private static SqlCommand TimeCheckCommandPrivate;
        [ThreadStatic]
        private static SqlCommand TimeInsertCommandPrivate;
        [ThreadStatic]
        private static SqlCommand TimeUpdateCommandPrivate;
        [ThreadStatic]
        private static SqlCommand InOutCheckCommandPrivate;
        [ThreadStatic]
        private static SqlCommand InOutInsertCommandPrivate;
        /// <summary>
        /// Builds all seven per-thread commands at once, so testing one field for null tells
        /// whether the rest exist on this thread. Only the parameters are declared here; values,
        /// connection and transaction are set on each use.
        /// </summary>
        private static void CheckCommands()
        {
            if (CheckCommandPrivate == null)
            {
                CheckCommandPrivate = new SqlCommand(
                    "SELECT COUNT(*) FROM dbo.AttendanceLog WHERE (UserID = @UserID) AND (DateTime = @DateTime) AND (DeviceID = @DeviceID)"
                    );
                CheckCommandPrivate.CommandType = System.Data.CommandType.Text;
                CheckCommandPrivate.Parameters.Add("@UserID", System.Data.SqlDbType.BigInt);
                CheckCommandPrivate.Parameters.Add("@DateTime", System.Data.SqlDbType.DateTime);
                CheckCommandPrivate.Parameters.Add("@DeviceID", System.Data.SqlDbType.Int);

                InsertCommandPrivate = new SqlCommand(
                    "INSERT INTO [dbo].[AttendanceLog] ([UserID],[DateTime],[DeviceID],[AttendanceType],[AuthenticationType],[InsertDateTime]) VALUES (@UserID,@DateTime,@DeviceID,@AttendanceType,@AuthenticationType,@InsertDateTime)"
                    );
                InsertCommandPrivate.CommandType = System.Data.CommandType.Text;
                InsertCommandPrivate.Parameters.Add("@UserID", System.Data.SqlDbType.BigInt);
                InsertCommandPrivate.Parameters.Add("@DateTime", System.Data.SqlDbType.DateTime);
                InsertCommandPrivate.Parameters.Add("@DeviceID", System.Data.SqlDbType.Int);
                InsertCommandPrivate.Parameters.Add("@AttendanceType", System.Data.SqlDbType.Int);
                InsertCommandPrivate.Parameters.Add("@AuthenticationType", System.Data.SqlDbType.Int);
                InsertCommandPrivate.Parameters.Add("@InsertDateTime", System.Data.SqlDbType.DateTime);

                InOutCheckCommandPrivate = new SqlCommand(
                     "SELECT COUNT(*) FROM dbo.[tblInOutData] WHERE (CardID = @InOutCard) AND (Date = @InOutDate) AND (Time = @InOutTime)"
                     );
                InOutCheckCommandPrivate.CommandType = System.Data.CommandType.Text;
                InOutCheckCommandPrivate.Parameters.Add("@InOutCard", System.Data.SqlDbType.BigInt);
                InOutCheckCommandPrivate.Parameters.Add("@InOutDate", System.Data.SqlDbType.Int);
                InOutCheckCommandPrivate.Parameters.Add("@InOutTime", System.Data.SqlDbType.Int);

                InOutInsertCommandPrivate = new SqlCommand(
                    "INSERT INTO [dbo].[tblInOutData] ([CardID],[Date],[Time],[InOutType],[ReaderType],[DeviceName],[ReadCounter]) VALUES (@InOutCard,@InOutDate,@InOutTime,@InOutType,@ReaderType,@DeviceName,0)"
                    );
                InOutInsertCommandPrivate.CommandType = System.Data.CommandType.Text;
                InOutInsertCommandPrivate.Parameters.Add("@InOutCard", System.Data.SqlDbType.BigInt);
                InOutInsertCommandPrivate.Parameters.Add("@InOutDate", System.Data.SqlDbType.Int);
                InOutInsertCommandPrivate.Parameters.Add("@InOutTime", System.Data.SqlDbType.Int);
                InOutInsertCommandPrivate.Parameters.Add("@InOutType", System.Data.SqlDbType.TinyInt);
                InOutInsertCommandPrivate.Parameters.Add("@ReaderType", System.Data.SqlDbType.TinyInt);
                InOutInsertCommandPrivate.Parameters.Add("@DeviceName", System.Data.SqlDbType.NVarChar, 50);
                // The Traffic check finds rows through User.PersonelCode, not Traffic.UserID, so
                // the log's UserID is compared as a personnel code.
                TimeCheckCommandPrivate = new SqlCommand(
               "SELECT COUNT(*) FROM dbo.Traffic INNER JOIN dbo.[User] ON dbo.Traffic.UserID = dbo.[User].UserID WHERE(dbo.[User].PersonelCode = @UserID) AND(dbo.Traffic.Date = @Date)"
               );
                TimeCheckCommandPrivate.CommandType = System.Data.CommandType.Text;
                TimeCheckCommandPrivate.Parameters.Add("@UserID", System.Data.SqlDbType.BigInt);
                TimeCheckCommandPrivate.Parameters.Add("@Date", System.Data.SqlDbType.DateTime);

                // Copies User.UserID from every User whose PersonelCode cast to INT equals
                // @UserID. If none match, nothing is inserted.
                TimeInsertCommandPrivate = new SqlCommand(
                    "INSERT INTO Traffic ([UserID],[Date],[TrafficeTypeID],[Deleted]) SELECT [UserID],@Date,@TrafficeTypeID,0 from [User] WHERE CAST(PersonelCode AS INT)=@UserID"
                    );
                TimeInsertCommandPrivate.CommandType = System.Data.CommandType.Text;
                TimeInsertCommandPrivate.Parameters.Add("@UserID", System.Data.SqlDbType.BigInt);
                TimeInsertCommandPrivate.Parameters.Add("@Date", System.Data.SqlDbType.DateTime);
                TimeInsertCommandPrivate.Parameters.Add("@TrafficeTypeID", System.Data.SqlDbType.TinyInt);

                TimeUpdateCommandPrivate = new SqlCommand(
                    "UPDATE UserDailyInfo SET IsValid=0 FROM UserDailyInfo INNER JOIN [User] ON UserDailyInfo.UserID=[User].UserID WHERE CAST([User].PersonelCode AS INT)=@UserID AND UserDailyInfo.[Date]=@Date"
                    );
                TimeUpdateCommandPrivate.CommandType = System.Data.CommandType.Text;
                TimeUpdateCommandPrivate.Parameters.Add("@UserID", System.Data.SqlDbType.BigInt);
                TimeUpdateCommandPrivate.Parameters.Add("@Date", System.Data.SqlDbType.DateTime);
            }
        }
        /// <summary>
        /// True when a Traffic row exists for this personnel code at the same minute. Seconds are
        /// dropped, so 08:15:42 is looked up as 08:15:00.
        /// </summary>
        public static bool TimeExists(AttendanceLog log, SqlConnection connection, SqlTransaction tr = null)
        {
            CheckCommands();
            TimeCheckCommandPrivate.Connection = connection;
            TimeCheckCommandPrivate.Transaction = tr;
            TimeCheckCommandPrivate.Parameters["@UserID"].Value = log.UserID;
            TimeCheckCommandPrivate.Parameters["@Date"].Value = new DateTime(log.DateTime.Year, log.DateTime.Month, log.DateTime.Day, log.DateTime.Hour, log.DateTime.Minute, 0);
            int Count = (int)TimeCheckCommandPrivate.ExecuteScalar();
            return Count > 0;
        }
        /// <summary>
        /// Runs the UserDailyInfo update and then the Traffic insert on the same connection and
        /// transaction. It returns only the insert's affected-row count, so 0 means no User had a
        /// matching PersonelCode.
        /// </summary>
        public static int TimeInsert(AttendanceLog log, SqlConnection connection, SqlTransaction tr = null)
        {
            CheckCommands();
            TimeInsertCommandPrivate.Connection = connection;
            TimeInsertCommandPrivate.Transaction = tr;
            TimeInsertCommandPrivate.Parameters["@UserID"].Value = log.UserID;
            TimeInsertCommandPrivate.Parameters["@Date"].Value = new DateTime(log.DateTime.Year, log.DateTime.Month, log.DateTime.Day, log.DateTime.Hour, log.DateTime.Minute, 0);
            TimeInsertCommandPrivate.Parameters["@TrafficeTypeID"].Value = log.TrafficType.ToByte();
            TimeUpdateCommandPrivate.Connection = connection;
            TimeUpdateCommandPrivate.Transaction = tr;
            TimeUpdateCommandPrivate.Parameters["@UserID"].Value = log.UserID;
            // The daily row is matched on the date at 00:00, while Traffic gets the time cut to
            // the minute.
            TimeUpdateCommandPrivate.Parameters["@Date"].Value = new DateTime(log.DateTime.Year, log.DateTime.Month, log.DateTime.Day, 0, 0, 0);
            TimeUpdateCommandPrivate.ExecuteNonQuery();
            return TimeInsertCommandPrivate.ExecuteNonQuery();
        }
        /// <summary>
        /// Matches AttendanceLog on user, device and the full DateTime, seconds included.
        /// </summary>
        public static bool Exists(AttendanceLog log, SqlConnection connection, SqlTransaction tr = null)
        {
            CheckCommands();
            CheckCommandPrivate.Connection = connection;
            CheckCommandPrivate.Transaction = tr;
            CheckCommandPrivate.Parameters["@UserID"].Value = log.UserID;
            CheckCommandPrivate.Parameters["@DateTime"].Value = log.DateTime;
            CheckCommandPrivate.Parameters["@DeviceID"].Value = log.DeviceID;
            int Count = (int)CheckCommandPrivate.ExecuteScalar();
            return Count > 0;
        }
        public static int Insert(AttendanceLog log, SqlConnection connection, SqlTransaction tr = null)
        {
            CheckCommands();
            InsertCommandPrivate.Connection = connection;
            InsertCommandPrivate.Transaction = tr;
            InsertCommandPrivate.Parameters["@UserID"].Value = log.UserID;
            InsertCommandPrivate.Parameters["@DateTime"].Value = log.DateTime;
            InsertCommandPrivate.Parameters["@DeviceID"].Value = log.DeviceID;
            InsertCommandPrivate.Parameters["@AttendanceType"].Value = (int)log.TrafficType;
            InsertCommandPrivate.Parameters["@AuthenticationType"].Value = (int)log.VerifyMode;
            // InsertDateTime records the local time of the insert, not of the attendance event.
            InsertCommandPrivate.Parameters["@InsertDateTime"].Value = DateTime.Now;
            return InsertCommandPrivate.ExecuteNonQuery();
        }
        /// <summary>
        /// Matches tblInOutData on card, date and time only; the device plays no part.
        /// </summary>
        public static bool CenterExists(AttendanceLog log, SqlConnection connection, SqlTransaction tr)
        {
            CheckCommands();
            InOutCheckCommandPrivate.Connection = connection;
            InOutCheckCommandPrivate.Transaction = tr;
            InOutCheckCommandPrivate.Parameters["@InOutCard"].Value = log.UserID;
            InOutCheckCommandPrivate.Parameters["@InOutDate"].Value = ConvertDate(log.DateTime);
            InOutCheckCommandPrivate.Parameters["@InOutTime"].Value = ConvertTime(log.DateTime);
            int Count = (int)InOutCheckCommandPrivate.ExecuteScalar();
            return Count > 0;
        }
        public static int CenterInsert(AttendanceLog log, string deviceName, SqlConnection connection, SqlTransaction tr)
        {
            CheckCommands();
            InOutInsertCommandPrivate.Connection = connection;
            InOutInsertCommandPrivate.Transaction = tr;
            InOutInsertCommandPrivate.Parameters["@InOutCard"].Value = log.UserID;
            InOutInsertCommandPrivate.Parameters["@InOutDate"].Value = ConvertDate(log.DateTime);
            InOutInsertCommandPrivate.Parameters["@InOutTime"].Value = ConvertTime(log.DateTime);
            InOutInsertCommandPrivate.Parameters["@InOutType"].Value = (byte)log.TrafficType;
            // ReaderType is filled from the device ID, and the SQL always writes ReadCounter as 0.
            InOutInsertCommandPrivate.Parameters["@ReaderType"].Value = log.DeviceID;
            InOutInsertCommandPrivate.Parameters["@DeviceName"].Value = deviceName;
            return InOutInsertCommandPrivate.ExecuteNonQuery();

        }
        /// <summary>
        /// Packs a date as yymmdd. Year 2031, month 3, day 7 gives 31 * 10000 + 3 * 100 + 7 =
        /// 310307, so the century is dropped.
        /// </summary>
        static int ConvertDate(DateTime dateTime)
        {
            return (dateTime.Year % 100 * 10000) + (dateTime.Month * 100) + dateTime.Day;
        }
        /// <summary>
        /// Packs a time as hhmmss: 14:05:09 gives 140509, and fractions of a second are dropped.
        /// </summary>
        static int ConvertTime(DateTime dateTime)
        {
            return (dateTime.Hour * 10000) + (dateTime.Minute * 100) + dateTime.Second;
        }

        public static string TempFile
        {
            get
            {
                return System.AppDomain.CurrentDomain.BaseDirectory + "MinolinTimaxTempLog.temp";
            }
        }
        /// <summary>
        /// Returns false, with both outputs null, at end of stream or on an empty line. Fields come
        /// in Write's order: type, user ID, verification mode, timestamp and device ID. stri
        /// receives the timestamp text as written. A line with fewer than five fields, or with a
        /// field that cannot be parsed, throws.
        /// </summary>
        public static bool Read(StreamReader str, out AttendanceLog log, out string stri)
        {
            string line = str.ReadLine();
            if (string.IsNullOrEmpty(line))
            {
                log = null;
                stri = null;
                return false;
            }
            log = new AttendanceLog();
            string[] items = line.Split(',');
            // Enum.Parse accepts the enum name that Write puts out, and a plain number as well.
            log.TrafficType = (AttendanceType)Enum.Parse(typeof(AttendanceType), items[0]);
            log.UserID = long.Parse(items[1]);
            log.VerifyMode = (VerificationMode)Enum.Parse(typeof(VerificationMode), items[2]);
            // The '/' and ':' in the pattern are culture separators. Fixing the culture to en
            // keeps them as a slash and a colon on any machine, matching Write.
            log.DateTime = DateTime.ParseExact(items[3], "yyyy/MM/dd HH:mm:ss", EnCulture);
            stri = items[3];
            log.DeviceID = int.Parse(items[4]);
            return true;
        }
        public static void Write(AttendanceLog log, StreamWriter str)
        {
            // Enums are written through ToString, and Read turns that text back with Enum.Parse.
            str.Write(log.TrafficType);
            str.Write(',');
            str.Write(log.UserID);
            str.Write(',');
            str.Write(log.VerifyMode);
            str.Write(',');
            // Seconds are the finest unit written, so a log read back has no milliseconds.
            str.Write(log.DateTime.ToString("yyyy/MM/dd HH:mm:ss", EnCulture));
            str.Write(',');
            str.Write(log.DeviceID);
            str.WriteLine();
        }
    }
}
