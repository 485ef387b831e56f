using System;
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

        public bool Ate_config_garden(GardenType garden_type, GardenLength garden_length, WireThickness wire_thickness, bool open)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Turns the LEDs of the bitmap on or off.
        /// </summary>
        public bool Open_leds(int bit_map, bool state)
        {
            throw new NotImplementedException();
        }

        public bool capsize_garden(bool state)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the bench's parameters into Response_info.
        /// </summary>
        public bool Get_ate_parameters()
        {
            throw new NotImplementedException();
        }

        public bool Switch_pneumatic_pistons(PneumaticPistons pneumatic_piston, bool open)
        {
            throw new NotImplementedException();
        }

        public bool Switch_high_amper_relays(HighAmperRelays high_amper_relay, bool open)
        {
            throw new NotImplementedException();
        }

        public bool Switch_high_amper_relays(OutputRealys output_relay, bool open)
        {
            throw new NotImplementedException();
        }
    }
}
