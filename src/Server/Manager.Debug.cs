/*
 * Handles the robot debug features of the static Manager: it lists a robot type's bit names,
 * passes EEPROM and debug settings to Robot_api, switches parameter visibility in
 * GlobalVariables.Debug_info_Table, and records debug output. Debug rows are queued in
 * Debug_selection_data_to_save by Add_new_debug_line_to_excel_file, and Save_debug_rows drains
 * that queue into the Debug_excel workbook through Add_debug_row_to_excel, while
 * Add_debug_row_to_text_file appends text to temp files. Init_debug_excel_param must run before
 * rows are written, because it creates the workbook, the Sheets_name map, the queue and the user
 * selection table. Save_debug_file stops debugging, moves the temp text file, writes the remaining
 * rows and saves the workbook. The option setters persist their values through
 * Properties.Settings.Default.
 */
using Server.Events;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Server
{
    public static partial class Manager
    {
        #region MAIN FUNCTUIONS

        /// <summary>
        /// Returns the names of the BitNormalType members of the API that matches robot_type, in
        /// Enum.GetValues order, which sorts them by underlying value. A robot type with no case
        /// here gives an empty list, never null.
        /// </summary>
        public static List<string> Get_robot_bits(GlobalVariables.RobotType robot_type)
        {
            List<string> list = new List<string>();

            switch (robot_type)
            {
                case GlobalVariables.RobotType.RS_robot:
                    foreach (RsAPI.BitNormalType bit in Enum.GetValues(typeof(RsAPI.BitNormalType)))
                    {
                        list.Add(bit.ToString());
                    }
                    break;
                case GlobalVariables.RobotType.RC_robot:
                    foreach (RcAPI.BitNormalType bit in Enum.GetValues(typeof(RcAPI.BitNormalType)))
                    {
                        list.Add(bit.ToString());
                    }
                    break;
                case GlobalVariables.RobotType.RX_robot:
                    foreach (RxAPI.BitNormalType bit in Enum.GetValues(typeof(RxAPI.BitNormalType)))
                    {
                        list.Add(bit.ToString());
                    }
                    break;
                case GlobalVariables.RobotType.RT_robot:
                    foreach (RtAPI.BitNormalType bit in Enum.GetValues(typeof(RtAPI.BitNormalType)))
                    {
                        list.Add(bit.ToString());
                    }
                    break;
                case GlobalVariables.RobotType.RK_robot:
                    foreach (RkAPI.BitNormalType bit in Enum.GetValues(typeof(RkAPI.BitNormalType)))
                    {
                        list.Add(bit.ToString());
                    }
                    break;
                // Any other robot type adds nothing, so callers receive an empty list.
                default:
                    break;
            }

            return list;
        }

        /// <summary>
        /// Returns the Robot_get_debug_enable flag as it stands and sends no request to the robot.
        /// </summary>
        public static bool Get_robot_debug_enable()
        {
            return Robot_get_debug_enable;
        }

        /// <summary>
        /// Passes every argument to Robot_api unchanged and returns its result. When wait_for_ack
        /// is false the result comes from Robot_api without waiting up to max_waiting_time.
        /// </summary>
        public static bool Set_robot_eeprom_param(int param_id, uint param_value, bool wait_for_ack = false, int max_waiting_time = LONG_TIME_FOR_ROBOT_RESPONSE)
        {
            return Robot_api.Robot_set_eeprom_param(param_id, param_value, wait_for_ack, max_waiting_time);
        }

        public static bool Set_robot_eeprom_string(int eeprom_string_id, string eeprom_string_value)
        {
            if (Robot_api.Robot_set_eeprom_string(eeprom_string_id, eeprom_string_value))
            {
                //SetEepromString dose not respond, worksaround - get the eeprom string to check if set succeeded
                Get_robot_eeprom_strings(eeprom_string_id, eeprom_string_id, LONG_TIME_FOR_ROBOT_RESPONSE);
                // The return value reflects only the set call; the result of the read-back above
                // is not examined.
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null date_time is passed on to Robot_api as it is. For RC robots, after a 200 ms
        /// pause, a fake button press is sent; its byte is the index of "button_stop_cancel" in
        /// FakeButtonPressType, looked up by name.
        /// </summary>
        public static void Set_robot_date_time(DateTime? date_time = null)
        {
            Robot_api.Set_robot_date_time(date_time);

            if (Robot_info.Robot_type == GlobalVariables.RobotType.RC_robot)
            {
                System.Threading.Thread.Sleep(200);
                Robot_fake_button_press((byte)Manager.Get_index_of_enum_value("FakeButtonPressType", "button_stop_cancel"));
            }
        }

        public static void Set_robot_debug_misc_bitmap(uint param_value)
        {
            // The second argument is always 0 here; only the bitmap value comes from the caller.
            Robot_api.Robot_set_debug_misc_bitmap(param_value, 0);
        }

        /// <summary>
        /// Each nullable argument left null keeps its current setting, so a caller can change one
        /// option alone. start_debug goes through Robot_debug_enable even when Robot_api is null,
        /// while the three Robot_api properties are set only when Robot_api exists.
        /// </summary>
        public static void Set_debug_parameters(bool? start_debug = null, bool? add_debug_timestamp = null, bool? debug_selection_enable = null, bool? debug_graph_enable = null, bool clear_all = false)
        {
            if (start_debug != null)
                Robot_debug_enable(start_debug.Value);

            if (Robot_api != null && add_debug_timestamp != null)
                Robot_api.Add_timestamp = add_debug_timestamp.Value;

            if (Robot_api != null && debug_selection_enable != null)
                Robot_api.Debug_selection_enable = debug_selection_enable.Value;

            if (Robot_api != null && debug_graph_enable != null)
                Robot_api.Debug_graph_enable = debug_graph_enable.Value;

            if (clear_all)
            {
                // Picks the current robot type's rows that have at least one shown parameter,
                // across every debug id, so clear_all hides everything the user selected.
                List<GlobalVariables.DebugInfoType> debug_rows = GlobalVariables.Debug_info_Table.FindAll(current_debug_type => current_debug_type.Robot_type == Robot_info.Robot_type && current_debug_type.Debug_data.Where(x => x.Show_param).Count() != 0);
                foreach (GlobalVariables.DebugInfoType current_debug_row in debug_rows)
                {
                    // FindAll returns a new list, so switching Show_param off inside the loop
                    // changes the items but not the list being iterated.
                    foreach (GlobalVariables.DebugInfoType.DebugParametersType current_param in current_debug_row.Debug_data.FindAll(current_param => current_param.Show_param))
                    {
                        current_param.Show_param = false;
                    }
                }
            }
        }

        /// <summary>
        /// Arguments left null change nothing. is_enable must be given whenever index is, because
        /// its Value is read. clear_all is a nullable bool, so only an explicit true clears.
        /// </summary>
        public static void Add_debug_raw_data_filter(string start_with = null, int? index = null, bool? is_enable = null, bool? clear_all = null)
        {
            if (start_with != null)
                Robot_api.Debug_Raw_data_filter = start_with;

            // The index is used only when it lies below the list's Count; with three entries,
            // index 2 is set and index 3 is ignored without error.
            if (index != null && Robot_api.Debug_Raw_data_index_filter.Count() > index)
                Robot_api.Debug_Raw_data_index_filter[index.Value] = is_enable.Value;

            // clear_all true resets both filters. This runs last, so it overrides values set
            // earlier in the same call.
            if (clear_all == true)
            {
                Robot_api.Debug_Raw_data_filter = string.Empty;
                Robot_api.Debug_Raw_data_index_filter = new List<bool>();
            }
        }

        /// <summary>
        /// Searches only rows of the current robot type with Debug_id equal to debug_type, and sets
        /// Show_param on the first parameter named param_name in the first such row. If no row
        /// holds that name, ToList()[0] throws, Catch_exception reports it and nothing changes.
        /// </summary>
        public static void Set_robot_gebug_parameter_visibility(int debug_type, string param_name, bool is_enable)
        {
            try
            {
                //Find rows of the current debug type
                List<GlobalVariables.DebugInfoType> debug_rows = GlobalVariables.Debug_info_Table.FindAll(current_debug_type => current_debug_type.Robot_type == Robot_info.Robot_type && current_debug_type.Debug_id == debug_type);

                //Get the row of the wanted paramfor the type
                GlobalVariables.DebugInfoType debug_row = debug_rows.Where(current_row => current_row.Debug_data.Find(current_param => current_param.Name == param_name) != null).ToList()[0];

                //set the required param visibility
                debug_row.Debug_data.Find(current_param => current_param.Name == param_name).Show_param = is_enable;
            }
            catch (System.Exception ex)
            {
                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name);
                return;
            }
        }

        /// <summary>
        /// Resets the event before sending the request, so a signal left from an earlier EEPROM
        /// reply cannot end the wait. The value is then read from the static
        /// RobotAPI.Requested_eeprom_param_value once the event is signalled.
        /// </summary>
        public static UInt32 Get_debug_bitmap()
        {
            uint bitmap;

            // Stays 0 on timeout, so a caller cannot tell a missing reply from a bitmap that
            // really is 0 by the return value alone.
            bitmap = 0;

            //Send request for Get debug param
            Robot_api.Eeprom_params_received.Reset();
            Get_robot_debug_misc_bitmap();

            //Wait for response or 1 second
            if (Robot_api.Eeprom_params_received.WaitOne(LONG_TIME_FOR_ROBOT_RESPONSE))
            {
                //Normal case
                bitmap = (uint)RobotAPI.Requested_eeprom_param_value;

                //Print bitmask value to log file
                Add_line_to_log_file(MethodInfo.GetCurrentMethod().Name, bitmap.ToString());

                //Send event to GUI
                Publish(new EepromParameterResponseEvent((short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"), (int)bitmap, "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"));
            }
            else
            {
                // On timeout the log is the only trace; no EepromParameterResponseEvent is
                // published.
                Add_line_to_log_file(MethodInfo.GetCurrentMethod().Name, "Debug Bitmap Not Found");
            }

            return bitmap;
        }

        public static void Add_new_debug_line_to_excel_file(GlobalVariables.DebugInfoType debug_info)
        {
            // The queue is copied to a local, so the lock and the Add use the same list even if
            // Init_debug_excel_param replaces the field meanwhile. A null debug_info, or a queue
            // that was never created, queues nothing.
            List<GlobalVariables.DebugInfoType> queue = Debug_selection_data_to_save;
            if (debug_info != null && queue != null)
                lock (queue)
                    queue.Add(debug_info);

            // Signals Robot_background_thread_pause_event only when Excel output is on, so queued
            // rows are written only in that mode.
            if (Enable_excel_file)
                Robot_background_thread_pause_event.Set();
        }

        /// <summary>
        /// Initieal the Debug param
        /// </summary>
        public static void Init_debug_excel_param()
        {
            // With Excel output on, this releases any earlier workbook and builds a fresh one, so
            // rows still in the old queue are dropped and earlier sheets are gone. The temp text
            // files are deleted in either mode.
            try
            {
                if (Enable_excel_file)
                {
                    Release_excel_file();

                    Debug_excel = new ExcelAPI();
                    Sheets_name = new Dictionary<string, int>();
                    Debug_selection_data_to_save = new List<GlobalVariables.DebugInfoType>();
                    // The returned sheet index is kept under "User Selection" so Save_debug_file
                    // can later write Debug_user_selection_table into that sheet.
                    int user_selection_sheet_index = Debug_excel.Create_excel_application("User Selection");
                    Sheets_name.Add("User Selection", user_selection_sheet_index);

                    // The table starts with only "Time Stamp"; Add_debug_row_to_excel adds a
                    // column the first time a shown parameter appears.
                    Debug_user_selection_table = new DataTable();
                    Debug_user_selection_table.Columns.Add("Time Stamp");
                    Excel_file_empty = true;
                }

                // Paths are joined by plain concatenation, so Application_local_folder_path must
                // end with a separator. File.Delete does not throw when the file is absent.
                System.IO.File.Delete(Application_local_folder_path + @"Temp\" + Start_application_date_time + ".txt");
                System.IO.File.Delete(Application_local_folder_path + @"Temp\unfiltered_" + Start_application_date_time + ".txt");
            }
            catch (System.Exception ex)
            {
                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name);
                return;
            }
        }

        /// <summary>
        /// Import a sheet of an Excel file, which contains a table of languages, and publish it as a language table
        /// </summary>
        /// <param name="file_path"></param>
        /// <param name="sheet_name"></param>
        public static void Import_from_excel(string file_path, string sheet_name)
        {
            // Opens a temporary ExcelAPI only for this read and releases it before publishing. Any
            // error goes to Catch_exception, and then no LanguageTableEvent is published.
            try
            {
                DataTable language_table = new DataTable();
                ExcelAPI excel = new ExcelAPI();
                excel.Create_excel_application("sheet1");
                language_table = excel.Get_sheet_data_to_data_table(file_path, sheet_name);
                excel.Release_excel();

                Publish(new LanguageTableEvent(language_table));
            }
            catch (System.Exception ex)
            {
                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name);
                return;
            }
        }

        /// <summary>
        /// Export a table into a sheet of a new Excel file.
        /// </summary>
        /// <param name="data_table"></param>
        /// <param name="sheet_name"> sheet name in excel file to add table </param>
        /// <param name="file_path"></param>
        /// <param name="file_name"></param>
        /// <returns></returns>
        public static bool Export_to_excel(DataTable data_table, string sheet_name, string file_path, string file_name)
        {
            // Returns true only when creating, filling and saving the workbook all succeed; any
            // exception is reported and gives false. The table goes to sheet position 1 with its
            // header row.
            try
            {
                ExcelAPI excel = new ExcelAPI();
                excel.Create_excel_application(sheet_name);
                excel.Add_table(data_table, 1, sheet_name, true);
                excel.Save_excel(file_path, file_name, true);
                excel.Release_excel();
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name);
                return false;
            }

        }

        public static void Save_debug_file(string file_path, string file_name, bool override_file)
        {
            // Debugging is stopped first; the other settings are passed as null and stay as they
            // are.
            Set_debug_parameters(start_debug: false, add_debug_timestamp: null, debug_selection_enable: null, debug_graph_enable: null, clear_all: false);
            string process_log = string.Empty;
            try
            {
                if (System.IO.File.Exists(Application_local_folder_path + @"Temp\" + Start_application_date_time + ".txt"))
                {
                    // The temp file is moved to file_path\file_name.txt; after the move it no
                    // longer sits in the Temp folder, so a second save finds nothing.
                    Move_File(Application_local_folder_path + @"Temp\" + Start_application_date_time + ".txt", file_path + "\\" + file_name + ".txt", true);
                    process_log = "Text File Saved";
                }
                else
                    process_log += "There is no text file to save.";
            }
            catch (Exception)
            {
                // A failed move is reported only through process_log; the Excel part below still
                // runs.
                process_log = "Error, Text File Not Saved";
            }

            // The background thread writes queued rows too: holding the queue, no row comes
            // between the user selection table and the save.
            lock (Debug_selection_data_to_save ?? new List<GlobalVariables.DebugInfoType>())
            {
                // The rows still queued are written here first. Excel_file_empty becomes false only
                // after Add_debug_row_to_excel has written a row.
                if (Enable_excel_file && Debug_selection_data_to_save != null && Debug_selection_data_to_save.Count() != 0)
                {
                    // The progress event carries the remaining count, for example "Left Rows: 5",
                    // with NaN because no percentage is computed.
                    Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.in_process, double.NaN, "Left Rows: " + Debug_selection_data_to_save.Count().ToString()));
                    // Save_debug_rows locks the same list again; a C# lock is re-entrant on the
                    // owning thread, so this cannot deadlock.
                    Save_debug_rows();
                }
                if (Enable_excel_file && !Excel_file_empty)
                {
                    // The save path is split again: file_path "C:\logs" with file_name "run1"
                    // gives directory "C:\logs" and name "run1", while file_name "a\run1" would
                    // give directory "C:\logs\a".
                    Debug_excel.Add_table(Debug_user_selection_table, Sheets_name["User Selection"], "User Selection", has_header: true);
                    Debug_excel.Save_excel(Path.GetDirectoryName(file_path + "\\" + file_name), Path.GetFileName(file_path + "\\" + file_name), override_file);
                    // Releasing resets Excel_file_empty, so a second save with no new rows skips
                    // the workbook.
                    Release_excel_file();
                    process_log += Environment.NewLine + "Excel File Saved";
                }
            }

            // Publishes the collected messages, text result first, then the Excel line when one
            // was added.
            Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.finish, double.NaN, process_log));
        }

        /// <summary>
        /// Does nothing when no workbook was ever created. Otherwise Excel_file_empty goes back to
        /// true, so Save_debug_file will not save the released workbook unless a new row is
        /// written.
        /// </summary>
        public static void Release_excel_file()
        {
            if (Debug_excel != null)
            {
                Debug_excel.Release_excel();
                Excel_file_empty = true;
            }
        }

        /// <summary>
        /// Get all robot debug parameters from Debug_info_Table table in GlobalVariables
        /// </summary>
        /// <param name="debug_type"></param>
        /// <returns> List of parameter names as string </returns>
        public static List<string> Get_robot_all_debug_parameters(int debug_type)
        {
            // Flattens the parameter names of every matching row in table order; a name found in
            // two rows appears twice. A null table gives an empty list.
            if (GlobalVariables.Debug_info_Table != null)
                return GlobalVariables.Debug_info_Table.FindAll(selected_debug => selected_debug.Robot_type == Robot_info.Robot_type && selected_debug.Debug_id == debug_type).SelectMany(debug_data => debug_data.Debug_data.Select(names => names.Name)).ToList();
            else
                return new List<string>();

        }

        /// <summary>
        /// Add a row into the text file
        /// </summary>
        /// <param name="row_data">row to add into file, already formated</param>
        public static void Add_debug_row_to_text_file(string row_data, string unfiltered_raw_data)
        {
            // The header (serial number, date in d/M/yyyy HH:mm:ss, blank line) is written only
            // when the filtered file is missing. This write is outside the try, so its exceptions
            // reach the caller. The unfiltered file gets no header.
            if (!System.IO.File.Exists(Application_local_folder_path + @"Temp\" + Start_application_date_time + ".txt"))
                System.IO.File.AppendAllText(Application_local_folder_path + @"Temp\" + Start_application_date_time + ".txt", "Robot S/N " + Robot_info.Robot_serial_number + Environment.NewLine + "Date " + DateTime.Now.ToString("d/M/yyyy HH:mm:ss") + Environment.NewLine + Environment.NewLine);

            try
            {
                // No line break is added, so row_data and unfiltered_raw_data must carry their
                // own. Each file is opened and closed on every call.
                System.IO.File.AppendAllText(Application_local_folder_path + @"Temp\" + Start_application_date_time + ".txt", row_data);
                System.IO.File.AppendAllText(Application_local_folder_path + @"Temp\unfiltered_" + Start_application_date_time + ".txt", unfiltered_raw_data);
            }
            catch (Exception ex)
            {
                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name);
                return;
            }
        }

        /// <summary>
        /// Writes the queued debug rows into the workbook, oldest first (the background thread's
        /// Save_debug_param state, and Save_debug_file for the rest).
        /// </summary>
        static void Save_debug_rows()
        {
            // Each row is removed after Add_debug_row_to_excel returns. That method catches its
            // own errors, so a row that fails is logged and still leaves the queue. The queue
            // field must be non-null, because lock on null throws.
            List<GlobalVariables.DebugInfoType> queue = Debug_selection_data_to_save;
            lock (queue)
            {
                while (queue.Count != 0)
                {
                    Add_debug_row_to_excel(queue[0]);
                    queue.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Add Debug raw data line to Excel file
        /// </summary>
        /// <param name="debug_info_type"></param>
        public static void Add_debug_row_to_excel(GlobalVariables.DebugInfoType debug_info_type)
        {
            try
            {
                if (debug_info_type == null)
                    return;
                List<string> row = new List<string>();
                List<string> row_user_selected = new List<string>();

                // One sheet per debug name and row number, for example "Motor_2". The first row
                // seen for a name creates the sheet and its header, so a later row with other
                // parameters is written under that first header.
                string sheet_name = debug_info_type.Debug_name + "_" + debug_info_type.Debug_row_number;
                if (!Sheets_name.ContainsKey(sheet_name))
                {
                    Sheets_name.Add(sheet_name, Debug_excel.Create_new_sheet(sheet_name));
                    row.Add("Time Stamp");
                    row.AddRange(debug_info_type.Debug_data.Select(param => param.Name)); //Get the param names of param list
                    Debug_excel.Add_row(Sheets_name[sheet_name], row, true);
                    // Starts a new list so the data row does not follow the header cells.
                    row = new List<string>();
                }

                // The data row is the timestamp followed by the values in Debug_data order, which
                // lines up with the header's column order.
                row.Add(debug_info_type.Time_stamp);
                foreach (GlobalVariables.DebugInfoType.DebugParametersType param in debug_info_type.Debug_data) //Get the param value of the param list
                {
                    row.Add(param.Value);

                    if (param.Show_param)
                    {
                        //Manage the user selection table
                        if (Debug_user_selection_table.Rows.Count == 0 || Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1]["Time Stamp"].ToString() != debug_info_type.Time_stamp)
                        {
                            Debug_user_selection_table.Rows.Add();
                            Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1]["Time Stamp"] = debug_info_type.Time_stamp;
                        }
                        // A column added here leaves the cells of earlier rows empty (DBNull).
                        if (!Debug_user_selection_table.Columns.Contains(param.Name))
                            Debug_user_selection_table.Columns.Add(param.Name);
                        Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1][param.Name] = param.Value;
                    }
                }

                Debug_excel.Add_row(Sheets_name[sheet_name], row, true);
                // Only a written row marks the file non-empty; a row that fails is logged and
                // does not make Save_debug_file save the workbook.
                Excel_file_empty = false;
            }
            catch (Exception ex)
            {
                Catch_exception(ex, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Set new debug window view configuration and save it as default
        /// </summary>
        public static void Set_debug_window_view_configuration(bool debug_show_params_window, bool debug_show_raw_data_window, bool debug_show_selection_window, bool debug_show_graph_window)
        {
            // Sets the in-memory flags used now, then stores the same four values in the
            // application settings so they load on the next start.
            Debug_show_params_window = debug_show_params_window;
            Debug_show_raw_data_window = debug_show_raw_data_window;
            Debug_show_selection_window = debug_show_selection_window;
            Debug_show_graph_window = debug_show_graph_window;

            Properties.Settings.Default.Debug_window_show_params = debug_show_params_window;
            Properties.Settings.Default.Debug_window_show_raw_data = debug_show_raw_data_window;
            Properties.Settings.Default.Debug_window_show_selection = debug_show_selection_window;
            Properties.Settings.Default.Debug_window_show_graph = debug_show_graph_window;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
        }

        /// <summary>
        /// Enable saving debug data to Excel file and save it as default
        /// </summary>
        public static void Enable_debug_excel_file(bool enable)
        {
            // Returns early when nothing changes, so settings are not rewritten and enabling twice
            // cannot rebuild the workbook and drop queued rows. Enabling also deletes the temp
            // text files through Init_debug_excel_param; disabling releases the workbook but keeps
            // the queue.
            if (Enable_excel_file == enable)
                return;

            Enable_excel_file = enable;

            Properties.Settings.Default.Enable_excel_file = enable;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();

            if (enable)
            {
                Init_debug_excel_param();
            }
            else
            {
                Release_excel_file();
            }

        }

        /// <summary>
        /// Enable auto start debug option
        /// </summary>
        public static void Enable_debug_auto_start(bool enable)
        {
            if (Debug_auto_start_enable == enable)
                return;

            Debug_auto_start_enable = enable;

            Properties.Settings.Default.debug_auto_start_enable = enable;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();

            // Of these option setters, only this one publishes DebugWindowConfigurationEvent; it
            // carries every current window and option flag, not just the one changed.
            Publish(new DebugWindowConfigurationEvent(Debug_show_params_window, Debug_show_raw_data_window, Debug_show_selection_window, Debug_show_graph_window, Enable_excel_file, Debug_auto_start_enable, Robot_sleep_mode_enable));
        }

        /// <summary>
        /// Enable robot sleep mode option
        /// </summary>
        public static void Enable_robot_sleep_mode(bool enable)
        {
            // Like the other setters it skips unchanged values; it persists the flag but publishes
            // no event.
            if (Robot_sleep_mode_enable == enable)
                return;

            Robot_sleep_mode_enable = enable;

            Properties.Settings.Default.Robot_sleep_mode_enable = enable;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
        }

        public static List<string> Serach_stop_operation(string file_path)
        {
            // Reads the whole file at once. A missing or unreadable file throws here, and nothing
            // in this method catches it.
            string[] lines = System.IO.File.ReadAllLines(file_path);
            List<string> found_line = lines.Where(l => l.Contains("auto oper stop 1:")).ToList();
            // Uses the same Contains filter over the same lines as found_line, so the i-th index
            // is the position of the i-th found line.
            List<int> found_indexes = lines.Select((s, i) => new { Str = s, Index = i }).Where(x => x.Str.Contains("auto oper stop 1:")).Select(x => x.Index).ToList();

            for (int i = 0; i < found_line.Count(); i++)
            {
                // Lines containing "T" are used as they are. Other matches get the following line
                // appended (none after the last line), all prefixed with the file name.
                if (found_line[i].Contains("T"))
                    found_line[i] = Path.GetFileName(file_path) + " " + found_line[i];
                else
                {
                    // The next line is joined with no separator. For example, lines[4] "auto oper
                    // stop 1: 3" in log.txt gives "log.txt auto oper stop 1: 3" followed directly
                    // by lines[5]. The "T" test is case-sensitive.
                    found_line[i] = Path.GetFileName(file_path) + " " + found_line[i] + (found_indexes[i] + 1 < lines.Length ? lines[found_indexes[i] + 1] : string.Empty);
                }
            }

            return found_line;
        }

        #endregion

    }
}
