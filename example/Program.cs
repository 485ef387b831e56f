using System;
using System.Threading;
using Server;
using Server.Events;

/// <summary>
/// The client's part in short: start the Manager, print every event, connect the robot on the
/// port given, print its serial number and a telemetry value, stop.
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "Auto";
        var robot_found = new ManualResetEvent(false);
        Publisher.Instance.Raise_custom_event += (sender, e) =>
        {
            Console.WriteLine("event: " + e.GetType().Name);
            if (e is ConnectedRobotChangeEvent change && change.Robot_type != GlobalVariables.RobotType.None)
                robot_found.Set();
        };

        Manager.Client_up(GlobalVariables.ClientType.Robotools, "Example", "1.0", 0);
        Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port, GlobalVariables.RobotType.RS_robot, port);
        Manager.Find_robot(true, port);

        if (!robot_found.WaitOne(30000))
        {
            Console.WriteLine("no robot on " + port);
            return 1;
        }
        Thread.Sleep(1000);
        GlobalVariables.RobotInfoType robot = Manager.Get_robot_info();
        Console.WriteLine("robot: " + robot.Robot_type + ", serial number " + robot.Robot_serial_number);
        int index = Manager.Get_index_of_enum_value("TelemetryIndex", "battery_voltage");
        Console.WriteLine("telemetry battery_voltage: " + Manager.Get_robot_telemetry_by_index(index, true));
        return 0;
    }
}
