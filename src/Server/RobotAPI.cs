using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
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
        /// ApiMessageId value to name, of the concrete class.
        /// </summary>
        protected readonly Dictionary<int, string> Api_message_names;

        /// <summary>
        /// How long the receive loop sleeps at most between looks at the link's buffer.
        /// </summary>
        private const int RECEIVE_POLL_TIME = 50;

        /// <summary>
        /// Number of answers stored per API message id; guarded by answer_lock, which is pulsed
        /// on every answer.
        /// </summary>
        private readonly int[] answers_received;
        /// <summary>
        /// Per handle (0: Api_params_returned, 1: Eeprom_params_received), the id and sequence
        /// number (id * 256 + sequence) of the last request sent that the Manager waits for through
        /// that handle, until its answer comes; -1 for none. The robot answers in order, so when
        /// that answer comes every earlier request's answer is in.
        /// </summary>
        private readonly int[] answers_awaited = { -1, -1 };
        /// <summary>
        /// Last answer frame per API message id, as received; guarded by answer_lock.
        /// </summary>
        private readonly byte[][] answer_frames;
        private readonly object answer_lock = new object();

        private readonly object receive_lock = new object();
        private Thread receive_thread;

        /// <summary>
        /// Keeps the bytes of one packet together when several threads send.
        /// </summary>
        private readonly object write_lock = new object();

        /// <summary>
        /// Last sequence number sent (indication 1); the next message takes the following one.
        /// </summary>
        private int sequence_number = -1;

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

            Api_message_names = Get_enum_names("ApiMessageId");
            Response_info = new ResponseInfoType[Api_message_names.Keys.DefaultIfEmpty(0).Max() + 1];
            for (int i = 0; i < Response_info.Length; i++)
            {
                Response_info[i] = new ResponseInfoType();
            }
            answers_received = new int[Response_info.Length];
            answer_frames = new byte[Response_info.Length][];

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
            Start_receive();
        }

        /// <summary>
        /// Moves the link of the robot API used before to this one, so that a robot found through
        /// another robot class keeps its open port; the previous API is left without a link.
        /// </summary>
        protected void Take_link_of(RobotAPI previous)
        {
            if (previous == null || previous == this || previous.Communication_device == null)
                return;

            Communication_device = previous.Communication_device;
            Connection_type = previous.Connection_type;
            previous.Communication_device = null;
            Start_receive();
        }

        /// <summary>
        /// The robot classes' Instance: Manager.Robot_api when it is a T, else a new T taking over its link.
        /// </summary>
        protected static T Instance<T>(ConnectionType connection_type, string port, Func<T> create) where T : RobotAPI
        {
            T api = Manager.Robot_api as T;
            if (api == null)
            {
                api = create();
                api.Take_link_of(Manager.Robot_api);
            }
            api.Use_connection(connection_type, port);
            api.Set_robot_dictionaries();
            return api;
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

            // The parameter list (and the values received into it) is kept while it has this
            // robot's parameters; the user settings are all the named parameters.
            Dictionary<int, string> param_names = Get_eeprom_param_names();
            if (Eeprom_param_values == null || !Eeprom_param_values.Select(x => x.Parameter_id).SequenceEqual(param_names.Keys)
                || !Eeprom_param_values.Select(x => x.Parameter_name).SequenceEqual(param_names.Values))
            {
                Eeprom_param_values = param_names.Select(x => new APIEepromParameterType(x.Value, x.Key)).ToList();
                User_settings_dictionary = param_names.Select(x => new UserSettingType(x.Key, x.Value, 0)).ToList();
            }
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
        /// Looks for the robot on the port (a serial link is pointed at it; BLE and HTTP links
        /// use their current device) and returns the type it answers; None when no robot
        /// answers or the port does not open. A port opened here, or any serial port, is closed
        /// again when no robot answers: a serial port left open on a device that went away would
        /// never be opened afresh when the device comes back.
        /// </summary>
        public virtual RobotType Find_robot(string port)
        {
            CommunicationType link = Communication_device;
            if (link == null)
                return RobotType.None;

            bool opened_here = false;
            try
            {
                if (link is ComPort && !string.IsNullOrEmpty(port) && link.Get_port_name() != port)
                {
                    link.Close("Find_robot");
                    link.Update_port_name(port);
                }
                if (!link.Is_open())
                {
                    if (!link.Open())
                        return RobotType.None;
                    opened_here = true;
                }

                RobotType robot_type = Robot_get_type(true, Math.Max(Manager.SHORT_TIME_FOR_ROBOT_RESPONSE, link.Robot_get_configuration_wait_time));
                if (robot_type == RobotType.None && (opened_here || link is ComPort))
                    link.Close("Find_robot");
                return robot_type;
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, "Find_robot");
                if (opened_here || link is ComPort)
                    link.Close("Find_robot");
                return RobotType.None;
            }
        }

        /// <summary>
        /// Asks the robot for its configuration. With wait_for_ack the type it answers within
        /// max_waiting_time (None when it does not answer); without, the type of the last answer.
        /// </summary>
        public virtual RobotType Robot_get_type(bool wait_for_ack, int max_waiting_time)
        {
            if (Send_api_message("Robot_configuration", null, wait_for_ack, max_waiting_time) != 0)
                return RobotType.None;
            return (RobotType)Response_info[Api_message_id("Robot_configuration")].api_parameters[0].parameter;
        }

        /// <summary>
        /// Writes a whole packet, as built by the caller, to the link.
        /// </summary>
        public virtual void Robot_packet_send(byte[] packet)
        {
            CommunicationType link = Communication_device;
            if (link == null)
                return;
            Start_receive();
            lock (write_lock)
            {
                // Only a request (a short frame of type UART) gets an answer to wait for.
                if (packet.Length > COM_PACKET_INDEX_MESSAGE_ID && packet[COM_PACKET_INDEX_MESSAGE_SIZE] != 0 && packet[COM_PACKET_INDEX_MESSAGE_TYPE] == API_MSG_TYPE_UART)
                    Await_answer(packet[COM_PACKET_INDEX_MESSAGE_ID], packet[COM_PACKET_INDEX_INDICATION_1]);
                link.Write(packet, 0, packet.Length);
            }
        }

        /// <summary>
        /// Sends any API message: the EEPROM parameter messages take parameter_id as their first
        /// two bytes, a bitmap other than 0 follows as one byte, then the parameters (null for
        /// none). With wait_for_ack the whole answer frame (its status at indication 2), null when
        /// none came within max_waiting_time; without, the frame sent, null when not sent.
        /// </summary>
        public virtual byte[] Robot_send_api_message(int api_message_id, List<byte> parameters, int parameter_id, byte bitmap, bool wait_for_ack, int max_waiting_time)
        {
            List<byte> payload = new List<byte>();
            string api_message_name;
            Api_message_names.TryGetValue(api_message_id, out api_message_name);
            if (api_message_name == "Eeprom_param_get" || api_message_name == "Eeprom_param_get_default" || api_message_name == "Eeprom_param_set")
                payload.AddRange(GlobalFunctions.Convert_short_value_to_byte_array((short)parameter_id));
            if (bitmap != 0)
                payload.Add(bitmap);
            if (parameters != null)
                payload.AddRange(parameters);

            byte[] sent;
            int status = Send_api_message(api_message_id, payload, wait_for_ack, max_waiting_time, out sent);
            if (!wait_for_ack)
                return status == 0 ? sent : null;
            if (status < 0)
                return null;
            lock (answer_lock)
            {
                return answer_frames[api_message_id];
            }
        }

        /// <summary>
        /// True when the robot answers over a BLE link within max_waiting_time; false at once on
        /// another link.
        /// </summary>
        public virtual bool Wait_for_ble_connection(int max_waiting_time)
        {
            return Communication_device is BLE && Dummy(max_waiting_time);
        }

        /// <summary>
        /// True when the robot answers over a serial (UART or USB) link within max_waiting_time;
        /// false at once on another link.
        /// </summary>
        public virtual bool Wait_for_uart_connection(int max_waiting_time)
        {
            return Communication_device is ComPort && Dummy(max_waiting_time);
        }

        #endregion

        #region Periodic requests

        /// <summary>
        /// Keeps the robot's connector awake for COMMUNICATION_CONNECTOR_KEEP_ALIVE_TIME seconds;
        /// waits for the robot's ack when max_waiting_time is above 0.
        /// </summary>
        public virtual void Robot_connector_keep_alive(int max_waiting_time = 0)
        {
            Send_api_message("Acknowledge", new List<byte> { COMMUNICATION_CONNECTOR_KEEP_ALIVE_TIME }, max_waiting_time > 0, max_waiting_time);
        }

        /// <summary>
        /// Restarts the robot's sleep counter; waits for the robot's ack when max_waiting_time is
        /// above 0.
        /// </summary>
        public virtual void Robot_reset_sleep_counter(int max_waiting_time = 0)
        {
            Send_api_message("Sleep", new List<byte> { 0 }, max_waiting_time > 0, max_waiting_time);
        }

        public virtual void Robot_get_telemetry()
        {
            Send_api_message("Telemetry", null, false, 0);
        }

        public virtual void Robot_get_user_messages()
        {
            Send_api_message("user_message", null, false, 0);
        }

        public virtual void Robot_get_analog_data()
        {
            Send_api_message("A2d", null, false, 0);
        }

        #endregion

        #region EEPROM

        /// <summary>
        /// The answer goes to Requested_eeprom_param_value and Eeprom_param_values and sets
        /// Eeprom_params_received.
        /// </summary>
        public virtual void Robot_get_eeprom_param(int param_id)
        {
            Send_api_message("Eeprom_param_get", GlobalFunctions.Convert_short_value_to_byte_array((short)param_id), false, 0);
        }

        public virtual void Robot_get_eeprom_default_param(int param_id)
        {
            Send_api_message("Eeprom_param_get_default", GlobalFunctions.Convert_short_value_to_byte_array((short)param_id), false, 0);
        }

        /// <summary>
        /// Asks for the parameters from first_param_id up to params_upper_bound (exclusive) with
        /// the given API message (eeprom_params_get or eeprom_default_params_get, so get_default
        /// adds nothing). The answer holds the count in api_parameters[0] and the values from 1,
        /// and sets Eeprom_params_received.
        /// </summary>
        public virtual void Robot_get_eeprom_params(int api_message_id, short first_param_id, short params_upper_bound, bool get_default, bool wait_for_ack, int max_waiting_time)
        {
            List<byte> payload = new List<byte>(GlobalFunctions.Convert_short_value_to_byte_array(first_param_id));
            payload.AddRange(GlobalFunctions.Convert_short_value_to_byte_array(params_upper_bound));
            Send_api_message(api_message_id, payload, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// The answer goes to Response_info[Eeprom_string_get].api_parameters[string_id]
        /// .parameter_string and Received_string_id.
        /// </summary>
        public virtual void Robot_get_eeprom_string(int string_id, bool wait_for_ack, int max_waiting_time)
        {
            Send_api_message("Eeprom_string_get", new List<byte> { (byte)string_id }, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// With wait_for_ack, true only when the robot acks within max_waiting_time; without,
        /// true once the message is sent.
        /// </summary>
        public virtual bool Robot_set_eeprom_param(int param_id, uint param_value, bool wait_for_ack, int max_waiting_time)
        {
            List<byte> payload = new List<byte>(GlobalFunctions.Convert_short_value_to_byte_array((short)param_id));
            payload.AddRange(GlobalFunctions.Convert_long_value_to_byte_array(param_value));
            return Send_api_message("Eeprom_param_set", payload, wait_for_ack, max_waiting_time) == 0;
        }

        /// <summary>
        /// True when the robot acks within LONG_TIME_FOR_ROBOT_RESPONSE.
        /// </summary>
        public virtual bool Robot_set_eeprom_string(int string_id, string value)
        {
            List<byte> payload = new List<byte> { (byte)string_id };
            payload.AddRange(Encoding.ASCII.GetBytes(value ?? string.Empty));
            return Send_api_message("eeprom_string_set", payload, true, Manager.LONG_TIME_FOR_ROBOT_RESPONSE) == 0;
        }

        /// <summary>
        /// Sets the robot's clock (null sets it to now).
        /// </summary>
        public virtual void Set_robot_date_time(DateTime? date_time)
        {
            DateTime time = date_time ?? DateTime.Now;
            List<byte> parameters = new List<byte>
            {
                (byte)time.Second, (byte)time.Minute, (byte)time.Hour, (byte)time.Day, (byte)time.Month, (byte)(time.Year - 2000),
            };
            int set_date_time = Get_enum_names("MiscellaneousType").FirstOrDefault(x => x.Value == "set_date_time").Key;
            Robot_send_miscellaneous(set_date_time, parameters, false, 0);
        }

        #endregion

        #region Debug

        /// <summary>
        /// Turns the robot's debug stream on or off: a short frame of packet type
        /// API_MSG_TYPE_DEBUG_STR with payload byte 1 (on) or 0 (off); the robot does not answer.
        /// </summary>
        public virtual void debug_enable_disable(bool enable)
        {
            byte[] packet = Build_packet(0, 0, new byte[] { Convert.ToByte(enable) });
            packet[COM_PACKET_INDEX_MESSAGE_TYPE] = API_MSG_TYPE_DEBUG_STR;
            packet[packet.Length - 1] = GlobalFunctions.Check_sum(packet, (byte)packet.Length);
            Robot_packet_send(packet);
        }

        /// <summary>
        /// Reads EEPROM parameter API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP (answer as
        /// Robot_get_eeprom_param).
        /// </summary>
        public virtual void Robot_get_debug_misc_bitmap()
        {
            Robot_get_eeprom_param(Get_eeprom_param_names().FirstOrDefault(x => x.Value == "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP").Key);
        }

        /// <summary>
        /// Writes EEPROM parameter API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP; waits for the ack only
        /// when max_waiting_time > 0.
        /// </summary>
        public virtual void Robot_set_debug_misc_bitmap(uint bitmap, int max_waiting_time)
        {
            Robot_set_eeprom_param(Get_eeprom_param_names().FirstOrDefault(x => x.Value == "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP").Key, bitmap, max_waiting_time > 0, max_waiting_time);
        }

        /// <summary>
        /// A debug packet from the robot (short frame of type API_MSG_TYPE_DEBUG_STR,
        /// API_MSG_TYPE_DEBUG_DATA or API_MSG_TYPE_REAL_TIME_GRAPH) becomes a text row for the
        /// Manager's debug text files and, for data rows, a DebugInfoType row for the workbook.
        /// </summary>
        void Debug_packet_received(byte[] frame)
        {
            int type = frame[COM_PACKET_INDEX_MESSAGE_TYPE];
            byte[] payload = frame.Skip(COM_PACKET_INDEX_START_DATA).Take(frame.Length - COM_PACKET_INDEX_START_DATA - 1).ToArray();
            string time_stamp = DateTime.Now.ToString("HH:mm:ss:ff");
            DebugInfoType row = null;
            string text;
            if (type == API_MSG_TYPE_DEBUG_STR)
            {
                text = Encoding.ASCII.GetString(payload).TrimEnd('\0', '\r', '\n');
            }
            else if (type == API_MSG_TYPE_DEBUG_DATA || (type == API_MSG_TYPE_REAL_TIME_GRAPH && Debug_graph_enable))
            {
                row = Debug_row(frame[COM_PACKET_INDEX_MESSAGE_ID], frame[COM_PACKET_INDEX_INDICATION_1], payload, time_stamp);
                text = "100 " + row.Debug_id + " " + row.Debug_row_number + " " + string.Join(" ", row.Debug_data.Select(x => x.Value));
            }
            else
                return;

            if (Add_timestamp)
                text += " T*" + time_stamp;
            text += Environment.NewLine;
            Manager.Add_debug_row_to_text_file(Debug_row_is_shown(text, row) ? text : string.Empty, text);
            if (row != null)
                Manager.Add_new_debug_line_to_excel_file(row);
        }

        /// <summary>
        /// A data row is i32 values of the row Debug_info_Table holds for this robot type, debug
        /// id and row number (its parameter names and Show_param); unknown rows name their values
        /// "Param 1", "Param 2" ...
        /// </summary>
        DebugInfoType Debug_row(int debug_id, int row_number, byte[] payload, string time_stamp)
        {
            DebugInfoType definition = Debug_info_Table == null ? null : Debug_info_Table.Find(x => x.Robot_type == Manager.Robot_info.Robot_type && x.Debug_id == debug_id && x.Debug_row_number == row_number);
            DebugInfoType row = new DebugInfoType
            {
                Robot_type = Manager.Robot_info.Robot_type,
                Debug_id = debug_id,
                Debug_row_number = row_number,
                Debug_name = definition != null ? definition.Debug_name : "Debug " + debug_id,
                Time_stamp = time_stamp,
            };
            for (int i = 0; i + 4 <= payload.Length; i += 4)
            {
                int index = i / 4;
                DebugInfoType.DebugParametersType definition_param = definition != null && index < definition.Debug_data.Count ? definition.Debug_data[index] : null;
                row.Debug_data.Add(new DebugInfoType.DebugParametersType
                {
                    Name = definition_param != null ? definition_param.Name : "Param " + (index + 1),
                    Show_param = definition_param != null && definition_param.Show_param,
                    Value = BitConverter.ToInt32(payload, i).ToString(),
                });
            }
            return row;
        }

        /// <summary>
        /// A row reaches the filtered text file when it starts with Debug_Raw_data_filter (empty
        /// keeps all) and, for a data row, Debug_Raw_data_index_filter does not turn its debug id
        /// off.
        /// </summary>
        bool Debug_row_is_shown(string text, DebugInfoType row)
        {
            if (!string.IsNullOrEmpty(Debug_Raw_data_filter) && !text.StartsWith(Debug_Raw_data_filter))
                return false;
            return row == null || Debug_Raw_data_index_filter == null || row.Debug_id >= Debug_Raw_data_index_filter.Count || Debug_Raw_data_index_filter[row.Debug_id];
        }

        #endregion

        #region Commands

        /// <summary>
        /// Sends a Miscellaneous sub-command with its parameters (null for none). With
        /// wait_for_ack, true only when the robot acks within max_waiting_time; without, true once
        /// the message is sent. The answer stays in Response_info[Miscellaneous].
        /// </summary>
        public virtual bool Robot_send_miscellaneous(int miscellaneous_type, List<byte> parameters, bool wait_for_ack, int max_waiting_time)
        {
            List<byte> payload = new List<byte> { (byte)miscellaneous_type };
            if (parameters != null)
                payload.AddRange(parameters);
            return Send_api_message("Miscellaneous", payload, wait_for_ack, max_waiting_time) == 0;
        }

        /// <summary>
        /// With wait_for_ack, true only when the robot acks within max_waiting_time; without, true
        /// once the message is sent.
        /// </summary>
        public virtual bool Factory_default_performe(FactoryDefaultType factory_default_type, bool wait_for_ack, int max_waiting_time)
        {
            return Send_api_message("Factory_default", new List<byte> { (byte)factory_default_type }, wait_for_ack, max_waiting_time) == 0;
        }

        /// <summary>
        /// Restarts the robot; the result as Factory_default_performe.
        /// </summary>
        public virtual bool Reset(bool wait_for_ack, int max_waiting_time)
        {
            return Send_api_message("Reset", null, wait_for_ack, max_waiting_time) == 0;
        }

        /// <summary>
        /// True when the robot acks an empty message within max_waiting_time.
        /// </summary>
        public virtual bool Dummy(int max_waiting_time)
        {
            return Send_api_message("Dummy", null, true, max_waiting_time) == 0;
        }

        public virtual void Final_test_enable()
        {
            Send_api_message("Final_test_enable", null, false, 0);
        }

        /// <summary>
        /// True when the robot acks the button within max_waiting_time.
        /// </summary>
        public virtual bool Robot_fake_button_press(byte button, int max_waiting_time)
        {
            return Send_api_message("Fake_button_press", new List<byte> { button }, true, max_waiting_time) == 0;
        }

        /// <summary>
        /// Runs the mow motors for time seconds (0: until the next command).
        /// </summary>
        public virtual void Mow_motors_enable(short time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction)
        {
            List<byte> payload = new List<byte>(GlobalFunctions.Convert_short_value_to_byte_array(time));
            payload.AddRange(new[] { left_pwm, right_pwm, left_direction, right_direction });
            Send_api_message("Mow_motor", payload, false, 0);
        }

        public virtual void Drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm)
        {
            Robot_set_drive_pwm(left_pwm, right_pwm, left_direction, right_direction);
        }

        /// <summary>
        /// Bitmap: bit 0 mow, 1 down, 2 up, 3 right, 4 left.
        /// </summary>
        public virtual void Remote_control_enable(bool mow, bool down, bool up, bool right, bool left)
        {
            bool[] keys = { mow, down, up, right, left };
            byte bitmap = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i])
                    bitmap |= (byte)(1 << i);
            }
            Send_api_message("remote_control", new List<byte> { bitmap }, false, 0);
        }

        /// <summary>
        /// Both mow motors at pwm percent in the direction, until the next command.
        /// </summary>
        public virtual void Robot_set_mow_pwm(double pwm, int direction)
        {
            byte pwm_byte = (byte)Math.Round(pwm);
            Mow_motors_enable(0, pwm_byte, pwm_byte, (byte)direction, (byte)direction);
        }

        public virtual void Robot_set_drive_pwm(byte left_pwm, byte right_pwm, byte left_direction, byte right_direction)
        {
            Send_api_message("drive_motor", new List<byte> { left_pwm, right_pwm, left_direction, right_direction }, false, 0);
        }

        /// <summary>
        /// Byte 0: 0 stops the robot's automatic operation, 1 starts it.
        /// </summary>
        public virtual void Robot_automatic_operation(List<byte> parameters)
        {
            Send_api_message("Automatic_operation", parameters, false, 0);
        }

        /// <summary>
        /// Asks the robot for the CRC of its program memory; it stays in
        /// Response_info[rom_memory_test].api_parameters[0]. The result as Factory_default_performe.
        /// </summary>
        public virtual bool Robot_get_rom_crc(bool wait_for_ack, int max_waiting_time)
        {
            return Send_api_message("rom_memory_test", null, wait_for_ack, max_waiting_time) == 0;
        }

        /// <summary>
        /// Calibration name to whether the robot has it done: the Miscellaneous calibration_state
        /// answer is a bitmap with one bit per CalibrationType member. Empty when the robot does not
        /// answer.
        /// </summary>
        public virtual Dictionary<string, bool> Get_calibrations_state()
        {
            Dictionary<string, bool> state = new Dictionary<string, bool>();
            int calibration_state = Get_enum_names("MiscellaneousType").FirstOrDefault(x => x.Value == "calibration_state").Key;
            if (!Robot_send_miscellaneous(calibration_state, null, true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE))
                return state;
            long bitmap = Response_info[Api_message_id("Miscellaneous")].api_parameters[0].parameter;
            foreach (KeyValuePair<int, string> calibration in Get_enum_names("CalibrationType"))
                state[calibration.Value] = (bitmap & (1L << calibration.Key)) != 0;
            return state;
        }

        /// <summary>
        /// Starts a built-in test: test type, test id, then each parameter to change as its index
        /// and value. With wait_for_ack it is sent again, up to max_retries times in all, until the
        /// robot acks within max_waiting_time. The result comes to Manager.Test_result_handler.
        /// </summary>
        public virtual void Robot_start_bit(byte test_type, int test_id, Dictionary<int, string> params_to_change, bool wait_for_ack, int max_waiting_time, int max_retries)
        {
            List<byte> payload = new List<byte> { test_type };
            payload.AddRange(GlobalFunctions.Convert_short_value_to_byte_array((short)test_id));
            if (params_to_change != null)
            {
                foreach (KeyValuePair<int, string> param in params_to_change)
                {
                    payload.AddRange(GlobalFunctions.Convert_short_value_to_byte_array((short)param.Key));
                    payload.AddRange(BitConverter.GetBytes(int.Parse(param.Value)));
                }
            }
            for (int retry = 0; retry < Math.Max(max_retries, 1); retry++)
            {
                if (Send_api_message("Bit", payload, wait_for_ack, max_waiting_time) == 0)
                    return;
            }
        }

        #endregion

        #region SD card, logs, lawn options

        /// <summary>
        /// The robot's clock counts seconds from here.
        /// </summary>
        private static readonly DateTime ROBOT_TIME_ORIGIN = new DateTime(2000, 1, 1);

        private const byte OPERATION_EVENTS_LOG = 0;
        private const byte BATTERY_RUN_TIME_LOG = 1;
        private const byte LOG_READ = 0;
        private const byte LOG_ERASE = 1;

        private const byte LAWN_OPTIONS = 0;
        private const byte LAWN_OPTIONS_ALTERNATIVE = 1;
        private const byte LAWN_ZONE_AREAS = 2;

        /// <summary>
        /// Sd_files becomes the robot's file list (name, size, time); unchanged when the robot does
        /// not answer.
        /// </summary>
        public virtual void Get_sd_card_files_name()
        {
            byte[] answer = Request("external_data", new List<byte> { (byte)SdCardCommand.Get_files_name }, Manager.LONG_TIME_FOR_ROBOT_RESPONSE);
            if (answer == null)
                return;

            List<SdFileType> files = new List<SdFileType>();
            for (int offset = 1; offset + 9 <= answer.Length; offset += 9 + answer[offset + 8])
            {
                files.Add(new SdFileType
                {
                    Id = files.Count,
                    Size = (uint)Int32_at(answer, offset),
                    Datetime = ROBOT_TIME_ORIGIN.AddSeconds((uint)Int32_at(answer, offset + 4)),
                    Name = Encoding.ASCII.GetString(answer, offset + 9, answer[offset + 8]),
                });
            }
            Sd_files = files;
        }

        /// <summary>
        /// Reads each file chunk by chunk into the Content of its Sd_files entry (added when
        /// missing) and marks it read; a file the robot does not give whole is skipped.
        /// </summary>
        public virtual void Get_sd_card_files_content(List<string> files_name)
        {
            foreach (string file_name in files_name)
            {
                List<byte> content = new List<byte>();
                int size = -1;
                byte[] answer;
                do
                {
                    List<byte> request = new List<byte> { (byte)SdCardCommand.Get_file_content };
                    request.AddRange(GlobalFunctions.Convert_long_value_to_byte_array((uint)content.Count));
                    request.AddRange(Encoding.ASCII.GetBytes(file_name));
                    answer = Request("external_data", request, Manager.LONG_TIME_FOR_ROBOT_RESPONSE);
                    if (answer == null)
                        break;
                    size = Int32_at(answer, 5);
                    content.AddRange(answer.Skip(9));
                }
                while (content.Count < size && answer.Length > 9);
                if (content.Count != size)
                    continue;

                if (Sd_files == null)
                    Sd_files = new List<SdFileType>();
                SdFileType file = Sd_files.Find(x => x.Name == file_name);
                if (file == null)
                {
                    file = new SdFileType { Id = Sd_files.Count, Name = file_name };
                    Sd_files.Add(file);
                }
                file.Content = new string(content.Select(x => (char)x).ToArray());
                file.Size = size;
                file.Is_read = true;
            }
        }

        /// <summary>
        /// Deletes the files one by one; a file the robot deleted leaves Sd_files.
        /// </summary>
        public virtual void Delete_sd_card_file(List<string> files_name)
        {
            foreach (string file_name in files_name)
            {
                List<byte> request = new List<byte> { (byte)SdCardCommand.Delete_file };
                request.AddRange(Encoding.ASCII.GetBytes(file_name));
                if (Request("external_data", request, Manager.LONG_TIME_FOR_ROBOT_RESPONSE) != null)
                    Sd_files?.RemoveAll(x => x.Name == file_name);
            }
        }

        public virtual void Erase_operation_log()
        {
            Request("robot_operation_information_get", new List<byte> { OPERATION_EVENTS_LOG, LOG_ERASE }, Manager.LONG_TIME_FOR_ROBOT_RESPONSE);
        }

        public virtual void Erase_battery_run_time_log()
        {
            Request("robot_operation_information_get", new List<byte> { BATTERY_RUN_TIME_LOG, LOG_ERASE }, Manager.LONG_TIME_FOR_ROBOT_RESPONSE);
        }

        /// <summary>
        /// One row per logged event, oldest first; null when the robot does not answer.
        /// </summary>
        public virtual DataTable Get_operation_events_log_table()
        {
            List<int[]> entries = Log_entries(OPERATION_EVENTS_LOG, 4);
            if (entries == null)
                return null;

            DataTable table = new DataTable("Operation events log");
            table.Columns.Add("Date", typeof(DateTime));
            table.Columns.Add("Event", typeof(string));
            table.Columns.Add("Stop reason", typeof(int));
            table.Columns.Add("Zone", typeof(string));
            foreach (int[] entry in entries)
                table.Rows.Add(ROBOT_TIME_ORIGIN.AddSeconds((uint)entry[0]), Name_at(Operation_stop_reason_type_name, entry[1]), entry[2], Name_at(Zone_name, entry[3]));
            return table;
        }

        /// <summary>
        /// One row per battery run, oldest first; null when the robot does not answer.
        /// </summary>
        public virtual DataTable Get_battery_run_time_log_table()
        {
            List<int[]> entries = Log_entries(BATTERY_RUN_TIME_LOG, 3);
            if (entries == null)
                return null;

            DataTable table = new DataTable("Battery run time log");
            table.Columns.Add("Date", typeof(DateTime));
            table.Columns.Add("Run time (min)", typeof(int));
            table.Columns.Add("Battery voltage (mV)", typeof(int));
            foreach (int[] entry in entries)
                table.Rows.Add(ROBOT_TIME_ORIGIN.AddSeconds((uint)entry[0]), entry[1], entry[2]);
            return table;
        }

        /// <summary>
        /// One row per zone that has an area; null when the robot does not answer.
        /// </summary>
        public virtual DataTable Get_lawn_options_table()
        {
            int[] areas = Lawn_options_get(LAWN_ZONE_AREAS);
            if (areas == null)
                return null;

            DataTable table = new DataTable("Lawn options");
            table.Columns.Add("Zone", typeof(string));
            table.Columns.Add("Area (m2)", typeof(int));
            for (int zone = 0; zone < areas.Length; zone++)
            {
                if (areas[zone] != 0)
                    table.Rows.Add(Name_at(Zone_name, zone), areas[zone]);
            }
            return table;
        }

        public virtual LawnOptionsInfo Get_lawn_options_info()
        {
            int[] values = Lawn_options_get(LAWN_OPTIONS);
            if (values == null || values.Length < 10)
                return null;

            return new LawnOptionsInfo
            {
                program_enable = values[0] != 0,
                inactive_days = Bits(values[1], 7),
                show_program_enable = values[2] != 0,
                incative_time1_enable = values[3] != 0,
                incative_time2_enable = values[4] != 0,
                program_zones_enabled = Bits(values[5], 8),
                inactive_hour_from_1 = TimeSpan.FromMinutes(values[6]),
                inactive_hour_to_1 = TimeSpan.FromMinutes(values[7]),
                inactive_hour_from_2 = TimeSpan.FromMinutes(values[8]),
                inactive_hour_to_2 = TimeSpan.FromMinutes(values[9]),
            };
        }

        /// <summary>
        /// The week schedule; mow times as "h:mm".
        /// </summary>
        public virtual LawnOptionsAlternativeInfo Get_lawn_options_alternative_info()
        {
            int[] values = Lawn_options_get(LAWN_OPTIONS_ALTERNATIVE);
            if (values == null || values.Length < 23)
                return null;

            return new LawnOptionsAlternativeInfo
            {
                program_schedule_on_off = values[0] != 0,
                active_days = Bits(values[1], 7),
                departure_time = values.Skip(2).Take(7).Select(x => TimeSpan.FromMinutes(x)).ToArray(),
                mow_time_required = values.Skip(9).Take(7).Select(x => (x / 60) + ":" + (x % 60).ToString("00")).ToArray(),
                active_zones = values.Skip(16).Take(7).ToArray(),
            };
        }

        /// <summary>
        /// True when the robot takes the options within LONG_TIME_FOR_ROBOT_RESPONSE.
        /// </summary>
        public virtual bool Send_lawn_options_info(LawnOptionsInfo lawn_options_info)
        {
            return Lawn_options_set(LAWN_OPTIONS, new[]
            {
                lawn_options_info.program_enable ? 1 : 0,
                Bitmap(lawn_options_info.inactive_days),
                lawn_options_info.show_program_enable ? 1 : 0,
                lawn_options_info.incative_time1_enable ? 1 : 0,
                lawn_options_info.incative_time2_enable ? 1 : 0,
                Bitmap(lawn_options_info.program_zones_enabled),
                (int)lawn_options_info.inactive_hour_from_1.TotalMinutes,
                (int)lawn_options_info.inactive_hour_to_1.TotalMinutes,
                (int)lawn_options_info.inactive_hour_from_2.TotalMinutes,
                (int)lawn_options_info.inactive_hour_to_2.TotalMinutes,
            });
        }

        /// <summary>
        /// As above; mow times "h:mm" (empty for 0).
        /// </summary>
        public virtual bool Send_lawn_options_info(LawnOptionsAlternativeInfo lawn_options_alternative_info)
        {
            List<int> values = new List<int>
            {
                lawn_options_alternative_info.program_schedule_on_off ? 1 : 0,
                Bitmap(lawn_options_alternative_info.active_days),
            };
            values.AddRange(lawn_options_alternative_info.departure_time.Select(x => (int)x.TotalMinutes));
            values.AddRange(lawn_options_alternative_info.mow_time_required.Select(Minutes_of));
            values.AddRange(lawn_options_alternative_info.active_zones);
            return Lawn_options_set(LAWN_OPTIONS_ALTERNATIVE, values);
        }

        /// <summary>
        /// Entries of the log, values_per_entry i32 each; null when the robot does not answer.
        /// </summary>
        private List<int[]> Log_entries(byte log, int values_per_entry)
        {
            byte[] answer = Request("robot_operation_information_get", new List<byte> { log, LOG_READ }, Manager.LONG_TIME_FOR_ROBOT_RESPONSE);
            if (answer == null)
                return null;

            int count = Math.Min(Int32_at(answer, 0), (answer.Length - 4) / (4 * values_per_entry));
            return Enumerable.Range(0, count)
                .Select(entry => Enumerable.Range(0, values_per_entry).Select(value => Int32_at(answer, 4 + 4 * (entry * values_per_entry + value))).ToArray())
                .ToList();
        }

        private int[] Lawn_options_get(byte kind)
        {
            byte[] answer = Request("special_information", new List<byte> { kind }, Manager.LONG_TIME_FOR_ROBOT_RESPONSE);
            if (answer == null)
                return null;
            return Enumerable.Range(0, answer.Length / 4).Select(i => Int32_at(answer, 4 * i)).ToArray();
        }

        private bool Lawn_options_set(byte kind, IEnumerable<int> values)
        {
            List<byte> payload = new List<byte> { kind };
            foreach (int value in values)
                payload.AddRange(GlobalFunctions.Convert_long_value_to_byte_array((uint)value));
            return Request("special_information", payload, Manager.LONG_TIME_FOR_ROBOT_RESPONSE) != null;
        }

        private static int Int32_at(byte[] bytes, int offset)
        {
            return bytes[offset] | (bytes[offset + 1] << 8) | (bytes[offset + 2] << 16) | (bytes[offset + 3] << 24);
        }

        private static bool[] Bits(int bitmap, int count)
        {
            return Enumerable.Range(0, count).Select(i => (bitmap & (1 << i)) != 0).ToArray();
        }

        private static int Bitmap(bool[] bits)
        {
            int bitmap = 0;
            for (int i = 0; i < bits.Length; i++)
            {
                if (bits[i])
                    bitmap |= 1 << i;
            }
            return bitmap;
        }

        /// <summary>
        /// Minutes of "h:mm" (or whole hours "h"); 0 for empty.
        /// </summary>
        private static int Minutes_of(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return 0;
            string[] parts = text.Split(':');
            return int.Parse(parts[0]) * 60 + (parts.Length > 1 ? int.Parse(parts[1]) : 0);
        }

        /// <summary>
        /// The name at index, or the number when there is none.
        /// </summary>
        private static string Name_at(string[] names, int index)
        {
            return index >= 0 && index < names.Length ? names[index] : index.ToString();
        }

        #endregion

        #region Framing

        /// <summary>
        /// Index of the first payload byte of a short frame.
        /// </summary>
        private const int COM_PACKET_INDEX_START_DATA = COM_PACKET_INDEX_INDICATION_2 + 1;

        /// <summary>
        /// Value of the ApiMessageId member of that name; -1 when this API has none.
        /// </summary>
        protected int Api_message_id(string name)
        {
            foreach (KeyValuePair<int, string> api_message in Api_message_names)
            {
                if (api_message.Value == name)
                    return api_message.Key;
            }
            return -1;
        }

        protected int Send_api_message(string api_message_name, IList<byte> payload, bool wait_for_answer, int max_waiting_time)
        {
            return Send_api_message(Api_message_id(api_message_name), payload, wait_for_answer, max_waiting_time);
        }

        /// <summary>
        /// Sends an API message with the next sequence number. Without wait_for_answer: 0 once the
        /// link took it. With it: the status of the robot's answer to it within max_waiting_time
        /// (0 done, 1 refused). -1 when nothing was sent or no answer came.
        /// </summary>
        protected int Send_api_message(int api_message_id, IList<byte> payload, bool wait_for_answer, int max_waiting_time)
        {
            byte[] packet;
            return Send_api_message(api_message_id, payload, wait_for_answer, max_waiting_time, out packet);
        }

        /// <summary>
        /// As above; packet is the frame built (null when there is no link or no such id).
        /// </summary>
        private int Send_api_message(int api_message_id, IList<byte> payload, bool wait_for_answer, int max_waiting_time, out byte[] packet)
        {
            packet = null;
            CommunicationType link = Communication_device;
            if (link == null || api_message_id < 0 || api_message_id >= Response_info.Length)
                return -1;
            Start_receive();

            byte sequence = (byte)Interlocked.Increment(ref sequence_number);
            packet = Build_packet(api_message_id, sequence, payload ?? new byte[0]);
            int answers_before;
            lock (answer_lock)
            {
                answers_before = answers_received[api_message_id];
            }
            lock (write_lock)
            {
                // Noted under the write lock, so the last request noted is the last one written.
                if (!wait_for_answer)
                    Await_answer(api_message_id, sequence);
                if (!link.Write(packet, 0, packet.Length))
                    return -1;
            }
            if (!wait_for_answer)
                return 0;
            return Wait_for_answer(api_message_id, sequence, answers_before, max_waiting_time);
        }

        /// <summary>
        /// Sends the message and waits for its answer: the answer's payload, or null when the robot
        /// refused it or did not answer within max_waiting_time.
        /// </summary>
        private byte[] Request(string api_message_name, IList<byte> payload, int max_waiting_time)
        {
            int api_message_id = Api_message_id(api_message_name);
            if (Send_api_message(api_message_id, payload, true, max_waiting_time) != 0)
                return null;

            byte[] frame;
            lock (answer_lock)
            {
                frame = answer_frames[api_message_id];
            }
            int start = frame[COM_PACKET_INDEX_MESSAGE_SIZE] == 0 ? COM_LONG_PACKET_INDEX_START_DATA : COM_PACKET_INDEX_START_DATA;
            return frame.Skip(start).Take(frame.Length - start - 1).ToArray();
        }

        /// <summary>
        /// A short frame when it fits in 255 bytes, else a long frame.
        /// </summary>
        protected byte[] Build_packet(int api_message_id, byte sequence, IList<byte> payload)
        {
            int length = COM_PACKET_INDEX_START_DATA + payload.Count + 1;
            byte[] packet;
            if (length <= byte.MaxValue)
            {
                packet = new byte[length];
                packet[COM_PACKET_INDEX_START_BYTE] = API_MSG_PREAMBLE;
                packet[COM_PACKET_INDEX_MESSAGE_SIZE] = (byte)length;
                packet[COM_PACKET_INDEX_MESSAGE_TYPE] = API_MSG_TYPE_UART;
                packet[COM_PACKET_INDEX_MESSAGE_ID] = (byte)api_message_id;
                packet[COM_PACKET_INDEX_INDICATION_1] = sequence;
                packet[COM_PACKET_INDEX_INDICATION_2] = 0;
                payload.CopyTo(packet, COM_PACKET_INDEX_START_DATA);
                packet[length - 1] = GlobalFunctions.Check_sum(packet, (byte)length);
                return packet;
            }

            length = COM_LONG_PACKET_INDEX_START_DATA + payload.Count + 1;
            packet = new byte[length];
            packet[COM_LONG_PACKET_INDEX_START_BYTE] = API_MSG_PREAMBLE;
            packet[COM_LONG_PACKET_INDEX_MESSAGE_FORMAT] = 0;
            packet[COM_LONG_PACKET_INDEX_MESSAGE_SIZE_1] = (byte)(length & 0xFF);
            packet[COM_LONG_PACKET_INDEX_MESSAGE_SIZE_2] = (byte)(length >> 8);
            packet[COM_LONG_PACKET_INDEX_DEVICE_TYPE] = (byte)Device_type;
            packet[COM_LONG_PACKET_INDEX_MESSAGE_ID] = (byte)api_message_id;
            packet[COM_LONG_PACKET_INDEX_INDICATION_1] = sequence;
            packet[COM_LONG_PACKET_INDEX_INDICATION_2] = 0;
            payload.CopyTo(packet, COM_LONG_PACKET_INDEX_START_DATA);
            packet[length - 1] = Long_packet_check_sum(packet, length);
            return packet;
        }

        /// <summary>
        /// Low byte of the sum of the bytes before the checksum, leaving out indication 2.
        /// </summary>
        private static byte Long_packet_check_sum(byte[] packet, int length)
        {
            int sum = 0;
            for (int i = 0; i < length - 1; i++)
            {
                if (i != COM_LONG_PACKET_INDEX_INDICATION_2)
                    sum += packet[i];
            }
            return (byte)(sum & 0xFF);
        }

        /// <summary>
        /// Waits for an answer to the message of that id and sequence number that came after
        /// answers_before answers of that id; its status, or -1 on timeout.
        /// </summary>
        private int Wait_for_answer(int api_message_id, byte sequence, int answers_before, int max_waiting_time)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            lock (answer_lock)
            {
                while (true)
                {
                    ResponseInfoType response = Response_info[api_message_id];
                    if (answers_received[api_message_id] != answers_before && response.packet_id[0] == sequence)
                        return response.packet_id[1];

                    int remaining = max_waiting_time - (int)stopwatch.ElapsedMilliseconds;
                    if (remaining <= 0)
                        return -1;
                    Monitor.Wait(answer_lock, remaining);
                }
            }
        }

        #endregion

        #region Receive

        /// <summary>
        /// Starts the receive loop when there is a link and the loop is not running.
        /// </summary>
        protected void Start_receive()
        {
            lock (receive_lock)
            {
                if (receive_thread != null || Communication_device == null)
                    return;
                receive_thread = new Thread(Receive_loop) { IsBackground = true, Name = GetType().Name + " receive" };
                receive_thread.Start();
            }
        }

        /// <summary>
        /// Follows the link's cyclic buffer from its write index, cuts frames out of the bytes and
        /// stores the answers. Ends when the API has no link any more. Bytes that arrive while a
        /// firmware programmer owns the link are skipped.
        /// </summary>
        private void Receive_loop()
        {
            CommunicationType link = null;
            int read_index = 0;
            List<byte> pending = new List<byte>();

            while (true)
            {
                CommunicationType current = Communication_device;
                if (current == null)
                {
                    lock (receive_lock)
                    {
                        if (Communication_device == null)
                        {
                            receive_thread = null;
                            return;
                        }
                    }
                    continue;
                }
                if (current != link)
                {
                    link = current;
                    read_index = link.Receive_buffer_cyclic_index;
                    pending.Clear();
                }

                if (link.Incoming_byte_auto_reset_event != null)
                    link.Incoming_byte_auto_reset_event.WaitOne(RECEIVE_POLL_TIME);
                else
                    Thread.Sleep(RECEIVE_POLL_TIME);

                byte[] buffer = link.Incomming_buffer;
                if (buffer == null)
                    continue;
                int write_index = link.Receive_buffer_cyclic_index;
                while (read_index != write_index)
                {
                    pending.Add(buffer[read_index]);
                    read_index = (read_index + 1) % buffer.Length;
                }

                if (link.Software_programmer_mode)
                {
                    pending.Clear();
                    continue;
                }

                try
                {
                    Read_frames(pending);
                }
                catch (Exception e)
                {
                    pending.Clear();
                    Manager.Catch_exception(e, "Receive_loop");
                }
            }
        }

        /// <summary>
        /// Takes every whole frame from the start of pending. Bytes before a preamble are
        /// dropped; a frame with an impossible length or a wrong checksum drops only its preamble,
        /// so the search goes on at the next one. An unfinished frame stays for the next bytes.
        /// </summary>
        private void Read_frames(List<byte> pending)
        {
            while (true)
            {
                int start = pending.IndexOf((byte)API_MSG_PREAMBLE);
                if (start < 0)
                {
                    pending.Clear();
                    return;
                }
                pending.RemoveRange(0, start);
                if (pending.Count <= COM_PACKET_INDEX_MESSAGE_SIZE)
                    return;

                bool long_frame = pending[COM_PACKET_INDEX_MESSAGE_SIZE] == 0;
                int length;
                if (long_frame)
                {
                    if (pending.Count <= COM_LONG_PACKET_INDEX_MESSAGE_SIZE_2)
                        return;
                    length = pending[COM_LONG_PACKET_INDEX_MESSAGE_SIZE_1] | (pending[COM_LONG_PACKET_INDEX_MESSAGE_SIZE_2] << 8);
                }
                else
                {
                    length = pending[COM_PACKET_INDEX_MESSAGE_SIZE];
                }

                int min_length = long_frame ? COM_LONG_PACKET_INDEX_START_DATA + 1 : COM_PACKET_INDEX_START_DATA + 1;
                if (length < min_length)
                {
                    pending.RemoveAt(0);
                    continue;
                }
                if (pending.Count < length)
                    return;

                byte[] frame = pending.GetRange(0, length).ToArray();
                byte check_sum = long_frame ? Long_packet_check_sum(frame, length) : GlobalFunctions.Check_sum(frame, (byte)length);
                if (check_sum != frame[length - 1])
                {
                    pending.RemoveAt(0);
                    continue;
                }
                pending.RemoveRange(0, length);

                if (long_frame)
                {
                    Store_answer(frame, frame[COM_LONG_PACKET_INDEX_MESSAGE_ID], frame[COM_LONG_PACKET_INDEX_INDICATION_1], frame[COM_LONG_PACKET_INDEX_INDICATION_2],
                        frame.Skip(COM_LONG_PACKET_INDEX_START_DATA).Take(length - COM_LONG_PACKET_INDEX_START_DATA - 1).ToArray());
                }
                else if (frame[COM_PACKET_INDEX_MESSAGE_TYPE] == API_MSG_TYPE_UART)
                {
                    Store_answer(frame, frame[COM_PACKET_INDEX_MESSAGE_ID], frame[COM_PACKET_INDEX_INDICATION_1], frame[COM_PACKET_INDEX_INDICATION_2],
                        frame.Skip(COM_PACKET_INDEX_START_DATA).Take(length - COM_PACKET_INDEX_START_DATA - 1).ToArray());
                }
                else
                {
                    try
                    {
                        Debug_packet_received(frame);
                    }
                    catch (Exception e)
                    {
                        Manager.Catch_exception(e, "Debug_packet_received");
                    }
                }
            }
        }

        /// <summary>
        /// Notes a request sent without an internal wait as the last one its handle waits for.
        /// </summary>
        private void Await_answer(int api_message_id, byte sequence)
        {
            lock (answer_lock)
            {
                answers_awaited[Is_eeprom_param_request(api_message_id) ? 1 : 0] = api_message_id * 256 + sequence;
            }
        }

        /// <summary>
        /// The EEPROM parameter reads, whose answers release Eeprom_params_received.
        /// </summary>
        private bool Is_eeprom_param_request(int api_message_id)
        {
            string api_message_name;
            Api_message_names.TryGetValue(api_message_id, out api_message_name);
            return api_message_name == "Eeprom_param_get" || api_message_name == "Eeprom_param_get_default"
                || api_message_name == "eeprom_params_get" || api_message_name == "eeprom_default_params_get";
        }

        /// <summary>
        /// Stores an answer in Response_info[id] (sequence in packet_id[0], status in
        /// packet_id[1]) and its frame in answer_frames. A done answer (status 0) also stores its values and, when it meets a
        /// request the Manager waits for, sets Eeprom_params_received (EEPROM parameter reads) or
        /// Api_params_returned (all others); a refused one stores only its status.
        /// </summary>
        private void Store_answer(byte[] frame, int api_message_id, byte sequence, byte status, byte[] payload)
        {
            if (api_message_id >= Response_info.Length)
                return;

            ResponseInfoType response = Response_info[api_message_id];
            if (status == 0)
            {
                string api_message_name;
                Api_message_names.TryGetValue(api_message_id, out api_message_name);
                switch (api_message_name)
                {
                    case "A2d":
                        Store_a2d(response, payload);
                        break;
                    case "Eeprom_param_get":
                    case "Eeprom_param_get_default":
                        Store_values(response, payload, 0);
                        Store_eeprom_param(response, api_message_name == "Eeprom_param_get_default");
                        break;
                    case "Eeprom_param_set":
                        Store_values(response, payload, 0);
                        Store_eeprom_param_set(response);
                        break;
                    case "Eeprom_string_get":
                        Store_eeprom_string(response, payload);
                        break;
                    case "eeprom_string_set":
                        if (payload.Length > 0)
                            response.api_parameters[0].parameter = payload[0];
                        break;
                    case "Robot_configuration":
                        Store_values(response, payload, 0);
                        if (Device_type == DeviceType.Robot && payload.Length >= 16)
                        {
                            Manager.Robot_info.Mainboard_version = (int)response.api_parameters[2].parameter;
                            Manager.Robot_info.Api_version = (int)response.api_parameters[3].parameter;
                        }
                        break;
                    default:
                        Store_values(response, payload, 0);
                        break;
                }
            }

            int handle;
            lock (answer_lock)
            {
                response.api_message_id = api_message_id;
                response.packet_id[0] = sequence;
                response.packet_id[1] = status;
                answer_frames[api_message_id] = frame;
                answers_received[api_message_id]++;
                Monitor.PulseAll(answer_lock);
                // Only the answer to the last request sent for a handle releases it, so the answers
                // to the periodic requests or to an earlier request do not end the wait.
                handle = Is_eeprom_param_request(api_message_id) ? 1 : 0;
                if (answers_awaited[handle] != api_message_id * 256 + sequence)
                    return;
                answers_awaited[handle] = -1;
            }
            if (status != 0)
                return;
            if (handle == 1)
                Eeprom_params_received.Set();
            else
                Api_params_returned.Set();
        }

        /// <summary>
        /// The payload from offset as little-endian 32-bit values into api_parameters[0..].
        /// </summary>
        private static void Store_values(ResponseInfoType response, byte[] payload, int offset)
        {
            for (int i = 0; offset + 4 * i + 4 <= payload.Length && i < response.api_parameters.Length; i++)
            {
                int start = offset + 4 * i;
                response.api_parameters[i].parameter = payload[start] | (payload[start + 1] << 8) | (payload[start + 2] << 16) | (payload[start + 3] << 24);
            }
        }

        /// <summary>
        /// Count byte, then the readings; each reading is named "A2d_index" in
        /// Analog_data_dictionary.
        /// </summary>
        private static void Store_a2d(ResponseInfoType response, byte[] payload)
        {
            int count = payload.Length > 0 ? payload[API_MSG_TYPE_A2D_INDEX_A2D_READING_NUMBER - COM_PACKET_INDEX_START_DATA] : 0;
            count = Math.Min(count, (payload.Length - 1) / 4);
            Store_values(response, payload.Take(1 + 4 * count).ToArray(), API_MSG_TYPE_A2D_INDEX_A2D_READINGS - COM_PACKET_INDEX_START_DATA);
            Analog_data_dictionary = Enumerable.Range(0, count).ToDictionary(i => "A2d_" + i, i => i);
        }

        /// <summary>
        /// [value, parameter id] of a single parameter read.
        /// </summary>
        private static void Store_eeprom_param(ResponseInfoType response, bool default_value)
        {
            long value = response.api_parameters[0].parameter;
            int param_id = (int)response.api_parameters[1].parameter;
            Requested_eeprom_param_value = value;

            APIEepromParameterType param = Eeprom_param_values?.Find(x => x.Parameter_id == param_id);
            if (param == null)
                return;
            if (default_value)
                param.Parameter_default_value = value;
            else
                param.Parameter_value = value;
        }

        /// <summary>
        /// [parameter id, value] of an acked parameter write.
        /// </summary>
        private static void Store_eeprom_param_set(ResponseInfoType response)
        {
            int param_id = (int)response.api_parameters[0].parameter;
            APIEepromParameterType param = Eeprom_param_values?.Find(x => x.Parameter_id == param_id);
            if (param != null)
                param.Parameter_value = response.api_parameters[1].parameter;
        }

        /// <summary>
        /// String id byte, then the text (one character per byte).
        /// </summary>
        private void Store_eeprom_string(ResponseInfoType response, byte[] payload)
        {
            if (payload.Length == 0)
                return;

            int string_id = payload[0];
            string text = new string(payload.Skip(1).Select(x => (char)x).ToArray());
            response.api_parameters[string_id].parameter_string = text;
            Received_string_id = string_id;

            string string_name;
            if (Device_type == DeviceType.Robot && Get_eeprom_string_names().TryGetValue(string_id, out string_name)
                && string_name == "API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER")
            {
                Manager.Robot_info.Mainboard_serial_number = text;
            }
        }

        #endregion
    }
}
