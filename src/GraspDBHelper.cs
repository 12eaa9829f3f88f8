/*
 * Runs SQL text and stored procedures over a single SqlConnection, with parameters queued ahead of
 * each command. AddParameter and AddOutputParameter append to a shared list. The next call through
 * the private Execute attaches the whole list to its command and empties it, so parameters must be
 * added just before the command meant to use them. Depending on keepOpen, Execute either opens and
 * closes the connection around each command or leaves it open until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace BridaVio
{
    /// <summary>
    /// 数据库访问。参数由 AddParameter/AddOutputParameter 收集，供下一条命令使用。
    /// </summary>
    public class GraspDBHelper : IDisposable
    {
        /// <summary>
        /// Holds the parameters pending for the next command. Execute empties it as soon as it has
        /// attached them.
        /// </summary>
        private readonly List<SqlParameter> parameters = new List<SqlParameter>();
        private readonly SqlConnection connection;
        private readonly bool keepOpen;

        public string ConnectionString { get; private set; }

        /// <summary>
        /// 连接 master，取 DBConfig 保存的设置
        /// </summary>
        public GraspDBHelper() : this(DBHelper.MasterConnectionString(), false)
        {
        }

        /// <param name="keepOpen">true: one connection stays open until Dispose; false: each command opens and closes its own</param>
        public GraspDBHelper(string connectionString, bool keepOpen)
        {
            this.ConnectionString = connectionString;
            this.keepOpen = keepOpen;
            // The connection is only created here; Execute opens it when first needed.
            this.connection = new SqlConnection(connectionString);
        }

        public void AddParameter(string name, object value)
        {
            // A null value is replaced by DBNull.Value so that SQL receives NULL; a parameter left
            // with a plain null counts as not supplied.
            parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
        }

        public void AddOutputParameter(string name, object value)
        {
            SqlParameter parameter = new SqlParameter(name, value ?? DBNull.Value) { Direction = ParameterDirection.Output };
            // String outputs get a size of 4000 because SqlClient rejects a variable-length output
            // parameter with size 0. Other types take their type and size from the value.
            if (value is string)
                parameter.Size = 4000;
            parameters.Add(parameter);
        }

        public DataTable ExecuteDataTable(string sql)
        {
            DataTable dt = new DataTable();
            // Fill loads only the first result set into dt.
            Execute(sql, CommandType.Text, cmd => new SqlDataAdapter(cmd).Fill(dt));
            return dt;
        }

        /// <returns>受影响的行数</returns>
        public int ExecuteNonQuerySQL(string sql)
        {
            return Execute(sql, CommandType.Text, cmd => cmd.ExecuteNonQuery());
        }

        /// <returns>第一行，无结果时为 null</returns>
        public DataRow ExecuteFirstRowSQL(string sql)
        {
            DataTable dt = ExecuteDataTable(sql);
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }

        public int ExecuteNonQueryProcedure(string procedureName)
        {
            return Execute(procedureName, CommandType.StoredProcedure, cmd => cmd.ExecuteNonQuery());
        }

        /// <returns>"result": the procedure's return value; and each output parameter by its name, in any case</returns>
        public Dictionary<string, object> ExecuteProcedureReturnValueAndOut(string procedureName)
        {
            // This parameter is appended after the queued ones so that Execute sends it with them.
            // SqlClient fills its Value with the procedure's return status.
            SqlParameter returnValue = new SqlParameter("@RETURN_VALUE", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue };
            parameters.Add(returnValue);
            // The output parameters are gathered before Execute clears the list, so their Values
            // can still be read after the call.
            List<SqlParameter> outputs = parameters.FindAll(p => p.Direction == ParameterDirection.Output || p.Direction == ParameterDirection.InputOutput);
            Execute(procedureName, CommandType.StoredProcedure, cmd => cmd.ExecuteNonQuery());
            Dictionary<string, object> ret = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The cast unboxes the int status. Output entries are keyed by the names given to
            // AddOutputParameter, '@' included, so an output named "result" would replace this
            // entry.
            ret["result"] = (int)returnValue.Value;
            foreach (SqlParameter p in outputs)
                ret[p.ParameterName] = p.Value;
            return ret;
        }

        private T Execute<T>(string text, CommandType type, Func<SqlCommand, T> run)
        {
            // Records whether this call did the opening. A connection that keepOpen left open is
            // then reused and is not closed by this call.
            bool opened = connection.State != ConnectionState.Open;
            if (opened)
                connection.Open();
            try
            {
                using (SqlCommand cmd = new SqlCommand(text, connection) { CommandType = type })
                {
                    cmd.Parameters.AddRange(parameters.ToArray());
                    // The list is cleared before run, so even a command that throws consumes its
                    // parameters and the next command starts with none.
                    parameters.Clear();
                    return run(cmd);
                }
            }
            finally
            {
                // With keepOpen false, the connection closes even when run throws; with true, it
                // stays open for the next command.
                if (opened && !keepOpen)
                    connection.Close();
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
