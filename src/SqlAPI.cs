using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Server.API
{
    /// <summary>
    /// The station tables on SQL Server. Database_path is "host\instance,port". Every call opens
    /// and closes its own connection with the current catalog, so the catalog can change between
    /// calls.
    /// </summary>
    public class SqlAPI : DatabaseAPI
    {
        private const int DEFAULT_CONNECT_TIMEOUT = 3;
        private SqlConnection connection;

        /// <summary>
        /// timeout: milliseconds to wait for the server (the caller passes its FTP timeout); the
        /// connection waits whole seconds, at least one.
        /// </summary>
        public override bool Connect(string timeout = "3")
        {
            try
            {
                connection = new SqlConnection(Connection_string(Math.Max(1, (int.Parse(timeout) + 999) / 1000)));
                connection.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void Disconnect()
        {
            connection?.Close();
        }

        /// <summary>
        /// The whole table, sorted by the given columns in list order when there are any.
        /// </summary>
        public override DataTable Get_table(string table_name, List<string> sort_by_columns_name = null)
        {
            string query = Select_table_query(table_name, sort_by_columns_name);
            return Query(query);
        }

        /// <summary>
        /// Runs the batch and returns its last result set.
        /// </summary>
        public override DataTable Send_query(string query_string)
        {
            return Query(query_string);
        }

        /// <summary>
        /// The time of the last write to the table, or DateTime.MinValue when the server has none.
        /// </summary>
        public override DateTime Get_last_updated_date_time(string table_name)
        {
            DataTable result = Query("SELECT MAX(last_user_update) AS last_user_update FROM sys.dm_db_index_usage_stats WHERE database_id = DB_ID() AND object_id = OBJECT_ID(@table_name)",
                new SqlParameter("@table_name", SqlDbType.NVarChar, 255) { Value = table_name });
            object value = result.Rows.Count > 0 ? result.Rows[0][0] : DBNull.Value;
            return value == DBNull.Value ? DateTime.MinValue : (DateTime)value;
        }

        /// <summary>
        /// The highest value of the column.
        /// </summary>
        public override int Get_last_column_value(string table_name, string column_name)
        {
            object value = Query("SELECT MAX(" + Bracket(column_name) + ") FROM " + Bracket(table_name)).Rows[0][0];
            return value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        private DataTable Query(string query, params SqlParameter[] parameters)
        {
            using (var sql_connection = new SqlConnection(Connection_string(DEFAULT_CONNECT_TIMEOUT)))
            using (var command = new SqlCommand(query, sql_connection))
            using (var adapter = new SqlDataAdapter(command))
            {
                command.Parameters.AddRange(parameters);
                var result = new DataSet();
                adapter.Fill(result);
                return result.Tables.Count > 0 ? result.Tables[result.Tables.Count - 1] : new DataTable();
            }
        }

        private string Connection_string(int timeout)
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = database_path,
                InitialCatalog = database_initial,
                UserID = database_username,
                Password = database_password,
                ConnectTimeout = timeout,
                Encrypt = false,
                Pooling = false
            }.ConnectionString;
        }
    }
}
