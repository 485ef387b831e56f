/*
 * Builds tests in code with id 900 (and 901 for a sub test), registers them with
 * Manager.Add_temp_test and runs them through Manager.Start_test. Each run waits on the returned
 * task while a handler on the global Publisher plays the client: it answers questions and
 * production procedures through Manager callbacks, and records finished commands. Side threads
 * wait for robot or bench state through Link.Control, then inject BIT results, cancels or system
 * failures. Robot and bench values a test changes are read first and written back in finally
 * blocks, because every test in the collection shares one robot fixture and one global Test_list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server;
using Server.API;
using Server.Events;
using Server.Tests;
using Xunit;
using static Server.GlobalVariables;

/// <summary>
/// The test engine from the Manager's calls: tests built in code run against the RX robot and the
/// bench stand-ins, the client's part (user answers, BIT results, production procedures) is played
/// through the Manager's callbacks.
/// </summary>
[Collection("Manager")]
public class TestEngineTests
{
    /// <summary>
    /// API message ids used as Api_message_id. CALIBRATION_STATE is a message type under
    /// MISCELLANEOUS, set through Api_message_type.
    /// </summary>
    const int TELEMETRY = 2, BIT = 3, PARAM_GET = 6, PARAM_SET = 7, FACTORY_DEFAULT = 8, STRING_GET = 9;
    const int AUTOMATIC_OPERATION = 21, MISCELLANEOUS = 22, CALIBRATION_STATE = 8;

    readonly ConnectedRobot robot;

    /// <summary>
    /// Test_list is a shared global and is created only when nothing has created it yet, so every
    /// test in the collection works on the same list.
    /// </summary>
    public TestEngineTests(ConnectedRobot robot)
    {
        this.robot = robot;
        if (Test_list == null)
            Test_list = new List<Test>();
    }

    static TestDeviceType Device(DeviceType device_type)
    {
        return new TestDeviceType { Device_type = device_type };
    }

    /// <summary>
    /// Every command belongs to test 900. fail_next is a string, so it can hold a plain target such
    /// as "3" or a mapping such as "5:10". The last two parameters are named at call sites because
    /// the params array comes after them.
    /// </summary>
    static TestCommand Command(int id, CommandFunctions function, int api_message_id, int pass_next, string fail_next = "-1", DeviceType device_type = DeviceType.Robot, string parameters = "", params TestCommandParam[] results)
    {
        var command = new TestCommand
        {
            Test_id = 900, Command_id = id, Command_name = "Command " + id, Command_function = function, Api_message_id = api_message_id,
            Pass_next_command = pass_next, Fail_next_command = fail_next, Device_type = Device(device_type), Parameters = parameters,
        };
        // With no results given, the command still gets one blank result parameter. Each parameter
        // is then stamped with the command id.
        command.Test_param_list = results.Length > 0 ? results.ToList() : new List<TestCommandParam> { new TestCommandParam() };
        foreach (var result in command.Test_param_list)
            result.Command_id = id;
        return command;
    }

    static TestCommandParam Range(int index, double min, double max)
    {
        return new TestCommandParam { Result_name = "Value " + index, Result_index = index, Min_expected_value = min, Max_expected_value = max };
    }

    static TestCommandParam Equal_to(params int[] values)
    {
        return new TestCommandParam { Result_name = "Value", Result_function = TestResultFunctions.Equal_to_value, Expected_values = values.ToList() };
    }

    /// <summary>
    /// Every test built here uses id 900, so each new one must replace the last in Test_list; the
    /// cancel test asserts this with Single.
    /// </summary>
    static Test New_test(TestMode mode, params TestCommand[] commands)
    {
        var test = new Test { Test_id = 900, Test_name = "Engine test", Test_mode = mode, Required_loops = 1, Test_commands = commands.ToList() };
        Manager.Add_temp_test(test);
        return test;
    }

    /// <summary>
    /// Runs the test while the handler answers the events it publishes, and returns its final state.
    /// </summary>
    static TestState Run(Test test, EventHandler<BaseEventArgs> client = null)
    {
        // The handler is attached before Start_test so events published at the start are not
        // missed.
        if (client != null)
            Publisher.Instance.Raise_custom_event += client;
        try
        {
            Task task = Manager.Start_test(test);
            // Waits twice the fixture timeout. If the test is still running, the assertion fails
            // and its final state is not returned.
            Assert.True(task.Wait(ConnectedRobot.TIMEOUT_MS * 2), "the test did not end");
            return test.Test_state;
        }
        finally
        {
            // Detached in finally because Publisher.Instance is global: a handler left attached
            // would answer events in later tests.
            if (client != null)
                Publisher.Instance.Raise_custom_event -= client;
        }
    }

    /// <summary>
    /// Answers are sent from a pool thread after 200 ms, so they arrive after the handler has
    /// returned rather than inside the publishing call.
    /// </summary>
    static void Later(Action action)
    {
        Task.Run(() => { Thread.Sleep(200); action(); });
    }

    [Fact]
    public void A_test_runs_robot_and_bench_commands_through_its_branches()
    {
        // Saves what the test path changes, so the finally block can put it back: PARAM_SET and
        // FACTORY_DEFAULT write parameters, and the production procedure writes string 2.
        string blade_height = robot.Link.Control("get param.4"), rain_delay = robot.Link.Control("get param.7"), version_name = robot.Link.Control("get string.2");
        using (var ate = BenchDevicesTests.Connect(DeviceType.Ate, "ate"))
        using (var multimeter = BenchDevicesTests.Connect(DeviceType.Mulitimeter, "multimeter"))
        {
            // Waits up to 15 s for a BIT result. Its fail target "5:10" sends error id 5 on to
            // command 10, which is why the asserted path runs 8, 10, 9.
            var bit_wait = Command(8, CommandFunctions.Api, BIT, 9, "5:10", results: new TestCommandParam { Result_name = "BIT", Sampling_timeout = 15000 });
            // BIT number 7; the side thread below waits for the robot to report "0,7" before it
            // answers.
            bit_wait.Api_message_type = 7;
            bit_wait.Wait_for_result = true;
            var question = Command(7, CommandFunctions.User_question, 0, 8);
            question.User_message = "Robot lights on?";
            question.Ok_button_text = DialogsUserButton.Ok;
            question.Cancel_button_text = DialogsUserButton.Cancel;
            // Expects the calibration state to equal 3. That is the value the theory test
            // restores, so this relies on no other test leaving a different value.
            var misc = Command(5, CommandFunctions.Api, MISCELLANEOUS, 6, results: Equal_to(3));
            misc.Api_message_type = CALIBRATION_STATE;
            // The client replies "SN4711", which matches the input mask; the value later shows up
            // as the robot's string 2.
            var serial = Command(9, CommandFunctions.Production_procedures, (int)ProductionProceduresType.Set_robot_params, 11, parameters: "0:2",
                results: new TestCommandParam { Result_name = "Serial", Input_mask = "^SN\\d+$" });
            var piston = Command(11, CommandFunctions.Api, MISCELLANEOUS, 12, device_type: DeviceType.Ate, parameters: "0-1:2,1");
            piston.Api_message_type = (int)AteAPI.MiscellaneousType.Switch_pneumatic_pistons;
            // Command 20 is outside the pass chain. It runs only as the BIT's internal command,
            // requested with id 20 from the side thread.
            var internal_piston = Command(20, CommandFunctions.Api, MISCELLANEOUS, 0, device_type: DeviceType.Ate, parameters: "0-1:3,1");
            internal_piston.Api_message_type = (int)AteAPI.MiscellaneousType.Switch_pneumatic_pistons;

            // The list order does not set the run order; pass and fail targets do. For example,
            // PARAM_SET "0-3:4,0,77,0" puts bytes 4,0,77,0 at offsets 0 to 3, which writes 77 to
            // parameter 4, and command 3 then reads parameter 4 back and expects 77.
            var test = New_test(TestMode.Normal,
                Command(1, CommandFunctions.Api, TELEMETRY, 2, results: Range(0, 28000, 29000)),
                Command(2, CommandFunctions.Api, PARAM_SET, 3, parameters: "0-3:4,0,77,0"),
                Command(3, CommandFunctions.Api, PARAM_GET, 4, parameters: "0-1:4,0", results: Equal_to(77)),
                Command(4, CommandFunctions.Api, STRING_GET, 5, parameters: "0-1:3,0", results: new TestCommandParam { Result_name = "BLE name", Input_mask = "^RX_0789$" }),
                misc,
                Command(6, CommandFunctions.Api, AUTOMATIC_OPERATION, 7, parameters: "0:0"),
                question, bit_wait,
                Command(10, CommandFunctions.Api, FACTORY_DEFAULT, 9),
                serial, piston,
                Command(12, CommandFunctions.Api, TELEMETRY, -1, device_type: DeviceType.Mulitimeter, results: Range(0, 11000, 13000)),
                internal_piston);

            // Locked when written because update events are raised from the engine's threads.
            var tree = new List<TestTreeType>();
            EventHandler<BaseEventArgs> client = (sender, e) =>
            {
                if (e is TestResultEvent message && message.Message == "Robot lights on?")
                    Later(() => Manager.User_response_ready(DialogsUserButton.Ok));
                else if (e is ProductionProcedureTestEvent)
                    Later(() => Manager.Production_procedure_end(new ProductionProcedures { Production_procedures_type = ProductionProceduresType.Set_robot_params, result = "SN4711" }));
                else if (e is UpdateTestTreeEvent update && update.Command_end)
                    lock (tree) tree.Add(update.Test_tree);
            };
            // The robot's BIT asks for an internal command, then fails with error id 5 (bit 1).
            Task.Run(() =>
            {
                // Runs beside the test: once BIT 7 has started, it requests internal command 20
                // and waits for the ATE to report pistons "8". It then posts a failing smart BIT
                // with error mask 0b10 and messages for ids 4 and 5.
                ConnectedRobot.Wait_until(() => robot.Link.Control("get bit") == "0,7", "the BIT start");
                Thread.Sleep(300);
                Manager.Run_bit_internal_command(new BITUserMessage(1, "", "", DialogsUserButton.None, DialogsUserButton.None, false, 20));
                ConnectedRobot.Wait_until(() => ate.Control("get pistons") == "8", "the internal command");
                var bit = new BIT { Bit_id = 7, Is_smart_test = true, Test_pass = false, Bit_error = 0b10, Error_messages = new List<IDMessage> { new IDMessage(4, "Left motor"), new IDMessage(5, "Right motor") } };
                Manager.Test_result_handler(bit);
            });

            try
            {
                Assert.Equal(TestState.Finish_Success, Run(test, client));

                // Distinct folds repeated end updates for the same command. Command 12 ends the
                // test with -1, so command 20 never appears here.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 10, 9, 11, 12 }, tree.Select(t => t.Command_id).Distinct());
                // The BIT command itself failed, yet the test still finishes with success because
                // its fail target leads on to commands that pass.
                Assert.Equal(TestState.Fail, bit_wait.Command_state);
                // Only the message for the error in the mask is kept as the result, so "Left
                // motor" does not appear.
                Assert.Equal("Right motor", bit_wait.Test_param_list[0].Result_values);
                Assert.Equal("SN4711", robot.Link.Control("get string.2"));
                Assert.Equal("12", ate.Control("get pistons"));
                // Parameter 4 was set to 77 at command 2. After the factory default it must equal
                // the robot's default again.
                Assert.Equal(robot.Link.Control("get default.4"), robot.Link.Control("get param.4"));
            }
            finally
            {
                // Restored even when an assertion fails, so the robot's shared state stays as the
                // other tests expect.
                robot.Link.Control("set param.4 " + blade_height);
                robot.Link.Control("set param.7 " + rain_delay);
                robot.Link.Control("set string.2 " + version_name);
                Manager.Release_device(DeviceType.Ate, ConnectionType.Serial_port);
                Manager.Release_device(DeviceType.Mulitimeter, ConnectionType.Serial_port);
            }
        }
    }

    [Fact]
    public void A_sub_test_runs_inline_and_the_clock_runs_on_after_it()
    {
        // This command belongs to the sub test 901, not to the calling test 900.
        var sub_command = Command(1, CommandFunctions.Api, TELEMETRY, -1);
        sub_command.Test_id = 901;
        Manager.Add_temp_test(new Test { Test_id = 901, Test_name = "Sub test", Test_mode = TestMode.Normal, Required_loops = 1, Test_commands = new List<TestCommand> { sub_command } });
        // A Sub_test command runs test 901 in place, then waits its 400 ms Delay before it passes
        // on to command 2.
        var call = Command(1, CommandFunctions.Sub_test, 0, 2);
        call.Internal_test_id = 901;
        call.Delay = 400;
        var test = New_test(TestMode.Normal, call, Command(2, CommandFunctions.Api, TELEMETRY, -1));

        Assert.Equal(TestState.Finish_Success, Run(test));
        // The sub test's own outcome is stored on the calling command.
        Assert.Equal(TestState.Finish_Success, call.Internal_test_result);
        // The delay after the sub test counts in the test's run time.
        TimeSpan sub_test_end = Test_list.Find(t => t.Test_id == 901).Test_run_time;
        // The sub test's run time ends before the delay, so the caller's total must be at least
        // 400 ms longer; the message prints both times if it is not.
        Assert.True(test.Test_run_time - sub_test_end >= TimeSpan.FromMilliseconds(400), test.Test_run_time + " " + sub_test_end);
    }

    [Fact]
    public void Cancel_and_system_failure_end_a_running_test()
    {
        // Registered first only so that the next New_test with the same id has something to
        // replace.
        New_test(TestMode.Normal, Command(1, CommandFunctions.Api, TELEMETRY, -1));
        var prompt = Command(1, CommandFunctions.User_message, 0, -1);
        prompt.User_message = "Keep the robot still";
        prompt.Ok_button_text = DialogsUserButton.Ok;
        var test = New_test(TestMode.Normal, prompt);
        Assert.Same(test, Test_list.Single(t => t.Test_id == 900));

        // Cancels as soon as the prompt is shown, so the test ends while it is waiting for the
        // user.
        EventHandler<BaseEventArgs> client = (sender, e) =>
        {
            if (e is TestResultEvent message && message.Message == "Keep the robot still")
                Later(() => Manager.Cancel_diagnostic_process());
        };
        Assert.Equal(TestState.Canceled, Run(test, client));
        // After the cancel, the robot's button state must end in "50" before the next run starts.
        ConnectedRobot.Wait_until(() => robot.Link.Control("get buttons").EndsWith("50"), "the stop button");

        var bit = Command(1, CommandFunctions.Api, BIT, -1, results: new TestCommandParam { Result_name = "BIT", Sampling_timeout = 15000 });
        // BIT number 8: the side thread waits for "0,8", then stops the test with a system failure
        // while it waits for the result.
        bit.Api_message_type = 8;
        bit.Wait_for_result = true;
        test = New_test(TestMode.Normal, bit);
        Task.Run(() =>
        {
            ConnectedRobot.Wait_until(() => robot.Link.Control("get bit") == "0,8", "the BIT start");
            Thread.Sleep(300);
            Manager.Stop_test_by_system_failure("Charger lost");
        });
        Assert.Equal(TestState.Finish_Fail, Run(test));
        // The failure text becomes the waiting command's result value.
        Assert.Equal("Charger lost", bit.Test_param_list[0].Result_values);
    }

    [Fact]
    public void An_auto_test_sends_its_results_to_the_sql_server()
    {
        // Auto mode with a robot device listed, so the finished test posts its results to the
        // database.
        var test = New_test(TestMode.Auto, Command(1, CommandFunctions.Api, TELEMETRY, -1, results: Range(0, 28000, 29000)));
        test.Devices.Add(Device(DeviceType.Robot));
        // Saved so the global Database_api can be restored for later tests.
        DatabaseAPI database = Manager.Database_api;
        // Nothing listens at the SQL server's address; Connect's 1 s timeout is kept for the calls that follow.
        var server = new SqlAPI { Database_path = "sqlmain.example\\DMZ-SQL,1010", Database_username = "svc_user", Database_password = "<password>", Database_initial_catalog = "SW_ROBOTOOLS" };
        Assert.ThrowsAny<System.Data.SqlClient.SqlException>(() => server.Connect("1", false));
        Manager.Database_api = server;
        // The network check clears the flag now and then: it is held up while the test runs.
        var hold = new Timer(_ => Manager.Remote_sql_server_connection = true, null, 0, 20);
        try
        {
            // Waits up to 60 s for the insert event while the test runs.
            var inserted = ConnectedRobot.Wait_for<StoredProcedureEvent>(e => e.Procedure == "dbo.usp_InsertClientTestResult", () => Run(test), 60000);
            // The insert fails because nothing answers, but the test's own state stays
            // Finish_Success.
            Assert.False(inserted.Success);
            Assert.Equal(TestState.Finish_Success, test.Test_state);
        }
        finally
        {
            // The timer is disposed before the flag is cleared, so no last tick sets it back to
            // true.
            hold.Dispose();
            Manager.Remote_sql_server_connection = false;
            Manager.Database_api = database;
        }
    }

    /// <summary>
    /// Ranges and expected values decide pass or fail; a value outside the required range is
    /// sampled again until the timeout; one outside the expected range is retried Max_retry times.
    /// </summary>
    [Theory]
    [InlineData(28000, 29000, null, 0, TestState.Finish_Success, 1)]
    [InlineData(29000, 30000, null, 0, TestState.Finish_Fail, 1)]
    [InlineData(null, null, 28800, 0, TestState.Finish_Success, 1)]
    [InlineData(null, null, 1, 0, TestState.Finish_Fail, 1)]
    [InlineData(29000, 30000, null, 2, TestState.Finish_Fail, 3)]
    public void Analysis_rules_decide_the_result(int? min, int? max, int? expected, int retries, TestState state, int sent)
    {
        // The robot reports a calibration state of 28800. Range 28000 to 29000 passes, and 29000
        // to 30000 fails. Expected 28800 passes, and 1 fails. With 2 retries a failing range sends
        // 1 + 2 = 3 requests.
        var result = expected == null ? Range(0, min.Value, max.Value) : Equal_to(expected.Value);
        result.Max_retry = retries;
        // Clears the range so that only the expected values decide the result.
        if (expected != null)
            result.Min_expected_value = result.Max_expected_value = null;
        var command = Command(1, CommandFunctions.Api, MISCELLANEOUS, -1, results: result);
        command.Api_message_type = CALIBRATION_STATE;
        robot.Link.Control("set calibrations 28800");
        // count.22 counts the MISCELLANEOUS messages the robot has received; the difference gives
        // the number of requests sent.
        int before = int.Parse(robot.Link.Control("get count.22"));
        try
        {
            Assert.Equal(state, Run(New_test(TestMode.Normal, command)));
            Assert.Equal(sent, int.Parse(robot.Link.Control("get count.22")) - before);
        }
        finally
        {
            // Set back to 3, the value the branching test's calibration-state command expects.
            robot.Link.Control("set calibrations 3");
        }
    }

    [Fact]
    public void Sampling_goes_on_until_the_required_range_or_the_timeout()
    {
        // The range 0 to 100000 always passes; only Required_value_min 29000 keeps the sampling
        // going. Telemetry 0 sits at 28800, below that minimum.
        var result = Range(0, 0, 100000);
        result.Required_value_min = 29000;
        result.Sampling_timeout = 1500;
        result.Sampling_delay = 100;
        var command = Command(1, CommandFunctions.Api, TELEMETRY, -1, results: result);
        var waited = System.Diagnostics.Stopwatch.StartNew();
        // The value never reaches 29000, so sampling runs the full 1500 ms. The test still passes
        // because the expected range holds.
        Assert.Equal(TestState.Finish_Success, Run(New_test(TestMode.Normal, command)));
        Assert.InRange(waited.ElapsedMilliseconds, 1500, 10000);

        result.Sampling_timeout = 20000;
        // Raises telemetry above the minimum after 800 ms, so sampling must end then rather than
        // at the new 20 s timeout.
        Task.Run(() => { Thread.Sleep(800); robot.Link.Control("set telemetry.0 29500"); });
        try
        {
            waited.Restart();
            Assert.Equal(TestState.Finish_Success, Run(New_test(TestMode.Normal, command)));
            // The result kept is the first sample that met the minimum.
            Assert.Equal(29500, (int)command.Test_param_list[0].Result_values);
            Assert.InRange(waited.ElapsedMilliseconds, 800, 10000);
        }
        finally
        {
            // Restores 28800, the value the other telemetry ranges expect.
            robot.Link.Control("set telemetry.0 28800");
        }
    }

    [Fact]
    public void A_later_result_parameter_samples_until_its_own_timeout()
    {
        var result = Range(0, 0, 100000);
        result.Required_value_min = 29000;
        result.Sampling_timeout = 1500;
        result.Sampling_delay = 100;
        // Only the second parameter has a required minimum. It must stop at its own 1500 ms
        // timeout, so the whole run has to end within 10 s.
        var test = New_test(TestMode.Normal, Command(1, CommandFunctions.Api, TELEMETRY, -1, results: new[] { Range(0, 0, 100000), result }));
        Task task = Manager.Start_test(test);
        try
        {
            Assert.True(task.Wait(10000), "the sampling did not end");
            Assert.Equal(TestState.Finish_Success, test.Test_state);
        }
        finally
        {
            // A run still going is cancelled, so it does not overlap the next test on the shared
            // engine.
            if (!task.IsCompleted)
            {
                Manager.Cancel_diagnostic_process(false);
                task.Wait(ConnectedRobot.TIMEOUT_MS);
            }
        }
    }

    [Fact]
    public void A_command_fails_when_any_of_its_result_parameters_fails()
    {
        // The first range passes on 28800 and the second, 0 to 10, fails. The command fails and
        // the second parameter is marked Fail.
        var command = Command(1, CommandFunctions.Api, TELEMETRY, -1, results: new[] { Range(0, 28000, 29000), Range(0, 0, 10) });
        Assert.Equal(TestState.Finish_Fail, Run(New_test(TestMode.Normal, command)));
        Assert.Equal(TestState.Fail, command.Test_param_list[1].Result_state);
    }

    /// <summary>
    /// A fail goes to its numeric target in the same loop (command 3 is disabled only in loop 1),
    /// a disabled command is skipped to its pass target, and each loop starts at its first command.
    /// </summary>
    [Fact]
    public void Branches_follow_pass_fail_and_skip_targets_within_each_loop()
    {
        var commands = new List<TestCommand>();
        // Loop 2's commands are added before loop 1's, yet the asserted path runs loop 1 first.
        foreach (int loop in new[] { 2, 1 })
        {
            // Telemetry of 28800 is outside 0 to 10, so this always fails and goes to command 3;
            // command 2 is never reached.
            var failing = Command(1, CommandFunctions.Api, TELEMETRY, 2, "3", results: Range(0, 0, 10));
            var never = Command(2, CommandFunctions.Api, TELEMETRY, -1);
            var skipped = Command(3, CommandFunctions.Api, TELEMETRY, 4);
            skipped.Command_enable = loop == 2;
            var last = Command(4, CommandFunctions.Api, TELEMETRY, -1, results: Range(0, 28000, 29000));
            foreach (var command in new[] { failing, never, skipped, last })
            {
                command.Loop_id = loop;
                commands.Add(command);
            }
        }
        var test = New_test(TestMode.Normal, commands.ToArray());
        test.Required_loops = 2;
        var path = new List<string>();
        EventHandler<BaseEventArgs> client = (sender, e) =>
        {
            if (e is UpdateTestTreeEvent update && update.Command_end)
                lock (path) path.Add(update.Loop_index + "." + update.Test_tree.Command_id + " " + update.Test_tree.Result_status);
        };

        Assert.Equal(TestState.Finish_Success, Run(test, client));
        Assert.Equal(new[] { "1.1 Fail", "1.3 Skip", "1.4 Finish_Success", "2.1 Fail", "2.3 Pass", "2.4 Finish_Success" }, path);
    }

    [Fact]
    public void A_disabled_last_command_finishes_the_test()
    {
        var last = Command(2, CommandFunctions.Api, TELEMETRY, -1);
        // Disabled with pass target -1, so skipping it ends the test with success.
        last.Command_enable = false;
        Assert.Equal(TestState.Finish_Success, Run(New_test(TestMode.Normal, Command(1, CommandFunctions.Api, TELEMETRY, 2), last)));
    }

    [Fact]
    public void In_ignor_fail_mode_a_failing_last_command_finishes_the_test()
    {
        // The command fails and its fail target is 2, which no command has; in Ignor_fail mode the
        // test still finishes with success.
        var test = New_test(TestMode.Ignor_fail, Command(1, CommandFunctions.Api, TELEMETRY, -1, "2", results: Range(0, 0, 10)));
        Assert.Equal(TestState.Finish_Success, Run(test));
    }

    [Fact]
    public void A_long_parameter_takes_four_offsets_and_four_bytes()
    {
        var index = new ApiMessageParameterType("Index", ApiMessageParameterType.ParameterType.Short) { Calculated_value = 4 };
        var value = new ApiMessageParameterType("Value", ApiMessageParameterType.ParameterType.Long) { Calculated_value = 0x01020304 };
        var message = new ApiMessageCommandType("Eeprom_param_set", PARAM_SET, null, new List<ApiMessageParameterType> { index, value });
        // Each parameter becomes offsets:bytes, low byte first, joined by ";". The Short index 4
        // gives "0,1:4,0". The Long 0x01020304 follows at offsets 2 to 5 as "4,3,2,1".
        Assert.Equal("0,1:4,0;2,3,4,5:4,3,2,1", Manager.Get_testing_param_to_change(PARAM_SET, message));
    }
}
