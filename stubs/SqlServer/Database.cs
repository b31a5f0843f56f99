// Stands in for Microsoft SQL Server: keeps the tables in SQLite, runs text SQL as it is given (but
// for the `top (@X)` rewrite) and the stored procedures of Procedures, and types the results by
// their columns' declared types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public enum ColumnType { Int, Bit, DateTime, Decimal, NVarChar }

    /// <summary>One result set, its values already converted to the columns' CLR types.</summary>
    public sealed class ResultSet
    {
        public List<string> Names = new List<string>();
        public List<ColumnType> Types = new List<ColumnType>();
        public List<object[]> Rows = new List<object[]>();

        public static ColumnType TypeOf(object value)
        {
            if (value is int || value is long) return ColumnType.Int;
            if (value is bool) return ColumnType.Bit;
            if (value is DateTime) return ColumnType.DateTime;
            if (value is decimal || value is double) return ColumnType.Decimal;
            return ColumnType.NVarChar;
        }
    }

    /// <summary>What a request answers: result sets, affected rows, return status, output values or an error.</summary>
    public sealed class Reply
    {
        public List<ResultSet> Sets = new List<ResultSet>();
        public int Rows = -1;
        public int ReturnStatus;
        public Dictionary<string, object> Outputs = new Dictionary<string, object>();
        public string Error;
    }

    public sealed class Database
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly Regex Top = new Regex(@"\bselect\s+top\s*\(\s*(@\w+)\s*\)", RegexOptions.IgnoreCase);
        readonly SqliteConnection connection;
        readonly object gate = new object();

        public Database(string file, string schema)
        {
            File.Delete(file);
            connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            schema = Regex.Replace(schema, @"int\s+identity\s*\(\s*1\s*,\s*1\s*\)", "integer", RegexOptions.IgnoreCase);
            schema = Regex.Replace(schema, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
            Execute(schema, null);
        }

        /// <summary>Runs text SQL with named values.</summary>
        public Reply RunText(string sql, Dictionary<string, object> args)
        {
            Match top = Top.Match(sql);
            if (top.Success)
            {
                // Only the first top (@X) is rewritten, and its limit goes to the end of the whole
                // text, so it binds the last statement there. SQL Server applies TOP to the select
                // it stands in.
                sql = Top.Replace(sql, "select", 1).TrimEnd().TrimEnd(';') + " limit " + top.Groups[1].Value;
            }
            Reply reply = new Reply();
            lock (gate)
            {
                try
                {
                    using (SqliteCommand command = Command(sql, args))
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                            {
                                reply.Sets.Add(Read(reader));
                            }
                        } while (reader.NextResult());
                        reply.Rows = reader.RecordsAffected;
                    }
                }
                catch (Exception ex)
                {
                    reply.Error = ex.Message;
                }
            }
            return reply;
        }

        /// <summary>Runs a stored procedure in one transaction; a failed one is rolled back.</summary>
        public Reply RunProcedure(string name, List<Param> parameters)
        {
            Reply reply = new Reply();
            Procedures.Procedure procedure;
            if (!Procedures.ByName.TryGetValue(name, out procedure))
            {
                reply.Error = "Could not find stored procedure '" + name + "'.";
                return reply;
            }
            Call call = new Call(this, reply);
            foreach (Param p in parameters)
            {
                if (p.IsOutput)
                {
                    reply.Outputs[p.Name] = p.Value;
                }
                else
                {
                    call.Args[p.Name] = p.Value;
                }
            }
            lock (gate)
            {
                // In this stub every procedure runs in a transaction that is rolled back on
                // failure. SQL Server opens no such transaction for a procedure by itself.
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        call.Transaction = transaction;
                        reply.ReturnStatus = procedure(call);
                        transaction.Commit();
                        // In this stub @OutState is set to 1 on commit, or to the refusal code,
                        // whatever the procedure wrote. In SQL Server a procedure sets its own
                        // output parameters.
                        SetState(reply, 1);
                    }
                    catch (Refusal refusal)
                    {
                        transaction.Rollback();
                        SetState(reply, refusal.Code);
                        reply.ReturnStatus = refusal.Status;
                        reply.Sets.Clear();
                        reply.Rows = -1;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        reply.Sets.Clear();
                        reply.Error = ex.Message;
                    }
                }
            }
            return reply;
        }

        static void SetState(Reply reply, int code)
        {
            if (reply.Outputs.ContainsKey("@OutState"))
            {
                reply.Outputs["@OutState"] = code;
            }
        }

        internal SqliteCommand Command(string sql, Dictionary<string, object> args, SqliteTransaction transaction = null)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            if (args != null)
            {
                foreach (KeyValuePair<string, object> arg in args)
                {
                    command.Parameters.AddWithValue(arg.Key, ToSqlite(arg.Value));
                }
            }
            return command;
        }

        internal int Execute(string sql, Dictionary<string, object> args, SqliteTransaction transaction = null)
        {
            using (SqliteCommand command = Command(sql, args, transaction))
            {
                return command.ExecuteNonQuery();
            }
        }

        static object ToSqlite(object value)
        {
            if (value == null) return DBNull.Value;
            // In this stub dates are stored as text to the exact millisecond and decimals as
            // double. SQL Server rounds datetime to steps of .000, .003 or .007 seconds, and
            // decimal keeps exact digits.
            if (value is DateTime) return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is decimal) return (double)(decimal)value;
            return value;
        }

        internal static ResultSet Read(SqliteDataReader reader)
        {
            ResultSet set = new ResultSet();
            string[] declared = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                set.Names.Add(reader.GetName(i));
            }
            List<object[]> raw = new List<object[]>();
            while (reader.Read())
            {
                if (raw.Count == 0)
                {
                    for (int i = 0; i < declared.Length; i++)
                    {
                        declared[i] = reader.GetDataTypeName(i);
                    }
                }
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                raw.Add(row);
            }
            for (int i = 0; i < declared.Length; i++)
            {
                if (declared[i] == null)
                {
                    try { declared[i] = reader.GetDataTypeName(i); } catch (InvalidOperationException) { }
                }
                set.Types.Add(TypeOf(declared[i], raw, i));
            }
            foreach (object[] row in raw)
            {
                object[] converted = new object[row.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    converted[i] = Convert(set.Types[i], row[i]);
                }
                set.Rows.Add(converted);
            }
            return set;
        }

        /// <summary>A declared type decides; a column with none is typed from its values.</summary>
        static ColumnType TypeOf(string declared, List<object[]> rows, int column)
        {
            switch ((declared ?? "").ToLowerInvariant())
            {
                case "int": case "integer": case "bigint": case "smallint": case "tinyint": return ColumnType.Int;
                case "bit": return ColumnType.Bit;
                case "datetime": case "date": return ColumnType.DateTime;
                case "decimal": case "numeric": case "real": case "money": return ColumnType.Decimal;
                case "nvarchar": case "varchar": case "nchar": case "char": case "text": case "ntext": return ColumnType.NVarChar;
            }
            // In this stub a column with no declared type, such as a computed one, takes its type
            // from the first non-null value, and is text when there is none. SQL Server gives
            // every result column a fixed type.
            foreach (object[] row in rows)
            {
                if (!(row[column] is DBNull))
                {
                    return ResultSet.TypeOf(row[column]);
                }
            }
            return ColumnType.NVarChar;
        }

        static object Convert(ColumnType type, object value)
        {
            if (value is DBNull) return null;
            switch (type)
            {
                case ColumnType.Int: return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case ColumnType.Bit: return System.Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
                case ColumnType.DateTime: return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
                case ColumnType.Decimal: return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                default: return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>A procedure's refusal or failed step: @OutState gets Code, the return status is Status.</summary>
    public sealed class Refusal : Exception
    {
        public readonly int Code;
        public readonly int Status;

        public Refusal(int code, int status = 0)
        {
            Code = code;
            Status = status;
        }
    }

    /// <summary>One stored procedure call: its input values, and the reply it fills.</summary>
    public sealed class Call
    {
        public readonly Dictionary<string, object> Args = new Dictionary<string, object>();
        public readonly Reply Reply;
        internal SqliteTransaction Transaction;
        readonly Database database;

        public Call(Database database, Reply reply)
        {
            this.database = database;
            Reply = reply;
        }

        public object this[string name] { get { object value; Args.TryGetValue(name, out value); return value; } }

        /// <summary>Runs SQL with the call's values (and @Now = the current time); returns the rows touched.</summary>
        public int Exec(string sql)
        {
            return database.Execute(sql, Values(), Transaction);
        }

        /// <summary>Runs SQL that must touch a row; else the procedure fails with the code.</summary>
        public int Must(string sql, int code)
        {
            int rows = Exec(sql);
            if (rows == 0)
            {
                throw new Refusal(code);
            }
            return rows;
        }

        /// <summary>The new row's Id after an insert.</summary>
        public int LastId()
        {
            return System.Convert.ToInt32(Scalar("select last_insert_rowid()"));
        }

        public object Scalar(string sql)
        {
            using (SqliteCommand command = database.Command(sql, Values(), Transaction))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public ResultSet Query(string sql)
        {
            using (SqliteCommand command = database.Command(sql, Values(), Transaction))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                return Database.Read(reader);
            }
        }

        Dictionary<string, object> Values()
        {
            Dictionary<string, object> values = new Dictionary<string, object>(Args);
            values["@Now"] = DateTime.Now;
            return values;
        }
    }
}
