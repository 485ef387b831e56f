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
    }
}
