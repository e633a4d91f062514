/*
 * Supplies the SQL Server commands that OptionsManager runs to read, insert, update and delete a
 * row of the options table. Each command text is built once from TableName and the two column-name
 * properties and cached as a prototype. Every request returns a clone bound to the current
 * connection and Transaction, so callers set parameter values without touching the cache.
 * Parameter names are "@" plus the column names, matching what OptionsManager assigns.
 */
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
namespace Solmevel.OptionsManagement
{
    public abstract class SqlOptionsManager : OptionsManager
    {
        /// <summary>
        /// Used only while Connection is unset; the string must be one SqlConnection accepts.
        /// </summary>
        protected abstract string GetConnectionString();
        /// <summary>
        /// With Connection unset, each call makes a new SqlConnection, so every cloned command gets
        /// its own connection, which OptionsManager opens and closes around that one command.
        /// </summary>
        protected override DbConnection GetConnection()
        {
            if (Connection == null)
            {
                return new SqlConnection(GetConnectionString());
            }
            return Connection;
        }
        private SqlCommand prvSelectCommand;
        protected override DbCommand GetSelectCommand()
        {
            if (prvSelectCommand == null)
            {
                // Table and column names are concatenated into the SQL text, so overrides must be
                // valid SQL Server identifiers; only the option name and value travel as
                // parameters.
                prvSelectCommand = new SqlCommand("SELECT " + ValueParameterName + " FROM dbo." + TableName + " WHERE " + NameParameterName + "=@" + NameParameterName);
                prvSelectCommand.Parameters.Add("@" + NameParameterName, SqlDbType.NVarChar);
            }
            SqlCommand cmd = null;
            lock (prvSelectCommand)
            {
                // SqlCommand.Clone copies the text and parameters, and the lock stops two threads
                // cloning this prototype at once. Casting a null Transaction gives null, but a
                // transaction that is not a SqlTransaction throws InvalidCastException.
                cmd = (SqlCommand)prvSelectCommand.Clone();
                cmd.Connection = (SqlConnection)GetConnection();
                cmd.Transaction = (SqlTransaction)Transaction;
            }
            return cmd;

        }
        private SqlCommand prvInsertCommand;
        protected override DbCommand GetInsertCommand()
        {
            if (prvInsertCommand == null)
            {
                prvInsertCommand = new SqlCommand("INSERT INTO dbo." + TableName + " (" + NameParameterName + "," + ValueParameterName + ") VALUES(@" + NameParameterName + ",@" + ValueParameterName + ")");
                prvInsertCommand.Parameters.Add("@" + NameParameterName, SqlDbType.NVarChar);
                prvInsertCommand.Parameters.Add("@" + ValueParameterName, SqlDbType.NVarChar);
            }

            SqlCommand cmd = null;
            lock (prvInsertCommand)
            {
                cmd = (SqlCommand)prvInsertCommand.Clone();
                cmd.Connection = (SqlConnection)GetConnection();
                cmd.Transaction = (SqlTransaction)Transaction;
            }
            return cmd;
        }
        private SqlCommand prvUpdateCommand;
        protected override DbCommand GetUpdateCommand()
        {
            if (prvUpdateCommand == null)
            {
                prvUpdateCommand = new SqlCommand("UPDATE dbo." + TableName + " SET " + ValueParameterName + "=@" + ValueParameterName + " WHERE " + NameParameterName + "=@" + NameParameterName);
                prvUpdateCommand.Parameters.Add("@" + NameParameterName, SqlDbType.NVarChar);
                prvUpdateCommand.Parameters.Add("@" + ValueParameterName, SqlDbType.NVarChar);
            }

            SqlCommand cmd = null;
            lock (prvUpdateCommand)
            {
                cmd = (SqlCommand)prvUpdateCommand.Clone();
                cmd.Connection = (SqlConnection)GetConnection();
                cmd.Transaction = (SqlTransaction)Transaction;
            }
            return cmd;
        }
        private SqlCommand prvDeleteCommand;
        protected override DbCommand GetDeleteCommand()
        {
            if (prvDeleteCommand == null)
            {
                // The connection given here is replaced on every clone below, as with the other
                // commands.
                prvDeleteCommand = new SqlCommand("DELETE FROM dbo." + TableName + " WHERE " + NameParameterName + "=@" + NameParameterName, (SqlConnection)GetConnection());
                prvDeleteCommand.Parameters.Add("@" + NameParameterName, SqlDbType.NVarChar);
            }

            SqlCommand cmd = null;
            lock (prvDeleteCommand)
            {
                cmd = (SqlCommand)prvDeleteCommand.Clone();
                cmd.Connection = (SqlConnection)GetConnection();
                cmd.Transaction = (SqlTransaction)Transaction;
            }
            return cmd;
        }

    }
}
