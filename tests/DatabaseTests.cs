/*
 * Runs DatabaseHelper against its default connection. The first fact creates a workstation table
 * from a script, inserts rows through parameterised commands, and reads them back as scalars,
 * tables and multi-result sets; the second calls a server function as a procedure. The SQL, with
 * DROP TABLE IF EXISTS, CREATE OR REPLACE FUNCTION and $$ bodies, is PostgreSQL syntax. Insert
 * builds each value with GetDbParameter, so a null address is stored as a database null.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Each insert takes its own command from the helper's connection, and GetDbParameter names
        /// and types each value so it is bound rather than spliced into the SQL text.
        /// </summary>
        private static void Insert(DatabaseHelper db, int type, string address)
        {
            DbCommand cmd = db.Connection.CreateCommand();
            cmd.CommandText = "INSERT INTO TBL_WorkStation (WorkStationType, IPAddress) VALUES (@type, @address)";
            cmd.Parameters.Add(db.GetDbParameter(cmd, "type", DbType.Int32, type));
            cmd.Parameters.Add(db.GetDbParameter(cmd, "address", DbType.AnsiString, address));
            db.ExecuteNoQuery(cmd);
        }

        [Fact]
        public void RowsAreWrittenAndReadBackThroughTheDefaultConnection()
        {
            using (DatabaseHelper db = new DatabaseHelper())
            {
                // Dropping the table first lets the test rerun on a database that still has the
                // table.
                db.ExecuteNoQuery("DROP TABLE IF EXISTS TBL_WorkStation");
                // The create script is read from the folder the test runs from.
                db.ExecuteNoQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TBL_WorkStation.sql")));
                Insert(db, 7, "127.0.0.7");
                Insert(db, 23, "127.0.0.23");
                Insert(db, 9, null);

                // In PostgreSQL, COUNT(*) comes back as a 64-bit integer; the Convert call keeps
                // the check independent of the exact boxed type.
                Assert.Equal(3L, Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM TBL_WorkStation")));

                // Ordered by type, the rows are 7, 9, 23, so row 1 is the one inserted with a null
                // address.
                DataTable table = db.ExecuteDataTable("SELECT WorkStationType, IPAddress FROM TBL_WorkStation ORDER BY WorkStationType");
                Assert.Equal(7, DatabaseHelper.GetInt32Value(table.Rows[0], "WorkStationType", 0));
                Assert.Equal("127.0.0.7", DatabaseHelper.GetStringValue(table.Rows[0], "IPAddress", null));
                // The null address yields the supplied default "none".
                Assert.Equal("none", DatabaseHelper.GetStringValue(table.Rows[1], "IPAddress", "none"));
                // A column the table lacks also yields the default instead of throwing.
                Assert.Null(DatabaseHelper.GetInt32NullableValue(table.Rows[0], "Missing", null));

                // Two statements in one command give two tables, and table 1 holds the address
                // stored with type 23.
                DataSet set = db.ExecuteDataSet("SELECT IPAddress FROM TBL_WorkStation WHERE WorkStationType = 7; SELECT IPAddress FROM TBL_WorkStation WHERE WorkStationType = 23");
                Assert.Equal(2, set.Tables.Count);
                Assert.Equal("127.0.0.23", set.Tables[1].Rows[0][0]);
            }

            // GetRDSIP is called after the helper is disposed, so it reads through its own
            // connection; it returns the address stored with type 23.
            Assert.Equal("127.0.0.23", UtilityHelper.GetRDSIP());
        }

        [Fact]
        public void ProcedureRunsWithParameters()
        {
            using (DatabaseHelper db = new DatabaseHelper())
            {
                // The function joins the prefix and the type: "RDS-" and 23 give "RDS-23".
                db.ExecuteNoQuery("CREATE OR REPLACE FUNCTION workstation_label(station_type INT, prefix VARCHAR) RETURNS VARCHAR AS $$ SELECT prefix || station_type $$ LANGUAGE SQL");

                // Parameters bind by name to the function's arguments station_type and prefix.
                DbCommand cmd = db.NewProcedureCommand("workstation_label");
                cmd.Parameters.Add(db.GetDbParameter(cmd, "station_type", DbType.Int32, 23));
                cmd.Parameters.Add(db.GetDbParameter(cmd, "prefix", DbType.AnsiString, "RDS-"));
                Assert.Equal("RDS-23", db.ExecuteScalar(cmd));

                cmd = db.NewProcedureCommand("workstation_label");
                cmd.Parameters.Add(db.GetDbParameter(cmd, "station_type", DbType.Int32, 7));
                cmd.Parameters.Add(db.GetDbParameter(cmd, "prefix", DbType.AnsiString, "WS-"));
                // ExecuteDataTable returns the function result as a one-row table.
                Assert.Equal("WS-7", db.ExecuteDataTable(cmd).Rows[0][0]);

                // A null value is sent as a database null whatever its type.
                cmd = db.NewProcedureCommand("workstation_label");
                cmd.Parameters.Add(db.GetDbParameter(cmd, "station_type", DbType.Int32, null));
                cmd.Parameters.Add(db.GetDbParameter(cmd, "prefix", DbType.String, "WS-"));
                // Concatenating with a SQL null yields null, which comes back as DBNull.Value.
                Assert.Equal(DBNull.Value, db.ExecuteScalar(cmd));
                // A direction outside ParameterDirection's defined values is rejected when the
                // parameter is built.
                Assert.Throws<ArgumentOutOfRangeException>(() => db.GetDbParameter(cmd, "x", DbType.Int32, 1, (ParameterDirection)42));
            }
        }
    }
}
