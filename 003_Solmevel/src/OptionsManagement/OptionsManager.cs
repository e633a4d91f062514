using System.Data.Common;
using System.Data;
using System.Data.SqlClient;
using System;
using System.Globalization;
namespace Solmevel.OptionsManagement
{
    /// <summary>
    /// Base for a name/value settings store. Subclasses supply the connection and the four
    /// commands, and every option value is written as a string in the invariant-like "en" culture.
    /// </summary>
    public abstract class OptionsManager
    {
        /// <summary>Gets or Sets the database connection instance.</summary>
        /// <remarks>For database layer access, inherited implementtions may use a specific database instance (e.g. SqlDbConnection) in their own code.</remarks>
        public virtual DbConnection Connection { get; set; }
        /// <summary>Gets or Sets the transaction instance.</summary>
        /// <remarks>For database layer access, inherited implementtions may use a specific database transaction instance (e.g. SqlTransaction) in their own code.</remarks>
        public virtual DbTransaction Transaction { get; set; }
        /// <summary>Gets the option table name.</summary>
        protected virtual string TableName { get { return "Options"; } }
        /// <summary>Gets the column name that used as search key.</summary>
        protected virtual string NameParameterName { get { return "Name"; } }
        /// <summary>Gets the column name that used to get or assign the value.</summary>
        protected virtual string ValueParameterName { get { return "Value"; } }
        /// <summary>Gets the db connection that used to load or save the options</summary>
        /// <remarks>The inherited implementation should implement this method to create and return the connection instance</remarks>
        protected abstract DbConnection GetConnection();

