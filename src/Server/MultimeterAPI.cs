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
        /// API message ids, with the value of the same name in the robot APIs. The Telemetry
        /// answer is the measured value.
        /// </summary>
        public enum ApiMessageId
        {
            Telemetry = 2,
        }

        public MultimeterAPI(ConnectionType connection_type, string com_port)
            : base(connection_type, com_port, DeviceType.Mulitimeter, RobotType.None)
        {
        }
    }
}
