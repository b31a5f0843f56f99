using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SqlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in once, at the port of the test config's connection string, and
    /// seeds and reads rows with parameterised SQL through SqlClient.
    /// </summary>
    public abstract class StandIn
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the lock and the started flag limit the
        /// server start to one call per process.
        /// </summary>
        static readonly object gate = new object();
        static bool started;
        protected static readonly DateTime Day = new DateTime(2026, 3, 2, 8, 0, 0);

        protected StandIn()
        {
            lock (gate)
            {
                if (!started)
                {
                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionString);
                    // The port is the part of Data Source after the comma, as in host,port. A data
                    // source without a port throws here.
                    int port = int.Parse(builder.DataSource.Split(',')[1]);
                    // The database file sits in the temp directory, named by port.
                    TdsServer.Start(port, Path.Combine(Path.GetTempPath(), "backend-tests-" + port + ".db"));
                    started = true;
                }
            }
        }

        static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["Backend"].ConnectionString; }
        }

        /// <summary>Inserts a row (with the audit columns unless audit is false) and returns its Id.</summary>
        protected static int Seed(string table, object values, bool audit = true)
        {
            // Each property of the anonymous object becomes a column of the same name, holding
            // that property's value.
            var columns = values.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(values));
            if (audit)
            {
                // TryAdd keeps any audit value already supplied and adds the default only where
                // one is missing.
                columns.TryAdd("Creater", 1);
                columns.TryAdd("CreatedDate", Day);
                columns.TryAdd("Modifier", 1);
                columns.TryAdd("ModifiedDate", Day);
            }
            // Table and column names are bracketed and values go in as parameters. The new Id is
            // read back as max(Id), which holds only while no other insert runs in between.
            string sql = "insert into [" + table + "] (" + string.Join(",", columns.Keys.Select(c => "[" + c + "]"))
                + ") values (" + string.Join(",", columns.Keys.Select(c => "@" + c)) + "); select max(Id) from [" + table + "]";
            // ExecuteScalar's result is unboxed straight to int.
            return (int)Run(sql, columns.ToArray(), command => command.ExecuteScalar());
        }

        protected static int SeedCar(string number, string status = "idle", int testtype = 0, int owner = 0)
        {
            return Seed("Car", new { Number = number, Description = "", Owner = owner, Testtype = testtype, Vehicletype = 0, Status = status });
        }

        protected static int SeedTrace(int instance, string step, DateTime start, DateTime? end, int? car = null, int? bedstand = null, int? organization = null, int? handler = null)
        {
            return Seed("Trace", new { Instance = instance, Step = step, Car = car, Bedstand = bedstand, Organization = organization, Handler = handler, Color = "green", IsFinished = end.HasValue, StartDate = start, EndDate = end });
        }

        protected static int SeedBedstand(string name, string status = "idle")
        {
            int id = Seed("Bedstand", new { Name = name, Nickname = name, Organization = 0, Status = status, RunningState = "待样", Tag = "", Description = "" });
            // Sort is set to the row's own Id after the insert, because the Id is not known before
            // it.
            Rows("update Bedstand set Sort = @id where Id = @id", new { id });
            return id;
        }

        protected static int SeedConsole(string name, int organization)
        {
            return Seed("Console", new { Name = name, Organization = organization, Description = "", HelpText = "", OnYellowTimeout = 10, OnRedTimeout = 20, OnColor = "green", OffYellowTimeout = 30, OffRedTimeout = 60, OffColor = "gray", Modifier = 1, ModifiedDate = Day }, false);
        }

        protected static int SeedFlow(string name, bool isBedstand)
        {
            return Seed("Flow", new { Name = name, Type = isBedstand ? "bedstand" : "car", IsBedstand = isBedstand, IsEnabled = true, IsValid = true, HelpText = "", HintText = "", Description = "" });
        }

        /// <summary>The rows of a query, its values given as an anonymous object.</summary>
        protected static DataTable Rows(string sql, object values = null)
        {
            // No values object gives an empty parameter list.
            var args = values == null ? new KeyValuePair<string, object>[0]
                : values.GetType().GetProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(values))).ToArray();
            return (DataTable)Run(sql, args, command =>
            {
                DataTable table = new DataTable();
                table.Load(command.ExecuteReader());
                return table;
            });
        }

        protected static object Value(string sql, object values = null)
        {
            DataTable table = Rows(sql, values);
            // A matched row whose first cell is SQL null yields DBNull.Value, not null, so null
            // here means no row matched at all.
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        static object Run(string sql, KeyValuePair<string, object>[] args, Func<SqlCommand, object> run)
        {
            // The connection is disposed as soon as run returns, so run must finish reading before
            // then. Rows does this by loading the whole reader into its table.
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                foreach (var arg in args)
                {
                    // A null value is sent as DBNull, because SqlClient treats a parameter whose
                    // Value is null as not supplied.
                    command.Parameters.AddWithValue("@" + arg.Key, arg.Value ?? DBNull.Value);
                }
                connection.Open();
                return run(command);
            }
        }
    }
}
