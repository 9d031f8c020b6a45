// Stand-in for the System.Data.OleDb members AccessOleDbAPI calls, for builds off Windows where the
// Jet/ACE provider cannot be had. The database file named by "Data Source" is a SQLite file
// (Microsoft.Data.Sqlite does the work), created when it is missing; column types follow Jet:
// INTEGER reads as Int32, BIT as Boolean, DATETIME as DateTime, DOUBLE as Double, text as String.
// Parameters are positional ("?"), as with OleDb.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        public OleDbConnection(string connection_string)
        {
            var parts = new DbConnectionStringBuilder { ConnectionString = connection_string };
            Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = (string)parts["Data Source"], Pooling = false }.ConnectionString);
        }

        public void Open() => Sqlite.Open();
        public void Close() => Sqlite.Close();
        public void Dispose() => Sqlite.Dispose();
    }

    public sealed class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        public void AddWithValue(string name, object value) => Values.Add(value);
    }

    public sealed class OleDbCommand : IDisposable
    {
        private readonly string command_text;
        private readonly OleDbConnection connection;
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbCommand(string command_text, OleDbConnection connection)
        {
            this.command_text = command_text;
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            using (var command = Sqlite_command())
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// The command for SQLite: each "?" outside quotes becomes a named parameter.
        /// </summary>
        internal SqliteCommand Sqlite_command()
        {
            var text = new StringBuilder();
            bool in_quote = false;
            int index = 0;
            foreach (char c in command_text)
            {
                if (c == '\'')
                    in_quote = !in_quote;
                if (c == '?' && !in_quote)
                    text.Append("@p" + index++);
                else
                    text.Append(c);
            }
            var command = connection.Sqlite.CreateCommand();
            command.CommandText = text.ToString();
            for (int i = 0; i < Parameters.Values.Count; i++)
                command.Parameters.AddWithValue("@p" + i, Parameters.Values[i] ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// Disposing the command does nothing in this stub, unlike the real OleDbCommand, which
        /// releases its resources. Here each SQLite command is disposed by the method that creates
        /// it.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class OleDbDataAdapter
    {
        private readonly OleDbCommand select_command;

        public OleDbDataAdapter(OleDbCommand select_command)
        {
            this.select_command = select_command;
        }

        public int Fill(DataTable data_table)
        {
            using (var command = select_command.Sqlite_command())
            using (var reader = command.ExecuteReader())
            {
                // Columns are always added in this stub, so filling a table that already has a
                // column of that name throws. The real OleDbDataAdapter.Fill instead maps onto
                // existing columns with matching names.
                for (int i = 0; i < reader.FieldCount; i++)
                    data_table.Columns.Add(reader.GetName(i), Jet_type(reader.GetDataTypeName(i)));
                int rows = 0;
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                        values[i] = reader.IsDBNull(i) ? DBNull.Value : Convert.ChangeType(Value(reader, i, data_table.Columns[i].DataType), data_table.Columns[i].DataType, CultureInfo.InvariantCulture);
                    data_table.Rows.Add(values);
                    rows++;
                }
                return rows;
            }
        }

        private static object Value(SqliteDataReader reader, int i, Type type)
        {
            if (type == typeof(DateTime))
                return reader.GetDateTime(i);
            if (type == typeof(bool))
                return reader.GetInt64(i) != 0;
            return reader.GetValue(i);
        }

        private static Type Jet_type(string declared_type)
        {
            switch (declared_type.ToUpperInvariant())
            {
                case "INTEGER":
                case "LONG":
                    return typeof(int);
                case "BIT":
                    return typeof(bool);
                case "DATETIME":
                    return typeof(DateTime);
                case "DOUBLE":
                    return typeof(double);
                default:
                    return typeof(string);
            }
        }
    }
}
