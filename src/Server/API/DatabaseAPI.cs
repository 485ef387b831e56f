using System;
using System.Collections.Generic;
using System.Data;

namespace Server
{
    /// <summary>
    /// Kind of database object whose dates or definition are read, dropped or copied.
    /// </summary>
    public enum DataBaseItemType
    {
        TABLE,
        USER_DEFINED_TYPE,
        STORED_PROCEDURE,
        NONE
    }

    /// <summary>
    /// Common access to a database: connection settings, table reads, queries, row edits and
    /// the copy of tables, types and procedures into a local database.
    /// </summary>
    public abstract class DatabaseAPI
    {
        /// <summary>
        /// Database name, or for a LocalDB database the server name (the file is in Database_path).
        /// </summary>
        public string Database_initial_catalog { get; set; }

        /// <summary>
        /// Server address with port, the .mdf file of a LocalDB database, or the folder of an Access database.
        /// </summary>
        public string Database_path { get; set; }

        public string Database_username { get; set; }

        public string Database_password { get; set; }

        /// <summary>
        /// True for a local SQL Server Express (LocalDB) database.
        /// </summary>
        public bool Is_sql_express { get; protected set; }

        /// <summary>
        /// Connect timeout in seconds of the connections each call opens; Connect sets it.
        /// </summary>
        protected int Connect_timeout = 15;

        /// <summary>
        /// Opens the connection (kept until Disconnect); the timeout, in seconds, is kept for the
        /// connections later calls open. Throws when the database cannot be reached.
        /// </summary>
        public abstract bool Connect(string timeout, bool multiple_active_result_sets);

        public abstract void Disconnect();

        /// <summary>
        /// All rows of a table, ordered by the given columns when there are any.
        /// </summary>
        public abstract DataTable Get_table(string table_name, List<string> sort_columns = null);

        public abstract bool IsTableExists(string table_name);

        /// <summary>
        /// Last change of the data (tables) or of the definition (types, procedures).
        /// </summary>
        public abstract DateTime Get_last_updated_date_time(string name, DataBaseItemType item_type);

        /// <summary>
        /// Last change of the table's structure.
        /// </summary>
        public abstract DateTime Get_last_updated_structure_date_time(string table_name);

        /// <summary>
        /// Last identity value given in the table.
        /// </summary>
        public abstract int Get_current_identity(string table_name);

        public DataTable Send_query(string query, int timeout_seconds = 30)
        {
            return Send_query(query, null, timeout_seconds);
        }

        /// <summary>
        /// Runs the query with its parameters (name to value) and returns the rows it selects.
        /// </summary>
        public abstract DataTable Send_query(string query, Dictionary<string, object> parameters, int timeout_seconds = 30);

        /// <summary>
        /// Inserts one row (empty values as NULL); with skip_if_exists no row is added when a row
        /// has the same values in the key columns (key_columns_index). True when a row was added.
        /// </summary>
        public abstract bool Add_row(string table_name, string[] columns, string[] values, bool identity_insert, bool skip_if_exists, List<int> key_columns_index);

        /// <summary>
        /// Sets the columns (empty values as NULL) of the rows that match every condition column;
        /// true when a row changed.
        /// </summary>
        public abstract bool Update_row(string table_name, string[] columns, string[] values, List<string> condition_columns, List<string> condition_values);

        /// <summary>
        /// Creates the LocalDB instance named in Database_initial_catalog.
        /// </summary>
        public abstract void CreateDBInstance();

        public abstract void Create_new_database(string database_name, string folder_path);

        public abstract void Delete_all_records(string table_name);

        public abstract void Delete_table(string name, DataBaseItemType item_type);

        /// <summary>
        /// Creates here the table (columns, identity, primary key), type or procedure as defined in
        /// the source database. No rows are copied: Backup_sql_table_to_local_db writes them, and
        /// structure_only marks a table whose rows stay local.
        /// </summary>
        public abstract void Create_table(DatabaseAPI source, string name, DataBaseItemType item_type, bool structure_only);

        /// <summary>
        /// Writes the rows into the table here; keep_identity keeps the source's identity values.
        /// </summary>
        public abstract void Backup_sql_table_to_local_db(DataTable table, string table_name, bool keep_identity);
    }
}
