/*
 * Runs SQL Server commands for the services. Each public method makes a new SqlConnection from the
 * Backend connection string and builds its SqlCommand through CreateCommand. It then runs the
 * command and disposes it all before returning, so no connection or transaction lasts beyond one
 * call. Results come back as a row count, a DataTable, a DataSet with named tables or a single
 * value. Exceptions from opening or running are not caught here and reach the caller.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Utility
{
    /// <summary>
    /// 数据库访问帮助类：每次调用使用一个新的SqlConnection，连接字符串取自配置文件的connectionStrings
    /// </summary>
    public static class DBHelper
    {
        /// <summary>
        /// 连接字符串（App.config中名为Backend的connectionStrings项）
        /// </summary>
        private static string ConnectionString
        {
            // The string is read from configuration on every call. If there is no Backend entry
            // the indexer gives null, and this line throws NullReferenceException.
            get { return ConfigurationManager.ConnectionStrings["Backend"].ConnectionString; }
        }

        /// <summary>
        /// 创建命令对象
        /// </summary>
        private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            // A null array adds nothing. The caller's own SqlParameter objects are added, which is
            // how output and return-value parameters become readable in the caller's array after
            // the call.
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }
            return command;
        }

        /// <summary>
        /// 执行命令，返回受影响行数；输出参数和返回值参数在调用后可读
        /// </summary>
        public static int ExecuteNonQuery(CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = CreateCommand(connection, commandType, commandText, parameters))
            {
                // The using blocks close the connection even when the command throws.
                connection.Open();
                // It returns -1 for commands that report no row count, such as a procedure with
                // SET NOCOUNT ON.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行查询，返回第一个结果集
        /// </summary>
        public static DataTable ExecuteGetDataTable(CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = CreateCommand(connection, commandType, commandText, parameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                DataTable dataTable = new DataTable();
                // Fill opens the closed connection itself and closes it again, which is why there
                // is no Open here. A command that returns no result set leaves an empty table with
                // no columns.
                adapter.Fill(dataTable);
                return dataTable;
            }
        }

        /// <summary>
        /// 执行查询，返回多个结果集，各表依次以tableNames中逗号分隔的名称命名
        /// </summary>
        public static DataSet ExecuteGetDataSet(CommandType commandType, string commandText, string tableNames, SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = CreateCommand(connection, commandType, commandText, parameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                // tableNames must not be null. For example, "Users, Roles" splits into "Users" and
                // " Roles", and trimming maps Table to Users and Table1 to Roles.
                string[] names = tableNames.Split(',');
                for (int i = 0; i < names.Length; i++)
                {
                    // Fill names the result sets Table, Table1, Table2 and so on. Sets beyond the
                    // given names keep those default names, and names beyond the returned sets add
                    // no table.
                    adapter.TableMappings.Add(i == 0 ? "Table" : "Table" + i, names[i].Trim());
                }
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        /// <summary>
        /// 执行查询，返回第一行第一列
        /// </summary>
        public static object ExecuteScalar(CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = CreateCommand(connection, commandType, commandText, parameters))
            {
                connection.Open();
                // The result is null when there are no rows and DBNull.Value when the first cell
                // is SQL NULL. All other rows and columns are ignored.
                return command.ExecuteScalar();
            }
        }
    }
}
