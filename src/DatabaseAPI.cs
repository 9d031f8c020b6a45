/*
 * Declares the contract for database back ends. Connection settings go into protected fields
 * through write-only properties. Each operation is a virtual method that throws
 * NotImplementedException until a subclass overrides it. Two static helpers are the only code here
 * with behavior of their own: they build a SELECT query with bracketed table and column names. The
 * base class does not enforce any call order such as Connect before the other operations; an
 * override has to enforce it if it needs one.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Server
{
    public abstract class DatabaseAPI
    {
        /// <summary>
        /// These connection settings can only be written from outside, through the setters below.
        /// Subclasses read them directly.
        /// </summary>
        protected string database_path;
        protected string database_username;
        protected string database_password;
        protected string database_initial;

        // Setters and Getters:
        public string Database_path
        {
            // There is no getter, so callers cannot read a value back once it is set, the password
            // included.
            set { database_path = value; }
        }
        public string Database_username
        {
            set { database_username = value; }
        }
        public string Database_password
        {
            set { database_password = value; }
        }
        public string Database_initial_catalog
        {
            set { database_initial = value; }
        }
        
        // Virtual Server functions:
        public virtual bool Connect(string timeout = "3")
        {
            // Every operation in this class throws in the same way. A call to a method that the
            // subclass in use does not override fails at run time, not at compile time.
            throw new NotImplementedException();
        }
        public virtual void Disconnect()
        {
            throw new NotImplementedException();
        }

        // Update functions:
        public virtual void Update_cell_value(string table_name, string column_name, string cell_value, string column_id_name, string row_id)
        {
            throw new NotImplementedException();
        }
        public virtual void Update_row(string table_name, string[] columns_names, string[] cells_values, string column_id_name, string row_id)
        {
            throw new NotImplementedException();
        }

        // Delete functions:
        public virtual void Remove(string table_name, string column_id_name, string row_id)
        {
            throw new NotImplementedException();
        }
        public virtual void Delete_all_records(string table_name)
        {
            throw new NotImplementedException();
        }

        // Add functions:
        public virtual void Add_table(string table_name)
        {
            throw new NotImplementedException();
        }
        public virtual void Add_row(string table_name, string[] columns, string[] values)
        {
            throw new NotImplementedException();
        }

        // Get functions:
        public virtual string Get_value(string table_name, string column_id_name, string row_id, string column_requested)
        {
            throw new NotImplementedException();
        }
        public virtual string Get_identity(string table_name, string column_id_name)
        {
            throw new NotImplementedException();
        }
        public virtual string[] Get_all_databases_names()
        {
            throw new NotImplementedException();
        }
        public virtual DataTable Get_table(string table_name, List<string> sort_by_columns_name = null)
        {
            // The sort list defaults to null. Select_table_query treats null the same as an empty
            // list and adds no ORDER BY.
            throw new NotImplementedException();
        }
        public virtual string[] Get_all_tables_names()
        {
            throw new NotImplementedException();
        }
        public virtual DataTable Get_all_column_names(string table_name)
        {
            throw new NotImplementedException();
        }
        public virtual DataTable Send_query(string query_string)
        {
            throw new NotImplementedException();
        }
        public virtual string Get_column_type(string table_name, string column_id_name)
        {
            throw new NotImplementedException();
        }
        public virtual string[] Get_columns_description(string table_name)
        {
            throw new NotImplementedException();
        }
        public virtual string[] Get_all_databases_with_prefix(string prefix)
        {
            throw new NotImplementedException();
        }

        // Private server functions:
        public virtual void SQL_Server_create_column(string table_name, string column, string column_type = "Long Text")
        {
            throw new NotImplementedException();
        }
        public virtual void Run_query(string query_string)
        {
            throw new NotImplementedException();
        }
        public virtual DataTable Get_table_top_values(string table_name, string values_to_show, string column_to_order_by)
        {
            throw new NotImplementedException();
        }
        public virtual void Backup_sql_table_to_mdb_files(DataTable data_table, string table_name, bool clear_records_before = false)
        {
            throw new NotImplementedException();
        }
        public virtual DateTime Get_last_updated_date_time(string table_name)
        {
            throw new NotImplementedException();
        }
        public virtual int Get_last_column_value(string table_name, string column_name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// "SELECT * FROM [table]", sorted by the given columns in list order when there are any.
        /// </summary>
        protected static string Select_table_query(string table_name, List<string> sort_by_columns_name)
        {
            // For example, table "Orders" with sort list ["Date", "[Id]"] gives "SELECT * FROM
            // [Orders] ORDER BY [Date], [Id]".
            string query = "SELECT * FROM " + Bracket(table_name);
            // Both checks are needed: null skips the sort, and so does an empty list, which would
            // otherwise leave a bare "ORDER BY".
            if (sort_by_columns_name != null && sort_by_columns_name.Count > 0)
                query += " ORDER BY " + string.Join(", ", sort_by_columns_name.ConvertAll(Bracket));
            return query;
        }

        /// <summary>
        /// A table or column name in brackets, as given when it already has them.
        /// </summary>
        protected static string Bracket(string name)
        {
            // The only check is whether the first character is "["; "Orders" becomes "[Orders]"
            // and "[Orders]" is returned unchanged. A null name throws NullReferenceException.
            return name.StartsWith("[") ? name : "[" + name + "]";
        }
    }
}
