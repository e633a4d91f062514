/*
 * Holds the program's saved settings, declared with IniFile("Settings") and XML serialization: the
 * device list, export options, database connection choices and the export schedule. Each property
 * reads and writes the FileSettings value store under a string key equal to its own name, and the
 * Default and IgnoreSaving attributes are left for that base to act on. GetConnectionString turns
 * the connection options into an ADO.NET connection string for either OLE DB or SqlClient, chosen
 * by IsOleDb.
 */
namespace Minolin.Face.Socket
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	using Solmevel;

	[IniFile("Settings")]
	[Serialization(SerializationType.Xml)]
	public class Settings : FileSettings
	{

		#region Devices

		[Default
		]
		public ObservableCollection<DeviceData> Devices
		{
			get { return GetValue<ObservableCollection<DeviceData>>("Devices"); }
			set { SetValue<ObservableCollection<DeviceData>>("Devices", value); }
		}

		#endregion

		public bool ClearOnExport
		{
			get { return GetValue<bool>("ClearOnExport"); }
			set { SetValue<bool>("ClearOnExport", value); }
		}

		#region BackgroundExporter

		public bool HasDatabase
		{
			get { return GetValue<bool>("HasDatabase"); }
			set { SetValue<bool>("HasDatabase", value); }
		}

		[IgnoreSaving]
		public List<DatabaseServer> Servers
		{
			get { return GetValue<List<DatabaseServer>>("Servers"); }
			set { SetValue<List<DatabaseServer>>("Servers", value); }
		}

		/// <summary>
		/// "." is the usual shorthand for the default instance on the local machine.
		/// </summary>
		[Default(".")]
		public string ServerName
		{
			get { return GetValue<string>("ServerName"); }
			set { SetValue<string>("ServerName", value); }
		}

		[IgnoreSaving]
		public string[] Databases
		{
			get { return GetValue<string[]>("Databases"); }
			set { SetValue<string[]>("Databases", value); }
		}

		[Default("dbDataCenter")]
		public string DatabaseName
		{
			get { return GetValue<string>("DatabaseName"); }
			set { SetValue<string>("DatabaseName", value); }
		}

		#region Login

		public bool HasSchedule
		{
			get { return GetValue<bool>("HasSchedule"); }
			set { SetValue<bool>("HasSchedule", value); }
		}

		public bool IsOleDb
		{
			get { return GetValue<bool>("IsOleDb"); }
			set { SetValue<bool>("IsOleDb", value); }
		}

		[Default(true)]
		public bool IsWindowsAuthentication
		{
			get { return GetValue<bool>("IsWindowsAuthentication"); }
			set { SetValue<bool>("IsWindowsAuthentication", value); }
		}

		public string UserName
		{
			get { return GetValue<string>("UserName"); }
			set { SetValue<string>("UserName", value); }
		}

		public string Password
		{
			get { return GetValue<string>("Password"); }
			set { SetValue<string>("Password", value); }
		}

		/// <summary>
		/// DatabasePassword, not Password, is the one GetConnectionString puts into SQL login
		/// strings.
		/// </summary>
		public string DatabasePassword
		{
			get { return GetValue<string>("DatabasePassword"); }
			set { SetValue<string>("DatabasePassword", value); }
		}

		/// <summary>
		/// forMetadata leaves out Initial Catalog so the string reaches the server without naming
		/// DatabaseName. Example with IsOleDb false, ServerName ".", DatabaseName "dbDataCenter"
		/// and Windows authentication: "Data Source=.;Initial Catalog=dbDataCenter;Integrated
		/// Security=True". With IsWindowsAuthentication false the string ends in User ID and
		/// Password taken from UserName and DatabasePassword.
		/// </summary>
		public string GetConnectionString(bool forMetadata)
		{
			string connectionString;
			if (IsOleDb)
			{
				// OLE DB needs a Provider keyword and spells integrated security as SSPI; the
				// SqlClient branch uses neither.
				connectionString = "Provider = sqloledb;Data Source=" + ServerName + ";";
				if (!forMetadata)
					connectionString += "Initial Catalog=" + DatabaseName + ";";
				if (IsWindowsAuthentication)
					connectionString += "Integrated Security=SSPI";
				else
					connectionString += "User ID=" + UserName + ";Password=" + DatabasePassword;
			}
			else
			{
				connectionString = "Data Source=" + ServerName + ";";
				if (!forMetadata)
					connectionString += "Initial Catalog=" + DatabaseName + ";";
				if (IsWindowsAuthentication)
					connectionString += "Integrated Security=True";
				else
					connectionString += "User ID=" + UserName + ";Password=" + DatabasePassword;
			}
			return connectionString;
		}

		/// <summary>
		/// Connection string that includes the database (Initial Catalog).
		/// </summary>
		public string GetConnectionString()
		{
			return GetConnectionString(false);
		}

		#endregion

		#region Schedule

		[Default]
		public ObservableCollection<TimeSpan> TimesOfTheDay
		{
			get { return GetValue<ObservableCollection<TimeSpan>>("TimesOfTheDay"); }
			set { SetValue<ObservableCollection<TimeSpan>>("TimesOfTheDay", value); }
		}

		public byte PeriodType
		{
			get { return GetValue<byte>("PeriodType"); }
			set { SetValue<byte>("PeriodType", value); }
		}

		[Default((byte)1)]
		public byte? DayPeriod
		{
			get { return GetValue<byte?>("DayPeriod"); }
			set { SetValue<byte?>("DayPeriod", value); }
		}

		[IgnoreSaving]
		public byte? MM
		{
			get { return GetValue<byte?>("MM"); }
			set { SetValue<byte?>("MM", value); }
		}

		[IgnoreSaving]
		public byte? HH
		{
			get { return GetValue<byte?>("HH"); }
			set { SetValue<byte?>("HH", value); }
		}

		[IgnoreSaving]
		public TimeSpan? SelectedTime
		{
			get { return GetValue<TimeSpan?>("SelectedTime"); }
			set { SetValue<TimeSpan?>("SelectedTime", value); }
		}

		[Default((byte)30, true)]
		public Solmevel.BitManager MonthPeriod
		{
			get { return GetValue<Solmevel.BitManager>("MonthPeriod"); }
			set { SetValue<Solmevel.BitManager>("MonthPeriod", value); }
		}

		[Default((byte)7, true)]
		public Solmevel.BitManager WeekPeriod
		{
			get { return GetValue<Solmevel.BitManager>("WeekPeriod"); }
			set { SetValue<Solmevel.BitManager>("WeekPeriod", value); }
		}
		#endregion

		#endregion
	}
}
