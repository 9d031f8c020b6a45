/*
 * Reads and writes station tables in per-catalog Access files through OleDb and the Jet 4.0
 * provider. Connect keeps one connection in a field, while Get_table and
 * Backup_sql_table_to_mdb_files each open and dispose their own connection from the same
 * connection string, so they work whether or not Connect was called. A backup creates a missing
 * table from the DataTable's column types, can empty it, and then inserts one row at a time with
 * positional parameters. Time-of-day values are written as dates on the Access zero date, and
 * Get_table turns such columns back into TimeSpan.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;

namespace Server.API
{
    /// <summary>
    /// The station tables in the local database: one Access file per catalog,
    /// "&lt;Database_path&gt;/&lt;catalog&gt;.mdb", with the tables and columns of the SQL catalogs.
    /// Access keeps a time of day as a date on 30 December 1899; such columns are read back as
    /// TimeSpan, as SQL Server gives them.
    /// </summary>
    public class AccessOleDbAPI : DatabaseAPI
    {
        /// <summary>
        /// Used both ways: a TimeSpan of 14:30 is written as this date at 14:30, and a value read
        /// on this day at 14:30 becomes a TimeSpan of 14:30 again.
        /// </summary>
        private static readonly DateTime ACCESS_ZERO_DATE = new DateTime(1899, 12, 30);
        private OleDbConnection connection;

        private string Database_file => Path.Combine(database_path, database_initial + ".mdb");

        private string Connection_string => "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Database_file + ";User Id=admin;Password=;";

        /// <summary>
        /// False when the catalog's file is missing or cannot be opened.
        /// </summary>
        public override bool Connect(string timeout = "3")
        {
            if (!File.Exists(Database_file))
                return false;
            try
            {
                // Kept in the field only so Disconnect can close it; the other methods here use
                // their own connections.
                connection = new OleDbConnection(Connection_string);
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

        public override DataTable Get_table(string table_name, List<string> sort_by_columns_name = null)
        {
            string query = Select_table_query(table_name, sort_by_columns_name);
            var table = new DataTable();
            using (var local_connection = new OleDbConnection(Connection_string))
            {
                local_connection.Open();
                new OleDbDataAdapter(new OleDbCommand(query, local_connection)).Fill(table);
            }
            // The conversion runs after the fill, when the table is no longer tied to the
            // connection.
            return Time_columns_to_time_span(table);
        }

        /// <summary>
        /// The last write to the catalog's file.
        /// </summary>
        public override DateTime Get_last_updated_date_time(string table_name)
        {
            return File.GetLastWriteTime(Database_file);
        }

        /// <summary>
        /// Copies the table into the catalog's file, creating the table with the columns of
        /// data_table when it is missing; clear_records_before empties it first.
        /// </summary>
        public override void Backup_sql_table_to_mdb_files(DataTable data_table, string table_name, bool clear_records_before = false)
        {
            using (var local_connection = new OleDbConnection(Connection_string))
            {
                local_connection.Open();
                try
                {
                    // The probe returns no rows when the table exists. Any exception, including
                    // one for a missing table, leads to the CREATE TABLE below.
                    new OleDbCommand("SELECT * FROM " + Bracket(table_name) + " WHERE 1 = 0", local_connection).ExecuteNonQuery();
                }
                catch (Exception)
                {
                    // Each column takes its type from Access_type, so an int column named Id
                    // becomes "[Id] INTEGER".
                    string columns = string.Join(", ", data_table.Columns.Cast<DataColumn>().Select(c => Bracket(c.ColumnName) + " " + Access_type(c.DataType)));
                    new OleDbCommand("CREATE TABLE " + Bracket(table_name) + " (" + columns + ")", local_connection).ExecuteNonQuery();
                }
                if (clear_records_before)
                    new OleDbCommand("DELETE FROM " + Bracket(table_name), local_connection).ExecuteNonQuery();

                // OleDb matches parameters by position, not by name, so the "?" marks, the column
                // list and the AddWithValue calls must all follow the same column order.
                string insert = "INSERT INTO " + Bracket(table_name) + " (" + string.Join(", ", data_table.Columns.Cast<DataColumn>().Select(c => Bracket(c.ColumnName))) +
                    ") VALUES (" + string.Join(", ", data_table.Columns.Cast<DataColumn>().Select(c => "?")) + ")";
                foreach (DataRow row in data_table.Rows)
                {
                    var command = new OleDbCommand(insert, local_connection);
                    foreach (DataColumn column in data_table.Columns)
                        command.Parameters.AddWithValue(column.ColumnName, row[column] is TimeSpan time ? ACCESS_ZERO_DATE + time : row[column]);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// long is stored as DOUBLE, and any type not listed here, string included, is stored as
        /// MEMO.
        /// </summary>
        private static string Access_type(Type type)
        {
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte))
                return "INTEGER";
            if (type == typeof(bool))
                return "BIT";
            if (type == typeof(DateTime) || type == typeof(TimeSpan))
                return "DATETIME";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal) || type == typeof(long))
                return "DOUBLE";
            return "MEMO";
        }

        /// <summary>
        /// Date columns whose values all lie on Access's zero date become TimeSpan columns.
        /// </summary>
        private static DataTable Time_columns_to_time_span(DataTable table)
        {
            // ToList takes a copy because the loop adds and removes columns in the same
            // collection.
            foreach (DataColumn column in table.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(DateTime)).ToList())
            {
                var values = table.Rows.Cast<DataRow>().Select(r => r[column]).Where(v => v != DBNull.Value).Cast<DateTime>().ToList();
                // A column with no non-null values stays a date column, and so does a column where
                // even one value falls on another day.
                if (values.Count == 0 || values.Any(v => v.Date != ACCESS_ZERO_DATE))
                    continue;
                // A column's type cannot be changed once the table holds rows, so a new TimeSpan
                // column is filled and then put in the old one's place.
                var time_column = new DataColumn(column.ColumnName + "_time", typeof(TimeSpan));
                table.Columns.Add(time_column);
                foreach (DataRow row in table.Rows)
                    row[time_column] = row[column] == DBNull.Value ? (object)DBNull.Value : ((DateTime)row[column]) - ACCESS_ZERO_DATE;
                // The position is saved before removal. The rename comes after removal because
                // column names in a table must be unique.
                int ordinal = column.Ordinal;
                table.Columns.Remove(column);
                time_column.ColumnName = column.ColumnName;
                time_column.SetOrdinal(ordinal);
            }
            return table;
        }
    }
}
