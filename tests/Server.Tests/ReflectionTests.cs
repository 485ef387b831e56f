/*
 * Checks Manager's reflection lookups of device API enums against the enum types themselves. It
 * covers the index of a named value, the list of names, the maximum value, the API class name for
 * a device and robot type, and the dictionaries of values to names. It also checks the table of
 * API messages built for every device, the robot bit names and the edge end reason lookup filled
 * from a DataTable. Lookups without a device argument resolve against the connected robot, so the
 * fixture must be running.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Enums and API messages of the device APIs, found by name; the connected robot is the
    /// fixture's RX.
    /// </summary>
    [Collection("Manager")]
    public class ReflectionTests
    {
        /// <summary>
        /// The fixture parameter only makes xUnit start the connected RX robot before these tests
        /// run; it is not stored.
        /// </summary>
        public ReflectionTests(ConnectedRobot robot)
        {
        }

        [Fact]
        public void Enums_of_the_connected_robot_are_found_by_name()
        {
            Assert.Equal((int)RxAPI.ApiMessageId.Telemetry, Manager.Get_index_of_enum_value("ApiMessageId", "Telemetry"));
            // An unknown value or an unknown enum name both give -1 instead of throwing.
            Assert.Equal(-1, Manager.Get_index_of_enum_value("ApiMessageId", "No_such_message"));
            Assert.Equal(-1, Manager.Get_index_of_enum_value("No_such_enum", "Telemetry"));

            // Names come in the same order as Enum.GetNames, so callers can index them by
            // position.
            Assert.Equal(System.Enum.GetNames(typeof(RxAPI.TelemetryIndex)), Manager.Get_enum_as_list("TelemetryIndex"));
            // The maximum is compared with the largest value as int, not with the count of names.
            Assert.Equal(System.Enum.GetValues(typeof(RxAPI.EepromStringId)).Cast<int>().Max(), Manager.Get_max_value_of_enum("EepromStringId"));
        }

        [Theory]
        [InlineData(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RS_robot, typeof(RsAPI))]
        [InlineData(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RT_robot, typeof(RtAPI))]
        [InlineData(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RK_robot, typeof(RkAPI))]
        [InlineData(GlobalVariables.DeviceType.Docking_station, GlobalVariables.RobotType.None, typeof(DockingStationAPI))]
        public void Enum_dictionary_comes_from_the_api_of_the_device(GlobalVariables.DeviceType device_type, GlobalVariables.RobotType robot_type, System.Type api)
        {
            // The API name is the full type name of the class, namespace included.
            Assert.Equal(api.FullName, Manager.Get_api_name_of_device(device_type, robot_type));
            // Keys are the enum values as int and values are their names.
            var api_messages = Manager.Get_enum_as_dictionary(device_type, robot_type, "ApiMessageId");
            System.Type enum_type = api.GetNestedType("ApiMessageId");
            Assert.Equal(System.Enum.GetNames(enum_type), api_messages.Values);
            // Keys and names must both follow the order of Enum.GetValues and Enum.GetNames, not
            // only hold the same set.
            Assert.Equal(System.Enum.GetValues(enum_type).Cast<int>(), api_messages.Keys);
        }

        [Fact]
        public void Unknown_device_or_enum_gives_an_empty_dictionary()
        {
            // A device without an API class gives an empty name and an empty dictionary rather
            // than an exception.
            Assert.Equal("", Manager.Get_api_name_of_device(GlobalVariables.DeviceType.Gsm, GlobalVariables.RobotType.None));
            Assert.Empty(Manager.Get_enum_as_dictionary(GlobalVariables.DeviceType.Gsm, GlobalVariables.RobotType.None, "ApiMessageId"));
            Assert.Empty(Manager.Get_enum_as_dictionary(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RX_robot, "No_such_enum"));
        }

        [Fact]
        public void Api_messages_are_built_for_every_device_api()
        {
            // The table is indexed by a device type and robot type pair; devices other than robots
            // use RobotType.None.
            var api_messages = Manager.Get_api_messges();

            foreach (GlobalVariables.RobotType robot_type in new[] { GlobalVariables.RobotType.RS_robot, GlobalVariables.RobotType.RC_robot,
                GlobalVariables.RobotType.RX_robot, GlobalVariables.RobotType.RT_robot, GlobalVariables.RobotType.RK_robot })
            {
                Assert.True(api_messages.ContainsKey(GlobalVariables.DeviceType.Robot, robot_type), robot_type.ToString());
                // Every robot API must have a Telemetry message with id 2.
                Assert.Contains(api_messages[GlobalVariables.DeviceType.Robot, robot_type], m => m.Name == "Telemetry" && m.Api_message_id == 2);
            }
            Assert.True(api_messages.ContainsKey(GlobalVariables.DeviceType.Ate, GlobalVariables.RobotType.None));
            Assert.True(api_messages.ContainsKey(GlobalVariables.DeviceType.Docking_station, GlobalVariables.RobotType.None));
            Assert.True(api_messages.ContainsKey(GlobalVariables.DeviceType.Mulitimeter, GlobalVariables.RobotType.None));
        }

        [Theory]
        [InlineData(GlobalVariables.RobotType.RS_robot)]
        [InlineData(GlobalVariables.RobotType.RX_robot)]
        [InlineData(GlobalVariables.RobotType.RK_robot)]
        public void Robot_bits_are_the_normal_bit_tests_of_the_robot_type(GlobalVariables.RobotType robot_type)
        {
            var bits = Manager.Get_robot_bits(robot_type);

            // Battery is one bit name shared by all three robot types.
            Assert.Contains("Battery", bits);
            // Comparing with Distinct in order proves the list holds no duplicate names.
            Assert.Equal(bits.Distinct(), bits);
        }

        [Fact]
        public void Edge_end_reasons_come_from_the_loaded_table()
        {
            DataTable table = new DataTable();
            // The column names must match exactly what Insert_robot_edge_end_reasons_table_to_list
            // reads.
            table.Columns.Add("edge end reason id", typeof(int));
            table.Columns.Add("edge end reason description", typeof(string));
            table.Rows.Add(3, "Wire lost");
            table.Rows.Add(7, "Bumper pressed");

            Manager.Insert_robot_edge_end_reasons_table_to_list(table);

            Assert.Equal("Bumper pressed", Manager.Get_Robot_edge_end_reasons(7));
            // An id missing from the table, such as 5 between 3 and 7, gives an empty string.
            Assert.Equal("", Manager.Get_Robot_edge_end_reasons(5));
        }
    }
}
