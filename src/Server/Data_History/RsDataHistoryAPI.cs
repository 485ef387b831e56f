using static Server.GlobalVariables;

namespace Server.Data_History
{
    /// <summary>
    /// Operation history of an RS robot.
    /// </summary>
    public class RsDataHistoryAPI : DataHistoryAPI
    {
        public RsDataHistoryAPI(string robot_serial_number) : base(robot_serial_number)
        {
        }

        public override RobotType Robot_type
        {
            get { return RobotType.RS_robot; }
        }
    }
}
