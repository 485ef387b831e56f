using System;
using System.Linq;
using Server;
using Server.Events;
using Server.Tests;
using Xunit;
using static Server.GlobalVariables;

/// <summary>
/// The bench calls against the ATE and docking station stand-ins: each changes or reads the
/// device's state, and DeviceResponseEvent carries the state the device answered.
/// </summary>
[Collection("Manager")]
public class BenchDevicesTests
{
    public BenchDevicesTests(ConnectedRobot robot)
    {
    }

    /// <summary>
    /// Starts the bench device of that devices.py subcommand on a serial link and opens it as the
    /// Manager's device.
    /// </summary>
    public static SerialLink Connect(DeviceType device_type, string kind)
    {
        var link = new SerialLink(kind);
        Manager.Add_new_device(device_type, ConnectionType.Serial_port, RobotType.None, link.Port_name);
        Manager.Change_com_port(device_type, link.Port_name);
        return link;
    }

    /// <summary>
    /// Runs the call, which must succeed, and returns the first values of the answer to the
    /// message id that its DeviceResponseEvent carries.
    /// </summary>
    static string Answer(DeviceType device_type, int message_id, int count, Func<bool> call)
    {
        bool result = false;
        // The call runs inside Wait_for, which returns the first DeviceResponseEvent from this
        // device type; result captures the call's own return value for the assert below.
        var answer = ConnectedRobot.Wait_for<DeviceResponseEvent>(e => e.Device_type == device_type, () => result = call());
        Assert.True(result);
        // Joins the first count parameters with commas; with count 4 and parameters 1,2,1,1,1 the
        // result is "1,2,1,1".
        return string.Join(",", answer.Response_info[message_id].api_parameters.Take(count).Select(p => p.parameter));
    }

    [Fact]
    public void Bench_calls_change_and_read_the_devices_state()
    {
        // Message ids that index Response_info in the answer.
        const int TELEMETRY = 2, MISCELLANEOUS = 22;
        using (var ate = Connect(DeviceType.Ate, "ate"))
        using (var docking = Connect(DeviceType.Docking_station, "docking"))
        {
            try
            {
                Assert.Equal("1,2,1,1", Answer(DeviceType.Ate, MISCELLANEOUS, 4, () => Manager.Set_garden_parameters(AteAPI.GardenType.Zone_a, AteAPI.GardenLength.Long, AteAPI.WireThickness.Two_ohm)));
                // An out-of-range wire thickness (5) makes the call return false.
                Assert.False(Manager.Set_garden_parameters(AteAPI.GardenType.Zone_a, AteAPI.GardenLength.Long, (AteAPI.WireThickness)5));
                Answer(DeviceType.Ate, MISCELLANEOUS, 1, () => Manager.Garden_dirct(true));
                Assert.Equal("1,2,1,1,1", ate.Control("get garden"));

                Answer(DeviceType.Ate, MISCELLANEOUS, 1, () => Manager.Led_state(0b101, true));
                Assert.Equal("5", ate.Control("get leds"));
                Answer(DeviceType.Ate, MISCELLANEOUS, 1, () => Manager.Led_state(0b001, false));
                Answer(DeviceType.Ate, MISCELLANEOUS, 1, () => Manager.Switch_pneumatic_pistons(AteAPI.PneumaticPistons.Piston_3, true));
                Answer(DeviceType.Ate, MISCELLANEOUS, 1, () => Manager.Switch_high_amper_relay(AteAPI.HighAmperRelays.Relay_2, true));
                Assert.Equal("1,2,1,1,1,4,2,8,4", Answer(DeviceType.Ate, MISCELLANEOUS, 9, () => Manager.Switch_output_relay(AteAPI.OutputRealys.Relay_4, true)));

                Assert.True(Manager.Motor_parameters(AteAPI.MotorDirection.Backward, AteAPI.MotorDirection.Forward, 60, 40));
                ConnectedRobot.Wait_until(() => ate.Control("get motors") == "1,0,60,40", "the ATE motors");
                Assert.Equal(ate.Control("get state"), Answer(DeviceType.Ate, TELEMETRY, 13, Manager.Get_ate_parameter));

                Assert.Equal("2", Answer(DeviceType.Docking_station, MISCELLANEOUS, 1, () => Manager.Docking_station_Set_signal_type(DockingStationAPI.WireSignalType.C)));
                Assert.Equal("2", docking.Control("get signal"));
                docking.Control("set voltage 27000");
                Assert.Equal("2,27000,1200", Answer(DeviceType.Docking_station, TELEMETRY, 3, Manager.Get_docking_station_parameters));
            }
            finally
            {
                // Releasing the devices in finally keeps a failed assert from leaving them open
                // for later tests in the collection.
                Manager.Release_device(DeviceType.Ate, ConnectionType.Serial_port);
                Manager.Release_device(DeviceType.Docking_station, ConnectionType.Serial_port);
            }
        }
    }
}
