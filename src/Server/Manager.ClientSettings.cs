/*
 * Prepares and persists the server's user settings and the data it fetches from remote servers. At
 * start-up, missing settings get defaults, the results are copied into the Manager's globals, and
 * every setting is dumped to a log file. Stored settings are converted to and from a
 * ServerSettingsInfo object, with Server_settings kept as the cached copy. Set_client_type fills
 * the server lists, database table lists, local folder path and folder list.
 * Check_for_new_files_to_download reads that folder path and folder list to build
 * Remote_server_files_to_download, which Download_next_remote_file empties one entry per call.
 * Remote_access moves device 0 between the serial link and an HTTP client link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using static Server.GlobalVariables;
using Server.Events;
using Server.API;
using Server.Properties;


namespace Server
{
    public static partial class Manager
    {
        #region Server local functions

        /// <summary>
        /// Each setting that reads as null gets a default and is saved before the next one is
        /// checked, so a failure partway keeps the defaults already written. Any exception skips
        /// the copy into globals, runs delete_user_config and reports the error. The logging block
        /// below runs either way.
        /// </summary>
        static void Check_for_user_setting_exist()
        {
            // Stays empty unless the stored port list already holds at least one entry.
            string last_used_port = string.Empty;

            try
            {
                // This default is saved without the Upgrade call that the later blocks make.
                if (Settings.Default.update_version_baud_rate == null)
                {
                    Settings.Default.update_version_baud_rate = "19200";
                    Settings.Default.Save();
                }

                // check if new com port list is empty
                if (Settings.Default.Last_used_com_ports == null)
                {
                    // A fresh collection has Count 0, so the empty-list block below fills in a
                    // port during this same call.
                    Settings.Default.Last_used_com_ports = new System.Collections.Specialized.StringCollection();
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }
                // Only the first remembered port seeds Search_robot_com_ports; for example, a
                // stored list of "COM3" and "COM5" adds just "COM3". This runs before the
                // empty-list block, so a port added there is not searched until the next start-up.
                if (Settings.Default.Last_used_com_ports.Count > 0)
                {
                    last_used_port = Settings.Default.Last_used_com_ports[0];
                    Search_robot_com_ports.Add(last_used_port);
                }
                // check if old com port is empty
                if (Settings.Default.Last_used_com_ports.Count == 0)
                {
                    // Takes index 0 of the array the system returns, with "COM1" as the fallback
                    // when no serial port exists, so after this block the list is never empty.
                    if (System.IO.Ports.SerialPort.GetPortNames().Length > 0)
                        Settings.Default.Last_used_com_ports.Add(System.IO.Ports.SerialPort.GetPortNames()[0]); // get the first available port
                    else
                        Settings.Default.Last_used_com_ports.Add("COM1");
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Dealer image path
                if (Settings.Default.Dealer_logo_image_path == null)
                {
                    Settings.Default.Dealer_logo_image_path = "";
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Remote access session ID
                if (Settings.Default["Remote_access_session_id"] == null)
                {
                    // The indexer returns object, so this null test also works for int and bool
                    // settings, whose typed properties can never be null.
                    Settings.Default.Remote_access_session_id = 0;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Remote access station name
                if (Settings.Default["Remote_access_staion_name"] == null)
                {
                    Settings.Default.Remote_access_staion_name = "";
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Remote access robot serial number
                if (Settings.Default["Remote_access_robot_serial_number"] == null)
                {
                    Settings.Default.Remote_access_robot_serial_number = "";
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for excel file upload selection
                if (Settings.Default["Enable_excel_file"] == null)
                {
                    Settings.Default.Enable_excel_file = true;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for debug mode auto start selection
                if (Settings.Default["debug_auto_start_enable"] == null)
                {
                    Settings.Default.debug_auto_start_enable = true;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Robot Sleep mode enabled
                if (Settings.Default["Robot_sleep_mode_enable"] == null)
                {
                    Settings.Default.Robot_sleep_mode_enable = true;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Robot Debug Window - show raw data
                if (Settings.Default["Debug_window_show_raw_data"] == null)
                {
                    Settings.Default.Debug_window_show_raw_data = true;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Robot Debug Window - show test selection
                if (Settings.Default["Debug_window_show_selection"] == null)
                {
                    Settings.Default.Debug_window_show_selection = true;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Robot Debug Window - show graph window
                if (Settings.Default["Debug_window_show_graph"] == null)
                {
                    Settings.Default.Debug_window_show_graph = true;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Robot Language
                if (Settings.Default["Selected_language"] == null)
                {
                    // The stored number is cast back to LanguagesType further down, so it has to
                    // be the enum's numeric value; for an int-based enum, GetHashCode returns
                    // exactly that.
                    Settings.Default.Selected_language = LanguagesType.English.GetHashCode();
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for Com0com driver install
                if (Settings.Default["Com0com_driver_install"] == null)
                {
                    Settings.Default.Com0com_driver_install = false;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for CSR Ble driver install
                if (Settings.Default["Ble_dongle_driver_install"] == null)
                {
                    Settings.Default.Ble_dongle_driver_install = false;
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // check for user connection type
                if (Settings.Default["User_connection_type"] == null)
                {
                    // The connection type is stored as a number in the same way as the language.
                    Settings.Default.User_connection_type = ConnectionType.Serial_port.GetHashCode();
                    Settings.Default.Save();
                    Settings.Default.Upgrade();
                }

                // These copies run only if every check above succeeded; after an exception, the
                // globals keep their earlier values.
                Selected_language = (LanguagesType)Settings.Default.Selected_language;
                // While a debugger is attached, Excel upload is forced off whatever the stored
                // value says.
                Enable_excel_file = !Get_debug_mode() && Settings.Default.Enable_excel_file;
                Debug_auto_start_enable = Settings.Default.debug_auto_start_enable;
                Robot_sleep_mode_enable = Settings.Default.Robot_sleep_mode_enable;

                Debug_show_params_window = Settings.Default.Debug_window_show_params;
                Debug_show_raw_data_window = Settings.Default.Debug_window_show_raw_data;
                Debug_show_selection_window = Settings.Default.Debug_window_show_selection;
                Debug_show_graph_window = Settings.Default.Debug_window_show_graph;
            }
            catch (Exception ex)
            {
                // Checks the per-user config file, resetting it if it fails to parse, before
                // reporting the original exception under this method's name.
                delete_user_config();
                Catch_exception(ex, MethodBase.GetCurrentMethod().Name.ToString());
            }
            

            // write to log file the user settings this time
            try
            {
                // Builds one "Name: value" line per setting. Collection settings get the name on
                // its own line, then their items run together with no separator; for example, a
                // port list holding COM3 and COM4 writes "Last_used_com_ports:", then "COM3COM4".
                string settings_text = string.Empty;
                foreach (System.Configuration.SettingsProperty currentProperty in Settings.Default.Properties)
                {
                    // A string is not an ICollection, so string settings take the plain path,
                    // while StringCollection settings take this one.
                    var collection = Settings.Default[currentProperty.Name] as ICollection;
                    if (collection != null)
                    {
                        settings_text += currentProperty.Name + ":";
                        settings_text += Environment.NewLine;
                        foreach (var item in collection)
                        {
                            settings_text += item.ToString();
                        }
                        settings_text += Environment.NewLine;
                        continue;
                    }
                    // A null value turns into an empty string through ?. so the line reads "Name:
                    // " with nothing after it.
                    settings_text += currentProperty.Name + ": " + Settings.Default[currentProperty.Name]?.ToString();
                    settings_text += Environment.NewLine;
                }

                // Falls back to the tool's own folder only when the path was never assigned;
                // Set_client_type sets it to an empty string, not null.
                if (Application_local_folder_path == null)
                    Application_local_folder_path = ROBOTOOLS_LOCAL_FOLDER;
                // Deleting first means the file holds only this run's dump, since the append then
                // creates it anew. A missing Logs folder or any other I/O error is swallowed by
                // the empty catch, and no log is written.
                File.Delete(Application_local_folder_path + @"Logs\User Settings.txt"); // delete old file
                // The timestamp has hours, minutes, seconds, four fraction digits and the day of
                // the month only.
                File.AppendAllText(Application_local_folder_path + @"Logs\User Settings.txt", DateTime.Now.ToString("HH.mm.ss.ffff - dd") + Environment.NewLine + settings_text);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads five stored settings into a new ServerSettingsInfo. The port StringCollection is
        /// copied through an array sized to its Count into a List&lt;string&gt;. On any failure the
        /// config file is checked and an empty ServerSettingsInfo is returned instead.
        /// </summary>
        static ServerSettingsInfo Get_server_settings_info()
        {
            try
            {
                ServerSettingsInfo settings = new ServerSettingsInfo();
                string[] stringCollection = new string[Settings.Default.Last_used_com_ports.Count];


                settings.update_version_baud_rate = Settings.Default.update_version_baud_rate;
                Settings.Default.Last_used_com_ports.CopyTo(stringCollection, 0);
                settings.Last_used_com_ports = stringCollection.ToList();
                settings.distance_format_feet = Settings.Default.distance_format_feet;
                settings.time_format_twelve_hours = Settings.Default.time_format_twelve_hours;
                settings.Dealer_logo_image_path = Settings.Default.Dealer_logo_image_path;

                return settings;
            }
            catch (Exception)
            {
                delete_user_config();
                return new ServerSettingsInfo();
            }
        }

        /// <summary>
        /// Returns the cached object, not a fresh read of Settings, so callers share the instance
        /// last assigned to Server_settings.
        /// </summary>
        public static ServerSettingsInfo Get_server_settings()
        {
            return Server_settings;
        }

        /// <summary>
        /// Writes the five fields back into Settings and saves. A new StringCollection is built, so
        /// later changes to the caller's list do not reach the stored setting. A null port list
        /// throws before Save is reached.
        /// </summary>
        static void Set_server_settings_info(ServerSettingsInfo new_settings)
        {
            Settings.Default.update_version_baud_rate = new_settings.update_version_baud_rate;
            System.Collections.Specialized.StringCollection stringCollection = new System.Collections.Specialized.StringCollection();
            stringCollection.AddRange(new_settings.Last_used_com_ports.ToArray());
            Settings.Default.Last_used_com_ports = stringCollection;
            Settings.Default.distance_format_feet = new_settings.distance_format_feet;
            Settings.Default.time_format_twelve_hours = new_settings.time_format_twelve_hours;
            Settings.Default.Dealer_logo_image_path = new_settings.Dealer_logo_image_path;
            Settings.Default.Save();
            Settings.Default.Upgrade();
        }

        /// <summary>
        /// The cache is replaced first and then persisted, so if the write throws, the cache
        /// already holds the new values.
        /// </summary>
        public static void Set_server_settings(ServerSettingsInfo new_settings)
        {
            Server_settings = new_settings;
            Set_server_settings_info(Server_settings);
        }

        /// <summary>
        /// Works only while Network_connection is true. It resets the download queue and fills it
        /// from two FTP listings: the server folder's own files, and every file under each name in
        /// Folders_to_download_from_remote_server. Keys are HTTP URLs and values are local paths.
        /// Afterwards it sets Robot_background_thread_pause_event, whether the listings succeeded
        /// or not.
        /// </summary>
        static void Check_for_new_files_to_download(ClientType project_type)
        {
            if (Network_connection)
            {
                FtpAPI ftpClient = new FtpAPI(Logins.Default.Server_user_name, Logins.Default.Server_password);
                // A new dictionary is made on each call, so entries still queued from an earlier
                // call are dropped. A duplicate URL makes Add throw, which lands in the catch
                // below like any FTP error.
                Remote_server_files_to_download = new Dictionary<string, string>();
                List<FtpFileInfoType> ftpInfo = new List<FtpFileInfoType>();
                

                try
                {
                    ftpInfo = ftpClient.Get_info_files(Ftp_server_folder_path);
                    foreach (FtpFileInfoType file in ftpInfo)
                    {
                        FileInfo localFileInfo = new FileInfo(Application_local_folder_path + file.Path.Trim('/'));
                        // An entry named web.config is skipped and never queued.
                        if(localFileInfo.Name == @"web.config")
                        {
                            continue;
                        }

                        // Skips listed paths that resolve outside the local folder, such as one
                        // containing "..\".
                        if (!Is_path_inside_folder(Application_local_folder_path, Application_local_folder_path + file.Path.Replace('/', '\\')))
                            continue;

                        // check if different file name
                        if (!File.Exists(Application_local_folder_path + file.Path.Replace('/', '\\')))
                        {
                            // Top-level files are queued only when missing locally; an existing
                            // file there is not compared by date or size, except for the zip
                            // handled next.
                            Remote_server_files_to_download.Add(Http_server_folder_path + file.Path, Application_local_folder_path + file.Path.Replace('/', '\\'));
                        }
                        else if(file.Path == "Robotools Ble V2.zip")
                        {
                            // For this zip, the total size of every file in the extracted folder
                            // decides whether to download it again; any other total queues the
                            // zip. If the folder does not exist, nothing is queued.
                            if (Directory.Exists(ROBOTOOLS_LOCAL_FOLDER + "Robotools Ble\\"))
                            {
                                long dirsize = Directory.GetFiles(ROBOTOOLS_LOCAL_FOLDER + "Robotools Ble\\", "*", SearchOption.AllDirectories).Sum(t => (new FileInfo(t).Length));
                                if (dirsize != 54076637) // 54,076,637 bytes in total
                                    Remote_server_files_to_download.Add(Http_server_folder_path + file.Path, Application_local_folder_path + file.Path.Replace('/', '\\'));
                            }
                        }
                    }

                    foreach (string folder in Folders_to_download_from_remote_server)
                    {
                        // Each folder name has "/" appended for the FTP listing and "\" for local
                        // paths, which is why Set_client_type stores the names without a trailing
                        // separator.
                        ftpInfo = ftpClient.Get_all_files(Ftp_server_folder_path + folder + "/");
                        foreach (FtpFileInfoType file in ftpInfo)
                        {
                            // Both the Replace and the Trim forms of the path are checked, because
                            // the existence test uses the trimmed form while the queued path uses
                            // the replaced one.
                            if (!Is_path_inside_folder(Application_local_folder_path + folder + @"\", Application_local_folder_path + folder + @"\" + file.Path.Replace('/', '\\')) ||
                                !Is_path_inside_folder(Application_local_folder_path + folder + @"\", Application_local_folder_path + folder + @"\" + file.Path.Trim('/')))
                                continue;

                            FileInfo localFileInfo = new FileInfo(Application_local_folder_path + folder + @"\" + file.Path.Trim('/'));

                            //check if different date and file time
                            if (((!File.Exists(Application_local_folder_path + folder + @"\" + file.Path.Trim('/'))) || (localFileInfo.LastWriteTime < file.Date_time)) ||
                                 (localFileInfo.Length != file.Size))
                            {
                                // Queues the file when it is missing, older than the server copy,
                                // or a different size. For example, a local file of 1,200 bytes
                                // against a server size of 1,250 is queued even when the dates
                                // match.
                                Remote_server_files_to_download.Add(Http_server_folder_path + folder + "/" + file.Path, Application_local_folder_path + folder + @"\" + file.Path.Replace('/', '\\'));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any listing or queueing error marks the network as down and publishes the
                    // failure text. Entries queued before the error stay in the queue.
                    Network_connection = false;
                    Publish(new ServerPropertiesEvent(Test_list, Software_version_table, "FTP connection failed", Network_connection, Work_offline), false);
                }
                // Set on both the success and the failure path, so whatever waits on this event is
                // released either way.
                Robot_background_thread_pause_event.Set();
            }
        }

        /// <summary>
        /// Background state Download_files_from_ftp_server: downloads the first queued file over
        /// HTTP to its local path and takes it off the queue.
        /// </summary>
        static void Download_next_remote_file()
        {
            // First throws on an empty queue, so callers must check the count first. The entry is
            // removed before the download, so a failed download is not retried by the next call.
            KeyValuePair<string, string> file = Remote_server_files_to_download.First();
            Remote_server_files_to_download.Remove(file.Key);
            // Creates any missing parent folders of the target path; folders that already exist
            // are left as they are.
            Directory.CreateDirectory(Path.GetDirectoryName(file.Value));
            // Blocks the calling thread until the download ends; a failure surfaces as an
            // AggregateException from Wait.
            HttpAPI.File_download(file.Key, file.Value, Logins.Default.Server_user_name, Logins.Default.Server_password, null).Wait();
        }

        /// <summary>
        /// Background state Download_stm_files: fetches the STM programmer zip from the FTP server
        /// and unpacks it into its folder.
        /// </summary>
        static void Download_stm_files()
        {
            // The zip is saved under Temp and extracted from Temp\<zip name>. Stm_files_exist is
            // set only if both calls return without throwing.
            Download_file_from_ftp(Ftp_server_folder_path + LOCAL_ZIP_FILE_NAME_STM_PROGRAMER, Application_local_folder_path + "Temp");
            Extract_zip_file(Application_local_folder_path + @"Temp\" + LOCAL_ZIP_FILE_NAME_STM_PROGRAMER, SOFTWARE_PROGRAMER_FOLDER);
            Stm_files_exist = true;
        }

        /// <summary>
        /// Resolves both paths to absolute form, which collapses "..", and requires the path to
        /// fall strictly under the base folder, compared case-insensitively. The trailing separator
        /// added to root keeps sibling names out: with base C:\App, the path C:\AppData\f fails.
        /// C:\App\..\x.txt resolves to C:\x.txt and fails too. The base folder itself fails the
        /// length test. A null or empty base means the current directory.
        /// </summary>
        private static bool Is_path_inside_folder(string base_folder, string path)
        {
            // The code's backslashes are separators here too (they are not on Unix).
            base_folder = base_folder?.Replace('\\', Path.DirectorySeparatorChar);
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            string root = Path.GetFullPath(string.IsNullOrEmpty(base_folder) ? "." : base_folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
        }
        #endregion

        #region Server public functions
        
        /// <summary>
        /// True only while a debugger is attached to this process.
        /// </summary>
        public static bool Get_debug_mode()
        {
            return Debugger.IsAttached;
        }

        /// <summary>
        /// Forces the user config to load. If it fails to parse, the file named by the exception is
        /// deleted, and after a pause the settings are reset to their defaults. Exceptions other
        /// than ConfigurationErrorsException propagate to the caller.
        /// </summary>
        public static void delete_user_config()
        {
            try
            {
                // Opening the combined per-user configuration parses it, and a malformed file
                // throws ConfigurationErrorsException here.
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                // Mono's settings provider keeps the user config at another path: reading the
                // settings again from their file finds a corrupt one there.
                Settings.Default.Reload();
                // Reading a property makes the provider load stored values, which is where a bad
                // file is reported if Reload did not already throw.
                var connection_type = Settings.Default.User_connection_type;
            }
            catch (ConfigurationErrorsException e)
            {
                // Filename is the file that failed to parse, so only that file is removed.
                File.Delete(e.Filename);
                Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                // Reset restores the default values of every setting.
                Settings.Default.Reset();
            }
        }
        
        /// <summary>
        /// Every list and the local folder path are first replaced with empty ones, so a client
        /// type the switch does not handle leaves no servers, no tables, no download folders and an
        /// empty folder path. Local_Database_files_to_create is not cleared, so calling this twice
        /// for ClientType.Robotools adds its four names again.
        /// </summary>
        public static void Set_client_type(ClientType client_type)
        {
            Client_type = client_type;
            Db_tables_to_backup = new List<DbTablesType>();
            Db_store_procedures_to_backup = new List<DbTablesType>();
            Db_user_defined_tables_to_backup = new List<DbTablesType>();
            Db_local_db_tables_to_upload = new List<DbTablesType>();
            Http_server_dns_list = new List<HttpParamType>();
            Ftp_server_dns_list = new List<FtpParamType>();
            Sql_server_dns_list = new List<SqlParamType>();
            Local_sql_server_path = new SqlParamType("", "", "", "", "", "");
            Folders_to_download_from_remote_server = new List<string>();
            Application_local_folder_path = string.Empty;

            switch (client_type)
            {
                case ClientType.Robotools:
                    // Each server kind gets a main entry followed by two backups, each with its
                    // own test text and the shared login.
                    Http_server_dns_list.Add(new HttpParamType("http://fsmain.example/rt/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password));
                    Http_server_dns_list.Add(new HttpParamType("http://fsback1.example/rt/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password));
                    Http_server_dns_list.Add(new HttpParamType("http://fsback2.example/rt/CommonData/", "Remote server HTTP connection test success." + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password));
                    Ftp_server_dns_list.Add(new FtpParamType("ftp://fsmain.example:2120/CommonData/", "Remote server FTP connection test success." + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password));
                    Ftp_server_dns_list.Add(new FtpParamType("ftp://fsback1.example:2120/CommonData/", "Remote server FTP connection test success." + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password));
                    Ftp_server_dns_list.Add(new FtpParamType("ftp://fsback2.example:2120/CommonData/", "Remote server FTP connection test success." + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password));
                    Sql_server_dns_list.Add(new SqlParamType("sqlmain.example", "SQL server connection test success." + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password, "\\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new SqlParamType("sqlback1.example", "SQL server connection test success." + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password, "\\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new SqlParamType("sqlback2.example", "SQL server connection test success." + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password, "\\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Local_sql_server_path = new SqlParamType(LOCAL_ROBOTOOLS_SQL_SERVER_PATH, "", Logins.Default.Server_user_name, Logins.Default.Server_password, "", "SW_ROBOTOOLS");

                    Local_Database_files_to_create.Add("SW_PRODUCT_LINE");
                    Local_Database_files_to_create.Add("SW_ROBOTOOLS");
                    Local_Database_files_to_create.Add("SW_DATA_GENERAL");
                    Local_Database_files_to_create.Add("SW_TESTING");

                    Application_local_folder_path = ROBOTOOLS_LOCAL_FOLDER;
                    // Remove drops the trailing backslash: "Test Images\\" is 12 characters, and
                    // Remove(11) leaves "Test Images", to which separators are added later when
                    // paths are built.
                    Folders_to_download_from_remote_server.Add("Test Images\\".Remove("Test Images\\".Length - 1));
                    Folders_to_download_from_remote_server.Add("Software Versions\\".Remove("Software Versions\\".Length - 1));
                    Folders_to_download_from_remote_server.Add("Button Icons\\".Remove("Button Icons\\".Length - 1));
                    Folders_to_download_from_remote_server.Add("Local DB");

                    // Each entry gives a database, a table or object name, a delegate, an optional
                    // column list and a flag. Entries whose delegate is _ => { } do nothing with
                    // the data handed to them.
                    Db_tables_to_backup.Add(new DbTablesType("SW_PRODUCT_LINE", "Model", Insert_model_table_to_list, null, true));
                    // Beta and Dev users get the beta software versions table; every other user
                    // type gets the regular one.
                    if ((User_type == UserType.Beta) || (User_type == UserType.Dev))
                        Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Software Versions Beta]", Insert_software_versions_table_to_list, null, true));
                    else
                        Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Software Versions]", Insert_software_versions_table_to_list, null, true));
                    // The only entry here that carries a column list.
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Debug Parameters]", Insert_debug_info_table_to_list, new List<string>(){"Debug Type",
                                                                                                                                    "Row Prefix",
                                                                                                                                    "Debug Row Number"}, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Mail Configuration]", Get_mail_configurations, null, false));
                    Db_tables_to_backup.Add(new DbTablesType("SW_DATA_GENERAL", "[Edge End Reasons]", Insert_robot_edge_end_reasons_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "Client", _ => { }, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientProject", _ => { }, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientTest", Insert_client_test_type_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "Test", Insert_tests_type_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestDevice", Insert_test_devices_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestCommand", Insert_test_commands_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestCommandParams", Insert_test_command_param_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientTestResultDetails", _ => { }, null, false));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientTestResult", _ => { }, null, false));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ConnectionType", _ => { }, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "BIT", Insert_bit_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "BITTestResult", _ => { }, null, false));
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Robot Messages]", Insert_robot_user_messages_table_to_list, null, true));

                    // The "@TVP_" table types, the stored procedures and the tables to upload are
                    // each kept in their own list.
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_ClientTestResult", _ => { }, null, true));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_ClientTestResultDetails", _ => { }, null, true));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_Test", _ => { }, null, true));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_TestDevice", _ => { }, null, true));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_TestCommand", _ => { }, null, true));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_TestCommandParams", _ => { }, null, true));
                    Db_user_defined_tables_to_backup.Add(new DbTablesType("SW_TESTING", "@TVP_BITTestResult", _ => { }, null, true));
                     
                    Db_store_procedures_to_backup.Add(new DbTablesType("SW_TESTING", "dbo.usp_BuildTest", _ => { }, null, true));
                    Db_store_procedures_to_backup.Add(new DbTablesType("SW_TESTING", "dbo.usp_DeleteTest", _ => { }, null, true));
                    Db_store_procedures_to_backup.Add(new DbTablesType("SW_TESTING", "dbo.usp_InsertClientTestResult", _ => { }, null, true));
                    Db_store_procedures_to_backup.Add(new DbTablesType("SW_TESTING", "dbo.usp_DuplicateTest", _ => { }, null, true));

                    // Names the result tables taken from the local database for upload.
                    Db_local_db_tables_to_upload.Add(new DbTablesType("SW_TESTING", "ClientTestResult", _ => { }, null, true));
                    Db_local_db_tables_to_upload.Add(new DbTablesType("SW_TESTING", "ClientTestResultDetails", _ => { }, null, true));
                    Db_local_db_tables_to_upload.Add(new DbTablesType("SW_TESTING", "BITTestResult", _ => { }, null, true));


                    break;
                // Brisalia gets no HTTP or FTP servers and no folders to download.
                case ClientType.Brisalia:
                    // This client type gets no HTTP or FTP servers and no download folders, so the
                    // folder pass in Check_for_new_files_to_download has nothing to fetch.
                    Sql_server_dns_list.Add(new SqlParamType("sqlmain.example", "SQL connection error" + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password, "\\DMZ-SQL,1010", "SW_BRISALIAS"));
                    Sql_server_dns_list.Add(new SqlParamType("sqlback1.example", "SQL Connection Forword to Backup Line 1" + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password, "\\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new SqlParamType("sqlback2.example", "SQL Connection Forword to Backup Line 2" + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password, "\\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Local_sql_server_path = new SqlParamType(@"C:\RenbeLio\Brisalias\Project\Files\Local DB", "", Logins.Default.Server_user_name, Logins.Default.Server_password, "", "SW_BRISALIAS");

                    Application_local_folder_path = @"C:\RenbeLio\Brisalias\Project\Files\";

                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "ClientTest", Insert_client_test_type_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "Test", Insert_tests_type_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestDevice", Insert_test_devices_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestCommand", Insert_test_commands_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "TestCommandParams", Insert_test_command_param_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Software Versions]", Insert_software_versions_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_TESTING", "BIT", Insert_bit_table_to_list, null, true));
                   
                    break;
                // Only SQL servers, the beta software versions table, the translate-users table
                // and a local folder are set for this client type.
                case ClientType.Devtools:
                    Sql_server_dns_list.Add(new SqlParamType("sqlmain.example", "SQL connection error" + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password, "\\DMZ-SQL,1010", "SW_BRISALIAS"));
                    Sql_server_dns_list.Add(new SqlParamType("sqlback1.example", "SQL Connection Forword to Backup Line 1" + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password, "\\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Sql_server_dns_list.Add(new SqlParamType("sqlback2.example", "SQL Connection Forword to Backup Line 2" + Environment.NewLine, Logins.Default.Server_user_name, Logins.Default.Server_password, "\\DMZ-SQL,1010", "SW_ROBOTOOLS"));
                    Local_sql_server_path = new SqlParamType(@"C:\RenbeLio\RndTools\Project\Files\Local DB", "", Logins.Default.Server_user_name, Logins.Default.Server_password, "", "SW_RNDTOOLS");
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Software Versions Beta]", Insert_software_versions_table_to_list, null, true));
                    Db_tables_to_backup.Add(new DbTablesType("SW_ROBOTOOLS", "[Robotools Translate Users]", Get_robotools_translate_users, null, true));
                    Application_local_folder_path = @"C:\RenbeLio\RndTools\Project\Files\";
                    break;
            }
        }

        /// <summary>
        /// As an async void method, this returns to the caller at the first await, and callers
        /// cannot await it or catch its exceptions. Starting moves device 0 to an HTTP client link
        /// and opens it with the stored session id; on success the serial number, the new session
        /// id and the station name are saved. Stopping closes the link, returns to serial and
        /// clears the robot type.
        /// </summary>
        public async static void Remote_access(bool start_connection, string robot_serial, string station_name)
        {
            if (start_connection)
            {
                // The inputs are checked before anything is switched, so an empty serial number or
                // station name leaves the serial link, the search and keep-alive as they were.
                if (robot_serial == string.Empty || station_name == string.Empty)
                {
                    Show_user_message("Remote Access", "Please enter a vaild robot serial and station name");
                    return;
                }

                // Search stays off while the link is switched and is turned back on at the end of
                // both outcomes.
                Search_robot_enable = false;
                Robot_enable_keep_alive(false);
                Robot_reset_sleep_counter(false);
                if (Robot_api.Communication_device.Is_open())
                    Robot_api.Communication_device.Close();

                Devices[0].Connection_type = ConnectionType.Http_client;
                Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                // Waits before the new HTTP device is set up and opened.
                await Task.Delay(LONG_TIME_FOR_ROBOT_RESPONSE);

                // The session id saved after the last successful connection, or 0 when none has
                // been saved.
                int session_id = Settings.Default.Remote_access_session_id;
                // The cast throws InvalidCastException if Set_Connection_Type did not leave an
                // HttpClientDevice in place.
                Add_line_to_log_file("Remote Access", "Robot Serial: " + robot_serial + ", station: " + station_name + ", session ID: " + session_id + ", server type: " + ((HttpClientDevice)Robot_api.Communication_device).Get_http_server_type());
                Robot_api.Communication_device.Update_port_parameters(robot_serial, station_name, session_id,true);
                if (Robot_api.Communication_device.Open(5, true))
                {
                    Settings.Default.Remote_access_robot_serial_number = robot_serial;
                    // The saved session id is replaced with the one the device reports now, and
                    // the next connection reuses it.
                    Settings.Default.Remote_access_session_id = ((HttpClientDevice)Robot_api.Communication_device).Get_Session_id();
                    Settings.Default.Remote_access_staion_name = station_name;
                    Settings.Default.Save(); // Save the modified settings back to the config file
                    Settings.Default.Upgrade(); // Upgrade the settings.

                    // Publishes the success with the new session id; the failure branch publishes
                    // the stored id together with false.
                    Publish(new RemoteAccessEvent(true, station_name, Settings.Default.Remote_access_session_id,
                                                  robot_serial, false,"" ,0 ,0), false);

                    await Task.Delay(SHORT_TIME_FOR_ROBOT_RESPONSE);
                }
                else
                {
                    // On failure the link goes back to serial, and keep-alive and the sleep counter
                    // run again.
                    Devices[0].Connection_type = ConnectionType.Serial_port;
                    Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                    Robot_enable_keep_alive(true);
                    Robot_reset_sleep_counter(true);
                    Publish(new RemoteAccessEvent(false, station_name, Settings.Default.Remote_access_session_id, robot_serial,false,"",0,0), false);
                }
                Search_robot_enable = true;
            }
            else
            {
                // Close is called without the Is_open check used on the start path, and neither
                // argument is read on this path.
                Robot_api.Communication_device.Close();
                Devices[0].Connection_type = ConnectionType.Serial_port;
                Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                Robot_enable_keep_alive(true);
                Robot_reset_sleep_counter(true);

                // Setting RobotType.None clears the connected robot once the link is back on
                // serial.
                Set_robot_type(RobotType.None, null);
                Search_robot_enable = true;
            }
        }
        #endregion
    }
}
