using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Device API that talks the robot API packets over a CommunicationType link. The last answer
    /// to each API message is kept in Response_info, indexed by the message id.
    /// </summary>
    public abstract class RobotAPI : DeviceTypeAPI
    {
        public enum FactoryDefaultType
        {
            Factory_default_user,
            Factory_default_hardware,
        }

        /// <summary>
        /// A field, so that it can be passed by ref to the firmware programmer.
        /// </summary>
        public CommunicationType Communication_device;

        /// <summary>
        /// Last answer per API message id (one slot for each id up to the largest ApiMessageId).
        /// </summary>
        public ResponseInfoType[] Response_info;

        /// <summary>
        /// Set when the answer to an API message has been stored in Response_info.
        /// </summary>
        public EventWaitHandle Api_params_returned;

        /// <summary>
        /// Set when requested EEPROM parameter values have arrived.
        /// </summary>
        public EventWaitHandle Eeprom_params_received;

        /// <summary>
        /// Id of the last EEPROM string received.
        /// </summary>
        public int Received_string_id;

        public bool Add_timestamp;
        public bool Debug_selection_enable;
        public bool Debug_graph_enable;
        /// <summary>
        /// Raw debug rows are kept only when they start with this text (empty keeps all).
        /// </summary>
        public string Debug_Raw_data_filter;
        public List<bool> Debug_Raw_data_index_filter;

        /// <summary>
        /// Value of the last single EEPROM parameter received.
        /// </summary>
        public static long Requested_eeprom_param_value;
        public static int Requested_eeprom_param_index;

        /// <summary>
        /// Set by the link once per received byte.
        /// </summary>
        protected AutoResetEvent Incoming_byte_auto_reset_event;

        /// <summary>
        /// Creates the link for the connection type and names its port (null or empty leaves the
        /// port unset); the port is not opened.
        /// </summary>
        protected RobotAPI(ConnectionType connection_type, string port, DeviceType device_type, RobotType robot_type)
            : base(connection_type, device_type, robot_type)
        {
            Incoming_byte_auto_reset_event = new AutoResetEvent(false);
            Api_params_returned = new EventWaitHandle(false, EventResetMode.ManualReset);
            Eeprom_params_received = new EventWaitHandle(false, EventResetMode.ManualReset);
            Received_string_id = -1;
            Debug_Raw_data_filter = string.Empty;
            Debug_Raw_data_index_filter = new List<bool>();

            Response_info = new ResponseInfoType[Get_enum_names("ApiMessageId").Keys.DefaultIfEmpty(0).Max() + 1];
            for (int i = 0; i < Response_info.Length; i++)
            {
                Response_info[i] = new ResponseInfoType();
            }

            Use_connection(connection_type, port);
        }

        #region Connection

        public ConnectionType Get_robot_connection_type()
        {
            return Connection_type;
        }

        /// <summary>
        /// Switches the link to the connection type: the old link is closed and a new one made,
        /// unless the link already is of that type. No_connection leaves no link.
        /// </summary>
        public void Set_Connection_Type(ConnectionType connection_type)
        {
            Connection_type = connection_type;
            if (Communication_device != null && Connection_type_of(Communication_device) == connection_type)
                return;

            if (Communication_device != null)
                Communication_device.Close("Set_Connection_Type");

            switch (connection_type)
            {
                case ConnectionType.Serial_port:
                    Communication_device = new ComPort(Incoming_byte_auto_reset_event);
                    break;
                case ConnectionType.Usb:
                    Communication_device = new Usb(Incoming_byte_auto_reset_event);
                    break;
                case ConnectionType.Ble:
                    Communication_device = new BLE(Incoming_byte_auto_reset_event);
                    break;
                case ConnectionType.Http_client:
                    Communication_device = new HttpClientDevice(Incoming_byte_auto_reset_event);
                    break;
                default:
                    Communication_device = null;
                    break;
            }
        }

        /// <summary>
        /// Sets the connection type and, for a serial link, the port name when a port is given and
        /// differs (BLE and HTTP links pick their device when they connect).
        /// </summary>
        protected void Use_connection(ConnectionType connection_type, string port)
        {
            Set_Connection_Type(connection_type);
            if (Communication_device is ComPort && !string.IsNullOrEmpty(port) && Communication_device.Get_port_name() != port)
                Communication_device.Update_port_name(port);
        }

        private static ConnectionType Connection_type_of(CommunicationType communication_device)
        {
            if (communication_device is Usb)
                return ConnectionType.Usb;
            if (communication_device is ComPort)
                return ConnectionType.Serial_port;
            if (communication_device is BLE)
                return ConnectionType.Ble;
            if (communication_device is HttpClientDevice)
                return ConnectionType.Http_client;
            return ConnectionType.No_connection;
        }

        /// <summary>
        /// Publishes this robot's telemetry and EEPROM string names (GlobalVariables
        /// Telemetry_data_dictionary, Eeprom_string_dictionary) from its TelemetryIndex and
        /// EepromStringId enums.
        /// </summary>
        protected void Set_robot_dictionaries()
        {
            Telemetry_data_dictionary = Get_enum_names("TelemetryIndex").ToDictionary(x => x.Value, x => x.Key);
            Eeprom_string_dictionary = Get_enum_names("EepromStringId").ToDictionary(x => x.Value, x => x.Key);
        }

        #endregion

        #region Names

        public Dictionary<int, string> Get_eeprom_param_names()
        {
            return Get_enum_names("EepromParameterId");
        }

        public Dictionary<int, string> Get_eeprom_string_names()
        {
            return Get_enum_names("EepromStringId");
        }

        public Dictionary<int, string> Get_miscellaneous_names()
        {
            return Get_enum_names("MiscellaneousType");
        }

        public Dictionary<int, string> Get_api_messages_names()
        {
            return Get_enum_names("ApiMessageId");
        }

        #endregion

        #region Robot link

        /// <summary>
        /// Looks for the robot on the port; None when no robot answers.
        /// </summary>
        public virtual RobotType Find_robot(string port)
        {
            throw new NotImplementedException();
        }

        public virtual RobotType Robot_get_type(bool wait_for_ack, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_packet_send(byte[] packet)
        {
            throw new NotImplementedException();
        }

        public virtual byte[] Robot_send_api_message(int api_message_id, List<byte> parameters, int parameter_id, byte bitmap, bool wait_for_ack, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual bool Wait_for_ble_connection(int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual bool Wait_for_uart_connection(int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Periodic requests

        public virtual void Robot_connector_keep_alive(int max_waiting_time = 0)
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_reset_sleep_counter(int max_waiting_time = 0)
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_get_telemetry()
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_get_user_messages()
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_get_analog_data()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region EEPROM

        public virtual void Robot_get_eeprom_param(int param_id)
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_get_eeprom_default_param(int param_id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Asks for the parameters from first_param_id up to params_upper_bound with the given
        /// API message (eeprom_params_get or eeprom_default_params_get).
        /// </summary>
        public virtual void Robot_get_eeprom_params(int api_message_id, short first_param_id, short params_upper_bound, bool get_default, bool wait_for_ack, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_get_eeprom_string(int string_id, bool wait_for_ack, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual bool Robot_set_eeprom_param(int param_id, uint param_value, bool wait_for_ack, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual bool Robot_set_eeprom_string(int string_id, string value)
        {
            throw new NotImplementedException();
        }

        public virtual void Set_robot_date_time(DateTime? date_time)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Debug

        public virtual void debug_enable_disable(bool enable)
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_get_debug_misc_bitmap()
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_set_debug_misc_bitmap(uint bitmap, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Commands

        public virtual bool Robot_send_miscellaneous(int miscellaneous_type, List<byte> parameters, bool wait_for_ack, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual bool Factory_default_performe(FactoryDefaultType factory_default_type, bool wait_for_ack, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual bool Reset(bool wait_for_ack, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual bool Dummy(int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual void Final_test_enable()
        {
            throw new NotImplementedException();
        }

        public virtual bool Robot_fake_button_press(byte button, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        public virtual void Mow_motors_enable(short time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction)
        {
            throw new NotImplementedException();
        }

        public virtual void Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm)
        {
            throw new NotImplementedException();
        }

        public virtual void Remote_control_enable(bool mow, bool down, bool up, bool right, bool left)
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_set_mow_pwm(double pwm, int direction)
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_set_drive_pwm(byte left_pwm, byte right_pwm, byte left_direction, byte right_direction)
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_automatic_operation(List<byte> parameters)
        {
            throw new NotImplementedException();
        }

        public virtual bool Robot_get_rom_crc(bool wait_for_ack, int max_waiting_time)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Calibration name to whether the robot has it done.
        /// </summary>
        public virtual Dictionary<string, bool> Get_calibrations_state()
        {
            throw new NotImplementedException();
        }

        public virtual void Robot_start_bit(byte test_type, int test_id, Dictionary<int, string> params_to_change, bool wait_for_ack, int max_waiting_time, int max_retries)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region SD card, logs, lawn options

        public virtual void Get_sd_card_files_name()
        {
            throw new NotImplementedException();
        }

        public virtual void Get_sd_card_files_content(List<string> files_name)
        {
            throw new NotImplementedException();
        }

        public virtual void Delete_sd_card_file(List<string> files_name)
        {
            throw new NotImplementedException();
        }

        public virtual void Erase_operation_log()
        {
            throw new NotImplementedException();
        }

        public virtual void Erase_battery_run_time_log()
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Get_operation_events_log_table()
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Get_battery_run_time_log_table()
        {
            throw new NotImplementedException();
        }

        public virtual DataTable Get_lawn_options_table()
        {
            throw new NotImplementedException();
        }

        public virtual LawnOptionsInfo Get_lawn_options_info()
        {
            throw new NotImplementedException();
        }

        public virtual LawnOptionsAlternativeInfo Get_lawn_options_alternative_info()
        {
            throw new NotImplementedException();
        }

        public virtual bool Send_lawn_options_info(LawnOptionsInfo lawn_options_info)
        {
            throw new NotImplementedException();
        }

        public virtual bool Send_lawn_options_info(LawnOptionsAlternativeInfo lawn_options_alternative_info)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
