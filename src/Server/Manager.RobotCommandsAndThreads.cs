/*
 * Runs service procedures and routine commands on a connected robot and reports each outcome by
 * publishing an event object. Most commands are forwarded to Robot_api; longer procedures such as
 * mainboard replacement and firmware burning chain several robot requests and stop at the first
 * failure. Connection_handler is an endless loop: while Search_robot_enable is set it probes every
 * entry in Devices for a robot, and otherwise it runs periodic polls, each gated by its own enable
 * flag and stopwatch. When the network is down and Work_offline is set, it sets
 * Robot_background_thread_pause_event, which wakes Background_tasks_handler to retry the server
 * setup in rounds. Many calls block the caller with Thread.Sleep or WaitOne on reset events owned
 * by Robot_api, and reset those events before sending the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using System.IO;
using Server.Events;
using static Server.GlobalVariables;

namespace Server
{
    public static partial class Manager
    {
        #region CORE API

        /// <summary>
        /// Robot_mainboard_replacement task is used to replace the mainboard
        /// </summary>
        public static Task Robot_mainboard_replacement(string serial_number)
        {
            // Holds the text published on every exit, including the catch block, which publishes
            // whatever this held when the exception was thrown (empty if it came before any step
            // set it).
            String processResult = String.Empty;

            try
            {
                Add_line_to_log_file("Mainboard Replacement", "Start, Robot serial- " + serial_number + ", Mainboard_serial_number - " +
                    Robot_info.Mainboard_serial_number);

                // Settings are fetched only when they are not already all present; the second
                // check after the fetch decides whether to abort.
                if (!Received_all_robot_settings)
                {
                    Get_robot_settings(TIME_FOR_ROBOT_RESPONSE, LONG_TIME_FOR_ROBOT_RESPONSE);
                    if (!Received_all_robot_settings)
                    {
                        processResult = "Upload settings proccess failed, Please try again.";
                        Publish(new MainboardReplecementEvent(processResult, false, false), false);
                        return Task.CompletedTask;
                    }
                }

                // Start and end index are equal, so only the mainboard serial number string is
                // read, refreshing Robot_info.Mainboard_serial_number before the server call uses
                // it.
                int index = Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER");
                if (!Get_robot_eeprom_strings(index, index, LONG_TIME_FOR_ROBOT_RESPONSE) || Robot_info.Mainboard_serial_number == String.Empty)
                {
                    processResult = "The mainboard replacement process has failed due to a missing mainboard serial number.";
                    Add_line_to_log_file("Mainboard Replacement", "can't get mainboard serial number");
                    Publish(new MainboardReplecementEvent(processResult, false, false), false);
                    return Task.CompletedTask;
                }
                // A serial number equal to this fixed literal is handled exactly like an empty
                // one: the procedure is logged and aborted.
                if (Robot_info.Mainboard_serial_number == "ÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿ")
                {
                    processResult = "The mainboard replacement process has failed due to a missing mainboard serial number.";
                    Add_line_to_log_file("Mainboard Replacement", "can't get mainboard serial number");
                    Publish(new MainboardReplecementEvent(processResult, false, false), false);
                    return Task.CompletedTask;
                }
                // The server reply is text. An empty reply, or one containing the "Unsuccessful"
                // marker, aborts the procedure; any other reply is parsed below as the new
                // software version.
                processResult = API.PriorityAPI.Update_priority_parameters(serial_number, Robot_info.Robot_type.GetHashCode(), Robot_info.Mainboard_version, Robot_info.Mainboard_serial_number,
                    API.PriorityAPI.PriorityUpadateParamsProcedure.Mainboard_replacement);

                Add_line_to_log_file("Mainboard Replacement", "Mainboard_replacement_result - " + processResult);
                if (processResult == String.Empty || processResult.Contains("Replacement procedure was: Unsuccessful"))
                {
                    Publish(new MainboardReplecementEvent(processResult, false, false), false);
                    return Task.CompletedTask;
                }

                // The robot serial number given by the caller is written into the new board's
                // EEPROM serial number string.
                index = Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER");
                if (!Robot_api.Robot_set_eeprom_string(index, serial_number))
                {
                    processResult = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                    Add_line_to_log_file("Mainboard Replacement", "Set eeprom string fail 1");
                    Publish(new MainboardReplecementEvent(processResult, false, false), false);
                    return Task.CompletedTask;
                }

                index = Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_SOFTWARE_VERSION");
                // UInt32.Parse throws on a reply that is not a plain unsigned integer; the catch
                // block then publishes the failure event carrying the server text. A reply of "5"
                // gives 5.
                UInt32 software_version = System.UInt32.Parse(processResult);
                Add_line_to_log_file("Mainboard Replacement", "software_version - " + software_version.ToString());
                if (!Robot_api.Robot_set_eeprom_param(index, software_version,
                    false, LONG_TIME_FOR_ROBOT_RESPONSE))
                {
                    processResult = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                    Add_line_to_log_file("Mainboard Replacement", "Set eeprom string fail 2");
                    Publish(new MainboardReplecementEvent(processResult, false, false), false);
                    return Task.CompletedTask;
                }

                // Only RX robots must answer a telemetry request here. Api_params_returned is
                // reset first so that a signal left over from an earlier request is not taken as
                // this answer.
                if (Robot_info.Robot_type == RobotType.RX_robot)
                {
                    Robot_api.Api_params_returned.Reset();
                    Robot_api.Robot_get_telemetry();
                    if(!Robot_api.Api_params_returned.WaitOne(SHORT_TIME_FOR_ROBOT_RESPONSE))
                    {
                        processResult = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                        Add_line_to_log_file("Mainboard Replacement", "RX get telemetry failed");
                        Publish(new MainboardReplecementEvent(processResult, false, false), false);
                        return Task.CompletedTask;
                    }
                }

                // This is the per-type step. RS, RC and RK robots get a hardware factory default
                // followed by a LONG_TIME_FOR_ROBOT_RESPONSE pause. RX and RT robots get a model
                // ID written that is derived from the software version. None and any other type
                // abort the procedure.
                switch (Robot_info.Robot_type)
                {
                    case RobotType.RS_robot:
                    case RobotType.RC_robot:
                    case RobotType.RK_robot:
                        Robot_factory_default(RobotAPI.FactoryDefaultType.Factory_default_hardware, true, 1500, false, null);
                        Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                        break;

                    case RobotType.RX_robot:
                        index = Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ROBOT_MODEL_ID");
                        // The model ID equals the software version up to 3 and is one less above
                        // it: 2 gives 2, 3 gives 3, 4 gives 3 and 6 gives 5.
                        uint software_version_id = 0;
                        if (software_version <= 3)
                            software_version_id = software_version;
                        else
                            software_version_id = software_version - 1;

                        if (!Robot_api.Robot_set_eeprom_param(index, software_version_id,
                            false, LONG_TIME_FOR_ROBOT_RESPONSE))
                        {
                            processResult = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                            Publish(new MainboardReplecementEvent(processResult, false, false), false);
                            return Task.CompletedTask;
                        }
                        break;

                    case RobotType.RT_robot:
                        // RT uses the same version to model ID mapping as RX: versions up to 3 are
                        // kept, and higher ones are reduced by one.
                        index = Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ROBOT_MODEL_ID");
                        uint software_version_id_rt = 0;
                        if (software_version <= 3)
                            software_version_id_rt = software_version;
                        else
                            software_version_id_rt = software_version - 1;

                        if (!Robot_api.Robot_set_eeprom_param(index, software_version_id_rt,
                            false, LONG_TIME_FOR_ROBOT_RESPONSE))
                        {
                            processResult = "The mainboard replacement process has failed." + Environment.NewLine + "Please try again";
                            Publish(new MainboardReplecementEvent(processResult, false, false), false);
                            return Task.CompletedTask;
                        }
                        break;

                    case RobotType.None:
                    default:
                        processResult = "Invalid Robot Type";
                        Publish(new MainboardReplecementEvent(processResult, false, false), false);
                        return Task.CompletedTask;
                }

                //Set BLE device name
                Add_line_to_log_file("Mainboard Replacement", " set ble device name start");

                // RK robots get both bluetooth commands in one call. Every other type runs two
                // retry loops that wait for the BLE link after each command.
                if (Robot_info.Robot_type == RobotType.RK_robot)
                {
                    Robot_set_ble_name();
                }
                else
                {
                    // In each loop a pass sends the command and then tries up to max_retry times,
                    // each try being a tic sleep plus Wait_for_ble_connection(tic). The loop
                    // leaves as soon as BLE connects. Otherwise it repeats while there is no UART
                    // connection; for RX robots the while condition is false, so only one pass
                    // runs.
                    int tic = ROBOT_TELEMETRY_DEFAULT_TIME;
                    int max_retry = 20;
                    bool ble_connected = false;
                    do
                    {
                        Thread.Sleep(tic);
                        Robot_miscellaneous("bluetooth_mainboard_serial_number", new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE);

                        for (int i = 0; i < max_retry; i++)
                        {
                            Thread.Sleep(tic);
                            if (Robot_api.Wait_for_ble_connection(tic))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;

                        Thread.Sleep(tic);
                    } while (!Robot_api.Wait_for_uart_connection(tic) && Robot_info.Robot_type != RobotType.RX_robot);

                    // ble_connected is cleared so that success in the first loop does not end the
                    // second loop early. The second loop repeats the same pattern with the device
                    // name command.
                    Thread.Sleep(tic);
                    ble_connected = false;
                    do
                    {
                        Thread.Sleep(tic);
                        Robot_miscellaneous("bluetooth_device_name", new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE);

                        for (int i = 0; i < max_retry; i++)
                        {
                            Thread.Sleep(tic);
                            if (Robot_api.Wait_for_ble_connection(tic))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;

                        Thread.Sleep(tic);
                    } while (!Robot_api.Wait_for_uart_connection(tic) && Robot_info.Robot_type != RobotType.RX_robot);
                }

                Add_line_to_log_file("Mainboard Replacement", " set ble device name finished");

                // The success message lists the calibrations the user must run, chosen by robot
                // type. RT robots get the heading with no numbered items.
                processResult = "Mainboard Replacement procedure Finished Successfully." + Environment.NewLine + 
                   "Factory default hardware was done." + Environment.NewLine + "Note: These Calibrations must be executed:" + Environment.NewLine;

                if (Robot_info.Robot_type == RobotType.RS_robot)
                {
                    processResult += "1. Wire Calibration." + Environment.NewLine + "2. Front Wheel Calibration."
                               + Environment.NewLine + "3. Bumper Calibration." + Environment.NewLine + "4. Tilt Calibration.";
                }
                else if (Robot_info.Robot_type == RobotType.RC_robot)
                {
                    processResult += "1. Wire Calibration." + Environment.NewLine + "2. Front Wheel Calibration."
                               + Environment.NewLine + "3. Tilt Calibration.";
                }
                else if (Robot_info.Robot_type == RobotType.RX_robot)
                {
                    processResult += "1. Drive Calibration." + Environment.NewLine;
                }
                else if (Robot_info.Robot_type == RobotType.RK_robot)
                {
                    processResult += "1. Wire Calibration." + Environment.NewLine + "2. Bumper Calibration."
                               + Environment.NewLine + "3. Tilt Calibration.";
                }

                // The robot is reset before the success event is published. Afterwards the
                // calibration state is published again and the EEPROM strings are re-read, so the
                // UI reflects the new board.
                Robot_reset(true);
                Publish(new MainboardReplecementEvent(processResult, false, false), false);
                Robot_check_calibration_state();
                Get_robot_eeprom_strings();
            }
            catch (Exception ex)
            {
                // The failure event carries whatever processResult held when the exception was
                // thrown.
                Publish(new MainboardReplecementEvent(processResult, false, false), false);
                Catch_exception(ex, "Robot_mainboard_replacement");
            }
            // The work is done by the time the method returns: the task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Robot_burnning task is used to burn new software verion on the mainboard
        /// </summary>
        /// <param name="robot_type">Robot Type</param>
        /// <param name="baud_rate">Baud Rate</param>
        /// <param name="path">Path of the bin file</param>
        /// <param name="com_port">Serial port to use</param>
        /// <param name="verify">enable readout verify</param>
        public static async void Robot_burnning(RobotType robot_type, string baud_rate, string path = null, string com_port = null,
                                                bool verify = false)
        {
            // A null baud rate is taken from the communication device that is currently open.
            if (baud_rate == null)
                baud_rate = Robot_api.Communication_device.Get_baudrate().ToString();

            // With no path given, the file name from Robot_info.Software_update_version_path is
            // placed under the local "Software Versions" folder, and that path is stored in the
            // shared software_version_local_full_path.
            if (path == null)
            {
                string software_version_file_name = Path.GetFileName(Robot_info.Software_update_version_path);
                software_version_local_full_path = Application_local_folder_path + @"Software Versions\" + software_version_file_name;
                // The firmware file is downloaded when it is missing locally or has zero length. A
                // zero length after the download means the server file could not be fetched: then
                // nothing is burnt and polling is turned back on.
                if (!File.Exists(software_version_local_full_path) || (new FileInfo(software_version_local_full_path).Length == 0))
                {
                    long server_software_version_size = 0;
                    await File_download_http(Robot_info.Software_update_version_path, software_version_local_full_path);
                    server_software_version_size = new FileInfo(software_version_local_full_path).Length;
                    if (server_software_version_size == 0)
                    {
                        Publish(new UpdateProgressBarEvent(ProcesState.file_download, 0, "Can't find the file in the server, Please check your FTP connection."), false);
                        Robot_enable_periodic_communication(true);
                        return;
                    }
                    else
                        Publish(new UpdateProgressBarEvent(ProcesState.file_download, 0, "Download burning file"), false);
                }
                path = software_version_local_full_path;
            }

            // After the burn, periodic communication is turned back on and EEPROM strings 0 to 3
            // are re-read. The strings are re-read whether or not the burn succeeded.
            await Burn_new_software_verion(robot_type, baud_rate, path, com_port);

            Robot_enable_periodic_communication(true);
            Get_robot_eeprom_strings(0, 3, LONG_TIME_FOR_ROBOT_RESPONSE);
        }

        /// <summary>
        /// Robot_remote_control task send the remote control information to the robot
        /// </summary>
        /// <param name="mow_enable">Mow Enable/Disable</param>
        /// <param name="down_enable">Down Enable/Disable</param>
        /// <param name="up_enable">Up Enable/Disable</param>
        /// <param name="right_enable">Right Enable/Disable</param>
        /// <param name="left_enable">Left Enable/Disable</param>
        public static void Robot_remote_control(bool mow_enable, bool down_enable, bool up_enable, bool right_enable, bool left_enable)
        {
            Robot_api.Remote_control_enable(mow_enable, down_enable, up_enable, right_enable, left_enable);
        }

        public static bool Robot_set_gsm_enable_flag(bool gsm_enable, int max_retry = 3)
        {
            // The flag is written as 1 for enabled and 0 for disabled. The same value is compared
            // with the one read back.
            UInt32 enable_flag = gsm_enable ? 1u : 0u;
            // The parameter ID is the position of the GSM entry in the EepromParameterId enum,
            // narrowed to Int16 for the get and set calls.
            Int16 eeprom_param_id = (short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM");
            // Each attempt writes the flag, waits 400 ms and then reads it back, waiting for the
            // answer. Success is reported only when the value read back matches the value written.
            for (int retry = 0; retry < max_retry; retry++)
            {
                Robot_api.Robot_set_eeprom_param(eeprom_param_id, enable_flag, false, LONG_TIME_FOR_ROBOT_RESPONSE);
                Thread.Sleep(400);

                // The event is reset before the read request, so only an answer to this request
                // can satisfy WaitOne. With max_retry 0 nothing is written and the method returns
                // false.
                Robot_api.Eeprom_params_received.Reset();
                Robot_api.Robot_get_eeprom_param(eeprom_param_id);
                if (Robot_api.Eeprom_params_received.WaitOne(LONG_TIME_FOR_ROBOT_RESPONSE) && RobotAPI.Requested_eeprom_param_value == enable_flag)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Robot_check_rom_crc check the crc for current robot configuration
        /// </summary>
        public static void Robot_check_rom_crc()
        {
            // With no known ROM CRC, an "Unknown Rom CRC" failure is published, but the check
            // still runs. A null Rom_crc never equals the computed int, so a second event then
            // reports a failure.
            if (Robot_info.Rom_crc == null)
                Publish(new RomCrcTestEvent(false, 0, "Unknown Rom CRC", false), false);

            bool rom_success = false;
            // Up to three requests are made, stopping at the first one that succeeds.
            for (int retry = 0; retry < 3; retry++)
            {
                if (Robot_api.Robot_get_rom_crc(true, ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME))
                {
                    rom_success = true;
                    break;
                }
            }

            // The reply is stored in Robot_api.Response_info under the ID of the rom_memory_test
            // message, and its first parameter holds the CRC.
            int api_message_id = Get_api_message_id("rom_memory_test");
            // The CRC is read only when a request succeeded; on failure it is 0.
            int calculated_crc = rom_success ? (int)Robot_api.Response_info[api_message_id].api_parameters[0].parameter : 0;

            // Three outcomes are possible: no answer (the CRC is 0 and the text says there is no
            // connection), a match with Robot_info.Rom_crc, or a mismatch.
            if (!rom_success)
                Publish(new RomCrcTestEvent(false, calculated_crc, "No Connection to Robot", rom_success), false);
            else if (Robot_info.Rom_crc == calculated_crc)
                Publish(new RomCrcTestEvent(true, calculated_crc, "", rom_success), false);
            else
                Publish(new RomCrcTestEvent(false, calculated_crc, "", rom_success), false);
        }

        public static void Robot_get_rom_crc()
        {
            // Rom_crc stays null when all three requests fail, so the subscriber can tell a failed
            // read apart from a CRC value.
            GeneralEvent publish_event = new GeneralEvent();
            publish_event.Send_rom_crc = true;
            publish_event.Rom_crc = null;

            for (int retry = 0; retry < 3; retry++)
            {
                if (Robot_api.Robot_get_rom_crc(true, ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME))
                {
                    publish_event.Rom_crc = (int)Robot_api.Response_info[Get_api_message_id("rom_memory_test")].api_parameters[0].parameter;
                    break;
                }
            }
            Publish(publish_event, false);
        }

        /// <summary>
        /// Robot_api_message send api message to the robot
        /// </summary>
        /// <param name="api_message_name">Name of the api message to send</param>
        /// <param name="parameters">Parameters of the api message to send</param>
        /// <param name="parameter_id">If send parameter_id should be the parameter ID (0, 1, 2)</param>
        /// <param name="bitmap">If send bitmap should be the bitmans for the parameters</param>
        /// <returns>return the API message byte array or null</returns>
        public static byte[] Robot_api_message(string api_message_name, List<UInt32> parameters = null, int parameter_id = 0, byte bitmap = 0,
                                               bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            List<byte> api_message_parameters = new List<byte>();

            int api_message_id = Get_index_of_enum_value("ApiMessageId", api_message_name);

            // A null parameter list is treated as empty, so the message is sent with no payload.
            foreach (UInt32 parameter in parameters ?? new List<UInt32>())
            {
                // For Eeprom_param_set, each value expands to four bytes through
                // Convert_long_value_to_byte_array, in that helper's byte order. For every other
                // message, each value is cut to its low byte: 300 becomes 44.
                if (api_message_name == "Eeprom_param_set")
                {
                    api_message_parameters.AddRange(GlobalFunctions.Convert_long_value_to_byte_array(parameter).ToList());
                }
                else
                {
                    api_message_parameters.Add((byte)parameter);
                }
            }

            return Robot_api.Robot_send_api_message(api_message_id, api_message_parameters, parameter_id, bitmap, wait_for_ack, max_waiting_time);
        }

        public static void Robot_check_calibration_state()
        {
            // Get_calibrations_state's result is published as is; the mainboard replacement calls
            // this after the reset.
            Publish(new CalibrationStateEvent(Robot_api.Get_calibrations_state()), false);
        }

        public static void Robot_set_mow_pwm(double pwm, int direction)
        {
            Robot_api.Robot_set_mow_pwm(pwm, direction);
        }

        public static void Robot_set_drive_pwm(byte pwm_left, byte pwm_right, byte direction_left, byte direction_right)
        {
            Robot_api.Robot_set_drive_pwm(pwm_left, pwm_right, direction_left, direction_right);
        }

        public static void Robot_set_ble_name()
        {
            // The two bluetooth commands go out in this order, with a
            // ROBOT_GET_MESSAGES_DEFAULT_TIME pause between them. The mainboard replacement uses
            // this for RK robots instead of the retry loops.
            Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", "bluetooth_mainboard_serial_number"),
                                               new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE);
            Thread.Sleep(ROBOT_GET_MESSAGES_DEFAULT_TIME);
            Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", "bluetooth_device_name"),
                                               new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE);
        }

        public static void Set_signal_type(SignalTypes signal_type)
        {
            // Only RS, RC and RK robots get the wire signal command. Its payload is the signal
            // type value followed by a second byte fixed at 60. Other types do nothing.
            switch (Robot_info.Robot_type)
            {
                case RobotType.RS_robot:
                case RobotType.RC_robot:
                case RobotType.RK_robot:
                    Robot_miscellaneous("coprocessor_set_wire_signal_type", new List<byte> { (byte)signal_type.GetHashCode(), 60 },
                        false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                    break;

                case RobotType.RT_robot:
                case RobotType.None:
                default:
                    break;
            }
        }

        public static void Get_sd_card_files_name()
        {
            // Periodic communication is turned on, with 25000 as its second argument, before the
            // SD card request is made.
            Robot_enable_periodic_communication(true, 25000);
            Robot_api.Get_sd_card_files_name();
        }

        public static void Get_sd_card_files_content(string file_name)
        {
            // The single file name is wrapped in a list because Robot_api takes a list of names.
            Robot_enable_periodic_communication(true, 25000);
            Robot_api.Get_sd_card_files_content(new List<string> { file_name });
        }

        public static void Delete_sd_card_files(List<string> files_name)
        {
            Robot_api.Delete_sd_card_file(files_name);
        }

        #endregion

        #region SERVER API

        public static void Wait_for_robot_response(bool publish_response = true, int max_waiting_time = -1)
        {
            // Robot_dummy is called before the elapsed time is checked, so the total wait can
            // exceed max_waiting_time by up to one Robot_dummy call plus 10 ms.
            Stopwatch waiting_time = new Stopwatch();
            waiting_time.Restart();
            // The loop polls until the robot answers or max_waiting_time passes; -1 means no time
            // limit. The call returns when the loop ends.
            while (!Robot_dummy(SHORT_TIME_FOR_ROBOT_RESPONSE) && (max_waiting_time == -1 || waiting_time.ElapsedMilliseconds < max_waiting_time))
            {
                Thread.Sleep(10);
            }
            waiting_time.Stop();

            // The event is published whether the robot answered or the time ran out, so it does
            // not show which of the two happened.
            if (publish_response)
                Publish(new RobotResponseEvent(), false);
        }

        public static List<SoftwareVerions> Get_software_version_table()
        {
            // When no table is loaded, a new empty list is returned and not stored, so callers
            // never receive null.
            if (Software_version_table != null)
                return Software_version_table;
            else
                return new List<SoftwareVerions>();
        }

        public static void Erase_operation_log_data()
        {
            // After the erase, the EEPROM parameters are re-read so that the published log tables
            // reflect the erase.
            Robot_api.Erase_operation_log();
            Get_robot_eeprom_parameters(false, 0, -1, 20, TIME_FOR_ROBOT_RESPONSE);
            Publish(new OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()), false);
        }

        public static void Erase_battery_run_time_log_data()
        {
            // This uses the same re-read and publish sequence as the operation log erase, so both
            // tables are published again.
            Robot_api.Erase_battery_run_time_log();
            Get_robot_eeprom_parameters(false, 0, -1, 20, TIME_FOR_ROBOT_RESPONSE);
            Publish(new OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()), false);
        }

        public static void Get_lawn_options_data()
        {
            // The three lawn option tables are read from Robot_api at call time and published
            // together in one event.
            Publish(new LawnOptionsResponseEvent(Robot_api.Get_lawn_options_table(),
                                                 Robot_api.Get_lawn_options_info(),
                                                 Robot_api.Get_lawn_options_alternative_info()), false);
        }

        public static void Get_operation_log_data()
        {
            Publish(new OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(),
                                                  Robot_api.Get_battery_run_time_log_table()), false);
        }

        public static bool Send_lawn_options_data(LawnOptionsInfo lawn_options_info)
        {
            // This overload and the next both forward to Robot_api and return its success flag
            // unchanged.
            return Robot_api.Send_lawn_options_info(lawn_options_info);
        }

        public static bool Send_lawn_options_data(LawnOptionsAlternativeInfo lawn_options_alt_info)
        {
            return Robot_api.Send_lawn_options_info(lawn_options_alt_info);
        }

        public static bool Save_user_setting()
        {
            try
            {
                // Each user setting takes its value from the EEPROM parameter whose Parameter_id
                // equals the setting's Param_index. Any exception ends the loop, is logged, and
                // returns false; entries copied before it keep their new values.
                for (int setting_index = 0; setting_index < User_settings_dictionary.Count(); setting_index++)
                {
                    User_settings_dictionary[setting_index].Param_value =
                        Eeprom_param_values.Find(eeprom => eeprom.Parameter_id == User_settings_dictionary[setting_index].Param_index).Parameter_value;
                }
                return true;
            }
            catch (Exception e)
            {
                Catch_exception(e, "Save_user_setting");
                return false;
            }
        }

        #endregion

        #region INTERNAL API

        private static bool Find_robot_configuration()
        {
            // Nothing happens unless the version table is loaded and a robot is connected.
            if (Software_version_table != null && Robot_info.Is_connected)
            {
                try
                {
                    // The first table entry with the robot's type hash code and a
                    // Mainboard_versions list containing the board's version wins.
                    var robot_software_version = Software_version_table.Find(software_version => software_version.Robot_type == Robot_info.Robot_type.GetHashCode()
                                                                                    && software_version.Mainboard_versions.Contains(Robot_info.Mainboard_version));

                    // The configuration is replaced only when a matching entry with a
                    // configuration exists. The event is still published, and true returned, when
                    // none matches, so the event may carry the previous configuration.
                    if (robot_software_version != null && robot_software_version.Configuration != null)
                        Robot_info.Robot_configuration = robot_software_version.Configuration;
                    Publish(new RobotConfigurationEvent(Robot_info.Robot_type, Robot_info.Robot_configuration), false);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Get_testing_param_to_change task is used to serialize the parameters for testing a specific api message
        /// </summary>
        /// <param name="api_message_id">The api message ID to serialize</param>
        /// <param name="Selected_api_message">The Selected_api_message class</param>
        public static string Get_testing_param_to_change(int api_message_id, ApiMessageCommandType Selected_api_message)
        {
            // One DBComplexStringParse is built per parameter: range1 holds the byte offsets and
            // range2 holds the byte values. For Byte, Short and Long parameters the offsets are
            // [0], [1,2] and [3,4,5,6].
            List<DBComplexStringParse> result = new List<DBComplexStringParse>();
            DBComplexStringParse parameter_bytes;
            int index = 0;
            foreach (ApiMessageParameterType parameter in Selected_api_message.Parameters)
            {
                parameter_bytes = new DBComplexStringParse();
                switch (parameter.Type)
                {
                    // A Byte parameter takes one offset and stores Calculated_value directly.
                    case ApiMessageParameterType.ParameterType.Byte:
                        parameter_bytes.range1.Add(index);
                        parameter_bytes.range2.Add(parameter.Calculated_value);
                        index++;
                        break;
                    case ApiMessageParameterType.ParameterType.Short:
                        for (int k = 0; k < 2; k++)
                        {
                            parameter_bytes.range1.Add(index);
                            index++;
                        }
                        // A Short parameter is narrowed to Int16 and split into two bytes in the
                        // order Convert_short_value_to_byte_array returns them.
                        byte[] short_array = GlobalFunctions.Convert_short_value_to_byte_array((Int16)parameter.Calculated_value);
                        parameter_bytes.range2.Add(short_array[0]);
                        parameter_bytes.range2.Add(short_array[1]);
                        break;
                    case ApiMessageParameterType.ParameterType.Long:
                        for (int k = 0; k < 4; k++)
                        {
                            parameter_bytes.range1.Add(index);
                            index++;
                        }
                        // A Long parameter is cast to UInt32 and split into four bytes, the same
                        // conversion Robot_api_message uses for Eeprom_param_set.
                        byte[] long_array = GlobalFunctions.Convert_long_value_to_byte_array((UInt32)parameter.Calculated_value);
                        parameter_bytes.range2.Add(long_array[0]);
                        parameter_bytes.range2.Add(long_array[1]);
                        parameter_bytes.range2.Add(long_array[2]);
                        parameter_bytes.range2.Add(long_array[3]);
                        break;
                    // An unknown type still adds an empty entry but does not advance index, so
                    // later offsets are not shifted.
                    default:
                        break;
                }
                result.Add(parameter_bytes);
            }
            return GlobalFunctions.Convert_db_complex_list_to_string(result);
        }

        #endregion

        #region Tasks

        /// <summary>
        /// Connection_handler task is used to search for new robot and call to the robot connection API
        /// </summary>
        private static void Connection_handler()
        {
            while (true)
            {
                // The thread blocks here for as long as the pause event is unset.
                Robot_connection_thread_pause_event.WaitOne(Timeout.Infinite);
                // A requested delay is used once and then cleared, so it holds back only the next
                // pass.
                Thread.Sleep(Robot_connection_thread_delay_time);
                Robot_connection_thread_delay_time = 0;

                // Search mode probes every device for a robot; connected mode runs the periodic
                // jobs below.
                if (Search_robot_enable)
                {
                    foreach (DeviceTypeAPI device in Devices)
                    {
                        if (device == null)
                        {
                            continue;
                        }

                        switch (device.Connection_type)
                        {
                            case ConnectionType.Serial_port:
                            case ConnectionType.Usb:
                                // In all_ports mode the port list is refreshed on each pass before
                                // probing.
                                if (Search_mode == SearchRobotComPortMode.all_ports)
                                {
                                    Get_Comport_list();
                                }

                                foreach (string com_port in Search_robot_com_ports)
                                {
                                    try
                                    {
                                        // When a robot is found, searching narrows to that single
                                        // port for later passes, and communication starts. The
                                        // break leaves only the port loop; the device loop goes
                                        // on.
                                        RobotType robot_type = Robot_api.Find_robot(com_port);
                                        if (robot_type != RobotType.None)
                                        {
                                            Search_mode = SearchRobotComPortMode.singel_port;
                                            Search_robot_com_ports = new List<string> { com_port };
                                            Set_robot_type(robot_type, com_port);
                                            Start_robot_communication();
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A probe exception resets the robot type and connection
                                        // state and keeps searching, so the next port is tried.
                                        Set_robot_type(RobotType.None);
                                        Search_robot_enable = true;
                                        Robot_info.Is_connected = false;
                                        Catch_exception(ex, "Connection_handler");
                                    }
                                }
                                break;
                            case ConnectionType.Http_client:
                                try
                                {
                                    // An HTTP device is probed with an empty address. On success,
                                    // searching stops, and the connection check, sleep counter
                                    // reset, telemetry request and settings fetch run in that
                                    // order, with a 30 ms pause before the fetch.
                                    RobotType robot_type = Robot_api.Find_robot(String.Empty);
                                    if (robot_type != RobotType.None)
                                    {
                                        Set_robot_type(robot_type);
                                        Search_robot_enable = false;
                                        Robot_check_connection(true, -1);
                                        Robot_reset_sleep_counter(true, 0);
                                        Robot_api.Robot_get_telemetry();
                                        System.Threading.Thread.Sleep(30);
                                        Get_robot_settings(2000, 2000);
                                        Robot_get_setting_enable = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Set_robot_type(RobotType.None);
                                    Search_robot_enable = true;
                                    Robot_info.Is_connected = false;
                                    Catch_exception(ex, "Connection_handler");
                                }
                                break;

                            case ConnectionType.Ble:
                                // BLE probing runs only when the current communication device is a
                                // BLE instance and a device has been selected.
                                BLE ble_port = Robot_api.Communication_device as BLE;
                                if (ble_port == null) break;

                                if (Ble_selected_device != String.Empty)
                                {
                                    RobotType robot_type = Robot_api.Find_robot(Ble_selected_device);
                                    System.Threading.Thread.Sleep(150);
                                    if (robot_type != RobotType.None)
                                    {
                                        // A found BLE robot is registered with the fixed port name
                                        // COM101. It then gets an audible test command by type
                                        // before communication starts: a beep for RS and RC, and
                                        // an audio test with bytes 8 and 6 for the others.
                                        Set_robot_type(robot_type, "COM101");
                                        switch (Robot_info.Robot_type)
                                        {
                                            case RobotType.None:
                                                break;

                                            case RobotType.RS_robot:
                                            case RobotType.RC_robot:
                                                Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", "final_test_beep"), new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                                                break;
                                            case RobotType.RT_robot:
                                            case RobotType.RX_robot:
                                            case RobotType.RK_robot:
                                                Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", "audio_test"), new List<byte>() { 8, 6 }, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                                                break;

                                            default:
                                                break;
                                        }
                                        Start_robot_communication();
                                    }
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // Each job runs when its flag is set and its stopwatch has passed its
                    // interval. The stopwatch restarts before the work, so a telemetry interval of
                    // 1000 means at most one request about every 1000 ms, with 25 ms granularity.
                    if (Robot_telemetry_enable &&
                        telemetry_connection_stopwatch.ElapsedMilliseconds >= Robot_telemetry_time)
                    {
                        telemetry_connection_stopwatch.Restart();
                        Get_robot_telemetry();
                    }

                    if (Robot_analog_data_enable &&
                        analog_reading_connection_stopwatch.ElapsedMilliseconds >= Robot_analog_data_time)
                    {
                        analog_reading_connection_stopwatch.Restart();
                        Get_robot_analog_data();
                    }

                    if (Robot_connection_enable &&
                        check_connection_stopwatch.ElapsedMilliseconds >= Robot_Check_connection_time)
                    {
                        check_connection_stopwatch.Restart();
                        // A None type from the check means the connection is lost;
                        // Robot_lost_connection handles the rest.
                        if (Robot_get_type(true, Robot_Check_connection_time) == RobotType.None)
                        {
                            Robot_lost_connection();
                        }
                    }

                    if (Robot_connector_keep_alive_enable &&
                       keep_alive_connector_connection_stopwatch.ElapsedMilliseconds >= Robot_connector_keep_alive_time)
                    {
                        keep_alive_connector_connection_stopwatch.Restart();
                        Robot_api.Robot_connector_keep_alive(0);
                    }

                    // The sleep counter is reset only while sleep mode is off. Each reset is
                    // logged with the battery state read from telemetry.
                    if (!Robot_sleep_mode_enable && Robot_reset_sleep_counter_enable &&
                        reset_sleep_counter_stopwatch.ElapsedMilliseconds >= Robot_reset_sleep_counter_time)
                    {
                        reset_sleep_counter_stopwatch.Restart();
                        Robot_api.Robot_reset_sleep_counter(0);
                        Add_line_to_log_file("Reset Sleep Counter", "Sleep Counter - " + Robot_reset_sleep_counter_time.ToString()
                                + ", battery State - " + Get_robot_telemetry_by_index(Get_index_of_enum_value("TelemetryIndex", "battery_state"), true).ToString());
                    }

                    if (Robot_get_messages_enable &&
                        get_robot_messages_stopwatch.ElapsedMilliseconds >= Robot_get_messages_time)
                    {
                        get_robot_messages_stopwatch.Restart();
                        Robot_api.Robot_get_user_messages();
                    }
                }

                //try to rebuild netwrok communication
                if (!Network_connection && Work_offline &&
                    Renew_network_communication_stopwatch.ElapsedMilliseconds >= RENEW_COMMUNICATION_TIME_INTERVAL)
                {
                    // This runs in both search and connected mode. Once per
                    // RENEW_COMMUNICATION_TIME_INTERVAL, while offline, the shared retry counter
                    // is zeroed and the background handler is woken.
                    Renew_network_communication_stopwatch.Restart();
                    Renew_communication_retry = 0;
                    Robot_background_thread_pause_event.Set();
                }

                // This pause sets the loop's tick: no job can run more often than about every 25
                // ms.
                Thread.Sleep(25);
            }
        }

        public static async void Background_tasks_handler()
        {
            while (true)
            {
                await Task.Delay(10);
                // WaitOne blocks here until Connection_handler sets the event.
                Robot_background_thread_pause_event.WaitOne(System.Threading.Timeout.Infinite);
                // Each wake runs up to 12 rounds of 5 s, about a minute. Connection_handler may
                // zero the shared counter meanwhile, which lengthens the run.
                while (Renew_communication_retry < 12)
                {
                    Run_background_thread_states();
                    await Task.Delay(5000);
                    Renew_communication_retry +=1;
                    // Network_connection becomes true as soon as Server_setup has supplied a
                    // non-empty folder path, which stops Connection_handler from waking this loop
                    // again.
                    Network_connection = Application_local_folder_path != String.Empty;
                    // A server sync is attempted only in offline mode when either no user is
                    // logged in or no robot type is known.
                    if (Work_offline &&
                        (User_table.Login_name == null
                        || User_table.Login_name == String.Empty
                        || Robot_info.Robot_type == RobotType.None))
                    {
                        try
                        {
                            // The main database connection is opened only when no robot type is
                            // known.
                            if (Robot_info.Robot_type == RobotType.None)
                                Main_database_start_connection();

                            Get_data_from_server_database(API.Database.DataBaseSyncOption.all);
                            Application_local_folder_path = API.API.Server_setup();
                            Get_tips_table();
                        }
                        catch (Exception ex)
                        {
                            Catch_exception(ex, "Background_tasks_handler");
                        }
                    }
                }
                // The counter is zeroed and the event reset, so the next WaitOne blocks until
                // Connection_handler signals again.
                Renew_communication_retry = 0;
                Robot_background_thread_pause_event.Reset();
            }
        }
        #endregion
    }
}
