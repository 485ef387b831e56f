using System;
using System.Collections.Generic;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// API of the ATE test bench (garden wire loops, pneumatic pistons, relays, LEDs, drive
    /// motors). It speaks the robot API packets, so the Manager also treats it as a RobotAPI.
    /// </summary>
    public class AteAPI : RobotAPI
    {
        /// <summary>
        /// API message ids, with the values of the same names in the robot APIs.
        /// </summary>
        public enum ApiMessageId
        {
            Telemetry = 2,
            Miscellaneous = 22,
            drive_motor = 24,
        }

        /// <summary>
        /// Sub-command of the Miscellaneous API message (Testing reads it from the test command's
        /// API message type).
        /// </summary>
        public enum MiscellaneousType
        {
            Ate_config_garden,
            Switch_pneumatic_pistons,
            Switch_high_amper_relays,
            Open_leds,
            Capsize_garden,
            Switch_output_relays,
        }

        /// <summary>
        /// Garden wire loop, in the order of GlobalVariables.Zones.
        /// </summary>
        public enum GardenType
        {
            Main_zone,
            Zone_a,
            Zone_b,
        }

        public enum GardenLength
        {
            Short,
            Medium,
            Long,
        }

        public enum WireThickness
        {
            One_ohm,
            Two_ohm,
        }

        public enum MotorDirection
        {
            Forward,
            Backward,
        }

        public enum PneumaticPistons
        {
            Piston_1,
            Piston_2,
            Piston_3,
            Piston_4,
        }

        public enum HighAmperRelays
        {
            Relay_1,
            Relay_2,
            Relay_3,
            Relay_4,
        }

        public enum OutputRealys
        {
            Relay_1,
            Relay_2,
            Relay_3,
            Relay_4,
        }

        public AteAPI(ConnectionType connection_type, string com_port)
            : base(connection_type, com_port, DeviceType.Ate, RobotType.None)
        {
        }

        /// <summary>
        /// Sets the garden wire loop and opens or closes it.
        /// </summary>
        public bool Ate_config_garden(GardenType garden_type, GardenLength garden_length, WireThickness wire_thickness, bool open)
        {
            return Send_miscellaneous(MiscellaneousType.Ate_config_garden, (byte)garden_type, (byte)garden_length, (byte)wire_thickness, Byte_of(open));
        }

        /// <summary>
        /// Turns the LEDs of the bitmap on or off.
        /// </summary>
        public bool Open_leds(int bit_map, bool state)
        {
            List<byte> parameters = new List<byte>(BitConverter.GetBytes(bit_map));
            parameters.Add(Byte_of(state));
            return Robot_send_miscellaneous((int)MiscellaneousType.Open_leds, parameters, true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
        }

        public bool capsize_garden(bool state)
        {
            return Send_miscellaneous(MiscellaneousType.Capsize_garden, Byte_of(state));
        }

        /// <summary>
        /// Reads the bench's state into Response_info[Telemetry].
        /// </summary>
        public bool Get_ate_parameters()
        {
            return Send_api_message("Telemetry", null, true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE) == 0;
        }

        public bool Switch_pneumatic_pistons(PneumaticPistons pneumatic_piston, bool open)
        {
            return Send_miscellaneous(MiscellaneousType.Switch_pneumatic_pistons, (byte)pneumatic_piston, Byte_of(open));
        }

        public bool Switch_high_amper_relays(HighAmperRelays high_amper_relay, bool open)
        {
            return Send_miscellaneous(MiscellaneousType.Switch_high_amper_relays, (byte)high_amper_relay, Byte_of(open));
        }

        public bool Switch_high_amper_relays(OutputRealys output_relay, bool open)
        {
            return Send_miscellaneous(MiscellaneousType.Switch_output_relays, (byte)output_relay, Byte_of(open));
        }

        /// <summary>
        /// True when the bench acks the sub-command within SHORT_TIME_FOR_ROBOT_RESPONSE; its state
        /// is then in Response_info[Miscellaneous].
        /// </summary>
        private bool Send_miscellaneous(MiscellaneousType miscellaneous_type, params byte[] parameters)
        {
            return Robot_send_miscellaneous((int)miscellaneous_type, new List<byte>(parameters), true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
        }

        private static byte Byte_of(bool value)
        {
            return value ? (byte)1 : (byte)0;
        }
    }
}
