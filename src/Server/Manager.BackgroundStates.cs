/*
 * Runs Manager's background work as a fixed series of states. Run_background_thread_states walks
 * Background_thread_state_work and repeats each state's work while
 * Backgrownd_thread_state_is_vaild reports it due and its retry counter lasts. The works share
 * Manager's static state: queues of files, translation keys and database tables, connection flags,
 * and the catalog of the shared Database_api, which several works switch before querying. Database
 * works handle one queued item per call and then remove it, so the repeat loop drains a queue over
 * several calls. Other works install a serial port driver and a Bluetooth dongle driver through
 * WMI and a command shell, and offer a newer client release for download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Data;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// The watcher Install_BLE_Driver leaves waiting for the dongle.
        /// </summary>
        static ManagementEventWatcher Ble_driver_insert_watcher;

        /// <summary>
        /// While the CSR8510 A10 driver is missing, waits for the dongle (a "Generic Bluetooth Radio")
        /// and runs its driver installer. Each retry of the background state calls again: one watcher waits.
        /// </summary>
        static void Install_BLE_Driver()
        {
            // Nothing here clears the field, so once a watcher exists every later call returns at
            // once, even after that watcher has stopped; this keeps retries of the state from
            // stacking watchers.
            if (Ble_driver_insert_watcher != null)
                return;

            // WMI query for installed system drivers with the dongle's description; an empty
            // result means its driver is absent.
            SelectQuery query = new SelectQuery("Win32_SystemDriver");
            query.Condition = "Description = 'CSR8510 A10'";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection collection = searcher.Get();

            //if CSR8510 A10 not installed
            if (collection.Count == 0)
            {
                //check is CSR8510 A10 installed every 2 seconds
                WqlEventQuery wqlInsertEventQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent " +
                                        " WITHIN 2 " +
                                        "WHERE TargetInstance ISA 'Win32_PnPEntity'");

                // Every newly created Plug and Play device raises EventArrived, not only the
                // dongle, so the handler must sort the events itself.
                ManagementEventWatcher insertWatcher = new ManagementEventWatcher(wqlInsertEventQuery);
                // Stored before the handler is attached and the watcher started, so the guard at
                // the top holds from this point on.
                Ble_driver_insert_watcher = insertWatcher;
                insertWatcher.EventArrived += (object s, EventArrivedEventArgs e) =>
                    {
                        try
                        {
                            // The handler runs on a thread other than the caller's, and any
                            // failure goes to Catch_exception instead of escaping into the
                            // watcher.
                            ManagementBaseObject targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                            // Any string property of the new device that equals the radio name
                            // triggers the installer, whichever property holds it.
                            foreach (PropertyData property in targetInstance.Properties)
                            {
                                // search Generic Bluetooth Radio
                                if (property.Type == CimType.String && property.Value != null && property.Value.ToString() == "Generic Bluetooth Radio")
                                {
                                    // start driver instalation
                                    Process p = new Process();
                                    p.StartInfo.FileName = "cmd.exe";
                                    // The commands go in through the redirected standard input of
                                    // a hidden shell.
                                    p.StartInfo.RedirectStandardInput = true;
                                    p.StartInfo.RedirectStandardOutput = true;
                                    p.StartInfo.CreateNoWindow = true;
                                    p.StartInfo.UseShellExecute = false;
                                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    // The installer command is written after Start, with the path
                                    // in quotes so a folder name containing spaces stays one
                                    // argument; closing input then ends the shell's command
                                    // stream.
                                    p.Start();

                                    //instalation driver
                                    p.StandardInput.WriteLine("\"" + GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + "USBdriver.exe\"");
                                    p.StandardInput.Flush();
                                    p.StandardInput.Close();
                                    // Close releases this Process object without waiting for the
                                    // shell or the installer to finish.
                                    p.Close();
                                    // Stops scanning this device's properties once the installer
                                    // has been started.
                                    break;
                                }

                                if (property.Type == CimType.String && property.Value != null && property.Value.ToString() == "CSR8510 A10")
                                {
                                    // A new device carrying the driver's description ends the
                                    // polling; the field still holds the stopped watcher.
                                    insertWatcher.Stop();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Catch_exception(ex, "Install_BLE_Driver", 3002);
                        }
                    };

                insertWatcher.Start();
            }
        }

        static void Check_for_new_version(GlobalVariables.ClientType client_type)
        {
            //Disable for all types of users
            if (Get_debug_mode())
                return;

            // Stays null unless a release row matches, and only one client type looks for releases
            // at all.
            string url = null;
            if (client_type == GlobalVariables.ClientType.Robotools)
            {
                // Switches the shared Database_api to this catalog before reading; every other
                // user of Database_api sees the change.
                Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
                DataTable releases = Database_api.Get_table("SWReleases", null);

                Version last_version = null;
                bool is_mandatory = false;

                // take the release that belongs to the current user type
                foreach (DataRow release in releases.Rows)
                {
                    Version version;
                    // A version that fails to parse is left null, and if the last matching row
                    // leaves null, the download is skipped.
                    Version.TryParse(release["Version"].ToString(), out version);

                    // Rows are not compared by version: the last row whose UserType matches the
                    // current user type wins, so the table's row order decides.
                    if (release["UserType"].ToString() == User_type.ToString())
                    {
                        last_version = version;
                        url = release["DownloadLink"].ToString();
                        // bool.Parse accepts only true or false text and throws otherwise, which
                        // ends the whole check.
                        is_mandatory = bool.Parse(release["IsMandatory"].ToString());
                    }
                }

                string setup_file = null;
                // Version comparison is by value, so any difference from the installed version,
                // older or newer, starts the download.
                if (last_version != null && last_version != RegistryHelper.GetAppVersion())
                {
                    DirectoryHelper.CreateDirectoryIfNotExists(System.IO.Path.GetTempPath() + "VELTEVEX");
                    setup_file = System.IO.Path.GetTempPath() + "VELTEVEX\\RobotoolsSetup.exe";

                    // An earlier file at the same path is removed first, so the existence test in
                    // the callback refers to this download.
                    if (System.IO.File.Exists(setup_file))
                        System.IO.File.Delete(setup_file);

                    // The download runs asynchronously and this method returns before it ends. The
                    // callback publishes the offer with the version text, the file path and the
                    // mandatory flag.
                    HttpAPI.File_download(url, setup_file, Properties.Logins.Default.Update_user_name, Properties.Logins.Default.Update_password, (object o, AsyncCompletedEventArgs e) =>
                    {
                        // Success is judged by the file being present, not by the callback's error
                        // argument.
                        if (System.IO.File.Exists(setup_file))
                            EventAggregator.GetEvent<Events.NewVersionAvailableEvent>().Publish(new Events.NewVersionAvailableEvent(last_version.ToString(), setup_file, is_mandatory));
                    });
                }
            }
        }

        static void CreateLocalDBFiles()
        {
            // Each listed name is a database without extension and maps to a .mdf file of that
            // name in the local SQL folder.
            if (Local_Database_files_to_create.Count > 0)
            {
                bool need_to_create_local_db = false;

                // check if local db files exists
                foreach (string file_name in Local_Database_files_to_create)
                {
                    string file_path = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, file_name + ".mdf");
                    // One missing file is enough; this first pass only decides whether the LocalDB
                    // instance must be created at all.
                    if (!System.IO.File.Exists(file_path))
                    {
                        need_to_create_local_db = true;
                        break;
                    }
                }

                if (!need_to_create_local_db)
                    return;

                DatabaseAPI local_db = new Server.API.SqlAPI(true);
                local_db.Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB";
                // The instance is created once, before any database; after that only the databases
                // whose file is still missing are created.
                local_db.CreateDBInstance();

                // if local db files not exists create them
                foreach (string file_name in Local_Database_files_to_create)
                {
                    string file_path = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, file_name + ".mdf");
                    // Files that already exist are left untouched.
                    if (!System.IO.File.Exists(file_path))
                    {
                        local_db.Database_path = file_path;
                        local_db.Create_new_database(file_name, GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH);
                    }
                }
            }
        }

        static void Upload_Local_Tables_To_Remote_DB()
        {
            // Each of the three tables is looked up by name in the upload list, and a missing one
            // becomes an empty table, so the loops below simply find no rows.
            DataTable client_test_result = Local_sql_server_tables_to_upload.FirstOrDefault(x => x.Table_name == "ClientTestResult")?.Table ?? new DataTable();
            DataTable client_test_result_details = Local_sql_server_tables_to_upload.FirstOrDefault(x => x.Table_name == "ClientTestResultDetails")?.Table ?? new DataTable();
            DataTable bit_test_result = Local_sql_server_tables_to_upload.FirstOrDefault(x => x.Table_name == "BITTestResult")?.Table ?? new DataTable();

            try
            {
                // Each call uploads only the first queued test result and then removes it; the
                // state loop calls again while the upload list is not empty.
                if (client_test_result != null && client_test_result.Rows.Count > 0)
                {
                    GlobalVariables.SQLTestingTableType sql_tables = new GlobalVariables.SQLTestingTableType();

                    //test client test result
                    int local_client_test_result_id = Int32.Parse(client_test_result.Rows[0]["ClientTestResultID"].ToString());
                    // The table-valued parameter rows are filled by the parameter's own column
                    // names, so each of those columns must exist under the same name in the local
                    // table.
                    sql_tables.TVP_client_test_result.Rows.Add(sql_tables.TVP_client_test_result.NewRow());

                    foreach (DataColumn col in sql_tables.TVP_client_test_result.Columns)
                    {
                        // DateTime values are sent as text, with a colon rather than a dot before
                        // the milliseconds; other values are copied as they are.
                        if (client_test_result.Columns[col.ColumnName].DataType == typeof(DateTime))
                            sql_tables.TVP_client_test_result.Rows[0][col.ColumnName] = ((DateTime)client_test_result.Rows[0][col.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss:fff");
                        else
                            sql_tables.TVP_client_test_result.Rows[0][col.ColumnName] = client_test_result.Rows[0][col.ColumnName];
                    }

                    //test client test result details
                    foreach (DataRow detail in client_test_result_details.Rows)
                    {
                        // Details are matched to the result by comparing the IDs as text, and
                        // every matching detail is copied.
                        if (detail["ClientTestResultID"].ToString() == local_client_test_result_id.ToString())
                        {
                            // The row just added is the last one, which is why Rows.Count - 1
                            // addresses it below.
                            sql_tables.TVP_client_test_result_details.Rows.Add(sql_tables.TVP_client_test_result_details.NewRow());

                            foreach (DataColumn col in sql_tables.TVP_client_test_result_details.Columns)
                            {
                                if (client_test_result_details.Columns[col.ColumnName].DataType == typeof(DateTime))
                                    sql_tables.TVP_client_test_result_details.Rows[sql_tables.TVP_client_test_result_details.Rows.Count - 1][col.ColumnName] = ((DateTime)detail[col.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss:fff");
                                else
                                    sql_tables.TVP_client_test_result_details.Rows[sql_tables.TVP_client_test_result_details.Rows.Count - 1][col.ColumnName] = detail[col.ColumnName];
                            }

                            //test bit result
                            foreach (DataRow test in bit_test_result.Rows)
                            {
                                // Only the first BIT result whose detail ID matches is copied; the
                                // break skips any later ones for the same detail.
                                if (test["ClientTestResultDetailsID"].ToString() == detail["ClientTestResultDetailsID"].ToString())
                                {
                                    sql_tables.TVP_bit_test_result.Rows.Add(sql_tables.TVP_bit_test_result.NewRow());

                                    foreach (DataColumn col in sql_tables.TVP_bit_test_result.Columns)
                                    {
                                        if (bit_test_result.Columns[col.ColumnName].DataType == typeof(DateTime))
                                            sql_tables.TVP_bit_test_result.Rows[sql_tables.TVP_bit_test_result.Rows.Count - 1][col.ColumnName] = ((DateTime)test[col.ColumnName]).ToString("yyyy-MM-dd HH:mm:ss:fff");
                                        else
                                            sql_tables.TVP_bit_test_result.Rows[sql_tables.TVP_bit_test_result.Rows.Count - 1][col.ColumnName] = test[col.ColumnName];
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    //test table deta
                    int client_id = Int32.Parse(sql_tables.TVP_client_test_result.Rows[0]["ClientID"].ToString());

                    //run client_test_result's stored procedure in remote db server
                    Run_insert_client_test_result_stored_procedure(client_id, sql_tables.TVP_client_test_result, sql_tables.TVP_client_test_result_details, sql_tables.TVP_bit_test_result);

                    //remove row from client_test_result data table
                    client_test_result.Rows.RemoveAt(0);
                }
                else
                {
                    //delete all data from local db
                    string local_db_name = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, "SW_TESTING.mdf");
                    // With no result left, every listed table is emptied in the local SW_TESTING
                    // database and the list is cleared, which makes the state stop being due.
                    DatabaseAPI local_sql_db = new Server.API.SqlAPI(true);
                    local_sql_db.Database_path = local_db_name;
                    local_sql_db.Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB";
                    foreach (GlobalVariables.LocalDatabaseBackupType table in Local_sql_server_tables_to_upload)
                        local_sql_db.Delete_all_records(table.Table_name);

                    // With a limit of 50, a pass runs at most 51 calls, one of which is this
                    // cleanup, so more than 50 queued results leave work for a later pass.
                    Local_sql_server_tables_to_upload.Clear();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the stored procedure before the row is removed,
                // goes to Run_background_thread_states, which ends this state for the pass; the
                // result stays queued.
                throw ex;
            }
        }

        static void Backup_To_SQL_Express()
        {
            // One item per call, in a fixed priority: all queued tables first, then user-defined
            // types, then stored procedures, so types exist before procedures that take them as
            // parameters.
            if (Remote_sql_server_tables_to_backup.Count > 0)
            {
                Backup_To_SQLExpress_tables();
            }
            else if (Remote_sql_server_user_defined_tables_to_backup.Count > 0)
            {
                Backup_To_SQLExpress_User_defined_tables();
            }
            else if (Remote_sql_server_stored_procedures_to_backup.Count > 0)
            {
                Backup_To_SQLExpress_stored_procedures();
            }
        }

        static void Remove_SQLExpress_tables()
        {
            //test last update
            string local_database_file = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_tables_to_backup.First().Database_initial_catalog + ".mdf");
            // The local database file is named after the item's remote catalog; First() requires
            // the queue not to be empty.
            DatabaseAPI local_sql_db = new Server.API.SqlAPI(true);
            local_sql_db.Database_path = local_database_file;
            local_sql_db.Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB";

            string table_name = Remote_sql_server_tables_to_backup.First().Table_name;

            DateTime local_db_last_update = local_sql_db.Get_last_updated_date_time(table_name, DataBaseItemType.TABLE);
            //check for new data on server
            if (local_db_last_update < Remote_sql_server_tables_to_backup.First().Last_modify)
            {
                // A local copy older than the remote modification time is dropped and an
                // up-to-date one is kept; either way the item leaves the queue.
                local_sql_db.Delete_table(table_name, DataBaseItemType.NONE);
            }

            Remote_sql_server_tables_to_backup.Remove(Remote_sql_server_tables_to_backup.First());
        }

        static void Backup_To_SQLExpress_tables()
        {
            //test last update
            string local_database_file = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_tables_to_backup.First().Database_initial_catalog + ".mdf");
            DatabaseAPI local_sql_db = new Server.API.SqlAPI(true);
            local_sql_db.Database_path = local_database_file;
            local_sql_db.Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB";

            string table_name = Remote_sql_server_tables_to_backup.First().Table_name;

            // Data changes are compared with Last_modify and structure changes with
            // Last_modify_structure.
            DateTime local_db_last_update = local_sql_db.Get_last_updated_date_time(table_name, DataBaseItemType.TABLE);
            DateTime local_db_last_update_structure = local_sql_db.Get_last_updated_structure_date_time(table_name);

            Add_line_to_log_file("Local Db Test", "Table name - " + table_name + ", local db last update - " + local_db_last_update.ToString() + ", remote db last update - " + Remote_sql_server_tables_to_backup.First().Last_modify.ToString());
            //check for new data on server
            if ((local_db_last_update < Remote_sql_server_tables_to_backup.First().Last_modify) && Remote_sql_server_tables_to_backup.First().Update)
            {
                // Data items (Update true) whose local data is older are dropped, recreated from
                // the remote structure and refilled from the Table already held in the queue item;
                // no rows are queried here.
                local_sql_db.Delete_table(table_name, DataBaseItemType.NONE);
                // Create_table reads the structure through the shared Database_api, so its catalog
                // is switched to the item's catalog first.
                Database_api.Database_initial_catalog = Remote_sql_server_tables_to_backup.First().Database_initial_catalog;
                local_sql_db.Create_table(Database_api, table_name, DataBaseItemType.TABLE, !Remote_sql_server_tables_to_backup.First().Update);
                local_sql_db.Backup_sql_table_to_local_db(Remote_sql_server_tables_to_backup.First().Table, table_name, true);

                // The progress report's count still includes this item, which is removed only at
                // the end: with three items queued, the first report says 3.
                Publish(new Events.ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, null,
                                                                                 null,
                                                                                 Work_offline,
                                                                                 true,
                                                                                 Remote_sql_server_tables_to_backup.Count,
                                                                                 null,
                                                                                 true), false);
            }
            else if (local_db_last_update_structure < Remote_sql_server_tables_to_backup.First().Last_modify_structure && !Remote_sql_server_tables_to_backup.First().Update)
            {
                //remove older local table and just create a new one (new structure)
                local_sql_db.Delete_table(table_name, DataBaseItemType.NONE);
                // Structure-only items (Update false) are recreated empty when the remote
                // structure is newer; no data is copied for them.
                Database_api.Database_initial_catalog = Remote_sql_server_tables_to_backup.First().Database_initial_catalog;
                local_sql_db.Create_table(Database_api, table_name, DataBaseItemType.TABLE, !Remote_sql_server_tables_to_backup.First().Update);
            }

            // Removed whatever the outcome, so an item whose local copy is current just leaves the
            // queue.
            Remote_sql_server_tables_to_backup.Remove(Remote_sql_server_tables_to_backup.First());
        }

        static void Backup_To_SQLExpress_User_defined_tables()
        {
            //test last update
            string local_database_file = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_user_defined_tables_to_backup.First().Database_initial_catalog + ".mdf");
            DatabaseAPI local_sql_db = new Server.API.SqlAPI(true);
            local_sql_db.Database_path = local_database_file;
            local_sql_db.Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB";

            // The @ in the queued name is removed before the type is looked up and created.
            string table_name = Remote_sql_server_user_defined_tables_to_backup.First().Table_name.Replace("@", "");

            // This date only goes to the log: the type is created on every call without any date
            // comparison.
            DateTime local_db_last_update = local_sql_db.Get_last_updated_date_time(table_name, DataBaseItemType.USER_DEFINED_TYPE);
            Add_line_to_log_file("Local Db Test", "Table name - " + table_name + ", local db last update - " + local_db_last_update.ToString() + ", remote db last update - " + Remote_sql_server_user_defined_tables_to_backup.First().Last_modify.ToString());
            Database_api.Database_initial_catalog = Remote_sql_server_user_defined_tables_to_backup.First().Database_initial_catalog;
            local_sql_db.Create_table(Database_api, table_name, DataBaseItemType.USER_DEFINED_TYPE, false);

            Remote_sql_server_user_defined_tables_to_backup.Remove(Remote_sql_server_user_defined_tables_to_backup.First());
        }

        static void Remove_SQLExpress_changed_tables()
        {
            // Shared by both checks, so a change found among the stored procedures also causes
            // every queued user-defined type to be dropped.
            bool changed = false;

            if (Remote_sql_server_stored_procedures_to_backup.Count > 0)
            {
                //test last update
                string local_database_file = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_stored_procedures_to_backup.First().Database_initial_catalog + ".mdf");
                DatabaseAPI local_sql_db = new Server.API.SqlAPI(true);
                local_sql_db.Database_path = local_database_file;
                local_sql_db.Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB";

                foreach (GlobalVariables.LocalDatabaseBackupType table in Remote_sql_server_stored_procedures_to_backup)
                {
                    string table_name = table.Table_name;

                    // A single procedure that is older locally than on the server is enough to
                    // drop all queued procedures, not just that one.
                    DateTime local_db_last_update = local_sql_db.Get_last_updated_date_time(table_name, DataBaseItemType.STORED_PROCEDURE);
                    //check for new data on server
                    if (local_db_last_update < table.Last_modify)
                    {
                        changed = true;
                        break;
                    }
                }

                if (changed)
                {
                    //delete changed stored procedures
                    foreach (GlobalVariables.LocalDatabaseBackupType table in Remote_sql_server_stored_procedures_to_backup)
                    {
                        // Procedures are dropped before types, because SQL Server refuses to drop
                        // a user-defined table type that a procedure still uses.
                        local_sql_db.Delete_table(table.Table_name, DataBaseItemType.STORED_PROCEDURE);
                    }
                }
            }

            if (Remote_sql_server_user_defined_tables_to_backup.Count > 0)
            {
                //test last update
                string local_database_file = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_user_defined_tables_to_backup.First().Database_initial_catalog + ".mdf");
                DatabaseAPI local_sql_db = new Server.API.SqlAPI(true);
                local_sql_db.Database_path = local_database_file;
                local_sql_db.Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB";

                foreach (GlobalVariables.LocalDatabaseBackupType table in Remote_sql_server_user_defined_tables_to_backup)
                {
                    string table_name = table.Table_name;

                    DateTime local_db_last_update = local_sql_db.Get_last_updated_date_time(table_name, DataBaseItemType.USER_DEFINED_TYPE);
                    //check for new data on server
                    if (local_db_last_update < table.Last_modify)
                    {
                        changed = true;
                        break;
                    }
                }

                if (changed)
                {
                    //delete changed tables
                    foreach (GlobalVariables.LocalDatabaseBackupType table in Remote_sql_server_user_defined_tables_to_backup)
                    {
                        // Types are dropped by the name without its @, the same name they are
                        // created under.
                        local_sql_db.Delete_table(table.Table_name.Replace("@", ""), DataBaseItemType.USER_DEFINED_TYPE);
                    }
                }
            }

            //if none was changed then no need to backup
            if (!changed)
            {
                // With nothing changed, both queues are emptied, so Backup_To_SQL_Express skips
                // procedures and types entirely; after a change they stay queued and are recreated
                // one per call.
                Remote_sql_server_stored_procedures_to_backup.Clear();
                Remote_sql_server_user_defined_tables_to_backup.Clear();
            }
        }

        static void Backup_To_SQLExpress_stored_procedures()
        {
            //test last update
            string local_database_file = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, Remote_sql_server_stored_procedures_to_backup.First().Database_initial_catalog + ".mdf");
            DatabaseAPI local_sql_db = new Server.API.SqlAPI(true);
            local_sql_db.Database_path = local_database_file;
            local_sql_db.Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB";

            string stored_procedure_name = Remote_sql_server_stored_procedures_to_backup.First().Table_name;

            // As with types, the date is logged but not compared, and the procedure is created on
            // each call.
            DateTime local_db_last_update = local_sql_db.Get_last_updated_date_time(stored_procedure_name, DataBaseItemType.STORED_PROCEDURE);
            Add_line_to_log_file("Local Db Test", "Table name - " + stored_procedure_name + ", local db last update - " + local_db_last_update.ToString() + ", remote db last update - " + Remote_sql_server_stored_procedures_to_backup.First().Last_modify.ToString());
            Database_api.Database_initial_catalog = Remote_sql_server_stored_procedures_to_backup.First().Database_initial_catalog;
            local_sql_db.Create_table(Database_api, stored_procedure_name, DataBaseItemType.STORED_PROCEDURE, false);

            Remote_sql_server_stored_procedures_to_backup.Remove(Remote_sql_server_stored_procedures_to_backup.First());
        }

        /// <summary>
        /// The work of each background state, in the order the states are visited.
        /// </summary>
        static readonly Dictionary<GlobalVariables.BackgroundThreadState, Action> Background_thread_state_work = new Dictionary<GlobalVariables.BackgroundThreadState, Action>
        {
            { GlobalVariables.BackgroundThreadState.Search_robot_configuration, () => Robot_info.Robot_configuration_recived = Find_robot_configuration() },
            { GlobalVariables.BackgroundThreadState.Download_files_from_ftp_server, Download_next_remote_file },
            { GlobalVariables.BackgroundThreadState.Get_settings, () => Get_robot_settings() },
            // Each attempt counts against RENEW_COMMUNICATION_RETRY_MAX.
            { GlobalVariables.BackgroundThreadState.Renew_network_connection, () => { Renew_communication_retry++; Check_network_connection(); } },
            { GlobalVariables.BackgroundThreadState.Insert_new_traslations, Insert_next_translation_key },
            { GlobalVariables.BackgroundThreadState.Update_remote_sql_data, Upload_Local_Tables_To_Remote_DB },
            { GlobalVariables.BackgroundThreadState.Update_loacl_db, () => { CreateLocalDBFiles(); Backup_To_SQL_Express(); } },
            { GlobalVariables.BackgroundThreadState.Download_stm_files, Download_stm_files },
            { GlobalVariables.BackgroundThreadState.Install_ble_drivers, Install_com0com_driver },
            { GlobalVariables.BackgroundThreadState.Install_dongle_drivers, Install_BLE_Driver },
            { GlobalVariables.BackgroundThreadState.Save_debug_param, Save_debug_rows },
        };

        /// <summary>
        /// Sends the oldest queued translation key: a changed key updates its row, a new one is added.
        /// </summary>
        static void Insert_next_translation_key()
        {
            // The key is taken off the front before it is sent, so if sending throws it is not put
            // back; the state runs this only while the list has keys and the network is up.
            GlobalVariables.TranslationRowType key = GlobalVariables.New_translation_keys[0];
            GlobalVariables.New_translation_keys.RemoveAt(0);
            if (key.Is_update)
                Update_traslation_data_base(key);
            else
                Insert_new_traslations(key);
        }

        /// <summary>
        /// Runs each state's work for as long as its check says it is due, up to the check's retry
        /// count, then ends at Finish.
        /// </summary>
        static void Run_background_thread_states()
        {
            // States are taken in the dictionary's enumeration order. Start, Build_api_message and
            // Finish have no entry, so this loop never requests them.
            foreach (var state in Background_thread_state_work)
            {
                try
                {
                    // The check also counts retries by comparing the requested state with
                    // Background_thread_state. The field is set only after a check that passes, so
                    // the first check of a state resets the counter and later checks decrement it.
                    while (Backgrownd_thread_state_is_vaild(state.Key))
                    {
                        Background_thread_state = state.Key;
                        // Queue-driven works handle one item per call and rely on this loop to
                        // call them again.
                        state.Value();
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the current state for this pass, and the loop goes on with
                    // the next state.
                    Catch_exception(ex, "Background " + state.Key);
                }
            }
            // Finish is set only after every state has been visited, including states that failed.
            Background_thread_state = GlobalVariables.BackgroundThreadState.Finish;
        }

        static bool Backgrownd_thread_state_is_vaild(GlobalVariables.BackgroundThreadState requsted_state)
        {
            // A counter at zero ends the state: the check resets it to 10 and reports not due.
            // With the search's limit of 20, the first check sets 20 and runs once, the next
            // twenty checks count 19 down to 0 and each runs, and the check after that stops, so
            // the work runs at most 21 times in a row.
            if (Backgrownd_thread_state_max_retry == 0)
            {
                Backgrownd_thread_state_max_retry = 10;
                return false;
            }

            switch (requsted_state)
            {
                // Start falls through to the final false, so it is never due.
                case GlobalVariables.BackgroundThreadState.Start:
                    break;

                // Stays due until Robot_configuration_recived, which the work sets from each
                // search's result, turns true, or the robot disconnects.
                case GlobalVariables.BackgroundThreadState.Search_robot_configuration:

                    //Requestion for robot configuration and save it to xml if not exists
                    if (Robot_info.Is_connected && !Robot_info.Robot_configuration_recived)
                    {
                        // The first check of this state sets its limit, and later checks in the
                        // same run decrement it; every case below repeats this pattern with its
                        // own limit.
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 20;

                        return true;
                    }

                    break;

                case GlobalVariables.BackgroundThreadState.Get_settings:

                    // Stays due until Robot_get_setting_enable turns false, the robot disconnects
                    // or the limit of 10 runs out after 11 runs.
                    if (Robot_get_setting_enable && Robot_info.Is_connected)
                    {
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 10;

                        return true;
                    }

                    break;

                case GlobalVariables.BackgroundThreadState.Renew_network_connection:

                    // Due while offline until Renew_communication_retry, raised by each attempt,
                    // reaches RENEW_COMMUNICATION_RETRY_MAX; nothing in this check resets that
                    // count.
                    if (!Network_connection && Renew_communication_retry < RENEW_COMMUNICATION_RETRY_MAX)
                    {
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 10;

                        return true;
                    }

                    break;

                case GlobalVariables.BackgroundThreadState.Insert_new_traslations:

                    // Due only with a network connection and at least one queued key, which
                    // Insert_next_translation_key relies on.
                    if (Network_connection && GlobalVariables.New_translation_keys.Count > 0)
                    {
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 10;

                        return true;
                    }

                    break;

                case GlobalVariables.BackgroundThreadState.Download_files_from_ftp_server:
                    // Here the limit is LONG_TIME_FOR_ROBOT_RESPONSE. When the state is not due,
                    // the check itself publishes that background work is inactive, with the
                    // current connection flag, and it does so on every such check.
                    if (Remote_files_server_connection && Remote_server_files_to_download.Count() > 0)
                    {
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = LONG_TIME_FOR_ROBOT_RESPONSE;

                        return true;
                    }
                    else
                        Publish(new Events.ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, "",
                                                                                 Network_connection,
                                                                                 Work_offline,
                                                                                 false,
                                                                                 null,
                                                                                 null,
                                                                                 false), false);

                    break;
                case GlobalVariables.BackgroundThreadState.Update_remote_sql_data:
                    // Only for one client type and only with a remote SQL connection; the limit of
                    // 50 caps the calls per pass at 51.
                    if (Remote_sql_server_connection && Local_sql_server_tables_to_upload.Count() > 0 && Client_type == GlobalVariables.ClientType.Robotools)
                    {
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 50;

                        return true;
                    }

                    break;
                case GlobalVariables.BackgroundThreadState.Update_loacl_db:
                    // Due while any of the three backup queues has items; since each call takes
                    // one item, at most 51 items are handled per pass.
                    if (Remote_sql_server_connection && (Remote_sql_server_tables_to_backup.Count() > 0 || Remote_sql_server_user_defined_tables_to_backup.Count() > 0 || Remote_sql_server_stored_procedures_to_backup.Count() > 0) && Client_type == GlobalVariables.ClientType.Robotools)
                    {
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 50;

                        return true;
                    }


                    break;

                case GlobalVariables.BackgroundThreadState.Download_stm_files:

                    // Due until Stm_files_exist turns true, for at most 11 runs per pass.
                    if (!Stm_files_exist)
                    {
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 10;

                        return true;
                    }

                    break;

                case GlobalVariables.BackgroundThreadState.Install_ble_drivers:
                    try
                    {
                        // Only developer users install drivers; for other users this check returns
                        // false.
                        if (User_type != GlobalVariables.UserType.Dev)
                            return false;

                        // With neither install flag set, opening and closing the fixed COM port
                        // serves as a probe: if it opens, the port exists and the state is not
                        // due.
                        if (!Properties.Settings.Default.Com0com_driver_install && !Ble_dongle_driver_install)
                        {
                            // Create a new SerialPort object with default settings.
                            SerialPort port = new SerialPort(BLE.BLE_FIXED_COMPORT);

                            if (!port.IsOpen)
                            {
                                port.Open();
                                port.Close();
                            }

                        }
                        else
                        {
                            // With a flag set, the check waits two seconds, clears the install
                            // flag through its setter and reports not due.
                            Thread.Sleep(2000);

                            Set_Com0com_driver_install_flag(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Absent port: judged by the port list, not by the exception's text.
                        if (!SerialPort.GetPortNames().Contains(BLE.BLE_FIXED_COMPORT))
                        {
                            // Only an absent port makes the state due and runs the serial driver
                            // install; an open that fails for another reason, such as a busy port,
                            // counts as not due.
                            if (Background_thread_state == requsted_state)
                                Backgrownd_thread_state_max_retry--;
                            else
                                Backgrownd_thread_state_max_retry = 10;

                            return true;
                        }

                    }

                    break;

                case GlobalVariables.BackgroundThreadState.Install_dongle_drivers:

                    if (User_type != GlobalVariables.UserType.Dev)
                        return false;

                    // Lists every signed Plug and Play driver on each check, even when the
                    // settings flag is already set.
                    ManagementObjectSearcher signed_driver_searcher = new ManagementObjectSearcher("Select * from Win32_PnPSignedDriver");
                    ManagementObjectCollection signed_drivers = signed_driver_searcher.Get();

                    //check does ble dongle driver installed
                    if (!Properties.Settings.Default.Ble_dongle_driver_install)
                    {
                        foreach (ManagementObject signed_driver in signed_drivers)
                        {
                            // Finding the dongle's device name records the install through
                            // Set_ble_dongle_driver_flag(true) and ends the state; otherwise the
                            // state is due and Install_BLE_Driver runs.
                            if (signed_driver["DeviceName"] != null && signed_driver["DeviceName"].ToString() == "CSR8510 A10")
                            {
                                Set_ble_dongle_driver_flag(true);
                                return false;
                            }
                        }

                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 10;

                        return true;
                    }

                    break;

                case GlobalVariables.BackgroundThreadState.Save_debug_param:
                    // Debug_selection_data_to_save may be null, so the null test comes before
                    // Count().
                    if (Enable_excel_file && Debug_selection_data_to_save != null && Debug_selection_data_to_save.Count() > 0)
                    {
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 10;

                        return true;
                    }

                    break;

                // Project_id is compared with GetHashCode of an enum member, which for an
                // int-based enum equals its underlying value; the state is due until Api_messages
                // has entries.
                case GlobalVariables.BackgroundThreadState.Build_api_message:
                    //Load proper messages
                    if (Client_type == GlobalVariables.ClientType.Brisalia && Project_id == GlobalVariables.BrisaliaProjectType.Alpha.GetHashCode() && Api_messages.Count == 0)
                    {
                        if (Background_thread_state == requsted_state)
                            Backgrownd_thread_state_max_retry--;
                        else
                            Backgrownd_thread_state_max_retry = 10;

                        return true;
                    }

                    break;

                case GlobalVariables.BackgroundThreadState.Finish:
                    // Finish is always due and sets the limit to 20; the loop above does not
                    // request it.
                    Backgrownd_thread_state_max_retry = 20;
                    return true;
            }

            // States not handled above, and handled states whose condition fails, are not due, and
            // the counter is left unchanged.
            return false;
        }

        public static void Set_user_type(GlobalVariables.UserType user_type)
        {
            // Read by the release check and by the driver states, which run only for developer
            // users.
            User_type = user_type;
        }
    }
}
