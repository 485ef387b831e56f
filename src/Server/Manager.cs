/*
 * Acts as a static hub that holds the device API objects, the robot polling settings and the
 * shared state, and runs request-and-wait exchanges with the robot. The static constructor creates
 * the Prism event aggregator, starts the connection and background-task threads, assigns defaults
 * and prepares local folders and settings. Most robot enable methods follow one convention: a flag
 * switches periodic work on and starts its stopwatch, -1 restores a default interval, 0 performs
 * the action once right away, and any other value becomes the new interval. Robot reads mostly
 * reset a RobotAPI wait handle, send a request, wait with a timeout, read the answer from
 * Robot_api.Response_info and publish an event. Robot_api is not assigned here, so it must be set
 * before any of the robot methods run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Diagnostics;
using System.Linq;


using Server.Events;
using Prism.Events;


namespace Server
{
    public static partial class Manager
    {
        #region Constanc
        /// <summary>
        /// Timeouts passed to WaitOne, so they are in milliseconds: 200 for a single parameter or
        /// analog read, 500 for telemetry and the parameter-count query, and 1000 for each EEPROM
        /// batch and, by default, each EEPROM string.
        /// </summary>
        public const int TIME_FOR_ROBOT_RESPONSE = 200;
        public const int SHORT_TIME_FOR_ROBOT_RESPONSE = 500;
        public const int LONG_TIME_FOR_ROBOT_RESPONSE = 1000;
        public const int MAX_LOST_CONNECTION_TO_ROBOT = 7;
        /// <summary>
        /// Defaults chosen by Robot_check_connection when it is given -1: the first two apply while
        /// connected (local or Http_client) and the third applies while disconnected.
        /// </summary>
        const int ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME = 2000;
        const int ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME_REMOTE_ACCESS = 2000;
        const int ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME = 100;
        /// <summary>
        /// Defaults restored by the matching enable methods when they are given -1.
        /// </summary>
        const int ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME = 10000;
        const int ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME = 60000;
        const int ROBOT_TELEMETRY_DEFAULT_TIME = 250;
        const int ROBOT_ANALOG_DATA_DEFAULT_TIME = 200;
        const int ROBOT_GET_MESSAGES_DEFAULT_TIME = 5000;
        #endregion


        #region Properties

        /// <summary>
        /// Set to Robotools in the static constructor.
        /// </summary>
        public static GlobalVariables.ClientType Client_type;

        public static int  Project_id;

        public static GlobalVariables.UserType User_type;

        /// <summary>
        /// Neither this state nor the retry limit below is read by any of the methods shown.
        /// </summary>
        static GlobalVariables.BackgroundThreadState Background_thread_state;

        static List<GlobalVariables.BackgroundThreadState> Un_handeled_background_thread_state;

        static int Backgrownd_thread_state_max_retry = 20;

        static string Start_application_date_time;

        static List<string> Notification_messages;

        static List<string> Log_file_messages;

        static string App_name;

        public static string App_version;

        public static GlobalVariables.DealerInfoType Dealer_info;

        static string Log_file_last_row;

        #region API Members

        /// <summary>
        /// One slot per DeviceType, indexed by (int)DeviceType, so the array length follows the
        /// largest enum value; the slots start out null.
        /// </summary>
        public static DeviceTypeAPI[] Devices;

        public static GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType, GlobalVariables.RobotType, List<GlobalVariables.ApiMessageCommandType>> Api_messages;

        /// <summary>
        /// Not assigned in the static constructor; every robot method below dereferences it.
        /// </summary>
        public static RobotAPI Robot_api;

        /// <summary>
        /// Is_connected on this object decides whether most robot requests are sent at all.
        /// </summary>
        public static GlobalVariables.RobotInfoType Robot_info;

        public static AteAPI Ate_api;

        public static DockingStationAPI Docking_station_api;

        public static MultimeterAPI Multimeter_api;

        public static Stopwatch Debuger_stopwatch;

        static Thread Connection_handler_thread;

        static Thread Background_tasks_handler_thread;

        /// <summary>
        /// Created unsignaled. Robot_enable_periodic_communication sets it when its argument is
        /// true and resets it when the argument is false.
        /// </summary>
        static ManualResetEvent Robot_connection_thread_pause_event;

        /// <summary>
        /// Starts signaled and is set again by Robot_enable_get_settings.
        /// </summary>
        static ManualResetEvent Robot_background_thread_pause_event;

        static ManualResetEvent Client_up_pause_event;

        public static AutoResetEvent Close_app_auto_reset_event;

        /// <summary>
        /// Stores the disable_time value given to Robot_enable_periodic_communication.
        /// </summary>
        public static int Robot_connection_thread_delay_time;

        public static string Ble_selected_device;
        public static bool Ble_dongle_driver_install;

        public static bool Wait_for_user_response;

        public static bool Wait_for_bit_result;

        public static bool Wait_for_production_procedure_result;

        public static bool Bit_time_out_reached;

        public static bool Is_bit_test;

        /// <summary>
        /// Reset to all_ports in the constructor and on every Set_connection_type call.
        /// </summary>
        static GlobalVariables.SearchRobotComPortMode Search_mode;
        #endregion

        public static int Check_ftp_connection_timeout;

        const int MAX_FTP_CONNECTION_TIMEOUT = 5;

        #region Mail Members

        public static List<GlobalVariables.MailConfigurationType> Mails_configuration;

        public static GlobalVariables.MailConfigurationType Selected_mail_configuration;
        public static MailAPI Send_feedback_mail_api;

        public static List<GlobalVariables.RobotoolsTranslateUserType> Robotools_translate_users;
        #endregion

        public static IEventAggregator EventAggregator;


        #region Database
        /// <summary>
        /// The lists and flags in this region are created or defaulted in the constructor;
        /// Stm_files_exist starts true.
        /// </summary>
        public static DatabaseAPI Database_api;
        public static string Application_local_folder_path;
        public static string Http_server_folder_path;
        public static string Ftp_server_folder_path;
        static List<GlobalVariables.DbTablesType> Db_tables_to_backup;
        static List<GlobalVariables.DbTablesType> Db_store_procedures_to_backup;
        static List<GlobalVariables.DbTablesType> Db_user_defined_tables_to_backup;
        static List<GlobalVariables.DbTablesType> Db_local_db_tables_to_upload;
        static List<GlobalVariables.HttpParamType> Http_server_dns_list;
        static List<GlobalVariables.FtpParamType> Ftp_server_dns_list;
        static List<GlobalVariables.SqlParamType> Sql_server_dns_list;
        static GlobalVariables.SqlParamType Local_sql_server_path;
        static List<string> Folders_to_download_from_remote_server;
        public static Dictionary<string, string> Remote_server_files_to_download;
        public static bool Stm_files_exist;
        public static bool Local_db_tamplates_exist;
        const int RENEW_COMMUNICATION_RETRY_MAX = 3;
        const int RENEW_COMMUNICATION_TIME_INTERVAL = 30000;
        public static bool Network_connection;
        public static bool Work_offline;
        public static int Renew_communication_retry;
        public static bool Remote_files_server_connection;
        public static bool Remote_sql_server_connection;
        public static bool Local_sql_server_connection;
        public static bool Priotity_connection;
        static Stopwatch Renew_network_communication_stopwatch;

        public static List<string> Local_Database_files_to_create;
        public static List<GlobalVariables.LocalDatabaseBackupType> Remote_sql_server_tables_to_backup;
        public static List<GlobalVariables.LocalDatabaseBackupType> Remote_sql_server_stored_procedures_to_backup;
        public static List<GlobalVariables.LocalDatabaseBackupType> Remote_sql_server_user_defined_tables_to_backup;
        public static List<GlobalVariables.LocalDatabaseBackupType> Local_sql_server_tables_to_upload;
        #endregion

        /// <summary>
        /// Excel debug state; Excel_file_empty starts true.
        /// </summary>
        static ExcelAPI Debug_excel;
        static DataTable Debug_user_selection_table;
        static Dictionary <string, int> Sheets_name;

        public static List<GlobalVariables.DebugInfoType>Debug_selection_data_to_save;
        public static bool Excel_file_empty;
        public static bool Enable_excel_file;
        public static bool Debug_auto_start_enable;
        public static bool Debug_show_params_window;
        public static bool Debug_show_raw_data_window;
        public static bool Debug_show_selection_window;
        public static bool Debug_show_graph_window;
        static string software_version_local_full_path;

        public static string last_mainboard_serial;

        static List<String> Robot_messages;
        static List<String> Robot_system_failures;
        static List<String> Robot_stop_resons;

        public static bool Search_robot_enable;
        /// <summary>
        /// Periodic-task switches, each written by its own enable method; all start false except
        /// telemetry and analog data, which are not assigned in the constructor.
        /// </summary>
        public static bool Robot_connector_keep_alive_enable;
        public static bool Robot_reset_sleep_counter_enable;
        public static bool Robot_connection_enable;
        public static bool Robot_telemetry_enable;
        public static bool Robot_analog_data_enable;
        public static bool Robot_get_eeprom_params_enable;
        public static bool Robot_get_eeprom_strings_enable;
        public static bool Robot_get_setting_enable;
        public static bool Robot_get_debug_enable;
        public static bool Robot_get_messages_enable;

        /// <summary>
        /// Intervals that pair with the stopwatches below. The check-connection, keep-alive and
        /// sleep-counter intervals get defaults in the constructor, while the others are set only
        /// by their enable methods.
        /// </summary>
        public static int Robot_Check_connection_time;
        public static int Robot_connector_keep_alive_time;
        public static int Robot_reset_sleep_counter_time;
        public static int Robot_get_messages_time;
        public static int Robot_telemetry_time;
        public static int Robot_analog_data_time;

        public static bool Robot_sleep_mode_enable;

        public static bool Download_ble_files_success;

        static List<String> Search_robot_com_ports;

        /// <summary>
        /// Starts at zero in the constructor.
        /// </summary>
        static int robot_lost_connection;

        /// <summary>
        /// The enable methods start these but never stop or reset them, so turning a task off
        /// leaves its stopwatch running.
        /// </summary>
        static Stopwatch check_connection_stopwatch;
        static Stopwatch keep_alive_connector_connection_stopwatch;
        static Stopwatch reset_sleep_counter_stopwatch;
        static Stopwatch telemetry_connection_stopwatch;
        static Stopwatch analog_reading_connection_stopwatch;
        static Stopwatch get_robot_messages_stopwatch;

        /// <summary>
        /// Managed id of the thread that ran the static constructor, which is the first thread to
        /// touch Manager.
        /// </summary>
        public static int main_thread_id;
        #endregion

        /// <summary>
        /// Runs once, on the first access to Manager, so every field default below is in place
        /// before any public member returns.
        /// </summary>
        static Manager()
        {
            #region Build Prism EventAggregator
            // Created first, because later calls in this constructor may publish through it.
            EventAggregator = new EventAggregator();
            #endregion

            #region
            // Both worker threads are background threads, so they do not keep the process alive,
            // and they begin running here while this constructor goes on assigning the defaults
            // below.
            Connection_handler_thread = new Thread(() => Connection_handler()){ IsBackground = true, Name= "Manager connection thread" };
            Connection_handler_thread.Start();
            Background_tasks_handler_thread = new Thread(() => Background_tasks_handler()) { IsBackground = true, Name="Manager Background thread" };
            Background_tasks_handler_thread.Start();
            #endregion

            #region Set default values
            Client_type = GlobalVariables.ClientType.Robotools;
            App_name = string.Empty;
            // Year-first, zero-padded format down to ten-thousandths of a second, so sorting these
            // strings as text matches the order in time.
            Start_application_date_time = DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss.ffff");
            Log_file_messages = new List<string>();

            // Each event is built signaled and some are reset straight away. The net starting
            // states are: connection pause unsignaled, background pause signaled, client-up
            // unsignaled.
            Robot_connection_thread_pause_event = new ManualResetEvent(true);
            Robot_background_thread_pause_event = new ManualResetEvent(true);
            Robot_connection_thread_pause_event.Reset();
            Client_up_pause_event = new ManualResetEvent(true);
            // Built signaled, then reset, so the first WaitOne on it blocks until something sets
            // it.
            Close_app_auto_reset_event = new AutoResetEvent(true);
            Close_app_auto_reset_event.Reset();
            Client_up_pause_event.Reset();

            check_connection_stopwatch = new Stopwatch();
            keep_alive_connector_connection_stopwatch = new Stopwatch();
            reset_sleep_counter_stopwatch = new Stopwatch();
            telemetry_connection_stopwatch = new Stopwatch();
            analog_reading_connection_stopwatch = new Stopwatch();
            Debuger_stopwatch = new Stopwatch();
            Renew_network_communication_stopwatch = new Stopwatch();
            get_robot_messages_stopwatch = new Stopwatch();

            Stm_files_exist = true;

            Search_robot_enable = false;
            Robot_connector_keep_alive_enable = false;
            Robot_reset_sleep_counter_enable = false;
            Robot_connection_enable = false;

            Robot_get_eeprom_params_enable = false;
            Robot_get_eeprom_strings_enable = false;
            Robot_get_setting_enable = false;
            Robot_get_debug_enable = false;
            Robot_get_messages_enable = false;

            Download_ble_files_success = true;

            Search_mode = GlobalVariables.SearchRobotComPortMode.all_ports;

            main_thread_id = Thread.CurrentThread.ManagedThreadId;

            Remote_server_files_to_download = new Dictionary<string, string>();

            Local_Database_files_to_create = new List<string>();
            Remote_sql_server_tables_to_backup = new List<GlobalVariables.LocalDatabaseBackupType>();
            Remote_sql_server_stored_procedures_to_backup = new List<GlobalVariables.LocalDatabaseBackupType>();
            Remote_sql_server_user_defined_tables_to_backup = new List<GlobalVariables.LocalDatabaseBackupType>();
            Local_sql_server_tables_to_upload = new List<GlobalVariables.LocalDatabaseBackupType>();
            Renew_communication_retry = 0;

            // Starts with the connected-state interval, even though no robot is connected yet.
            Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME;
            Robot_connector_keep_alive_time = ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME;
            Robot_reset_sleep_counter_time = ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME;
            robot_lost_connection = 0;

            // Null means no mainboard serial has been recorded yet.
            last_mainboard_serial = null;
            Clear_notification();
            #endregion

            Excel_file_empty = true;
            Check_ftp_connection_timeout = 0;

            #region Devices

            Api_messages = new GlobalVariables.TwoKeyDictionary<GlobalVariables.DeviceType, GlobalVariables.RobotType, List<GlobalVariables.ApiMessageCommandType>>();

            // One slot for each DeviceType value, indexed by casting a DeviceType to int.
            Devices = new DeviceTypeAPI[(int)Enum.GetValues(typeof(GlobalVariables.DeviceType)).Cast<int>().Max() + 1];

            Robot_info = new GlobalVariables.RobotInfoType();

            Ble_selected_device = string.Empty;
            // Starts true, while the BIT and production-procedure waits start false.
            Wait_for_user_response = true;
            Wait_for_bit_result = false;
            Wait_for_production_procedure_result = false;
            Is_bit_test = false;
            Search_robot_com_ports = new List<string>();
            #endregion

            #region Init env

            // Local folders are checked first, then user settings and dealer info are loaded, and
            // only then are the server settings read.
            Validate_local_Folders();

            Check_for_user_setting_exist();
            Load_dealer_info();

            #endregion

            GlobalVariables.Server_settings = Get_server_settings_info();
            GlobalVariables.New_translation_keys = new List<GlobalVariables.TranslationRowType>();

            // Sensor state keyed by an int id.
            GlobalVariables.RobotState.Robot_sensors_state = new Dictionary<int, double>();
        }


        #region Public methods

        /// <summary>
        /// check_connection_enable only writes the flag and, when true, starts the stopwatch; false
        /// does not stop it. The interval is handled separately: -1 picks a default from the
        /// connection state, 0 runs one check now, and any other value becomes the interval.
        /// </summary>
        public static void Robot_check_connection(bool check_connection_enable, int check_connection_time = -1)
        {
            Robot_connection_enable = check_connection_enable;
            if (check_connection_enable)
            {
                check_connection_stopwatch.Start();
            }
            if (check_connection_time == -1)
            {
                // Connected over Http_client gives 2000 and any other connected link also gives
                // 2000. While disconnected the interval drops to 100.
                if (Robot_info.Is_connected)
                {
                    // Only reached while connected, and it needs Robot_api to be set.
                    if (Robot_api.Get_robot_connection_type() == GlobalVariables.ConnectionType.Http_client)
                    {
                        Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME_REMOTE_ACCESS;
                    }
                    else
                    {
                        Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME;
                    }
                }
                else
                {
                    Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME;
                }
            }
            else if (check_connection_time == 0)
            {
                // The immediate check asks for the robot type with a 500 ms wait; a None answer
                // marks the robot type as None. It leaves the stored interval unchanged.
                if (Robot_get_type(true, SHORT_TIME_FOR_ROBOT_RESPONSE) == GlobalVariables.RobotType.None)
                {
                    Set_robot_type(GlobalVariables.RobotType.None);
                }
            }
            else
            {
                Robot_Check_connection_time = check_connection_time;
            }
        }

        /// <summary>
        /// true signals the connection pause event and false resets it. The delay is stored in both
        /// cases, so a call with the default of 0 clears any earlier delay.
        /// </summary>
        public static void Robot_enable_periodic_communication(bool robot_communication_disable, int disable_time=0)
        {
            if (robot_communication_disable)
            {
                Robot_connection_thread_pause_event.Set();
            }
            else
            {
                Robot_connection_thread_pause_event.Reset();
            }
            Robot_connection_thread_delay_time = disable_time;
        }
        /// <summary>
        /// -1 restores 10000, 0 sends one keep-alive to the robot now without changing the
        /// interval, and any other value becomes the interval.
        /// </summary>
        public static void Robot_enable_keep_alive(bool connector_keep_alive_enable, int connector_keep_alive_time = -1)
        {
            Robot_connector_keep_alive_enable = connector_keep_alive_enable;
            if (connector_keep_alive_enable)
            {
                keep_alive_connector_connection_stopwatch.Start();
            }
            if (connector_keep_alive_time == -1)
            {
                Robot_connector_keep_alive_time = ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME;
            }
            else if (connector_keep_alive_time == 0)
            {
                Robot_api.Robot_connector_keep_alive();
            }
            else
            {
                Robot_connector_keep_alive_time = connector_keep_alive_time;
            }
        }
        /// <summary>
        /// Same convention as keep-alive: -1 restores 60000, 0 resets the robot's sleep counter
        /// once, and other values set the interval.
        /// </summary>
        public static void Robot_reset_sleep_counter(bool reset_sleep_enable, int reset_sleep_time = -1)
        {
            Robot_reset_sleep_counter_enable = reset_sleep_enable;
            if (reset_sleep_enable)
            {
                reset_sleep_counter_stopwatch.Start();
            }
            if (reset_sleep_time == -1)
            {
                Robot_reset_sleep_counter_time = ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME;
            }
            else if (reset_sleep_time == 0)
            {
                Robot_api.Robot_reset_sleep_counter();
            }
            else
            {
                Robot_reset_sleep_counter_time = reset_sleep_time;
            }
        }

        /// <summary>
        /// A null flag leaves Robot_telemetry_enable as it is, so the interval alone can be
        /// changed. A time of 0 runs one Get_robot_telemetry call, and its result is discarded.
        /// </summary>
        public static void Robot_enable_telemetry(bool? telemetry_enable = null, int telemetry_time = -1)
        {
            if (telemetry_enable != null)
            {
                Robot_telemetry_enable = (bool)telemetry_enable;
                if ((bool)telemetry_enable)
                {
                    telemetry_connection_stopwatch.Start();
                }
            }
            if (telemetry_time == -1)
            {
                Robot_telemetry_time = ROBOT_TELEMETRY_DEFAULT_TIME;
            }
            else if (telemetry_time == 0)
            {
                Get_robot_telemetry();
            }
            else
            {
                Robot_telemetry_time = telemetry_time;
            }
        }

        /// <summary>
        /// -1 restores 200, 0 fetches and publishes analog data once, and other values set the
        /// interval.
        /// </summary>
        public static void Robot_enable_analog_data(bool analog_data_enable, int analog_data_time = -1)
        {
            Robot_analog_data_enable = analog_data_enable;
            if (analog_data_enable)
            {
                analog_reading_connection_stopwatch.Start();
            }
            if (analog_data_time == -1)
            {
                Robot_analog_data_time = ROBOT_ANALOG_DATA_DEFAULT_TIME;
            }
            else if (analog_data_time == 0)
            {
                Get_robot_analog_data();
            }
            else
            {
                Robot_analog_data_time = analog_data_time;
            }
        }

        /// <summary>
        /// Only raises the request and signals the background pause event. Get_robot_settings
        /// clears the flag again, and only after strings, default parameters and parameters have
        /// all been read.
        /// </summary>
        public static void Robot_enable_get_settings()
        {
            Robot_get_setting_enable = true;
            Robot_background_thread_pause_event.Set();
        }

        /// <summary>
        /// The event is published even when no robot is connected; the robot is told and the
        /// caller's name is logged only while it is connected.
        /// </summary>
        public static void Robot_debug_enable(bool robot_get_debug_enable, [CallerMemberName] string caller_name = null)
        {
            Robot_get_debug_enable = robot_get_debug_enable;
            Publish(new GeneralEvent(Robot_get_debug_enable, null, null), false);
            if (Robot_info.Is_connected)
            {
                Robot_api.debug_enable_disable(robot_get_debug_enable);
                Add_line_to_log_file("Set Robot Debug Bitmap", "caller_name - " + caller_name + ",Robot Type = " + Robot_info.Robot_type.ToString() + " ,Value = " + robot_get_debug_enable.ToString());
            }
        }

        /// <summary>
        /// The checks run in a different order from the other enable methods (0 before -1), with
        /// the same effect: 0 asks the robot for its user messages once and leaves the interval
        /// alone.
        /// </summary>
        public static void Robot_get_user_messages_enable(bool? robot_get_user_messages_enable = null, int get_user_messages_time = -1)
        {
            if (robot_get_user_messages_enable!=null)
            {
                Robot_get_messages_enable = (bool)robot_get_user_messages_enable;
                if ((bool)robot_get_user_messages_enable)
                {
                    get_robot_messages_stopwatch.Start();
                }
            }
            if (get_user_messages_time == 0)
            {
                Robot_api.Robot_get_user_messages();
            }
            else if (get_user_messages_time == -1)
            {
                Robot_get_messages_time = ROBOT_GET_MESSAGES_DEFAULT_TIME;
            }
            else
            {
                Robot_get_messages_time = get_user_messages_time;
            }
        }

        /// <summary>
        /// The connection type is stored on the chosen device but always passed to Robot_api.
        /// Choosing BLE disconnects the robot's BLE device first. If the cast or the disconnect
        /// throws, the exception is logged and Ble_selected_device keeps its value.
        /// </summary>
        public static void Set_connection_type(GlobalVariables.ConnectionType connection_type, GlobalVariables.DeviceType device_type = GlobalVariables.DeviceType.Robot)
        {
            Devices[(int)device_type].Connection_type = connection_type;
            Robot_api.Set_Connection_Type(Devices[(int)device_type].Connection_type);
            Search_mode = GlobalVariables.SearchRobotComPortMode.all_ports;
            if (connection_type == GlobalVariables.ConnectionType.Ble)
            {
                try
                {
                    if (device_type == GlobalVariables.DeviceType.Robot)
                        ((Devices[(int)device_type] as RobotAPI).Communication_device as BLE).Disconnect();
                    Ble_selected_device = string.Empty;
                }
                catch (Exception ex)
                {
                    Catch_exception(ex, MethodBase.GetCurrentMethod().Name);
                }
            }
            // The port list is refreshed after the type change, so it reflects the new connection
            // type.
            Get_all_ports();
            Add_line_to_log_file("Set Connection Type", connection_type.ToString());

            //***************** SAVE laste Connection ********************//
            Server.Properties.Settings.Default.User_connection_type = connection_type.GetHashCode();
            // GetHashCode on an int-backed enum gives its numeric value. Get_connection_type casts
            // this stored number back when the device slot is still null.
            Server.Properties.Settings.Default.Save();
            Server.Properties.Settings.Default.Upgrade();
        }

        /// <summary>
        /// Falls back to the persisted setting while Devices has no object for that type. For that
        /// case, the log text is "NULL" followed directly by the stored number.
        /// </summary>
        public static GlobalVariables.ConnectionType Get_connection_type(GlobalVariables.DeviceType device_type = GlobalVariables.DeviceType.Robot)
        {
            Add_line_to_log_file("Get Connection Type", (Devices[(int)device_type] != null) ? Devices[(int)device_type].Connection_type.ToString() : "NULL" + Server.Properties.Settings.Default.User_connection_type.ToString());
            if (Devices[(int)device_type] != null)
                return (Devices[(int)device_type].Connection_type);
            else return (GlobalVariables.ConnectionType)Server.Properties.Settings.Default.User_connection_type;
        }

        #region API version functions

        public static string Get_robot_eeprom_string_value_by_id(int parameter_id)
        {

            // Reads the cached reply to the last Eeprom_string_get request; no request is sent,
            // and an id outside the cached parameters throws.
            return Robot_api.Response_info[Get_api_message_id("Eeprom_string_get")].api_parameters[parameter_id].parameter_string;
        }

        /// <summary>
        /// Gives the robot two tries and returns -1 when neither one is answered within the
        /// timeout.
        /// </summary>
        public static long Get_robot_eeprom_parameter_value_by_index(short param_index,bool get_default=false)
        {
            if (Get_robot_eeprom_parameter_by_index(param_index,2, get_default))
            {
                // Read from the static field that the RobotAPI reply handler fills, not from
                // Response_info.
                return RobotAPI.Requested_eeprom_param_value;
            }
            return (-1);
        }


        /// <summary>
        /// Each try resets Eeprom_params_received before sending, so an earlier signal cannot count
        /// as this answer. A max_retries of 0 or less sends nothing and returns false.
        /// </summary>
        public static bool Get_robot_eeprom_parameter_by_index(short param_index ,int max_retries=2, bool get_default=false)
        {
            bool return_valid = false;
            while (!return_valid && max_retries > 0)
            {
                Robot_api.Eeprom_params_received.Reset();
                if (get_default)
                    Robot_api.Robot_get_eeprom_default_param(param_index);
                else
                    Robot_api.Robot_get_eeprom_param(param_index);
                // Waits 200 ms per try. Success publishes the value with its name, or an empty
                // name when the name table has no entry for the index.
                if (Robot_api.Eeprom_params_received.WaitOne(TIME_FOR_ROBOT_RESPONSE))
                {
                    string param_name = Get_robot_eeprom_param_names().ContainsKey(param_index) ? Get_robot_eeprom_param_names()[param_index] : string.Empty;
                    Publish(new EepromParameterResponseEvent(param_index, RobotAPI.Requested_eeprom_param_value, param_name), false);
                    
                    return_valid = true;
                    break;
                }
                // Only failed waits reach this line, because success leaves the loop with break.
                max_retries--;
            }
            return return_valid;
        }

        /// <summary>
        /// wait_for_param_recive is accepted but not used; batch waits always use 1000 ms.
        /// get_default_params selects both the request message and which field of
        /// Eeprom_param_values is filled.
        /// </summary>
        public static bool Get_robot_eeprom_parameters(bool get_default_params=false,short first_param_index=0,short last_param_index=-1, int max_retries=20,int wait_for_param_recive=TIME_FOR_ROBOT_RESPONSE)
        {
            bool valid = true;
            short number_of_params_received = 0;

            // Starts as the caller's last index and, when that is -1, is replaced below by the
            // parameter count.
            short number_of_params_to_get = last_param_index;
            int n_retry = max_retries;

            Add_line_to_log_file("Get EEprom Param", "Start, get default = " + get_default_params.ToString());
            // -1 asks the robot how many parameters it has. If there is no answer within 500 ms,
            // the number of ids up to the largest EepromParameterId value is used instead, and
            // Number_of_eeproms_in_robot is left as it was.
            if (last_param_index == -1)
            {
                // Waits for the answer to this request itself: the shared Api_params_returned is
                // also released by the periodic telemetry answers.
                if (Robot_miscellaneous("eeprom_param_id_number", null, true, SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    // Parameter 0 of the reply is not used here: the count sits at the position of
                    // eeprom_param_number within MiscellaneousEepromParameterType.
                    number_of_params_to_get = (short)Robot_api.Response_info[Get_api_message_id("Miscellaneous")].api_parameters[Get_index_of_enum_value("MiscellaneousEepromParameterType", "eeprom_param_number")].parameter;
                    
                    GlobalVariables.Number_of_eeproms_in_robot = number_of_params_to_get;
                }
                else
                {
                    number_of_params_to_get = (short)(Get_max_value_of_enum("EepromParameterId") + 1);
                }
            }
            // This message id is also the key under which the reply appears in Response_info.
            int api_message_id = Get_api_message_id("eeprom_params_get");
            if (get_default_params)
            {
                api_message_id = Get_api_message_id("eeprom_default_params_get");
            }
            // Loop until (total - first) values have arrived or the retries run out. A timeout or a
            // short reply each cost one retry.
            while ((number_of_params_received < number_of_params_to_get - first_param_index) && (n_retry != 0))
            {
                // Batches of 35. With 80 parameters and first 0, the requests start at 0, 35 and
                // 70, with third arguments 35, 70 and 80, since the value is capped at the total.
                short number_of_params_requested = (short)Math.Min(number_of_params_received + 35, number_of_params_to_get);
                // Reset before every batch, so a late answer to the previous batch cannot satisfy
                // this wait.
                Robot_api.Eeprom_params_received.Reset();
                Robot_api.Robot_get_eeprom_params(api_message_id, (short)(first_param_index + number_of_params_received), number_of_params_requested, get_default_params, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                if (Robot_api.Eeprom_params_received.WaitOne(LONG_TIME_FOR_ROBOT_RESPONSE))
                {
                    // Reply layout: parameter 0 holds how many values follow, and the values sit
                    // at positions 1 to n.
                    int number_of_params_in_this_message = (int)Robot_api.Response_info[api_message_id].api_parameters[0].parameter;
                    
                    // Remote-access sessions get a progress event per batch, showing
                    // requested/total.
                    if (Devices[0].Connection_type == GlobalVariables.ConnectionType.Http_client)
                    {

                        string text = get_default_params?"Get EEprom Default Param: ":"Get EEprom Param: ";
                        Publish(new RemoteAccessEvent(Robot_api.Communication_device.Is_open(), "", 0, "", true, text + number_of_params_requested.ToString() + "\\" + number_of_params_to_get.ToString(), number_of_params_to_get, number_of_params_requested), false);
                    }

                    // A partial reply still costs a retry, but the values that did arrive are
                    // stored, and the next request starts after them.
                    if (number_of_params_in_this_message < (number_of_params_requested - number_of_params_received))
                    {
                        n_retry--;
                    }
                    for (int parameter_index = 0; parameter_index < number_of_params_in_this_message; parameter_index++)
                    {
                        // Values are matched by Parameter_id, not by list position. Ids with no
                        // entry in Eeprom_param_values are dropped, but they still count as
                        // received.
                        int p_value = (int)Robot_api.Response_info[api_message_id].api_parameters[parameter_index + 1].parameter;
                        int eeprom_param_index = GlobalVariables.Eeprom_param_values.FindIndex(x => x.Parameter_id == (first_param_index + number_of_params_received + parameter_index));
                        if (eeprom_param_index != -1)
                        {
                            if (get_default_params)
                            {
                                GlobalVariables.Eeprom_param_values[eeprom_param_index].Parameter_default_value = p_value;
                            }
                            else
                            {
                                GlobalVariables.Eeprom_param_values[eeprom_param_index].Parameter_value = p_value;
                            }
                        }
                    }
                    number_of_params_received += (short)number_of_params_in_this_message;
                    // A short pause between batches.
                    Thread.Sleep(20);
                }
                else
                {
                    n_retry--;
                }
            }

            // Same bound as the loop: success needs (total - first) values.
            if (number_of_params_received >= (number_of_params_to_get - first_param_index))
                valid = true;
            else valid = false;
            Add_line_to_log_file("Get EEprom String", "Get Param Finish - " + valid.ToString());
            return valid;
        }


        /// <summary>
        /// Takes no action unless a robot is connected. Reads the strings, then the default
        /// parameters, then the current parameters, with 30 ms gaps, and saves user settings
        /// whatever the outcome.
        /// </summary>
        private static void Get_robot_settings(int wait_for_param_recive = TIME_FOR_ROBOT_RESPONSE, int wait_for_string_recive = LONG_TIME_FOR_ROBOT_RESPONSE)
        {

            if (!Robot_info.Is_connected)
                return;


            // Cleared first, so the opening event and any reader during the read see the settings
            // as incomplete.
            GlobalVariables.Received_all_robot_settings = false;
            int max_string = Get_max_value_of_enum("EepromStringId");


            // The two trailing flags mark this as the start event; the closing event below passes
            // false in the last slot.
            Publish(new EepromParametersResponseEvent(Robot_api.Response_info, GlobalVariables.Eeprom_param_values, GlobalVariables.Received_all_robot_settings, true, true), false);
            Thread.Sleep(30);
            // The string read covers every index up to the highest EepromStringId value.
            bool strings_valid = Get_robot_eeprom_strings(0, max_string, wait_for_string_recive);
            Thread.Sleep(30);
            // A last index of -1 makes each parameter read first ask the robot how many parameters
            // it has.
            bool default_params_valid = Get_robot_eeprom_parameters(true, 0, -1, 20, wait_for_param_recive);
            Thread.Sleep(30);
            bool params_valid = Get_robot_eeprom_parameters(false, 0, -1, 20, wait_for_param_recive);
            Thread.Sleep(30);
            Save_user_setting();
            // A failure in any of the three reads leaves Robot_get_setting_enable set, so the
            // request stays pending.
            if (strings_valid && params_valid && default_params_valid)
            {
                GlobalVariables.Received_all_robot_settings = true;
                Robot_get_setting_enable = false;
            }
            Publish(new EepromParametersResponseEvent(Robot_api.Response_info, GlobalVariables.Eeprom_param_values, GlobalVariables.Received_all_robot_settings, true, false), false);
        }

        /// <summary>
        /// The event is published whether or not the 200 ms wait succeeded, so after a timeout it
        /// carries whatever Response_info already held.
        /// </summary>
        private static void Get_robot_analog_data()
        {
            Robot_api.Api_params_returned.Reset();
            Robot_api.Robot_get_analog_data();
            Robot_api.Api_params_returned.WaitOne(TIME_FOR_ROBOT_RESPONSE);
            Publish(new AnalogDataResponseEvent(Robot_api.Response_info, GlobalVariables.Analog_data_dictionary), false);
        }

        /// <summary>
        /// Without a refresh this returns the cached telemetry value. With a refresh it makes up to
        /// 10 telemetry requests and returns -1 if none succeeds. The index counts positions in the
        /// telemetry reply's parameters.
        /// </summary>
        public static long Get_robot_telemetry_by_index(int index, bool send_new_request_to_robot=false)
        {
            if (send_new_request_to_robot)
            {
                int i = 0;
                while (i < 10 && !Get_robot_telemetry())
                {
                    i++;
                }
                // i reaches 10 only when all ten attempts failed; a success stops the loop
                // earlier.
                if (i == 10)
                {
                    return (-1);
                }
            }
            return Robot_api.Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[index].parameter;
        }

        /// <summary>
        /// Returns false with no request when disconnected, and false on a 500 ms timeout. It
        /// returns true only after the reply has been parsed and the event published.
        /// </summary>
        public static bool Get_robot_telemetry()
        {
            if (Robot_info.Is_connected)
            {
                Robot_api.Api_params_returned.Reset();
                Robot_api.Robot_get_telemetry();
                if (Robot_api.Api_params_returned.WaitOne(SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    try
                    {
                        // Reads the telemetry reply from Response_info slot 2. A missing
                        // dictionary key or an out-of-range index throws, and the catch turns that
                        // into false without publishing.
                        Robot_info.Software_test_id = (int)Robot_api.Response_info[2].api_parameters[GlobalVariables.Telemetry_data_dictionary["software_version_test_id"]].parameter;
                        Publish(new TelemetryResponseEvent(Robot_api.Response_info, GlobalVariables.Telemetry_data_dictionary), false);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Asks for each string index one at a time, checking that the reply carries the same id.
        /// Afterwards it copies the robot serial number from the cached replies into Robot_info.
        /// </summary>
        private static bool Get_robot_eeprom_strings(int first_string_index = 0, int last_string_index = -1, int wait_for_string_recive = LONG_TIME_FOR_ROBOT_RESPONSE)
        {
            Add_line_to_log_file("Get EEprom String", "Start");
            bool valid = true;
            // -1 means up to and including the highest EepromStringId value.
            if (last_string_index == -1)
            {
                last_string_index = Get_max_value_of_enum("EepromStringId");
            }
            for (int string_index = first_string_index; string_index <= last_string_index; string_index++)
            {
                // The first request plus up to 4 resends per index; the loop condition waits once
                // more after the last resend.
                int n_try_per_index = 4;
                // Losing the connection ends the loop early, so valid reflects only the indexes
                // tried so far.
                if (!Robot_info.Is_connected)
                {
                    break;
                }

                Robot_api.Api_params_returned.Reset();
                Robot_api.Robot_get_eeprom_string(string_index, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                // A timeout or an answer for a different index both trigger a resend. The wait
                // runs before the try count is checked, so every resend gets its own full wait.
                while ((!Robot_api.Api_params_returned.WaitOne(wait_for_string_recive) || (Robot_api.Received_string_id != string_index)) && (n_try_per_index > 0))
                {
                    Robot_api.Api_params_returned.Reset();
                    Robot_api.Robot_get_eeprom_string(string_index, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                    n_try_per_index--;
                }

                // Remote-access sessions get a per-index progress event, index/last.
                if (Devices[0].Connection_type == GlobalVariables.ConnectionType.Http_client)
                {
                    Publish(new RemoteAccessEvent(Robot_api.Communication_device.Is_open(), "", 0, "", true, "Recive EEprom Strings: " + string_index.ToString() + "/" + last_string_index.ToString(), last_string_index, string_index), false);

                }
                // With the resends used up, the index failed unless the answer to the last resend
                // came in; the loop goes on with the next index.
                if (n_try_per_index == 0 && (!Robot_api.Api_params_returned.WaitOne(0) || Robot_api.Received_string_id != string_index))
                {
                    Add_line_to_log_file("Get EEprom string", "Get string number " + string_index.ToString() + " - Fail");
                    valid = false;
                }
            }
            try
            {
                // The serial number comes from the cached Eeprom_string_get reply, at the position
                // given by the string dictionary. A lookup failure is logged and caught and does
                // not change valid.
                Robot_info.Robot_serial_number = Robot_api.Response_info[Get_api_message_id("Eeprom_string_get")].api_parameters[GlobalVariables.Eeprom_string_dictionary["API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER"]].parameter_string;
                Publish(new EepromStringResponseEvent(Robot_api.Response_info, GlobalVariables.Eeprom_string_dictionary, valid), false);
                Add_line_to_log_file("Get Robot Serial", Robot_info.Robot_serial_number);
            }
            catch (Exception ex)
            {
                Add_line_to_log_file("Get Robot Serial Failed", Robot_info.Robot_serial_number);
                Catch_exception(ex, MethodBase.GetCurrentMethod().Name);
            }
            Add_line_to_log_file("Get EEprom String", "Get String Finish - " + valid.ToString());
            return valid;
        }

        /// <summary>
        /// Null while disconnected, so callers can test the result for null instead of checking
        /// Is_connected.
        /// </summary>
        public static GlobalVariables.RobotInfoType Get_robot_info()
        {
            if (Robot_info.Is_connected)
                return Robot_info;
            else return null;
        }

        public static int Get_robot_configuration()
        {
            return Robot_info.Robot_configuration;
        }

        /// <summary>
        /// Sends the request only; this method does not wait for or read the answer.
        /// </summary>
        public static void Get_robot_debug_misc_bitmap()
        {
            Robot_api.Robot_get_debug_misc_bitmap();
        }

        /// <summary>
        /// Uses reflection: it takes the nested ApiMessageId enum of the runtime type held in
        /// Devices for this device and parses the name. A name missing from that enum makes
        /// Enum.Parse throw.
        /// </summary>
        public static int Get_api_message_id(string name, GlobalVariables.DeviceType device_type = GlobalVariables.DeviceType.Robot)
        {
            return (int)Enum.Parse(Type.GetType(Devices[device_type.GetHashCode()].GetType().FullName + "+" + "ApiMessageId"), name);
        }
        /// <summary>
        /// The reverse lookup gives the enum member name for a numeric id, or null when no member
        /// has that value.
        /// </summary>
        public static string Get_api_message_id(int value, GlobalVariables.DeviceType device_type = GlobalVariables.DeviceType.Robot)
        {
            return Enum.GetName(Type.GetType(Devices[device_type.GetHashCode()].GetType().FullName + "+" + "ApiMessageId"), value);
        }
        /// <summary>
        /// These name tables come straight from Robot_api.
        /// </summary>
        public static Dictionary<int,string> Get_robot_eeprom_param_names()
        {
            return Robot_api.Get_eeprom_param_names();
        }

        public static Dictionary<int, string> Get_robot_eeprom_string_names()
        {
           return Robot_api.Get_eeprom_string_names();
        }

        public static Dictionary<int, string> Get_robot_miscellaneous_names()
        {
            return Robot_api.Get_miscellaneous_names();
        }

        public static Dictionary<int, string> Get_robot_api_messages_names()
        {
            return Robot_api.Get_api_messages_names();
        }

        #endregion


        #endregion

    }
}
