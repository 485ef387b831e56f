/*
 * Runs the shared DatabaseAPI operations against SQL Server, either on a server reached with a SQL
 * login or on a LocalDB instance reached with Windows authentication and an attached .mdf file.
 * Each operation opens a fresh SqlConnection through Open_connection and disposes it at the end;
 * Connect only opens one and keeps it. Values are sent as named parameters from a name-to-value
 * dictionary, while table names are spliced into the SQL text as given and column names go through
 * Quote. Tables, table types and procedures can be copied from another DatabaseAPI, DataTables can
 * be bulk-loaded, and stored procedures run with output parameters or several result sets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Server.API
{
    /// <summary>
    /// SQL Server database (remote server or local SQL Server Express / LocalDB) through System.Data.SqlClient.
    /// </summary>
    public class SqlAPI : DatabaseAPI
    {
        /// <summary>
        /// Kept open between Connect and Disconnect; the other methods open their own connections
        /// and never read it.
        /// </summary>
        private SqlConnection Connection;

        /// <param name="is_sql_express">True for a LocalDB database (server name in Database_initial_catalog, file in Database_path)</param>
        public SqlAPI(bool is_sql_express = false)
        {
            // Read by Connection_string on every open to choose between the LocalDB and the server
            // settings.
            Is_sql_express = is_sql_express;
        }

        public override bool Connect(string timeout, bool multiple_active_result_sets)
        {
            Connect_timeout = int.Parse(timeout);
            Disconnect();
            // MARS applies only to this kept connection; the helpers open without it, except
            // Run_mars_stored_procedure.
            Connection = Open_connection(multiple_active_result_sets);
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
            // The table name is used as given (for example dbo.Orders or [Sales].[Orders]), while
            // sort columns are bracketed through Quote.
            string query = "SELECT * FROM " + table_name;
            if (sort_columns != null && sort_columns.Count > 0)
                query += " ORDER BY " + string.Join(", ", sort_columns.Select(Quote));
            return Send_query(query, null, 30);
        }

        public override bool IsTableExists(string table_name)
        {
            // OBJECT_ID with type 'U' matches only user tables, so a view or procedure of that
            // name gives 0; Equals compares the boxed int result with 1.
            return Equals(Scalar("SELECT CASE WHEN OBJECT_ID(@name, 'U') IS NULL THEN 0 ELSE 1 END", Parameters("@name", table_name)), 1);
        }

        public override DateTime Get_last_updated_date_time(string name, DataBaseItemType item_type)
        {
            string query;
            switch (item_type)
            {
                case DataBaseItemType.TABLE:
                    // Reads the last write time from index usage statistics; a table with no
                    // recorded write gives NULL, and so DateTime.MinValue.
                    query = "SELECT MAX(last_user_update) FROM sys.dm_db_index_usage_stats WHERE database_id = DB_ID() AND object_id = OBJECT_ID(@name, 'U')";
                    break;
                case DataBaseItemType.USER_DEFINED_TYPE:
                    query = "SELECT o.modify_date FROM sys.table_types t JOIN sys.objects o ON o.object_id = t.type_table_object_id WHERE t.name = @name";
                    // Every "@" is removed before binding, so "@OrderList" is looked up as
                    // "OrderList".
                    name = name.Replace("@", "");
                    break;
                case DataBaseItemType.STORED_PROCEDURE:
                    query = "SELECT modify_date FROM sys.objects WHERE object_id = OBJECT_ID(@name, 'P')";
                    break;
                default:
                    return DateTime.MinValue;
            }
            // As_date maps both a missing row and NULL to DateTime.MinValue.
            return As_date(Scalar(query, Parameters("@name", name)));
        }

        public override DateTime Get_last_updated_structure_date_time(string table_name)
        {
            // The modify_date of the table object, which follows schema changes rather than row
            // changes.
            return As_date(Scalar("SELECT modify_date FROM sys.objects WHERE object_id = OBJECT_ID(@name, 'U')", Parameters("@name", table_name)));
        }

        public override int Get_current_identity(string table_name)
        {
            // IDENT_CURRENT gives NULL for an unknown table or one without identity; Scalar turns
            // that into null, and this method into -1. A value above int.MaxValue makes
            // Convert.ToInt32 throw OverflowException.
            object identity = Scalar("SELECT IDENT_CURRENT(@name)", Parameters("@name", table_name));
            return identity == null ? -1 : Convert.ToInt32(identity);
        }

        public override DataTable Send_query(string query, Dictionary<string, object> parameters, int timeout_seconds = 30)
        {
            // Opens without MARS; a null parameters dictionary sends the query with no parameters.
            using (SqlConnection connection = Open_connection(false))
            using (SqlCommand command = Command(connection, query, parameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                // Set before Fill, which is where the command actually runs.
                command.CommandTimeout = timeout_seconds;
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        public override bool Add_row(string table_name, string[] columns, string[] values, bool identity_insert, bool skip_if_exists, List<int> key_columns_index)
        {
            // Every column gets a positional parameter @v0, @v1 and so on, so values must be at
            // least as long as columns.
            var parameters = new Dictionary<string, object>();
            for (int i = 0; i < columns.Length; i++)
                parameters.Add("@v" + i, Value(values[i]));

            var query = new StringBuilder();
            // IDENTITY_INSERT is switched on and off inside the same batch because it applies per
            // session and each call uses its own connection.
            if (identity_insert)
                query.Append("SET IDENTITY_INSERT " + table_name + " ON; ");
            // The check reuses the insert parameters, so no extra values are bound: with columns
            // [Id, Name] and key [0] this gives IF NOT EXISTS (SELECT 1 FROM T WHERE [Id] = @v0)
            // INSERT INTO T ([Id], [Name]) VALUES (@v0, @v1);
            if (skip_if_exists && key_columns_index != null && key_columns_index.Count > 0)
                query.Append("IF NOT EXISTS (SELECT 1 FROM " + table_name + " WHERE " + string.Join(" AND ", key_columns_index.Select(i => Quote(columns[i]) + " = @v" + i)) + ") ");
            query.Append("INSERT INTO " + table_name + " (" + string.Join(", ", columns.Select(Quote)) + ") VALUES (" +
                string.Join(", ", columns.Select((c, i) => "@v" + i)) + ");");
            if (identity_insert)
                query.Append(" SET IDENTITY_INSERT " + table_name + " OFF;");

            // A skipped insert affects no row, so false covers both an existing key and an insert
            // that changed nothing.
            return Execute(query.ToString(), parameters) > 0;
        }

        public override bool Update_row(string table_name, string[] columns, string[] values, List<string> condition_columns, List<string> condition_values)
        {
            // Values bind as @v0 and onward and conditions as @w0 and onward, so the two sets of
            // names never collide; condition_values must be at least as long as condition_columns.
            var parameters = new Dictionary<string, object>();
            for (int i = 0; i < columns.Length; i++)
                parameters.Add("@v" + i, Value(values[i]));
            for (int i = 0; i < condition_columns.Count; i++)
                parameters.Add("@w" + i, Value(condition_values[i]));

            string query = "UPDATE " + table_name + " SET " + string.Join(", ", columns.Select((c, i) => Quote(c) + " = @v" + i)) +
                " WHERE " + string.Join(" AND ", condition_columns.Select((c, i) => Quote(c) + " = @w" + i));
            // Returns false when no row matched the condition.
            return Execute(query, parameters) > 0;
        }

        /// <summary>
        /// Creates and starts the LocalDB instance named after "(LocalDB)\" in Database_initial_catalog.
        /// </summary>
        public override void CreateDBInstance()
        {
            // Takes the text after the last backslash, so "(LocalDB)\MyInstance" gives
            // "MyInstance"; a name without a backslash is used whole, since -1 + 1 = 0.
            string instance = Database_initial_catalog.Substring(Database_initial_catalog.LastIndexOf('\\') + 1);
            // -s starts the instance right after creating it; the tool is started without a path,
            // so Process.Start must resolve it.
            var start_info = new ProcessStartInfo("SqlLocalDB.exe", "create \"" + instance + "\" -s")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(start_info))
            {
                // Blocks until the tool ends; any non-zero exit code becomes an
                // InvalidOperationException.
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("SqlLocalDB create " + instance + " exit code " + process.ExitCode);
            }
        }

        public override void Create_new_database(string database_name, string folder_path)
        {
            // The path has no extension; .mdf and _log.ldf are appended on the server, so folder
            // C:\Data and name Shop give C:\Data\Shop.mdf and C:\Data\Shop_log.ldf.
            string file = Path.Combine(folder_path, database_name);
            // CREATE DATABASE takes no parameters: the statement is built on the server from them.
            const string query =
                "DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@name) + " +
                "N' ON (NAME = N''' + REPLACE(@name, '''', '''''') + N''', FILENAME = N''' + REPLACE(@file, '''', '''''') + N'.mdf'')' + " +
                "N' LOG ON (NAME = N''' + REPLACE(@name, '''', '''''') + N'_log'', FILENAME = N''' + REPLACE(@file, '''', '''''') + N'_log.ldf'')'; " +
                "EXEC (@sql);";
            // With attach_file false the connection does not try to attach Database_path, whose
            // database is the one being created. QUOTENAME brackets the name, and REPLACE doubles
            // the quotes inside the N'...' literals, so a name such as O'Brien still forms valid
            // SQL.
            using (SqlConnection connection = Open_connection(false, false))
            using (SqlCommand command = Command(connection, query, Parameters("@name", database_name, "@file", file)))
            {
                command.ExecuteNonQuery();
            }
        }

        public override void Delete_all_records(string table_name)
        {
            // The table name is spliced as given, and the DELETE runs like any other delete, so
            // constraints and triggers apply.
            Execute("DELETE FROM " + table_name, null);
        }

        public override void Delete_table(string name, DataBaseItemType item_type)
        {
            switch (item_type)
            {
                case DataBaseItemType.STORED_PROCEDURE:
                    // The existence test binds the name as a parameter, while DROP needs it in the
                    // text; a missing item is skipped without error.
                    Execute("IF OBJECT_ID(@name, 'P') IS NOT NULL DROP PROCEDURE " + name, Parameters("@name", name));
                    break;
                case DataBaseItemType.USER_DEFINED_TYPE:
                    // TYPE_ID looks up the user-defined type by name and returns NULL when it does
                    // not exist.
                    Execute("IF TYPE_ID(@name) IS NOT NULL DROP TYPE " + name, Parameters("@name", name));
                    break;
                default:
                    // Every other item type, including NONE and TABLE, is treated as a table.
                    Execute("IF OBJECT_ID(@name, 'U') IS NOT NULL DROP TABLE " + name, Parameters("@name", name));
                    break;
            }
        }

        public override void Create_table(DatabaseAPI source, string name, DataBaseItemType item_type, bool structure_only)
        {
            switch (item_type)
            {
                case DataBaseItemType.STORED_PROCEDURE:
                    // The SELECT has no FROM, so row 0 always exists, holding NULL when the
                    // procedure is missing. The definition text runs here unchanged, so the
                    // procedure is created under the name and schema written in its own CREATE
                    // statement.
                    DataTable definition = source.Send_query("SELECT OBJECT_DEFINITION(OBJECT_ID(@name))", Parameters("@name", name));
                    Execute(definition.Rows[0][0].ToString(), null);
                    break;

                case DataBaseItemType.USER_DEFINED_TYPE:
                    // Table types carry no identity or key here; those columns are filled with
                    // constants so that Column_definitions reads the same ten columns for types
                    // and tables.
                    DataTable type_columns = source.Send_query(
                        "SELECT c.name, TYPE_NAME(c.user_type_id) AS type_name, c.max_length, c.precision, c.scale, c.is_nullable, CAST(0 AS bit) AS is_identity, " +
                        "CAST(0 AS bigint) AS seed, CAST(0 AS bigint) AS increment, CAST(0 AS bit) AS is_key " +
                        "FROM sys.table_types t JOIN sys.columns c ON c.object_id = t.type_table_object_id WHERE t.name = @name ORDER BY c.column_id",
                        Parameters("@name", name));
                    // For example, this gives CREATE TYPE [OrderList] AS TABLE ([Id] int NOT NULL,
                    // [Qty] int NULL).
                    Execute("CREATE TYPE " + Quote(name) + " AS TABLE (" + Column_definitions(type_columns) + ")", null);
                    break;

                default:
                    // seed and increment default to 1 for columns without identity, where they are
                    // never read; is_key marks the columns of the primary key index, listed in
                    // column_id order.
                    DataTable table_columns = source.Send_query(
                        "SELECT c.name, TYPE_NAME(c.user_type_id) AS type_name, c.max_length, c.precision, c.scale, c.is_nullable, c.is_identity, " +
                        "CAST(ISNULL(i.seed_value, 1) AS bigint) AS seed, CAST(ISNULL(i.increment_value, 1) AS bigint) AS increment, " +
                        "CAST(CASE WHEN k.column_id IS NULL THEN 0 ELSE 1 END AS bit) AS is_key " +
                        "FROM sys.columns c LEFT JOIN sys.identity_columns i ON i.object_id = c.object_id AND i.column_id = c.column_id " +
                        "LEFT JOIN (SELECT ic.object_id, ic.column_id FROM sys.indexes x JOIN sys.index_columns ic ON ic.object_id = x.object_id AND ic.index_id = x.index_id WHERE x.is_primary_key = 1) k " +
                        "ON k.object_id = c.object_id AND k.column_id = c.column_id WHERE c.object_id = OBJECT_ID(@name, 'U') ORDER BY c.column_id",
                        Parameters("@name", name));
                    // The name is used as given, so dbo.Orders keeps its schema; only the
                    // structure is created and no rows are copied.
                    Execute("CREATE TABLE " + name + " (" + Column_definitions(table_columns) + ")", null);
                    break;
            }
        }

        public override void Backup_sql_table_to_local_db(DataTable table, string table_name, bool keep_identity)
        {
            // Opens without MARS and passes no external transaction to the bulk copy.
            using (SqlConnection connection = Open_connection(false))
            using (SqlBulkCopy bulk_copy = new SqlBulkCopy(connection, keep_identity ? SqlBulkCopyOptions.KeepIdentity : SqlBulkCopyOptions.Default, null))
            {
                bulk_copy.DestinationTableName = table_name;
                // Columns are mapped by name, so their order may differ from the target's, but
                // every source column must exist there.
                foreach (DataColumn column in table.Columns)
                    bulk_copy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                // With KeepIdentity the source's identity values are written as they are instead
                // of being generated by the target.
                bulk_copy.WriteToServer(table);
            }
        }

        /// <summary>
        /// Runs a stored procedure; parameters are values or DataTables (table-valued), the result
        /// holds the named output parameters.
        /// </summary>
        public Dictionary<string, object> Run_stored_procedure(string procedure_name, Dictionary<string, object> parameters, List<string> output_parameters)
        {
            // parameters must not be null here, because Procedure iterates over it.
            using (SqlConnection connection = Open_connection(false))
            using (SqlCommand command = Procedure(connection, procedure_name, parameters))
            {
                // Every output parameter is declared as SqlDbType.Int, whatever type the procedure
                // gives it.
                foreach (string output in output_parameters)
                    command.Parameters.Add(new SqlParameter(output, SqlDbType.Int) { Direction = ParameterDirection.Output });

                command.ExecuteNonQuery();

                // Values are read after ExecuteNonQuery returns, when the server has filled them;
                // the names must match the procedure's own, for example "@new_id".
                return output_parameters.ToDictionary(output => output, output => command.Parameters[output].Value);
            }
        }

        /// <summary>
        /// Runs a stored procedure that returns several result sets; the result holds one
        /// DataTable per name in result_names, in order.
        /// </summary>
        public Dictionary<string, object> Run_mars_stored_procedure(string procedure_name, Dictionary<string, object> parameters, List<string> result_names)
        {
            var results = new Dictionary<string, object>();
            // MARS is requested on this connection.
            using (SqlConnection connection = Open_connection(true))
            using (SqlCommand command = Procedure(connection, procedure_name, parameters))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                // Result sets are matched to names by order, so the first set goes to the first
                // name; sets beyond the number of names are never read.
                foreach (string name in result_names)
                {
                    // Once Load has consumed the last result set the reader is closed, so any
                    // remaining names get empty tables.
                    DataTable table = new DataTable(name);
                    // Load moves the reader on to the next result set.
                    if (!reader.IsClosed)
                        table.Load(reader);
                    results.Add(name, table);
                }
            }
            return results;
        }

        /// <summary>
        /// attach_file false leaves out the .mdf attachment; Create_new_database opens this way.
        /// </summary>
        private string Connection_string(bool multiple_active_result_sets, bool attach_file = true)
        {
            var builder = new SqlConnectionStringBuilder
            {
                ConnectTimeout = Connect_timeout,
                MultipleActiveResultSets = multiple_active_result_sets
            };

            // LocalDB: the server name comes from Database_initial_catalog and Windows
            // authentication is used; a given file is attached and the database is named after it,
            // so C:\Data\Shop.mdf gives catalog Shop.
            if (Is_sql_express)
            {
                builder.DataSource = Database_initial_catalog;
                builder.IntegratedSecurity = true;
                if (attach_file && !string.IsNullOrEmpty(Database_path))
                {
                    builder.AttachDBFilename = Database_path;
                    builder.InitialCatalog = Path.GetFileNameWithoutExtension(Database_path);
                }
            }
            else
            {
                // Server: Database_path holds the server address and Database_initial_catalog the
                // database, with a SQL login; null settings become empty strings before they reach
                // the builder.
                builder.DataSource = Database_path ?? string.Empty;
                builder.InitialCatalog = Database_initial_catalog ?? string.Empty;
                builder.UserID = Database_username ?? string.Empty;
                builder.Password = Database_password ?? string.Empty;
            }

            return builder.ConnectionString;
        }

        private SqlConnection Open_connection(bool multiple_active_result_sets, bool attach_file = true)
        {
            var connection = new SqlConnection(Connection_string(multiple_active_result_sets, attach_file));
            // A connection whose Open failed is disposed before the exception is rethrown, so
            // callers only receive open connections and must dispose them.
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

        private static SqlCommand Command(SqlConnection connection, string query, Dictionary<string, object> parameters)
        {
            var command = new SqlCommand(query, connection);
            // A C# null is replaced by DBNull.Value so that the parameter is sent as NULL.
            if (parameters != null)
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            return command;
        }

        private static SqlCommand Procedure(SqlConnection connection, string procedure_name, Dictionary<string, object> parameters)
        {
            // parameters must not be null; values are bound by name, so their order does not
            // matter.
            var command = new SqlCommand(procedure_name, connection) { CommandType = CommandType.StoredProcedure };
            foreach (var parameter in parameters)
            {
                // A DataTable goes as a table-valued parameter; its type is the procedure's.
                if (parameter.Value is DataTable)
                    command.Parameters.Add(new SqlParameter(parameter.Key, SqlDbType.Structured) { Value = parameter.Value });
                else
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            }
            return command;
        }

        private int Execute(string query, Dictionary<string, object> parameters)
        {
            using (SqlConnection connection = Open_connection(false))
            using (SqlCommand command = Command(connection, query, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first value the query selects; null when there is none or it is NULL.
        /// </summary>
        private object Scalar(string query, Dictionary<string, object> parameters)
        {
            using (SqlConnection connection = Open_connection(false))
            using (SqlCommand command = Command(connection, query, parameters))
            {
                object value = command.ExecuteScalar();
                // ExecuteScalar gives null when there is no row and DBNull when the value is NULL;
                // both come out as null.
                return value == DBNull.Value ? null : value;
            }
        }

        private static Dictionary<string, object> Parameters(params object[] names_and_values)
        {
            var parameters = new Dictionary<string, object>();
            // Reads name-value pairs: ("@name", "Orders") gives one entry. An odd count throws
            // IndexOutOfRangeException on the last name, and a repeated name throws
            // ArgumentException.
            for (int i = 0; i < names_and_values.Length; i += 2)
                parameters.Add((string)names_and_values[i], names_and_values[i + 1]);
            return parameters;
        }

        private static DateTime As_date(object value)
        {
            // Any non-null value must be a DateTime; another type throws InvalidCastException.
            return value == null ? DateTime.MinValue : (DateTime)value;
        }

        /// <summary>
        /// Empty values are written as NULL.
        /// </summary>
        private static object Value(string value)
        {
            // Both null and "" bind as NULL, so an empty string is never stored as such.
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }

        private static string Quote(string name)
        {
            // Outer brackets are trimmed and any "]" left inside is doubled, so "Col]x" becomes
            // "[Col]]x]" and "[Name]" stays "[Name]".
            return "[" + name.Trim('[', ']').Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Column definitions from rows of name, type_name, max_length, precision, scale,
        /// is_nullable, is_identity, seed, increment, is_key.
        /// </summary>
        private static string Column_definitions(DataTable columns)
        {
            var definitions = new List<string>();
            var keys = new List<string>();
            foreach (DataRow column in columns.Rows)
            {
                // The type name from TYPE_NAME; types not listed below get no size suffix.
                string type = column["type_name"].ToString();
                int max_length = Convert.ToInt32(column["max_length"]);
                switch (type)
                {
                    case "varchar":
                    case "char":
                    case "varbinary":
                    case "binary":
                        // max_length -1 marks (max); otherwise it is the length in bytes, so
                        // varchar with 50 gives varchar(50).
                        type += max_length == -1 ? "(max)" : "(" + max_length + ")";
                        break;
                    case "nvarchar":
                    case "nchar":
                        // nvarchar and nchar use two bytes per character, so a max_length of 100
                        // gives nvarchar(50).
                        type += max_length == -1 ? "(max)" : "(" + max_length / 2 + ")";
                        break;
                    case "decimal":
                    case "numeric":
                        type += "(" + column["precision"] + ", " + column["scale"] + ")";
                        break;
                    case "time":
                    case "datetime2":
                    case "datetimeoffset":
                        // The scale here is the fractional-seconds precision, so datetime2 with
                        // scale 7 gives datetime2(7).
                        type += "(" + column["scale"] + ")";
                        break;
                }

                string definition = Quote(column["name"].ToString()) + " " + type;
                // The seed and increment are copied from the source, for example IDENTITY(1, 1).
                if ((bool)column["is_identity"])
                    definition += " IDENTITY(" + column["seed"] + ", " + column["increment"] + ")";
                definition += (bool)column["is_nullable"] ? " NULL" : " NOT NULL";
                definitions.Add(definition);

                if ((bool)column["is_key"])
                    keys.Add(Quote(column["name"].ToString()));
            }
            // All key columns form one PRIMARY KEY clause in the order they were read, for example
            // PRIMARY KEY ([Id], [Line]).
            if (keys.Count > 0)
                definitions.Add("PRIMARY KEY (" + string.Join(", ", keys) + ")");
            return string.Join(", ", definitions);
        }
    }
}
