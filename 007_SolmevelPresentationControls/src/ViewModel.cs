/*
 * Form state for the connection control: the ViewModel holds the fields bound in
 * SqlDatabaseConnector and builds a connection string from them plus a password passed in.
 * DatabaseServer describes one enumerated SQL Server instance and gives two text forms of its
 * name. Both keep their values through DataEntity's named GetValue and SetValue.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Solmevel.Presentation.Controls
{
    public class ViewModel : DataEntity
    {

        /// <summary>
        /// These defaults describe the same connection as the control's default ConnectionString:
        /// localhost, database "Database", Windows authentication.
        /// </summary>
        public ViewModel()
        {
            this.ServerName = "localhost";
            this.IsWindowsAuthentication = true;
            this.IsNotInProcess = true;
            this.DatabaseName = "Database";
        }

        /// <summary>
        /// Filled on the UI thread by the server refresh in SqlDatabaseConnector.
        /// </summary>
        public List<DatabaseServer> Servers
        {
            get { return GetValue<List<DatabaseServer>>("Servers"); }
            set { SetValue<List<DatabaseServer>>("Servers", value); }
        }
        
        public string ServerName
        {
            get { return GetValue<string>("ServerName"); }
            set { SetValue<string>("ServerName", value); }
        }

        /// <summary>
        /// Filled from sp_databases results by the database refresh button.
        /// </summary>
        public string[] Databases
        {
            get { return GetValue<string[]>("Databases"); }
            set { SetValue<string[]>("Databases",value); }
        }

        public string DatabaseName
        {
            get { return GetValue<string>("DatabaseName"); }
            set { SetValue<string>("DatabaseName", value); }
        }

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

        /// <summary>
        /// Values are joined as given, except that user name and password are quoted when they hold
        /// characters that would end the value. For example, server "srv", database "Db", user "sa" and
        /// password "p" give "Data Source=srv;Initial Catalog=Db;User ID=sa;Password=p".
        /// forMetadata leaves out Initial Catalog.
        /// </summary>
        public string GetConnectionString(string password,bool forMetadata)
        {
            string connectionString = "Data Source=" + this.ServerName + ";";
            if (!forMetadata)
            {
                connectionString += "Initial Catalog=" + this.DatabaseName + ";";
            }
            if (this.IsWindowsAuthentication)
            {
                connectionString += "Integrated Security=True";
            }
            else
            {
                // Server and database names are joined unquoted, while user name and password go
                // through QuoteValue.
                connectionString += "User ID=" + QuoteValue(this.UserName) + ";Password=" + QuoteValue(password);
            }
            return connectionString;
        }

        /// <summary>
        /// Returns the value unchanged when it is null or empty, or when it has none of ';', '=',
        /// '"', '\'' and no leading or trailing space. Otherwise it wraps the value in double
        /// quotes and doubles any inner quote: "a;b" becomes "\"a;b\"", and x"y becomes "x""y"
        /// inside quotes.
        /// </summary>
        private static string QuoteValue(string value)
        {
            if (string.IsNullOrEmpty(value) || (value.IndexOfAny(new[] { ';', '=', '"', '\'' }) < 0 && value.Trim() == value))
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
        
        public FlowDirection FlowDirection
        {
            get { return GetValue<FlowDirection>("FlowDirection"); }
            set { SetValue<FlowDirection>("FlowDirection", value); }
        }

        /// <summary>
        /// False while a background request runs; SqlDatabaseConnector sets it back to true when
        /// results or failures return.
        /// </summary>
        public bool IsNotInProcess
        {
            get { return GetValue<bool>("IsNotInProcess"); }
            set { SetValue<bool>("IsNotInProcess", value); }
        }
        
    }

    public class DatabaseServer : DataEntity
    {
        #region Properties

        public string MachineName
        {
            get { return GetValue<string>("MachineName"); }
            set { SetValue<string>("MachineName", value); }
        }

        public string InstanceName
        {
            get { return GetValue<string>("InstanceName"); }
            set { SetValue<string>("InstanceName", value); }
        }

        public string Version
        {
            get { return GetValue<string>("Version"); }
            set { SetValue<string>("Version", value); }
        }

        /// <summary>
        /// Display text such as "SRV.SQLEXPRESS(15.0)" for machine SRV, instance SQLEXPRESS and
        /// version 15.0; without an instance it is "SRV(15.0)".
        /// </summary>
        public string FullText
        {
            get
            {
                string fullText = MachineName;
                if (!string.IsNullOrEmpty(InstanceName))
                    fullText += "." + InstanceName;
                fullText += "(" + this.Version + ")";
                return fullText;
            }
        }

        #endregion

        /// <summary>
        /// Gives the name in SQL Server's Data Source form, machine and instance joined by a
        /// backslash, for example "SRV\SQLEXPRESS", or just "SRV" without an instance.
        /// </summary>
        public override string ToString()
        {
            string result = this.MachineName;
            if (!string.IsNullOrEmpty(this.InstanceName))
            {
                result += "\\" + this.InstanceName;
            }
            return result;
        }

        /// <summary>
        /// Returns a new, empty DatabaseServer to the DataEntity base.
        /// </summary>
        protected override DataEntity CreateInstance()
        {
            return new DatabaseServer();
        }
    }
}
