/*
 * Reads and writes a Microsoft Access .accdb file through the ACE OLE DB provider, behind the
 * shared DatabaseAPI operations. Every query, command and schema lookup opens its own connection
 * through Open_connection and disposes it when done. The Connection field kept by Connect only
 * shows that the file can be opened, and Disconnect releases it. Table and column names pass
 * through Name and Quote, which strip brackets and a leading "dbo." and then rebracket the name,
 * so names written for SQL Server map onto Access tables. Values travel as positional "?"
 * parameters built by Command, in the same order as the placeholders in the SQL text.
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
    /// Local Microsoft Access database through System.Data.OleDb: the file
    /// Database_initial_catalog + ".accdb" in the folder Database_path. Access has no server
    /// instance, table types or stored procedures of its own.
    /// </summary>
    public class AccessOleDbAPI : DatabaseAPI
    {
        /// <summary>
        /// Provider name used both in every connection string and in the ADOX creation string of
        /// Create_new_database.
        /// </summary>
        private const string PROVIDER = "Microsoft.ACE.OLEDB.12.0";

        /// <summary>
        /// Evaluated once per process; when the Mono.Runtime type can be loaded, Open_connection
        /// refuses to build any OleDbConnection.
        /// </summary>
        private static readonly bool Is_mono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Kept open between Connect and Disconnect; the other methods open and close their own
        /// connections and never read it.
        /// </summary>
        private OleDbConnection Connection;

        public AccessOleDbAPI()
        {
        }

        private string Database_file
        {
            // A null path or catalog becomes an empty string; for example, path C:\data and
            // catalog Sales give C:\data\Sales.accdb.
            get { return Path.Combine(Database_path ?? string.Empty, (Database_initial_catalog ?? string.Empty) + ".accdb"); }
        }

        public override bool Connect(string timeout, bool multiple_active_result_sets)
        {
            // A non-numeric timeout throws FormatException before the existing connection is
            // touched; the parsed value is used by every later Open_connection, not only this one.
            Connect_timeout = int.Parse(timeout);
            // Releases an earlier connection so that repeated Connect calls do not keep several
            // open.
            Disconnect();
            Connection = Open_connection();
            // Open_connection throws instead of returning an unopened connection, so reaching this
            // line means the state is Open.
            return Connection.State == ConnectionState.Open;
        }

        public override void Disconnect()
        {
            if (Connection != null)
                Connection.Dispose();
            Connection = null;
        }

        public override DataTable Get_table(string table_name, List<string> sort_columns = null)
        {
            // Quote reduces "[dbo.Orders]" to "[Orders]", so schema-qualified SQL Server names
            // address the matching Access table.
            string query = "SELECT * FROM " + Quote(table_name);
            if (sort_columns != null && sort_columns.Count > 0)
                query += " ORDER BY " + string.Join(", ", sort_columns.Select(Quote));
            // Runs on a fresh connection with a 30-second command timeout and no parameters.
            return Send_query(query, null, 30);
        }

        public override bool IsTableExists(string table_name)
        {
            // Restrictions follow the OLE DB TABLES rowset order (catalog, schema, name, type);
            // the "TABLE" filter leaves out other types such as views and system tables.
            return Schema(OleDbSchemaGuid.Tables, new object[] { null, null, Name(table_name), "TABLE" }).Rows.Count > 0;
        }

        public override DateTime Get_last_updated_date_time(string name, DataBaseItemType item_type)
        {
            DataTable schema;
            switch (item_type)
            {
                case DataBaseItemType.TABLE:
                    schema = Schema(OleDbSchemaGuid.Tables, new object[] { null, null, Name(name), "TABLE" });
                    break;
                case DataBaseItemType.STORED_PROCEDURE:
                    schema = Schema(OleDbSchemaGuid.Procedures, new object[] { null, null, Name(name) });
                    break;
                // Access has no user-defined table types, so every kind other than tables and
                // procedures reports DateTime.MinValue.
                default:
                    return DateTime.MinValue;
            }
            // A missing item and a DBNull DATE_MODIFIED both give DateTime.MinValue, so the result
            // never throws for an unknown name.
            return schema.Rows.Count > 0 && schema.Rows[0]["DATE_MODIFIED"] != DBNull.Value ? (DateTime)schema.Rows[0]["DATE_MODIFIED"] : DateTime.MinValue;
        }

        public override DateTime Get_last_updated_structure_date_time(string table_name)
        {
            // No separate structure date is read; this returns the same table modification date as
            // the general lookup.
            return Get_last_updated_date_time(table_name, DataBaseItemType.TABLE);
        }

        /// <summary>
        /// The largest value of the table's primary key column; -1 when the table has none.
        /// </summary>
        public override int Get_current_identity(string table_name)
        {
            // Only the first key row is used, so for a composite key the schema's row order
            // decides which column is measured.
            DataTable keys = Schema(OleDbSchemaGuid.Primary_Keys, new object[] { null, null, Name(table_name) });
            if (keys.Rows.Count == 0)
                return -1;
            // For key values 1, 5 and 9 this returns 9; a key column holding non-numeric values
            // makes Convert.ToInt32 throw.
            DataTable max = Send_query("SELECT MAX(" + Quote(keys.Rows[0]["COLUMN_NAME"].ToString()) + ") FROM " + Quote(table_name), null, 30);
            // An empty table yields one row holding NULL, which also maps to -1.
            return max.Rows[0][0] == DBNull.Value ? -1 : Convert.ToInt32(max.Rows[0][0]);
        }

        public override DataTable Send_query(string query, Dictionary<string, object> parameters, int timeout_seconds = 30)
        {
            // The dictionary keys are ignored and only the order of its values matters, because
            // OleDb binds "?" placeholders by position.
            using (OleDbConnection connection = Open_connection())
            using (OleDbCommand command = Command(connection, query, parameters == null ? null : parameters.Values))
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
            {
                // Set before Fill, which is where the command actually runs.
                command.CommandTimeout = timeout_seconds;
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        /// <summary>
        /// identity_insert is not needed: Access takes given values of an AutoNumber column.
        /// </summary>
        public override bool Add_row(string table_name, string[] columns, string[] values, bool identity_insert, bool skip_if_exists, List<int> key_columns_index)
        {
            // The existence check runs only when requested and when key columns are given;
            // otherwise the INSERT runs directly.
            if (skip_if_exists && key_columns_index != null && key_columns_index.Count > 0)
            {
                // For key indexes [0, 2] this builds WHERE [Id] = ? AND [Code] = ? and binds the
                // values of columns 0 and 2 in that order; the "@k" names only keep the dictionary
                // keys distinct.
                DataTable found = Send_query("SELECT COUNT(*) FROM " + Quote(table_name) + " WHERE " +
                    string.Join(" AND ", key_columns_index.Select(i => Quote(columns[i]) + " = ?")),
                    key_columns_index.Select((c, i) => i).ToDictionary(i => "@k" + i, i => Value(values[key_columns_index[i]])), 30);
                // A matching row skips the insert and returns false, the same result as an insert
                // that affected no row.
                if (Convert.ToInt32(found.Rows[0][0]) > 0)
                    return false;
            }

            // There is one "?" per column, matched to values by position, so columns and values
            // must have the same length and order.
            string query = "INSERT INTO " + Quote(table_name) + " (" + string.Join(", ", columns.Select(Quote)) + ") VALUES (" +
                string.Join(", ", columns.Select(c => "?")) + ")";
            return Execute(query, values.Select(Value)) > 0;
        }

        public override bool Update_row(string table_name, string[] columns, string[] values, List<string> condition_columns, List<string> condition_values)
        {
            // The SET placeholders come first and the WHERE placeholders follow, matching the
            // Concat order of values then condition_values below.
            string query = "UPDATE " + Quote(table_name) + " SET " + string.Join(", ", columns.Select(c => Quote(c) + " = ?")) +
                " WHERE " + string.Join(" AND ", condition_columns.Select(c => Quote(c) + " = ?"));
            // Returns false when no row matched the condition, so false does not by itself mean an
            // error.
            return Execute(query, values.Concat(condition_values).Select(Value)) > 0;
        }

        /// <summary>
        /// Access has no server instance: nothing to create.
        /// </summary>
        public override void CreateDBInstance()
        {
        }

        /// <summary>
        /// Creates the empty database file folder_path\database_name.accdb (ADOX).
        /// </summary>
        public override void Create_new_database(string database_name, string folder_path)
        {
            // Looks up the ADOX COM class by ProgID; null means the class is not registered on
            // this machine.
            Type catalog_type = Type.GetTypeFromProgID("ADOX.Catalog");
            if (catalog_type == null)
                throw new PlatformNotSupportedException("ADOX.Catalog is not installed.");
            object catalog = Activator.CreateInstance(catalog_type);
            // A late-bound call through reflection, so no COM interop reference is compiled in;
            // Create makes the file and returns its open ADO connection.
            object connection = catalog_type.InvokeMember("Create", System.Reflection.BindingFlags.InvokeMethod, null, catalog,
                new object[] { "Provider=" + PROVIDER + ";Data Source=" + Path.Combine(folder_path, database_name + ".accdb") });
            // The returned connection is closed at once so that the new file is not left open by
            // this process.
            connection.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, connection, null);
        }

        public override void Delete_all_records(string table_name)
        {
            // Opens its own connection and discards the affected row count.
            Execute("DELETE FROM " + Quote(table_name), null);
        }

        public override void Delete_table(string name, DataBaseItemType item_type)
        {
            switch (item_type)
            {
                // Access has no user-defined types, so there is nothing to drop.
                case DataBaseItemType.USER_DEFINED_TYPE:
                    break;
                case DataBaseItemType.STORED_PROCEDURE:
                    // The procedure is dropped only when the schema lists it, so deleting a
                    // missing one does nothing.
                    if (Schema(OleDbSchemaGuid.Procedures, new object[] { null, null, Name(name) }).Rows.Count > 0)
                        Execute("DROP PROCEDURE " + Quote(Name(name)), null);
                    break;
                default:
                    // Every other item type, including NONE, is treated as a table and dropped
                    // only if it exists.
                    if (IsTableExists(name))
                        Execute("DROP TABLE " + Quote(name), null);
                    break;
            }
        }

        /// <summary>
        /// Tables only: the columns, with the source's column types mapped to Access types.
        /// </summary>
        public override void Create_table(DatabaseAPI source, string name, DataBaseItemType item_type, bool structure_only)
        {
            // NONE is treated as TABLE; any other kind throws before the source is queried.
            if (item_type != DataBaseItemType.TABLE && item_type != DataBaseItemType.NONE)
                throw new NotSupportedException("An Access database has no " + item_type + ".");

            // WHERE 1 = 0 returns no rows but the full column set, whose .NET types drive the
            // Access types. The name goes to the source unquoted, so it must be valid in the
            // source's own dialect.
            DataTable columns = source.Send_query("SELECT * FROM " + name + " WHERE 1 = 0", null, 30);
            // Only names and mapped types are copied, with no keys, nullability or identity; for
            // example, an int Id and a string Name give CREATE TABLE [T] ([Id] INTEGER, [Name]
            // LONGTEXT).
            Execute("CREATE TABLE " + Quote(name) + " (" + string.Join(", ", columns.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName) + " " + Access_type(c.DataType))) + ")", null);
        }

        public override void Backup_sql_table_to_local_db(DataTable table, string table_name, bool keep_identity)
        {
            // The table's columns fix both the column list and the parameter order used for every
            // row.
            List<DataColumn> columns = table.Columns.Cast<DataColumn>().ToList();
            string query = "INSERT INTO " + Quote(table_name) + " (" + string.Join(", ", columns.Select(c => Quote(c.ColumnName))) + ") VALUES (" +
                string.Join(", ", columns.Select(c => "?")) + ")";
            // One connection serves all rows, but each row is a separate INSERT without a
            // transaction, so a failure part-way leaves the earlier rows written.
            using (OleDbConnection connection = Open_connection())
            {
                foreach (DataRow row in table.Rows)
                    using (OleDbCommand command = Command(connection, query, columns.Select(c => row[c])))
                        command.ExecuteNonQuery();
            }
        }

        private OleDbConnection Open_connection()
        {
            // Mono has no OLE DB: its OleDbConnection constructor throws and leaves an object whose
            // finalizer throws, which ends the process. Fail as an unreachable database does.
            if (Is_mono)
                throw new PlatformNotSupportedException("OLE DB is not available on Mono: the Access database " + Database_file + " cannot be opened.");
            var connection = new OleDbConnection("Provider=" + PROVIDER + ";Data Source=" + Database_file +
                ";Jet OLEDB:Database Password=" + (Database_password ?? string.Empty) + ";Connect Timeout=" + Connect_timeout);
            // The connection is disposed here or by its user; no finalizer is needed.
            GC.SuppressFinalize(connection);
            try
            {
                connection.Open();
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// OleDb parameters are positional ("?"): the values in order.
        /// </summary>
        private static OleDbCommand Command(OleDbConnection connection, string query, IEnumerable<object> values)
        {
            // The command is bound to the caller's connection; the caller disposes both.
            var command = new OleDbCommand(query, connection);
            if (values != null)
                foreach (object value in values)
                    command.Parameters.AddWithValue("?", value ?? DBNull.Value);
            return command;
        }

        private int Execute(string query, IEnumerable<object> values)
        {
            using (OleDbConnection connection = Open_connection())
            using (OleDbCommand command = Command(connection, query, values))
            {
                // Returns the affected row count, which Add_row and Update_row compare with zero.
                return command.ExecuteNonQuery();
            }
        }

        private DataTable Schema(Guid schema, object[] restrictions)
        {
            using (OleDbConnection connection = Open_connection())
            {
                // The schema DataTable is filled before the connection is disposed, so it remains
                // usable by the caller.
                return connection.GetOleDbSchemaTable(schema, restrictions);
            }
        }

        /// <summary>
        /// Empty values are written as NULL.
        /// </summary>
        private static object Value(string value)
        {
            // Both null and "" become DBNull, so an empty string is never stored as such through
            // Add_row or Update_row.
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }

        /// <summary>
        /// The bare name: no brackets, no schema ("dbo.").
        /// </summary>
        private static string Name(string name)
        {
            // Only outer brackets are trimmed, and the prefix match is case-sensitive:
            // "[dbo.Orders]" gives "Orders", while "DBO.Orders" stays unchanged.
            name = name.Trim('[', ']');
            return name.StartsWith("dbo.") ? name.Substring(4) : name;
        }

        private static string Quote(string name)
        {
            // Always wraps the bare name in a single pair of brackets; for example, "dbo.Orders"
            // becomes "[Orders]".
            return "[" + Name(name) + "]";
        }

        private static string Access_type(Type type)
        {
            // short and byte widen to INTEGER; long becomes DECIMAL(19, 0), which holds every long
            // value since the largest has 19 digits.
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte)) return "INTEGER";
            if (type == typeof(long)) return "DECIMAL(19, 0)";
            if (type == typeof(bool)) return "YESNO";
            // TimeSpan values are stored in a DATETIME column as well.
            if (type == typeof(DateTime) || type == typeof(TimeSpan)) return "DATETIME";
            if (type == typeof(double) || type == typeof(float)) return "DOUBLE";
            // Keeps 28 digits with 8 after the point, so a value such as 12.345678901 cannot keep
            // its ninth decimal place.
            if (type == typeof(decimal)) return "DECIMAL(28, 8)";
            // Strings and every unlisted type, such as Guid or byte[], fall back to LONGTEXT.
            return "LONGTEXT";
        }
    }
}
