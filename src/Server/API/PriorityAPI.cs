using System;
using System.Collections.Generic;

namespace Server.API
{
    /// <summary>
    /// Robot records in the Priority ERP web service. Answers are "key=value" texts.
    /// </summary>
    public static class PriorityAPI
    {
        /// <summary>
        /// Procedures that update robot parameters in Priority.
        /// </summary>
        public enum PriorityUpadateParamsProcedure
        {
            Mainboard_replacement
        }

        /// <summary>
        /// Runs the procedure for the robot and returns its answer text.
        /// </summary>
        public static string Update_priority_parameters(string robot_serial_number, int robot_type, int mainboard_version, string mainboard_serial_number, PriorityUpadateParamsProcedure procedure)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the robot's mainboard serial number and version; returns the answer text.
        /// </summary>
        public static string Update_priority_mainboard_version(string robot_serial_number, int robot_type, string mainboard_serial_number, int mainboard_version)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The robot's "key=value" fields; entry 5 is the stolen flag.
        /// </summary>
        public static string[] Check_stolen_robot_flag(string robot_serial_number)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Entry 0 is the request status, the rest the robot's "key=value" fields.
        /// </summary>
        /// <param name="timeout">Request timeout in milliseconds (default as a web request's)</param>
        public static List<string> Get_all_robot_data_from_priority(string robot_serial_number, int timeout = 100000)
        {
            throw new NotImplementedException();
        }
    }
}
