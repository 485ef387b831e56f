using System;
using System.Collections.Generic;
using System.Data;

namespace Server.API
{
    /// <summary>
    /// SQL Server database (remote server or local SQL Server Express / LocalDB) through System.Data.SqlClient.
    /// </summary>
    public class SqlAPI : DatabaseAPI
    {
        /// <param name="is_sql_express">True for a LocalDB database (server name in Database_initial_catalog, file in Database_path)</param>
        public SqlAPI(bool is_sql_express = false)
        {
            Is_sql_express = is_sql_express;
        }

        public override bool Connect(string timeout, bool multiple_active_result_sets)
        {
            throw new NotImplementedException();
        }

        public override void Disconnect()
        {
            throw new NotImplementedException();
        }

        public override DataTable Get_table(string table_name, List<string> sort_columns = null)
        {
            throw new NotImplementedException();
        }

        public override bool IsTableExists(string table_name)
        {
            throw new NotImplementedException();
        }

        public override DateTime Get_last_updated_date_time(string name, DataBaseItemType item_type)
        {
            throw new NotImplementedException();
        }

        public override DateTime Get_last_updated_structure_date_time(string table_name)
        {
            throw new NotImplementedException();
        }

        public override int Get_current_identity(string table_name)
        {
            throw new NotImplementedException();
        }

        public override DataTable Send_query(string query, int timeout_seconds = 30)
        {
            throw new NotImplementedException();
        }

        public override bool Add_row(string table_name, string[] columns, string[] values, bool identity_insert, bool skip_if_exists, List<int> key_columns_index)
        {
            throw new NotImplementedException();
        }

        public override bool Update_row(string table_name, string[] columns, string[] values, List<string> condition_columns, List<string> condition_values)
        {
            throw new NotImplementedException();
        }

        public override void CreateDBInstance()
        {
            throw new NotImplementedException();
        }

        public override void Create_new_database(string database_name, string folder_path)
        {
            throw new NotImplementedException();
        }

        public override void Delete_all_records(string table_name)
        {
            throw new NotImplementedException();
        }

        public override void Delete_table(string name, DataBaseItemType item_type)
        {
            throw new NotImplementedException();
        }

        public override void Create_table(DatabaseAPI source, string name, DataBaseItemType item_type, bool structure_only)
        {
            throw new NotImplementedException();
        }

        public override void Backup_sql_table_to_local_db(DataTable table, string table_name, bool keep_identity)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs a stored procedure; parameters are values or DataTables (table-valued), the result
        /// holds the named output parameters.
        /// </summary>
        public Dictionary<string, object> Run_stored_procedure(string procedure_name, Dictionary<string, object> parameters, List<string> output_parameters)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs a stored procedure that returns several result sets; the result holds one
        /// DataTable per name in result_names, in order.
        /// </summary>
        public Dictionary<string, object> Run_mars_stored_procedure(string procedure_name, Dictionary<string, object> parameters, List<string> result_names)
        {
            throw new NotImplementedException();
        }
    }
}
