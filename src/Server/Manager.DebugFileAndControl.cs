/*
 * Reads a robot debug log, chosen by path or by file dialog, and repairs lines whose " T*" time
 * stamp is missing or malformed. It then splits the lines into timed event text and numeric
 * parameter series and publishes both in one DebugFileAnalizeEvent. Load_debug_file calls
 * Fix_sd_card_debug first; that method edits the line list in place and may set the log date that
 * later steps use to date every stamp. Cut_debug_by_time_stamp separately returns the stamped
 * lines around an auto stop. The remaining methods forward robot commands to Robot_api, write
 * sensor readings into GlobalVariables.RobotState, or publish and log command results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Load a robot debug file, analyze it and publish the result
        /// </summary>
        public static void Load_debug_file(GlobalVariables.RobotType robot_type, string file_path = null, TimeSpan? time_span = null, int time_range = 5)
        {
            // With no path, a dialog opens at the desktop when that folder exists. A cancelled
            // dialog leaves FileName empty, so file_path stays null and nothing is read or
            // published.
            if (file_path == null)
            {
                OpenFileDialog open_file_dialog = new OpenFileDialog();

                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                DirectoryInfo directory = new DirectoryInfo(desktopPath);
                if (directory.Exists)
                    open_file_dialog.InitialDirectory = desktopPath;
                open_file_dialog.Filter = "Log files (*.txt)|*.txt|SD files (*.sd)|*.sd|All files (*.*)|*.*";
                open_file_dialog.ShowDialog();
                if (open_file_dialog.FileName != null && open_file_dialog.FileName != string.Empty) 
                file_path = open_file_dialog.FileName;
            }
           
            if (file_path != null)
            {
                Server.Events.DebugFileAnalizeEvent Debug_event = new Server.Events.DebugFileAnalizeEvent();
                List<GlobalVariables.DebugFileDataType> Debug_files = new List<GlobalVariables.DebugFileDataType>();
                List<GlobalVariables.DebugFileParamType> Debug_file_params = new List<GlobalVariables.DebugFileParamType>();
                List<GlobalVariables.DebugFileParamvaluesType> Debug_file_params_values = new List<GlobalVariables.DebugFileParamvaluesType>();
                DateTime date_time = new DateTime();

                // A line whose text before " T*" equals one of these header strings for the robot
                // type is kept out of the standard event list below.
                List<string> all_debug_headers = (from robot in GlobalVariables.Debug_info_Table where robot.Robot_type == robot_type select robot.Debug_string).Distinct<string>().ToList();
                

                GlobalVariables.DebugFileDataType Debug_type;
                GlobalVariables.DebugFileParamType Debug_file_param;
                GlobalVariables.DebugFileParamvaluesType Debug_file_params_value;



                // The whole file is read at once; a read error is not caught here and reaches the
                // caller.
                var debug_file_data = File.ReadAllText(file_path);
                // Whitespace-only lines are deleted and "\r\r\n" is collapsed so splitting on
                // CRLF (or LF) yields one entry per log line.
                debug_file_data = System.Text.RegularExpressions.Regex.Replace(debug_file_data, @"^\s+$[\r\n]*", string.Empty, System.Text.RegularExpressions.RegexOptions.Multiline);
                debug_file_data = debug_file_data.Replace("\r\r\n", "\r\n");
                // "\r\n" is listed before "\n" so CRLF endings leave no stray '\r'.
                // StringSplitOptions.None keeps empty entries, which the later filters drop.
                List<string> log_data = debug_file_data.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
                // Only lines lacking the " T*" separator go to Fix_sd_card_debug. The title row at
                // index 0 is why that method starts at 1.
                List<string> fixed_debugs = log_data.FindAll(f => f.Split(new string[] { " T*" }, StringSplitOptions.None).Count() < 2);
                List<string> unfixed_debugs = new List<string>();
                fixed_debugs.Insert(0, "Fixed Rows");

                unfixed_debugs.Add("Unfixed Rows");
                // After this call, log_data holds the repaired lines and each fixed_debugs entry
                // carries its outcome. unfixed_debugs holds the dropped lines, and date_time holds
                // the date from the "Date" header, or its default when none was parsed.
                Fix_sd_card_debug(ref fixed_debugs, ref log_data, ref date_time, ref unfixed_debugs);

                // "100 " lines are parameter rows handled below. Every other line that is not
                // empty and not a known header becomes a standard event, "200 " lines included.
                var undefined_debug_data = log_data.Where(debug => debug.StartsWith("100 ")).ToList<string>();
                var freestyle_debug_data = log_data.Where(debug => debug.StartsWith("200 ")).ToList<string>();
                List<string> standard_debug_data = log_data.Where(debug => !debug.StartsWith("100 ")).ToList().
                    Where(debug => debug != String.Empty && !all_debug_headers.Any(header => debug != string.Empty && header == (debug.Contains(" T*") ? debug.Remove(debug.IndexOf(" T*")) : debug))).ToList();

                // Each standard line must contain " T*" followed by an HH:mm:ss:ff stamp, where ff
                // is hundredths; otherwise the index or ParseExact throws and the load stops. The
                // parsed values carry the current date until it is replaced below.
                var standard_times = standard_debug_data.Select(row => DateTime.ParseExact(row.Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None)).ToList();
                // With no log date, stamps keep the current date and no pair is filtered out
                // later.
                if (date_time != new DateTime())
                {
                    if (time_span != null && time_span != new TimeSpan())
                    {
                        for (int time_index = 0; time_index < standard_times.Count; time_index++)
                        {
                            // Only stamps strictly inside time_span ± time_range minutes are moved
                            // to the log date; e.g. 10:00 with range 5 accepts 09:55:30 but not
                            // 09:55:00. The others lose their date, so the pairs with them are
                            // dropped below even when the log is from today.
                            if (standard_times[time_index].TimeOfDay.TotalMinutes < time_span.Value.TotalMinutes + time_range && standard_times[time_index].TimeOfDay.TotalMinutes > time_span.Value.TotalMinutes - time_range) standard_times[time_index] = date_time.Add(standard_times[time_index].TimeOfDay);
                            else standard_times[time_index] = new DateTime(standard_times[time_index].TimeOfDay.Ticks);
                        }
                    }
                    else
                    {
                        // Without a window, every stamp moves to the log date and keeps its time
                        // of day.
                        for (int time_index = 0; time_index < standard_times.Count; time_index++)
                        {
                            standard_times[time_index] = date_time.Add(standard_times[time_index].TimeOfDay);
                        }
                    }
                }

                // Substring(15) skips the 15 characters of "auto oper stop:". So "auto oper stop:
                // 12" looks up reason id 12 for this robot type and becomes "auto oper stop: "
                // plus that reason's user message. An unknown id or a null Stop_reasons keeps the
                // raw text, and non-numeric text after the prefix makes int.Parse throw.
                var debug_events = standard_debug_data.Select(p => p.Split(new string[] { " T*" }, StringSplitOptions.None)[0]).Select(p => !p.Contains("auto oper stop:") ||
                    GlobalVariables.Stop_reasons == null || GlobalVariables.Stop_reasons.Find(stop => stop.Robot_type == robot_type && stop.Stop_reason_id == int.Parse(p.Substring(15).Replace(" ", "").ToString())) == null
                    ? p : "auto oper stop: " + GlobalVariables.Stop_reasons.Find(stop => stop.Robot_type == robot_type && stop.Stop_reason_id == int.Parse(p.Substring(15).Replace(" ", "").ToString())).User_message).ToList<string>();
                // Times and texts both come from standard_debug_data in the same order, so each
                // time is paired with the text of its own line.
                var standard_date_time_pairs = EnumerableEx.ZipAll(standard_times, debug_events, (time, event_text) => new GlobalVariables.DateTimeStringPair(time, event_text)).ToList();
                // With a zero span every stamp already carries the log date, so only a non-zero
                // window actually drops rows here.
                if (time_span != null && date_time != new DateTime()) standard_date_time_pairs.RemoveAll(x => x.DateTime.Date != date_time.Date);

                   


                if (undefined_debug_data.Count > 0)
                {
                    // The second word of each "100 " line is its type id. For example, "100 7 2 15
                    // -3 T*12:00:01:50" has type 7, row id 2 and values 15 and -3. Non-numeric ids
                    // are skipped.
                    List<string> debugs_types = (from types in undefined_debug_data select types.Split(' ')[1]).Distinct().ToList();
                    foreach (var debug_type_id in debugs_types)
                    {

                            int debug_id;
                        if (!int.TryParse(debug_type_id, out debug_id))
                                continue;
                            Debug_file_params = new List<GlobalVariables.DebugFileParamType>();
                            Debug_type = new GlobalVariables.DebugFileDataType();
                            // Definitions for this robot type and id supply the display name and
                            // parameter names; with none, the series is named "New debug".
                            var debugs = GlobalVariables.Debug_info_Table.FindAll(debug => debug.Robot_type == robot_type && debug.Debug_id == debug_id);
                            Debug_type.Debug_name = debugs.Count > 0? debugs[0].Debug_name : "New debug";
                            // last_debug_time and debug_day track midnight rollovers. A stamp
                            // earlier than the one before it, such as 00:00:02:00 after
                            // 23:59:58:00, adds one day to it and to every later value of this
                            // type.
                            DateTime last_debug_time = new DateTime();
                            int debug_day = 0;
                            foreach (var debugs_data in undefined_debug_data.FindAll(type => type.Split(' ')[1] == debug_type_id))
                            {
                                // An exception in one line is swallowed, so it loses only the
                                // values not yet added from that line, and the rest of the type
                                // continues.
                                try
                                {

                                    var data_lines = debugs_data.Split(new string[] { " T*" }, StringSplitOptions.None).ToList<string>();
                                    // Lines without a stamp are skipped. A stamp that fails
                                    // TryParseExact becomes 00:00 rather than an error, which can
                                    // also count as a rollover.
                                    if (data_lines.Count < 2)
                                    {
                                        continue;
                                    }
                                    // One trailing space is trimmed so the word split does not
                                    // produce an empty last value.
                                    if (data_lines[0].EndsWith(" "))
                                        data_lines[0] = data_lines[0].Remove(data_lines[0].Length - 1);
                                    var parameters = data_lines[0].Split(' ').ToList<string>();
                                    DateTime debug_time;
                                    DateTime.TryParseExact(data_lines[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None, out debug_time);
                                    // The comparison uses time of day only, because the log date
                                    // may already have been applied to the previous stamp.
                                    if (debug_time.TimeOfDay < last_debug_time.TimeOfDay)
                                    {
                                        debug_day++;
                                    }
                                    if (date_time != new DateTime()) debug_time = date_time.Add(debug_time.TimeOfDay);
                                    last_debug_time = debug_time;
                                    Debug_file_param = new GlobalVariables.DebugFileParamType();
                                    // Words from index 3 on are values. Each pair of row id and
                                    // word position is one series, so the same position on
                                    // different rows stays separate.
                                    for (int i = 3; i < parameters.Count; i++)
                                    {
                                        Debug_file_params_value = new GlobalVariables.DebugFileParamvaluesType();
                                        Debug_file_params_value.Timestamp = debug_time.AddDays(debug_day);
                                        Debug_file_params_value.Value_string = parameters[i];
                                        // Value_string keeps the raw word; Value is 0 when the
                                        // word is not a number.
                                        double.TryParse(parameters[i], out Debug_file_params_value.Value);



                                        Debug_file_param = Debug_file_params.Find(parameter => parameter.Row_id == parameters[2] && parameter.Param_id == i);
                                        if (Debug_file_param == null)
                                        {
                                            Debug_file_param = new GlobalVariables.DebugFileParamType();
                                            // The name comes from the definition whose
                                            // Debug_row_number matches the row id, taking
                                            // Debug_data[i - 3]. Past its end the name is "Param "
                                            // + (i - 2), so the first value is "Param 1".
                                            var debug = debugs.Find(name => name.Debug_row_number.ToString() == parameters[2]);
                                        if (debug != null && debug.Debug_data.Count() > (i - 3))
                                                Debug_file_param.Name = debug.Debug_data[i - 3].Name;
                                            else
                                                Debug_file_param.Name = "Param " + (i - 2);

                                            Debug_file_param.Row_id = parameters[2];
                                            Debug_file_param.Param_id = i;

                                            Debug_file_param.Values.Add(Debug_file_params_value);
                                            Debug_file_params.Add(Debug_file_param);
                                        }
                                        else
                                        {
                                            Debug_file_param.Values.Add(Debug_file_params_value);
                                        }


                                    }

                                    // The same list object is assigned on each line; after the
                                    // loop it holds every series of this type.
                                    Debug_type.Debug_parameters = Debug_file_params;

                                }
                                catch (Exception e)
                                {
                            }
                            }
                            // The type is added even when none of its lines yielded values.
                            Debug_files.Add(Debug_type);

                        }


                    }
                    

                Debug_event.Undefined_debug_file_data = Debug_files;
                    Debug_event.Standard_debug_file_data = standard_date_time_pairs;
                    Debug_event.Fixed_debugs = fixed_debugs;
                    Debug_event.Unfixed_debugs = unfixed_debugs;
                // auto_stop_time_span is set only for a non-zero window and otherwise keeps its
                // default.
                if (time_span != null && time_span != new TimeSpan()) Debug_event.auto_stop_time_span = time_span.Value;
                    Publish(Debug_event, false);
            }



        }

        /// <summary>
        /// Walks the lines without " T*" in log order and repairs each one in log_data in place, so
        /// the line above has already been repaired when a stamp is interpolated. Entries are found
        /// by content with IndexOf, so among duplicate lines the first still-unrepaired copy is
        /// used. Dropped lines go to unfixed_debugs unless they are blank or a bare stamp.
        /// </summary>
        public static void Fix_sd_card_debug(ref List<string> fixed_debugs, ref List<string> log_data, ref DateTime date_time, ref List<string> unfixed_debugs)
        {
            for (int debug_offset = 1; debug_offset < fixed_debugs.Count; debug_offset++)
            {
                bool remove_debug = false;
                string debug_string = fixed_debugs[debug_offset];
                // The Date branch moves debug_offset past the headers it stamps; the note is this entry's.
                int report_offset = debug_offset;
                int index_in_log_data = log_data.IndexOf(debug_string);
                // The serial header is recognised only as the first line. Its stamp comes from the
                // "Date" line at index 1; a missing or short second line throws, and the exception
                // is passed to Catch_exception.
                if (log_data.IndexOf(debug_string) == 0 && debug_string.StartsWith("Robot S/N "))
                {
                    try
                    {
                        var date = log_data[1].Split(' ');
                        var date_items = date[1].Split('/');
                        // Header lines take their time from the third word of the "Date" line
                        // (HH:mm:ss) plus a fixed hundredths suffix. This lets them parse as
                        // HH:mm:ss:ff and keeps their order: ":00" for the serial line, then ":01"
                        // to ":04".
                        log_data[0] = log_data[0] + " T*" + date[2] + ":00";
                    }
                    catch (Exception e)
                    {
                        Catch_exception(e, MethodBase.GetCurrentMethod().Name);
                    }


                }
                else if (log_data.IndexOf(debug_string) == 1 && debug_string.StartsWith("Date "))
                {
                    // The Date line holds day/month/year as its second word and HH:mm:ss as its
                    // third; date_time is built from these parts as year, month, day.
                    try
                    {
                        var date = log_data[1].Split(' ');
                        var date_items = date[1].Split('/');
                        log_data[1] = log_data[1] + " T*" + date[2] + ":01";
                        if (log_data[2].Contains("Robot Info") && !log_data[2].Contains(" T*"))
                        {
                            log_data[2] = log_data[2] + " T*" + date[2] + ":02";
                            // Advancing debug_offset skips the following fixed_debugs entries,
                            // which are taken to be these same header lines. They are not
                            // processed again, and their report entries get no suffix.
                            debug_offset++;
                        }
                        if (log_data[3].Contains("File Info") && !log_data[3].Contains(" T*"))
                        {
                            log_data[3] = log_data[3] + " T*" + date[2] + ":03";
                            debug_offset++;
                        }   
                        // With fewer than five lines the index throws after the Date line is
                        // already stamped; the exception is logged and date_time keeps its earlier
                        // value.
                        if (log_data[4].Contains("Reset Info") && !log_data[4].Contains(" T*"))
                        {
                            log_data[4] = log_data[4] + " T*" + date[2] + ":04";
                            debug_offset++;
                        }
                        // Convert.ToInt16 parses each part; an invalid day or month throws and is
                        // logged the same way.
                        date_time =new DateTime(Convert.ToInt16(date_items[2]), Convert.ToInt16(date_items[1]), Convert.ToInt16(date_items[0]));
                    }
                    catch (Exception e)
                    {
                        Catch_exception(e, MethodBase.GetCurrentMethod().Name);
                    }


                }
                else if (debug_string.StartsWith(" T*") || (debug_string.StartsWith(" T*".Replace(" ", "")) && debug_string.Length<14) || debug_string == string.Empty || debug_string == " ")
                {
                    // Blank lines and a bare "T*" stamp shorter than 14 characters, such as
                    // "T*12:00:01:50" at 13, are dropped without going to unfixed_debugs. Such a
                    // bare stamp is first read as the neighbour of the line above it.
                    log_data.Remove(debug_string);
                    remove_debug = true;
                }
                else if (debug_string.Split(new string[] { " T*".Replace(" ","") }, StringSplitOptions.None).Count() == 2)
                {
                    // A single "T*" without the leading space becomes the separator; for example,
                    // "motor onT*12:00:01:50" becomes "motor on T*12:00:01:50".
                    log_data[index_in_log_data] = debug_string.Replace(" T*".Replace(" ", ""), " T*");

                }
                else if(!debug_string.Contains(" T*"))
                {
                    try
                    {
                        if (log_data[index_in_log_data].Contains("bumper")){ }
                        // The last line takes the midpoint of the two stamps above it; for
                        // example, 12:00:01:00 and 12:00:02:00 give 12:00:01:50.
                        if (index_in_log_data + 1 == log_data.Count)
                        {
                            DateTime first = DateTime.ParseExact(log_data[index_in_log_data - 2].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            DateTime second = DateTime.ParseExact(log_data[index_in_log_data - 1].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            log_data[index_in_log_data] = log_data[index_in_log_data] + " T*" + (first + new TimeSpan((second - first).Ticks / 2)).ToString("HH:mm:ss:ff");
                        }
                        else if (!log_data[index_in_log_data + 1].Contains("T"))
                        {
                            // A next line with no "T" at all cannot supply a stamp, so the stamp
                            // after '*' in the line above is copied.
                            var previous_line_parts = log_data[index_in_log_data - 1].Split('*');
                            log_data[index_in_log_data] = log_data[index_in_log_data] + " T*" + previous_line_parts[1];
                        }
                        else if (log_data[index_in_log_data + 1].StartsWith("T"))
                        {
                            // A next line starting with "T" is a bare stamp. Remove(0, 2) strips
                            // "T*", and the midpoint between the line above and that stamp is
                            // used.
                            DateTime first = DateTime.ParseExact(log_data[index_in_log_data - 1].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            DateTime second = DateTime.ParseExact(log_data[index_in_log_data + 1].Remove(0, 2), "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            log_data[index_in_log_data] = log_data[index_in_log_data] + " T*" + (first + new TimeSpan((second - first).Ticks / 2)).ToString("HH:mm:ss:ff");

                        }
                        else
                        {
                            // Otherwise the stamp is the midpoint of the stamps on the lines above
                            // and below.
                            DateTime first = DateTime.ParseExact(log_data[index_in_log_data - 1].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            DateTime second = DateTime.ParseExact(log_data[index_in_log_data + 1].Split(new string[] { " T*" }, StringSplitOptions.None)[1], "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None);
                            log_data[index_in_log_data] = log_data[index_in_log_data] + " T*" + (first + new TimeSpan((second - first).Ticks / 2)).ToString("HH:mm:ss:ff");

                        }
                    }
                    catch (Exception e)
                    {
                        // The first line (which has no line above), a line no longer found, or an
                        // unparsable neighbour ends here, and the line is moved to unfixed_debugs.
                        unfixed_debugs.Add(debug_string);
                        log_data.Remove(debug_string);
                        remove_debug = true;
                    }
                }
                else
                {
                    unfixed_debugs.Add(debug_string);
                    log_data.Remove(debug_string);
                    remove_debug = true;
                }
                // A kept line reports its repaired text. When it was not found and not removed,
                // nothing is appended.
                if(remove_debug)
                    fixed_debugs[report_offset] = fixed_debugs[report_offset] + " => Removed.";
                else if (index_in_log_data >= 0)
                    fixed_debugs[report_offset] = fixed_debugs[report_offset] + " => " + log_data[index_in_log_data];
            }

        }
        public static List<string> Cut_debug_by_time_stamp(string file_path, string auto_stop, int time_range = 5)
        {
            var all_lines = System.IO.File.ReadAllLines(file_path);

            // The stamped lines within time_range minutes of the first stamped line that contains
            // auto_stop; none when no such line is found.
            Func<string, DateTime?> stamp = line =>
            {
                DateTime time;
                string[] parts = line.Split(new string[] { " T*" }, StringSplitOptions.None);
                // A line counts as stamped only with exactly one " T*". The trimmed stamp is
                // parsed as HH:mm:ss:ff on the current date, so lines either side of midnight are
                // almost a day apart and fall outside the range.
                return parts.Length == 2 && DateTime.TryParseExact(parts[1].Trim(), "HH:mm:ss:ff", null, System.Globalization.DateTimeStyles.None, out time) ? time : (DateTime?)null;
            };
            // Matching uses plain Contains on the whole line. For example, a stop at 12:10:00:00
            // with range 5 keeps stamps from 12:05:00:00 through 12:15:00:00 inclusive.
            string stop_line = all_lines.FirstOrDefault(line => line.Contains(auto_stop) && stamp(line) != null);
            if (stop_line == null)
                return new List<string>();
            DateTime stop_time = stamp(stop_line).Value;

            return all_lines.Where(line => stamp(line) != null && Math.Abs((stamp(line).Value - stop_time).TotalMinutes) <= time_range).ToList();
        }
        /// <summary>
        /// Enable/Disable ble debug
        /// </summary>
        /// <param name="enable"> 1- enable, 0 - disable</param>
        public static void Enable_ble_debug(bool enable)
        {

            // Sends only when the robot is connected over BLE and is an RX or RT model; otherwise
            // nothing happens. enable becomes byte 1 or 0 and is sent without waiting for an ack.
            if (Get_connection_type(GlobalVariables.DeviceType.Robot) == GlobalVariables.ConnectionType.Ble)
                if (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot || Robot_info.Robot_type == GlobalVariables.RobotType.RT_robot)
                    Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", "Enable_ble_debug"), new List<byte> { Convert.ToByte(enable) }, false, SHORT_TIME_FOR_ROBOT_RESPONSE);

        }
        public static void Analayze_navigation_debug(List<double> robot_state)
        {
            // A new dictionary replaces the shared one, so no key from an earlier call remains and
            // Add cannot meet a duplicate. robot_state needs at least 15 values in this order; a
            // shorter list throws partway and leaves the new dictionary partly filled, and extra
            // values are ignored.
            GlobalVariables.RobotState.Robot_sensors_state = new Dictionary<int, double>();
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Left, robot_state[0]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Front_Left, robot_state[1]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Front_Right, robot_state[2]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Right, robot_state[3]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Collision, robot_state[4]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Lane, robot_state[5]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Gps, robot_state[6]);
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Rear, robot_state[7]);

            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Left_2, robot_state[8]);       
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Front_Left_2, robot_state[9]);       
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Front_Right_2, robot_state[10]);       
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Right_2, robot_state[11]);       
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Collision_2, robot_state[12]);       
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Lane_2, robot_state[13]);       
            GlobalVariables.RobotState.Robot_sensors_state.Add((int)GlobalVariables.RobotLasersDirectionType.Gps_2, robot_state[14]);       
        }

        #region Control functions
        //Robot functions
        public static bool Robot_miscellaneous(string miscellaneous_type, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {

            // The name is looked up in MiscellaneousType. When that returns -1, a numeric string
            // such as "12" is used as the raw index, and any other string leaves -1 to be sent.
            int misc_index = Get_index_of_enum_value("MiscellaneousType", miscellaneous_type, "");
            if ((misc_index == -1) && int.TryParse(miscellaneous_type, out int misc_val))
                misc_index = misc_val;
            Boolean result = Robot_api.Robot_send_miscellaneous(misc_index, parameters, wait_for_ack, max_waiting_time);
            // Without an ack the API result is not used and true is returned.
            if (wait_for_ack)
                return result;
            return true;

        }
        public static void Robot_factory_default(RobotAPI.FactoryDefaultType factory_default_type, bool wait_for_ack = false, int max_waiting_time = LONG_TIME_FOR_ROBOT_RESPONSE, bool show_message_to_user = false, object sender = null)
        {
            // The outcome is published either as a FactoryDefaultEvent with a "<type> success." or
            // "<type> failed." message, or as a GeneralEvent carrying only the result. In both
            // cases a log line records it.
            Boolean result = Robot_api.Factory_default_performe(factory_default_type, wait_for_ack, max_waiting_time);
            if (show_message_to_user)
            {
                String text = string.Empty;
                if (result)
                    text = GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()) + " success.";
                else
                    text = GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()) + " failed.";
                Publish(new Events.FactoryDefaultEvent(result, text, factory_default_type, sender), false);
            }
            else
                Publish(new Server.Events.GeneralEvent(response_value: result), false);
            Add_line_to_log_file("Factory default " + GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()), result.ToString());
        }
        public static Boolean Robot_reset(Boolean wait_for_wake_up, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // With wait_for_wake_up this blocks for SHORT_TIME_FOR_ROBOT_RESPONSE and then sends a
            // dummy limited to 3000. The dummy's result is ignored, and only the reset result is
            // returned.
            var result = Robot_api.Reset(wait_for_ack, max_waiting_time);
            if (wait_for_wake_up)
            {  Thread.Sleep(SHORT_TIME_FOR_ROBOT_RESPONSE);
                Robot_dummy(3000); }
            return result;
        }
        public static Boolean Robot_dummy(int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return Robot_api.Dummy(max_waiting_time);
        }
        public static void Final_test_enable()
        {
            Robot_api.Final_test_enable();
        }
        public static GlobalVariables.RobotType Robot_get_type(bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return Robot_api.Robot_get_type(wait_for_ack, max_waiting_time);
        }
        public static void Robot_fake_button_press(byte button_index)
        {
            bool retry_response_flag = false;

            // The loop runs once: a single press with a 3000 limit. A failure is only logged, and
            // nothing is returned to the caller.
            for (int retries = 0; retries < 1; retries++)
            {
                if (Robot_api.Robot_fake_button_press(button_index, 3000))
                {
                    retry_response_flag = true;


                    break;
                }
                Add_line_to_log_file("Robot_fake_button_press", "Fake button Not recived");
            }
            if (!retry_response_flag)
            {
            }
        }
        public static void Robot_mow_motors_enable(Int16 time, Byte left_pwm, Byte right_pwm, Byte left_direction, Byte right_direction)
        {
            // The argument order differs from Robot_drive_motors_enable: here the pwm values come
            // before the directions, while there the directions come first. Each method passes its
            // arguments to Robot_api in that same order.
            Robot_api.Mow_motors_enable(time, left_pwm, right_pwm, left_direction, right_direction);
        }
        public static void Robot_drive_motors_enable(Byte left_direction, Byte right_direction, Byte left_pwm, Byte right_pwm)
        {
            Robot_api.Drive_motors_enable(left_direction, right_direction, left_pwm, right_pwm);
        }
        #endregion
    }
}
