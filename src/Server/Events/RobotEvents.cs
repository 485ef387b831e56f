using System.Collections.Generic;
using System.Data;
using Server.Data_History;
using static Server.GlobalVariables;

namespace Server.Events
{
    /// <summary>
    /// Analog data reply; Analog_data_dictionary maps each value name to its index in the
    /// Response_info parameters.
    /// </summary>
    public class AnalogDataResponseEvent : BaseEventArgs
    {
        public ResponseInfoType[] Response_info { get; set; }
        public Dictionary<string, int> Analog_data_dictionary { get; set; }

        public AnalogDataResponseEvent(ResponseInfoType[] response_info, Dictionary<string, int> analog_data_dictionary)
        {
            Response_info = response_info;
            Analog_data_dictionary = analog_data_dictionary;
        }
    }

    /// <summary>
    /// Telemetry reply; Telemetry_data_dictionary maps each value name to its index in the
    /// Response_info parameters.
    /// </summary>
    public class TelemetryResponseEvent : BaseEventArgs
    {
        public ResponseInfoType[] Response_info { get; set; }
        public Dictionary<string, int> Telemetry_data_dictionary { get; set; }

        public TelemetryResponseEvent(ResponseInfoType[] response_info, Dictionary<string, int> telemetry_data_dictionary)
        {
            Response_info = response_info;
            Telemetry_data_dictionary = telemetry_data_dictionary;
        }
    }

    /// <summary>
    /// One EEPROM parameter read from the robot.
    /// </summary>
    public class EepromParameterResponseEvent : BaseEventArgs
    {
        public short Param_index { get; set; }
        public long Param_value { get; set; }
        public string Param_name { get; set; }

        public EepromParameterResponseEvent(short param_index, long param_value, string param_name)
        {
            Param_index = param_index;
            Param_value = param_value;
            Param_name = param_name;
        }
    }

    /// <summary>
    /// The EEPROM parameter list. Full_settings marks the full settings download; Download_start
    /// is true on the event sent before reading and false on the one sent after. All null and
    /// false when the robot is gone.
    /// </summary>
    public class EepromParametersResponseEvent : BaseEventArgs
    {
        public ResponseInfoType[] Response_info { get; set; }
        public List<APIEepromParameterType> Eeprom_param_values { get; set; }
        public bool Received_all_robot_settings { get; set; }
        public bool Full_settings { get; set; }
        public bool Download_start { get; set; }

        public EepromParametersResponseEvent(ResponseInfoType[] response_info, List<APIEepromParameterType> eeprom_param_values, bool received_all_robot_settings, bool full_settings = false, bool download_start = false)
        {
            Response_info = response_info;
            Eeprom_param_values = eeprom_param_values;
            Received_all_robot_settings = received_all_robot_settings;
            Full_settings = full_settings;
            Download_start = download_start;
        }
    }

    /// <summary>
    /// EEPROM strings reply; Eeprom_string_dictionary maps each string name to its index in the
    /// Response_info parameters. Valid is false when a string failed to arrive.
    /// </summary>
    public class EepromStringResponseEvent : BaseEventArgs
    {
        public ResponseInfoType[] Response_info { get; set; }
        public Dictionary<string, int> Eeprom_string_dictionary { get; set; }
        public bool Valid { get; set; }

        public EepromStringResponseEvent(ResponseInfoType[] response_info, Dictionary<string, int> eeprom_string_dictionary, bool valid)
        {
            Response_info = response_info;
            Eeprom_string_dictionary = eeprom_string_dictionary;
            Valid = valid;
        }
    }

    /// <summary>
    /// Reply of a bench device (ATE, docking station ...).
    /// </summary>
    public class DeviceResponseEvent : BaseEventArgs
    {
        public ResponseInfoType[] Response_info { get; set; }
        public DeviceType Device_type { get; set; }

        public DeviceResponseEvent(ResponseInfoType[] response_info, DeviceType device_type)
        {
            Response_info = response_info;
            Device_type = device_type;
        }
    }

    /// <summary>
    /// The robot answered; carries nothing.
    /// </summary>
    public class RobotResponseEvent : BaseEventArgs
    {
    }

    /// <summary>
    /// A plain result. With Send_rom_crc set, Rom_crc holds the CRC read from the robot, or null
    /// when none was read.
    /// </summary>
    public class GeneralEvent : BaseEventArgs
    {
        public bool? Response_value { get; set; }
        public string Text { get; set; }
        public object Sender { get; set; }
        public bool Send_rom_crc { get; set; }
        public int? Rom_crc { get; set; }

        public GeneralEvent(bool? response_value = null, string text = null, object sender = null)
        {
            Response_value = response_value;
            Text = text;
            Sender = sender;
        }
    }

