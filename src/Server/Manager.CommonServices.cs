/*
 * Manager's shared services work through static state: Robot_info, Software_version_table, the
 * notification lists and the pending log rows. Get_Software_Update_Event picks the software
 * version row that matches the connected robot, or a chosen ESB when no robot is connected. When
 * it finds a row, it copies that row's file data into Robot_info before callers publish the
 * result. Settings and EEPROM values are written to timestamped CSV files, and Load_robot_settings
 * later feeds them back to the robot with retries. Results and notifications reach listeners
 * through Publish. The remaining helpers handle logging, local folders, zip packing for feedback
 * mail, and reflection over the robot class's nested enums.
 */
using Server.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Server.GlobalVariables;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Casts the communication device to HttpClientDevice and passes all three values on
        /// unchanged, so an omitted argument arrives there as -1. If the device is of another type,
        /// the as-cast gives null and the call throws NullReferenceException.
        /// </summary>
        public static void Set_incoming_timer_interval(int http_server_type = -1, int robot_get_configuration_wait_time = -1, int pull_data_interval = -1)
        {
            (Robot_api.Communication_device as HttpClientDevice).Set_client_setting(http_server_type, robot_get_configuration_wait_time, pull_data_interval);
        }

        /// <summary>
        /// Returns true only when the robot's current Robot_configuration is one of the listed
        /// values. A null or empty list gives false. Get_Software_Update_Event overwrites
        /// Robot_configuration when it matches a row, so the result depends on whether that ran
        /// first.
        /// </summary>
        public static bool Check_robot_validation(List<int> configurations = null, int? software_version = null, int? software_test_version = null, int? api_version = null)
        {
            bool robot_is_valid = false;
            if (configurations != null)
            {
                foreach (int config in configurations)
                {
                    if (config == Robot_info.Robot_configuration)
                        robot_is_valid = true;
                }
            }
            return robot_is_valid;
        }

        /// <summary>
        /// Publishes on the calling thread. Building the event can block for 450 ms on RK robots,
        /// and it may overwrite several Robot_info fields.
        /// </summary>
        public static void Check_for_software_update(string selected_esb = null)
        {
            Publish(Get_Software_Update_Event(selected_esb));
        }
        /// <summary>
        /// Returns four values: is_connect_to_j2, have_update, the error text and the update path.
        /// is_connect_to_j2 stays true whenever no usable version row was found. Only when it ends
        /// false are the row's CRC, memory size, file path and configuration copied into
        /// Robot_info.
        /// </summary>
        public static SoftwareUpdatesEvent Get_Software_Update_Event(string selected_esb = null)
        {
            // The early return leaves Robot_info untouched and skips the RK telemetry read further
            // down.
            if (Software_version_table == null || Software_version_table.Count == 0)
                return new SoftwareUpdatesEvent(true, false, "there is no Connection to the sql server or local DB", "");
            bool is_connect_to_j2 = true, have_update = false;
            string error_to_user = string.Empty, path = string.Empty;
            // Starts as an empty instance rather than null. Each branch that searches the table
            // replaces it with the first matching row, or with null when Find finds none.
            SoftwareVerions software_version = new SoftwareVerions();
            if (Robot_info.Is_connected)
            {
                // With mainboard version 0, the row is found by release id alone, and only the
                // test id is compared afterwards.
                if (Robot_info.Mainboard_version == 0)
                {
                    software_version = Software_version_table.Find(current_version => current_version.software_version_release_id == Robot_info.Software_release_id);

                    // An unknown release id keeps is_connect_to_j2 true, so Robot_info is not
                    // updated.
                    if (software_version == null)
                    {
                        is_connect_to_j2 = true;
                        have_update = false;
                        error_to_user = "Unknown path";
                        path = string.Empty;

                    }
                    else if (Robot_info.Software_test_id != software_version.software_version_test_id)
                    {
                        is_connect_to_j2 = false;
                        have_update = true;
                        error_to_user = string.Empty;

                        // The path is "release.test" taken from the row; for example, release 12
                        // with test 3 gives "12.3".
                        path = software_version.software_version_release_id + "." + software_version.software_version_test_id;
                    }
                    else
                    {
                        is_connect_to_j2 = false;
                        have_update = false;
                        error_to_user = string.Empty;
                        path = string.Empty;
                    }
                }
                else
                {
                   
                    // Holds text about the serial numbers, which is appended to whatever error the
                    // user sees. It stays empty when there is no network connection.
                    string result_messege = string.Empty;
                    if (Network_connection)
                    {
                        // Accepts only ASCII letters, digits and spaces. An empty string also
                        // matches, which is why emptiness is checked separately.
                        Regex serial_pattern = new Regex(@"^[a-zA-Z0-9 ]*$");
                        // The mainboard version is registered through PriorityAPI only when both
                        // serial numbers pass, and the returned text becomes the message. The
                        // robot serial is checked first, so when both serials are bad only
                        // "Invalid Robot Serial Number" is reported.
                        if (Robot_info.Robot_serial_number != string.Empty && serial_pattern.IsMatch(Robot_info.Robot_serial_number) && Robot_info.Mainboard_serial_number != string.Empty)
                            result_messege = API.PriorityAPI.Update_priority_mainboard_version(Robot_info.Robot_serial_number, (int)Robot_info.Robot_type, Robot_info.Mainboard_serial_number, Robot_info.Mainboard_version);
                        else if (Robot_info.Robot_serial_number == string.Empty || !serial_pattern.IsMatch(Robot_info.Robot_serial_number))
                            result_messege = result_messege + "Invalid Robot Serial Number";
                        else result_messege = result_messege + "Invalid Mainboard Serial Number";
                    }

                    // For an enum, GetHashCode gives its underlying value, so rows are matched on
                    // the robot type's number and on the mainboard version being listed in the
                    // row. The first such row wins.
                    software_version = Software_version_table.Find(current_version => current_version.Robot_type == Robot_info.Robot_type.GetHashCode() &&
                       current_version.Mainboard_versions.Contains(Robot_info.Mainboard_version));
                    // No row supports this mainboard. The serial message is still shown, on a
                    // second line under "Unsupported Mainboard Version".
                    if (software_version == null)
                    {
                        is_connect_to_j2 = true;
                        have_update = false;
                        error_to_user = "Unsupported Mainboard Version" + Environment.NewLine + result_messege;
                        path = string.Empty;

                    }
                    else if (Robot_info.Software_test_id == 255 && Robot_info.Software_release_id != software_version.software_version_release_id)
                    {
                        // Reached when the robot's test id is 255 and its release id differs from
                        // the row's. For a 255 build, only the release id decides.
                        is_connect_to_j2 = false;
                        have_update = true;
                        error_to_user = result_messege;
                        path = software_version.software_version_release_id + "." + software_version.software_version_test_id;
                    }
                    else if (Robot_info.Software_release_id != software_version.software_version_release_id || (Robot_info.Software_release_id == software_version.software_version_release_id &&
                            Robot_info.Software_test_id != 255 && Robot_info.Software_test_id != software_version.software_version_test_id))
                    {
                        // Reached when the release ids differ, or when they are equal and the
                        // robot's test id is neither 255 nor the row's. Example: robot 12.4
                        // against row 12.5 yields the path "12.5", while robot 12.255 against row
                        // 12.5 falls through to the no-update case.
                        is_connect_to_j2 = false;
                        have_update = true;
                        error_to_user = result_messege;
                        path = software_version.software_version_release_id + "." + software_version.software_version_test_id;
                    }
                    else
                    {
                        is_connect_to_j2 = false;
                        have_update = false;
                        error_to_user = result_messege;
                        path = string.Empty;
                    }
                }
            }
            else if (selected_esb != null)
            {
                // With no robot connected, the first row whose esb contains the selected ESB is
                // used, and an update is always offered.
                software_version = Software_version_table.Find(current_version => current_version.esb.Contains(selected_esb));
                if (software_version == null)
                {
                    is_connect_to_j2 = true;
                    have_update = false;
                    error_to_user = "Invalid ESB";
                    path = string.Empty;

                }
                else
                {
                    is_connect_to_j2 = false;
                    have_update = true;
                    error_to_user = string.Empty;

                    path = software_version.software_version_release_id + "." + software_version.software_version_test_id;
                }
            }
            else
            {
                // Neither a connected robot nor a selected ESB, so the call reports failure.
                is_connect_to_j2 = true;
                have_update = false;
                error_to_user = "Process has failed, Try again.";
                path = string.Empty;
            }
            // For RK robots, telemetry is requested, then a fixed 450 ms wait follows before the
            // UI and monitor versions are compared. A mismatch sets have_update even when the main
            // firmware matched.
            if (Robot_info.Robot_type == RobotType.RK_robot)
            {
                Get_robot_telemetry();

                System.Threading.Thread.Sleep(450);
                if (software_version != null && (software_version.ui_version != Robot_info.UI_software_id || software_version.monitor_version != Robot_info.Monitor_test_id))
                    have_update = true;
            }

            //update robot info with all software update file data
            if (!is_connect_to_j2)
            {
                // Copies the chosen row's CRC, memory size and configuration into Robot_info. It
                // also stores the full file path, built by prefixing Http_server_folder_path.
                Robot_info.Rom_crc = software_version.Rom_crc;
                Robot_info.Cpu_memory_size = software_version.cpu_memory_size;
                Robot_info.Software_update_version_path = Http_server_folder_path + software_version.Software_version_path;
                Robot_info.Robot_configuration = software_version.Configuration;
            }

            return new SoftwareUpdatesEvent(is_connect_to_j2, have_update, error_to_user, path);
        }
        /// <summary>
        /// Reads a list of "key=value" lines: entries 0 and 1 must be "True" or "False"
        /// (Boolean.Parse throws otherwise), and entry 2 holds optional error text. Only the text
        /// between the first and second '=' is kept, and the returned path is always empty.
        /// </summary>
        private static SoftwareUpdatesEvent Analize_software_update_result(List<string> result)
        {
            //is_connect
            bool is_connect_to_j2 = Boolean.Parse(result[0].Split('=')[1]);
            //have_update_to_download
            bool have_update = Boolean.Parse(result[1].Split('=')[1]);
            //error_to_user
            string error_to_user = string.Empty;
            // An empty third line leaves the error empty. A list with fewer than three entries
            // throws ArgumentOutOfRangeException.
            if (result[2] != string.Empty)
                error_to_user = result[2].Split('=')[1];

            return new SoftwareUpdatesEvent(is_connect_to_j2, have_update, error_to_user, ""); ;
        }

        /// <summary>
        /// Writes one "id,name,default,value" line per EEPROM parameter to Temp\&lt;serial&gt; -
        /// &lt;yyyy.MM.dd_HH.mm.ss&gt;.csv. On any I/O error it logs the exception and returns
        /// false.
        /// </summary>
        public static bool Save_robot_eeprom_to_file()
        {
            try
            {
                string path = Application_local_folder_path + "Temp\\" + Robot_info.Robot_serial_number + " - "
                    + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + ".csv";
                string data_to_save = string.Empty;
                foreach (APIEepromParameterType api_eeprom_param in Eeprom_param_values)
                {
                    data_to_save = data_to_save + api_eeprom_param.Parameter_id + "," + api_eeprom_param.Parameter_name + "," + api_eeprom_param.Parameter_default_value
                        + "," + api_eeprom_param.Parameter_value + Environment.NewLine;
                }
                // AppendAllText creates the file when needed, so a second save within the same
                // second adds to the existing file.
                File.AppendAllText(path, data_to_save);
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                return false;
            }
        }
        /// <summary>
        /// Writes "index,name,value" lines to User Settings\&lt;serial&gt; - &lt;timestamp&gt;.csv.
        /// Load_robot_settings reads back column 0 as the index and column 2 as the value.
        /// </summary>
        public static bool Save_robot_setting()
        {
            try
            {
                string path = Application_local_folder_path + "User Settings\\" + Robot_info.Robot_serial_number + " - "
                    + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + ".csv";
                string data_to_save = string.Empty;
                foreach (UserSettingType user_setting in User_settings_dictionary)
                {
                    data_to_save = data_to_save + user_setting.Param_index + "," + user_setting.Param_name + ","
                        + user_setting.Param_value + Environment.NewLine;
                }
                File.AppendAllText(path, data_to_save);
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                return false;
            }
        }
        /// <summary>
        /// Lists the User Settings files whose names start with the current serial number; each
        /// value is the file's full path. With get_dates_only, the key is just the timestamp part
        /// of the name; otherwise it is the file name without ".csv". An empty serial number
        /// matches every file.
        /// </summary>
        public static Dictionary<string, string> Get_robot_settings_List(bool get_dates_only = true)
        {
            Dictionary<string, string> settings_list = new Dictionary<string, string>();
            DirectoryInfo directory = new DirectoryInfo(Application_local_folder_path + "User Settings\\");
            // GetFiles throws if the User Settings folder is missing. Validate_local_Folders
            // creates it.
            FileInfo[] files = directory.GetFiles();
            foreach (FileInfo file in files)
            {
                if (file.Name.StartsWith(Robot_info.Robot_serial_number))
                {
                    if (get_dates_only)
                        settings_list.Add(file.Name.Replace(Robot_info.Robot_serial_number + " - ", "").Replace(".csv", ""), Application_local_folder_path + "User Settings\\" + file.Name);
                    else
                        settings_list.Add(file.Name.Replace(".csv", ""), Application_local_folder_path + "User Settings\\" + file.Name);
                }
            }
            return settings_list;
        }

        /// <summary>
        /// Writes each saved value to the robot's EEPROM, trying each parameter up to three times.
        /// The first parameter that still fails ends the load with a failure event, and the values
        /// already written stay on the robot. With no saved file, Last() throws
        /// InvalidOperationException, which is caught and reported as failure.
        /// </summary>
        public static void Load_robot_settings(string path = null)
        {
            StreamReader reader = null;
            try
            {
                // Without a path the newest file is loaded: the keys are yyyy.MM.dd_HH.mm.ss times.
                if (path == null)
                    reader = new StreamReader(File.OpenRead(Get_robot_settings_List().OrderBy(x => x.Key, StringComparer.Ordinal).Last().Value));
                else
                {
                    reader = new StreamReader(File.OpenRead(path));
                }
                int attempts = 3;
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    int index;
                    // The TryParse result is ignored, so a non-numeric index is sent as 0. A line
                    // with fewer than three columns throws, and the load is reported as failed.
                    Int32.TryParse(line.Split(',')[0], out index);
                    int value;
                    // The int is cast to UInt32; in an unchecked context, -1 becomes 4294967295.
                    Int32.TryParse(line.Split(',')[2], out value);

                    for (int i = 1; i <= attempts; i++)
                    {
                        // A success leaves the retry loop at once. A failure on the third attempt
                        // publishes failure and returns from the method.
                        if (!Set_robot_eeprom_param(index, (UInt32)value, true, LONG_TIME_FOR_ROBOT_RESPONSE))
                        {
                            if (i == attempts)
                            {
                                Publish(new LoadSettingsResultEvent(false));
                                return;
                            }
                        }
                        else break;
                    }
                }
                Publish(new LoadSettingsResultEvent(true));
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                Publish(new LoadSettingsResultEvent(false));
            }
            finally
            {
                // Runs on every exit, including the early return after a failed parameter, so the
                // file handle is released.
                reader?.Dispose();
            }
        }
        /// <summary>
        /// With new_task, publication moves to the thread pool and this call returns at once.
        /// Exceptions thrown there do not reach the caller, and ordering against later publishes is
        /// not kept.
        /// </summary>
        public static void Publish(BaseEventArgs base_event, bool new_task = false)
        {
            if (new_task)
            {
                Task.Run(async () =>
                {
                    Publisher.Instance.Publish(base_event);
                });
            }
            else
            {
                Publisher.Instance.Publish(base_event);
            }
        }
        static void Load_dealer_info()
        {
            // A new instance replaces any earlier Dealer_info.
            Dealer_info = new DealerInfoType();
            // The saved dealer logo, else the default icon.
            Dealer_info.Logo_image_path = string.IsNullOrEmpty(Properties.Settings.Default.Dealer_logo_image_path) ? @"\Icons\Veltevex Logo.png" : Properties.Settings.Default.Dealer_logo_image_path;
        }
        /// <summary>
        /// Only logo_path is handled; any other value returns before the settings are saved. The
        /// logo is copied into Company Settings only when no file of that name is there yet, so an
        /// existing copy is never overwritten. The stored path is still the caller's source path,
        /// not the copy.
        /// </summary>
        public static void Set_dealer_info(DealerDetails dealer_detail, string dealer_logo_path)
        {
            switch (dealer_detail)
            {
                case DealerDetails.logo_path:
                    string file_name = Path.GetFileName(dealer_logo_path);
                    // Path.GetFileName returns an empty string for a path that ends in a
                    // separator, and then the copy is skipped.
                    if (file_name != string.Empty && !File.Exists(Application_local_folder_path + @"Company Settings\" + file_name))
                        File.Copy(dealer_logo_path, Application_local_folder_path + @"Company Settings\" + file_name);
                    Dealer_info.Logo_image_path = dealer_logo_path;
                    Properties.Settings.Default.Dealer_logo_image_path = dealer_logo_path;
                    // Kept in the server settings too, so that Set_server_settings(Get_server_settings()) keeps it.
                    if (Server_settings != null) Server_settings.Dealer_logo_image_path = dealer_logo_path;
                    break;

                default:
                    return;
            }
            // The settings are saved first and Upgrade runs after the save.
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
        }
        public static DealerInfoType Get_dealer_info()
        {
            return Dealer_info;
        }
        /// <summary>
        /// Publishes an event with the clear flag set, then resets all four lists. After that, the
        /// same messages can be announced again.
        /// </summary>
        public static void Clear_notification()
        {
            Publish(new UserNotificationEvent("", "", "", "", true, ""));
            Notification_messages = new List<string>();
            Robot_messages = new List<string>();
            Robot_system_failures = new List<string>();
            Robot_stop_resons = new List<string>();
        }
        /// <summary>
        /// Declared async void, so callers cannot await it, and it resumes after a 200 ms delay
        /// meant to let telemetry arrive. The update event is only inspected here, never published.
        /// The update notice is added once, but the stolen-robot alert is published on every call.
        /// </summary>
        public static async void Check_for_notifications()
        {
            string message = string.Empty;

            //get eeprom to check updates

            Robot_enable_telemetry();
            //trying to wait for robot response
            await Task.Delay(200);
            SoftwareUpdatesEvent software_updates_event = Get_Software_Update_Event();
            if (software_updates_event.Have_update)
            {
                message = "A new robot software is available";

                if (!Notification_messages.Contains(message))
                {
                    Notification_messages.Add(message);
                    Publish(new UserNotificationEvent(message, "", "", "", false, "Burn."));
                }
            }
            string[] stolen_robot_result = API.PriorityAPI.Check_stolen_robot_flag(Robot_info.Robot_serial_number);
            // The count check guards index 5. The sixth entry must contain '=', and its value must
            // be exactly "True" (case-sensitive).
            if (stolen_robot_result != null && stolen_robot_result.Count() == 6 && stolen_robot_result[5].Split('=')[1] == "True")
            {
                message = "Alert: this robot has reported as stolen. Please communicate with VELTEVEX technical support for further information.";
                Publish(new UserNotificationEvent(message, "", "", "", false, ""));
            }
        }
        /// <summary>
        /// Each distinct message is published once and remembered until Clear_notification resets
        /// the list.
        /// </summary>
        public static async void Send_notifications(string message)
        {
            if (!Notification_messages.Contains(message))
            {
                Notification_messages.Add(message);
                Publish(new UserNotificationEvent(message, "", "", "", false, ""));
            }
        }
        /// <summary>
        /// Any message already in Notification_messages is ignored for every type. Each type keeps
        /// its own list and uses its own text slot in the event: second for user messages, third
        /// for failures, fourth for stop reasons.
        /// </summary>
        public static void Send_robot_message_Notification(string message, RobotMessageType robot_message_type)
        {
            if (!Notification_messages.Contains(message))
            {
                switch (robot_message_type)
                {
                    case RobotMessageType.User_message:
                        if (!Robot_messages.Contains(message))
                        {
                            Robot_messages.Add(message);
                            // These four status words are recorded but never published, so they
                            // stay silent until Clear_notification.
                            if (message != "N/A" && message != "Failure" && message != "Passed" && message != "Wait")
                                Publish(new UserNotificationEvent("", message, "", "", false, ""));
                        }
                        break;
                    case RobotMessageType.System_failure:
                        if (!Robot_system_failures.Contains(message))
                        {
                            Robot_system_failures.Add(message);
                            Publish(new UserNotificationEvent("", "", message, "", false, ""));
                        }
                        break;
                    case RobotMessageType.Stop_reason:
                        if (!Robot_stop_resons.Contains(message))
                        {
                            Robot_stop_resons.Add(message);
                            Publish(new UserNotificationEvent("", "", "", message, false, ""));
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public static void Last_robot_operation_get_tables()
        {
        }

        #region Common Code
        /// <summary>
        /// caller_name and line_number are filled with the calling method's name and line.
        /// Exceptions raised from the three listed callers are dropped without logging; all others
        /// become one log line.
        /// </summary>
        public static void Catch_exception(Exception ex, [CallerMemberName] string caller_name = null, [CallerLineNumber] int line_number = 0, string error_description = "")
        {
            switch (caller_name)
            {
                case "Get_all_files":
                case "Insert_priority_result_to_priority_robot_params":
                case "Init_debug_excel_param":
                    return;
            }
            Add_line_to_log_file("EXCEPTION!!!", "Error - " + error_description +
                        ", Line - " + line_number + ", method name - " + caller_name
                    + ", Exception - " + ex.Message);
        }
        public static void Show_user_message(string header, string message, string image_path = null)
        {
            // Only publishes the event; it does not wait for anything to display it.
            Publish(new UserMessageEvent(header, message, image_path));
        }
        public static void Validate_local_Folders()
        {
            // Each parent folder is created before its subfolders. The last seven calls create
            // folders under two fixed paths on drive C, outside the application folder.
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER);
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"Robot Settings\");
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"Company Settings\");
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"Software Versions\");
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"Test Images\");
            DirectoryHelper.CreateDirectoryIfNotExists(DirectoryHelper.IconsPath);
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"Button Icons\Beta\");
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"Debug Files\");
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"Local DB\");
            DirectoryHelper.CreateDirectoryIfNotExists(DirectoryHelper.TempPath + @"\");
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"Logs\");
            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"User Settings\");

            DirectoryHelper.CreateDirectoryIfNotExists(ROBOTOOLS_LOCAL_FOLDER + @"Robotools Ble\");

            DirectoryHelper.CreateDirectoryIfNotExists(@"C:\RenbeLio\Brisalias\Project\Files\");
            DirectoryHelper.CreateDirectoryIfNotExists(@"C:\RenbeLio\Brisalias\Project\Files\Local DB\");
            DirectoryHelper.CreateDirectoryIfNotExists(@"C:\RenbeLio\Brisalias\Project\Files\Logs\");
            DirectoryHelper.CreateDirectoryIfNotExists(@"C:\RenbeLio\Brisalias\Project\Files\Temp\");

            DirectoryHelper.CreateDirectoryIfNotExists(@"C:\RenbeLio\RndTools\Project\Files\");
            DirectoryHelper.CreateDirectoryIfNotExists(@"C:\RenbeLio\RndTools\Project\Files\Temp\");
            DirectoryHelper.CreateDirectoryIfNotExists(@"C:\RenbeLio\RndTools\Project\Files\Logs\");
        }

        public static void Check_for_local_files()
        {
            // Stm_files_exist is only ever set to false here. When the folder exists and its size
            // matches, the flag keeps its earlier value.
            if (!Directory.Exists(SOFTWARE_PROGRAMER_FOLDER))
            {
                Stm_files_exist = false;
            }
            else if (Directory.GetFiles(SOFTWARE_PROGRAMER_FOLDER,
            "*", SearchOption.AllDirectories).Sum(t => (new FileInfo(t).Length)) != 7352572)
            {
                // Sums the sizes of every file in all subfolders and compares the total to a fixed
                // byte count. Any difference clears the flag and deletes the whole folder.
                Stm_files_exist = false;
                ForceDeleteDirectory(SOFTWARE_PROGRAMER_FOLDER);
            }
        }

        /// <summary>
        /// Empties the tree depth-first: files first, then each subfolder is emptied and removed.
        /// The given root folder itself remains. Attributes are not cleared, so a read-only file
        /// throws.
        /// </summary>
        public static void Delete_all_files(string directory_path)
        {
            var dir = new DirectoryInfo(directory_path);
            //Go thru each file first.
            foreach (FileInfo fileInfo in dir.GetFiles())
            {
                fileInfo.Delete();
            }
            //Then look for directories
            foreach (DirectoryInfo dirInfo in dir.GetDirectories())
            {
                Delete_all_files(dirInfo.FullName);
                dirInfo.Delete();
            }
        }
        public static void ForceDeleteDirectory(string path)
        {
            // Normal attributes are set on the root and every nested entry so that the recursive
            // Delete is not stopped by read-only items. The folder must exist;
            // Check_for_local_files calls this only after Directory.Exists.
            var directory = new DirectoryInfo(path) { Attributes = FileAttributes.Normal };

            foreach (var info in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
            {
                info.Attributes = FileAttributes.Normal;
            }

            directory.Delete(true);
        }
        public static void Extract_zip_file(string zip_path, string extract_path)
        {
            try
            {
                // Throws if the zip is missing or a file it would create already exists. Errors
                // are logged, not rethrown.
                ZipFile.ExtractToDirectory(zip_path, extract_path);
                Add_line_to_log_file("Extract Zip file", zip_path + extract_path);
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
            }
        }
        public static void Move_File(string source_file_path, string destination_file_path, bool delete_source_file)
        {
            // The copy overwrites the destination. The source is deleted only after the copy
            // succeeds, so a failed copy leaves the source in place.
            File.Copy(source_file_path, destination_file_path, true);
            if (delete_source_file)
                File.Delete(source_file_path);
        }

        public static void Add_line_to_log_file(string header, string data)
        {
            try
            {
                // Falls back to the default folder when no application folder has been set yet.
                if (Application_local_folder_path == null) Application_local_folder_path = ROBOTOOLS_LOCAL_FOLDER;
                // The stamp holds time down to 1/10000 s plus the day of the month, so only a
                // repeat within the same tick counts as a duplicate and is skipped.
                string new_row = DateTime.Now.ToString("HH.mm.ss.ffff - dd") + ": " + header + ": " + data + "." + Environment.NewLine;
                if (new_row != Log_file_last_row)
                    Log_file_messages.Add(new_row);
                Log_file_last_row = new_row;
                // Rows are written in queue order to one log file per application start. RemoveAt
                // runs only after a successful append, so a failed write keeps the row for the
                // next call. All errors are swallowed.
                while (Log_file_messages.Count() > 0)
                {
                    File.AppendAllText(Application_local_folder_path + @"Logs\" + Start_application_date_time + ".txt",
                        Log_file_messages[0]);
                    Log_file_messages.RemoveAt(0);
                }
            }
            catch (Exception)
            {
            }
        }
        public static void Open_debug_file()
        {
            
        }
        public static void Send_Feedback(string subject, string message, bool attach_logs, string type)
        {
            try
            {
                if (!Network_connection)
                {
                    Publish(new SendFeedbackResponseEvent(false, "Please Make Sure Your PC is Connected to the network."));
                    return;
                }
                // Chooses the mail setup by application name (case-insensitive) and feedback type.
                // An unknown type name makes Enum.Parse throw, which is caught and reported as a
                // failed send.
                Selected_mail_configuration = Mails_configuration.Find(mail_conf => mail_conf.Application_type.ToUpper() == App_name.ToUpper()
                && mail_conf.Feedback_type == (MailFeedbackType)Enum.Parse(typeof(MailFeedbackType), type));

                // The MailAPI is built only on the first call and reused afterwards, with that
                // first setup's account.
                if (Send_feedback_mail_api == null)
                    Send_feedback_mail_api = new MailAPI(Selected_mail_configuration.Source_mail,
                    Selected_mail_configuration.User_name, Selected_mail_configuration.Password,
                    Selected_mail_configuration.Smtp, Selected_mail_configuration.Port);

                Send_feedback_mail_api.Release_mail();

                List<string> attached_files = new List<string>();

                if (attach_logs)
                {
                    // Appends to system_view.txt rather than replacing it, starting with the
                    // current date and time.
                    File.AppendAllText(Application_local_folder_path + @"Temp\system_view.txt", System.DateTime.Now.ToString() + System.Environment.NewLine);

                    // Without a robot the telemetry lookups fail (index -1): the view has the date only.
                    foreach (string telemetry_name in Robot_info.Is_connected ? Get_enum_as_list("TelemetryIndex", true) : new List<string>())
                    {
                        string telemetry_value = Robot_api.Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].
                       api_parameters[Get_index_of_enum_value("TelemetryIndex", telemetry_name)].parameter.ToString();
                        File.AppendAllText(Application_local_folder_path + @"Temp\system_view.txt", telemetry_name + ": " + telemetry_value + Environment.NewLine);
                    }
                    long system_view_size = new System.IO.FileInfo(Application_local_folder_path + @"Temp\system_view.txt").Length;

                    DirectoryInfo directory_info = new DirectoryInfo(ROBOTOOLS_LOCAL_FOLDER + @"Logs\");

                    // Tries the three newest logs, then two, then one, stopping at the first zip
                    // that fits under Max_size together with the system view. Example: a 6 MB zip
                    // of three logs fails a 5 MB limit, and a 4 MB zip of two plus a 0.1 MB view
                    // is attached. If even one log is too big, nothing is attached and the sizes
                    // are appended to the message.
                    for (int i = 3; i >= 1; i--)

                    {
                        List<string> files_to_extract = new List<string>();

                        files_to_extract.AddRange(directory_info.GetFiles()
                     .OrderByDescending(fi => fi.LastWriteTime).Take(i).Select(n => n.FullName));

                        Extract_files_to_zip(files_to_extract); //Extract all files to one zip file

                        // If Extract_files_to_zip failed silently, the zip may be missing, and
                        // reading its length throws. The catch then reports the send as failed.
                        long file_size = new System.IO.FileInfo(DirectoryHelper.TempPath + @"\zip temp.zip").Length;


                        if (file_size + system_view_size < Selected_mail_configuration.Max_size)
                        {
                            attached_files.AddRange(new string[] { DirectoryHelper.TempPath + @"\zip temp.zip", Application_local_folder_path + @"Temp\system_view.txt" }); ;
                            break;
                        }

                        if (i == 1)
                        {
                            message += "</br>Erorr : The logs files bigger from valid size</br>Zip file size :" + file_size + "</br>System view file size :" + system_view_size;
                        }
                    }

                }

                List<string> mail_addresses = new List<string>();
                // In debug mode, mail goes to one fixed address instead of the configured list.
                if (Get_debug_mode())
                {
                    mail_addresses.Add("debug.feedback@mail.example");
                }
                else mail_addresses = Selected_mail_configuration.Mail_adresses;

                Send_mail(Send_feedback_mail_api, mail_addresses, subject, message, null, attached_files, "Ariel", "15");


                if (attach_logs)
                {

                    // Cleanup runs only after Send_mail returns; an exception while sending skips
                    // it.
                    Directory.Delete(DirectoryHelper.TempPath + @"\zip temp", true);
                    File.Delete(DirectoryHelper.TempPath + @"\zip temp.zip");
                    File.Delete(DirectoryHelper.TempPath + @"\system_view.txt");
                }
                Publish(new SendFeedbackResponseEvent(true, "Thank you for your feedback!"));
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                Publish(new SendFeedbackResponseEvent(false, ex.Message));
            }
        }

        public static bool Validate_Email_address(string email)
        {
            // Delegates the whole check to MailAPI.Is_valid_email.
            return MailAPI.Is_valid_email(email);
        }
        public static void Send_mail(MailAPI mail_api, List<string> mail_address,
            string subject, string message = "", List<string> cc_address = null, List<string> attached_files = null, string font = "Ariel", string font_size = "30")
        {
            // Forwards all arguments unchanged; any exception from Send_Mail reaches the caller.
            mail_api.Send_Mail(mail_address, subject, message, cc_address, attached_files, font, font_size);
        }
        /// <summary>
        /// Rebuilds the staging folder each time, so the zip holds only the listed files. File.Copy
        /// does not overwrite, so two paths with the same file name throw. That error is swallowed
        /// before the old zip is deleted, leaving the previous zip in place.
        /// </summary>
        public static void Extract_files_to_zip(List<string> files_to_attach)
        {
            try
            {
                if (Directory.Exists(DirectoryHelper.TempPath + @"\zip temp"))
                {
                    Directory.Delete(DirectoryHelper.TempPath + @"\zip temp", true);
                }

                Directory.CreateDirectory(DirectoryHelper.TempPath + @"\zip temp");

                foreach (string path in files_to_attach)
                {
                    File.Copy(path, DirectoryHelper.TempPath + @"\zip temp\" + System.IO.Path.GetFileName(path));
                }

                if (File.Exists(DirectoryHelper.TempPath + @"\zip temp.zip"))
                {
                    File.Delete(DirectoryHelper.TempPath + @"\zip temp.zip");
                }

                ZipFile.CreateFromDirectory(DirectoryHelper.TempPath + @"\zip temp", DirectoryHelper.TempPath + @"\zip temp.zip");
            }
            catch (Exception)
            {
            }
        }
        public static void Delete_old_log_file(string directory_path, int days_before)
        {
            try
            {
                DirectoryInfo directory_info = new DirectoryInfo(directory_path);

                List<string> paths_to_delete = new List<string>();

                // Selects files whose creation time, not last-write time, is older than
                // days_before days. With 0, every file created before now is selected. The first
                // failed delete stops the loop, and the error is logged.
                paths_to_delete.AddRange(directory_info.GetFiles().Where(n => n.CreationTime < System.DateTime.Now.AddDays(-days_before)).Select(n => n.FullName));

                foreach (string path in paths_to_delete)
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
            }
        }
        /// <summary>
        /// Changes the table in place and also returns it. Columns from index 8 on are rewritten as
        /// words with capital first letters. Example: "MOTOR_speed-max.v2" → "motor speed max v2" →
        /// "Motor Speed Max V2". Columns 0 to 7 and DBNull cells are left alone.
        /// </summary>
        public static System.Data.DataTable Order_datatable(ref System.Data.DataTable data_table)
        {
            for (int i = 0; i < data_table.Rows.Count; i++)
            {
                for (int j = 8; j < data_table.Rows[i].ItemArray.Count(); j++)
                {
                    if (!data_table.Rows[i][j].Equals(DBNull.Value))
                    {
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().ToLower();
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Replace("_", " ");
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Replace("-", " ");
                        data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Replace(".", " ");

                        List<string> string_to_fix = data_table.Rows[i][j].ToString().Split(' ').ToList();
                        data_table.Rows[i][j] = string.Empty;
                        // Empty pieces come from repeated or edge separators and are skipped, so
                        // runs of separators become one space.
                        for (int k = 0; k < string_to_fix.Count(); k++)
                        {
                            if (string_to_fix[k] != "")
                                data_table.Rows[i][j] += char.ToUpper(string_to_fix[k][0])
                                    + string_to_fix[k].Substring(1) + " ";
                        }
                        // Removes the trailing space added after the last word; a value that had
                        // no words is left empty.
                        if (data_table.Rows[i][j].ToString().EndsWith(" "))
                            data_table.Rows[i][j] = data_table.Rows[i][j].ToString().Remove(data_table.Rows[i][j].ToString().Length - 1); ;
                    }
                }
            }
            return data_table;
        }
        public static List<string> Get_all_robot_configurations(RobotType robot_type)
        {
            // Returns the configuration of each row whose robot type equals the enum's underlying
            // value, in table order and as strings, with duplicates kept.
            return Software_version_table.FindAll(configurations => configurations.Robot_type == robot_type.GetHashCode())
                .Select(configuration => configuration.Configuration).ToList().ConvertAll(x => x.ToString());
        }

        /// <summary>
        /// Resolves a nested enum by the name "&lt;robot class&gt;+&lt;enum&gt;". By default the
        /// robot class is the runtime type of the first Robot device. Returns the integer value for
        /// the given member name. A name that is not found returns -1 without logging; any failure
        /// also returns -1 and is logged.
        /// </summary>
        public static int Get_index_of_enum_value(string type, string value, string robot_type = "")
        {
            Type enum_type;
            try
            {
                if (robot_type == "")
                    robot_type = Devices.First(d => d.Device_type == DeviceType.Robot).GetType().ToString();
                // Type.GetType returns null when the name is not found, and Enum.GetValues(null)
                // then throws into the catch. The (int) cast throws for an enum that is not
                // int-based.
                enum_type = Type.GetType(robot_type + "+" + type);

                foreach (var val in Enum.GetValues(enum_type))
                {
                    if (val.ToString() == value)
                        return (int)val;
                }
            }
            catch (Exception)
            {
                Catch_exception(new Exception("invalid enum index: " + type + "," + value));
            }
            return -1;
        }
        /// <summary>
        /// Returns member names of the enum nested in Robot_api's class, ordered by underlying
        /// value. When no robot is connected, the list is empty unless get_last_connected_robot is
        /// set, in which case Robot_api's current type is still used.
        /// </summary>
        public static List<string> Get_enum_as_list(string enum_type, bool get_last_connected_robot = false)
        {
            if (!Robot_info.Is_connected && !get_last_connected_robot)
                return new List<string>();

            Type enum_t = Type.GetType(Robot_api.GetType().ToString() + "+" + enum_type);
            List<string> result = new List<string>();
            foreach (var val in Enum.GetValues(enum_t))
            {
                result.Add(val.ToString());
            }
            return result;
        }

        #endregion
    }














}
