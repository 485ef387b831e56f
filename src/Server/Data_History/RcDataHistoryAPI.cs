using static Server.GlobalVariables;

namespace Server.Data_History
{
    /// <summary>
    /// Operation history of an RC robot.
    /// </summary>
    public class RcDataHistoryAPI : DataHistoryAPI
    {
        public RcDataHistoryAPI(string robot_serial_number) : base(robot_serial_number)
        {
        }

        public override RobotType Robot_type
        {
            get { return RobotType.RC_robot; }
        }
    }
}
