/*
 * Tests the link between Manager and the RX robot on a pty. It covers robot info read on connect,
 * port listing, closing and reopening, raw reads, ports that come and go, loss and rediscovery of
 * the robot, periodic polling, EEPROM reads and writes, and telemetry lookups. Values are checked
 * against the robot through Control "get" keys, and the "count.<id>" keys show how often Manager
 * sent each API message. Tests that close, stop or reconfigure the link put it back in finally
 * blocks, because the rest of the collection needs the open connection.
 */
using System;
using System.Linq;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Server.Tests
{
    /// <summary>
    /// Connection, polling, EEPROM and telemetry with the fixture's RX robot stand-in on a pty.
    /// </summary>
    [Collection("Manager")]
    public class RobotLinkTests
    {
        /// <summary>
        /// The collection-wide robot, whose Link reaches its control channel and port name.
        /// </summary>
        private readonly ConnectedRobot robot;

        public RobotLinkTests(ConnectedRobot robot)
        {
            this.robot = robot;
        }

        /// <summary>
        /// Turns a message name into its id, then reads how many such messages the robot has
        /// received.
        /// </summary>
        private int Count(string api_message_name)
        {
            return int.Parse(robot.Link.Control("get count." + Manager.Get_api_message_id(api_message_name)));
        }

        [Fact]
        public void Connecting_reads_the_robot_type_serial_number_and_mainboard()
        {
            // The info is filled during connection, so no message is sent for this call.
            RobotInfoType info = Manager.Get_robot_info();
            Assert.Equal(RobotType.RX_robot, info.Robot_type);
            // The serial number is EEPROM string 0 and the mainboard serial number is string 1 of
            // the robot.
            Assert.Equal(robot.Link.Control("get string.0"), info.Robot_serial_number);
            Assert.Equal(robot.Link.Control("get string.1"), info.Mainboard_serial_number);
            Assert.Equal(ConnectionType.Serial_port, Manager.Get_connection_type());
        }

        [Fact]
        public void Get_all_ports_lists_the_robot_port()
        {
            // Only ServerSettingEvents that carry a port list end the wait.
            ServerSettingEvent ports = ConnectedRobot.Wait_for<ServerSettingEvent>(e => e.All_ports != null, () => Manager.Get_all_ports());
            Assert.Contains(robot.Link.Port_name, ports.All_ports.Keys);
        }

        [Fact]
        public void Port_commands_close_reopen_and_test_the_connection()
        {
            // Close_com_port(true) closes the Manager's port and Close_com_port(false) opens it
            // again.
            Manager.Close_com_port(true);
            Assert.False(Manager.Robot_api.Communication_device.Is_open());
            Manager.Close_com_port(false);
            Assert.True(Manager.Robot_api.Communication_device.Is_open());

            // Release_device closes the port; Change_com_port opens it again on the named port.
            Manager.Release_device(DeviceType.Robot, ConnectionType.Serial_port);
            Assert.False(Manager.Robot_api.Communication_device.Is_open());
            Manager.Change_com_port(DeviceType.Robot, robot.Link.Port_name);
            Assert.True(Manager.Robot_api.Communication_device.Is_open());
            Assert.True(Manager.Robot_connection_test(DeviceType.Robot, robot.Link.Port_name));

            Manager.Set_connection_type(ConnectionType.Serial_port);
            Assert.Equal(ConnectionType.Serial_port, Manager.Get_connection_type());
            // Find_robot on that port must report the RX robot through a
            // ConnectedRobotChangeEvent.
            ConnectedRobot.Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == RobotType.RX_robot, () => Manager.Find_robot(true, robot.Link.Port_name));
        }

        [Fact]
        public void Closing_the_open_port_reports_success()
        {
            // With the Manager's port closed the test opens and closes the device itself, and
            // Close must return true.
            Manager.Close_com_port(true);
            try
            {
                Assert.True(Manager.Robot_api.Communication_device.Open());
                Assert.True(Manager.Robot_api.Communication_device.Close());
                Assert.False(Manager.Robot_api.Communication_device.Is_open());
            }
            finally
            {
                // Reopening through Manager gives the port back to the other tests.
                Manager.Close_com_port(false);
            }
        }

        [Fact]
        public void Read_all_returns_the_waiting_bytes_up_to_its_buffer()
        {
            // The cast reaches the underlying serial port, its byte count and Read_all, which the
            // general link type does not show.
            ComPort port = (ComPort)Manager.Robot_api.Communication_device;
            Manager.Close_com_port(true);
            try
            {
                // Opened without the link's reader, so the bytes wait for Read_all.
                port.Serial_port.Open();
                // Each "55" is one byte, so 3000 characters put 1500 bytes on the line.
                Assert.Equal("ok", robot.Link.Control("send " + string.Concat(Enumerable.Repeat("55", 1500))));
                ConnectedRobot.Wait_until(() => port.Bytes_to_read() >= 1500, "the bytes sent");
                // Read_all returns at most COM_INCOMING_BUFFER_BYTES_NUMBER_MAX bytes, so with
                // 1500 waiting it returns exactly that maximum.
                Assert.Equal(CommunicationType.COM_INCOMING_BUFFER_BYTES_NUMBER_MAX, port.Read_all().Length);
            }
            finally
            {
                // The directly opened port is closed before Manager reopens it.
                port.Close();
                Manager.Close_com_port(false);
            }
        }

        [Fact]
        public void Ports_plugged_in_and_out_after_the_start_are_listed_and_dropped()
        {
            // The port names are queried afresh on each call, so the waits see ports that appear
            // or vanish later.
            Func<string, bool> listed = name => Manager.Robot_api.Communication_device.Get_ports_name().Contains(name);
            using (SerialLink first = new SerialLink("RS"))
            {
                ConnectedRobot.Wait_until(() => listed(first.Port_name), "the first port");
                SerialLink second = new SerialLink("RS");
                // Disposing the second link removes its pty, which the list must drop while the
                // first stays listed.
                using (second)
                    ConnectedRobot.Wait_until(() => listed(second.Port_name), "the second port");
                ConnectedRobot.Wait_until(() => !listed(second.Port_name), "the second port to go");
            }
        }

        [Fact]
        public void A_lost_robot_is_reported_and_found_again_on_auto_search()
        {
            try
            {
                // Stopping the robot must lead to a change event with no robot within 60 s, after
                // which no robot info is held.
                ConnectedRobot.Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == RobotType.None, () => robot.Link.Stop(), 60000);
                Assert.Null(Manager.Get_robot_info());

                // The connection thread searches the same port again on its own.
                ConnectedRobot.Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == RobotType.RX_robot, () => robot.Link.Start(), 60000);
                Assert.Equal(robot.Link.Control("get string.0"), Manager.Get_robot_info().Robot_serial_number);
            }
            finally
            {
                // The other tests need the robot back, also when this one fails.
                robot.Link.Start();
            }
        }

        [Fact]
        public void Polling_reaches_the_robot_at_its_intervals()
        {
            // Battery voltage 27123 is set first, so the telemetry event can be matched by value.
            robot.Link.Control("set telemetry.0 27123");
            // The counts before polling starts are the baselines for the increases checked at the
            // end.
            int keep_alive = Count("Acknowledge"), sleep = Count("Sleep"), messages = Count("user_message"), check = Count("Robot_configuration");
            try
            {
                // Sleep mode stays off while polling runs and is switched back on last in finally.
                Manager.Enable_robot_sleep_mode(false);
                // Each periodic message is enabled with an interval of 100.
                Manager.Robot_enable_keep_alive(true, 100);
                Manager.Robot_reset_sleep_counter(true, 100);
                Manager.Robot_get_user_messages_enable(true, 100);
                Manager.Robot_check_connection(true, 100);
                int telemetry_id = Manager.Get_api_message_id("Telemetry");
                // Response_info is indexed by the Telemetry id, and api_parameters by the position
                // that Telemetry_data_dictionary gives for battery_voltage.
                ConnectedRobot.Wait_for<TelemetryResponseEvent>(e => e.Response_info[telemetry_id].api_parameters[e.Telemetry_data_dictionary["battery_voltage"]].parameter == 27123,
                    () => Manager.Robot_enable_telemetry(true, 100));
                long a2d = long.Parse(robot.Link.Control("get a2d.1"));
                int a2d_id = Manager.Get_api_message_id("A2d");
                // The analog dictionary can be null or lack A2d_1 in early events, so both are
                // checked before the lookup.
                ConnectedRobot.Wait_for<AnalogDataResponseEvent>(e => e.Analog_data_dictionary != null && e.Analog_data_dictionary.ContainsKey("A2d_1")
                    && e.Response_info[a2d_id].api_parameters[e.Analog_data_dictionary["A2d_1"]].parameter == a2d, () => Manager.Robot_enable_analog_data(true, 100));

                // Every periodic message must have been sent at least three more times.
                ConnectedRobot.Wait_until(() => Count("Acknowledge") >= keep_alive + 3 && Count("Sleep") >= sleep + 3
                    && Count("user_message") >= messages + 3 && Count("Robot_configuration") >= check + 3, "the periodic messages");
            }
            finally
            {
                // The calls without an interval switch analog data and telemetry off and set the
                // other polls back to their normal interval.
                Manager.Robot_enable_analog_data(false);
                Manager.Robot_enable_keep_alive(true);
                Manager.Robot_reset_sleep_counter(true);
                Manager.Robot_get_user_messages_enable(true);
                Manager.Robot_check_connection(true);
                Manager.Robot_enable_telemetry(false);
                Manager.Enable_robot_sleep_mode(true);
            }
        }

        [Fact]
        public void Eeprom_parameters_and_defaults_are_read_one_and_all()
        {
            robot.Link.Control("set param.1 4321");
            // False reads the current values and true the defaults; both lists are needed for the
            // checks below.
            Assert.True(Manager.Get_robot_eeprom_parameters(false));
            Assert.True(Manager.Get_robot_eeprom_parameters(true));
            // Eeprom_param_values is the global list both reads fill.
            foreach (APIEepromParameterType parameter in Eeprom_param_values)
            {
                Assert.Equal(long.Parse(robot.Link.Control("get param." + parameter.Parameter_id)), parameter.Parameter_value);
                Assert.Equal(long.Parse(robot.Link.Control("get default." + parameter.Parameter_id)), parameter.Parameter_default_value);
            }

            Assert.Equal(4321, Manager.Get_robot_eeprom_parameter_value_by_index(1));
            // The second argument true returns the default instead of the current value.
            Assert.Equal(long.Parse(robot.Link.Control("get default.1")), Manager.Get_robot_eeprom_parameter_value_by_index(1, true));
            // An id the robot does not have: the robot refuses, no answer arrives.
            Assert.Equal(-1, Manager.Get_robot_eeprom_parameter_value_by_index(200));
        }

        /// <summary>
        /// The background thread may first be busy with its network checks.
        /// </summary>
        [Fact]
        public void Settings_download_runs_on_the_background_thread()
        {
            EepromParametersResponseEvent settings = ConnectedRobot.Wait_for<EepromParametersResponseEvent>(
                e => e.Received_all_robot_settings, () => Manager.Robot_enable_get_settings(), 90000);
            Assert.Equal(long.Parse(robot.Link.Control("get param.0")), settings.Eeprom_param_values.First(p => p.Parameter_id == 0).Parameter_value);
        }

        [Fact]
        public void Writes_change_the_robot_and_read_back()
        {
            string serial = robot.Link.Control("get string.0");
            try
            {
                // Parameter 4 is written with 77 and must read back the same from the robot; id
                // 200 does not exist and fails.
                Assert.True(Manager.Set_robot_eeprom_param(4, 77, true));
                Assert.Equal("77", robot.Link.Control("get param.4"));
                Assert.False(Manager.Set_robot_eeprom_param(200, 1, true));

                Assert.True(Manager.Set_robot_eeprom_string(0, "RX9999999"));
                Assert.Equal("RX9999999", robot.Link.Control("get string.0"));
                Assert.Equal("RX9999999", Manager.Get_robot_eeprom_string_value_by_id(0));

                Manager.Set_robot_date_time(new DateTime(2031, 5, 6, 7, 8, 9));
                // Only date, hour and minute are compared, since seconds pass before the robot is
                // asked.
                ConnectedRobot.Wait_until(() => robot.Link.Control("get datetime").StartsWith("2031-05-06 07:08"), "the robot clock");
            }
            finally
            {
                // Only the serial number is restored here.
                Manager.Set_robot_eeprom_string(0, serial);
            }
        }

        [Fact]
        public void Telemetry_info_and_names_come_from_the_robot_class()
        {
            robot.Link.Control("set telemetry.2 44");
            int index = Manager.Get_index_of_enum_value("TelemetryIndex", "mainboard_temperature");
            // This returns 44 only if mainboard_temperature has index 2 in TelemetryIndex, the
            // slot set above.
            Assert.Equal(44, Manager.Get_robot_telemetry_by_index(index, true));
            Assert.True(Manager.Get_robot_telemetry());
            Assert.Equal((int)RxAPI.ApiMessageId.Telemetry, Manager.Get_api_message_id("Telemetry"));
            // The int overload turns an id back into its message name.
            Assert.Equal("Eeprom_string_get", Manager.Get_api_message_id((int)RxAPI.ApiMessageId.Eeprom_string_get));
            Assert.Equal("API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER", Manager.Get_robot_eeprom_string_names()[0]);
            Assert.Contains("eeprom_param_id_number", Manager.Get_robot_miscellaneous_names().Values);
            Assert.Contains("API_EEPROM_PARAM_ID_ENABLE_GSM", Manager.Get_robot_eeprom_param_names().Values);
            Assert.Contains("A2d", Manager.Get_robot_api_messages_names().Values);
        }
    }
}