    /// <summary>
    /// Result of a factory default request, with the text to show the user.
    /// </summary>
    public class FactoryDefaultEvent : BaseEventArgs
    {
        public bool Result { get; set; }
        public string Text { get; set; }
        public RobotAPI.FactoryDefaultType Factory_default_type { get; set; }
        public object Sender { get; set; }

        public FactoryDefaultEvent(bool result, string text, RobotAPI.FactoryDefaultType factory_default_type, object sender)
        {
            Result = result;
            Text = text;
            Factory_default_type = factory_default_type;
            Sender = sender;
        }
    }

    /// <summary>
    /// The robot's calibration state, as RobotAPI.Get_calibrations_state returns it.
    /// </summary>
    public class CalibrationStateEvent : BaseEventArgs
    {
        public object Calibration_state { get; set; }

        public CalibrationStateEvent(object calibration_state)
        {
            Calibration_state = calibration_state;
        }
    }

    /// <summary>
    /// The connected robot or its connection type changed; RobotType.None when it is gone.
    /// </summary>
    public class ConnectedRobotChangeEvent : BaseEventArgs
    {
        public RobotType Robot_type { get; set; }
        public ConnectionType Connection_type { get; set; }

        public ConnectedRobotChangeEvent(RobotType robot_type, ConnectionType connection_type)
        {
            Robot_type = robot_type;
            Connection_type = connection_type;
        }
    }

    public class RobotConfigurationEvent : BaseEventArgs
    {
        public RobotType Robot_type { get; set; }
        public int Robot_configuration { get; set; }

        public RobotConfigurationEvent(RobotType robot_type, int robot_configuration)
        {
            Robot_type = robot_type;
            Robot_configuration = robot_configuration;
        }
    }

    /// <summary>
    /// Result of the ROM CRC check: Crc is the CRC the robot calculated, Connected whether it
    /// answered.
    /// </summary>
    public class RomCrcTestEvent : BaseEventArgs
    {
        public bool Pass { get; set; }
        public int Crc { get; set; }
        public string Message { get; set; }
        public bool Connected { get; set; }

        public RomCrcTestEvent(bool pass, int crc, string message, bool connected)
        {
            Pass = pass;
            Crc = crc;
            Message = message;
            Connected = connected;
        }
    }

    public class LawnOptionsResponseEvent : BaseEventArgs
    {
        public DataTable Lawn_options_table { get; set; }
        public LawnOptionsInfo Lawn_options_info { get; set; }
        public LawnOptionsAlternativeInfo Lawn_options_alternative_info { get; set; }

        public LawnOptionsResponseEvent(DataTable lawn_options_table, LawnOptionsInfo lawn_options_info, LawnOptionsAlternativeInfo lawn_options_alternative_info)
        {
            Lawn_options_table = lawn_options_table;
            Lawn_options_info = lawn_options_info;
            Lawn_options_alternative_info = lawn_options_alternative_info;
        }
    }

    public class OperationLogResponseEvent : BaseEventArgs
    {
        public DataTable Operation_events_log_table { get; set; }
        public DataTable Battery_run_time_log_table { get; set; }

        public OperationLogResponseEvent(DataTable operation_events_log_table, DataTable battery_run_time_log_table)
        {
            Operation_events_log_table = operation_events_log_table;
            Battery_run_time_log_table = battery_run_time_log_table;
        }
    }

    /// <summary>
    /// A step or the end of the mainboard replacement procedure, with its text for the user.
    /// </summary>
    public class MainboardReplecementEvent : BaseEventArgs
    {
        public string Message { get; set; }
        public bool Success { get; set; }
        public bool Done { get; set; }

        public MainboardReplecementEvent(string message, bool success, bool done)
        {
            Message = message;
            Success = success;
            Done = done;
        }
    }

    /// <summary>
    /// Remote access state. With Progress set, Text, Total and Current report a transfer over
    /// the relay (Current of Total).
    /// </summary>
    public class RemoteAccessEvent : BaseEventArgs
    {
        public bool Is_open { get; set; }
        public string Station_name { get; set; }
        public int Session_id { get; set; }
        public string Robot_serial { get; set; }
        public bool Progress { get; set; }
        public string Text { get; set; }
        public int Total { get; set; }
        public int Current { get; set; }

        public RemoteAccessEvent(bool is_open, string station_name, int session_id, string robot_serial, bool progress, string text, int total, int current)
        {
            Is_open = is_open;
            Station_name = station_name;
            Session_id = session_id;
            Robot_serial = robot_serial;
            Progress = progress;
            Text = text;
            Total = total;
            Current = current;
        }
    }

    /// <summary>
    /// The robot's history read from the database; Success is false when its type has none.
    /// </summary>
    public class RobotHistoryEvent : BaseEventArgs
    {
        public DataHistoryAPI Data_history { get; set; }
        public bool Success { get; set; }

        public RobotHistoryEvent(DataHistoryAPI data_history, bool success)
        {
            Data_history = data_history;
            Success = success;
        }
    }
}
