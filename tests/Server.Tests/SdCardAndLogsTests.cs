/*
 * Reads and changes SD card files, operation and battery logs and lawn options of the RX robot
 * through Manager. SD calls update the global Sd_files list in place. Logs and lawn options arrive
 * as events caught by Wait_for, and writes return a bool that is checked against the robot's
 * comma-separated values. Every test restores the robot's files, log lengths, options or refused
 * ids in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Server.Tests
{
    /// <summary>
    /// SD card files, operation and battery logs, lawn options (issue 5, job group 3) against the
    /// fixture's RX robot stand-in.
    /// </summary>
    [Collection("Manager")]
    public class SdCardAndLogsTests
    {
        /// <summary>
        /// The collection-wide robot shared with the other Manager tests.
        /// </summary>
        private readonly ConnectedRobot robot;

        public SdCardAndLogsTests(ConnectedRobot robot)
        {
            this.robot = robot;
        }

        /// <summary>
        /// Reads one state key of the robot as text, for example "lawn.options".
        /// </summary>
        private string Get(string key)
        {
            return robot.Link.Control("get " + key);
        }

        [Fact]
        public void Sd_card_files_are_listed_read_in_chunks_and_deleted()
        {
            string text = string.Concat(Enumerable.Range(0, 300).Select(i => "line " + i + ";"));
            robot.Link.Control("set sd.TEST.TXT " + text);
            try
            {
                Manager.Get_sd_card_files_name();
                // Single also proves the file is listed once only.
                SdFileType listed = Sd_files.Single(x => x.Name == "TEST.TXT");
                Assert.Equal((double)text.Length, listed.Size);
                Assert.False(listed.Is_read);

                Manager.Get_sd_card_files_content("TEST.TXT");
                // The same list entry receives the content and its read flag, so no new lookup is
                // needed.
                Assert.Equal(text, listed.Content);
                Assert.True(listed.Is_read);

                Manager.Delete_sd_card_files(new List<string> { "TEST.TXT" });
                // The robot's file list is a comma-separated string and must no longer hold the
                // name.
                Assert.DoesNotContain("TEST.TXT", Get("sd.files").Split(','));
                Assert.DoesNotContain(Sd_files, x => x.Name == "TEST.TXT");
            }
            finally
            {
                // The SD calls hold the Manager's polling back for 25 s: wait until it runs again.
                string checks = Get("count." + Manager.Get_api_message_id("Robot_configuration"));
                // The test only ends once the configuration count changes, waiting up to 40 s.
                ConnectedRobot.Wait_until(() => Get("count." + Manager.Get_api_message_id("Robot_configuration")) != checks, "the polling to resume", 40000);
            }
        }

        [Fact]
        public void Operation_and_battery_logs_are_read_and_erased()
        {
            // 25 operation rows and 5 battery rows are the sizes the checks below expect.
            robot.Link.Control("set log.operation 25");
            robot.Link.Control("set log.battery 5");
            try
            {
                var logs = ConnectedRobot.Wait_for<OperationLogResponseEvent>(e => true, () => Manager.Get_operation_log_data());
                Assert.Equal(25, logs.Operation_events_log_table.Rows.Count);
                // Event and zone cells hold names from the global tables, not raw ids.
                Assert.Equal(Operation_stop_reason_type_name[2], logs.Operation_events_log_table.Rows[1]["Event"]);
                Assert.Equal(Zone_name[3], logs.Operation_events_log_table.Rows[3]["Zone"]);
                Assert.Equal(5, logs.Battery_run_time_log_table.Rows.Count);

                // Erasing the operation log leaves the 5 battery rows untouched.
                logs = ConnectedRobot.Wait_for<OperationLogResponseEvent>(e => true, () => Manager.Erase_operation_log_data());
                Assert.Equal(0, logs.Operation_events_log_table.Rows.Count);
                Assert.Equal(5, logs.Battery_run_time_log_table.Rows.Count);

                logs = ConnectedRobot.Wait_for<OperationLogResponseEvent>(e => true, () => Manager.Erase_battery_run_time_log_data());
                Assert.Equal(0, logs.Battery_run_time_log_table.Rows.Count);
                Assert.Equal("0", Get("log.battery"));
            }
            finally
            {
                // 30 and 12 are the log sizes restored after the test.
                robot.Link.Control("set log.operation 30");
                robot.Link.Control("set log.battery 12");
            }
        }

        [Fact]
        public void Lawn_options_are_read_and_written_back()
        {
            string options = Get("lawn.options"), alternative = Get("lawn.alternative");
            try
            {
                var lawn = ConnectedRobot.Wait_for<LawnOptionsResponseEvent>(e => true, () => Manager.Get_lawn_options_data());
                Assert.Equal(new[] { Zone_name[0], Zone_name[1] }, lawn.Lawn_options_table.Rows.Cast<System.Data.DataRow>().Select(x => x["Zone"]));
                // The read info holds days as flags indexed by Days and hours as TimeSpans.
                Assert.True(lawn.Lawn_options_info.inactive_days[(int)Days.Sunday]);
                Assert.Equal(new TimeSpan(23, 59, 0), lawn.Lawn_options_info.inactive_hour_to_1);
                Assert.Equal("1:30", lawn.Lawn_options_alternative_info.mow_time_required[(int)Days.Monday]);

                lawn.Lawn_options_info.inactive_days[(int)Days.Saturday] = true;
                lawn.Lawn_options_info.inactive_hour_from_2 = new TimeSpan(1, 0, 0);
                Assert.True(Manager.Send_lawn_options_data(lawn.Lawn_options_info));
                // Times are sent in minutes: 23:59 gives 23*60+59 = 1439 and the new 1:00 gives
                // 60.
                Assert.Equal("1,65,1,1,0,3,1200,1439,60,360", Get("lawn.options"));

                lawn.Lawn_options_alternative_info.mow_time_required[(int)Days.Tuesday] = "2:15";
                Assert.True(Manager.Send_lawn_options_data(lawn.Lawn_options_alternative_info));
                // "2:15" becomes 2*60+15 = 135 minutes in field 9 plus the day's index.
                Assert.Equal("135", Get("lawn.alternative").Split(',')[9 + (int)Days.Tuesday]);

                // A TimeSpan of one day, 1440 minutes, is past the last minute of a day; the send
                // fails and the robot keeps the previous options.
                lawn.Lawn_options_info.inactive_hour_to_2 = new TimeSpan(1, 0, 0, 0);
                Assert.False(Manager.Send_lawn_options_data(lawn.Lawn_options_info));
                Assert.Equal("1,65,1,1,0,3,1200,1439,60,360", Get("lawn.options"));
            }
            finally
            {
                robot.Link.Control("set lawn.options " + options);
                robot.Link.Control("set lawn.alternative " + alternative);
            }
        }

        [Fact]
        public void Logs_and_lawn_options_the_robot_refuses_come_as_null()
        {
            // Both messages the logs and lawn options use are refused at once.
            robot.Link.Control("set refuse " + Manager.Get_api_message_id("robot_operation_information_get") + "," + Manager.Get_api_message_id("special_information"));
            try
            {
                var logs = ConnectedRobot.Wait_for<OperationLogResponseEvent>(e => true, () => Manager.Get_operation_log_data());
                // A refused read gives null tables instead of empty ones.
                Assert.Null(logs.Operation_events_log_table);
                Assert.Null(logs.Battery_run_time_log_table);
                var lawn = ConnectedRobot.Wait_for<LawnOptionsResponseEvent>(e => true, () => Manager.Get_lawn_options_data());
                Assert.Null(lawn.Lawn_options_info);
                // With the options message refused even a default LawnOptionsInfo cannot be sent.
                Assert.False(Manager.Send_lawn_options_data(new LawnOptionsInfo()));
            }
            finally
            {
                robot.Link.Control("set refuse ");
            }
        }
    }
}