        /// <summary>
        /// Gets the DbCommand that used to select the option record
        /// </summary>
        /// <remarks>Insert a parameter named @Name that contains the option name</remarks>
        /// <returns>DbCommand that used to select the option record</returns>
        protected abstract DbCommand GetSelectCommand();
        /// <summary>Gets the DbCommand that used to insert the option record</summary>
        /// <remarks>Insert a parameter named @Name that contains option name and another parameter named @Value that holds the option value</remarks>
        /// <returns>DbCommand that used to insert the option record</returns>
        protected abstract DbCommand GetInsertCommand();
        /// <summary>Gets the DbCommand that used to update the option value</summary>
        /// <remarks>Insert a parameter named @Name that contains option name and another parameter named @Value that holds the option value</remarks>
        /// <returns>DbCommand that used to update the option value</returns>
        protected abstract DbCommand GetUpdateCommand();
        /// <summary>Gets the db command that used to delete the option</summary>
        /// <remarks>Insert a parameter named @Name that contains option name</remarks>
        /// <returns>DbCommand that used to delete the option</returns>
        protected abstract DbCommand GetDeleteCommand();
        /// <summary>Converts a raw value to a desired type</summary>
        protected virtual T GetParsedValue<T>(object value)
        {
            // Any conversion failure is caught here, so a stored empty string or a null read from
            // the table can come back as a default instead of an exception.
            try
            {
                return value.ChangeType<T>(EnglishCulture);
            }
            catch (Exception ex)
            {
                // Reference types and Nullable<T> get default (null) when the stored text cannot
                // be converted. Plain value types such as int or DateTime throw instead, so a bad
                // value is never silently read as 0.
                var type = typeof(T);
                if (type.IsValueType == false || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)))
                {
                    return default(T);
                }
                else
                {
                    throw new InvalidOperationException("Type can not be converterd.", ex);
                }
            }
        }

        public T GetOption<T>(string name)
        {
            return GetOption<T>(name, false);
        }
        public void InitializeConnection()
        {
            Connection = GetConnection();
        }
        /// <summary>
        /// Reads one option. When create is true, a missing row is inserted with default(T) as text
        /// and that default is returned. When create is false, a missing name throws.
        /// </summary>
        public T GetOption<T>(string name, bool create)
        {
            object value;

            var defaultValue = default(T);
            var cmd = GetSelectCommand();


            var connection = cmd.Connection;
            cmd.Parameters["@" + NameParameterName].Value = name;

            // The state is captured before opening, so the finally block closes only a connection
            // this method opened itself and leaves a caller's open connection and transaction
            // alone.
            var state = connection.State;
            try
            {
                if (state == ConnectionState.Open)
                {
                    // The transaction is attached only when the connection was already open. A
                    // connection opened here cannot belong to an existing transaction.
                    if (this.Transaction != null)
                    {
                        cmd.Transaction = this.Transaction;
                    }
                }
                else
                {
                    connection.Open();
                }
                value = cmd.ExecuteScalar();
                // ExecuteScalar returns null only when no row matched. A row whose column holds
                // NULL returns DBNull and skips this branch.
                if (value == null)
                {
                    if (!create)
                        throw new Exception("The option name '" + name + "' not found.");

                    var cmdC = GetInsertCommand();
                    cmdC.Parameters["@" + NameParameterName].Value = name;
                    // default(T) is null for reference and nullable types, and those are stored as
                    // an empty string rather than NULL.
                    if (defaultValue == null)
                    {
                        cmdC.Parameters["@" + ValueParameterName].Value = "";
                    }
                    else
                    {
                        if (defaultValue is DateTime)
                        {
                            // DateTime uses a fixed pattern with microseconds, e.g. 2020/01/05
                            // 13:04:09.120000, so the stored text does not depend on the current
                            // thread culture.
                            cmdC.Parameters["@" + ValueParameterName].Value = ((DateTime)(object)defaultValue).ToString("yyyy/MM/dd HH:mm:ss.ffffff", EnglishCulture);
                        }
                        else if (defaultValue is IFormattable)
                        {
                            cmdC.Parameters["@" + ValueParameterName].Value = ((IFormattable)defaultValue).ToString(null, EnglishCulture);
                        }
                        else
                        {
                            cmdC.Parameters["@" + ValueParameterName].Value = defaultValue.ToString();
                        }
                    }
                    if (Transaction != null && state == ConnectionState.Open)
                    {
                        cmdC.Transaction = Transaction;
                    }
                    var result = 0;
                    result = cmdC.ExecuteNonQuery();
                    if (result == 0)
                    {
                        throw new Exception("The Insert operation was not successfully done.");
                    }
                }
            }
            finally
            {
                // Closes only when the connection was closed on entry and is still open. This also
                // runs when an exception is thrown.
                if (state != ConnectionState.Open && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }

            // When a row was just inserted, value is still null here, so the default that was
            // stored is returned directly.
            return value == null ? defaultValue : GetParsedValue<T>(value);
        }
        public void SetOption(string name, object value)
        {
            SetOption(name, value, false);
        }
        /// <summary>
        /// Updates an option. With create true, a name that updated no rows is inserted instead.
        /// The value is converted to text exactly as in GetOption, so a value written here reads
        /// back the same way.
        /// </summary>
        public void SetOption(string name, object value, bool create)
        {
            var cmd = GetUpdateCommand();

            var connection = cmd.Connection;
            cmd.Parameters["@" + NameParameterName].Value = name;
            if (value == null)
            {
                cmd.Parameters["@" + ValueParameterName].Value = "";
            }
            else
            {
                if (value is DateTime)
                {
                    cmd.Parameters["@" + ValueParameterName].Value = ((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss.ffffff", EnglishCulture);
                }
                else if (value is IFormattable)
                {
                    cmd.Parameters["@" + ValueParameterName].Value = ((IFormattable)value).ToString(null, EnglishCulture);
                }
                else
                {
                    cmd.Parameters["@" + ValueParameterName].Value = value.ToString();
                }
            }

            var state = connection.State;
            try
            {
                if (state == ConnectionState.Open)
                {
                    if (this.Transaction != null)
                    {
                        cmd.Transaction = this.Transaction;
                    }
                }
                else
                {
                    connection.Open();
                }
                var result = 0;
                result = cmd.ExecuteNonQuery();

                // Zero affected rows means the name does not exist. A row updated to its current
                // value still counts as affected on SQL Server.
                if (result == 0)
                {
                    if (!create)
                        throw new Exception("The option name '" + name + "' not found.");

                    // The insert command is fetched after the update ran, so it picks up the same
                    // connection, which is still open at this point.
                    cmd = GetInsertCommand();
                    cmd.Parameters["@" + NameParameterName].Value = name;
                    if (value == null)
                    {
                        cmd.Parameters["@" + ValueParameterName].Value = "";
                    }
                    else if (value is DateTime)
                    {
                        cmd.Parameters["@" + ValueParameterName].Value = ((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss.ffffff", EnglishCulture);
                    }
                    else if (value is IFormattable)
                    {
                        cmd.Parameters["@" + ValueParameterName].Value = ((IFormattable)value).ToString(null, EnglishCulture);
                    }
                    else
                    {
                        cmd.Parameters["@" + ValueParameterName].Value = value.ToString();
                    }
                    // Same rule as the update: the transaction is reused only when the caller
                    // supplied an already open connection.
                    if (state == ConnectionState.Open && Transaction != null)
                    {
                        cmd.Transaction = Transaction;
                    }
                    result = cmd.ExecuteNonQuery();
                    if (result == 0)
                    {
                        throw new Exception("The Insert operation was not successfully done.");
                    }
                }
            }
            finally
            {
                if (state != ConnectionState.Open && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        /// <returns>True if an option in the table was deleted otherwise, false.</returns>
        public bool DeleteOption(string name)
        {
            var cmd = GetDeleteCommand();

            var connection = cmd.Connection;

            cmd.Parameters["@" + NameParameterName].Value = name;


            var state = connection.State;
            var result = 0;
            try
            {
                if (state == ConnectionState.Open)
                {
                    if (this.Transaction != null)
                    {
                        cmd.Transaction = this.Transaction;
                    }
                }
                else
                {
                    connection.Open();
                }
                result = cmd.ExecuteNonQuery();
            }
            finally
            {
                if (state != ConnectionState.Open && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
            return result != 0;
        }

        /// <summary>
        /// Neutral "en" culture used for all number and date text, so decimal points and digits do
        /// not follow the user's locale.
        /// </summary>
        public static readonly CultureInfo EnglishCulture = new CultureInfo("en");
    }
}
