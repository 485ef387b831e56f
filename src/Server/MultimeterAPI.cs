using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// API of the bench multimeter. It speaks the robot API packets, so the Manager also treats it
    /// as a RobotAPI.
    /// </summary>
    public class MultimeterAPI : RobotAPI
    {
        /// <summary>
        /// API message ids, with the value of the same name in the robot APIs.
        /// </summary>
        public enum ApiMessageId
        {
            A2d = 1,
        }

        public MultimeterAPI(ConnectionType connection_type, string com_port)
            : base(connection_type, com_port, DeviceType.Mulitimeter, RobotType.None)
        {
        }
    }
}
