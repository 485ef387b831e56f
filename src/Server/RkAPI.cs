using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// API of the RK robot.
    /// </summary>
    public class RkAPI : RobotAPI
    {
        /// <summary>
        /// API message ids as sent on the wire: the names of GlobalVariables.ApiMessageIdNames in
        /// their order from 1 (Telemetry = 2 is the slot the Manager reads as Response_info[2],
        /// Robot_configuration = 15 is API_MSG_TYPE_ROBOT_CONFIGURATION).
        /// Enter_firmware_update (starts the DFU bootloader) follows as 35.
        /// </summary>
        public enum ApiMessageId
        {
            A2d = 1,
            Telemetry = 2,
            Bit = 3,
            Acknowledge = 4,
            Dummy = 5,
            Eeprom_param_get = 6,
            Eeprom_param_set = 7,
            Factory_default = 8,
            Eeprom_string_get = 9,
            Menu_place_set = 10,
            Fake_button_press = 11,
            Eeprom_param_get_default = 12,
            Final_test_enable = 13,
            Reset = 14,
            Robot_configuration = 15,
            Sleep = 16,
            Charge_prepare = 17,
            Charge_exit = 18,
            Mow_motor = 19,
            Drive_navigation = 20,
            Automatic_operation = 21,
            Miscellaneous = 22,
            eeprom_string_set = 23,
            drive_motor = 24,
            eeprom_params_get = 25,
            remote_control = 26,
            user_message = 27,
            special_information = 28,
            external_data = 29,
            eeprom_default_params_get = 30,
            eeprom_params_set = 31,
            eeprom_params_get_1 = 32,
            robot_operation_information_get = 33,
            rom_memory_test = 34,
            Enter_firmware_update = 35,
        }

        public enum EepromParameterId
        {
            API_EEPROM_PARAM_ID_SOFTWARE_VERSION,
            API_EEPROM_PARAM_ID_ROBOT_MODEL_ID,
            API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP,
            API_EEPROM_PARAM_ID_ENABLE_GSM,
        }

        /// <summary>
        /// EEPROM string ids (below 254, see GlobalVariables.EepromStringIdType); the first four
        /// are the ones read on connection.
        /// </summary>
        public enum EepromStringId
        {
            API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER,
            API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER,
            API_EEPROM_STRING_ID_MAINBOARD_VERSION,
            API_EEPROM_STRING_ID_BLE_DEVICE_NAME,
        }

        /// <summary>
        /// Parameter index in the Telemetry answer.
        /// </summary>
        public enum TelemetryIndex
        {
            battery_voltage,
            battery_state,
            mainboard_temperature,
            software_version_test_id,
        }

        /// <summary>
        /// Sub-command of the Miscellaneous API message.
        /// </summary>
        public enum MiscellaneousType
        {
            eeprom_param_id_number,
            bluetooth_mainboard_serial_number,
            bluetooth_device_name,
            coprocessor_set_wire_signal_type,
            final_test_beep,
            audio_test,
            Enable_ble_debug,
            set_date_time,
            calibration_state,
        }

        /// <summary>
        /// Bit of each calibration in the Miscellaneous calibration_state answer.
        /// </summary>
        public enum CalibrationType
        {
            Wire_left,
            Wire_right,
            Battery_current,
        }

        /// <summary>
        /// Parameter index in the Miscellaneous eeprom_param_id_number answer.
        /// </summary>
        public enum MiscellaneousEepromParameterType
        {
            eeprom_param_number,
        }

        /// <summary>
        /// Button codes of Fake_button_press, in the order of GlobalVariables.FakeButtons
        /// (go, cancel, up, down); stop is code 50.
        /// </summary>
        public enum FakeButtonPressType
        {
            button_ok = 0,
            button_stop_cancel = 1,
            button_up = 2,
            button_down = 3,
            button_stop = 50,
        }

        /// <summary>
        /// Menu button codes, in the order of GlobalVariables.FakeButtons (go, cancel, up, down).
        /// </summary>
        public enum MenuButtonsIndex
        {
            button_ok,
            button_cancel,
            button_up,
            button_down,
        }

        /// <summary>
        /// Normal BIT tests of the robot, listed for the user.
        /// </summary>
        public enum BitNormalType
        {
            Battery,
            Charger,
            Drive_motors,
            Mow_motors,
            Wire_sensors,
            Bumpers,
            Lift_sensors,
            Tilt_sensor,
            Buzzer,
        }

        public RkAPI(ConnectionType connection_type, string com_port)
            : base(connection_type, com_port, DeviceType.Robot, RobotType.RK_robot)
        {
        }

        /// <summary>
        /// The RkAPI the Manager uses now (Manager.Robot_api), set to this connection and port, or
        /// a new one that takes over the link of the API used before; the robot's telemetry,
        /// EEPROM string and EEPROM parameter names become the global ones.
        /// </summary>
        public static RkAPI Instance(ConnectionType connection_type, string port)
        {
            return Instance(connection_type, port, () => new RkAPI(ConnectionType.No_connection, null));
        }
    }
}
