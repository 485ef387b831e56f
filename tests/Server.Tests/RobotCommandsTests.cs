/*
 * Sends robot commands through Manager to the shared RX robot and reads its state back with
 * Control "get" keys to see each command arrive. Some commands return a bool or the answer frame
 * directly; others only raise an event, which ConnectedRobot.Wait_for catches while it runs the
 * triggering action. Tests that change the robot's parameters, refused ids or pause state restore
 * them in finally blocks, because the whole Manager collection shares one robot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Server.Tests
{
    /// <summary>
    /// Robot commands (issue 5, job group 2) against the fixture's RX robot stand-in.
    /// </summary>
    [Collection("Manager")]
    public class RobotCommandsTests
    {
        /// <summary>
        /// The collection-wide robot, shared with every other test class in the Manager collection.
        /// </summary>
        private readonly ConnectedRobot robot;

        public RobotCommandsTests(ConnectedRobot robot)
        {
            this.robot = robot;
        }

        /// <summary>
        /// Reads one state key of the robot, such as "param.4" or "count.&lt;id&gt;", as text.
        /// </summary>
        private string Get(string key)
        {
            return robot.Link.Control("get " + key);
        }

        [Fact]
        public void Commands_change_the_robots_state()
        {
            // The two payload bytes are later read back from misc.4 as the hex text "0102".
            Assert.True(Manager.Robot_miscellaneous("final_test_beep", new List<byte> { 1, 2 }, true, 1000));
            Manager.Final_test_enable();
            // The button value is found by enum name; the empty third argument is passed as the
            // method takes it.
            Manager.Robot_fake_button_press((byte)Manager.Get_index_of_enum_value("FakeButtonPressType", "button_up", ""));
            Manager.Robot_mow_motors_enable(5, 50, 60, 0, 1);
            Manager.Robot_drive_motors_enable(1, 0, 30, 40);
            Manager.Robot_remote_control(true, false, true, false, true);

            Assert.Equal("0102", Get("misc.4"));
            // The robot reports drive speeds first, so the arguments 1,0,30,40 read back as
            // "30,40,1,0". The five remote flags read as bits, 1+4+16 = 21.
            ConnectedRobot.Wait_until(() => Get("final_test") == "1" && Get("mow") == "5,50,60,0,1"
                && Get("drive") == "30,40,1,0" && Get("remote") == "21", "the commands to reach the robot");
            Assert.EndsWith("2", Get("buttons"));

            // The fraction is dropped on the way: 42.4 reads back as 42 for both mow values.
            Manager.Robot_set_mow_pwm(42.4, 1);
            Manager.Robot_set_drive_pwm(10, 20, 1, 1);
            ConnectedRobot.Wait_until(() => Get("mow") == "0,42,42,1,1" && Get("drive") == "10,20,1,1", "the pwm settings");

            Assert.Equal(RobotType.RX_robot, Manager.Robot_get_type(true, 1000));
            var calibrations = ConnectedRobot.Wait_for<CalibrationStateEvent>(e => true, () => Manager.Robot_check_calibration_state());
            // Calibration_state is a dictionary of flag names held as an object, so it is cast
            // before the lookup.
            Assert.True(((Dictionary<string, bool>)calibrations.Calibration_state)["Wire_right"]);
        }

        [Fact]
        public void Factory_default_restores_the_user_parameters()
        {
            // User defaults overwrite these two parameters, so their values are saved here and
            // written back in finally.
            string blade_height = Get("param.4"), rain_delay = Get("param.7");
            robot.Link.Control("set param.5 55");
            try
            {
                var done = ConnectedRobot.Wait_for<FactoryDefaultEvent>(e => true,
                    () => Manager.Robot_factory_default(RobotAPI.FactoryDefaultType.Factory_default_user, true, 1000, true));
                Assert.True(done.Result);
                // After a user factory default, param.5 equals its default again despite the 55
                // written before.
                Assert.Equal(Get("default.5"), Get("param.5"));
                Assert.Equal(Get("default.4"), Get("param.4"));
            }
            finally
            {
                robot.Link.Control("set param.4 " + blade_height);
                robot.Link.Control("set param.7 " + rain_delay);
            }
        }

        [Fact]
        public async Task Reset_restarts_the_robot_and_the_wait_for_its_answer_blocks()
        {
            // The count of Reset messages is read before and after, so the robot must have seen
            // exactly one more.
            int resets = int.Parse(Get("count." + Manager.Get_api_message_id("Reset")));
            Assert.True(Manager.Robot_reset(false, true, 1000));
            Assert.Equal(resets + 1, int.Parse(Get("count." + Manager.Get_api_message_id("Reset"))));
            // The wait must raise a RobotResponseEvent once the robot answers after its reset.
            ConnectedRobot.Wait_for<RobotResponseEvent>(e => true, () => Manager.Wait_for_robot_response(true, 5000));
            Assert.True(Manager.Robot_dummy());

            // While paused the robot does not answer; it resumes after 800 ms on a separate task.
            robot.Link.Control("pause");
            Task resume = Task.Delay(800).ContinueWith(_ => robot.Link.Control("resume"));
            Stopwatch waited = Stopwatch.StartNew();
            Manager.Wait_for_robot_response(false, 10000);
            // The wait blocks until the robot answers again: at least about 700 ms, yet far short
            // of its 10000 ms limit.
            Assert.InRange(waited.ElapsedMilliseconds, 700, 9000);
            await resume;
        }

        [Fact]
        public void Raw_api_message_returns_the_answer_frame()
        {
            // The answer frame holds the message id at index 3, a status byte at index 5 and the
            // parameter value as a 32-bit int from index 6.
            byte[] frame = Manager.Robot_api_message("Eeprom_param_get", null, 1, 0, true, 1000);
            Assert.Equal(Manager.Get_api_message_id("Eeprom_param_get"), frame[3]);
            Assert.Equal(0, frame[5]);
            Assert.Equal(int.Parse(Get("param.1")), BitConverter.ToInt32(frame, 6));

            robot.Link.Control("pause");
            try
            {
                // With the robot paused no answer comes within 300 ms, and the raw call returns
                // null.
                Assert.Null(Manager.Robot_api_message("Dummy", null, 0, 0, true, 300));
            }
            finally
            {
                robot.Link.Control("resume");
            }
        }

        [Fact]
        public void Gsm_flag_is_written_and_read_back()
        {
            try
            {
                Assert.True(Manager.Robot_set_gsm_enable_flag(false));
                // param.3 holds the GSM enable flag; false is written as 0.
                Assert.Equal("0", Get("param.3"));

                robot.Link.Control("set refuse " + Manager.Get_api_message_id("Eeprom_param_set"));
                // With Eeprom_param_set refused the write reports false and param.3 keeps its 0.
                Assert.False(Manager.Robot_set_gsm_enable_flag(true));
                Assert.Equal("0", Get("param.3"));
            }
            finally
            {
                // An empty refuse list lets the robot accept every message again.
                robot.Link.Control("set refuse ");
                robot.Link.Control("set param.3 1");
            }
        }

        [Fact]
        public void Rom_crc_is_compared_with_the_expected_one()
        {
            int crc = int.Parse(Get("rom_crc"));
            // The expected CRC is set to the robot's own CRC, so the check passes; null restores
            // the state before the test.
            Manager.Robot_info.Rom_crc = crc;
            try
            {
                // Only the event with Connected true is the check result.
                var check = ConnectedRobot.Wait_for<RomCrcTestEvent>(e => e.Connected, () => Manager.Robot_check_rom_crc());
                Assert.True(check.Pass);
                Assert.Equal(crc, check.Crc);
                var read = ConnectedRobot.Wait_for<GeneralEvent>(e => e.Send_rom_crc, () => Manager.Robot_get_rom_crc());
                Assert.Equal(crc, read.Rom_crc);
            }
            finally
            {
                Manager.Robot_info.Rom_crc = null;
            }
        }

        [Fact]
        public void A_refused_command_is_reported_as_failed()
        {
            // The refuse list takes several message ids separated by commas.
            robot.Link.Control("set refuse " + string.Join(",", Manager.Get_api_message_id("Factory_default"),
                Manager.Get_api_message_id("rom_memory_test"), Manager.Get_api_message_id("Miscellaneous")));
            try
            {
                var factory_default = ConnectedRobot.Wait_for<FactoryDefaultEvent>(e => true,
                    () => Manager.Robot_factory_default(RobotAPI.FactoryDefaultType.Factory_default_hardware, true, 1000, true));
                Assert.False(factory_default.Result);
                Assert.EndsWith("failed.", factory_default.Text);

                Assert.False(Manager.Robot_miscellaneous("audio_test", null, true, 1000));
                // A refused message still gets an answer frame, with 1 in the status byte at index
                // 5.
                Assert.Equal(1, Manager.Robot_api_message("Miscellaneous", new List<uint> { 5 }, 0, 0, true, 1000)[5]);

                // A refused ROM test is reported as no connection, with a CRC of 0, and the CRC
                // read gives null.
                var check = ConnectedRobot.Wait_for<RomCrcTestEvent>(e => e.Message == "No Connection to Robot", () => Manager.Robot_check_rom_crc());
                Assert.Equal(0, check.Crc);
                Assert.Null(ConnectedRobot.Wait_for<GeneralEvent>(e => e.Send_rom_crc, () => Manager.Robot_get_rom_crc()).Rom_crc);
            }
            finally
            {
                robot.Link.Control("set refuse ");
            }
        }
    }
}
