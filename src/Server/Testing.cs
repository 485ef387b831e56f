/*
 * Runs a scripted test, made of commands grouped into numbered loops, against a robot or bench
 * device, and grades the answers. Start_test stores the test and token, Test_init resets it and
 * picks the first command, and Test_perform then loops. Test_command_perform sends a command,
 * Get_command_results samples its parameters and Analyze_command_results grades them.
 * Handle_diagnostic_find_next_command then picks the next command or calls Finish_diagnostic_test,
 * which ends the run or starts another loop or cycle. All state sits in static fields shared with
 * nested sub tests and with callbacks such as User_response_ready and the BIT handlers, which the
 * wait loops poll through Manager flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Server.Events;


namespace Server
{
    /// <summary>
    /// Every member is static, so only one run, together with the sub tests it nests, can use these
    /// fields at a time; a second Start_test would overwrite Current_test and the stopwatches of
    /// the first.
    /// </summary>
    public static class Testing
    {
        #region Variables
        /// <summary>
        /// Set from Manager.Robot_api by Set_Device_under_test on each Start_test; the
        /// null-conditional calls in Test_perform and Waiting_for_user_resonse let those paths go
        /// on when no robot object is set.
        /// </summary>
        private static RobotAPI Robot_api;
        /// <summary>
        /// Marks the end of a loop. Pass_next_command is an int and is compared with it directly,
        /// while Fail_next_command is text and is compared with "-1".
        /// </summary>
        public const int TEST_END_SIGN = -1;
        /// <summary>
        /// The test whose commands are being run. A Sub_test command swaps in the sub test for the
        /// length of its run and puts the outer test back afterwards, so every method works on
        /// whichever test is active.
        /// </summary>
        private static GlobalVariables.Test Current_test;
        /// <summary>
        /// Set by Test_init to the test it prepared. Finish_diagnostic_test starts each new cycle
        /// from it, and Update_test_tree reads its Show_in_tests flag even while a sub test is
        /// current.
        /// </summary>
        private static GlobalVariables.Test First_diagnostic_test;
        /// <summary>
        /// Written with the command's Api_message_type when a BIT command is sent and with
        /// bit.Bit_id when a BIT result arrives.
        /// </summary>
        private static int Current_bit_test_id;
        /// <summary>
        /// The button from the last User_response_ready call; User_message and User_question
        /// commands store it as their result and pass only when it equals the command's
        /// Ok_button_text.
        /// </summary>
        private static GlobalVariables.DialogsUserButton User_selected_button;
        /// <summary>
        /// Set by User_response_ready when the operator presses Cancel on a command whose
        /// Is_cancel_button_stop_test is set. The wait loops poll it and drop their flags,
        /// resampling stops, and the test and command states become Canceled. Test_init and a
        /// Canceled finish clear it.
        /// </summary>
        public static bool Test_canceled;
        /// <summary>
        /// BIT verdict written by both BIT result handlers and by Waiting_for_bit_result on
        /// timeout; for Bit commands Analyze_command_results grades on it instead of on the sampled
        /// value.
        /// </summary>
        public static bool Bit_test_pass;
        /// <summary>
        /// Raised by Run_bit_internal_command and acted on, then cleared, by the
        /// Waiting_for_bit_result loop, which checks it every 50 ms.
        /// </summary>
        public static bool Execute_bit_internal_command;
        /// <summary>
        /// The user message that Run_bit_internal_command chose or merged; Waiting_for_bit_result
        /// reads its Internal_command_id, Show_message, text, image and buttons.
        /// </summary>
        public static GlobalVariables.BITUserMessage Current_bit_user_message;
        public static string System_failure;
        /// <summary>
        /// Values saved by Save_configuration_parameter commands, keyed by the command's Parameters
        /// text; Test_init replaces the dictionary, so saved values last one cycle.
        /// </summary>
        private static Dictionary<string, object> Configuration_parameters;
        /// <summary>
        /// Request for the active production procedure: Test_command_perform creates it,
        /// Production_procedure_end replaces it with the finished request, and Get_command_results
        /// reads its result.
        /// </summary>
        public static GlobalVariables.ProductionProcedures Production_procedures;

        private static Dictionary<int, int> Programming_result;
        /// <summary>
        /// Spans every cycle of a run. Start_test creates and starts it, and Finish_diagnostic_test
        /// compares it with Required_time before starting another Normal cycle.
        /// </summary>
        private static Stopwatch Total_test_time = new Stopwatch();
        /// <summary>
        /// Times one loop: Test_init replaces it, a finished loop restarts it, and
        /// Finish_diagnostic_test copies its Elapsed into Test_run_time.
        /// </summary>
        private static Stopwatch Test_time = new Stopwatch();
        /// <summary>
        /// Restarted for each command by Test_perform and stopped after each parameter;
        /// Get_command_results compares it with each Sampling_timeout and stores it as
        /// Response_time.
        /// </summary>
        private static Stopwatch Response_time_stopwatch = new Stopwatch();
        /// <summary>
        /// Whether the last send got an answer. Test_command_perform sets it and
        /// Get_command_results and Analyze_command_results read it later, so any nested send in
        /// between changes what they see.
        /// </summary>
        private static bool Get_response;
        /// <summary>
        /// True while a Sub_test command's nested Test_perform runs; Send_test_message_event then
        /// publishes with the test state shown as InProgress.
        /// </summary>
        private static bool Is_sub_test;
        /// <summary>
        /// Holds the token passed to Start_test; before that it is the default token, which never
        /// reports cancellation, so every ThrowIfCancellationRequested is a no-op.
        /// </summary>
        private static CancellationToken Cancellation_token;
        /// <summary>
        /// The parameter currently being sampled, set by Get_command_results;
        /// Diagnostic_bit_result_handler writes the BIT output values into it.
        /// </summary>
        private static GlobalVariables.TestCommandParam Current_command_result;
        #endregion
        /// <summary>
        /// Prepares the shared state before first use, including the global BIT message list that
        /// Waiting_for_bit_result and the handlers add to.
        /// </summary>
        static Testing()
        {
            GlobalVariables.Bit_errors_messages = new List<string>();
            
            Test_canceled = false;
            System_failure = "";
            Current_bit_test_id = 0;
            Current_test = new GlobalVariables.Test();
            Bit_test_pass = false;
            Execute_bit_internal_command = false;
            Configuration_parameters = new Dictionary<string, object>();
            Programming_result = new Dictionary<int, int>();
            Get_response = false;
            Is_sub_test = false;
            Cancellation_token = default(CancellationToken);
        }
        /// <summary>
        /// Only the Robot device type is stored; for any other type Robot_api keeps its previous
        /// value. The cast throws if the object passed isn't a RobotAPI.
        /// </summary>
        public static void Set_Device_under_test(DeviceTypeAPI tested_robot, GlobalVariables.DeviceType deviceType)
        {
            switch(deviceType)
            {
                case GlobalVariables.DeviceType.Robot:
                    Robot_api = (RobotAPI)tested_robot;
                    break;
            }
        }
        /// <summary>
        /// With no command id, the command with the smallest Command_id of the loop. An absent match
        /// makes FindIndex return -1 and the indexer throw.
        /// </summary>
        public static GlobalVariables.TestCommand Find_first_command(int loop_id, int? command_id = null)
        {
            int command_index;
            if (command_id != null)
            {
                command_index = Current_test.Test_commands.FindIndex(command => command.Command_id == command_id && command.Loop_id == loop_id);
            }
            else
            {
                // The minimum is recomputed for every element FindIndex tests. With loop 2 holding
                // commands 5, 3 and 9, the command with id 3 is returned.
                command_index = Current_test.Test_commands.FindIndex(command => command.Command_id == Current_test.Test_commands.Where(loop_command => loop_command.Loop_id == loop_id).Min(loop_command => loop_command.Command_id) && command.Loop_id == loop_id);
            }
            return Current_test.Test_commands[command_index];
        }
        /// <summary>
        /// Resets each command to Init and blanks each parameter's value and response time. Values
        /// become empty strings rather than null, and Result_string and Result_state are left as
        /// they were; Test_perform blanks Result_string of the shown parameter before each send.
        /// </summary>
        public static void Clear_results(GlobalVariables.Test test)
        {
            foreach (var command in test.Test_commands)
            {
                command.Command_state = GlobalVariables.TestState.Init;
                foreach (var result in command.Test_param_list)
                {
                    result.Result_values = "";
                    result.Response_time = "";
                }
            }
        }
        /// <summary>
        /// Prepares the current test for a new cycle and selects its first command. Start_test
        /// calls it on the caller's thread, so the 150 ms sleep below delays Start_test itself;
        /// Finish_diagnostic_test calls it again for every new Normal cycle.
        /// </summary>
        public static void Test_init()
        {
            Test_time = new Stopwatch();
            Test_time.Start();
            Current_test.Loop_index = 1;
            Current_test.Cycle_index = 1;
            Current_test.Test_run_time = new TimeSpan();
            // For 150 ms the test reads Canceled. Test_perform's loop runs only while the state is
            // InProgress and Update_test_tree returns early on Canceled, so either would stop or
            // skip work on this test during the pause.
            Current_test.Test_state = GlobalVariables.TestState.Canceled;
            Thread.Sleep(150);
            Current_test.Test_state = GlobalVariables.TestState.InProgress;
            Test_canceled = false;
            System_failure = string.Empty;
            // A fresh dictionary per cycle, so a key saved in the previous cycle can be saved
            // again without Add throwing.
            Configuration_parameters = new Dictionary<string, dynamic>();
            Clear_results(Current_test);
            // Start_from and Single_command begin at Start_command in Start_loop while Loop_index
            // stays 1; every other mode begins at the lowest command id of loop 1.
            if (Current_test.Test_mode == GlobalVariables.TestMode.Start_from || Current_test.Test_mode == GlobalVariables.TestMode.Single_command)
            {
                Current_test.Current_command = Find_first_command(Current_test.Start_loop, Current_test.Start_command);
            }
            else
            {
                Current_test.Current_command = Find_first_command(Current_test.Loop_index);
            }
            // Drops any procedure request left from the previous cycle.
            Production_procedures = new GlobalVariables.ProductionProcedures();
            Current_test.Test_state = GlobalVariables.TestState.InProgress;
            // Kept so that later cycles restart from this test even after sub tests have changed
            // Current_test.
            First_diagnostic_test = Current_test;
            // Robot temperature and battery voltage are read once per cycle and attached to the
            // test.
            Get_test_parameter();
            // From Start_test this exception reaches Start_test's caller before Test_perform
            // starts; from Finish_diagnostic_test, that method's catch absorbs it.
            Cancellation_token.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// Entry point of a run. The robot from Manager becomes the device, the total stopwatch
        /// starts, and the token is stored before its first check so every later loop sees it. The
        /// result is the test state when Test_perform's loop ends, or Unknown when an exception,
        /// cancellation included, escaped it.
        /// </summary>
        public static async Task<GlobalVariables.TestState> Start_test(GlobalVariables.Test test, CancellationToken cancellation_token = default(CancellationToken))
        {
            Set_Device_under_test(Manager.Robot_api, GlobalVariables.DeviceType.Robot);
            Total_test_time = new Stopwatch();
            Total_test_time.Start();
            Cancellation_token = cancellation_token;
            Cancellation_token.ThrowIfCancellationRequested();
            Current_test = test;
            Test_init();
            // Task.Run unwraps the async lambda's task, so the command loop runs on the thread
            // pool and the awaited value is Test_perform's TestState.
            return await Task.Run(() => Test_perform());
        }

        /// <summary>
        /// Runs commands of Current_test until its state leaves InProgress, which
        /// Finish_diagnostic_test brings about at the end of the last loop or cycle, or until
        /// Single_command mode has run one command. Each pass shows the command as running, sends
        /// and samples it when enabled, grades and publishes it, moves to the next command and
        /// pauses. It also runs nested for Sub_test commands, sharing every static field with the
        /// outer run.
        /// </summary>
        private static async Task<GlobalVariables.TestState> Test_perform()
        {
            try
            {
                // The same call repeats every 20 ms while an operator dialog is open.
                Robot_api?.Robot_reset_sleep_counter(0);
                while (Current_test.Test_state == GlobalVariables.TestState.InProgress)
                {
                    Cancellation_token.ThrowIfCancellationRequested();
                    // Only the parameter shown last is blanked; the others keep their values until
                    // Get_command_results overwrites them.
                    Current_test.Current_command.Current_param.Result_values = "";
                    Current_test.Current_command.Current_param.Response_time = "";
                    Current_test.Current_command.Current_param.Result_string = "";
                    Current_test.Current_command.Command_state = GlobalVariables.TestState.InProgress;
                    Manager.Publish(new UpdateTestResultEvent(Current_test, Current_test.Current_command, Current_test.Current_command.Current_param), true);
                    Update_test_tree(Current_test.Current_command);
                    // Read now because Handle_diagnostic_find_next_command replaces
                    // Current_command; the pause at the end of the pass uses the finished
                    // command's Delay.
                    var command_sleep = Current_test.Current_command.Delay;
                    // Restarted once per command, so the time spent sending counts toward the
                    // first parameter's Sampling_timeout, and each later parameter continues from
                    // where the previous one stopped. With two parameters, if the first took 300
                    // ms, the second has about 700 ms of a 1000 ms timeout left.
                    Response_time_stopwatch.Restart();
                    if (Current_test.Current_command.Command_enable)
                    {
                        await Test_command_perform(Current_test.Current_command);
                        // Test_command_perform and Get_command_results swallow every exception,
                        // cancellation included, so these checks are what stop the run when the
                        // token is canceled.
                        Cancellation_token.ThrowIfCancellationRequested();
                        await Get_command_results(Current_test.Current_command);
                        Cancellation_token.ThrowIfCancellationRequested();
                        Current_test.Current_command.Command_performed = true;
                    }
                    else
                    {
                        // A disabled command is never sent; Analyze_command_results returns early
                        // on Skip and the next-command step follows its Skip path.
                        Current_test.Current_command.Command_state = GlobalVariables.TestState.Skip;
                    }
                    Analyze_command_results(Current_test.Current_command);
                    Update_test_tree(Current_test.Current_command, true);
                    Manager.Publish(new UpdateTestResultEvent(Current_test, Current_test.Current_command, Current_test.Current_command.Current_param), true);
                    // Single_command mode stops after this command without choosing a next one, so
                    // the returned state is normally still InProgress.
                    if (Current_test.Test_mode == GlobalVariables.TestMode.Single_command)
                    {
                        break;
                    }
                    await Handle_diagnostic_find_next_command(Current_test.Current_command);

                    // By now Current_command is the next command, so the pause happens only when
                    // that next command is enabled, and it lasts the finished command's Delay.
                    if(Current_test.Current_command.Command_enable)
                    await Task.Delay(command_sleep);
                }
                // One last event for the command that ended the run.
                Manager.Publish(new UpdateTestResultEvent(Current_test, Current_test.Current_command, Current_test.Current_command.Current_param), true);
                return Current_test.Test_state;
            }
            catch (Exception exc)
            {
                // A cancellation through the token lands here too and yields Unknown rather than
                // Canceled; the Canceled state comes through Test_canceled instead.
                Manager.Catch_exception(exc);
                return GlobalVariables.TestState.Unknown;
            }
        }

        /// <summary>
        /// Copies two robot telemetry readings into Manager.Robot_info and attaches that object to
        /// the current test.
        /// </summary>
        private static void Get_test_parameter()
        {
            // A run without a robot (bench devices only) goes on without these values.
            try
            {
                // Each telemetry index is looked up by its enum name; the ambient temperature is
                // taken from the mainboard reading and cast to int.
                Manager.Robot_info.Ambient_temperature = (int)Manager.Get_robot_telemetry_by_index(
                    Manager.Get_index_of_enum_value("TelemetryIndex", "mainboard_temperature", ""), true);
                Manager.Robot_info.Battery_voltage = (int)Manager.Get_robot_telemetry_by_index(
                        Manager.Get_index_of_enum_value("TelemetryIndex", "battery_voltage", ""), false);
            }
            catch (Exception exc)
            {
                Manager.Catch_exception(exc, "Get_test_parameter");
            }
            // Runs even when a reading failed, so the test then gets whatever Robot_info already
            // held.
            Current_test.Robot_info = Manager.Robot_info;
        }

        /// <summary>
        /// Sends one command to its device, retrying up to Max_communication_retry times until
        /// Get_response becomes true. Answers aren't read here: the method leaves Get_response, a
        /// pending BIT or production procedure, or a saved value for Get_command_results to
        /// collect. It is re-entered for internal commands, for resampling and from the BIT wait,
        /// and it swallows every exception.
        /// </summary>
        private static async Task Test_command_perform(GlobalVariables.TestCommand command, bool show_user_message = true)
        {
            try
            {
                // With Max_communication_retry 0 or less the loop below never runs, Get_response
                // stays false and every parameter ends without a value, which fails the command.
                int communication_retry_number = command.Max_communication_retry;

                // The command's dialog comes first and, when it has a button, blocks until the
                // operator answers; production procedures carry their message inside the procedure
                // request instead.
                if (show_user_message && !(command.Command_function == GlobalVariables.CommandFunctions.Production_procedures))
                {
                    await Send_test_message_event(command.User_message, command.Image_path, command.Ok_button_text, command.Cancel_button_text);
                }
                // Cleared before sending so a true left by an earlier command can't end the retry
                // loop early.
                Get_response = false;
                // Branches that set Get_response true whatever the device says, such as Sub_test,
                // user dialogs and Bit, run once; the others repeat while no answer comes. With
                // Max_communication_retry 3 and a silent device, Telemetry_send is called three
                // times.
                while (!Get_response && communication_retry_number > 0)
                {
                    // Robot and any device type not listed further down share the robot branch.
                    switch (command.Device_type.Device_type)
                    {
                        case GlobalVariables.DeviceType.Robot:
                        default:
                            switch (command.Command_function)
                            {
                                // The sub test runs to its end inside this call on the same static
                                // fields; Current_test is swapped for it and restored afterwards,
                                // and its final state becomes the command's result.
                                case GlobalVariables.CommandFunctions.Sub_test:
                                    Get_response = true;
                                    Is_sub_test = true;
                                    await Check_for_internal_command(command);
                                    var original_test = Current_test;
                                    // The sub test is found in the global test list by
                                    // Internal_test_id and always starts at loop 1 with its lowest
                                    // command id, whatever the outer test's mode.
                                    Current_test = GlobalVariables.Test_list.Find(test => test.Test_id == command.Internal_test_id);
                                    Current_test.Loop_index = 1;
                                    Current_test.Current_command = Find_first_command(1);
                                    Current_test.Test_state = GlobalVariables.TestState.InProgress;
                                    var internal_test_result = await Test_perform();
                                    // The sub test's finish stopped the shared Test_time.
                                    Test_time.Start();
                                    command.Internal_test_result = internal_test_result;
                                    Is_sub_test = false;
                                    Current_test = original_test;
                                    break;
                                // The dialog was already shown and answered above; the pressed
                                // button is read later from User_selected_button.
                                case GlobalVariables.CommandFunctions.User_message:
                                case GlobalVariables.CommandFunctions.User_question:
                                    Get_response = true;
                                    await Check_for_internal_command(command);
                                    break;
                                case GlobalVariables.CommandFunctions.Api:
                                    // Get_api_message_id turns the command's numeric id and device
                                    // type into a name, and the names below choose how parameters
                                    // are built and sent.
                                    switch (Manager.Get_api_message_id(command.Api_message_id, command.Device_type.Device_type))
                                    {
                                        // Parameters become a map from index to value text for
                                        // Bit_send; only this branch doubles every '-' in the text
                                        // before parsing. Each range pairs range1[i] with
                                        // range2[i], and an index given twice makes Add throw,
                                        // which ends the method.
                                        case "Bit":
                                            Dictionary<int, string> parameter_to_change = null;
                                            List<GlobalVariables.DBComplexStringParse> db_complex_string = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters.Replace("-","--"));
                                            if (db_complex_string.Count > 0)
                                            {
                                                parameter_to_change = new Dictionary<int, string>();
                                                foreach (GlobalVariables.DBComplexStringParse range in db_complex_string)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                    {
                                                        parameter_to_change.Add(range.range1[i], range.range2[i].ToString());
                                                    }
                                                }
                                            }
                                            Current_bit_test_id = command.Api_message_type;
                                            // Raised before Bit_send, so
                                            // Diagnostic_bit_result_handler clearing it on a reply
                                            // can't be undone by a later assignment;
                                            // Waiting_for_bit_result polls it.
                                            Manager.Wait_for_bit_result = true;
                                            command.Bit_results = new GlobalVariables.BIT();
                                            Manager.Bit_send(command.Device_type, command.Sub_api_message_type,command.Api_message_type, parameter_to_change, false, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
                                            await Check_for_internal_command(command);
                                            // Set regardless of Bit_send's outcome, so the retry
                                            // loop runs once; the BIT answer is awaited in
                                            // Get_command_results through Waiting_for_bit_result.
                                            Get_response = true;
                                            break;
                                        case "Telemetry":
                                            await Check_for_internal_command(command);
                                            // Telemetry is requested here and read per parameter
                                            // by Get_command_results.
                                            Get_response = Manager.Telemetry_send(command.Device_type, false, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
                                            break;
                                        case "Miscellaneous":
                                            // Stays null when Parameters parses to no ranges, so
                                            // Miscellaneous_send then receives null rather than an
                                            // empty list.
                                            List<byte> parameters = null;
                                            List<GlobalVariables.DBComplexStringParse> complex_string = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (complex_string.Count > 0)
                                            {
                                                parameters = new List<byte>();
                                                foreach (GlobalVariables.DBComplexStringParse range in complex_string)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                    {
                                                        parameters.Add((byte)range.range2[i]);
                                                    }
                                                }
                                            }
                                            await Check_for_internal_command(command);
                                            Get_response = Manager.Miscellaneous_send(command.Device_type, command.Api_message_type, parameters, true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
                                            break;
                                        case "Eeprom_param_get":
                                        // Both variants send the same Eeprom_param_get request;
                                        // they differ only in which stored answer
                                        // Get_command_results reads.
                                        case "Eeprom_param_get_default":
                                            List<byte> parameters_get = null;
                                            List<GlobalVariables.DBComplexStringParse> db_complex_string_get = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_get.Count > 0)
                                            {
                                                parameters_get = new List<byte>();
                                                foreach (GlobalVariables.DBComplexStringParse range in db_complex_string_get)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                    {
                                                        parameters_get.Add((byte)range.range2[i]);
                                                    }
                                                }
                                            }
                                            await Check_for_internal_command(command);
                                            // The first two parameter bytes form the parameter
                                            // index, in whatever byte order
                                            // Convert_byte_array_to_ushort_value uses.
                                            var param_index = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters_get.ToArray(), 0);
                                            Get_response = Manager.Eeprom_param_get(command.Device_type, param_index, false, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
                                            break;
                                        case "Eeprom_string_get":
                                            // Nothing is sent in this step; the string is fetched
                                            // for each parameter by Get_command_results.
                                            await Check_for_internal_command(command);
                                            Get_response = true;
                                            break;
                                        case "Factory_default":
                                            List<byte> parameters_factory_default = new List<byte>();
                                            List<GlobalVariables.DBComplexStringParse> db_complex_string_factory_default = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_factory_default.Count > 0)
                                            {
                                                foreach (GlobalVariables.DBComplexStringParse range in db_complex_string_factory_default)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                    {
                                                        parameters_factory_default.Add((byte)range.range2[i]);
                                                    }
                                                }
                                            }
                                            await Check_for_internal_command(command);
                                            // Only the first parameter byte is sent (0, the user
                                            // default, without parameters). This call uses a
                                            // longer 3000 ms timeout, against the 500 ms used
                                            // elsewhere.
                                            Get_response = Manager.Factory_defualt(command.Device_type, parameters_factory_default.FirstOrDefault(), true, 3000);
                                            break;
                                        case "Eeprom_param_set":
                                            List<byte> parameters_set = new List<byte>();
                                            List<GlobalVariables.DBComplexStringParse> db_complex_string_set = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_set.Count > 0)
                                            {
                                                foreach (GlobalVariables.DBComplexStringParse range in db_complex_string_set)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                    {
                                                        parameters_set.Add((byte)range.range2[i]);
                                                    }
                                                }
                                            }
                                            await Check_for_internal_command(command);
                                            // Bytes 0–1 give the parameter index and bytes 2–3 the
                                            // value, read as an unsigned 16-bit number and widened
                                            // to uint, so values above 65535 can't be set this
                                            // way.
                                            param_index = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters_set.ToArray(), 0);
                                            var param_value = (uint) GlobalFunctions.Convert_byte_array_to_ushort_value(parameters_set.ToArray(), 2);
                                            Get_response = Manager.Eeprom_param_set(command.Device_type, param_index, param_value, true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
                                            break;
                                        case "Robot_configuration":
                                            // A type of 0 counts as no answer and leaves
                                            // Get_response false, so the type query is repeated on
                                            // the next pass.
                                            if((int)Robot_api.Robot_get_type(false, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE) != 0)
                                            {
                                                Get_response = true;
                                            }
                                            break;
                                        // Any other API name is sent as a raw message carrying the
                                        // parameter bytes.
                                        default:

                                            List<byte> parameters_default = new List<byte>();
                                            List<GlobalVariables.DBComplexStringParse> db_complex_string_default= GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                            if (db_complex_string_default.Count > 0)
                                            {
                                                foreach (GlobalVariables.DBComplexStringParse range in db_complex_string_default)
                                                {
                                                    for (int i = 0; i < range.range1.Count; i++)
                                                    {
                                                        parameters_default.Add((byte)range.range2[i]);
                                                    }
                                                }
                                            }
                                            await Check_for_internal_command(command);
                                            Get_response = Manager.Device_send_api_message(command.Device_type, command.Api_message_id, parameters_default, true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE);
                                            // A command that doesn't wait for a result counts as
                                            // answered even when the send reported failure.
                                            if (!command.Wait_for_result)
                                            {
                                                Get_response = true;
                                            }
                                            break;
                                    }
                                    break;
                                // Parameters is both the name of the EEPROM parameter to read and
                                // the key its value is saved under. If that key was saved earlier
                                // in the cycle, Add throws and ends the method with Get_response
                                // already true, so the earlier value stays.
                                case GlobalVariables.CommandFunctions.Save_configuration_parameter:
                                    {
                                        Get_response = true;
                                        var param_value = Get_configuration_param_value(command);
                                        Configuration_parameters.Add(command.Parameters, param_value);
                                    }
                                    break;
                                case GlobalVariables.CommandFunctions.Production_procedures:
                                    Production_procedures = new GlobalVariables.ProductionProcedures();
                                    // The procedure type is taken from Api_message_id.
                                    Production_procedures.Production_procedures_type = (GlobalVariables.ProductionProceduresType)command.Api_message_id;
                                    Production_procedures.user_message = command.User_message;
                                    switch (Production_procedures.Production_procedures_type)
                                    {
                                        // The request goes out through an event and a result is
                                        // marked as pending; Get_command_results waits for it, and
                                        // Production_procedure_end supplies the filled request.
                                        case GlobalVariables.ProductionProceduresType.Set_robot_params:
                                            Manager.Wait_for_production_procedure_result = true;
                                            Get_response = true;
                                            Manager.Publish(new ProductionProcedureTestEvent(Production_procedures), false);
                                            break;
                                        case GlobalVariables.ProductionProceduresType.Set_ble_name:
                                            Get_response = true;
                                            Manager.Robot_set_ble_name();
                                            break;
                                        // Programing sends nothing and leaves Get_response false,
                                        // so the retry loop repeats until Max_communication_retry
                                        // runs out and the parameters get no value.
                                        case GlobalVariables.ProductionProceduresType.Programing:
                                            break;
                                    }
                                    break;
                            }
                            break;
                        // Bench commands count as answered unless a garden or piston call below
                        // reports false; the parameter text is turned into bytes before any
                        // internal command runs.
                        case GlobalVariables.DeviceType.Ate:
                            Get_response = true;
                            List<byte> ate_parameters = new List<byte>();
                            List<GlobalVariables.DBComplexStringParse> ate_db_complex_string = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                            if (ate_db_complex_string.Count > 0)
                            {
                                foreach (GlobalVariables.DBComplexStringParse range in ate_db_complex_string)
                                {
                                    for (int i = 0; i < range.range1.Count; i++)
                                    {
                                        ate_parameters.Add((byte)range.range2[i]);
                                    }
                                }
                            }
                            await Check_for_internal_command(command);
                            switch (Manager.Get_api_message_id(command.Api_message_id, command.Device_type.Device_type))
                            {
                                case "Miscellaneous":
                                    switch ((AteAPI.MiscellaneousType)command.Api_message_type)
                                    {
                                        case AteAPI.MiscellaneousType.Ate_config_garden:
                                            // Bytes 0, 1 and 2 give the garden type, garden length
                                            // and wire thickness.
                                            AteAPI.GardenType garden_type = (AteAPI.GardenType)ate_parameters[0];
                                            AteAPI.GardenLength garden_length = (AteAPI.GardenLength)ate_parameters[1];
                                            AteAPI.WireThickness wire_thickness = (AteAPI.WireThickness)ate_parameters[2];
                                            Get_response = Manager.Set_garden_parameters(garden_type, garden_length, wire_thickness, true);
                                            break;
                                        case AteAPI.MiscellaneousType.Switch_pneumatic_pistons:
                                            AteAPI.PneumaticPistons pneumatic_piston = (AteAPI.PneumaticPistons)ate_parameters[0];
                                            // Byte 1 opens the pistons when nonzero and closes
                                            // them when 0.
                                            bool open = ate_parameters[1] == 0 ? false : true;
                                            Get_response = Manager.Switch_pneumatic_pistons(pneumatic_piston, open);
                                            break;
                                    }
                                    break;
                                case "drive_motor":
                                    // Byte 1 sets the left motor direction and byte 0 the right
                                    // one; bytes 2 and 3 are passed on as they are, and
                                    // Get_response stays true whatever Motor_parameters does.
                                    AteAPI.MotorDirection left_direction = (AteAPI.MotorDirection)ate_parameters[1];
                                    AteAPI.MotorDirection right_direction = (AteAPI.MotorDirection)ate_parameters[0];
                                    Manager.Motor_parameters(left_direction,right_direction,ate_parameters[2],ate_parameters[3]);
                                    break;
                            }
                            break;
                        // Docking station and GSM commands send nothing; Get_response stays false
                        // and the loop goes through all its retries.
                        case GlobalVariables.DeviceType.Docking_station:
                        case GlobalVariables.DeviceType.Gsm:
                            break;
                    }
                    communication_retry_number--;
                }

                // A Cancel pressed in any dialog above ends the test: the test and its current
                // command both become Canceled, which stops Test_perform's loop.
                if (Test_canceled)
                {
                    Current_test.Test_state = GlobalVariables.TestState.Canceled;
                    Current_test.Current_command.Command_state = GlobalVariables.TestState.Canceled;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parameters must name an entry of the EepromParameterId enumeration; its index, cast to
        /// short, selects the EEPROM value read from the robot. Analyze_command_results fails a
        /// stored value of -1.
        /// </summary>
        private static long Get_configuration_param_value(GlobalVariables.TestCommand command)
        {
            return Manager.Get_robot_eeprom_parameter_value_by_index(
                (short)Manager.Get_index_of_enum_value("EepromParameterId", command.Parameters, ""), false);
        }

        /// <summary>
        /// Fills each result parameter of a command in list order. For each one it waits
        /// Sampling_delay, reads the value that fits the device, function and API name, publishes
        /// it, and decides whether to sample again; a resample pauses for the command's Delay and
        /// sends the command again without its dialog. Each parameter's Sampling_timeout and
        /// Max_retry bound the resampling.
        /// </summary>
        private static async Task Get_command_results(GlobalVariables.TestCommand command)
        {
            try
            {
                // Baseline for Added_value telemetry, taken once per call and shared by all
                // parameters of the command. If the baseline reads 120 and Get_telemetry_result
                // later gives 150, the stored result is 30.
                long? first_measured_value = null;
                for (int i = 0; i < command.Test_param_list.Count(); i++)
                {
                    Current_command_result = command.Test_param_list[i];
                    // The previous parameter stopped the stopwatch; it runs on from there.
                    Response_time_stopwatch.Start();
                    // Counts every resample of this parameter, whichever rule asked for it, so
                    // time-based resamples also use up the Max_retry allowance.
                    var retry_counter = 0;
                    bool continue_sampling_condition = false;
                    do
                    {
                        Cancellation_token.ThrowIfCancellationRequested();
                        // The command is sent again before the next reading; Get_response is
                        // cleared first so only the new send decides whether an answer came.
                        if (continue_sampling_condition)
                        {
                            continue_sampling_condition = false;
                            Update_test_tree(command);
                            Get_response = false;
                            await Task.Delay(Current_test.Current_command.Delay);
                            await Test_command_perform(command, false);
                        }
                        // Sampling_delay is awaited before every reading, the first one included.
                        await Task.Delay(command.Test_param_list[i].Sampling_delay);
                        command.Test_param_list[i].Result_string = "";
                        if (Get_response)
                        {
                            switch (command.Device_type.Device_type)
                            {
                                case GlobalVariables.DeviceType.Robot:
                                default:
                                    switch (command.Command_function)
                                    {
                                        case GlobalVariables.CommandFunctions.Sub_test:
                                            // The sub test's final state is stored as the value.
                                            command.Test_param_list[i].Result_values = command.Internal_test_result;
                                            break;
                                        case GlobalVariables.CommandFunctions.User_message:
                                        case GlobalVariables.CommandFunctions.User_question:
                                            command.Test_param_list[i].Result_values = User_selected_button;
                                            break;
                                        case GlobalVariables.CommandFunctions.Api:
                                            switch (
                                                Manager.Get_api_message_id(command.Api_message_id,
                                                    command.Device_type.Device_type))
                                            {
                                                case "Bit":
                                                    // Only a command set to wait blocks here, until a
                                                    // BIT handler clears Wait_for_bit_result or
                                                    // Sampling_timeout ms pass, counted from the start
                                                    // of the wait. The value is the number of error
                                                    // messages, with each message on its own line in
                                                    // Result_string.
                                                    if (command.Wait_for_result)
                                                        await Waiting_for_bit_result(command.Test_param_list[i].Sampling_timeout);
                                                    command.Test_param_list[i].Result_values = GlobalVariables.Bit_errors_messages.Count();
                                                    foreach (string err in GlobalVariables.Bit_errors_messages)
                                                    {
                                                        command.Test_param_list[i].Result_string += err + Environment.NewLine;
                                                    }
                                                    break;
                                                case "Telemetry":
                                                    if (command.Test_param_list[i].Analize_function ==
                                                        GlobalVariables.ResultAnalizeFunction.Added_value)
                                                    {
                                                        if (first_measured_value == null)
                                                        {
                                                            first_measured_value =
                                                                Manager.Get_robot_telemetry_by_index(
                                                                    command.Test_param_list[i].Result_index, false);
                                                        }
                                                        command.Test_param_list[i].Result_values =
                                                            (Manager.Get_telemetry_result(command.Device_type,
                                                                 command.Test_param_list[i].Result_index)) -
                                                            first_measured_value;
                                                    }
                                                    else
                                                    {
                                                        // Other analysis functions store the reading as it
                                                        // is.
                                                        command.Test_param_list[i].Result_values =
                                                            Manager.Get_telemetry_result(command.Device_type,
                                                                command.Test_param_list[i].Result_index);
                                                    }
                                                    break;
                                                case "Miscellaneous":
                                                    command.Test_param_list[i].Result_values =
                                                        Manager.Get_miscellaneous_result(command.Device_type,
                                                            command.Test_param_list[i].Result_index);
                                                    break;
                                                
                                                case "A2d":
                                                    command.Test_param_list[i].Result_values =
                                                        Manager.Get_A2d_result(command.Device_type,
                                                            command.Test_param_list[i].Result_index);
                                                    break;
                                                case "Eeprom_param_get":
                                                    List<byte> parameters = null;
                                                    List<GlobalVariables.DBComplexStringParse> db_complex_string = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                                    if (db_complex_string.Count > 0)
                                                    {
                                                        parameters = new List<byte>();
                                                        foreach (GlobalVariables.DBComplexStringParse range in db_complex_string)
                                                        {
                                                            for (int j = 0; j < range.range1.Count; j++)
                                                            {
                                                                parameters.Add((byte)range.range2[j]);
                                                            }
                                                        }
                                                    }
                                                    var param_index = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters.ToArray(), 0);
                                                    // The answer holds the value read first.
                                                    command.Test_param_list[i].Result_values =
                                                        Manager.Get_eeprom_param_result(command.Device_type, 0);
                                                    break;
                                                case "Eeprom_string_get":
                                                    List<byte> parameters_get = null;
                                                    List<GlobalVariables.DBComplexStringParse> db_complex_string_get = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                                    if (db_complex_string_get.Count > 0)
                                                    {
                                                        parameters_get = new List<byte>();
                                                        foreach (GlobalVariables.DBComplexStringParse range in db_complex_string_get)
                                                        {
                                                            for (int j = 0; j < range.range1.Count; j++)
                                                            {
                                                                parameters_get.Add((byte)range.range2[j]);
                                                            }
                                                        }
                                                    }
                                                    // Bytes 0–1 of the parameters give the index of the
                                                    // EEPROM string to fetch.
                                                    param_index = GlobalFunctions.Convert_byte_array_to_ushort_value(parameters_get.ToArray(), 0);
                                                    command.Test_param_list[i].Result_values =
                                                        Manager.Eeprom_string_get(command.Device_type, param_index);
                                                    break;
                                                case "Eeprom_param_get_default":
                                                    List<byte> parameters_get_default = null;
                                                    List<GlobalVariables.DBComplexStringParse> db_complex_string_default = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                                    if (db_complex_string_default.Count > 0)
                                                    {
                                                        parameters_get_default = new List<byte>();
                                                        foreach (GlobalVariables.DBComplexStringParse range in db_complex_string_default)
                                                        {
                                                            for (int j = 0; j < range.range1.Count; j++)
                                                            {
                                                                parameters_get_default.Add((byte)range.range2[j]);
                                                            }
                                                        }
                                                    }
                                                    command.Test_param_list[i].Result_values =
                                                        Manager.Get_default_eeprom_param_result(command.Device_type, 0);
                                                    break;
                                                case "Automatic_operation":
                                                case "drive_motor":
                                                case "Mow_motor":
                                                    // These commands have no readable answer, so 0 is
                                                    // stored to keep the value from being null; the
                                                    // motor commands then pass, while
                                                    // Automatic_operation is graded against its
                                                    // thresholds with 0.
                                                    command.Test_param_list[i].Result_values = 0;
                                                    break;
                                                case "Eeprom_param_set":
                                                    if (Get_response)
                                                    {
                                                        List<byte> parameters_get_set = null;
                                                        List<GlobalVariables.DBComplexStringParse> db_complex_string_set = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                                        if (db_complex_string_set.Count > 0)
                                                        {
                                                            parameters_get_set = new List<byte>();
                                                            foreach (GlobalVariables.DBComplexStringParse range in db_complex_string_set)
                                                            {
                                                                for (int j = 0; j < range.range1.Count; j++)
                                                                {
                                                                    parameters_get_set.Add((byte)range.range2[j]);
                                                                }
                                                            }
                                                        }
                                                        // The value stored is the one written (bytes 2–3 of
                                                        // the parameters), not a value read back from the
                                                        // device.
                                                        command.Test_param_list[i].Result_values = (uint)GlobalFunctions.Convert_byte_array_to_ushort_value(parameters_get_set.ToArray(), 2);
                                                    }
                                                    break;
                                                case "Factory_default":
                                                    if (Get_response)
                                                    {
                                                        List<byte> parameters_get_factory_default = null;
                                                        List<GlobalVariables.DBComplexStringParse> db_complex_string_factory_default = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                                        if (db_complex_string_factory_default.Count > 0)
                                                        {
                                                            parameters_get_factory_default = new List<byte>();
                                                            foreach (GlobalVariables.DBComplexStringParse range in db_complex_string_factory_default)
                                                            {
                                                                for (int j = 0; j < range.range1.Count; j++)
                                                                {
                                                                    parameters_get_factory_default.Add((byte)range.range2[j]);
                                                                }
                                                            }
                                                        }
                                                        // The first parameter byte, or 0 when there are
                                                        // none.
                                                        command.Test_param_list[i].Result_values = parameters_get_factory_default?.FirstOrDefault() ?? 0;

                                                    }
                                                    break;
                                                case "Robot_configuration":
                                                    command.Test_param_list[i].Result_values =
                                                        Manager.Get_robot_configuration_result(command.Device_type,
                                                            command.Test_param_list[i].Result_index);
                                                    break;
                                            }
                                            break;
                                        case GlobalVariables.CommandFunctions.Save_configuration_parameter:
                                            // A key never saved yields a default pair whose Value
                                            // is null, so the parameter fails.
                                            command.Test_param_list[i].Result_values = Configuration_parameters.FirstOrDefault(param => param.Key == command.Parameters).Value;
                                            break;
                                        case GlobalVariables.CommandFunctions.Production_procedures:
                                            switch (Production_procedures.Production_procedures_type)
                                            {
                                                case GlobalVariables.ProductionProceduresType.Set_robot_params:
                                                    // Waits with no timeout, until the result arrives,
                                                    // the operator cancels or the token is canceled.
                                                    await Waiting_for_production_procedure_result();
                                                    List<byte> parameters_get_procedures = new List<byte>();

                                                    // With parameters, the first byte is the EEPROM
                                                    // string index the result is written to, and the
                                                    // value is kept only when that write succeeds;
                                                    // without parameters the result is stored without
                                                    // being written.
                                                    if (command.Parameters != "")
                                                    {
                                                        List<GlobalVariables.DBComplexStringParse> db_complex_string = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters);
                                                        if (db_complex_string.Count > 0)
                                                        {
                                                            foreach (GlobalVariables.DBComplexStringParse range in db_complex_string)
                                                            {
                                                                for (int j = 0; j < range.range1.Count; j++)
                                                                {
                                                                    parameters_get_procedures.Add((byte)range.range2[j]);
                                                                }
                                                            }
                                                        }
                                                        var param_index = parameters_get_procedures[0];
                                                        if (Manager.Eeprom_string_set(command.Device_type, param_index, Production_procedures.result))
                                                            command.Test_param_list[i].Result_values = Production_procedures.result;
                                                    }
                                                    else
                                                    {
                                                        command.Test_param_list[i].Result_values = Production_procedures.result;
                                                    }

                                                    break;
                                                case GlobalVariables.ProductionProceduresType.Set_ble_name:
                                                    // Renaming has no result; the empty string passes
                                                    // unless the parameter's Input_mask rejects it.
                                                    command.Test_param_list[i].Result_values = "";
                                                    break;
                                            }
                                            break;
                                    }
                                    break;
                                case GlobalVariables.DeviceType.Ate:
                                case GlobalVariables.DeviceType.Docking_station:
                                    // Inside this branch Get_response is true, so the value stored
                                    // is 1.
                                    command.Test_param_list[i].Result_values = Get_response ? 1 : 0;
                                    break;
                                case GlobalVariables.DeviceType.Gsm:
                                    break;
                            }
                            // Values with no text of their own get their ToString form; the Bit
                            // case has already written its messages.
                            if (command.Test_param_list[i].Result_string == "")
                            {
                                command.Test_param_list[i].Result_string = command.Test_param_list[i].Result_values.ToString();
                            }
                        }
                        else
                        {
                            // No answer: null marks the value as missing, which ends sampling once
                            // the timeout has passed and fails the parameter in
                            // Analyze_command_results.
                            command.Test_param_list[i].Result_values = null;
                        }
                        // The parameter just read becomes the one shown for the command in the
                        // published event.
                        command.Current_param = command.Test_param_list[i];
                        Manager.Publish(new UpdateTestResultEvent(Current_test, Current_test.Current_command, Current_test.Current_command.Current_param), true);
                        var result_int = 0;
                        // Resample rules, in order: no answer within Sampling_timeout resamples; a
                        // missing or non-integer value stops; an integer outside
                        // Required_value_min..Required_value_max, or not in a nonempty
                        // Expected_values list, resamples within Sampling_timeout; after that, a
                        // value outside Min_expected_value..Max_expected_value resamples while
                        // retry_counter is below Max_retry. Time is the command's
                        // Response_time_stopwatch.
                        if (!Get_response && Response_time_stopwatch.ElapsedMilliseconds < command.Test_param_list[i].Sampling_timeout)
                        {
                            continue_sampling_condition = true;
                            retry_counter++;
                        }
                        else
                        {
                            // A missing or non-integer value, such as text from Eeprom_string_get
                            // or "12.5", ends sampling at once.
                            if (command.Test_param_list[i].Result_values == null || !int.TryParse(command.Test_param_list[i].Result_values.ToString(), out result_int))
                            {
                                break;
                            }
                            // Example with required and expected limits 10 and 20,
                            // Sampling_timeout 1000, Max_retry 2 and readings of 25: at 400 ms the
                            // first rule resamples (counter 1); at 1200 ms time is up, but 25 > 20
                            // and 2 > 1, so it resamples again (counter 2); the third 25 stops,
                            // since 2 > 2 is false.
                            var out_of_required_range = result_int < command.Test_param_list[i].Required_value_min || result_int > command.Test_param_list[i].Required_value_max || (command.Test_param_list[i].Expected_values.Count > 0 && !command.Test_param_list[i].Expected_values.Contains(result_int));
                            if (out_of_required_range && Response_time_stopwatch.ElapsedMilliseconds < command.Test_param_list[i].Sampling_timeout)
                            {
                                continue_sampling_condition = true;
                                retry_counter++;
                            }
                            else if ((command.Test_param_list[i].Min_expected_value > result_int || result_int > command.Test_param_list[i].Max_expected_value) && command.Test_param_list[i].Max_retry > retry_counter)
                            {
                                continue_sampling_condition = true;
                                retry_counter++;
                            }
                        }
                    } while (continue_sampling_condition && !Test_canceled);

                    Response_time_stopwatch.Stop();
                    // Formatted as hours, minutes and seconds only, so 400 ms shows as 00:00:00
                    // and whole days are dropped.
                    command.Test_param_list[i].Response_time = Response_time_stopwatch.Elapsed.ToString("hh\\:mm\\:ss");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Grades each parameter Pass or Fail from its stored value, then sets the command's state
        /// from those grades. Parameters are checked in order and the first Fail stops the check;
        /// later parameters keep their earlier Result_state, but the failed one alone makes the
        /// command fail.
        /// </summary>
        private static void Analyze_command_results(GlobalVariables.TestCommand command)
        {
            try
            {
                // A canceled test is left ungraded, and a skipped command stays Skip for the
                // next-command step.
                if (Current_test.Test_state == GlobalVariables.TestState.Canceled) return;
                if (command.Command_state == GlobalVariables.TestState.Skip) return;
                foreach (GlobalVariables.TestCommandParam result in command.Test_param_list)
                {
                    // Starts as Pass, so a device type or command function without a rule below
                    // passes.
                    result.Result_state = GlobalVariables.TestState.Pass;
                    // A null value fails at once, before any rule is applied.
                    if (result.Result_values == null)
                    {
                        result.Result_state = GlobalVariables.TestState.Fail;
                        break;
                    }
                    switch (command.Device_type.Device_type)
                    {
                        case GlobalVariables.DeviceType.Robot:
                        default:
                            switch (command.Command_function)
                            {
                                case GlobalVariables.CommandFunctions.Sub_test:
                                    if (command.Internal_test_result ==
                                        GlobalVariables.TestState.Finish_Success)
                                    {
                                        result.Result_state = GlobalVariables.TestState.Pass;
                                    }
                                    else
                                    {
                                        result.Result_state = GlobalVariables.TestState.Fail;
                                    }
                                    break;
                                case GlobalVariables.CommandFunctions.User_message:
                                case GlobalVariables.CommandFunctions.User_question:
                                    if (User_selected_button == command.Ok_button_text)
                                    {
                                        result.Result_state = GlobalVariables.TestState.Pass;
                                    }
                                    else
                                    {
                                        result.Result_state = GlobalVariables.TestState.Fail;
                                    }
                                    break;
                                case GlobalVariables.CommandFunctions.Api:
                                    switch (
                                        Manager.Get_api_message_id(command.Api_message_id,
                                            command.Device_type.Device_type))
                                    {
                                        case "Bit":
                                            // The BIT verdict overrides the sampled count: a pass
                                            // stores a one-item list and a failure the list of
                                            // error messages, and Update_test_tree later joins
                                            // either list into text.
                                            if (Bit_test_pass)
                                            {
                                                result.Result_state = GlobalVariables.TestState.Pass;
                                                result.Result_values = new List<string> {"Test Pass"};
                                            }
                                            else
                                            {
                                                result.Result_state = GlobalVariables.TestState.Fail;
                                                result.Result_values = GlobalVariables.Bit_errors_messages;
                                            }
                                            break;
                                        case "Robot_configuration":
                                        case "Automatic_operation":
                                        case "Eeprom_param_get_default":
                                        case "Eeprom_param_get":
                                        case "Telemetry":
                                            // Between_Thresholds fails a value below
                                            // Min_expected_value or above Max_expected_value,
                                            // Equal_to_value fails one missing from
                                            // Expected_values, and any other function passes. With
                                            // limits 10 and 20, Between_Thresholds passes 15 and
                                            // fails 21.
                                            var between_limits = result.Result_function ==
                                                                 GlobalVariables.TestResultFunctions.Between_Thresholds;
                                            var out_of_limits = between_limits &&
                                                                (result.Result_values < result.Min_expected_value ||
                                                                 result.Result_values > result.Max_expected_value);

                                            if (out_of_limits ||
                                                (result.Result_function == GlobalVariables.TestResultFunctions.Equal_to_value &&
                                                 !result.Expected_values.Contains((int)result.Result_values)))
                                            {
                                                result.Result_state = GlobalVariables.TestState.Fail;
                                            }
                                            else
                                            {
                                                result.Result_state = GlobalVariables.TestState.Pass;
                                            }
                                            break;
                                        case "Miscellaneous":
                                        case "A2d":
                                            // Unlike the group above, the limits apply only when
                                            // at least one of Min_expected_value and
                                            // Max_expected_value is set.
                                            var limits_set = result.Result_function ==
                                                             GlobalVariables.TestResultFunctions.Between_Thresholds &&
                                                             (result.Min_expected_value != null ||
                                                              result.Max_expected_value != null);
                                            var out_of_set_limits = limits_set &&
                                                                    (result.Result_values < result.Min_expected_value ||
                                                                     result.Result_values > result.Max_expected_value);
                                            if (out_of_set_limits ||
                                                (result.Result_function == GlobalVariables.TestResultFunctions.Equal_to_value &&
                                                 !result.Expected_values.Contains((int)result.Result_values)))
                                            {
                                                result.Result_state = GlobalVariables.TestState.Fail;
                                            }
                                            else
                                            {
                                                result.Result_state = GlobalVariables.TestState.Pass;
                                            }
                                            break;
                                        case "Factory_default":
                                        case "Eeprom_param_set":
                                            // Passes on the device's answer alone; the stored
                                            // value isn't checked.
                                            if (Get_response)
                                                result.Result_state = GlobalVariables.TestState.Pass;
                                            else
                                                result.Result_state = GlobalVariables.TestState.Fail;
                                            break;
                                        case "Eeprom_string_get":
                                            // With a mask, the text must match the regular
                                            // expression. IsMatch finds a match anywhere, so the
                                            // mask [0-9]{4} also passes "AB1234CD", while
                                            // ^[0-9]{4}$ passes only four digits.
                                            if (result.Input_mask != null && result.Input_mask != String.Empty)
                                            {
                                                var reg = new Regex(result.Input_mask);
                                                if (reg.IsMatch(result.Result_values))
                                                    result.Result_state = GlobalVariables.TestState.Pass;
                                                else
                                                    result.Result_state = GlobalVariables.TestState.Fail;
                                            }
                                            else
                                            {
                                                // Null values were already failed at the top of the
                                                // loop, so without a mask this branch passes.
                                                if (result.Result_values != null)
                                                    result.Result_state = GlobalVariables.TestState.Pass;
                                                else
                                                    result.Result_state = GlobalVariables.TestState.Fail;
                                            }
                                            break;
                                        case "drive_motor":
                                        case "Mow_motor":
                                            result.Result_state = GlobalVariables.TestState.Pass;
                                            break;
                                        // API names without a rule here fail, even when their send
                                        // succeeded.
                                        default:
                                            result.Result_state = GlobalVariables.TestState.Fail;
                                            break;
                                    }

                                    break;
                                case GlobalVariables.CommandFunctions.Save_configuration_parameter:
                                    // A read that returned -1 fails; any other value passes.
                                    if (result.Result_values == -1)
                                        result.Result_state = GlobalVariables.TestState.Fail;
                                    else
                                    {
                                        result.Result_state = GlobalVariables.TestState.Pass;
                                    }
                                    break;
                                case GlobalVariables.CommandFunctions.Production_procedures:
                                    // Graded like Eeprom_string_get: against Input_mask when one
                                    // is set, otherwise on the value being present.
                                    if (result.Input_mask != null && result.Input_mask != String.Empty)
                                    {
                                        var reg = new Regex(result.Input_mask);
                                        if (reg.IsMatch(result.Result_values))
                                            result.Result_state = GlobalVariables.TestState.Pass;
                                        else
                                            result.Result_state = GlobalVariables.TestState.Fail;
                                    }
                                    else
                                    {
                                        if (result.Result_values != null)
                                            result.Result_state = GlobalVariables.TestState.Pass;
                                        else
                                            result.Result_state = GlobalVariables.TestState.Fail;
                                    }
                                    break;
                            }
                            break;
                        case GlobalVariables.DeviceType.Ate:
                        case GlobalVariables.DeviceType.Docking_station:
                            // Bench and docking station commands pass when the send reported an
                            // answer.
                            result.Result_state = Get_response
                                ? GlobalVariables.TestState.Pass
                                : GlobalVariables.TestState.Fail;
                            break;
                        case GlobalVariables.DeviceType.Gsm:
                            break;
                    }

                    if (result.Result_state == GlobalVariables.TestState.Fail)
                    {
                        break;
                    }
                }

                // The command counts as passed when every parameter is Pass. A -1 next-command id
                // turns Pass or Fail into the matching Finish state, which ends the loop.
                if (command.Test_param_list.Count > 0 && command.Test_param_list.TrueForAll(res => res.Result_state == GlobalVariables.TestState.Pass))
                {
                    if (command.Pass_next_command == TEST_END_SIGN)
                        command.Command_state = GlobalVariables.TestState.Finish_Success;
                    else
                        command.Command_state = GlobalVariables.TestState.Pass;
                }
                else
                {
                    // Fail_next_command is text that can also hold error-to-command pairs, so the
                    // end sign is compared as "-1".
                    if (command.Fail_next_command == TEST_END_SIGN.ToString())
                        command.Command_state = GlobalVariables.TestState.Finish_Fail;
                    else
                        command.Command_state = GlobalVariables.TestState.Fail;
                }
            }
            catch (Exception)
            {
                // Any exception while grading marks the command Finish_Fail, which ends the test
                // unless Ignor_fail mode maps it to a pass.
                command.Command_state = GlobalVariables.TestState.Finish_Fail;
            }
        }

        /// <summary>
        /// Chooses what runs after a graded command from its Command_state: Skip and Pass follow
        /// Pass_next_command, Fail follows Fail_next_command, and the Finish and Canceled states
        /// call Finish_diagnostic_test. Next commands are looked up by id within the current loop,
        /// and pass or fail dialogs are shown on the way.
        /// </summary>
        private static async Task Handle_diagnostic_find_next_command(GlobalVariables.TestCommand command)
        {
            try
            {
                // A Cancel press overrides the grade.
                if (Test_canceled)
                {
                    command.Command_state = GlobalVariables.TestState.Canceled;
                }

                var test_state = command.Command_state;
                // Ignor_fail mode treats every command as passed, so the run follows the pass
                // links.
                if (Current_test.Test_mode == GlobalVariables.TestMode.Ignor_fail)
                {
                    test_state = command.Pass_next_command == TEST_END_SIGN
                        ? GlobalVariables.TestState.Finish_Success
                        : GlobalVariables.TestState.Pass;
                }


                switch (test_state)
                {
                    case GlobalVariables.TestState.Skip:
                        // A skipped last command moves straight to the next loop without
                        // Finish_diagnostic_test, so in Auto mode no result is inserted for that
                        // loop and Test_time isn't restarted; on the last loop the test finishes
                        // successfully.
                        if (command.Pass_next_command == TEST_END_SIGN)
                        {
                            if (Current_test.Required_loops > Current_test.Loop_index)
                            {
                                Current_test.Loop_index++;
                                Current_test.Current_command = Find_first_command(Current_test.Loop_index);
                            }
                            else
                            {
                                await Finish_diagnostic_test(GlobalVariables.TestState.Finish_Success);
                            }
                        }
                        else
                        {
                            // The first dialog button is always Ok, so any pass message or image
                            // waits for the operator; the second button is Ok as well only when
                            // both a message and an image are set, otherwise None.
                            GlobalVariables.DialogsUserButton skip_optional_button =
                                command.Pass_user_message != "" && command.Pass_Image_Path != ""
                                    ? GlobalVariables.DialogsUserButton.Ok
                                    : GlobalVariables.DialogsUserButton.None;
                            await Send_test_message_event(command.Pass_user_message, command.Pass_Image_Path,
                                GlobalVariables.DialogsUserButton.Ok, skip_optional_button);
                            Current_test.Current_command = Current_test.Test_commands.Find(next_command =>
                                next_command.Command_id == command.Pass_next_command &&
                                next_command.Loop_id == Current_test.Loop_index);
                        }
                        break;
                    case GlobalVariables.TestState.Pass:
                        // Same dialog and lookup as a skipped command that doesn't end its loop.
                        GlobalVariables.DialogsUserButton pass_optional_button =
                            command.Pass_user_message != "" && command.Pass_Image_Path != ""
                                ? GlobalVariables.DialogsUserButton.Ok
                                : GlobalVariables.DialogsUserButton.None;
                        await Send_test_message_event(command.Pass_user_message, command.Pass_Image_Path,
                            GlobalVariables.DialogsUserButton.Ok, pass_optional_button);
                        Current_test.Current_command = Current_test.Test_commands.Find(next_command =>
                            next_command.Command_id == command.Pass_next_command &&
                            next_command.Loop_id == Current_test.Loop_index);
                        break;
                    case GlobalVariables.TestState.Fail:
                        int next_command_id;
                        GlobalVariables.DialogsUserButton fail_optional_button =
                            command.Fail_user_message != "" && command.Fail_Image_Path != ""
                                ? GlobalVariables.DialogsUserButton.Ok
                                : GlobalVariables.DialogsUserButton.None;
                        // A numeric fail target jumps to that command id in the current loop.
                        // Otherwise the string is read as pairs of BIT error id and next command id.
                        if (int.TryParse(command.Fail_next_command, out next_command_id))
                        {
                            await Send_test_message_event(command.Fail_user_message, command.Fail_Image_Path,
                                GlobalVariables.DialogsUserButton.Ok, fail_optional_button);
                            Current_test.Current_command = Current_test.Test_commands.Find(next_command =>
                                next_command.Command_id == next_command_id && next_command.Loop_id == Current_test.Loop_index);
                        }
                        else
                        {
                            // range1 holds BIT error ids and range2, at the same positions, the
                            // command ids to go to; ranges and their ids are tried in order
                            // against the last BIT's errors. With range1 {3, 7}, range2 {12, 15}
                            // and error 7 reported, the test goes to command 15.
                            var db_complex_string = GlobalFunctions.Convert_db_complex_string_to_list(command.Fail_next_command);
                            var test_end = true;
                            foreach (GlobalVariables.DBComplexStringParse range in db_complex_string)
                            {
                                foreach (var errorId in range.range1)
                                {
                                    if (GlobalVariables.Bit_test_errors_bit.Contains(errorId))
                                    {
                                        next_command_id = range.range2[range.range1.FindIndex(a => a == errorId)];
                                        Current_test.Current_command = Current_test.Test_commands.Find(next_command => next_command.Command_id == next_command_id && next_command.Loop_id == Current_test.Loop_index);
                                        test_end = false;
                                        break;
                                    }
                                }
                                if (!test_end)
                                {
                                    break;
                                }
                            }

                            // No listed error matched, so the test ends as failed and
                            // Finish_diagnostic_test shows the fail message.
                            if (test_end)
                            {
                                await Finish_diagnostic_test(GlobalVariables.TestState.Finish_Fail);
                            }
                            else
                            {
                                // Current_command is already the new command here, so a Cancel
                                // stops the test when that command's Is_cancel_button_stop_test is
                                // set. The dialog appears only when a fail message or image is
                                // set.
                                await Send_test_message_event(command.Fail_user_message, command.Fail_Image_Path,
                                    fail_optional_button, GlobalVariables.DialogsUserButton.Cancel);
                            }
                        }
                        break;
                    case GlobalVariables.TestState.Finish_Success:
                    case GlobalVariables.TestState.Finish_Fail:
                        // Ignor_fail routes a failed or canceled command here; only a cancel keeps
                        // its own state.
                        await Finish_diagnostic_test(command.Command_state == GlobalVariables.TestState.Canceled ? command.Command_state : test_state);
                        break;
                    case GlobalVariables.TestState.Canceled:

                        // The Canceled state is passed on unchanged.
                        await Finish_diagnostic_test(command.Command_state);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes one pass through the test's commands. Finish_Success may instead start the next
        /// loop or, in Normal mode while Total_test_time is under Required_time, a new cycle from
        /// First_diagnostic_test, returning in both cases without a dialog. Auto mode inserts a
        /// result for each finished loop, pass or fail. Otherwise the end message is shown and the
        /// final state stored and published, which ends Test_perform's loop.
        /// </summary>
        private static async Task Finish_diagnostic_test(GlobalVariables.TestState test_state)
        {
            try
            {
                var test_tree = "Test Diagram:" + Environment.NewLine;
                var end_message = String.Empty;
                string end_image_path = String.Empty;
                // Test_run_time covers the current loop only, since Test_time is restarted for
                // each loop and replaced for each cycle.
                Current_test.Test_run_time = Test_time.Elapsed;
                Test_time.Stop();
                switch (test_state)
                {
                    case GlobalVariables.TestState.Finish_Fail:
                        end_message = Current_test.Current_command.Fail_user_message;
                        end_image_path = Current_test.Current_command.Fail_Image_Path;
                        Current_test.Test_state = GlobalVariables.TestState.Finish_Fail;
                        if (Current_test.Test_mode == GlobalVariables.TestMode.Auto)
                            Manager.Insert_client_test_result(new List<GlobalVariables.Test>() { Current_test });
                        break;
                    case GlobalVariables.TestState.Finish_Success:
                        Current_test.Test_state = GlobalVariables.TestState.Finish_Success;
                        if (Current_test.Test_mode == GlobalVariables.TestMode.Auto)
                            Manager.Insert_client_test_result(new List<GlobalVariables.Test>() { Current_test });
                        // With Required_loops 3, loops 1 and 2 continue here with the next loop's
                        // first command; after loop 3 the test goes on to the cycle check.
                        if (Current_test.Required_loops > Current_test.Loop_index)
                        {
                            Test_time.Restart();
                            Current_test.Test_state = GlobalVariables.TestState.InProgress;
                            Current_test.Loop_index++;
                            Current_test.Current_command = Find_first_command(Current_test.Loop_index);
                            return;
                        }
                        else if (Current_test.Test_mode == GlobalVariables.TestMode.Normal && Total_test_time.Elapsed <
                                 Current_test.Required_time)
                        {
                            // Test_init resets Cycle_index to 1, so the next index is taken first
                            // and written back afterwards. Total_test_time isn't restarted, so
                            // Required_time limits all cycles together: with 10 minutes required
                            // and 3 minutes per cycle, cycles start at 0, 3, 6 and 9 minutes and
                            // the run ends after the fourth.
                            var cycle_index = Current_test.Cycle_index + 1;
                            Current_test = First_diagnostic_test;
                            // Repeats Test_init's 150 ms pause, telemetry read and result
                            // clearing, here on the test's own thread.
                            Test_init();
                            Current_test.Cycle_index = cycle_index;
                            return;
                        }
                        else
                        {
                            Total_test_time.Stop();
                            end_message = Current_test.Current_command.Pass_user_message;
                            end_image_path = Current_test.Current_command.Pass_Image_Path;
                        }
                        break;
                    case GlobalVariables.TestState.Canceled:
                        // A canceled test gets its own result event with no message; the end
                        // dialog below then has no text or image and isn't shown.
                        Manager.Publish(new TestResultEvent(Current_test, String.Empty, String.Empty, GlobalVariables.DialogsUserButton.Ok, GlobalVariables.DialogsUserButton.Cancel, false, false), false);
                        break;
                }

                await Send_test_message_event(end_message, end_image_path, GlobalVariables.DialogsUserButton.Ok, GlobalVariables.DialogsUserButton.None, test_tree);
                // Clears the cancel so the next run isn't stopped by it.
                if (test_state == GlobalVariables.TestState.Canceled) Test_canceled = false;
                // Storing the final state ends Test_perform's loop; after a loop or cycle restart
                // this line isn't reached, so the state stays InProgress.
                Current_test.Test_state = test_state;
                Update_test_tree(Current_test.Current_command);
                Manager.Publish(new UpdateTestResultEvent(Current_test, Current_test.Current_command, Current_test.Current_command.Current_param), true);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A command can name another command in the same test (Internal_command_id, 0 meaning
        /// none) to run first. That command runs with its own delay and user message, and it can
        /// chain further. The lookup is by Command_id in the current loop.
        /// </summary>
        private static async Task Check_for_internal_command(GlobalVariables.TestCommand command)
        {
            if (command.Internal_command_id != 0)
            {
                var internal_command_to_run = Current_test.Test_commands.Find(internal_command =>
                    internal_command.Command_id == command.Internal_command_id && internal_command.Loop_id == Current_test.Loop_index);
                await Task.Delay(internal_command_to_run.Delay);
                // Get_response is shared, so after this returns it holds the internal command's
                // outcome until the caller assigns it again; callers that set it before this call,
                // such as User_message and Sub_test, are left with the internal command's value.
                await Test_command_perform(internal_command_to_run, true);
            }
        }

        /// <summary>
        /// Publishes one tree row for each result parameter of a command and appends rows that have
        /// a value to Current_test.Test_tree. It runs before and after every command and before
        /// each resample, so a command usually adds several rows per run, and empty-string values
        /// still count as a value. Nothing happens while the test is Canceled.
        /// </summary>
        private static void Update_test_tree(GlobalVariables.TestCommand command, bool command_end = false)
        {
            try
            {
                if (Current_test.Test_state == GlobalVariables.TestState.Canceled) return;
                // The name comes from the command's own Test_id, so rows of a sub test carry the
                // sub test's name.
                string test_name = GlobalVariables.Test_list.Find(test => test.Test_id == command.Test_id).Test_name;
                GlobalVariables.TestTreeType test_tree_type;
                // Show_in_tests comes from the first test of the run even while a sub test is
                // current; Show_in_calibrations comes from the current test.
                var retry_file_active = First_diagnostic_test.Show_in_tests;
                var calibration_file_active = Current_test.Show_in_calibrations;
                foreach (GlobalVariables.TestCommandParam result in command.Test_param_list)
                {
                    // A missing value is published with an empty result but isn't added to
                    // Test_tree.
                    if (result.Result_values == null)
                    {
                        test_tree_type = new GlobalVariables.TestTreeType(command.Test_id, result.Command_id,
                            result.Result_index, command.Command_state, test_name, command.Command_name,
                            result.Result_name, "",
                            result.Min_expected_value.ToString(),
                            result.Max_expected_value.ToString());
                        test_tree_type.Response_time = result.Response_time;


                        Manager.Publish(new UpdateTestTreeEvent(test_tree_type, Current_test.Loop_index,false, retry_file_active, calibration_file_active, command_end, Current_test), false);
                    }
                    else if (result.Result_values.GetType().IsGenericType)
                    {
                        string result_values = string.Empty;
                        foreach (var val in result.Result_values)
                        {
                            result_values += val.ToString() + Environment.NewLine;
                        }

                        if (result_values.EndsWith(Environment.NewLine))
                            result_values = result_values.Remove(result_values.Length - Environment.NewLine.Length);

                        result.Result_values = result_values;

                        test_tree_type = new GlobalVariables.TestTreeType(command.Test_id, result.Command_id, result.Result_index,
                            command.Command_state, test_name, command.Command_name, result.Result_name,
                            result.Result_values.ToString(),
                            result.Min_expected_value.ToString(),
                            result.Max_expected_value.ToString());
                        test_tree_type.Response_time = result.Response_time;


                        Current_test.Test_tree.Add(test_tree_type);
                        Manager.Publish(new UpdateTestTreeEvent(test_tree_type, Current_test.Loop_index, false, retry_file_active,
                            calibration_file_active, command_end, Current_test), false);
                    }
                    else
                    {
                        test_tree_type = new GlobalVariables.TestTreeType(command.Test_id, result.Command_id, result.Result_index,
                            command.Command_state, test_name, command.Command_name, result.Result_name,
                            result.Result_values.ToString(), result.Min_expected_value.ToString(),
                            result.Max_expected_value.ToString());
                        test_tree_type.Response_time = result.Response_time;


                        Current_test.Test_tree.Add(test_tree_type);
                        Manager.Publish(new UpdateTestTreeEvent(test_tree_type, Current_test.Loop_index, false, retry_file_active,
                            calibration_file_active, command_end, Current_test), false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Shows a dialog for the current test and, when either button isn't None, waits for the
        /// operator. Nothing is published when both message and image are null or empty, so empty
        /// pass or fail texts cause no dialog and no wait. The two characters backslash and n in a
        /// message become a real line break.
        /// </summary>
        public static async Task Send_test_message_event(string message, string image_path=null, GlobalVariables.DialogsUserButton ok_button_text= GlobalVariables.DialogsUserButton.Ok, GlobalVariables.DialogsUserButton cancel_button_text= GlobalVariables.DialogsUserButton.Cancel, string test_tree_string = null, List<GlobalVariables.TestTreeType> test_tree=null)
        {
            message = message?.Replace("\\n",Environment.NewLine);
            if ((message != null && message != string.Empty) || (image_path != null && image_path != string.Empty))
            {
                if (!Is_sub_test)
                {
                    Manager.Publish(new TestResultEvent(Current_test,message, image_path, ok_button_text, cancel_button_text, false, false), false);
                }
                else
                {
                    // During a sub test the event carries the state InProgress and the sub test's
                    // real state is put back afterwards, so a finishing sub test's dialogs report
                    // it as still running.
                    var state = Current_test.Test_state;
                    Current_test.Test_state = GlobalVariables.TestState.InProgress;
                    Manager.Publish(new TestResultEvent(Current_test, message, image_path, ok_button_text, cancel_button_text, false, false), false);
                    Current_test.Test_state = state;
                }
                // Waits for the operator unless both buttons are None.
                if (ok_button_text != GlobalVariables.DialogsUserButton.None || cancel_button_text != GlobalVariables.DialogsUserButton.None)
                {
                    await Waiting_for_user_resonse();
                }
            }
        }

        /// <summary>
        /// Polls every 20 ms until User_response_ready or a Cancel press clears
        /// Manager.Wait_for_user_response. A canceled token throws into the empty catch, so the
        /// method returns normally and Test_perform's next token check ends the run.
        /// </summary>
        public static async Task Waiting_for_user_resonse()
        {
            try
            {
                // Raised here, so an answer given before this dialog doesn't count for it.
                Manager.Wait_for_user_response = true;
                while (Manager.Wait_for_user_response)
                {
                    await Task.Delay(20);
                    Robot_api?.Robot_reset_sleep_counter(0);
                    Cancellation_token.ThrowIfCancellationRequested();
                    if (Test_canceled)
                    {
                        Manager.Wait_for_user_response = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Replaces the pending request with the finished one; Get_command_results reads its result
        /// once Waiting_for_production_procedure_result returns.
        /// </summary>
        public static void Production_procedure_end(GlobalVariables.ProductionProcedures production_procedures)
        {
            Production_procedures = production_procedures;
        }
        /// <summary>
        /// Waits until Manager.Wait_for_production_procedure_result is cleared, Cancel is pressed,
        /// the token is canceled, or time_out milliseconds pass when one is given. Polling every 50
        /// ms, a 5000 ms time_out ends within about 50 ms after the limit. The flag is cleared on
        /// every exit except the token's exception.
        /// </summary>
        public static async Task Waiting_for_production_procedure_result(int? time_out = null)
        {
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Restart();
                while (Manager.Wait_for_production_procedure_result)
                {
                    Cancellation_token.ThrowIfCancellationRequested();
                    if (time_out != null && stopwatch.ElapsedMilliseconds > time_out)
                    {
                        break;
                    }
                    await Task.Delay(50);
                    if (Test_canceled)
                    {
                        Manager.Wait_for_production_procedure_result = false;
                    }
                }
                Manager.Wait_for_production_procedure_result = false;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Merges a user message sent during a BIT with the current command's configured message of
        /// the same Message_id: configured fields win, and empty ones (null or empty text, None
        /// buttons, internal command 0) take the incoming value. Without a configured match the
        /// incoming message is used as is. Show_message is never merged. The flag set at the end
        /// makes Waiting_for_bit_result act on the message.
        /// </summary>
        public static void Run_bit_internal_command(GlobalVariables.BITUserMessage bit_user_message)
        {
            if (Current_test.Current_command.internal_bit_command != null)
            {
                Current_bit_user_message =
                    Current_test.Current_command.internal_bit_command.Find(configured_message => configured_message.Message_id == bit_user_message.Message_id);
                if (Current_bit_user_message != null)
                {
                    if (Current_bit_user_message.Message == null || Current_bit_user_message.Message == "")
                        Current_bit_user_message.Message = bit_user_message.Message;
                    if (Current_bit_user_message.Image_path == null || Current_bit_user_message.Image_path == "")
                        Current_bit_user_message.Image_path = bit_user_message.Image_path;
                    if (Current_bit_user_message.OK_button_text == GlobalVariables.DialogsUserButton.None)
                        Current_bit_user_message.OK_button_text = bit_user_message.OK_button_text;
                    if (Current_bit_user_message.Cancel_button_text == GlobalVariables.DialogsUserButton.None)
                        Current_bit_user_message.Cancel_button_text = bit_user_message.Cancel_button_text;
                    if (Current_bit_user_message.Internal_command_id == 0)
                        Current_bit_user_message.Internal_command_id = bit_user_message.Internal_command_id;
                }
                else Current_bit_user_message = bit_user_message;
            }
            else Current_bit_user_message = bit_user_message;
            Execute_bit_internal_command = true;
        }
        /// <summary>
        /// Waits for a BIT handler to clear Manager.Wait_for_bit_result, acting meanwhile on
        /// messages flagged by Run_bit_internal_command. On timeout it records a failure message
        /// and sets Bit_time_out_reached, which Diagnostic_bit_result_handler reads if a reply
        /// still arrives. A Cancel press or a canceled token also ends the wait.
        /// </summary>
        public static async Task Waiting_for_bit_result(int? time_out = null)
        {
            try
            {
                Manager.Bit_time_out_reached = false;
                var stopwatch = new Stopwatch();
                stopwatch.Restart();
                while (Manager.Wait_for_bit_result)
                {
                    Cancellation_token.ThrowIfCancellationRequested();
                    if (time_out != null && stopwatch.ElapsedMilliseconds > time_out)
                    {
                        GlobalVariables.Bit_errors_messages.Add("Failed due to timeout");
                        Bit_test_pass = false;
                        Manager.Bit_time_out_reached = true;
                        break;
                    }
                    if (Execute_bit_internal_command)
                    {
                        Manager.Add_line_to_log_file("Bit Message Analyze", "Testing - Internal Command: " + Current_bit_user_message.Internal_command_id +
                                    "Show message: " + Current_bit_user_message.Show_message +
                                    " user message: " + Current_bit_user_message.Message);
                        // A message naming an internal command runs that command first, with its
                        // dialog, looked up in the current loop.
                        if (Current_bit_user_message.Internal_command_id != 0)
                        {
                            Get_response = false;
                            await Test_command_perform(Current_test.Test_commands.Find(command => command.Command_id == Current_bit_user_message.Internal_command_id && command.Loop_id == Current_test.Loop_index), true);
                        }
                        if (Current_bit_user_message.Show_message)
                            await Send_test_message_event(Current_bit_user_message.Message, Current_bit_user_message.Image_path, Current_bit_user_message.OK_button_text, Current_bit_user_message.Cancel_button_text);
                        else
                            User_response_ready(GlobalVariables.DialogsUserButton.Ok);
                        Manager.Add_line_to_log_file("Bit Message Analyze", "Testing - User_response_ready ");
                        Execute_bit_internal_command = false;
                    }
                    await Task.Delay(50);
                    if (Test_canceled)
                    {
                        Manager.Wait_for_bit_result = false;
                    }
                }
                // Cleared on every exit except a token cancellation, whose exception the empty
                // catch absorbs.
                Manager.Wait_for_bit_result = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Receives the operator's button. It ends Waiting_for_user_resonse, stops the test on
        /// Cancel when the current command allows it, and forwards an Ok pressed during a BIT wait
        /// to the robot as a fake OK button press.
        /// </summary>
        public static void User_response_ready(GlobalVariables.DialogsUserButton user_selected_button)
        {
            User_selected_button = user_selected_button;
            Manager.Wait_for_user_response = false;

            if (user_selected_button == GlobalVariables.DialogsUserButton.Cancel &&
                Current_test.Current_command.Is_cancel_button_stop_test)
            {
                Test_canceled = true;
            }
            else if (Manager.Wait_for_bit_result && user_selected_button == GlobalVariables.DialogsUserButton.Ok)
            {
                Manager.Robot_fake_button_press(
                    (byte) Manager.Get_index_of_enum_value("FakeButtonPressType", "button_ok", ""));
            }
        }

        /// <summary>
        /// Stores a BIT result on the current command and resets the global error lists. For a
        /// smart test of type Normal, a failure fills Bit_recived_errors from the error code,
        /// adding an "Unknown error" entry with id 0 when the code maps to no known error, and the
        /// result is published. It doesn't clear Manager.Wait_for_bit_result;
        /// Diagnostic_bit_result_handler does.
        /// </summary>
        public static void Bit_result_handler(GlobalVariables.BIT bit)
        {
            GlobalVariables.Bit_errors_messages = new List<string>();
            GlobalVariables.Bit_test_errors_bit = new List<int>();
            bit.Bit_recived_errors = new List<GlobalVariables.IDMessage>();
            Current_test.Current_command.Bit_results = bit;
            Current_bit_test_id = bit.Bit_id;
            Bit_test_pass = bit.Test_pass;
            if (bit.Is_smart_test && bit.Bit_type == GlobalVariables.BITType.Normal)
            {
                if (!bit.Test_pass)
                {
                    bit.Bit_recived_errors = Manager.Get_bit_error_ids(bit, bit.Bit_error);
                    // These ids drive the fail routing in Handle_diagnostic_find_next_command; the
                    // placeholder added below isn't among them.
                    GlobalVariables.Bit_test_errors_bit = bit.Bit_recived_errors.Select(err => err.ID).ToList();
                    if (bit.Bit_recived_errors.Count() == 0)
                        bit.Bit_recived_errors.Add(new GlobalVariables.IDMessage(0,
                            "Unknown error - (" + bit.Bit_error + ")"));
                }
                Manager.Publish(new BitTestResultsEvent(bit), false);
            }
        }

        /// <summary>
        /// Grades a BIT reply for the parameter being sampled and ends Waiting_for_bit_result by
        /// clearing Manager.Wait_for_bit_result. Smart tests use the error ids decoded by Manager;
        /// other tests pass only when Bit_error is 0.
        /// </summary>
        public static void Diagnostic_bit_result_handler(GlobalVariables.BIT bit)
        {
            Bit_test_pass = false;
            if (bit.Is_smart_test)
            {
                // With no parameter being sampled it returns before clearing the wait flag, so the
                // wait goes on until its timeout or a cancel.
                if (Current_command_result == null) return;
                Current_command_result.BIT_output_values = bit.Output_parameters.Select(output => output.Value).ToList();
                // A reply arriving after the timeout still fails, though its output values were
                // saved above.
                if (Manager.Bit_time_out_reached)
                {
                    GlobalVariables.Bit_errors_messages.Add("Timeout reached");
                    Bit_test_pass = false;
                }
                else if (!bit.Test_pass)
                {
                    var bit_errors = Manager.Get_bit_error_ids(bit, bit.Bit_error);
                    GlobalVariables.Bit_test_errors_bit = bit_errors.Select(err => err.ID).ToList();
                    GlobalVariables.Bit_errors_messages = bit_errors.Select(err => err.Message).ToList();
                    // An error code that maps to no message is kept as its number.
                    if (GlobalVariables.Bit_errors_messages.Count() == 0)
                        GlobalVariables.Bit_errors_messages.Add("error number: " + bit.Bit_error);
                }
                else
                {
                    Bit_test_pass = true;
                }
            }
            else
            {
                // The message is appended even when Bit_error is 0, so a passing reply adds "error
                // number: 0" and the sampled count is at least 1; Analyze_command_results then
                // replaces the value with its "Test Pass" list.
                GlobalVariables.Bit_errors_messages.Add("error number: " + bit.Bit_error);
                Bit_test_pass = bit.Bit_error == 0 ? true : false;
            }
            Manager.Wait_for_bit_result = false;
        }
    }
}
