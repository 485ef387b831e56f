using System.Collections.Generic;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// API of the docking station on the test bench. It speaks the robot API packets, so the
    /// Manager also treats it as a RobotAPI.
    /// </summary>
    public class DockingStationAPI : RobotAPI
    {
        /// <summary>
        /// API message ids, with the values of the same names in the robot APIs.
        /// </summary>
        public enum ApiMessageId
        {
            Telemetry = 2,
            Miscellaneous = 22,
        }

        /// <summary>
        /// Wire signal the station sends, with the values of GlobalVariables.SignalTypes.
        /// </summary>
        public enum WireSignalType
        {
            A = 0,
            B = 1,
            C = 2,
        }

        /// <summary>
        /// Sub-command of the Miscellaneous API message.
        /// </summary>
        public enum MiscellaneousType
        {
            Set_signal_type,
        }

        public DockingStationAPI(ConnectionType connection_type, string com_port)
            : base(connection_type, com_port, DeviceType.Docking_station, RobotType.None)
        {
        }

        /// <summary>
        /// Reads the station's state (signal type, charging voltage, wire current) into
        /// Response_info[Telemetry].
        /// </summary>
        public bool Get_docking_station_parameters()
        {
            return Send_api_message("Telemetry", null, true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE) == 0;
        }

        /// <summary>
        /// True when the station acks within SHORT_TIME_FOR_ROBOT_RESPONSE; its state is then in
        /// Response_info[Miscellaneous].
        /// </summary>
        public bool Set_signal_type(WireSignalType wire_signal_type)
        {
            return Robot_send_miscellaneous((int)MiscellaneousType.Set_signal_type, new List<byte> { (byte)wire_signal_type }, true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
        }
    }
}
