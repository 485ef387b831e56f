using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Server.API
{
    /// <summary>
    /// Robot records in the Priority ERP web service (address: setting Priority_server_url). Each
    /// call is a GET of "<address><procedure>?<arguments>"; the answer is one "key=value" per
    /// line, the first line the service's status ("Status=200"). A failed request answers its
    /// error text alone.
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

        private const int DEFAULT_TIMEOUT = 100000;

        /// <summary>
        /// Runs the procedure for the robot and returns its result (for Mainboard_replacement the
        /// robot's software version id), or the answer text when it failed.
        /// </summary>
        public static string Update_priority_parameters(string robot_serial_number, int robot_type, int mainboard_version, string mainboard_serial_number, PriorityUpadateParamsProcedure procedure)
        {
            return Result(Request(procedure.ToString(), DEFAULT_TIMEOUT,
                "serial", robot_serial_number, "robot_type", robot_type.ToString(), "mainboard_version", mainboard_version.ToString(), "mainboard_serial", mainboard_serial_number));
        }

        /// <summary>
        /// Writes the robot's mainboard serial number and version; returns the result, or the
        /// answer text when it failed.
        /// </summary>
        public static string Update_priority_mainboard_version(string robot_serial_number, int robot_type, string mainboard_serial_number, int mainboard_version)
        {
            return Result(Request("Update_mainboard_version", DEFAULT_TIMEOUT,
                "serial", robot_serial_number, "robot_type", robot_type.ToString(), "mainboard_serial", mainboard_serial_number, "mainboard_version", mainboard_version.ToString()));
        }

        /// <summary>
        /// The robot's "key=value" fields; entry 5 is the stolen flag.
        /// </summary>
        public static string[] Check_stolen_robot_flag(string robot_serial_number)
        {
            return Request("Check_stolen_robot", DEFAULT_TIMEOUT, "serial", robot_serial_number).ToArray();
        }

        /// <summary>
        /// Entry 0 is the request status, the rest the robot's "key=value" fields.
        /// </summary>
        /// <param name="timeout">Request timeout in milliseconds (default as a web request's)</param>
        public static List<string> Get_all_robot_data_from_priority(string robot_serial_number, int timeout = DEFAULT_TIMEOUT)
        {
            return Request("Get_robot_data", timeout, "serial", robot_serial_number);
        }

        /// <summary>
        /// The value of the line after a "Status=200" line, else all the lines.
        /// </summary>
        private static string Result(List<string> answer)
        {
            if (answer.Count > 1 && answer[0] == "Status=200")
                return answer[1].Substring(answer[1].IndexOf('=') + 1);
            return string.Join(Environment.NewLine, answer);
        }

        /// <param name="arguments">Names and values, in turn.</param>
        private static List<string> Request(string procedure, int timeout, params string[] arguments)
        {
            try
            {
                string query = string.Join("&", Enumerable.Range(0, arguments.Length / 2)
                    .Select(i => arguments[2 * i] + "=" + Uri.EscapeDataString(arguments[2 * i + 1] ?? string.Empty)));
                var request = WebRequest.Create(Properties.Settings.Default.Priority_server_url + procedure + "?" + query);
                request.Timeout = timeout;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
            }
            catch (Exception ex)
            {
                return new List<string> { ex.Message };
            }
        }
    }
}
