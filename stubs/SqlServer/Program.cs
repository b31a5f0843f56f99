// Stands in for Microsoft SQL Server: starts the TDS stand-in on 127.0.0.1 over a fresh SQLite
// database built from sql/Backend.sql.
using System;
using System.IO;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The port comes from the first argument, else from the setting SQLSERVER_PORT, else 1433.
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433";
            string file = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + port + ".db");
            TdsServer server = TdsServer.Start(int.Parse(port), file);
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port + ", database " + file);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
