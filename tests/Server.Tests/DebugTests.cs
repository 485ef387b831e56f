/*
 * Integration tests for the Manager's debug features against a connected robot from a shared
 * fixture: the live debug stream written to text files and a workbook, the misc bitmap parameter,
 * the published window settings, offline analysis of a saved debug text file, cut and search
 * helpers, and Excel export and import. Many tests swap the global Debug_info_Table for a small
 * "Power" definition and put the old one back in finally. The shared robot and global state are
 * why the class sits in the "Manager" collection, whose tests xUnit runs one at a time. Each
 * instance gets its own scratch folder, deleted on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Server.Tests
{
    /// <summary>
    /// Live robot debug to text and Excel files, offline debug-file analysis, Excel import and
    /// export (issue 6).
    /// </summary>
    [Collection("Manager")]
    public class DebugTests : IDisposable
    {
        /// <summary>
        /// Comes from the collection fixture, so every test talks to the same robot link.
        /// </summary>
        private readonly ConnectedRobot robot;
        /// <summary>
        /// Set one second early so that Temp_file still counts a file written in the same second
        /// the test started.
        /// </summary>
        private readonly DateTime started = DateTime.UtcNow.AddSeconds(-1);
        /// <summary>
        /// The process id in the name keeps separate test processes from sharing a scratch folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "debug-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

        public DebugTests(ConnectedRobot robot)
        {
            this.robot = robot;
            // The scratch folder must exist before any test saves into it, because Save_debug_file
            // and Export_to_excel are given it as a target.
            Directory.CreateDirectory(folder);
            // The debug text files go to <app>Temp\, which the Manager creates only for Brisalia and Devtools.
            Directory.CreateDirectory(Path.Combine(Manager.Application_local_folder_path.Replace('\\', '/'), "Temp"));
        }

        public void Dispose()
        {
            // Recursive delete removes everything the test saved here, including the .txt and
            // .xlsx outputs.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Finds the newest file in the app's Temp folder that matches the pattern and was written
        /// since this test started, or null if there is none. Older files from earlier runs are
        /// ignored.
        /// </summary>
        private string Temp_file(string pattern)
        {
            // Backslashes become forward slashes so the path also works where the backslash is not
            // a directory separator.
            string temp = Path.Combine(Manager.Application_local_folder_path.Replace('\\', '/'), "Temp");
            return Directory.GetFiles(temp, pattern).Where(f => File.GetLastWriteTimeUtc(f) >= started).OrderBy(File.GetLastWriteTimeUtc).LastOrDefault();
        }

        [Fact]
        public void Live_debug_rows_reach_the_text_files_and_the_workbook()
        {
            // The global table is kept here and restored in finally so that the other tests see
            // their usual definitions.
            List<DebugInfoType> table = Debug_info_Table;
            // Three names are defined, but the robot's rows carry four values. The fourth value
            // has no name, so it shows up as the column "Param 4" in the sheet.
            var power = new DebugInfoType { Robot_type = RobotType.RX_robot, Debug_id = 1, Debug_name = "Power", Debug_row_number = 0 };
            foreach (string name in new[] { "Voltage", "State", "Temperature" })
                power.Debug_data.Add(new DebugInfoType.DebugParametersType { Name = name });
            Debug_info_Table = new List<DebugInfoType> { power };
            try
            {
                Manager.Enable_debug_excel_file(true);
                // Only Voltage is marked visible, so the "User Selection" sheet must end up with
                // Voltage as its only data column.
                Manager.Set_robot_gebug_parameter_visibility(1, "Voltage", true);
                Assert.Equal(new[] { "Voltage", "State", "Temperature" }, Manager.Get_robot_all_debug_parameters(1));
                // Rows starting with "100 " are the ones kept in the filtered file, which becomes
                // session.txt.
                Manager.Add_debug_raw_data_filter(start_with: "100 ");
                Manager.Set_debug_parameters(start_debug: true, add_debug_timestamp: true, debug_selection_enable: true, debug_graph_enable: false);
                // The robot reports "1" once it is streaming. Without this wait, the file checks
                // below could run before any row has been sent.
                ConnectedRobot.Wait_until(() => robot.Link.Control("get debug") == "1", "the debug stream");
                // The unfiltered file is read only after Temp_file finds one, and the test goes on
                // once a text row from the robot has arrived there.
                ConnectedRobot.Wait_until(() => Temp_file("unfiltered_*.txt") != null && File.ReadAllText(Temp_file("unfiltered_*.txt")).Contains("robot state 10"), "debug rows");

                // The test then waits for the robot to report "0", so this save is expected to end
                // the stream as well as write session.txt and session.xlsx.
                Manager.Save_debug_file(folder, "session", true);
                ConnectedRobot.Wait_until(() => robot.Link.Control("get debug") == "0", "the end of the debug stream");

                // Filtered: only data rows, stamped; unfiltered: the text rows too; graph rows
                // (one value) are dropped while the graph is off.
                string[] rows = File.ReadAllLines(Path.Combine(folder, "session.txt"));
                // The first saved line is the header with the robot's serial number, written
                // before any data row.
                Assert.StartsWith("Robot S/N ", rows[0]);
                // Matches a filtered row: "100", debug id 1, row 0, four integers, then the stamp
                // T*hh:mm:ss:cc.
                Assert.Contains(rows, r => System.Text.RegularExpressions.Regex.IsMatch(r, @"^100 1 0 -?\d+ -?\d+ -?\d+ \d+ T\*\d\d:\d\d:\d\d:\d\d$"));
                Assert.DoesNotContain(rows, r => r.StartsWith("robot state"));
                // The stamp is cut off first. A row of exactly four tokens, such as "100 1 0 7",
                // is a single-value graph row, and none may appear while the graph is off.
                Assert.DoesNotContain(File.ReadAllLines(Temp_file("unfiltered_*.txt")), r => r.Split(new[] { " T*" }, StringSplitOptions.None)[0].Split(' ').Length == 4);

                // The sheet is named after the debug name and row number, so Power with row 0
                // gives "Power_0".
                DataTable sheet = new ExcelAPI().Get_sheet_data_to_data_table(Path.Combine(folder, "session.xlsx"), "Power_0");
                Assert.Equal(new[] { "Time Stamp", "Voltage", "State", "Temperature", "Param 4" }, sheet.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // At least ten rows are required so that the sheet comparison below covers more
                // than a handful of stamps.
                Assert.True(sheet.Rows.Count >= 10);
                DataTable selection = new ExcelAPI().Get_sheet_data_to_data_table(Path.Combine(folder, "session.xlsx"), "User Selection");
                Assert.Equal(new[] { "Time Stamp", "Voltage" }, selection.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // One selection row per time stamp (two rows may share one).
                Func<DataTable, IEnumerable<string>> stamps = t => t.Rows.Cast<DataRow>().Select(r => r["Time Stamp"].ToString());
                // The distinct stamps of the Power sheet must equal the selection stamps in the
                // same order, so rows that share a stamp give only one selection row.
                Assert.Equal(stamps(sheet).Distinct(), stamps(selection));
            }
            finally
            {
                // Stops the stream and the stamping first, so the later tests start from a quiet
                // robot.
                Manager.Set_debug_parameters(start_debug: false, add_debug_timestamp: false);
                Manager.Add_debug_raw_data_filter(clear_all: true);
                Manager.Enable_debug_excel_file(false);
                Debug_info_Table = table;
            }
        }

        [Fact]
        public void Debug_misc_bitmap_is_written_and_read_back()
        {
            // The value is written through the Manager, and the robot's own param.2 is polled to
            // confirm that it arrived.
            Manager.Set_robot_debug_misc_bitmap(5);
            try
            {
                ConnectedRobot.Wait_until(() => robot.Link.Control("get param.2") == "5", "the bitmap");
                // The Manager must read back the same value the robot now holds.
                Assert.Equal(5u, Manager.Get_debug_bitmap());
            }
            finally
            {
                // Resets the parameter straight on the robot, so cleanup does not depend on the
                // Manager call under test.
                robot.Link.Control("set param.2 0");
            }
        }

        [Fact]
        public void Window_view_and_auto_start_are_kept_and_published()
        {
            // The current value is flipped below, so the toggle is always a real change, and it is
            // put back in finally.
            bool auto_start = Manager.Debug_auto_start_enable;
            Manager.Set_debug_window_view_configuration(false, true, false, true);
            try
            {
                // The event raised by the auto-start toggle must also carry the four view flags
                // set just before it.
                var configuration = ConnectedRobot.Wait_for<DebugWindowConfigurationEvent>(e => true, () => Manager.Enable_debug_auto_start(!auto_start));
                // The expected order is params, raw data, selection, graph, then auto start.
                Assert.Equal(new[] { false, true, false, true, !auto_start },
                    new[] { configuration.Show_params, configuration.Show_raw_data, configuration.Show_selection, configuration.Show_graph, configuration.Debug_auto_start });
            }
            finally
            {
                Manager.Enable_debug_auto_start(auto_start);
                // All four views are restored to shown, whatever they were before the test.
                Manager.Set_debug_window_view_configuration(true, true, true, true);
            }
        }

        /// <summary>
        /// A sample debug file: five header lines, stamped events, rows with no stamp, and two
        /// "100" data rows. Each stamp's last field is hundredths of a second, and the date reads
        /// day/month, so 3/5/2021 is 3 May.
        /// </summary>
        private static readonly string[] Log =
        {
            "Robot S/N RX0000123", "Date 3/5/2021 10:00:00", "Robot Info v1", "File Info f1", "Reset Info r1",
            "motor on T*10:00:01:00", "no stamp here", "motor off T*10:00:02:00", "late event T*11:00:00:00",
            "First", "Then more", "100 1 0 12 34 T*10:00:03:00", "100 1 0 13 35 T*10:00:04:00",
            "auto oper stop: 12 T*10:00:05:00", "tail without stamp",
        };

        [Fact]
        public void Load_debug_file_publishes_the_series_and_the_stamped_events()
        {
            string path = Path.Combine(folder, "robot.txt");
            File.WriteAllText(path, string.Join("\r\n", Log) + "\r\n");
            var power = new DebugInfoType { Robot_type = RobotType.RX_robot, Debug_id = 1, Debug_name = "Power" };
            power.Debug_data.Add(new DebugInfoType.DebugParametersType { Name = "Voltage" });
            List<DebugInfoType> table = Debug_info_Table;
            Debug_info_Table = new List<DebugInfoType> { power };
            try
            {
                // The start of 10:00 with 5 makes a time window. "late event" at 11:00 falls
                // outside it, while the rows from 10:00 to 10:00:05 fall inside.
                var result = ConnectedRobot.Wait_for<DebugFileAnalizeEvent>(e => true, () => Manager.Load_debug_file(RobotType.RX_robot, path, new TimeSpan(10, 0, 0), 5));

                DateTime day = new DateTime(2021, 5, 3);
                // Events are keyed by their text with the stamp removed, for example "motor off
                // T*10:00:02:00" becomes "motor off" at 10:00:02.
                var events = result.Standard_debug_file_data.ToDictionary(p => p.String, p => p.DateTime);
                Assert.Equal(day.AddHours(10), events["Robot S/N RX0000123"]);
                // The header lines have no stamps of their own. They are placed at the start of
                // the log, with File Info 30 ms after it and Reset Info 40 ms after it.
                Assert.Equal(day.AddHours(10).AddMilliseconds(30), events["File Info f1"]);
                Assert.Equal(day.AddHours(10).AddMilliseconds(40), events["Reset Info r1"]);
                // "no stamp here" sits between 10:00:01 and 10:00:02 and is given 10:00:01:50,
                // which is 1.5 s past 10:00.
                Assert.Equal(day.AddHours(10).AddSeconds(1.5), events["no stamp here"]);
                Assert.Equal(day.AddHours(10).AddSeconds(2), events["motor off"]);
                // StartsWith is used because only the start of this event's key is fixed by the
                // test.
                Assert.Equal(day.AddHours(10).AddSeconds(5), events.Single(p => p.Key.StartsWith("auto oper stop:")).Value);
                Assert.False(events.ContainsKey("late event"));

                var series = Assert.Single(result.Undefined_debug_file_data);
                Assert.Equal("Power", series.Debug_name);
                // The rows carry two values but only Voltage is defined, so the second value is
                // named "Param 2".
                Assert.Equal(new[] { "Voltage", "Param 2" }, series.Debug_parameters.Select(p => p.Name));
                Assert.Equal(new[] { 12.0, 13.0 }, series.Debug_parameters[0].Values.Select(v => v.Value));
                Assert.Equal(day.AddHours(10).AddSeconds(4), series.Debug_parameters[1].Values[1].Timestamp);

                Assert.Contains("First => Removed.", result.Fixed_debugs);
                Assert.Contains("no stamp here => no stamp here T*10:00:01:50", result.Fixed_debugs);
                // "First" can't be placed: it is reported as removed among the fixed rows, and it
                // is also listed under the "Unfixed Rows" heading.
                Assert.Equal(new[] { "Unfixed Rows", "First" }, result.Unfixed_debugs);
            }
            finally
            {
                Debug_info_Table = table;
            }
        }

        [Fact]
        public void Load_debug_file_drops_the_events_outside_the_window_also_in_a_log_of_today()
        {
            string path = Path.Combine(folder, "today.txt");
            // Today's date is written in invariant d/M/yyyy, so the file reads the same in any
            // culture.
            File.WriteAllLines(path, new[] { "Robot S/N RX0000123", "Date " + DateTime.Now.ToString("d/M/yyyy", System.Globalization.CultureInfo.InvariantCulture) + " 10:00:00",
                "Robot Info v1", "File Info f1", "Reset Info r1", "motor on T*10:00:01:00", "late event T*11:00:00:00" });
            List<DebugInfoType> table = Debug_info_Table;
            // An empty table means no series are defined; only the stamped events are checked
            // here.
            Debug_info_Table = new List<DebugInfoType>();
            try
            {
                var result = ConnectedRobot.Wait_for<DebugFileAnalizeEvent>(e => true, () => Manager.Load_debug_file(RobotType.RX_robot, path, new TimeSpan(10, 0, 0), 5));
                Assert.Contains(result.Standard_debug_file_data, p => p.String == "motor on");
                Assert.DoesNotContain(result.Standard_debug_file_data, p => p.String == "late event");
            }
            finally
            {
                Debug_info_Table = table;
            }
        }

        [Fact]
        public void Load_debug_file_dates_the_values_after_midnight_on_the_next_day()
        {
            string path = Path.Combine(folder, "midnight.txt");
            // 2/11/2022 is 2 November. The second row's stamp, 00:00:00:10, is earlier in the day
            // than 23:59:58.
            File.WriteAllLines(path, new[] { "Robot S/N RX0000123", "Date 2/11/2022 23:59:00", "Robot Info v1", "File Info f1", "Reset Info r1",
                "100 1 0 12 T*23:59:58:00", "100 1 0 13 T*00:00:00:10" });
            List<DebugInfoType> table = Debug_info_Table;
            Debug_info_Table = new List<DebugInfoType>();
            try
            {
                // With an empty table the "100" rows still come back as one undefined series.
                var series = Assert.Single(ConnectedRobot.Wait_for<DebugFileAnalizeEvent>(e => true, () => Manager.Load_debug_file(RobotType.RX_robot, path)).Undefined_debug_file_data);
                // The row after midnight moves to 3 November, and its last field of 10 hundredths
                // becomes 100 ms.
                Assert.Equal(new[] { new DateTime(2022, 11, 2, 23, 59, 58), new DateTime(2022, 11, 3, 0, 0, 0, 100) }, series.Debug_parameters[0].Values.Select(v => v.Timestamp));
            }
            finally
            {
                Debug_info_Table = table;
            }
        }

        [Fact]
        public void Load_debug_file_without_a_path_asks_with_the_file_dialog()
        {
            // The dialog needs an X display: CI runs the tests under xvfb-run (.ci/run); without
            // one there is nothing to show the dialog on.
            if (Environment.GetEnvironmentVariable("DISPLAY") == null)
                return;
            // The dialog opens on the desktop folder, which Mono's dialog needs to exist.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            // The same sample log is used, so "motor off" should appear once the dialog has picked
            // this file.
            string path = Path.Combine(folder, "chosen.txt");
            File.WriteAllText(path, string.Join("\r\n", Log) + "\r\n");
            List<DebugInfoType> table = Debug_info_Table;
            // An empty table means only the events are checked.
            Debug_info_Table = new List<DebugInfoType>();
            try
            {
                var result = ConnectedRobot.Wait_for<DebugFileAnalizeEvent>(e => true, () =>
                {
                    // With no path given, the Manager shows an open-file dialog, which blocks, so
                    // it runs on its own thread. Windows Forms dialogs need a single-threaded
                    // apartment.
                    var dialog_thread = new System.Threading.Thread(() => Manager.Load_debug_file(RobotType.RX_robot));
                    dialog_thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    // A dialog left open must not keep the test run from ending.
                    dialog_thread.IsBackground = true;
                    dialog_thread.Start();
                    // The test project has no Windows Forms reference: the dialog is reached by reflection.
                    Type application = Type.GetType("System.Windows.Forms.Application, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                    object dialog = null;
                    // Polls until the dialog shows up as the first open form. The loop also stores
                    // it in dialog for the steps below.
                    ConnectedRobot.Wait_until(() => (dialog = ((System.Collections.IEnumerable)application.GetProperty("OpenForms").GetValue(null)).Cast<object>().FirstOrDefault()) != null, "the file dialog");
                    Func<object, string, object> get = (item, property) => item.GetType().GetProperty(property).GetValue(item);
                    // BeginInvoke runs the typing and the click on the dialog's own thread, which
                    // is the only thread allowed to touch its controls.
                    IAsyncResult choice = ((System.ComponentModel.ISynchronizeInvoke)dialog).BeginInvoke((Action)(() =>
                    {
                        // A stack walks the whole control tree without recursion, and every child
                        // is pushed before its parent is checked.
                        var controls = new Stack<object>(new[] { dialog });
                        while (controls.Count > 0)
                        {
                            object control = controls.Pop();
                            foreach (object child in (System.Collections.IEnumerable)get(control, "Controls"))
                                controls.Push(child);
                            // Only an editable combo box takes free text, and that is where the
                            // dialog reads the file name.
                            if (control.GetType().Name == "ComboBox" && get(control, "DropDownStyle").ToString() == "DropDown")
                                control.GetType().GetProperty("Text").SetValue(control, path);
                        }
                        object accept = get(dialog, "AcceptButton");
                        // Clicking the dialog's accept button lets Load_debug_file go on with the
                        // chosen path.
                        accept.GetType().GetMethod("PerformClick").Invoke(accept, null);
                    }), null);
                    // Fails if the form thread did not run the typing and the click within the
                    // timeout.
                    Assert.True(choice.AsyncWaitHandle.WaitOne(ConnectedRobot.TIMEOUT_MS), "the dialog did not take the file");
                });
                Assert.Contains(result.Standard_debug_file_data, p => p.String == "motor off");
            }
            finally
            {
                Debug_info_Table = table;
            }
        }

        [Fact]
        public void Cut_search_and_navigation_work_on_their_inputs()
        {
            string path = Path.Combine(folder, "robot.txt");
            // Adds one stamped stop line and one unstamped stop line, which is followed by "next
            // line".
            File.WriteAllLines(path, Log.Concat(new[] { "auto oper stop 1: zone 2 T*10:00:06:00", "auto oper stop 1: zone 3", "next line" }));

            // The rows around the match "auto oper stop:" are returned in file order. The 11:00
            // event, the header and the unstamped rows are all left out.
            Assert.Equal(new[] { "motor on T*10:00:01:00", "motor off T*10:00:02:00", "100 1 0 12 34 T*10:00:03:00", "100 1 0 13 35 T*10:00:04:00", "auto oper stop: 12 T*10:00:05:00", "auto oper stop 1: zone 2 T*10:00:06:00" },
                Manager.Cut_debug_by_time_stamp(path, "auto oper stop:", 1));
            // An event that never occurs gives an empty result.
            Assert.Empty(Manager.Cut_debug_by_time_stamp(path, "no such event"));

            // Each hit is prefixed with the file name. The unstamped hit has the next line
            // appended with no space between them, and the "auto oper stop: 12" row is not a hit.
            Assert.Equal(new[] { "robot.txt auto oper stop 1: zone 2 T*10:00:06:00", "robot.txt auto oper stop 1: zone 3next line" }, Manager.Serach_stop_operation(path));

            // The values 0 to 14 are given in order, and afterwards the Gps_2 sensor state holds
            // 14, the last one.
            Manager.Analayze_navigation_debug(Enumerable.Range(0, 15).Select(i => (double)i).ToList());
            Assert.Equal(14.0, RobotState.Robot_sensors_state[(int)RobotLasersDirectionType.Gps_2]);
        }

        [Fact]
        public void Serach_stop_operation_takes_a_match_on_the_last_line()
        {
            string path = Path.Combine(folder, "last.txt");
            File.WriteAllLines(path, new[] { "motor on T*10:00:01:00", "auto oper stop 1: zone 3" });
            // A hit on the last line has nothing after it to append and is still reported.
            Assert.Equal(new[] { "last.txt auto oper stop 1: zone 3" }, Manager.Serach_stop_operation(path));
        }

        [Fact]
        public void Debug_file_is_saved_again_after_a_save()
        {
            // One fixed row, so each add puts exactly one row into the workbook.
            var power = new DebugInfoType { Robot_type = RobotType.RX_robot, Debug_id = 1, Debug_name = "Power", Debug_row_number = 0, Time_stamp = "10:00:00:00" };
            power.Debug_data.Add(new DebugInfoType.DebugParametersType { Name = "Voltage", Value = "12" });
            Manager.Enable_debug_excel_file(true);
            try
            {
                Manager.Add_debug_row_to_excel(power);
                Manager.Save_debug_file(folder, "first", true);
                Manager.Add_debug_row_to_excel(power);
                Manager.Save_debug_file(folder, "second", true);
                // first.xlsx must keep just the row it was saved with, and the second save must
                // still succeed after the first.
                Assert.Single(new ExcelAPI().Get_sheet_data_to_data_table(Path.Combine(folder, "first.xlsx"), "Power_0").Rows);
            }
            finally
            {
                Manager.Enable_debug_excel_file(false);
            }
        }

        [Fact]
        public void Excel_export_is_imported_back()
        {
            var languages = new DataTable();
            languages.Columns.Add("Key");
            languages.Columns.Add("English");
            languages.Columns.Add("Hebrew");
            languages.Rows.Add("yes", "Yes", "כן");
            // Includes an empty cell so that the round trip of a blank value is checked.
            languages.Rows.Add("no", "No", "");

            Assert.True(Manager.Export_to_excel(languages, "Languages", folder, "languages"));
            // Waits for the language table event carrying a table, which the import publishes
            // instead of returning it.
            var imported = ConnectedRobot.Wait_for<LanguageTableEvent>(e => e.Translations_table != null,
                () => Manager.Import_from_excel(Path.Combine(folder, "languages.xlsx"), "Languages")).Translations_table;

            Assert.Equal(new[] { "Key", "English", "Hebrew" }, imported.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Cast<string> would throw on DBNull, so the blank cell has to come back as an empty
            // string.
            Assert.Equal(new[] { "yes", "Yes", "כן", "no", "No", "" }, imported.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray.Cast<string>()));
        }
    }
}
