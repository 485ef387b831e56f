using static Server.GlobalVariables;

namespace Server.Data_History
{
    /// <summary>
    /// Operation history of an RK robot.
    /// </summary>
    public class RkDataHistoryAPI : DataHistoryAPI
    {
        public RkDataHistoryAPI(string robot_serial_number) : base(robot_serial_number)
        {
        }

        public override RobotType Robot_type
        {
            get { return RobotType.RK_robot; }
        }
    }
}
