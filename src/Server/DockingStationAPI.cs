using System;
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

        public DockingStationAPI(ConnectionType connection_type, string com_port)
            : base(connection_type, com_port, DeviceType.Docking_station, RobotType.None)
        {
        }

        /// <summary>
        /// Reads the station's parameters into Response_info.
        /// </summary>
        public bool Get_docking_station_parameters()
        {
            throw new NotImplementedException();
        }

        public bool Set_signal_type(WireSignalType wire_signal_type)
        {
            throw new NotImplementedException();
        }
    }
}
