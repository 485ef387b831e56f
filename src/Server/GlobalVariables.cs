/*
 * Declares most of the shared program model: fixed codes for robot API frames and for wire, bumper
 * and charge states, name tables for zones and markers, enums for robots, devices, tests and
 * results, and the data classes passed between communication, testing, debug and database code.
 * Test definitions nest downward: a Test holds TestCommands, and each command holds
 * TestCommandParams and a TestDeviceType. SQLTestingTableType lays out DataTables for the
 * database, with column names taken from the Servers part. OutgoingPacketsQueue guards its list
 * with one mutex: Enqueue adds and signals an event, Index_get_by_priority picks the item to send,
 * and Dequeue takes that index. Many static fields, such as the translation and EEPROM
 * dictionaries, are only declared here and stay null until assigned.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;

namespace Server
{
    public static partial class GlobalVariables
    {
        #region Constants

        #region Default values

        /// <summary>
        /// In .NET custom formats "/" stands for the culture's date separator and ":" for its time
        /// separator, so these patterns give other separators under cultures that use them unless
        /// CultureInfo.InvariantCulture is passed; dd/MM puts the day first and HH is the 24-hour
        /// clock.
        /// </summary>
        public const string DATE_TIME_FORMAT = "dd/MM/yyyy HH:mm";
        public const string TIME_FORMAT = "HH:mm";
        public const string DATE_FORMAT = "dd/MM/yyyy";

        #endregion Default values
        #region Parsing Debug Definitions

        public const int DEBUG_MAX_PARAM = 150;

        #endregion
        #region Debug File definitions

        public const string DEBUG_SAVED_USER_SELECTED_NAME = "User Selection";
        public const string DEBUG_SAVED_TIME_STAMP_NAME = "Time Stamp";

        #endregion Debug File definitions
        #region Wire Property

        /// <summary>
        /// Front wire states use 0 to 3, which fit in the two lowest bits.
        /// </summary>
        public const int WIRE_STATE_ALL_INSIDE = 0;
        public const int WIRE_STATE_LEFT = 1;
        public const int WIRE_STATE_RIGHT = 2;
        public const int WIRE_STATE_ALL_OUTSIDE = 3;

        /// <summary>
        /// The rear values are the front ones shifted left four bits (1&lt;&lt;4 = 16, 2&lt;&lt;4 =
        /// 32, 3&lt;&lt;4 = 48), so they occupy bits 4 and 5 and never overlap a front value. For
        /// example front left with rear right gives 1 | 32 = 33, and 33 &amp; 0x30 recovers 32.
        /// </summary>
        public const int REAR_WIRE_STATE_ALL_INSIDE = 0;
        public const int REAR_WIRE_STATE_LEFT = 16;
        public const int REAR_WIRE_STATE_RIGHT = 32;
        public const int REAR_WIRE_STATE_ALL_OUTSIDE = 48;

        /// <summary>
        /// Left/right and front/rear are each a 0/1 pair.
        /// </summary>
        public const int ROBOT_DEFINE_LEFT = 0;
        public const int ROBOT_DEFINE_RIGHT = 1;

        public const int ROBOT_WIRE_TYPE_FRONT = 0;
        public const int ROBOT_WIRE_TYPE_REAR = 1;
        #endregion Wire Property

        /// <summary>
        /// These shared tables and dictionaries are declared without initializers, so they are null
        /// until assigned, and reading one earlier throws NullReferenceException.
        /// </summary>
        public static List<UserSettingType> User_settings_dictionary;

        public static Dictionary<String, int> Telemetry_data_dictionary;
        public static Dictionary<String, int> Eeprom_string_dictionary;
        public static Dictionary<String, int> Analog_data_dictionary;
        public static List<APIEepromParameterType> Eeprom_param_values;

        public static bool Received_all_robot_settings;
        public static int Number_of_eeproms_in_robot;

        /// <summary>
        /// Server_settings starts null; ServerSettingsInfo has no constructor, so even a new
        /// instance has Last_used_com_ports set to null.
        /// </summary>
        public static ServerSettingsInfo Server_settings;

        public static List<RobotUserMessageType> Robot_user_messages;

        public static List<RobotEdgeEndReasonType> Robot_edge_end_reasons;
        public static List<DebugInfoType> Debug_info_Table;

        public static List<RobotStopReasonsType> Stop_reasons;

        #region Communication parameters

        #region API parameters
        public const int API_MSG_PREAMBLE = 170; //0xaa frame first byte

        // API status frame index
        public const int COM_PACKET_INDEX_START_BYTE = 0;
        /// <summary>
        /// In the short status frame, byte 0 is the start byte (API_MSG_PREAMBLE is the value named
        /// for it), byte 1 the size, byte 2 the message type, byte 3 the message ID and bytes 4 and
        /// 5 two indication bytes, so payload data begins at index 6.
        /// </summary>
        public const int COM_PACKET_INDEX_MESSAGE_SIZE = 1;
        public const int COM_PACKET_INDEX_MESSAGE_TYPE = 2;
        public const int COM_PACKET_INDEX_MESSAGE_ID = 3;
        public const int COM_PACKET_INDEX_INDICATION_1 = 4;
        public const int COM_PACKET_INDEX_INDICATION_2 = 5;

        //long packet format
        public const int COM_LONG_PACKET_INDEX_START_BYTE = 0;
        /// <summary>
        /// The long format inserts a format byte at index 1 and a device-type byte at index 4 and
        /// spreads the size over bytes 2 and 3. This moves the message ID from index 3 to 5 and the
        /// indications from 4–5 to 6–7, and data starts at index 8.
        /// </summary>
        public const int COM_LONG_PACKET_INDEX_MESSAGE_FORMAT = 1;
        public const int COM_LONG_PACKET_INDEX_MESSAGE_SIZE_1 = 2;
        public const int COM_LONG_PACKET_INDEX_MESSAGE_SIZE_2 = 3;
        public const int COM_LONG_PACKET_INDEX_DEVICE_TYPE = 4;
        public const int COM_LONG_PACKET_INDEX_MESSAGE_ID = 5;
        public const int COM_LONG_PACKET_INDEX_INDICATION_1 = 6;
        public const int COM_LONG_PACKET_INDEX_INDICATION_2 = 7;
        public const int COM_LONG_PACKET_INDEX_START_DATA = 8;

        // API data frame index
        public const int API_MSG_TYPE_A2D_INDEX_A2D_READING_NUMBER = 6;
        /// <summary>
        /// These data-frame indexes follow the short format: index 6 is the first byte after the
        /// two indications, so the count of readings sits there and the readings follow from index
        /// 7.
        /// </summary>
        public const int API_MSG_TYPE_A2D_INDEX_A2D_READINGS = 7;


        /// <summary>
        /// BIT result and EEPROM value both sit at index 6, the first payload byte of a short
        /// frame.
        /// </summary>
        public const int API_MSG_TYPE_BIT_INDEX_BIT_RESULT = 6;
        public const int API_MSG_TYPE_EEPROM_PARAM_GET_INDEX_PARAM_VALUE = 6;
        /// <summary>
        /// From here the constants are message type codes rather than byte positions, even though
        /// values such as 7, 9 and 10 also appear as indexes above; all are plain integers, so the
        /// compiler cannot tell the two groups apart.
        /// </summary>
        public const int API_MSG_TYPE_REAL_TIME_GRAPH = 7;
        public const int API_MSG_TYPE_DEBUG_STR = 9;
        public const int API_MSG_TYPE_DEBUG_DATA = 10;
        public const Byte API_MSG_TYPE_UART = 30;
        public const Byte API_MSG_TYPE_MOBILE_APPLICATION = 31;
        public const Byte API_MSG_TYPE_BLUETOOTH = 32;
        public const int API_MSG_TYPE_ROBOT_CONFIGURATION = 15;
        public const int OLD_BIT_TEST_SIZE = 8;

        #endregion API parameters

        #region Communication with the relevant COM parameters

        /// <summary>
        /// Declared as Byte, so this number of seconds cannot exceed 255 unless the type changes.
        /// </summary>
        public const Byte COMMUNICATION_CONNECTOR_KEEP_ALIVE_TIME = 60; // seconds

        #endregion Communication with the relevant COM parameters
        #region Get relevant COM Ports
        /// <summary>
        /// Cap named for the number of ports kept in ServerSettingsInfo.Last_used_com_ports;
        /// ServerSettingsInfo itself has no code that trims its list to this size.
        /// </summary>
        public const int MAX_PORTS_SETTING_TO_SAVE = 5;
        #endregion Get relevant COM Ports
        #endregion Communication parameters
        #region TranslateGlobals

        /// <summary>
        /// TranslationRowType overrides neither Equals nor GetHashCode, so this dictionary matches
        /// keys by reference: only the very instance used to add an entry finds it again, and a new
        /// row with the same field values misses.
        /// </summary>
        public static Dictionary<TranslationRowType, string> Languages_dictionary;

        /// <summary>
        /// An enum field never assigned holds the member with value 0, which here is
        /// LanguagesType.English.
        /// </summary>
        public static LanguagesType Selected_language;
        public static List<TranslationRowType> New_translation_keys;

        #endregion TranslateGlobals

        #region Robot Configurations Flags
        public const int RS_RED_2_CONFIGURATION = 3;
        public const int RC_RED_2_CONFIGURATION = 4;
        #endregion
        #region DialogWindows definitions

        #region Handle State

        /// <summary>
        /// Handle states 0–2 and bumper states 0–3 below are plain int codes, with 0 meaning clear
        /// in both groups.
        /// </summary>
        public const int HANDLE_STATE_CLEAR = 0;
        public const int HANDLE_STATE_LIFT = 1;
        public const int HANDLE_STATE_PRESS = 2;

        #endregion

        #region Bumper

        public const int BUMPER_STATE_CLEAR = 0;
        public const int BUMPER_STATE_LEFT = 1;
        public const int BUMPER_STATE_RIGHT = 2;
        public const int BUMPER_STATE_FRONT = 3;

        #endregion

        #endregion

        #region Battery & Charging

        /// <summary>
        /// Stage codes run without gaps from 1 to 44. Normal charging covers 1–7 (INIT to
        /// CHARGE_END), charge problems 8–11, the charge protocol 12–30, discharge 31, current
        /// calibration 32–38 and capacity check 39–44. Apart from the first group, each group runs
        /// from a START code to an END code, so membership can be tested as a range, for example 32
        /// &lt;= stage &amp;&amp; stage &lt;= 38; 0 is not a stage.
        /// </summary>
        public const int CHARGE_STAGE_INIT = 1;
        public const int CHARGE_STAGE_CHARGE_START = 2;
        public const int CHARGE_STAGE_BATTERY_DEAD = 3;
        public const int CHARGE_STAGE_CHARGE_1 = 4;
        public const int CHARGE_STAGE_CHARGE_2 = 5;
        public const int CHARGE_STAGE_CHARGE_3 = 6;
        public const int CHARGE_STAGE_CHARGE_END = 7;
        public const int CHARGE_STAGE_PROBLEM_START = 8;
        public const int CHARGE_STAGE_PROBLEM_CHARGE_VOLT = 9;
        public const int CHARGE_STAGE_PROBLEM_CHARGE_CURRENT = 10;
        public const int CHARGE_STAGE_PROBLEM_END = 11;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_START = 12;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TRIGGER_1 = 13;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TRIGGER_2 = 14;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_SOURCE_1 = 15;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_SOURCE_2 = 16;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_VOLT_ON = 17;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_INIT = 18;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_1 = 19;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_2 = 20;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_3 = 21;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_4 = 22;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_5 = 23;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_6 = 24;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_ANALYZE = 25;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_SUCCESS = 26;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_FAILURE = 27;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_ITERATION_1 = 28;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_ITERATION_2 = 29;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_END = 30;
        public const int CHARGE_STAGE_BATTERY_DISCHARGE = 31;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_START = 32;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_INIT = 33;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_WAIT_1 = 34;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_WAIT_2 = 35;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_PERFORM = 36;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_COMPLETE = 37;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_END = 38;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_START = 39;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_INIT = 40;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_WAIT = 41;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_PERFORM = 42;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_COMPLETE = 43;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_END = 44;

        #endregion

        #region Zones

        /// <summary>
        /// Entries follow the order of the Zones enum, so (int)Zones.Subzone_2 = 4 selects "SubZone
        /// 2"; readonly fixes only the array reference, not its elements.
        /// </summary>
        public static readonly string[] Zone_name =
        {
            "Zone Main",
            "Separated A",
            "Separated B",
            "SubZone 1",
            "SubZone 2",
            "SubZone 3",
            "SubZone 4"
        };

        /// <summary>
        /// The first three names are the main and separated zones and the next four are subzones,
        /// so 3 + 4 = 7, the length of Zone_name.
        /// </summary>
        public const int ZONE_SEPARATED_ZONE_NUMBER = 3;
        public const int ZONE_MAIN_SUBZONE_NUMBER = 4;
        public const int ZONE_ALL_ZONE_NUMBER = 7;

        #endregion

        #region Markers

        /// <summary>
        /// Thirteen markers, three DS ones and ten Misc ones, sit at indexes 0 to 12, and "None" is
        /// at index 13, which equals MARKER_NUMBER, so MARKER_NUMBER itself selects "None".
        /// </summary>
        public static readonly string[] marker_name =
        {
            "DS Zone Main",
            "DS Zone A",
            "DS Zone B",
            "Misc 1",
            "Misc 2",
            "Misc 3",
            "Misc 4",
            "Misc 5",
            "Misc 6",
            "Misc 7",
            "Misc 8",
            "Misc 9",
            "Misc 10",
            "None"
        };

        /// <summary>
        /// 3 + 10 = 13, the number of markers before the trailing "None".
        /// </summary>
        public const int MARKER_DS_NUMBER = 3;
        public const int MARKER_MISC_NUMBER = 10;
        public const int MARKER_NUMBER = 13;

        #endregion

        #region Active Zone

        public const int ACTIVE_ZONE_NOT_SET_INDEX = 3;
        public const int ACTIVE_ZONE_NOT_SET_VALUE = 0xFF;

        #endregion

        #region Program Departure

        public const int PRGORAM_MOW_DEPARTURE_TIME_NOT_SET = 0xffff;

        #endregion

        /// <summary>
        /// Evaluated at compile time as 24 * 60 = 1440 and typed long, so arithmetic that
        /// multiplies it stays 64-bit.
        /// </summary>
        public const long TIME_MINUTE_IN_DAY = 24 * 60;

        #endregion Constants

        #region Enums

        /// <summary>
        /// Only the first six members have explicit values; Swift, Generic_prober, Dexter and
        /// Dual_swift follow as 6, 7, 8 and 9, so inserting a member before them renumbers them.
        /// [Serializable] matters only to serializers that honour it, such as BinaryFormatter.
        /// </summary>
        [Serializable]
        public enum RobotType
        {
            None = 0,
            RS_robot = 1,
            RC_robot = 2,
            RX_robot = 3,
            RK_robot = 4,
            RT_robot = 5,
            Swift,
            Generic_prober,
            Dexter,
            Dual_swift,
        }

        /// <summary>
        /// Keys of RobotState.Robot_sensors_state, in the order of the navigation debug values.
        /// </summary>
        public enum RobotLasersDirectionType
        {
            /// <summary>
            /// Values run from 0 to 14; each _2 member equals its first-set counterpart plus 8
            /// (Left 0 and Left_2 8, Gps 6 and Gps_2 14), and Rear at 7 has no second counterpart.
            /// </summary>
            Left,
            Front_Left,
            Front_Right,
            Right,
            Collision,
            Lane,
            Gps,
            Rear,
            Left_2,
            Front_Left_2,
            Front_Right_2,
            Right_2,
            Collision_2,
            Lane_2,
            Gps_2,
        }

        public enum RobotMessageType
        {
            User_message,
            System_failure,
            Stop_reason
        }

        /// <summary>
        /// None is 0 and is the value MailConfigurationType sets in its constructor.
        /// </summary>
        public enum MailFeedbackType
        {
            None,
            Comments,
            Bug_report,
            Questions
        }

        public enum EepromStringIdType
        {
            eeprom_string_index = 255,
            fixed_eeprom_string_id = 254
        }

        /// <summary>
        /// None is 0, so a field of this type that was never set reads as None; the commands take 1
        /// to 4.
        /// </summary>
        public enum SdCardCommand
        {
            None = 0,
            Get_files_name = 1,
            Get_file_content = 2,
            Delete_file = 3,
            Delete_all_files = 4,
        }

        /// <summary>
        /// Members take 0 to 4 in declared order.
        /// </summary>
        public enum FakeButtons
        {
            go,
            cancel,
            up,
            down,
            stop
        }

        /// <summary>
        /// Only Start has an explicit value; the rest follow in declared order up to Finish = 14,
        /// so inserting a member changes the number of every later one.
        /// </summary>
        public enum BackgroundThreadState
        {
            Start = 0,
            Search_robot_configuration,
            Download_files_from_ftp_server,
            Get_settings,
            Renew_network_connection,
            Insert_new_traslations,
            Extract_zip_tamlates,
            Update_remote_sql_data,
            Update_loacl_db,
            Download_stm_files,
            Install_ble_drivers,
            Install_dongle_drivers,
            Save_debug_param,
            Build_api_message,
            Finish
        }

        /// <summary>
        /// none is 0 and the default value of a field of this type.
        /// </summary>
        public enum SearchRobotComPortMode
        {
            none,
            singel_port,
            all_ports
        }

        /// <summary>
        /// RobotInfoType.Wire_signal_type stores the same 0, 1 and 2 as a plain int, so a cast
        /// converts either way.
        /// </summary>
        public enum SignalTypes
        {
            A = 0, B = 1, C = 2
        }

        /// <summary>
        /// UserType counts from 0 (Dealer 0, Beta 1, Dev 2) while RobotoolsProjectType counts from
        /// 1 (Beta 2, Dev 3), so a direct cast between them is off by one.
        /// </summary>
        public enum UserType
        {
            Dealer, Beta, Dev
        }

        public enum LanguagesType
        {
            English,
            German,
            Dutch,
            French,
            Swedish,
            Danish,
            Italian
        }

        /// <summary>
        /// Seven members in the same order as Zone_name, so each value also indexes that array.
        /// </summary>
        public enum Zones
        {
            Main_Zone,
            Zone_A,
            Zone_B,
            Subzone_1,
            Subzone_2,
            Subzone_3,
            Subzone_4
        }

        /// <summary>
        /// Realese and Dev are set to 1 and 3 explicitly and Beta takes 2 between them; no member
        /// has 0, so the default value of this enum is unnamed.
        /// </summary>
        public enum RobotoolsProjectType
        {
            Realese = 1,
            Beta,
            Dev = 3
        }

        /// <summary>
        /// Production is 1 and Alpha 2; the default value 0 has no name.
        /// </summary>
        public enum BrisaliaProjectType
        {
            Production = 1,
            Alpha
        }

        /// <summary>
        /// None is 0, which ClientTestType.Client_id holds until assigned, since that class's
        /// constructor sets nothing.
        /// </summary>
        public enum ClientType
        {
            None = 0,
            Robotools = 1,
            Brisalia = 2,
            Devtools = 3
        }

        /// <summary>
        /// Results of a programmer run that are not the programmer's own m_result (1 running,
        /// 2 success).
        /// </summary>
        public enum RoboToolsStatusCode
        {
            UART_HAL_ERROR = 3,
        }

        /// <summary>
        /// init is 0 and the remaining states follow as 1 to 4.
        /// </summary>
        public enum ProcesState
        {
            init = 0,
            in_process,
            file_download,
            burn,
            finish
        }

        /// <summary>
        /// Sunday 0 to Saturday 6, the same numbering as System.DayOfWeek, so a cast converts
        /// either way; the seven-entry day arrays in the lawn option classes have one slot per
        /// member.
        /// </summary>
        public enum Days
        {
            Sunday,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday,
            Saturday
        }

        /// <summary>
        /// None is 0 and is what the ProductionProcedures constructor sets.
        /// </summary>
        public enum ProductionProceduresType
        {
            None = 0,
            Set_robot_params = 1,
            Set_ble_name = 2,
            Programing = 3
        }

        /// <summary>
        /// Robot_sensors_state inside this nested static class is declared without an initializer,
        /// so it stays null until assigned.
        /// </summary>
        public static class RobotState
        {
            //"state_debug" command fields which needed for the program.
            //The remining fields added to this enum, but not used in the proram,
            //No guaranty that the correct bit manipulation is working.

            public static Dictionary<int, double> Robot_sensors_state;

            /// <summary>
            /// Every value from 0 to 15 is written out explicitly, so reordering members does not
            /// change their numbers.
            /// </summary>
            public enum StateDebug
            {
                Bumper_state = 0,	                       //0	obstacle avoidance sensors (bumpers) state; 0 – no obstacle, 1 – left bumper is pressed, 2 – right bumper
                //is pressed, 3 – both bumpers pressed
                Wire_state = 1,	                               //0 – inside wire, 1 – wire on left, 2 – wire on right, 3 – outside wire, 4 – wire lost
                                                               //64 – wire left calibration in process, 128 – wire right calibration in process
                Lift_state = 2,	                               //0 – robot is placed in operation area, 1 – robot is lifted, 2 – robot is inverted (upside down)
                Lift_press_state = 3,	                       //bit0 and bit1 of the Hall sensor printer circuit board, indicating the robot’s current lift state:
                                                               //0 – hard press (casing is pressed, 1-2-3-4-5 mm from the base), 1 – middle press (casing is 6-7-8-9-10 from the base), 2 – soft press (casing is 11-12-13-14-15 mm from the base), 3 – no press (detected pins that have longer distance from the base than 15 mm)
                Tilt_state = 4,	                               //the robot’s current tilt state:
                                                               //0 – at urgent tilt, 1 – at temporary tilt, 2 – at continuous tilt
                Slope_state = 5,	                       //the robot’s position on a slope state:
                                                               //0 – robot is on a slope facing downward, 1 – robot is on a slope facing upwards, 2 – robot is on a slope
                                                               //facing downward (mow direction right), 3 – robot is on a slope facing upward (mow direction right), 4 – robot is on a slope facing downward (mow direction left), 5 – robot is on a slope facing upward (mow direction left) 
                Battery_state = 6,	                           //state of battery charging and battery charger unit:
                                                               //2 – all the indication: charger is connected, external power supply is measured, power supply from battery, charging time is measured
                Mow_motor_overheat_detect_left = 7,	           //0 – left mow motor at normal temperature, 1 – at high temperature
                Mow_motor_overheat_detect_right = 8,	       //0 – right mow motor at normal temperature, 1 – at high temperature
                local_skill_info_state_cur = 9,	               //current state of local trigger/data collections
                global_skill_info_state_cur = 10,	       //current state of global trigger/data collections
                automatic_operation_info_state_cur = 11,       //current operation state of robot

                DS_search = 12,
                System_mode = 13, // [bit0-bit1]: mode: 0 - normal robot work, 1 - debug mode(remote controlled)
                Robot_button_press_bitmap = 14,// [bit0]: start/stop button press flag, [bit1]: mode button press flag, [bit2]: robot on/off (lift robot) button press flag 
                drive_overcurrent_type = 15,//0-NONE  1-USB_OR_STALL,  2-LIFT_UP_OR_VERY_HIGH_GRASS ,  3-HIGH_GRASS, 4-GRASS_TANGLED, 5-HIGH_SLOPE 
            };
        };

        /// <summary>
        /// Members take 0 to 5 in declared order.
        /// </summary>
        public enum ImageType
        {
            Operation_status,
            Active_zone,
            Data_history_schema_charging_status,
            Data_history_schema_depart,
            Data_history_schema_operation_starting_mode,
            Data_history_schema_wire_distance
        }

        /// <summary>
        /// Unknown is 0; a new Test starts at Unknown, while the TestCommand and TestCommandParam
        /// constructors start at Init (1).
        /// </summary>
        public enum TestState
        {
            Unknown = 0,
            Init,
            InProgress,
            Pass,
            Fail,
            Finish_Success,
            Finish_Fail,
            Canceled,
            TimeOut,
            Skip

        }

        /// <summary>
        /// None is 0 and the start value of TestCommand's two button fields; the other members
        /// follow from Ok (1) to TimeOut (9).
        /// </summary>
        public enum DialogsUserButton
        {
            None = 0,
            Ok,
            Cancel,
            Yes,
            No,
            Skip,
            Retry,
            Continue,
            Reselect,
            TimeOut
        }

        /// <summary>
        /// Implicit values run None 0, RS_robot 1 to RK_Robot 4, Ate 5, Docking_station 6,
        /// Mulitimeter 7 and Gsm 8. The four robots share 1–4 with RobotType, but RT_Robot is 9
        /// here and 5 in RobotType, so a cast between the two enums holds only for those four.
        /// </summary>
        public enum AllDevices
        {
            None = 0,
            RS_robot,
            RC_robot,
            RX_robot,
            RK_Robot,
            Ate,
            Docking_station,
            Mulitimeter,
            Gsm,
            /// <summary>
            /// RT_Robot takes the next free value, so no two devices share one.
            /// </summary>
            RT_Robot = 9,
        }

        /// <summary>
        /// No_connection is 0 and is what a new TestDeviceType holds; the others run 1 to 4.
        /// </summary>
        public enum ConnectionType
        {
            No_connection = 0,
            Serial_port,
            Ble,
            Http_client,
            Usb,
        }

        /// <summary>
        /// Starting at 1 leaves 0 unnamed, so an unset BITType field reads as (BITType)0; the BIT
        /// constructor sets Normal explicitly.
        /// </summary>
        [Serializable]
        public enum BITType
        {
            Normal = 1,
            Failure = 2,
            Final_test = 3,
        }

        /// <summary>
        /// Auto is 0 and is the value the Test and TestCommand constructors set.
        /// </summary>
        public enum TestMode
        {
            Auto,
            Single_command,
            Start_from,
            Ignor_fail,
            Normal
        }

        /// <summary>
        /// Sub_test is 0 and the TestCommand constructor's start value.
        /// </summary>
        public enum CommandFunctions
        {
            Sub_test,
            User_message,
            User_question,
            Api,
            Save_configuration_parameter,
            Read_configuration_parameter,
            Production_procedures,
        }

        /// <summary>
        /// DeviceType counts from Robot at 0 and has no None, so names shared with AllDevices carry
        /// different numbers (Ate is 1 here and 5 there).
        /// </summary>
        public enum DeviceType
        {
            Robot,
            Ate,
            Docking_station,
            Mulitimeter,
            Gsm,
            Robot_handler,
            Tester,
        }

        /// <summary>
        /// Attributes such as Description can only be read through reflection on each enum field;
        /// the numbers are Next 0, End 1 and Custom 2.
        /// </summary>
        public enum NextCommandType
        {
            [Description("Go To Next Command")]
            Next,

            [Description("Finish Test")]
            End,

            [Description("Select Next Command By Id")]
            Custom
        }

        /// <summary>
        /// M384KB is 0, M512KB 1 and NONE 2; the SoftwareVerions and RobotInfoType constructors
        /// both start from M512KB, not the zero member.
        /// </summary>
        public enum RobotCpuMemorySize
        {
            M384KB = 0,
            M512KB,
            NONE,
        }

        /// <summary>
        /// Between_Thresholds is 0 and the TestCommandParam start value.
        /// </summary>
        public enum TestResultFunctions
        {
            Between_Thresholds,
            Wait_for_value,
            Equal_to_value
        }

        /// <summary>
        /// Recived_value is 0 and the TestCommandParam start value.
        /// </summary>
        public enum ResultAnalizeFunction
        {
            Recived_value,
            Min_value,
            Max_value,
            Avg_value,
            Delta,
            Added_value,
        }

        public enum TestRestAnalizeFunctions
        {
            Get_value,
            Get_Min_value,
            Get_Max_value
        }

        /// <summary>
        /// Numeric is 0; TestMeasuredResultJSON starts with Object (2).
        /// </summary>
        public 	enum ResultType
        {
            Numeric,
            String,
            Object,
            Test_result,
            Selected_button,
            Bit
        }

        public enum DealerDetails
        {
            logo_path,
        }
        #endregion Enums

        #region Classes

        /// <summary>
        /// With the default contract Json.NET writes a dictionary as a JSON object whose property
        /// names come from turning each key into a string, which loses keys that are class
        /// instances. An array contract writes the dictionary instead as a list of Key/Value
        /// entries, so each key keeps its full structure.
        /// </summary>
        public class DictionaryAsArrayResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                // Only the interfaces a type implements are tested, and an interface type is not
                // in its own GetInterfaces list, so a type that is itself IDictionary<,> falls
                // through to the default contract. DefaultContractResolver caches the contract per
                // type, so this test runs once per type, not once per value.
                if (objectType.GetInterfaces().Any(i => i == typeof(System.Collections.IDictionary) || (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IDictionary<,>))))
                {
                    return base.CreateArrayContract(objectType);
                }

                return base.CreateContract(objectType);
            }
        }

        public class TranslationRowType
        {
            public int Index;
            public string Source_string;
            public string Controller_name;
            public double Max_witdh;
            public string Font_weight;
            public string Font_family;
            public string Font_style;
            public string Font_stretch;
            public double Font_size;
            public bool Is_update;

            /// <summary>
            /// Only the source string, controller name and width are required; font strings default
            /// to empty, font size to 0, Index to -1 and Is_update to false, so Index == -1 marks a
            /// row that was given no index.
            /// </summary>
            public TranslationRowType(
                string source_string,
                string controller_name,
                double max_width,
                string font_weight = "",
                string font_family = "",
                string font_style = "",
                string font_stretch = "",
                double font_size = 0,
                int index = -1,
                bool is_update = false)
            {
                this.Index = index;
                this.Source_string = source_string;
                this.Controller_name = controller_name;
                this.Max_witdh = max_width;
                this.Font_weight = font_weight;
                this.Font_family = font_family;
                this.Font_style = font_style;
                this.Font_stretch = font_stretch;
                this.Font_size = font_size;
                this.Is_update = is_update;
            }
        }

        /// <summary>
        /// HttpParamType and FtpParamType have identical fields and constructors, and SqlParamType
        /// adds Port and Default_db; each constructor stores its arguments without checking them.
        /// </summary>
        public class HttpParamType
        {
            public string Dns_path;
            public string Message;
            public string User_name;
            public string Password;

            public HttpParamType(string dns_path, string message, string user_name, string password)
            {
                this.Dns_path = dns_path;
                this.Message = message;
                this.User_name = user_name;
                this.Password = password;
            }
        }

        public class FtpParamType
        {
            public string Dns_path;
            public string Message;
            public string User_name;
            public string Password;

            public FtpParamType(string dns_path, string message, string user_name, string password)
            {
                this.Dns_path = dns_path;
                this.Message = message;
                this.User_name = user_name;
                this.Password = password;
            }
        }

        public class SqlParamType
        {
            public string Dns_path;
            public string Message;
            public string User_name;
            public string Password;
            public string Port;
            public string Default_db;

            /// <summary>
            /// The default_catalog argument lands in Default_db, so the parameter name and the
            /// field name differ.
            /// </summary>
            public SqlParamType(string dns_path, string message, string user_name, string password, string port, string default_catalog)
            {
                this.Dns_path = dns_path;
                this.Message = message;
                this.User_name = user_name;
                this.Password = password;
                this.Port = port;
                this.Default_db = default_catalog;
            }
        }

        public class DbTablesType
        {
            public string Db_name;
            public string Table_name;
            public Action<DataTable> Save_table_function;
            public List<string> Column_name_for_sorting;
            public bool Update;

            /// <summary>
            /// Column_name_for_sorting stays null when not passed, Update defaults to true, and the
            /// save callback is stored as given.
            /// </summary>
            public DbTablesType(string db_name, string table_name, Action<DataTable> save_table_function, List<string> column_name_for_sorting = null, bool update = true)
            {
                this.Db_name = db_name;
                this.Table_name = table_name;
                this.Save_table_function = save_table_function;
                this.Column_name_for_sorting = column_name_for_sorting;
                this.Update = update;
            }
        }

        public class FtpFileInfoType
        {
            public string Path;
            public DateTime Date_time;
            public long Size;

            public FtpFileInfoType(string path, DateTime date_time, long size)
            {
                this.Path = path;
                this.Date_time = date_time;
                this.Size = size;
            }
        }

        public class RobotoolsTranslateUserType
        {
            public string User_name;
            public string Password;
            public bool Active;
            //Tabs management
            public bool Translate_tab;
            public bool Version_managemant_tab;
            //Features managment
            public bool Admin_managment;
            public string Admin_name;
            public bool German;
            public bool Danish;
            public bool French;
            public bool Italian;
            public bool Norwegian;
            public bool Swedish;
            public bool Dutch;
            public bool English_validation;
            public bool Language_option;
            public bool Export_to_excel;
            public bool Controller_column;
            public bool Delete_rows;
            public bool First_validation;

            /// <summary>
            /// Every flag starts false and every string empty, so a new user holds no tab, feature
            /// or language rights until fields are set.
            /// </summary>
            public RobotoolsTranslateUserType()
            {
                this.User_name = string.Empty;
                this.Password = string.Empty;
                this.Translate_tab = false;
                this.Active = false;
                this.Version_managemant_tab = false;
                this.Admin_managment = false;
                this.Admin_name = string.Empty;
                this.German = false;
                this.Danish = false;
                this.French = false;
                this.Italian = false;
                this.Norwegian = false;
                this.Swedish = false;
                this.Dutch = false;
                this.English_validation = false;
                this.Language_option = false;
                this.Export_to_excel = false;
                this.Controller_column = false;
                this.Delete_rows = false;
                this.First_validation = false;
            }
        }

        public class MailConfigurationType
        {
            public string Application_type;
            public MailFeedbackType Feedback_type;
            public string Source_mail;
            public string User_name;
            public string Password;
            public int Port;
            public List<string> Mail_adresses;
            public string Smtp;
            public double Max_size;

            /// <summary>
            /// Smtp is not assigned and stays null, Mail_adresses starts as an empty list, the
            /// other strings start empty, and Port and Max_size start at 0.
            /// </summary>
            public MailConfigurationType()
            {
                this.Application_type = string.Empty;
                this.Feedback_type = MailFeedbackType.None;
                this.Source_mail = string.Empty;
                this.User_name = string.Empty;
                this.Password = string.Empty;
                this.Port = 0;
                this.Mail_adresses = new List<string>();
                this.Max_size = 0;
            }
        }

        /// <summary>
        /// BinaryFormatter requires each field type to be serializable too; here that holds for
        /// every field, since the lists, the dictionary, the enums and the NameValue, IDMessage and
        /// BITUserMessage classes are all serializable.
        /// </summary>
        [Serializable]
        public class BIT
        {
            #region Updating data by im
            public int Test_id;
            public RobotType Robot_type;
            public List<int> Robot_configuration;
            public int Bit_id;
            public BITType Bit_type;
            public string Bit_name { get; set; }
            public List<NameValue> Input_parameters { get; set; }
            public List<NameValue> Output_parameters { get; set; }
            public List<IDMessage> Error_messages { get; set; }
            public List<BITUserMessage> User_messages;
            public int Software_release_id;
            public int Software_test_id;
            public int Mainboard_id;
            public int Api_version_id;

            /// <summary>
            /// Maps an int to a string and starts empty.
            /// </summary>
            public Dictionary<int, string> Params_to_change;
            #endregion

            #region Robo_Data
            /// <summary>
            /// Actual_input_parameters and Input_parameters are separate list objects from the
            /// constructor, so changing one does not touch the other.
            /// </summary>
            public List<NameValue> Actual_input_parameters { get; set; }
            public List<IDMessage> Bit_recived_errors { get; set; }
            /// <summary>
            /// [0] - Go to Controller BIT
            /// [i] - Bit warnings in i’sth Bit
            ///[15:8] – Test ID for warnings detection
            ///[31] – Robot didn't go to BIT exit by Operator timeout
            ///[30] – Robot didn't go to BIT due to running software version with different IQ flag
            ///[23:16] – bitmap for warnings (supports up to 8 different warnings) with per-warning detection
            /// </summary>
            public int Bit_error { get; set; }
            public bool Test_pass { get; set; }
            #endregion Robo_Data

            /// <summary>
            /// Bit_warnings is a separate field from the warning bits inside Bit_error. Using
            /// Bit_error's documented layout on 0x00030500, (value &gt;&gt; 8) &amp; 0xFF gives
            /// test ID 5 and (value &gt;&gt; 16) &amp; 0xFF gives warning bitmap 3, that is
            /// warnings 0 and 1. Bit 31 is the sign bit of an int, so when it is set the value is
            /// negative and a check such as Bit_error &gt; 0 misses it.
            /// </summary>
            public int Bit_warnings;
            public bool Is_smart_test;

            /// <summary>
            /// Robot_configuration starts as an empty list, unlike Test where it starts null;
            /// Is_smart_test starts true and Bit_type starts Normal.
            /// </summary>
            public BIT()
            {
                this.Test_id = 0;
                this.Robot_type = RobotType.None;
                this.Robot_configuration = new List<int>();
                this.Bit_id = 0;
                this.Bit_type = BITType.Normal;
                this.Bit_name = string.Empty;
                this.Input_parameters = new List<NameValue>();
                this.Actual_input_parameters = new List<NameValue>();
                this.Output_parameters = new List<NameValue>();
                this.Error_messages = new List<IDMessage>();
                this.User_messages = new List<BITUserMessage>();
                this.Software_release_id = 0;
                this.Software_test_id = 0;
                this.Mainboard_id = 0;
                this.Api_version_id = 0;
                this.Params_to_change = new Dictionary<int, string>();
                this.Bit_recived_errors = new List<IDMessage>();
                this.Bit_error = 0;
                this.Bit_warnings = 0;
                this.Is_smart_test = true;
                this.Test_pass = false;
            }
        }

        [Serializable]
        //Because this class is used in the clients by using the type serialize func
        //Can't change the name of the variables because should edit in files too.
        public class NameValue
        {
            public string Name
            {
                get;
                set;
            }

            public int Value
            {
                get;
                set;
            }

            /// <summary>
            /// NameValue has no parameterless constructor, so a serializer that binds through its
            /// single public constructor, as Json.NET does, matches the parameter names name and
            /// value to the properties; renaming either side breaks that match.
            /// </summary>
            public NameValue(string name, int value)
            {
                this.Name = name;
                this.Value = value;
            }
        }

        [Serializable]
        public class IDMessage
        {
            public int ID
            {
                get;
                set;
            }

            public string Message
            {
                get;
                set;
            }

            /// <summary>
            /// As in NameValue, the parameters id and message match the properties ID and Message
            /// apart from case, which constructor binding in Json.NET relies on.
            /// </summary>
            public IDMessage(int id, string message)
            {
                this.ID = id;
                this.Message = message;
            }
        }

        [Serializable]
        public class BITUserMessage
        {
            public int Message_id;
            public string Message;
            public string Image_path;
            public DialogsUserButton OK_button_text;
            public DialogsUserButton Cancel_button_text;
            public bool Show_message;
            public int Internal_command_id; // the message will be shown if the internal command is set result fail

            /// <summary>
            /// show_message defaults to true and internal_command_id to 0 when only the first five
            /// arguments are passed.
            /// </summary>
            public BITUserMessage(
                int message_id,
                string message,
                string image_path,
                DialogsUserButton ok_button_text,
                DialogsUserButton cancel_button_text,
                bool show_message = true,
                int internal_command_id = 0)
            {
                this.Message_id = message_id;
                this.Message = message;
                this.Image_path = image_path;
                this.OK_button_text = ok_button_text;
                this.Cancel_button_text = cancel_button_text;
                this.Show_message = show_message;
                this.Internal_command_id = internal_command_id;
            }
        }

        /// <summary>
        /// A Test holds both definition fields (IDs, display flags, required loops and time) and
        /// fields that change while it runs (Test_state, Current_command, Test_tree, Loop_index);
        /// Sub_tests holds further Test objects of the same shape.
        /// </summary>
        public class Test
        {
            public int Test_id;
            public string Test_name { get; set; }
            public RobotType Robot_type;
            public List<int> Robot_configuration;
            public int Required_loops; //the number of times the client should do the test to get a pass result
            public TimeSpan Required_time; //the total time the client needed to finish the test to get a pass result
            public string Button_text;
            public string Button_image_path;
            public string Test_message; // will show at the window when starting the test
            public string Test_image_path; // will show at the window when starting the test
            public bool Show_in_tests;
            public bool Show_in_calibrations;
            public bool Show_in_bit_test;
            public bool Show_in_bit_calibration;
            public int Indication_id;
            public string Test_description;
            public string When_to_run;
            public bool Show_on_debug_mode;
            public bool Show_on_beta_version;
            public bool Show_on_release_version;
            public bool Show_on_dev_version;
            public RobotInfoType Robot_info;
            public string Station_name;
            public TestState Test_state;
            public TestMode Test_mode;
            public TestCommand Current_command;
            public List<TestCommand> Test_commands;
            public List<TestTreeType> Test_tree;
            public List<TestDeviceType> Devices;
            public List<Test> Sub_tests;
            public int Start_command;
            public int Start_loop;
            public TimeSpan Test_run_time;
            public int Loop_index;
            public int Cycle_index;
            /// <summary>
            /// Robot_configuration is left null rather than an empty list, so it must be checked
            /// for null before reading; Loop_index is not assigned and keeps 0, and Current_command
            /// is a fresh TestCommand, not an element of Test_commands.
            /// </summary>
            public Test()
            {
                this.Current_command = new TestCommand();
                this.Test_id = 0;
                this.Test_name = string.Empty;
                this.Robot_type = RobotType.None;
                this.Robot_configuration = null;
                this.Robot_info = new RobotInfoType();
                this.Station_name = string.Empty;
                this.Button_text = string.Empty;
                this.Button_image_path = string.Empty;
                this.Show_in_tests = false;
                this.Show_in_calibrations = false;
                this.Show_in_bit_test = false;
                this.Show_in_bit_calibration = false;
                this.Show_on_debug_mode = false;
                this.Show_on_beta_version = false;
                this.Show_on_release_version = false;
                this.Show_on_dev_version = false;
                this.Test_image_path = string.Empty;
                this.Test_message = string.Empty;
                this.Required_loops = 0;
                this.Required_time = new TimeSpan();
                this.Indication_id = 0;
                this.Test_description = string.Empty;
                this.When_to_run = string.Empty;
                this.Test_commands = new List<TestCommand>();
                this.Test_state = TestState.Unknown;
                this.Test_mode = TestMode.Auto;
                this.Test_tree = new List<TestTreeType>();
                this.Devices = new List<TestDeviceType>();
                this.Sub_tests = new List<Test>();
                this.Test_run_time = new TimeSpan();
                this.Cycle_index = 0;
                this.Start_command = 0;
                this.Start_loop = 0;
            }
        }

        public class TestCommand
        {
            public int Test_command_id;
            public int Test_id;
            public int Command_id { get; set; }
            public int Loop_id;
            public CommandFunctions Command_function;
            public string Command_name { get; set; }
            public int Device_id;
            public string Device_name{ get; set; }
            public int Api_message_id;
            public int Api_message_type;
            public byte Sub_api_message_type;
            public bool Wait_for_result;
            public int Internal_test_id;
            public int Internal_command_id;
            public string Parameters;
            public string User_message;
            public string Image_path;
            public int Pass_next_command { get; set; }
            public string Fail_next_command;
            public string Pass_user_message;
            public string Pass_Image_Path;
            public string Fail_user_message;
            public string Fail_Image_Path;
            public DialogsUserButton Ok_button_text;
            public DialogsUserButton Cancel_button_text;
            public int Max_communication_retry;
            public int Delay;
            public bool Is_cancel_button_stop_test;
            public bool Command_enable { get; set; }
            public bool Command_performed;

            public List<BITUserMessage> internal_bit_command;
            public List<TestCommandParam> Test_param_list;

            public TestState Internal_test_result;
            public TestState Command_state;

            public TestCommandParam Current_param { get; set; }

            public TestDeviceType Device_type;

            public TestMode Test_mode;

            public BIT Bit_results;

            /// <summary>
            /// Loop_id and Max_communication_retry start at 1 while most other numbers start at 0;
            /// Command_enable starts true, Bit_results null, and Device_type and Current_param are
            /// new objects that belong to no list.
            /// </summary>
            public TestCommand()
            {
                this.Test_command_id = 0;
                this.Test_id = 0;
                this.Command_id = 0;
                this.Loop_id = 1;
                this.Command_function = CommandFunctions.Sub_test;
                this.Command_name = string.Empty;
                this.Device_id = 0;
                this.Device_name = "";
                this.Api_message_id = 0;
                this.Api_message_type = 0;
                this.Sub_api_message_type = 0;
                this.Wait_for_result = false;
                this.Internal_command_id = 0;
                this.Internal_test_id = 0;
                this.Parameters = string.Empty;
                this.User_message = string.Empty;
                this.Image_path = string.Empty;
                this.Pass_next_command = 0;
                this.Fail_next_command = string.Empty;
                this.Pass_user_message = string.Empty;
                this.Pass_Image_Path = string.Empty;
                this.Fail_user_message = string.Empty;
                this.Fail_Image_Path = string.Empty;
                this.Ok_button_text = DialogsUserButton.None;
                this.Cancel_button_text = DialogsUserButton.None;
                this.Max_communication_retry = 1;
                this.Delay = 0;
                this.Is_cancel_button_stop_test = false;
                this.Command_performed = false;
                this.Command_enable = true;
                this.internal_bit_command = new List<BITUserMessage>();
                this.Test_param_list = new List<TestCommandParam>();
                this.Device_type = new TestDeviceType();
                this.Internal_test_result = TestState.Init;
                this.Command_state = TestState.Init;
                this.Test_mode = TestMode.Auto;
                this.Current_param = new TestCommandParam();
                this.Bit_results = null;
            }
        }

        public class TestCommandParam
        {
            public int TestCommandParamID;
            public int Test_id;
            public int Command_id;
            public string Result_name { get; set; }
            public int Result_index;
            public int Loop_id;
            /// <summary>
            /// The expected bounds are nullable, so an unset bound (null) is distinct from a bound
            /// of 0; the same holds for Sampling_timeout and the two Required_value fields.
            /// </summary>
            public double? Min_expected_value { get; set; }
            public double? Max_expected_value { get; set; }
            public List<int> Expected_values;
            /// <summary>
            /// Result_values is dynamic: member access and conversions on it are bound at run time,
            /// so a wrong member or type fails with RuntimeBinderException when executed rather
            /// than at compile time; it starts null.
            /// </summary>
            public dynamic Result_values { get; set; }
            public ResultAnalizeFunction Analize_function;
            public int Sampling_time;
            public int Sampling_number;
            public int Sampling_delay;
            public int? Sampling_timeout;
            public int? Required_value_min;
            public int? Required_value_max;
            public string Input_mask;
            public int Max_retry;
            public TestState Result_state { get; set; }
            public string Result_string { get; set; }
            public string Response_time { get; set; }
            public TestResultFunctions Result_function;

            public List<int> BIT_output_values;

            /// <summary>
            /// Loop_id starts at 1 as in TestCommand, and Result_function and Analize_function
            /// start at their zero members, Between_Thresholds and Recived_value.
            /// </summary>
            public TestCommandParam()
            {
                this.TestCommandParamID = 0;
                this.Test_id = 0;
                this.Command_id = 0;
                this.Result_name = String.Empty;
                this.Result_index = 0;
                this.Loop_id = 1;
                this.Min_expected_value = null;
                this.Max_expected_value = null;
                this.Expected_values = new List<int>();
                this.Result_values = null;
                this.Analize_function = ResultAnalizeFunction.Recived_value;
                this.Sampling_time = 0;
                this.Sampling_number = 0;
                this.Sampling_delay = 0;
                this.Sampling_timeout = null;
                this.Required_value_min = null;
                this.Required_value_max = null;
                this.Input_mask = string.Empty;
                this.Max_retry = 0;
                this.Result_string = string.Empty;
                this.Result_state = TestState.Init;
                this.Result_function = TestResultFunctions.Between_Thresholds;
                this.Response_time = "";
                this.BIT_output_values = new List<int>();
            }
        }

        public class TestDeviceType
        {
            public int Test_id;
            public int Test_device_id;
            public ConnectionType Connection_type;
            public DeviceType Device_type;
            public RobotType Robot_type;
            public string Device_name;
            public string Default_com;

            /// <summary>
            /// A new device is an unconnected robot of no type: No_connection, DeviceType.Robot,
            /// RobotType.None and empty strings.
            /// </summary>
            public TestDeviceType()
            {
                this.Test_id = 0;
                this.Test_device_id = 0;
                this.Connection_type = ConnectionType.No_connection;
                this.Device_type = DeviceType.Robot;
                this.Robot_type = RobotType.None;
                this.Device_name = string.Empty;
                this.Default_com = string.Empty;
            }
        }

        public class TestTreeType
        {
            public string Test_Name;
            public string Command_Name;
            public string Result_Name;
            public string Result_value;
            public string Result_min_value;
            public string Result_max_value;
            public int Test_id;
            public int Command_id;
            public int Result_index;
            public TestState Result_status;
            public string Response_time;
            /// <summary>
            /// The min and max strings are optional and stay null when omitted; Response_time is
            /// not a parameter and starts empty.
            /// </summary>
            public TestTreeType(
                int test_id,
                int command_id,
                int result_index,
                TestState result_status,
                string test_name,
                string command_name,
                string result_name,
                string result_value,
                string result_min_value = null,
                string result_max_value = null)
            {
                this.Test_id = test_id;
                this.Command_id = command_id;
                this.Result_index = result_index;
                this.Result_status = result_status;
                this.Test_Name = test_name;
                this.Command_Name = command_name;
                this.Result_Name = result_name;
                this.Result_value = result_value;
                this.Result_min_value = result_min_value;
                this.Result_max_value = result_max_value;
                this.Response_time = "";
            }
        }

        /// <summary>
        /// Its constructor assigns nothing, so every string and list starts null and IsBIT starts
        /// false.
        /// </summary>
        public class TestMeasuredResultJSONType
        {
            public string Command_name;
            public string Result_name;
            public string Measured_result;

            public bool IsBIT;
            public List<NameValue> input_params;
            public List<NameValue> Output_params;

            public class BITParam
            {
                public string param_name;
                public int param_value;

                public BITParam(string name, int value)
                {
                    this.param_name = name;
                    this.param_value = value;
                }

            }

            public TestMeasuredResultJSONType()
            {
            }
        }

        public class TestMeasuredResultJSON
        {
            public string Command_name;
            public string Param_name;
            public ResultType Result_type;
            public string Measured_result;

            /// <summary>
            /// Every string starts empty and Result_type starts as Object.
            /// </summary>
            public TestMeasuredResultJSON()
            {
                this.Command_name = string.Empty;
                this.Param_name = string.Empty;
                this.Result_type = ResultType.Object;
                this.Measured_result = string.Empty;
            }
        }

        /// <summary>
        /// Groups seven DataTables, one per TVP parameter name in the Servers part, with a
        /// dictionary of procedure parameters and a list of output parameter names, all created in
        /// the constructor.
        /// </summary>
        public class SQLTestingTableType
        {
            public DataTable TVP_test;
            public DataTable TVP_test_device;
            public DataTable TVP_test_command;
            public DataTable TVP_test_command_params;
            public DataTable TVP_client_test_result;
            public DataTable TVP_client_test_result_details;
            public DataTable TVP_bit_test_result;
            public Dictionary<string, object> Proc_parameters;
            public List<string> Stored_proc_output_param;
            /// <summary>
            /// DataColumnCollection.Add(string) creates a column of type string, so every column
            /// here holds text. When a DataTable is passed as a table-valued parameter, SQL Server
            /// matches its columns to the table type by position, not by name, so the order of the
            /// Add calls below must follow the table type.
            /// </summary>
            public SQLTestingTableType()
            {
                this.Proc_parameters = new Dictionary<string, object>();
                this.Stored_proc_output_param = new List<string>();

                this.TVP_test = new DataTable();
                this.TVP_test_device = new DataTable();
                this.TVP_test_command = new DataTable();
                this.TVP_test_command_params = new DataTable();
                this.TVP_client_test_result = new DataTable();
                this.TVP_client_test_result_details = new DataTable();
                this.TVP_bit_test_result = new DataTable();

                // Seven columns use string literals equal to Servers constants (TestName,
                // RobotType, RobotConfiguration and the four ID columns), so renaming those
                // constants does not rename these columns; the test table has no TestID column.
                this.TVP_test.Columns.Add("TestName");
                this.TVP_test.Columns.Add("RobotType");
                this.TVP_test.Columns.Add("RobotConfiguration");
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_LOOPS);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_TIME);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_TEXT);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_IMAGE_PATH);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_MESSAGE);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_IMAGE_PATH);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_TEST);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_CALIBRATION);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_BIT_TESTS);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_BIT_CALIBRATION);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_INDICATION_ID);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_DESCRIPTION);
                this.TVP_test.Columns.Add(SQL_SERVER_TEST_TYPE_TABLE_COLUMN_WHEN_TO_RUN);
                this.TVP_test.Columns.Add("SoftwareReleaseID");
                this.TVP_test.Columns.Add("SoftwareTestID");
                this.TVP_test.Columns.Add("MainboardID");
                this.TVP_test.Columns.Add("APIVersionID");

                // Six columns, beginning with TestDeviceID, with no TestID column.
                this.TVP_test_device.Columns.Add("TestDeviceID");
                this.TVP_test_device.Columns.Add(SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEVICE_TYPE);
                this.TVP_test_device.Columns.Add("RobotType");
                this.TVP_test_device.Columns.Add(SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEVICE_NAME);
                this.TVP_test_device.Columns.Add(SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEFAULT_COM);
                this.TVP_test_device.Columns.Add(SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_CONNECTION_TYPE_ID);

                // Starts with CommandID, LoopID and TestDeviceID as literals, followed by 23
                // constant-named columns ending in InternalBitCommand.
                this.TVP_test_command.Columns.Add("CommandID");
                this.TVP_test_command.Columns.Add("LoopID");
                this.TVP_test_command.Columns.Add("TestDeviceID");
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_FUNCTION_ID);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_NAME);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_ID);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_TYPE);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_SUB_API_MESSAGE_TYPE);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_WAIT_FOR_RESULT);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PARAMETERS);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_USER_MESSAGE);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_IMAGE_PATH);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_NEXT_COMMAND);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_NEXT_COMMAND);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_USER_MESSAGE);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_USER_MESSAGE);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_IMAGE_PATH);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_IMAGE_PATH);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_OK_BUTTON_TEXT);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_TEXT);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_COMMAND_ID);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_TEST_ID);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_MAX_COMMUNICATION_RETRY);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_DELAY);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_STOP_TEST);
                this.TVP_test_command.Columns.Add(SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_BIT_COMMAND);

                // CommandID and LoopID come first as literals, then 14 parameter columns, of which
                // ParamIndex and ParamName enter through the RESULT_* constants.
                this.TVP_test_command_params.Columns.Add("CommandID");
                this.TVP_test_command_params.Columns.Add("LoopID");
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_RESULT_INDEX);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_RESULT_NAME);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MIN_EXPECTED_VALUE);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MAX_EXPECTED_VALUE);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_ANALIZE_FUNCTION);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_TIME);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_NUMBER);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_DELAY);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_TIMEOUT);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_REQUIRED_VALUE_MIN);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_REQUIRED_VALUE_MAX);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_EXPECTED_VALUES);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_INPUT_MASK);
                this.TVP_test_command_params.Columns.Add(SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MAX_RETRY);

                // 24 columns in the same order as the client test result constants in the Servers
                // part, with ClientID, TestID, ConnectionType, RobotType and RobotConfiguration
                // written as literals.
                this.TVP_client_test_result.Columns.Add("ClientID");
                this.TVP_client_test_result.Columns.Add("TestID");
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_RESULT_DATE);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_RESULT);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_CLIENT_VERSION);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_STATION_NAME);
                this.TVP_client_test_result.Columns.Add("ConnectionType");
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_AMBIENT_TEMPERATURE);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_BATTERY_VOLTAGE);
                this.TVP_client_test_result.Columns.Add("RobotType");
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_MODEL_ID);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_BRAND_ID);
                this.TVP_client_test_result.Columns.Add("RobotConfiguration");
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_SERIAL_NUMBER);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MAINBOARD_SERIAL);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_SOFTWARE_VERSION_RELEASE);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_SOFTWARE_VERSION_TEST);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MONITOR_SOFTWARE_VERSION_RELEASE);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MONITOR_SOFTWARE_VERSION_TEST);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_UI_SOFTWARE_VERSION);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_BLE_SOFTWARE_VERSION);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_LOOP);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_CYCLE);
                this.TVP_client_test_result.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_RUN_TIME);

                // Five columns; the result ID comes from a constant, while TestID, CommandID and
                // TestCommandParamsID are literals.
                this.TVP_client_test_result_details.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_CLIENT_TEST_RESULT_ID);
                this.TVP_client_test_result_details.Columns.Add("TestID");
                this.TVP_client_test_result_details.Columns.Add("CommandID");
                this.TVP_client_test_result_details.Columns.Add("TestCommandParamsID");
                this.TVP_client_test_result_details.Columns.Add(SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_MEASURED_RESULT_JSON);

                // Nine columns, seven of them literals; Pass and ErrorNumber are the only ones
                // taken from constants.
                this.TVP_bit_test_result.Columns.Add("TestID");
                this.TVP_bit_test_result.Columns.Add("CommandID");
                this.TVP_bit_test_result.Columns.Add("RobotType");
                this.TVP_bit_test_result.Columns.Add("BITID");
                this.TVP_bit_test_result.Columns.Add(SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_PASS);
                this.TVP_bit_test_result.Columns.Add(SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_ERROR_NUMBER);
                this.TVP_bit_test_result.Columns.Add("InputParameters");
                this.TVP_bit_test_result.Columns.Add("OutputParameters");
                this.TVP_bit_test_result.Columns.Add("ErrorMessages");
            }
        }

        public class ClientTestType
        {
            public ClientType Client_id;
            public int Project_id;
            public int Test_id;

            public ClientTestType()
            {
            }
        }

        public class SdFileType
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public double Size { get; set; }
            public string Content { get; set; }
            public DateTime Datetime { get; set; }
            public bool Is_read { get; set; }
            public string ColorSet { get; set; }
            /// <summary>
            /// Datetime and ColorSet are not assigned, so they start as DateTime.MinValue and null;
            /// is_read defaults to false.
            /// </summary>
            public SdFileType(bool is_read = false)
            {
                this.Id = 0;
                this.Name = string.Empty;
                this.Size = 0.0;
                this.Content = string.Empty;
                this.Is_read = is_read;
            }
        }

        public class ProductionProcedures
        {
            public ProductionProceduresType Production_procedures_type;
            public string user_message;
            public string result;

            public ProductionProcedures()
            {
                // Starts at ProductionProceduresType.None with empty message and result strings.
                Production_procedures_type = ProductionProceduresType.None;
                user_message = String.Empty;
                result = String.Empty;
            }
        }

        public class DateTimeStringPair
        {
            public DateTime DateTime;
            public string String;

            public DateTimeStringPair(DateTime dateTime, string text)
            {
                DateTime = dateTime;
                String = text;
            }
        }

        public class GraphType
        {
            public string Title;
            public List<string> X_axis_names; //names should be in order of the Graphs paramater.
            public List<Graph> Graphs;

            /// <summary>
            /// The lists are stored as passed, not copied, so later changes to the caller's lists
            /// show here; X_axis_names stays null when omitted.
            /// </summary>
            public GraphType(string title, List<Graph> graphs, List<string> x_axes_name = null)
            {
                this.Title = title;
                this.Graphs = graphs;
                this.X_axis_names = x_axes_name;
            }

            public class Graph
            {
                public List<Parameter> Parameters;

                public Graph(List<Parameter> parameters)
                {
                    this.Parameters = parameters;
                }
            }

            /// <summary>
            /// Each Parameter fills one X field. The DateTime constructor sets X_value_date_time
            /// and leaves X_value_string null; the string constructor does the reverse, leaving the
            /// date at DateTime.MinValue and Date_time_format null. X_axis_type records which,
            /// typeof(DateTime) or typeof(string).
            /// </summary>
            public class Parameter
            {
                public DateTime X_value_date_time;
                public string X_value_string;
                public double Y_value;
                public string Tooltip;
                public Type X_axis_type;
                public string Date_time_format;

                public Parameter(DateTime x_value, double y_value, string date_time_format, string tooltip = "")
                {
                    this.X_axis_type = x_value.GetType();
                    this.X_value_date_time = x_value;
                    this.Y_value = y_value;
                    this.Tooltip = tooltip;
                    this.Date_time_format = date_time_format;
                }
                /// <summary>
                /// GetType is called on x_value, so a null string throws NullReferenceException;
                /// the tooltip here defaults to null, where the DateTime constructor defaults it to
                /// an empty string.
                /// </summary>
                public Parameter(string x_value, double y_value, string tooltip = null)
                {
                    this.X_axis_type = x_value.GetType();
                    this.X_value_string = x_value;
                    this.Y_value = y_value;
                    this.Tooltip = tooltip;
                }

            }
        }

        /// <summary>
        /// The two keys are paired into a Tuple, whose equality compares both items, so Add(1, "a",
        /// v) followed by this[1, "a"] finds v through a new but equal tuple. The Dictionary rules
        /// still apply: adding an existing pair throws ArgumentException and reading a missing pair
        /// throws KeyNotFoundException.
        /// </summary>
        public class TwoKeyDictionary<TKey1, TKey2, TValue> : Dictionary<Tuple<TKey1, TKey2>, TValue>
        {
            public TValue this[TKey1 key1, TKey2 key2]
            {
                get { return base[Tuple.Create(key1, key2)]; }
                set { base[Tuple.Create(key1, key2)] = value; }
            }
            public void Add(TKey1 key1, TKey2 key2, TValue value)
            {
                base.Add(Tuple.Create(key1, key2), value);
            }

            public bool ContainsKey(TKey1 key1, TKey2 key2)
            {
                return base.ContainsKey(Tuple.Create(key1, key2));
            }
        }

        /// <summary>
        /// This class and the four after it have empty constructors, so every field starts at its
        /// type default: RobotType.None, 0 or null.
        /// </summary>
        public class HistoryDataNearWireEndReasonsType
        {
            public RobotType Robot_type;
            public string Description_binary;
            public int End_reason_id;
            public string Description;

            public HistoryDataNearWireEndReasonsType()
            {
            }
        }

        public class HistoryDataDepartureDisableReasonsType
        {
            public RobotType Robot_type;
            public int Disable_reason_id;
            public string Disable_reason_description;
            public string Disable_reason_short_description;

            public HistoryDataDepartureDisableReasonsType()
            {
            }
        }

        public class RobotStopReasonsType
        {
            public RobotType Robot_type;
            public int Stop_reason_id;
            public string Stop_reason_descripition;
            public int Operation_status_id;
            public string User_message;
            public int Stop_alert;

            public RobotStopReasonsType()
            {

            }
        }

        public class ZonesAreaType
        {
            public int Zones_id;
            public string Area_square_meter;
            public string Area_square_feet;
            public int Min_area_square_meter;
            public int Min_area_square_feet;
            public int Max_area_square_meter;
            public int Max_area_square_feet;

            public ZonesAreaType()
            {
            }
        }

        public class ApiMessageCommandType
        {
            public string Name;
            public int Api_message_id;
            public List<string> Result_Values;
            public List<ApiMessageParameterType> Parameters;
            public List<ApiMessageCommandType> Sub_api_command;

            /// <summary>
            /// The lists are stored as passed; Sub_api_command defaults to null and, when set,
            /// nests further commands of the same type.
            /// </summary>
            public ApiMessageCommandType(string name, int api_message_id, List<string> result_Values,
                List<ApiMessageParameterType> parameters, List<ApiMessageCommandType> sub_api_command = null)
            {
                this.Name = name;
                this.Api_message_id = api_message_id;
                this.Parameters = parameters;
                this.Result_Values = result_Values;
                this.Sub_api_command = sub_api_command;
            }
        }

        public class ApiMessageParameterType
        {

            #region Constructors
            public enum ParameterType
            {
                Byte,
                Short,
                Long,
            }

            public enum ParameterOptions
            {
                Value,
                List,
                Bool,
                Bitmap,
                TimeSpan,
                Table,
            }

            public string Name;
            public ParameterType Type;
            public ParameterOptions Parameter_value_type;
            public Dictionary<string, int> Values;
            /// <summary>
            /// Default_value and Min_value are int? while Max_value is long?, so only the upper
            /// bound can go beyond int.MaxValue (2,147,483,647); null in any of them means the
            /// argument was not supplied.
            /// </summary>
            public int? Default_value;
            public int? Min_value;
            public long? Max_value;
            public int Calculated_value;
            public bool Save_only_changes;
            public bool extend_this_values;

            public ApiMessageParameterType(string name,
                                            ParameterType type,
                                            ParameterOptions parameter_value_type = ParameterOptions.Value,
                                            List<string> parameters_name = null,
                                            List<int> parameters_value = null,

                                            int? default_value = default(int?),
                                            int? min_value = default(int?),
                                            long? max_value = default(long?))
            {
                // Calculated_value, Save_only_changes and extend_this_values always start at 0 and
                // false, whatever the arguments.
                this.Name = name;
                this.Type = type;
                this.Parameter_value_type = parameter_value_type;
                // Values is built only when both lists are given, pairing each name with the value
                // at the same position: names ["Off", "On"] with values [0, 1] give {"Off": 0,
                // "On": 1}. A repeated name makes ToDictionary throw ArgumentException, a values
                // list shorter than the names throws ArgumentOutOfRangeException, extra values are
                // ignored, and with either list null Values stays null.
                if (parameters_name != null && parameters_value != null)
                    this.Values = parameters_name.Select((k, i) => new { k, v = parameters_value[i] })
                                          .ToDictionary(x => x.k, x => x.v);
                this.Default_value = default_value;
                this.Min_value = min_value;
                this.Max_value = max_value;
                this.Calculated_value = 0;
                this.Save_only_changes = false;
                this.extend_this_values = false;
            }
            #endregion
        }

        public class RobotUserMessageType
        {
            public RobotType Robot_type;
            public RobotMessageType Message_type;
            public int Message_id;
            public string Message;

            /// <summary>
            /// Starts with RobotType.None, RobotMessageType.User_message, ID 0 and an empty
            /// message.
            /// </summary>
            public RobotUserMessageType()
            {
                this.Robot_type = RobotType.None;
                this.Message_type = RobotMessageType.User_message;
                this.Message_id = 0;
                this.Message = string.Empty;
            }
        }

        public class RobotEdgeEndReasonType
        {
            public int Id;
            public string Edge_end_reason;

            public RobotEdgeEndReasonType()
            {
            }
        }

        public class UserSettingType
        {
            public int Param_index;
            public string Param_name;
            /// <summary>
            /// Param_value is a long, so it holds values beyond the int range that Param_index
            /// uses.
            /// </summary>
            public long Param_value;

            public UserSettingType(int param_index, string param_name, long param_value)
            {
                this.Param_index = param_index;
                this.Param_name = param_name;
                this.Param_value = param_value;
            }
        }

        public class DealerInfoType
        {
            public string Logo_image_path; 
            public string Company_name;
            public string State;
            
            public DealerInfoType()
            {
                this.Logo_image_path = string.Empty;
                this.Company_name = string.Empty;
                this.State = string.Empty;
            }
        }

        /// <summary>
        /// A DebugFileDataType holds DebugFileParamType entries, each holding timestamped
        /// DebugFileParamvaluesType values; every list starts empty, not null.
        /// </summary>
        public class DebugFileDataType
        {
            public string Debug_name;
            public List<DebugFileParamType> Debug_parameters;

            public DebugFileDataType()
            {
                this.Debug_name = string.Empty;
                this.Debug_parameters = new List<DebugFileParamType>();
            }
        }

        public class DebugFileParamType
        {
            public string Name;
            public string Row_id;
            public double Param_id;
            public List<DebugFileParamvaluesType> Values;

            public DebugFileParamType()
            {
                this.Name = string.Empty;
                this.Row_id = string.Empty;
                this.Param_id = 0;
                this.Values = new List<DebugFileParamvaluesType>();
            }

        }

        public class DebugFileParamvaluesType
        {
            public DateTime Timestamp;
            public double Value;
            public string Value_string;

            public DebugFileParamvaluesType()
            {
                // new DateTime() is DateTime.MinValue, so an unset timestamp reads as that value.
                this.Timestamp = new DateTime();
                this.Value = 0;
                this.Value_string = string.Empty;
            }
        }

        public class DebugInfoType
        {
            public RobotType Robot_type;
            public int Debug_id;
            public string Debug_name;
            public List<DebugParametersType> Debug_data;
            public string Row_prefix;
            public int Debug_row_number;
            public int Debug_row_param_count;
            public string Debug_string;
            public string Debug_gruop_name;
            public string Time_stamp;
            public int Debug_row_count;

            /// <summary>
            /// Every string starts empty, every count at 0, Robot_type at None and Debug_data as an
            /// empty list.
            /// </summary>
            public DebugInfoType()
            {
                this.Robot_type = RobotType.None;
                this.Debug_id = 0;
                this.Debug_name = string.Empty;
                this.Debug_data = new List<DebugParametersType>();
                this.Row_prefix = string.Empty;
                this.Debug_row_number = 0;
                this.Debug_row_param_count = 0;
                this.Debug_string = string.Empty;
                this.Debug_gruop_name = string.Empty;
                this.Time_stamp = string.Empty;
                this.Debug_row_count = 0;
            }

            public class DebugParametersType
            {
                public bool Show_param;
                public string Name;
                public string Value;
                public bool Is_duplicated;

                /// <summary>
                /// Both flags start false and both strings empty.
                /// </summary>
                public DebugParametersType()
                {
                    this.Show_param = false;
                    this.Name = string.Empty;
                    this.Value = string.Empty;
                    this.Is_duplicated = false;
                }

            }
        }

        public class DebugGraphParameterType
        {
            public string Parameter_name;
            public GraphValueType Graph_Value;

            public DebugGraphParameterType(string parameter_name, GraphValueType graph_Value)
            {
                this.Parameter_name = parameter_name;
                this.Graph_Value = graph_Value;
            }

            public class GraphValueType
            {
                public DateTime Timestamp { get; set; }
                public double Value { get; set; }

                public GraphValueType(DateTime timestamp, double value)
                {
                    this.Timestamp = timestamp;
                    this.Value = value;
                }
            }
        }

        public class DebugSaveType
        {
            public int Debug_id;
            public string Debug_name;

            //Each debug has multiple rows, and each row has multiple parameters
            public List<RowType> Debug_rows;

            public DebugSaveType(int debug_id, string debug_name, List<RowType> debug_rows)
            {
                Debug_id = debug_id;
                Debug_name = debug_name;
                Debug_rows = debug_rows;
            }

            public class RowType
            {
                public string Row_name;
                public List<Parameter> Parameters;
                public DateTime Time_stamp;

                /// <summary>
                /// The parameter list is stored as passed, not copied.
                /// </summary>
                public RowType(string debug_row_name, List<Parameter> parameters, DateTime timestamp)
                {
                    Row_name = debug_row_name;
                    Parameters = parameters;
                    Time_stamp = timestamp;
                }

                public class Parameter
                {
                    public string Name;
                    public string Value;
                    public bool Is_selected;

                    public Parameter(string name, string value, bool is_selected)
                    {
                        Name = name;
                        Value = value;
                        Is_selected = is_selected;
                    }
                }
            }
        }

        public class LocalDatabaseBackupType
        {
            public string Database_initial_catalog;
            public string Table_name;
            public DataTable Table;
            public DateTime Last_modify;
            public DateTime Last_modify_structure;
            public bool Update;

            /// <summary>
            /// Every field is set here except Last_modify_structure, which starts at
            /// DateTime.MinValue.
            /// </summary>
            public LocalDatabaseBackupType(string database_initial_catalog, string table_name, DataTable table, DateTime last_modify, bool update)
            {
                this.Database_initial_catalog = database_initial_catalog;
                this.Table_name = table_name;
                this.Table = table;
                this.Last_modify = last_modify;
                this.Update = update;
            }
        }

        public class ResponseInfoType
        {
            public int[] packet_id;
            public APIParametersType[] api_parameters;
            public int api_message_id;


            /// <summary>
            /// All 600 slots are filled up front with separate APIParametersType objects, so
            /// indexes 0 to 599 can be written without null checks and index 600 or more throws
            /// IndexOutOfRangeException; packet_id holds two entries, both 0.
            /// </summary>
            public ResponseInfoType()
            {
                this.packet_id = new int[2];
                this.api_message_id = 0;
                this.api_parameters = new APIParametersType[600];
                // For an array, LINQ's Count() returns the same number as Length, here 600.
                for (int i = 0; i < this.api_parameters.Count(); i++)
                {
                    this.api_parameters[i] = new APIParametersType();
                }
            }
        }

        public class APIParametersType
        {
            public long parameter;
            public string parameter_string;

            public APIParametersType()
            {
                this.parameter = 0;
                this.parameter_string = string.Empty;
            }
        }

        public class APIEepromParameterType
        {
            public string Parameter_name;
            public int Parameter_id;
            public long Parameter_value;
            public long Parameter_default_value;

            /// <summary>
            /// Value and default value both start at 0.
            /// </summary>
            public APIEepromParameterType(string name, int id)
            {
                Parameter_name = name;
                Parameter_id = id;
                Parameter_value = 0;
                Parameter_default_value = 0;
            }
        }

        public class DBComplexStringParse
        {
            public List<int> range1;
            public List<int> range2;

            public DBComplexStringParse()
            {
                range1 = new List<int>();
                range2 = new List<int>();
            }
        }

        public class RobotModel
        {
            public int robot_type;
            public int model_id;
            public string model_name;
            public string product_line_name;

            public RobotModel()
            {
                model_name = String.Empty;
                product_line_name = String.Empty;
            }
        }

        public class SoftwareVerions
        {
            public int Robot_type;
            public int Configuration;
            public List<int> Mainboard_versions;
            public string Software_version_path;
            public int software_version_release_id;
            public int software_version_test_id;
            public List<string> esb;
            public string comments;
            public int? Rom_crc;
            public RobotCpuMemorySize cpu_memory_size;
            public int monitor_version;
            public int ui_version;

            /// <summary>
            /// Rom_crc starts null, which keeps "no CRC" apart from a CRC of 0; cpu_memory_size
            /// starts at M512KB and the lists start empty.
            /// </summary>
            public SoftwareVerions()
            {
                Robot_type = 0;
                Configuration = 0;
                Mainboard_versions = new List<int>();
                Software_version_path = String.Empty;
                software_version_release_id = 0;
                software_version_test_id = 0;
                esb = new List<string>();
                comments = String.Empty;
                Rom_crc = null;
                cpu_memory_size = RobotCpuMemorySize.M512KB;
                monitor_version = 0;
                ui_version = 0;
            }
        }

        public class RobotInfoType
        {
            public RobotType Robot_type;
            public bool Is_connected;
            public string Software_update_version_path;
            public bool Robot_configuration_recived;
            public int? Rom_crc; //old robot type int?
            public RobotCpuMemorySize Cpu_memory_size;
            public int Ambient_temperature;
            public int Battery_voltage;
            public int Model_id;
            public int Brand_id;
            public int Wire_signal_type;//A = 0, B = 1, C = 2
            public int Software_configuration_id;
            public int Robot_configuration;
            public int Software_release_id;
            public int Software_test_id;
            public int Monitor_release_id;
            public int Monitor_test_id;
            public int BLE_software_id;
            public int UI_software_id;
            public int Mainboard_version;
            public int? Api_version;
            public string Robot_serial_number;
            public string Mainboard_serial_number;
            public string Mainboard_version_name;


            /// <summary>
            /// Most numbers start at 0 and strings empty, while Rom_crc and Api_version start null
            /// and Cpu_memory_size starts at M512KB.
            /// </summary>
            public RobotInfoType()
            {
                this.Robot_type = RobotType.None;
                this.Software_configuration_id = 0;
                this.Robot_configuration = 0; 
                this.Software_release_id = 0;
                this.Software_test_id = 0;
                this.Monitor_release_id = 0;
                this.Monitor_test_id = 0;
                this.BLE_software_id = 0;
                this.UI_software_id = 0;
                this.Mainboard_version = 0;
                this.Wire_signal_type = 0;
                this.Robot_serial_number = string.Empty;
                this.Mainboard_serial_number = string.Empty;
                this.Mainboard_version_name = string.Empty;
                this.Is_connected = false;
                this.Software_update_version_path = string.Empty;
                this.Api_version = null;
                this.Model_id = 0;
                this.Brand_id = 0;
                this.Rom_crc = null;
                this.Robot_configuration_recived = false;
                this.Cpu_memory_size = RobotCpuMemorySize.M512KB;
                this.Ambient_temperature = 0;
                this.Battery_voltage = 0;
            }
        }

        public class LawnOptionsInfo
        {
            public bool program_enable;
            /// <summary>
            /// The arrays are created by field initializers, so each new object has seven day
            /// entries and eight zone entries, all false; the TimeSpan fields start at zero.
            /// </summary>
            public bool[] inactive_days = new bool[7];
            public bool show_program_enable;
            public bool incative_time1_enable;
            public bool incative_time2_enable;
            public bool[] program_zones_enabled = new bool[8];
            public TimeSpan inactive_hour_from_1;
            public TimeSpan inactive_hour_to_1;
            public TimeSpan inactive_hour_from_2;
            public TimeSpan inactive_hour_to_2;
        }

        public class LawnOptionsAlternativeInfo
        {
            public bool program_schedule_on_off;
            /// <summary>
            /// Each array has seven entries; departure times start at zero and mow_time_required
            /// entries start null.
            /// </summary>
            public bool[] active_days = new bool[7];
            public TimeSpan[] departure_time = new TimeSpan[7];
            public string[] mow_time_required = new string[7];
            public int[] active_zones = new int[7];
        }

        public class ServerSettingsInfo
        {
            /// <summary>
            /// With no constructor, the strings and Last_used_com_ports start null and both flags
            /// false.
            /// </summary>
            public string update_version_baud_rate;
            public List<string> Last_used_com_ports;
            public bool distance_format_feet;
            public bool time_format_twelve_hours;
            public string Dealer_logo_image_path;
        }

        /**
         *  class for the main queue of outgoing packets, include mutex 
         *  @param Count return queue Count 
         *  @param Enqueue clear the old packet if need and add new packet with relevant prioriry to new place in queue , set auto reset to thread outgoing_communication_main can work with the new packet. 
         */
        public class OutgoingPacketsQueue
        {
            /**
             * Represent outgoing packet 
             */
            public class OutgoingPacketsQueueItem
            {
                /// <summary>
                /// Priority is clamped into 0..10 in the constructor: a request of 15 is stored as
                /// 10 and one of -3 as 0.
                /// </summary>
                private const int PRIORITY_VALUE_MAX = 10;
                private const int PRIORITY_VALUE_MIN = 0;

                public byte[] Values;
                public int Priority;
                public Object Communication;
                /// <summary>
                /// When Enqueue receives no positive timeout it passes new DateTime(), so End_time
                /// holds DateTime.MinValue.
                /// </summary>
                public DateTime End_time = new DateTime();

                /// <summary>
                /// ref lets the caller pass its variable by reference, but the constructor only
                /// reads it and stores the object it points to.
                /// </summary>
                public OutgoingPacketsQueueItem(byte[] new_value, ref Object new_communication, int new_priority, DateTime new_end_time)
                {
                    Values = new_value;
                    Priority = new_priority;
                    Communication = new_communication;
                    End_time = new_end_time;

                    if (Priority > PRIORITY_VALUE_MAX)
                        Priority = PRIORITY_VALUE_MAX;

                    if (Priority < PRIORITY_VALUE_MIN)
                        Priority = PRIORITY_VALUE_MIN;
                }
            }

            #region variables definition

            public List<OutgoingPacketsQueueItem> m_items = new List<OutgoingPacketsQueueItem>();
            /// <summary>
            /// Created unsignaled; Set releases a single waiting thread and then resets, and
            /// several Set calls before anyone waits collapse into one signal, so a waiter woken
            /// once may find several items queued.
            /// </summary>
            public AutoResetEvent m_outgoing_communication_auto_reset_event = new AutoResetEvent(false);
            /// <summary>
            /// A Mutex is owned by the thread that acquired it, can be acquired again by that
            /// thread, and must be released by it the same number of times; ReleaseMutex from
            /// another thread throws ApplicationException.
            /// </summary>
            private Mutex mutex = new Mutex();

            #endregion variables definition

            #region Functions and Procedure

            /**
             * @brief return size of queue
             */
            public int Count
            {
                // A null list counts as empty.
                get { return (m_items == null) ? 0 : m_items.Count; }
            }

            /**
             * @brief Add packet to queue
             * @param new_value packet
             * @param new_communication communicaation object
             * @param new_priority new_priority of packct
             * @param new_timeout  timeout of packet default is not set
             */
            public void Enqueue(byte[] new_value, ref Object communication, int new_priority, int new_timeout = -1)
            {
                // new_timeout is in seconds from local time: 5 gives now plus five seconds, and 0
                // or less leaves end_time at its default.
                DateTime end_time = new DateTime();
                if (new_timeout > 0)
                {
                    end_time = DateTime.Now.AddSeconds(new_timeout);
                }
                // Duplicate check compares the whole byte array, so two packets differing only in
                // priority, communication object or timeout count as the same and the later one is
                // dropped without notice, keeping the first item's priority. The check and the add
                // below run under one hold of the (re-entrant) mutex, so of two threads enqueuing
                // equal packets at once only one adds it.
                mutex.WaitOne();
                if (Packet_exist(new_value))
                {
                    mutex.ReleaseMutex();
                    return; // dont insert the same packet
                }
                OutgoingPacketsQueueItem item = new OutgoingPacketsQueueItem(new_value, ref communication, new_priority, end_time);
                m_items.Add(item);
                m_outgoing_communication_auto_reset_event.Set();
                mutex.ReleaseMutex();
            }

            /**
             * @brief find the packet with the highest priority in queue 
             */
            public int Index_get_by_priority()
            {
                // The scan keeps the highest priority with a strict comparison, so ties go to the
                // earliest item: priorities [3, 7, 7, 2] give index 1. An empty queue returns -1.
                int index = -1;
                int priority = 0;

                mutex.WaitOne();

                try
                {
                    if (m_items != null && this.Count > 0)
                    {
                        priority = m_items[0].Priority;
                        index = 0;
                    }

                    for (int i = 1; i < this.Count; i++)
                    {
                        int item_priority = m_items[i].Priority;

                        if (priority < item_priority)
                        {
                            priority = item_priority;
                            index = i;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Manager.Catch_exception(ex,
                        System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
                mutex.ReleaseMutex();

                return index;
            }

            /**
             * @brief Remove item and return item in index, if index invalid will erturn null
             */
            public OutgoingPacketsQueueItem Dequeue(int index)
            {
                // An index outside 0 to Count - 1, including the -1 an empty queue yields from
                // Index_get_by_priority, returns null and leaves the queue unchanged.
                OutgoingPacketsQueueItem item = null;

                mutex.WaitOne();

                try
                {
                    if (this.Count > index && index >= 0)
                    {
                        item = m_items[index];
                        m_items.RemoveAt(index);
                    }
                }
                catch(Exception ex)
                {
                    Manager.Catch_exception(ex,
                        System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
                mutex.ReleaseMutex();

                return item;
            }

            /**
             * @brief Check if the packet is in queue
             */
            private bool Packet_exist(byte[] new_value)
            {
                // When called from Enqueue this thread already holds the mutex; acquiring again
                // only raises the hold count, and each path below releases once to match.
                mutex.WaitOne();
                try
                {
                    for (int i = 0; i < this.Count; i++)
                    {

                        byte[] values = m_items[i].Values;

                        // SequenceEqual compares length and every byte, so [1, 2, 3] matches only
                        // another [1, 2, 3]; an exception while comparing goes to
                        // Manager.Catch_exception and the method returns false.
                        if (values.SequenceEqual(new_value))
                        {
                            mutex.ReleaseMutex();
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Manager.Catch_exception(ex,
                        System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
                mutex.ReleaseMutex();

                return false;
            }

            /**
             * @brief check by index if the packt is timeouted

             */
            public bool Item_is_timeout(int index)
            {
                bool timeout = false;

                // An index outside the queue gives false.
                if (this.Count > index && index >= 0)
                {
                    OutgoingPacketsQueueItem item = m_items[index];
                    if (item.End_time < DateTime.Now)
                    {
                        timeout = true;
                    }
                }

                return timeout;
            }
            #endregion Functions and Procedure
        }

        public class PackerFile
        {
            public enum PackerTargetType
            {
                Controller = 0,
                Monitor,
                UI_loader,
                UI_app
            }

            public PackerTargetType Target;
            public string Mcu;
            public string Bin_file;
            public int Fbuff_offset;
            public int Target_offset;
            public int Version_major;
            public int Version_minor;
            public int Version_patch;

            /// <summary>
            /// Target counts Controller 0 to UI_app 3; the constructor stores every argument as
            /// given.
            /// </summary>
            public PackerFile(
                PackerTargetType target,
                string mcu,
                string bin_file,
                int fbuff_offset,
                int target_offset,
                int version_major,
                int version_minor,
                int version_patch)
            {
                this.Target = target;
                this.Mcu = mcu;
                this.Bin_file = bin_file;
                this.Fbuff_offset = fbuff_offset;
                this.Target_offset = target_offset;
                this.Version_major = version_major;
                this.Version_minor = version_minor;
                this.Version_patch = version_patch;
            }
        }

        /// <summary>
        /// The names mix capitalised and lowercase forms, and an ordinal string comparison treats
        /// "Bit" and "bit" as different, so a lookup must use the exact case written here.
        /// </summary>
        public static class ApiMessageIdNames
        {
            public const string A2D                             = "A2d";
            public const string TELEMETRY                       = "Telemetry";
            public const string BIT                             = "Bit";
            public const string ACKNOWLEDGE                     = "Acknowledge";
            public const string DUMMY                           = "Dummy";
            public const string EEPROM_PARAM_GET                = "Eeprom_param_get";
            public const string EEPROM_PARAM_SET                = "Eeprom_param_set";
            public const string FACTORY_DEFAULT                 = "Factory_default";
            public const string EEPROM_STRING_GET               = "Eeprom_string_get";
            public const string MENU_PLACE_SET                  = "Menu_place_set";
            public const string FAKE_BUTTON_PRESS               = "Fake_button_press";
            public const string EEPROM_PARAM_GET_DEFAULT        = "Eeprom_param_get_default";
            public const string FINAL_TEST_ENABLE               = "Final_test_enable";
            public const string RESET                           = "Reset";
            public const string ROBOT_CONFIGURATION             = "Robot_configuration";
            public const string SLEEP                           = "Sleep";
            public const string CHARGE_PREPARE                  = "Charge_prepare";
            public const string CHARGE_EXIT                     = "Charge_exit";
            public const string MOW_MOTOR                       = "Mow_motor";
            public const string DRIVE_NAVIGATION                = "Drive_navigation";
            public const string AUTOMATIC_OPERATION             = "Automatic_operation";
            public const string MISCELLANEOUS                   = "Miscellaneous";
            public const string EEPROM_STRING_SET               = "eeprom_string_set"; //special_name
            public const string DRIVE_MOTOR                     = "drive_motor";//special_name
            public const string EEPROM_PARAMS_GET               = "eeprom_params_get"; //special_name
            public const string REMOTE_CONTROL                  = "remote_control";//special_name
            public const string USER_MESSAGE                    = "user_message";//special_name
            public const string SPECIAL_INFORMATION             = "special_information";//special_name
            public const string EXTERNAL_DATA                   = "external_data";//special_name
            public const string EEPROM_DEFAULT_PARAMS_GET       = "eeprom_default_params_get";//special_name
            public const string EEPROM_PARAMS_SET               = "eeprom_params_set";//special_name
            public const string EEPROM_PARAMS_GET_1             = "eeprom_params_get_1";//special_name
            public const string ROBOT_OPERATION_INFORMATION_GET = "robot_operation_information_get";//special_name
            public const string ROM_MEMORY_TEST                 = "rom_memory_test";//special_name

        }

        #endregion Classes
    }
}
