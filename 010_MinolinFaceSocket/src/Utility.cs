/*
 * Moves attendance data between the program and the dbo.tblInOutData table, over OLE DB or
 * SqlClient as Settings.IsOleDb chooses. Utility.Settings must be assigned and Initialize called
 * before any database method; Initialize builds the shared select and update commands, while the
 * check and insert commands are built per thread on first use. Logs are stored with dates packed
 * as YYMMDD, times as HHMMSS and in/out modes as byte codes; GetTraffics reads rows still at
 * ReadCounter 0 and UpdateTraffic marks them one by one. Read and Write handle one comma-separated
 * log per text line.
 */
namespace Minolin.Face.Socket
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Data;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Data.SqlClient;
	using System.ComponentModel;

	public static class Utility
	{
		/// <summary>
		/// Must be set before Initialize, which subscribes to its PropertyChanged and reads
		/// IsOleDb.
		/// </summary>
		public static Settings Settings;

		/// <summary>
		/// ThreadStatic gives each thread its own check and insert command, so their parameter
		/// values are not shared between threads; each starts null on a new thread until
		/// CheckCommands fills it.
		/// </summary>
		[ThreadStatic]
		static DbCommand CheckCommandPrivate;
		[ThreadStatic]
		static DbCommand InsertCommandPrivate;

		/// <summary>
		/// Shared by all threads and rebuilt by Initialize; the three parameter fields point into
		/// UpdateTrafficCommand so UpdateTraffic can set values without looking them up.
		/// </summary>
		static DbCommand GetTrafficCommand;
		static DbCommand UpdateTrafficCommand;
		static DbParameter ParamCardID;
		static DbParameter ParamDate;
		static DbParameter ParamTime;

		public static void Initialize()
		{
			Settings.PropertyChanged += Settings_PropertyChanged;
			if (Settings.IsOleDb)
			{
				GetTrafficCommand = new OleDbCommand("SELECT CardID, Date, Time, InOutType, DeviceName FROM dbo.tblInOutData WHERE (ReadCounter = 0)");

				// OLE DB binds ? placeholders by position, so the parameters are added in the
				// order CardID, Date, Time of the WHERE clause.
				UpdateTrafficCommand = new OleDbCommand("UPDATE dbo.tblInOutData SET ReadCounter = 1 WHERE (CardID = ?) AND (Date = ?) AND (Time = ?)");
				ParamCardID = new OleDbParameter("CardID", OleDbType.BigInt);
				ParamDate = new OleDbParameter("Date", OleDbType.Integer);
				ParamTime = new OleDbParameter("Time", OleDbType.Integer);
				UpdateTrafficCommand.Parameters.Add(ParamCardID);
				UpdateTrafficCommand.Parameters.Add(ParamDate);
				UpdateTrafficCommand.Parameters.Add(ParamTime);
			}
			else
			{
				GetTrafficCommand = new SqlCommand("SELECT CardID, Date, Time, InOutType, DeviceName FROM dbo.tblInOutData WHERE (ReadCounter = 0)");

				UpdateTrafficCommand = new SqlCommand("UPDATE dbo.tblInOutData SET ReadCounter = 1 WHERE (CardID = @CardID) AND (Date = @Date) AND (Time = @Time)");
				ParamCardID = ((SqlCommand)UpdateTrafficCommand).Parameters.Add("@CardID", SqlDbType.BigInt);
				ParamDate = ((SqlCommand)UpdateTrafficCommand).Parameters.Add("@Date", SqlDbType.Int);
				ParamTime = ((SqlCommand)UpdateTrafficCommand).Parameters.Add("@Time", SqlDbType.Int);
			}
		}

		/// <summary>
		/// On an IsOleDb change, the shared commands and the calling thread's commands are rebuilt
		/// for the new provider. Other threads keep their old commands until their next Exists or
		/// Insert, where the provider test in CheckCommands no longer matches and rebuilds them.
		/// </summary>
		static void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsOleDb")
			{
				Initialize();
				CheckCommands(true);
			}
		}

		/// <summary>
		/// Creates the per-thread commands when missing, when built for the other provider, or always
		/// when overrideThread is true. The
		/// non-short-circuit | still tests both operands, which has no effect here.
		/// </summary>
		static void CheckCommands(bool overrideThread = false)
		{
			// Rebuilds when this thread has no command yet, when forced, or when the command type
			// no longer matches IsOleDb, for example an OleDbCommand left over after IsOleDb
			// became false.
			if (CheckCommandPrivate == null | overrideThread | (CheckCommandPrivate is OleDbCommand) != Settings.IsOleDb)
			{
				if (Settings.IsOleDb)
				{
					// Exists and Insert set parameters by index, so the add order here must follow
					// the ? placeholders, and the SqlClient branch must use the same order.
					CheckCommandPrivate = new OleDbCommand("SELECT COUNT(*) FROM dbo.tblInOutData WHERE (CardID = ?) AND (Date = ?) AND (Time = ?)");
					CheckCommandPrivate.CommandType = CommandType.Text;
					((OleDbCommand)CheckCommandPrivate).Parameters.Add("CardID", OleDbType.BigInt);
					((OleDbCommand)CheckCommandPrivate).Parameters.Add("Date", OleDbType.Integer);
					((OleDbCommand)CheckCommandPrivate).Parameters.Add("Time", OleDbType.Integer);

					// ReadCounter is written as the literal 0, so each inserted row is returned by
					// GetTraffics until UpdateTraffic marks it.
					InsertCommandPrivate = new OleDbCommand("INSERT INTO tblInOutData (CardID, Date, Time, InOutType, ReaderType, DeviceName, ReadCounter) VALUES (?,?,?,?,?,?, 0)");
					InsertCommandPrivate.CommandType = CommandType.Text;
					((OleDbCommand)InsertCommandPrivate).Parameters.Add("CardID", OleDbType.BigInt);
					((OleDbCommand)InsertCommandPrivate).Parameters.Add("Date", OleDbType.Integer);
					((OleDbCommand)InsertCommandPrivate).Parameters.Add("Time", OleDbType.Integer);
					((OleDbCommand)InsertCommandPrivate).Parameters.Add("InOutType", OleDbType.UnsignedTinyInt);
					((OleDbCommand)InsertCommandPrivate).Parameters.Add("ReaderType", OleDbType.UnsignedTinyInt);
					((OleDbCommand)InsertCommandPrivate).Parameters.Add("DeviceName", OleDbType.WChar, 50);
				}
				else
				{
					CheckCommandPrivate = new SqlCommand("SELECT COUNT(*) FROM dbo.tblInOutData WHERE (CardID = @CardID) AND (Date = @Date) AND (Time = @Time)");
					CheckCommandPrivate.CommandType = CommandType.Text;
					((SqlCommand)CheckCommandPrivate).Parameters.Add("@CardID", SqlDbType.BigInt);
					((SqlCommand)CheckCommandPrivate).Parameters.Add("@Date", SqlDbType.Int);
					((SqlCommand)CheckCommandPrivate).Parameters.Add("@Time", SqlDbType.Int);

					InsertCommandPrivate = new SqlCommand("INSERT INTO tblInOutData (CardID, Date, Time, InOutType, ReaderType, DeviceName, ReadCounter) VALUES (@CardID,@Date,@Time,@InOutType,@ReaderType,@DeviceName, 0)");
					InsertCommandPrivate.CommandType = CommandType.Text;
					((SqlCommand)InsertCommandPrivate).Parameters.Add("@CardID", SqlDbType.BigInt);
					((SqlCommand)InsertCommandPrivate).Parameters.Add("@Date", SqlDbType.Int);
					((SqlCommand)InsertCommandPrivate).Parameters.Add("@Time", SqlDbType.Int);
					((SqlCommand)InsertCommandPrivate).Parameters.Add("@InOutType", SqlDbType.TinyInt);
					((SqlCommand)InsertCommandPrivate).Parameters.Add("@ReaderType", SqlDbType.TinyInt);
					((SqlCommand)InsertCommandPrivate).Parameters.Add("@DeviceName", SqlDbType.NChar, 50);
				}
			}
		}

		/// <summary>
		/// Runs the shared SELECT on the given connection, which must already be open, and Load
		/// reads every unread row into a new table before the reader is disposed.
		/// </summary>
		public static DataTable GetTraffics(DbConnection connection)
		{
			GetTrafficCommand.Connection = connection;
			DataTable dt = new DataTable();
			using (DbDataReader reader = GetTrafficCommand.ExecuteReader())
			{
				dt.Load(reader);
			}
			return dt;
		}

		/// <summary>
		/// The row must have CardID, Date and Time columns, as rows from GetTraffics do; every
		/// table row sharing those three values is marked, not only one.
		/// </summary>
		public static void UpdateTraffic(DataRow row, DbConnection connection)
		{
			UpdateTrafficCommand.Connection = connection;

			ParamCardID.Value = row["CardID"];
			ParamDate.Value = row["Date"];
			ParamTime.Value = row["Time"];

			UpdateTrafficCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Matches on user, date and time only, so a second log for the same user in the same
		/// second counts as existing whatever its in/out mode or device.
		/// </summary>
		public static bool Exists(AttendanceLog log, DbConnection connection)
		{
			CheckCommands();
			CheckCommandPrivate.Connection = connection;
			CheckCommandPrivate.Parameters[0].Value = log.UserID;
			CheckCommandPrivate.Parameters[1].Value = ConvertDate(log.DateTime);
			CheckCommandPrivate.Parameters[2].Value = ConvertTime(log.DateTime);

			int count = (int)CheckCommandPrivate.ExecuteScalar();
			return count > 0;
		}

		public static int Insert(AttendanceLog log, string deviceName, DbConnection connection)
		{
			CheckCommands();
			InsertCommandPrivate.Connection = connection;
			InsertCommandPrivate.Parameters[0].Value = log.UserID;
			InsertCommandPrivate.Parameters[1].Value = ConvertDate(log.DateTime);
			InsertCommandPrivate.Parameters[2].Value = ConvertTime(log.DateTime);
			InsertCommandPrivate.Parameters[3].Value = ConvertInOut(log.InOutMode);
			InsertCommandPrivate.Parameters[4].Value = 8;
			InsertCommandPrivate.Parameters[5].Value = deviceName;
			return InsertCommandPrivate.ExecuteNonQuery();
		}

		/// <summary>
		/// Packs the date as YYMMDD with the century dropped: year digits 24, month 3, day 9 give
		/// 240309, while year digits 05, month 1, day 2 give the five-digit 50102.
		/// </summary>
		static int ConvertDate(DateTime dateTime)
		{
			return ((dateTime.Year % 100) * 10000) + (dateTime.Month * 100) + dateTime.Day;
		}

		/// <summary>
		/// Packs the time as HHMMSS: 14:05:09 gives 140000 + 500 + 9 = 140509; fractions of a
		/// second are dropped.
		/// </summary>
		static int ConvertTime(DateTime dateTime)
		{
			return (dateTime.Hour * 10000) + (dateTime.Minute * 100) + dateTime.Second;
		}

		/// <summary>
		/// Any mode without its own case is stored as the Normal code.
		/// </summary>
		public static byte ConvertInOut(InOutMode inOutMode)
		{
			switch (inOutMode)
			{
				case InOutMode.Enter:
					return 0xe2;
				case InOutMode.Exit:
					return 0xeb;
				case InOutMode.Service:
					return 0xca;
				case InOutMode.Mission:
					return 0xcc;
				case InOutMode.Vacation:
					return 0xec;
				case InOutMode.Normal:
					return 0xed;
				default:
					return 0xed;
			}
		}

		/// <summary>
		/// Reverse of the method above. Unknown codes fall back to Normal.
		/// </summary>
		public static InOutMode ConvertInOut(byte inOutModeCode)
		{
			switch (inOutModeCode)
			{
				case 0Xe2:
					return InOutMode.Enter;
				case 0Xeb:
					return InOutMode.Exit;
				case 0Xca:
					return InOutMode.Service;
				case 0Xcc:
					return InOutMode.Mission;
				case 0Xec:
					return InOutMode.Vacation;
				case 0Xed:
					return InOutMode.Normal;
			}
			return InOutMode.Normal;
		}

		/// <summary>
		/// Numbers the week from Saturday: Saturday 0, Sunday 1, and so on to Friday 6; the final
		/// return 0 is reached only for values outside the DayOfWeek members.
		/// </summary>
		public static byte ConvertDayOfWeek(DayOfWeek dayOfWeek)
		{
			switch (dayOfWeek)
			{
				case DayOfWeek.Friday:
					return 6;

				case DayOfWeek.Monday:
					return 2;

				case DayOfWeek.Saturday:
					return 0;

				case DayOfWeek.Sunday:
					return 1;

				case DayOfWeek.Thursday:
					return 5;

				case DayOfWeek.Tuesday:
					return 3;

				case DayOfWeek.Wednesday:
					return 4;
			}
			return 0;
		}

		public static string TempFile
		{
			get
			{
				return AppDomain.CurrentDomain.BaseDirectory + "FaceTempLog.temp";
			}
		}

		/// <summary>
		/// A fixed culture keeps the "/" and ":" separators in the log text the same on every
		/// machine, so text from Write parses in Read.
		/// </summary>
		public static CultureInfo EnCulture = new CultureInfo("en");

		/// <summary>
		/// Returns false at end of stream or on an empty line. Fields, in Write's order, are the
		/// InOutMode name, UserID, the VerifyMode name, the date and time, and DeviceID; stri
		/// returns the raw date text. A malformed line throws from the parse calls instead of
		/// returning false.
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
			string[] splitted = line.Split(new char[] { ',' });
			log.InOutMode = (InOutMode)Enum.Parse(typeof(InOutMode), splitted[0]);
			log.UserID = long.Parse(splitted[1]);
			log.VerifyMode = (VerifyMode)Enum.Parse(typeof(VerifyMode), splitted[2]);
			log.DateTime = DateTime.ParseExact(splitted[3], "yyyy/MM/dd HH:mm:ss", EnCulture);
			stri = splitted[3];
			log.DeviceID = int.Parse(splitted[4]);
			return true;
		}

		/// <summary>
		/// IsChecked is not written, so it is not carried through the file.
		/// </summary>
		public static void Write(AttendanceLog log, StreamWriter str)
		{
			str.Write(log.InOutMode.ToString());
			str.Write(',');
			str.Write(log.UserID);
			str.Write(',');
			str.Write(log.VerifyMode.ToString());
			str.Write(',');
			str.Write(log.DateTime.ToString("yyyy/MM/dd HH:mm:ss", EnCulture));
			str.Write(',');
			str.Write(log.DeviceID);
			str.WriteLine();
		}
	}
}
