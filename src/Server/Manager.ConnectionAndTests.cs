/*
 * Manages the link to a robot and its companion test devices, and routes test, BIT and diagnostic
 * requests to them. Robot_lost_connection re-probes the robot type and falls back to
 * Set_robot_type(None) when every probe fails. Set_robot_type swaps Robot_api for a per-type
 * instance, stores it in Devices[0], reads initial EEPROM strings and publishes change events.
 * Check_network_connection probes HTTP, FTP, remote and local SQL in turn and picks a
 * Database_api. The device helpers index Devices by the device type's integer value, cast to
 * RobotAPI, and either send a request or read cached values from Response_info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server.API;
using Server.Events;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// periodic check if robot type is changed.
        /// </summary>
        public static void Robot_lost_connection()
        {
            // The counter is a shared field, so it is reset here to give each call the full
            // MAX_LOST_CONNECTION_TO_ROBOT rounds.
            robot_lost_connection = 0;
            // Stays true only while no probe has found a robot type other than None. It both ends
            // the loop early and decides, after the loop, whether the robot is dropped to None.
            var is_robot_type_changed = true;
            // Passed as the wait argument of Robot_get_type. The default of 150 is doubled to 300
            // for an HTTP client link.
            var robot_check_connetion_retry_time = 150;
            if (Robot_api.Get_robot_connection_type() == GlobalVariables.ConnectionType.Http_client) robot_check_connetion_retry_time = 300;
            // Runs at most MAX_LOST_CONNECTION_TO_ROBOT rounds. For example, with a limit of 3, a
            // normal run makes up to 3 probes and a debug run up to 9, because the debug branch
            // probes up to three times per round.
            while (robot_lost_connection < MAX_LOST_CONNECTION_TO_ROBOT && is_robot_type_changed)
            {
                robot_lost_connection++;
                // The log shows the round index and Robot_Check_connection_time, not the retry
                // wait used by the probes.
                Add_line_to_log_file("Robot Lost Connection", "index - " + robot_lost_connection + ", check connection time -" + Robot_Check_connection_time);

                // Without debug mode each round makes a single probe; any non-None type ends the
                // loop.
                if (!Get_robot_debug_enable())
                {
                    if (Robot_get_type(true, robot_check_connetion_retry_time) != GlobalVariables.RobotType.None) is_robot_type_changed = false;
                }
                else
                {
                    // In debug mode up to three quick probes run per round, with a 30 ms pause
                    // after each failed one, and the first success breaks out.
                    for (var i = 0; i < 3; i++)
                    {
                        if (Robot_get_type(true, robot_check_connetion_retry_time) != GlobalVariables.RobotType.None)
                        {
                            is_robot_type_changed = false;
                            break;
                        }

                        Thread.Sleep(30);
                    }
                }
            }
            // Reached with the flag still set only when every probe in every round returned None.
            // Set_robot_type(None) then marks the robot disconnected, re-enables searching and
            // publishes an empty EEPROM event.
            if (is_robot_type_changed)
            {
                Set_robot_type(GlobalVariables.RobotType.None);
            }
        }

        /// <summary>
        /// Makes robot_type the active robot. Non-None types get a per-type API, a first EEPROM
        /// read, and a full reconfiguration when the robot is new. None only clears the connection
        /// state. Events are published when the type or the robot changed.
        /// </summary>
        private static void Set_robot_type(GlobalVariables.RobotType robot_type, string port_name = null)
        {
            var robot_type_changed = false;
            bool robot_connection_type_changed = false;

            // Each known type gets its API from the type's Instance factory, keeping Devices[0]'s
            // current connection type. None and unknown values leave Robot_api as it was.
            switch (robot_type)
            {
                case GlobalVariables.RobotType.RS_robot:
                    Robot_api = RsAPI.Instance(Devices[0].Connection_type, port_name);
                    break;
                case GlobalVariables.RobotType.RC_robot:
                    Robot_api = RcAPI.Instance(Devices[0].Connection_type, port_name);
                    break;
                case GlobalVariables.RobotType.RX_robot:
                    Robot_api = RxAPI.Instance(Devices[0].Connection_type, port_name);
                    break;
                case GlobalVariables.RobotType.RK_robot:
                    Robot_api = RkAPI.Instance(Devices[0].Connection_type, port_name);
                    break;
                case GlobalVariables.RobotType.RT_robot:
                    Robot_api = RtAPI.Instance(Devices[0].Connection_type, port_name);
                    break;
                case GlobalVariables.RobotType.None:
                    break;
                default:
                    break;
            }

            // Compared before Robot_info is updated below, so this flag catches every type change,
            // including a change to or from None.
            if (robot_type != Robot_info.Robot_type)
            {
                robot_connection_type_changed = true;
            }

            // The None branch keeps no API work. It clears the connection state, turns robot
            // search back on and publishes an EEPROM response with null data and false.
            if (robot_type == GlobalVariables.RobotType.None)
            {
                Robot_info.Robot_type = GlobalVariables.RobotType.None;
                Robot_info.Is_connected = false;
                Search_robot_enable = true;
                Publish(new EepromParametersResponseEvent(null, null, false));
            }
            else
            {
                //-------save robot info---------
                Devices[0] = Robot_api;
                // Devices[0] and Robot_info are updated before the EEPROM read, so that later
                // steps see the new robot as connected.
                Robot_info.Robot_type = robot_type;
                Robot_info.Is_connected = true;

                // The link is opened only if it is closed, so an already open port is not
                // reopened.
                if (!Robot_api.Communication_device.Is_open()) Robot_api.Communication_device.Open();

                Add_line_to_log_file("GET First EEprom String.", "Start");
                // Tries up to 20 times to read the EEPROM strings, passing 0, 3 and the long
                // response time, with a 50 ms pause and a log line after each failure. Reaching
                // the end of the loop without success does not stop the steps below.
                for (var i = 0; i < 20; i++)
                {
                    if (Get_robot_eeprom_strings(0, 3, LONG_TIME_FOR_ROBOT_RESPONSE))
                    {
                        break;
                    }

                    Thread.Sleep(50);
                    Add_line_to_log_file("GET First EEprom String Failed.", i.ToString());
                }

                // Treats the robot as new on the first connection, when last_mainboard_serial is
                // still null. It is also new when Robot_info.Mainboard_serial_number differs from
                // the serial saved at the end of the previous successful call.
                if (last_mainboard_serial == null ||
                    (last_mainboard_serial != Robot_info.Mainboard_serial_number && robot_type != GlobalVariables.RobotType.None) ||
                    (robot_type != Robot_info.Robot_type && robot_type != GlobalVariables.RobotType.None && Robot_info.Robot_type != GlobalVariables.RobotType.None))
                {
                    robot_type_changed = true;
                }

                // Restarts the connection check when checking is disabled, or when its interval is
                // not the connected-robot default.
                if (!Robot_connection_enable || (Robot_Check_connection_time != ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME)) Robot_check_connection(true);

                // A successful connection clears the lost-connection count and stops the search,
                // so the search does not run while a robot is attached.
                robot_lost_connection = 0;
                Search_robot_enable = false;
                // The heavier reconfiguration runs only for a new robot: reading its
                // configuration, refreshing notifications and settings, loading debug parameters,
                // then recording the port.
                if (robot_type_changed)
                {
                    Robot_info.Robot_configuration_recived = Find_robot_configuration();

                    Clear_notification();
                    Check_for_notifications();
                    Robot_enable_get_settings();

                    Init_debug_excel_param();

                    // A failure while saving the recent-port list is swallowed, so it cannot abort
                    // an otherwise successful connection.
                    try
                    {
                        Update_setting_last_com();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Saved for the next call's new-robot comparison.
                last_mainboard_serial = Robot_info.Mainboard_serial_number;
            }


            // Both flags are already computed, so the single | only combines them. The event
            // reports the resulting type with Devices[0]'s connection type.
            if (robot_connection_type_changed | robot_type_changed)
            {
                Publish(new ConnectedRobotChangeEvent(Robot_info.Robot_type, Devices[0].Connection_type));
            }


            Add_line_to_log_file("Set Robot Type", "Robot type - " + Robot_info.Robot_type + ", robot connection state changed - " + robot_connection_type_changed + ", robot_change - " + robot_type_changed);
        }

        /// <summary>
        /// when client up --> robot connection enable and start periodc communication.
        /// </summary>
        public static void Client_up(GlobalVariables.ClientType client_type, string app_name, string version, int project_id)
        {
            // Stores the client's identity before enabling periodic robot communication.
            App_name = app_name;
            App_version = version;
            Set_client_type(client_type);
            Project_id = project_id;
            Robot_enable_periodic_communication(true);

            // Signals Client_up_pause_event after the client details are in place.
            Client_up_pause_event.Set();
            Add_line_to_log_file(App_name + ": " + client_type + " Version -", version);
        }

        public static bool Check_network_connection()
        {
            // Every flag is cleared first, so the published state reflects only this pass and not
            // an earlier one.
            Network_connection = false;
            Remote_files_server_connection = false;
            Remote_sql_server_connection = false;
            Local_sql_server_connection = false;
            Priotity_connection = false;
            Work_offline = false;
            var user = string.Empty;
            var connection_log = string.Empty;

            // A default SqlAPI is assigned, so Database_api is set even when no SQL server
            // answers.
            Database_api = new SqlAPI();
            // The counter only grows while it is 5 or less, so it stops at 6.
            if (Check_ftp_connection_timeout <= 5) Check_ftp_connection_timeout++;

            try
            {
                // HTTP servers are tried in list order, and the first that answers sets the folder
                // path and the files flag. A null or empty list counts as connected.
                if (Http_server_dns_list != null && Http_server_dns_list.Count > 0)
                {
                    Http_server_folder_path = string.Empty;
                    foreach (var dns in Http_server_dns_list)
                    {
                        if (Check_http_connection(dns.Dns_path, dns.User_name, dns.Password))
                        {
                            Http_server_folder_path = dns.Dns_path;
                            connection_log += dns.Message;
                            Remote_files_server_connection = true;
                            break;
                        }
                    }

                    if (!Remote_files_server_connection)
                        connection_log += "Remote server HTTP connection test fail." + Environment.NewLine;
                }
                else Remote_files_server_connection = true;

                // An empty FTP list counts as success; otherwise the first server that answers
                // wins.
                Ftp_server_folder_path = string.Empty;
                var ftp_connection = Ftp_server_dns_list.Count == 0;
                foreach (var dns in Ftp_server_dns_list)
                {
                    if (Check_ftp_connection(dns.Dns_path, dns.User_name, dns.Password))
                    {
                        Ftp_server_folder_path = dns.Dns_path;
                        connection_log += dns.Message;
                        ftp_connection = true;
                        break;
                    }
                }

                // The file servers count as connected only when the FTP check passes too.
                if (!ftp_connection)
                {
                    // FTP failure overrides an HTTP success, so Remote_files_server_connection
                    // needs both checks to pass.
                    connection_log += "Remote server FTP connection test fail." + Environment.NewLine;
                    Remote_files_server_connection = false;
                }
            }
            catch (Exception)
            {
                // Any exception in the file-server checks leaves the files flag false.
                Remote_files_server_connection = false;
                Network_connection = false;
            }

            try
            {
                // The first reachable remote SQL server becomes Database_api. Its path is Dns_path
                // and Port joined with nothing between them, and its catalog comes from the local
                // server's Default_db.
                foreach (var dns in Sql_server_dns_list)
                {
                    if (Check_sql_connection(dns.Dns_path, dns.User_name, dns.Password, dns.Port))
                    {
                        Database_api = new SqlAPI
                        {
                            Database_path = dns.Dns_path + dns.Port,
                            Database_username = dns.User_name,
                            Database_password = dns.Password,
                            Database_initial_catalog = Local_sql_server_path.Default_db
                        };
                        connection_log += dns.Message;
                        Remote_sql_server_connection = true;
                        break;
                    }
                }

                // Falls back to the local database only when no remote SQL server answered. This
                // keeps remote and local from both being marked as connected.
                if (!Remote_sql_server_connection)
                {
                    connection_log += "SQL server connection test fail." + Environment.NewLine;

                    if (Check_local_sql_connection(Local_sql_server_path.Dns_path, Local_sql_server_path.User_name, Local_sql_server_path.Password))
                    {
                        Local_sql_server_connection = true;

                        // Without SQL Express the local database is reached through
                        // AccessOleDbAPI. With it, a LocalDB SqlAPI is used, pointing at
                        // Default_db plus ".mdf" under LOCAL_ROBOTOOLS_SQL_SERVER_PATH.
                        if (!GlobalVariables.IsWorkingWithSQLExpress)
                        {
                            Database_api = new AccessOleDbAPI
                            {
                                Database_path = Local_sql_server_path.Dns_path,
                                Database_username = Local_sql_server_path.User_name,
                                Database_password = Local_sql_server_path.Password,
                                Database_initial_catalog = Local_sql_server_path.Default_db
                            };
                        }
                        else
                        {
                            var dbPath = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH,
                                Local_sql_server_path.Default_db + ".mdf");

                            Database_api = new SqlAPI(true)
                            {
                                Database_path = dbPath,
                                Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB"
                            };
                        }
                    }
                    else connection_log += "Local SQL connection test fail." + Environment.NewLine;
                }
            }
            catch (Exception)
            {
                Remote_sql_server_connection = false;
                Network_connection = false;
            }

            try
            {
                // Network_connection needs both remote files and remote SQL. A local SQL database
                // alone switches to offline mode and starts the renew stopwatch.
                if (Remote_files_server_connection && Remote_sql_server_connection)
                {
                    Network_connection = true;
                }
                else if (Local_sql_server_connection)
                {
                    Work_offline = true;
                    Renew_network_communication_stopwatch.Start();
                }

                // Table, user-defined type and stored-procedure lists are loaded from whichever
                // Database_api was chosen above, remote or local.
                if (Remote_sql_server_connection || (Work_offline))
                {
                    Sql_server_get_tables(Database_api);
                    Sql_server_get_user_defined_tables(Database_api);
                    Sql_server_get_stored_procedures(Database_api);

                    // With a reachable remote server under SQL Express, changed tables are
                    // removed. A separate LocalDB API then collects the local tables that still
                    // need uploading.
                    if (Remote_sql_server_connection && GlobalVariables.IsWorkingWithSQLExpress)
                    {
                        Remove_SQLExpress_changed_tables();

                        DatabaseAPI local_db_api = new SqlAPI(true) { Database_initial_catalog = "(LocalDB)\\MTDSQLLocalDB" };
                        Get_local_tables_to_upload(local_db_api);
                    }
                }
            }
            catch (Exception er)
            {
                // A table-loading error clears both the online and the offline flags and publishes
                // that state at once. The final publish below then reports it again with the log.
                Network_connection = false;
                Work_offline = false;
                connection_log += "Get sql table error" + Environment.NewLine;
                Catch_exception(er, "Check_network_connection");
                Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, user, Network_connection, Work_offline));

            }

            // The priority check runs whatever happened above, and its failure alone can turn
            // Network_connection off. Work_offline is left as it is.
            if (!Check_priority_connection())
            {
                connection_log += "Priority connection test fail.";
                Network_connection = false;
            }
            else
            {
                connection_log += "Priority connection test success.";
                Priotity_connection = true;
            }

            Add_line_to_log_file("Test Connection", connection_log);
            Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, user,
                Network_connection, Work_offline, null, null, connection_log));
            // True only when remote files, remote SQL and the priority check all passed and table
            // loading did not throw.
            return Network_connection;
        }

        /// <summary>
        /// Builds the port search order: all port names found, without duplicates and sorted, then
        /// moved so that recently used ports come first.
        /// </summary>
        private static void Get_Comport_list()
        {
            Search_robot_com_ports = Robot_api.Communication_device.Get_ports_name().Distinct().ToList();
            Search_robot_com_ports.Sort();
            if (Server.Properties.Settings.Default.Last_used_com_ports != null)
            {
                // Walks the saved list from last to first, moving each present port to index 0, so
                // the most recent ends up first. For example, saved [COM5, COM3] with found [COM1,
                // COM3, COM5] gives [COM3, COM1, COM5], then [COM5, COM3, COM1]. Saved ports that
                // are not present are skipped.
                for (var i = Server.Properties.Settings.Default.Last_used_com_ports.Count; i > 0; i--)
                {
                    if (!Search_robot_com_ports.Contains(Server.Properties.Settings.Default.Last_used_com_ports[i - 1])) continue;

                    var com = Search_robot_com_ports[Search_robot_com_ports.IndexOf(Server.Properties.Settings.Default.Last_used_com_ports[i - 1])];
                    Search_robot_com_ports.Remove(Search_robot_com_ports[Search_robot_com_ports.IndexOf(Server.Properties.Settings.Default.Last_used_com_ports[i - 1])]);
                    Search_robot_com_ports.Insert(0, com);
                }
            }
        }

        /// <summary>
        /// Creates a new API instance with its constructor, unlike Set_robot_type's factories, and
        /// stores it in a fixed Devices slot: robot 0, ATE 1, docking station 2, multimeter 3.
        /// Other methods here read Devices[(int)device type], so these slots are expected to match
        /// the enum's values.
        /// </summary>
        public static void Add_new_device(GlobalVariables.DeviceType deviceType, GlobalVariables.ConnectionType connection_type, GlobalVariables.RobotType robot_type, string com_port = null)
        {
            switch (deviceType)
            {
                case GlobalVariables.DeviceType.Robot:
                    // Robot_info's type is set even for None. In that case Robot_api is not
                    // replaced, but the current one is still stored in Devices[0].
                    Robot_info.Robot_type = robot_type;

                    switch (robot_type)
                    {
                        case GlobalVariables.RobotType.None:
                            break;
                        case GlobalVariables.RobotType.RS_robot:
                            Robot_api = new RsAPI(connection_type, com_port);
                            break;
                        case GlobalVariables.RobotType.RC_robot:
                            Robot_api = new RcAPI(connection_type, com_port);
                            break;
                        case GlobalVariables.RobotType.RX_robot:
                            Robot_api = new RxAPI(connection_type, com_port);
                            break;
                        case GlobalVariables.RobotType.RT_robot:
                            Robot_api = new RtAPI(connection_type, com_port);
                            break;
                        case GlobalVariables.RobotType.RK_robot:
                            Robot_api = new RkAPI(connection_type, com_port);
                            break;
                    }
                    Devices[0] = Robot_api;
                    break;
                case GlobalVariables.DeviceType.Docking_station:
                    Docking_station_api = new DockingStationAPI(connection_type, com_port);
                    Docking_station_api.Device_type = deviceType;
                    Devices[2] = Docking_station_api;
                    break;
                case GlobalVariables.DeviceType.Ate:
                    Ate_api = new AteAPI(connection_type, com_port);
                    Devices[1] = Ate_api;
                    break;
                case GlobalVariables.DeviceType.Mulitimeter:
                    Multimeter_api = new MultimeterAPI(connection_type, com_port);
                    Devices[3] = Multimeter_api;
                    break;
            }
        }

        /// <summary>
        /// Closes the port of the device in the slot given by the device type, when that slot and
        /// its communication device are set.
        /// </summary>
        public static void Release_device(GlobalVariables.DeviceType deviceType, GlobalVariables.ConnectionType connection_type)
        {
            if (Devices[(int)deviceType] != null && (Devices[(int)deviceType] as RobotAPI).Communication_device != null) (Devices[(int)deviceType] as RobotAPI).Communication_device.Close("Release_device");
        }
        /// <summary>
        /// search and set robot type according to selected serial port(or default),
        /// </summary>
        public static void Find_robot(bool search_robot, string com_port = null, GlobalVariables.ConnectionType connection_type = GlobalVariables.ConnectionType.Serial_port)
        {
            // For BLE the port list is cleared. When a device name is given, the link is
            // disconnected, it waits 350 ms, then connects to that device and waits the long
            // response time before continuing.
            if (connection_type == GlobalVariables.ConnectionType.Ble)
            {
                Search_robot_com_ports = new List<string>();
                
                if (com_port != null)
                {
                    //Disconnect ble
                    (Robot_api.Communication_device as BLE).Disconnect();
                    Thread.Sleep(350);
                    Ble_selected_device = com_port;
                    (Robot_api.Communication_device as BLE).Connect(Ble_selected_device);
                    Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                }
            }

            else if (search_robot)
            {
                // A null or empty port keeps the previous Search_mode and port list. "Auto"
                // searches every port, and any other value becomes the only port to try.
                if (com_port == null || com_port == string.Empty)
                {

                }
                else if (com_port == "Auto")
                {
                    Search_mode = GlobalVariables.SearchRobotComPortMode.all_ports;
                }

                else
                {
                    Search_mode = GlobalVariables.SearchRobotComPortMode.singel_port;
                    Search_robot_com_ports = new List<string> { com_port };
                }
            }

            // Every path ends by marking the robot disconnected, signalling the connection-thread
            // event and publishing a None robot over a serial port.
            Robot_info.Is_connected = false;
            Robot_info.Robot_type = GlobalVariables.RobotType.None;
            Robot_connection_thread_pause_event.Set();
            Search_robot_enable = search_robot;
            Publish(new ConnectedRobotChangeEvent(GlobalVariables.RobotType.None, GlobalVariables.ConnectionType.Serial_port));
        }

        /// <summary>
        /// Starts routine traffic with a connected robot: it reads the GSM EEPROM parameter and
        /// publishes the local debug bitmap as an EEPROM response. Calibration, telemetry,
        /// connection check, keep-alive, sleep-counter reset, a telemetry read and user messages
        /// follow, and then searching stops.
        /// </summary>
        public static void Start_robot_communication()
        {
            Get_robot_eeprom_parameter_by_index(
                (short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM", ""), 2);
            Publish(new EepromParameterResponseEvent((short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP", ""), (int)Get_debug_bitmap(), "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"));
            Robot_check_calibration_state();
            Robot_enable_telemetry();
            Robot_check_connection(true);
            Robot_enable_keep_alive(true);
            Robot_reset_sleep_counter(true);
            Robot_api.Robot_get_telemetry();
            Robot_get_user_messages_enable(true);
            Search_robot_enable = false;
        }

        /// <summary>
        /// Tries the slot's Find_robot up to twice. On the first success that device becomes
        /// Robot_api, its port is opened, the EEPROM strings are read and the background-thread
        /// event is signalled. If both attempts fail, it returns false with Robot_info unchanged.
        /// </summary>
        public static bool Robot_connection_test(GlobalVariables.DeviceType device_type, string port_name)
        {
            var result = false;
            for (var i = 0; i < 2; i++)
            {
                if ((Devices[(int)device_type] as RobotAPI).Find_robot(port_name) != GlobalVariables.RobotType.None)
                {
                    result = true;
                    Robot_info.Is_connected = true;
                    Robot_api = Devices[(int)device_type] as RobotAPI;
                    Robot_api.Communication_device.Try_open();
                    Get_robot_eeprom_strings(0, 3, LONG_TIME_FOR_ROBOT_RESPONSE);
                    Robot_background_thread_pause_event.Set();
                    break;
                }
            }
            return result;
        }

        #region Port_managemenet

        /// <summary>
        /// Keeps the saved ports as a most-recent-first list of at most five. When the current port
        /// is already first, nothing is saved.
        /// </summary>
        private static void Update_setting_last_com()
        {

            var current = Robot_api.Communication_device.Get_port_name();
            if ((Server.Properties.Settings.Default.Last_used_com_ports == null) || (Server.Properties.Settings.Default.Last_used_com_ports.Count == 0))
            {
                Server.Properties.Settings.Default.Last_used_com_ports = new System.Collections.Specialized.StringCollection { current };
                Server.Properties.Settings.Default.Save();
                Server.Properties.Settings.Default.Upgrade();
            }
            else if (Server.Properties.Settings.Default.Last_used_com_ports[0] != current)
            {
                // A known port is moved to the front rather than added again, so the list holds no
                // duplicates.
                if (Server.Properties.Settings.Default.Last_used_com_ports.Contains(current))
                {
                    Server.Properties.Settings.Default.Last_used_com_ports.Remove(current);
                    Server.Properties.Settings.Default.Last_used_com_ports.Insert(0, current);
                }
                else
                {
                    // A new port on a full list is inserted and the last one dropped. For example,
                    // [A,B,C,D,E] plus F gives [F,A,B,C,D].
                    if (Server.Properties.Settings.Default.Last_used_com_ports.Count == 5)
                    {
                        Server.Properties.Settings.Default.Last_used_com_ports.Insert(0, current);
                        Server.Properties.Settings.Default.Last_used_com_ports.RemoveAt(Server.Properties.Settings.Default.Last_used_com_ports.Count - 1);
                    }

                    else Server.Properties.Settings.Default.Last_used_com_ports.Insert(0, current);
                }
                Server.Properties.Settings.Default.Save();
                Server.Properties.Settings.Default.Upgrade();
            }
        }

        public static string Get_com_setting()
        {
            return Robot_api.Communication_device.Get_port_name();
        }

        public static void Get_all_ports(GlobalVariables.DeviceType? device_type = null)
        {
            // With no device type the active robot's link is queried; otherwise the link in that
            // device type's slot is.
            if (device_type == null)
            {
                Robot_api.Communication_device.Get_available_port_names();
            }
            else
            {
                (Devices[(int)device_type] as RobotAPI).Communication_device.Get_available_port_names();
            }
        }

        /// <summary>
        /// true closes the robot port and resets the connection-thread event. false re-enables
        /// periodic communication and reopens the port if it is closed.
        /// </summary>
        public static void Close_com_port(bool close)
        {
            if (close)
            {
                Robot_api.Communication_device.Close("Close_com_port");
                Robot_connection_thread_pause_event.Reset();
            }
            else
            {
                Robot_enable_periodic_communication(true);
                if (!Robot_api.Communication_device.Is_open())
                {

                    try
                    {
                        Robot_api.Communication_device.Open();
                    }
                    catch (Exception exc)
                    {
                        // The user is shown a message only when the exception type passes the
                        // IsAssignableFrom check against UnauthorizedAccessException. Every other
                        // failure to open is swallowed.
                        if (exc.GetType().IsAssignableFrom(typeof(UnauthorizedAccessException)))
                        {
                            Show_user_message("Open Comport", exc.Message);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Creates a fresh API for the type over a serial port with no port name, then applies the
        /// given port's parameters. For None, Robot_api stays as it was and the parameters go to
        /// that instance.
        /// </summary>
        public static void Set_robot_params(GlobalVariables.RobotType robot_type, string port)
        {

            switch (robot_type)
            {
                case GlobalVariables.RobotType.RS_robot:
                    Robot_api = new RsAPI(GlobalVariables.ConnectionType.Serial_port, null);
                    break;
                case GlobalVariables.RobotType.RC_robot:
                    Robot_api = new RcAPI(GlobalVariables.ConnectionType.Serial_port, null);
                    break;
                case GlobalVariables.RobotType.RX_robot:
                    Robot_api = new RxAPI(GlobalVariables.ConnectionType.Serial_port, null);
                    break;
                case GlobalVariables.RobotType.RK_robot:
                    Robot_api = new RkAPI(GlobalVariables.ConnectionType.Serial_port, null);
                    break;
                case GlobalVariables.RobotType.RT_robot:
                    Robot_api = new RtAPI(GlobalVariables.ConnectionType.Serial_port, null);
                    break;
                case GlobalVariables.RobotType.None:
                    break;
                default:
                    break;
            }

            Robot_api.Communication_device.Update_port_parameters(port, GlobalVariables.DeviceType.Robot, robot_type);

        }

        public static void Set_connect_robot_wating_time(int time)
        {
            // Applies only to the active robot's communication device.
            Robot_api.Communication_device.Robot_get_configuration_wait_time = time;
        }

        /// <summary>
        /// Renames the slot's port and then tries to open it under the new name.
        /// </summary>
        public static void Change_com_port(GlobalVariables.DeviceType device_type, string port_name)
        {
            (Devices[(int)device_type] as RobotAPI).Communication_device.Update_port_name(port_name);
            (Devices[(int)device_type] as RobotAPI).Communication_device.Try_open();
        }

        public static async Task Start_test(GlobalVariables.Test test, CancellationToken cancellation_token = default(CancellationToken))
        {
            // Cleared before delegating, so Test_result_handler also runs the diagnostic handler
            // for this test.
            Is_bit_test = false;
            await Testing.Start_test(test, cancellation_token);
        }

        public static void Add_temp_test(GlobalVariables.Test test)
        {
            // Replaces the test with the same Test_id. Only the first match is removed, and the
            // new test goes to the end of the list.
            var existing_test = GlobalVariables.Test_list.Find(t => t.Test_id == test.Test_id);
            if (existing_test != null) GlobalVariables.Test_list.Remove(existing_test);
            GlobalVariables.Test_list.Add(test);
        }

        #endregion

        public static bool Miscellaneous_send(GlobalVariables.TestDeviceType device, int miscellaneous_type, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // The device's result is returned only when an ack was requested; otherwise the call
            // always reports true.
            var result = (Devices[(int)device.Device_type] as RobotAPI).Robot_send_miscellaneous(miscellaneous_type, parameters, wait_for_ack, max_waiting_time);
            if (wait_for_ack) return result;
            return true;
        }

        /// <summary>
        /// The event is reset before the request, so a fast reply is not lost.
        /// </summary>
        public static bool Eeprom_param_get(GlobalVariables.TestDeviceType device, int param_index, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            var device_api = Devices[(int)device.Device_type] as RobotAPI;
            // The requested index is a static on RobotAPI, so it is shared by every device
            // instance. It is set before the request goes out.
            RobotAPI.Requested_eeprom_param_index = param_index;
            device_api.Eeprom_params_received.Reset();
            device_api.Robot_get_eeprom_param(param_index);
            // Waits for the reply even when wait_for_ack is false. It returns false on timeout.
            return device_api.Eeprom_params_received.WaitOne(max_waiting_time);
        }

        public static bool Eeprom_param_set(GlobalVariables.TestDeviceType device, int param_id, uint param_value, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return (Devices[(int)device.Device_type] as RobotAPI).Robot_set_eeprom_param(param_id, param_value, wait_for_ack, max_waiting_time);
        }

        public static bool Eeprom_string_set(GlobalVariables.TestDeviceType device, int param_id, string param_value)
        {
            return (Devices[(int)device.Device_type] as RobotAPI).Robot_set_eeprom_string(param_id, param_value);
        }

        /// <summary>
        /// The request always waits up to the short response time, and its result is not checked
        /// before reading Response_info.
        /// </summary>
        public static string Eeprom_string_get(GlobalVariables.TestDeviceType device, int param_id)
        {
            (Devices[(int)device.Device_type] as RobotAPI).Robot_get_eeprom_string(param_id, true, SHORT_TIME_FOR_ROBOT_RESPONSE);
            // Reads the string from the response, the cached one when no fresh reply came in time.
            return (Devices[(int)device.Device_type] as RobotAPI).Response_info[Get_api_message_id("Eeprom_string_get")].api_parameters[param_id].parameter_string;
        }

        public static bool Factory_defualt(GlobalVariables.TestDeviceType device, int factory_default, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // The int is cast straight to FactoryDefaultType, so any value passes the cast.
            RobotAPI.FactoryDefaultType default_type = (RobotAPI.FactoryDefaultType)factory_default;
            return (Devices[(int)device.Device_type] as RobotAPI).Factory_default_performe(default_type, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// Frames a raw API message by hand and waits for Api_params_returned. The event is reset
        /// before sending, so a fast reply is not missed, and the wait happens whatever
        /// wait_for_ack is.
        /// </summary>
        public static bool Device_send_api_message(GlobalVariables.TestDeviceType device, int api_message_id, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            List<byte> CommandArray = new List<byte>();
            (Devices[(int)device.Device_type] as RobotAPI).Api_params_returned.Reset();

            CommandArray.Add(GlobalVariables.API_MSG_PREAMBLE); //SOF
            // Placeholder for the length byte, which is filled in once the parameters are added.
            CommandArray.Add(0);
            CommandArray.Add(GlobalVariables.API_MSG_TYPE_UART); //packet type
            CommandArray.Add((byte)api_message_id); //API message ID
            CommandArray.Add(0); //serial ID
            CommandArray.Add(0); //Ignored by CRC
            CommandArray.AddRange(parameters);
            // The length counts the checksum byte that follows. For example, 2 parameters give 8
            // bytes so far and a length of 9. The byte cast keeps only the low 8 bits.
            CommandArray[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE] = (byte)(CommandArray.Count + 1); //Length
            // The checksum is computed over the frame using the length just written, and then
            // appended.
            CommandArray.Add(GlobalFunctions.Check_sum(CommandArray.ToArray(), CommandArray[GlobalVariables.COM_PACKET_INDEX_MESSAGE_SIZE]));
            (Devices[(int)device.Device_type] as RobotAPI).Robot_packet_send(CommandArray.ToArray());

            if ((Devices[(int)device.Device_type] as RobotAPI).Api_params_returned.WaitOne(max_waiting_time))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same reset, send and wait pattern as Device_send_api_message, so a reply that arrives
        /// before WaitOne still counts.
        /// </summary>
        public static bool Telemetry_send(GlobalVariables.TestDeviceType device, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            (Devices[(int)device.Device_type] as RobotAPI).Api_params_returned.Reset();
            (Devices[(int)device.Device_type] as RobotAPI).Robot_get_telemetry();
            if ((Devices[(int)device.Device_type] as RobotAPI).Api_params_returned.WaitOne(max_waiting_time))
            {
                return true;
            }

            return false;
        }

        public static void Bit_send(GlobalVariables.TestDeviceType device, byte test_type, int test_id, Dictionary<int, string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // Clears the pass flag and both error lists before the BIT starts, so results from an
            // earlier run do not carry over.
            Testing.Bit_test_pass = false;
            GlobalVariables.Bit_errors_messages = new List<string>();
            GlobalVariables.Bit_test_errors_bit = new List<int>();
            (Devices[(int)device.Device_type] as RobotAPI).Robot_start_bit(test_type, test_id, param_to_change, true, LONG_TIME_FOR_ROBOT_RESPONSE, 3);
        }

        /// <summary>
        /// Reads the cached telemetry value without sending a request. The message id is looked up
        /// by name for the device's runtime type.
        /// </summary>
        public static long Get_telemetry_result(GlobalVariables.TestDeviceType device, int index)
        {
            return (Devices[(int)device.Device_type] as RobotAPI).Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry", Devices[(int)device.Device_type].GetType().ToString())].api_parameters[index].parameter;
        }

        public static long Get_robot_configuration_result(GlobalVariables.TestDeviceType device, int index)
        {
            return (Devices[(int)device.Device_type] as RobotAPI).Response_info[Get_index_of_enum_value("ApiMessageId", "Robot_configuration", Devices[(int)device.Device_type].GetType().ToString())].api_parameters[index].parameter;
        }

        public static long Get_miscellaneous_result(GlobalVariables.TestDeviceType device, int index)
        {
            // Unlike the other result getters, a missing entry returns -1 instead of being
            // dereferenced.
            var response = (Devices[(int)device.Device_type] as RobotAPI).Response_info[Get_index_of_enum_value("ApiMessageId", "Miscellaneous", Devices[(int)device.Device_type].GetType().ToString())].api_parameters[index];
            return response != null ? response.parameter : -1;
        }

        public static long Get_A2d_result(GlobalVariables.TestDeviceType device, int index)
        {
            return (Devices[(int)device.Device_type] as RobotAPI).Response_info[Get_index_of_enum_value("ApiMessageId", "A2d", Devices[(int)device.Device_type].GetType().ToString())].api_parameters[index].parameter;
        }

        public static long Get_eeprom_param_result(GlobalVariables.TestDeviceType device, int index)
        {
            return (Devices[(int)device.Device_type] as RobotAPI).Response_info[Get_index_of_enum_value("ApiMessageId", "Eeprom_param_get", Devices[(int)device.Device_type].GetType().ToString())].api_parameters[index].parameter;
        }

        public static long Get_default_eeprom_param_result(GlobalVariables.TestDeviceType device, int index)
        {
            return (Devices[(int)device.Device_type] as RobotAPI).Response_info[Get_index_of_enum_value("ApiMessageId", "Eeprom_param_get_default", Devices[(int)device.Device_type].GetType().ToString())].api_parameters[index].parameter;
        }

        public static long Get_ack_result(GlobalVariables.TestDeviceType device, int index)
        {
            return 0;
        }

        public static void User_response_ready(GlobalVariables.DialogsUserButton user_selected_button)
        {
            Testing.User_response_ready(user_selected_button);
        }

        /// <summary>
        /// The BIT handler always runs. The diagnostic handler also runs when the current test is
        /// not a BIT test.
        /// </summary>
        public static void Test_result_handler(GlobalVariables.BIT bit)
        {
            Testing.Bit_result_handler(bit);
            if (!Is_bit_test) Testing.Diagnostic_bit_result_handler(bit);
        }

        public static void Run_bit_internal_command(GlobalVariables.BITUserMessage bit_user_message)
        {
            Testing.Run_bit_internal_command(bit_user_message);
        }

        public static List<GlobalVariables.BIT> Get_bit(int? bit_id = null, GlobalVariables.RobotType robot_type = GlobalVariables.RobotType.None, GlobalVariables.BITType bit_type = GlobalVariables.BITType.Normal)
        {
            // None means the active robot's type. BIT_table is then filtered by robot type and BIT
            // type, and by id when one is given.
            if (robot_type == GlobalVariables.RobotType.None) robot_type = Robot_api.Robot_type;
            if (bit_id == null) return GlobalVariables.BIT_table.FindAll(bit => bit.Robot_type == robot_type && bit.Bit_type == bit_type);
            else return GlobalVariables.BIT_table.FindAll(bit => bit.Robot_type == robot_type && bit.Bit_id == bit_id && bit.Bit_type == bit_type);
        }

        public static void Stop_test_by_system_failure(string system_failure)
        {
            // The failure text is added only when an error list exists. Clearing
            // Wait_for_bit_result ends the wait for a BIT result.
            if (GlobalVariables.Bit_errors_messages != null) GlobalVariables.Bit_errors_messages.Add(system_failure);
            Wait_for_bit_result = false;
        }

        public static void Cancel_diagnostic_process(bool send_stop_to_robot = true, bool test_canceled = true)
        {
            try
            {
                // Leaves software-programmer mode by re-enabling periodic communication before any
                // stop is sent.
                Testing.Test_canceled = test_canceled;
                if (Robot_api.Communication_device.Software_programmer_mode) Robot_enable_periodic_communication(true);
                if (send_stop_to_robot)
                {
                    byte button_stop;
                    // The stop button code depends on the robot type and is looked up by enum
                    // name. Unknown types fall back to 50.
                    switch (Robot_info.Robot_type)
                    {
                        case GlobalVariables.RobotType.RC_robot:
                            button_stop = (byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop_cancel", "");
                            break;
                        case GlobalVariables.RobotType.RS_robot:
                            button_stop = (byte)Get_index_of_enum_value("MenuButtonsIndex", "button_cancel", "");
                            break;
                        case GlobalVariables.RobotType.RX_robot:
                        case GlobalVariables.RobotType.RK_robot:
                        case GlobalVariables.RobotType.RT_robot:
                            button_stop = (byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop", "");
                            break;
                        default:
                            button_stop = 50; //button_stop
                            break;
                    }

                    Robot_fake_button_press(button_stop);

                    // RX robots also get an automatic-operation message with a single 0 byte, sent
                    // 400 ms after the button press.
                    if (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot)
                    {
                        Thread.Sleep(400);
                        Robot_api.Robot_automatic_operation(new List<byte> { 0 });
                    }

                }
            }
            catch (Exception er)
            {
                // Any failure is logged and not rethrown, so cancelling never throws to the
                // caller.
                Catch_exception(er, "Cancel_diagnostic_process");
            }

        }

        public static void Insert_new_test(List<GlobalVariables.Test> tests, int client_id, int project_id)
        {
            Run_build_test_stored_procedure(tests, client_id, project_id);
        }
        /// <summary>
        /// check if string empty, return null.
        /// </summary>
        private static string Get_valid_sql_row_value(object value)
        {
            var result_value = string.Empty;
            if (value == null || value.ToString() == string.Empty) return "NULL";
            if (!value.ToString().StartsWith("'")) result_value += "'";
            result_value += value;
            if (!result_value.EndsWith("'")) result_value += "'";
            return result_value;
        }

        public static void Production_procedure_end(GlobalVariables.ProductionProcedures production_procedures)
        {
            // The wait flag is cleared before the testing code handles the end of the procedure.
            Wait_for_production_procedure_result = false;
            Testing.Production_procedure_end(production_procedures);
        }

        /// <summary>
        /// Selects error messages by bit mask: bit i of error_number picks message i. For example,
        /// 5 (binary 101) returns messages 0 and 2. Null messages give an empty list, and a null
        /// number returns the message list itself.
        /// </summary>
        public static List<GlobalVariables.IDMessage> Get_bit_error_ids(GlobalVariables.BIT bit, int? error_number = null)
        {
            var result = new List<GlobalVariables.IDMessage>();
            long mask_bit = 1;
            if (bit.Error_messages == null) return result;
            if (error_number == null) return bit.Error_messages;
            for (var i = 0; i < bit.Error_messages.Count; i++)
            {
                if ((error_number & mask_bit) != 0) result.Add(bit.Error_messages[i]);
                mask_bit <<= 1;
            }

            return result;
        }


    }
}
