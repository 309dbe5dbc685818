/*
 * Wraps one open ADO.NET connection for running SQL text and stored procedures against either a
 * Sybase ASE or a SQL Server database. The constructor reads the connection string named
 * "Default", picks a provider factory from its provider name and opens the connection at once, so
 * each instance holds a live connection until Dispose. Execute methods take raw SQL or a prepared
 * DbCommand, apply CommandTimeOut and dispose the command afterwards unless the caller asks to
 * keep it. Stored procedures are built in order: NewProcedureCommand, then GetDbParameter for each
 * parameter, which the caller adds to cmd.Parameters, then one of the DbCommand Execute overloads.
 * Static GetXxxValue helpers read typed DataRow columns with a fallback value.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.Common;
using Sybase.Data.AseClient;
using System.Data.SqlClient;
using System.Security;

namespace GALBERIX.Monitoring.Utility
{
    /// <summary>
    /// Owns the connection it opens: CreateConnection replaces it and Dispose closes and disposes
    /// it, so callers should wrap an instance in a using block.
    /// </summary>
    public class DatabaseHelper : IDisposable
    {
        /// <summary>
        /// Timeout in seconds that every Execute method writes onto its command just before running
        /// it; NewProcedureCommand leaves it unset. The default is 60.
        /// </summary>
        private int m_commandTimeOut = 60;
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseHelper"/> class.
        /// </summary>
        public DatabaseHelper()
        {
            // Runs during construction, so a missing connection string or a failed Open surfaces
            // as an exception from the constructor and no instance is returned.
            InitDatabaseConnection();
        }
        /// <summary>
        /// Gets or sets the connection.
        /// </summary>
        /// <value>The connection.</value>
        public System.Data.Common.DbConnection Connection
        {
            get;
            set;
        }

        /// <summary>
        /// The config entry whose ProviderName decides the factory and whose ConnectionString is
        /// read again each time CreateConnection runs.
        /// </summary>
        public ConnectionStringSettings ConnectionSettings
        {
            get;
            set;
        }

        /// <summary>
        /// A new value affects only commands executed afterwards, because each Execute method
        /// copies it onto the command at run time.
        /// </summary>
        public int CommandTimeOut
        {
            get
            {
                return m_commandTimeOut;
            }
            set
            {
                m_commandTimeOut = value;
            }
        }

        private void InitDatabaseConnection()
        {
            // The entry name is fixed; the constructor offers no way to pick another connection
            // string.
            ConnectionSettings = ConfigurationManager.ConnectionStrings["Default"];
            if (ConnectionSettings == null)
            {
                throw new Exception("March:can not find database connection string.");
            }

            CreateConnection();
        }

        private DbProviderFactory GetClientFactory()
        {
            // The name is trimmed and then compared case-sensitively; any other value, an empty
            // one included, falls to the SQL Server factory. Example: " Sybase.Data.AseClient "
            // selects ASE, while "sybase.data.aseclient" selects SQL Server.
            if (ConnectionSettings.ProviderName.Trim() == "Sybase.Data.AseClient")
            {
                return AseClientFactory.Instance;
            }
            else
            {
                return SqlClientFactory.Instance;
            }
        }

        /// <summary>
        /// Creates the connection.
        /// </summary>
        /// <returns></returns>
        public bool CreateConnection()
        {
            // The factory is resolved again on each call, so changing ConnectionSettings before
            // calling this switches the provider of the new connection.
            DbProviderFactory providerFactory = GetClientFactory();

            // A connection made before is closed first, so a reconnect leaves none open.
            if (Connection != null)
            {
                Connection.Dispose();
            }

            Connection = providerFactory.CreateConnection();
            Connection.ConnectionString = ConnectionSettings.ConnectionString;
            try
            {
                Connection.Open();
            }
            catch (Exception exception)
            {
                // On failure the new connection is disposed and the exception rethrown, so the
                // method either returns true or throws; it never returns false.
                if (Connection != null)
                {
                    Connection.Dispose();
                }
                throw exception;
            }

            return true;
        }

        /// <summary>
        /// Executes the no query.
        /// </summary>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        public int ExecuteNoQuery(string sql)
        {
            // Each Execute method checks only that a connection object exists, not that it is
            // open.
            if (Connection == null)
            {
                throw new Exception("March:Database is not connected.");
            }

            // The command runs on the shared connection and is disposed in finally; the SQL text
            // is sent exactly as given, with no parameters attached.
            DbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = m_commandTimeOut;
            try
            {
                // Returns the row count that the provider reports for the statement.
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
        }
        /// <summary>
        /// Executes the scalar.
        /// </summary>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        public object ExecuteScalar(string sql)
        {
            if (Connection == null)
            {
                throw new Exception("March:Database is not connected.");
            }

            DbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = m_commandTimeOut;
            try
            {
                // Returns the first column of the first row as the provider delivers it.
                return cmd.ExecuteScalar();
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
        }
        /// <summary>
        /// Executes the data table.
        /// </summary>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        public DataTable ExecuteDataTable(string sql)
        {
            if (Connection == null)
            {
                throw new Exception("March:Database is not connected.");
            }

            DbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = m_commandTimeOut;
            // The table is created before the try so an empty result still returns a table; an
            // exception from Fill propagates once the adapter and command are disposed.
            DataTable dtValue = new DataTable();

            DbDataAdapter adapter = null;
            try
            {
                // The adapter comes from the same factory as the connection so its type matches
                // the command it is given.
                DbProviderFactory providerFactory = GetClientFactory();

                adapter = providerFactory.CreateDataAdapter();

                adapter.SelectCommand = cmd;
                // Fill opens and closes the connection only when it finds it closed; here it is
                // already open, so it stays open after the call.
                adapter.Fill(dtValue);
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return dtValue;
        }
        /// <summary>
        /// Executes the data set.
        /// </summary>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        public DataSet ExecuteDataSet(string sql)
        {
            if (Connection == null)
            {
                throw new Exception("March:Database is not connected.");
            }

            DbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = m_commandTimeOut;
            DataSet dsValue = new DataSet();

            DbDataAdapter adapter = null;
            try
            {
                DbProviderFactory providerFactory = GetClientFactory();

                adapter = providerFactory.CreateDataAdapter();

                adapter.SelectCommand = cmd;
                // Fill adds one DataTable per result set, so SQL with two SELECT statements yields
                // Tables[0] and Tables[1].
                adapter.Fill(dsValue);
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return dsValue;
        }

        //20090808--增加存储过程访问
        /// <summary>
        /// News the procedure command.
        /// </summary>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <returns></returns>
        public DbCommand NewProcedureCommand(string procedureName)
        {
            if (Connection == null)
            {
                throw new Exception("March:Database is not connected.");
            }

            // The command gets no timeout here and is not disposed; the caller owns it until a
            // DbCommand Execute overload runs it and, by default, disposes it.
            DbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = procedureName;
            cmd.CommandType = CommandType.StoredProcedure;
            return cmd;
        }
        /// <summary>
        /// Gets the db parameter.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="dbType">Type of the db.</param>
        /// <param name="parameterValue">The parameter value.</param>
        /// <returns></returns>
        public DbParameter GetDbParameter(DbCommand cmd, string parameterName, DbType dbType, object parameterValue)
        {
            // Shorthand for an input parameter with an empty source column.
            return GetDbParameter(cmd, parameterName, dbType, parameterValue, ParameterDirection.Input, "");
        }
        /// <summary>
        /// Gets the db parameter.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="dbType">Type of the db.</param>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="sourceColumn">The source column.</param>
        /// <returns></returns>
        public DbParameter GetDbParameter(DbCommand cmd, string parameterName, DbType dbType, object parameterValue, string sourceColumn)
        {
            // Input parameter that also records the DataTable column it maps to.
            return GetDbParameter(cmd, parameterName, dbType, parameterValue, ParameterDirection.Input, sourceColumn);
        }
        /// <summary>
        /// Gets the db parameter.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="dbType">Type of the db.</param>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="parameterDirection">The parameter direction.</param>
        /// <returns></returns>
        public DbParameter GetDbParameter(DbCommand cmd, string parameterName, DbType dbType, object parameterValue, ParameterDirection parameterDirection)
        {
            // Used for output or return-value parameters, with an empty source column.
            return GetDbParameter(cmd, parameterName, dbType, parameterValue, parameterDirection, "");
        }
        /// <summary>
        /// Gets the db parameter.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="dbType">Type of the db.</param>
        /// <param name="parameterValue">The parameter value.</param>
        /// <param name="parameterDirection">The parameter direction.</param>
        /// <param name="sourceColumn">The source column.</param>
        /// <returns></returns>
        public DbParameter GetDbParameter(DbCommand cmd, string parameterName, DbType dbType, object parameterValue, ParameterDirection parameterDirection, string sourceColumn)
        {
            if (cmd == null)
            {
                throw new ArgumentNullException("cmd");
            }
            // Rejects values that are not named members of ParameterDirection, for example
            // (ParameterDirection)99, before anything is created.
            if (!Enum.IsDefined(typeof(ParameterDirection), parameterDirection))
            {
                throw new ArgumentOutOfRangeException("parameterDirection");
            }
            // Created through the command so it is the provider's own parameter type, but it is
            // not added to cmd.Parameters; the caller must add it.
            DbParameter dbParameter = cmd.CreateParameter();
            dbParameter.ParameterName = BuildParameterName(parameterName);
            dbParameter.DbType = dbType;
            dbParameter.SourceColumn = sourceColumn;
            dbParameter.Direction = parameterDirection;

            // A null value of any DbType is sent as a database null.
            if (parameterValue == null)
            {
                parameterValue = System.DBNull.Value;
            }

            dbParameter.Value = parameterValue;
            return dbParameter;
        }

        private static string BuildParameterName(string parameterName)
        {
            // Both providers get the same prefix, so callers pass bare names: "StationId" becomes
            // "@StationId".
            return "@" + parameterName;
        }
        /// <summary>
        /// Executes the no query.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <returns></returns>
        public int ExecuteNoQuery(DbCommand cmd)
        {
            // Disposes the command after running it.
            return ExecuteNoQuery(cmd, true);
        }

        /// <summary>
        /// Executes the no query.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <param name="isDisposed">if set to <c>true</c> [is disposed].</param>
        /// <returns></returns>
        public int ExecuteNoQuery(DbCommand cmd, bool isDisposed)
        {
            // With isDisposed false the command stays usable after the call, for example to run it
            // again, and the caller must dispose it.
            if (Connection == null)
            {
                throw new Exception("March:Database is not connected.");
            }

            try
            {
                cmd.CommandTimeout = m_commandTimeOut;
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                if (cmd != null)
                {
                    if (isDisposed == true)
                    {
                        cmd.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Executes the scalar.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <returns></returns>
        public object ExecuteScalar(DbCommand cmd)
        {
            if (Connection == null)
            {
                throw new Exception("March:Database is not connected.");
            }

            try
            {
                cmd.CommandTimeout = m_commandTimeOut;
                // Always disposes the command, unlike the ExecuteNoQuery overload that can keep
                // it.
                return cmd.ExecuteScalar();
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
        }
        /// <summary>
        /// Executes the data table.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <returns></returns>
        public DataTable ExecuteDataTable(DbCommand cmd)
        {
            if (Connection == null)
            {
                throw new Exception("March:Database is not connected.");
            }

            // Set before the try, so a null cmd fails here with a NullReferenceException and no
            // disposal runs.
            cmd.CommandTimeout = m_commandTimeOut;
            DataTable dtValue = new DataTable();

            DbDataAdapter adapter = null;
            try
            {
                DbProviderFactory providerFactory = GetClientFactory();

                adapter = providerFactory.CreateDataAdapter();

                adapter.SelectCommand = cmd;
                adapter.Fill(dtValue);
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return dtValue;
        }
        /// <summary>
        /// Executes the data set.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <returns></returns>
        public DataSet ExecuteDataSet(DbCommand cmd)
        {
            if (Connection == null)
            {
                throw new Exception("March:Database is not connected.");
            }

            // Same steps as the DataTable overload, but every result set is kept as its own table.
            cmd.CommandTimeout = m_commandTimeOut;
            DataSet dsValue = new DataSet();

            DbDataAdapter adapter = null;
            try
            {
                DbProviderFactory providerFactory = GetClientFactory();

                adapter = providerFactory.CreateDataAdapter();

                adapter.SelectCommand = cmd;
                adapter.Fill(dsValue);
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return dsValue;
        }

        /// <summary>
        /// All GetXxxValue helpers go through GetValue: a missing column, a null or a DBNull gives
        /// defaultValue, and any other value goes through the converter, whose exceptions
        /// propagate. Example: a column holding 1 gives true, a missing column gives defaultValue.
        /// </summary>
        public static bool GetBooleanValue(DataRow drValue, string columnName, bool defaultValue)
        {
            return GetValue<bool>(drValue, columnName, defaultValue, (v) => { return Convert.ToBoolean(v); });
        }

        public static string GetStringValue(DataRow drValue, string columnName, string defaultValue)
        {
            // A null default becomes an empty string, so this never returns null; found values are
            // trimmed, so "  ABC " gives "ABC".
            return GetValue<string>(drValue, columnName, defaultValue == null ? string.Empty : defaultValue, (v) => { return Convert.ToString(v).Trim(); });
        }

        public static int GetInt32Value(DataRow drValue, string columnName, int defaultValue)
        {
            return GetValue<int>(drValue, columnName, defaultValue, (v) => { return Convert.ToInt32(v); });
        }

        public static long GetInt64Value(DataRow drValue, string columnName, long defaultValue)
        {
            return GetValue<long>(drValue, columnName, defaultValue, (v) => { return Convert.ToInt64(v); });
        }

        public static int? GetInt32NullableValue(DataRow drValue, string columnName, int? defaultValue)
        {
            // The nullable variants accept a null default, so a DBNull column can come back as
            // null.
            return GetValue<int?>(drValue, columnName, defaultValue, (v) => { return new int?(Convert.ToInt32(v)); });
        }

        public static float GetFloatValue(DataRow drValue, string columnName, float defaultValue)
        {
            // Converts through the value's text with float.Parse in the current culture: a decimal
            // 1.5 becomes "1.5" and then 1.5f.
            return GetValue<float>(drValue, columnName, defaultValue, (v) => { return float.Parse(v.ToString()); });
        }

        public static float? GetFloatNullableValue(DataRow drValue, string columnName, float? defaultValue)
        {
            return GetValue<float?>(drValue, columnName, defaultValue, (v) => { return new float?(float.Parse(v.ToString())); });
        }

        public static double GetDoubleValue(DataRow drValue, string columnName, double defaultValue)
        {
            // Same text round trip as GetFloatValue, parsed as a double.
            return GetValue<double>(drValue, columnName, defaultValue, (v) => { return double.Parse(v.ToString()); });
        }

        public static double? GetDoubleNullableValue(DataRow drValue, string columnName, double? defaultValue)
        {
            return GetValue<double?>(drValue, columnName, defaultValue, (v) => { return new double?(double.Parse(v.ToString())); });
        }

        public static DateTime GetDateTimeValue(DataRow drValue, string columnName, DateTime defaultValue)
        {
            return GetValue<DateTime>(drValue, columnName, defaultValue, (v) => { return Convert.ToDateTime(v); });
        }

        public static DateTime? GetDateTimeNullableValue(DataRow drValue, string columnName, DateTime? defaultValue)
        {
            return GetValue<DateTime?>(drValue, columnName, defaultValue, (v) => { return new DateTime?(Convert.ToDateTime(v)); });
        }

        private static T GetValue<T>(DataRow drValue, string columnName, T defaultValue, Func<object, T> func)
        {
            // Columns.Contains is tested first so a missing column yields the default instead of
            // the indexer's exception.
            if (drValue.Table.Columns.Contains(columnName) && drValue[columnName] != null && drValue[columnName] != System.DBNull.Value)
            {
                return func(drValue[columnName]);
            }
            return defaultValue;
        }
        /// <summary>
        /// Disposes the Query component.
        /// </summary>
        public void Dispose()
        {
            if (Connection != null)
            {
                // Runs only if a connection was ever created; the connection is closed before it
                // is disposed.
                Connection.Close();
                Connection.Dispose();
            }
        }
    }
}
