/*
 * Turns in-memory test objects into DataTables, sends them to SQL Server stored procedures as
 * table-valued parameters, and reads database tables, user-defined types and stored procedures
 * into backup lists. Insert_client_test_result flattens a list of finished tests into three tables
 * and hands them to Run_insert_client_test_result_stored_procedure, which calls
 * dbo.usp_InsertClientTestResult once. Run_build_test_stored_procedure builds four tables per test
 * and calls dbo.usp_BuildTest once per test. Both runners act only when
 * Remote_sql_server_connection or IsWorkingWithSQLExpress is set, report the outcome by publishing
 * a StoredProcedureEvent instead of throwing, and may re-point the shared Database_api at the
 * SW_TESTING catalog. The Sql_server_get_* helpers re-point the db handler they are given at each
 * database in turn, so that handler keeps the last setting afterwards.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;


using Newtonsoft.Json;
using Server.API;
using Server.Events;




namespace Server
{
    using static GlobalVariables;
    public static partial class Manager
    {
        #region Methods

        /// <summary>
        /// Each test gives one summary row, plus BIT rows and detail rows for the commands
        /// performed in the test's current loop. All rows go into the same three tables, so one
        /// stored procedure call covers the whole list. An empty list still makes the call, with
        /// empty tables. Any exception thrown while building rows is rethrown to the caller, while
        /// database errors are handled inside the runner.
        /// </summary>
        public static void Insert_client_test_result(List<Test> tests)
        {
            // Used here only for its three empty DataTables, whose columns must match the row keys
            // set below; the runner builds its own SQLTestingTableType and attaches these tables
            // to it.
            SQLTestingTableType tables_to_insert = new SQLTestingTableType();
            DataTable ClientTestResult_table = tables_to_insert.TVP_client_test_result;
            DataTable ClientTestResultDetails_table = tables_to_insert.TVP_client_test_result_details;
            DataTable BITTestResult_table = tables_to_insert.TVP_bit_test_result;

            TestMeasuredResultJSON test_result_json;
            JsonSerializerSettings settings;
            int out_result;
            try
            {
                // One settings object serves every serialization in the loop: no indentation keeps
                // each JSON value on one line in its cell, and the DictionaryAsArrayResolver
                // shapes every object serialized below.
                settings = new JsonSerializerSettings();
                settings.Formatting = Newtonsoft.Json.Formatting.None;
                settings.ContractResolver = new DictionaryAsArrayResolver();
                foreach (Test test in tests)
                {
                    DataRow row_result = ClientTestResult_table.NewRow();
                    row_result["TestID"] = test.Test_id;
                    // The 24-hour clock, e.g. "2024-01-01 14:05:07:123". The value is stored as a
                    // string, not a DateTime.
                    row_result["ResultDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff");
                    row_result["Result"] = test.Test_state;
                    // App_version and Client_type come from GlobalVariables, so every row and the
                    // call share the same values.
                    row_result["ClientVersion"] = App_version;
                    row_result["StationName"] = test.Station_name;
                    // Stores 0 when the test has no Robot device; otherwise the first Robot
                    // device's connection type as the integer from GetHashCode. Find runs twice,
                    // and both calls return the same first match.
                    row_result["ConnectionType"] = test.Devices.Find(device => device.Device_type == DeviceType.Robot) == null ?
                                             0 : test.Devices.Find(device => device.Device_type == DeviceType.Robot).Connection_type.GetHashCode();
                    // Zero or negative temperatures are stored as 0, e.g. -3 becomes 0 and 25
                    // stays 25.
                    row_result["AmbientTemperature"] = test.Robot_info.Ambient_temperature > 0 ? test.Robot_info.Ambient_temperature : 0;
                    row_result["BatteryVoltage"] = test.Robot_info.Battery_voltage;
                    row_result["RobotType"] = test.Robot_type.GetHashCode();
                    row_result["RobotModelID"] = test.Robot_info.Model_id;
                    row_result["RobotBrandID"] = test.Robot_info.Brand_id;
                    row_result["RobotConfiguration"] = test.Robot_info.Robot_configuration;
                    row_result["RobotSerialNumber"] = test.Robot_info.Robot_serial_number;
                    row_result["MainboardSerial"] = test.Robot_info.Mainboard_serial_number;
                    row_result["SoftwareVersionRelease"] = test.Robot_info.Software_release_id;
                    row_result["SoftwareVersionTest"] = test.Robot_info.Software_test_id;
                    row_result["MonitorSoftwareVersionRelease"] = test.Robot_info.Monitor_release_id;
                    row_result["MonitorSoftwareVersionTest"] = test.Robot_info.Monitor_test_id;
                    row_result["UISoftwareVersion"] = test.Robot_info.UI_software_id;
                    row_result["BLESoftwareVersion"] = test.Robot_info.BLE_software_id;
                    row_result["TestLoop"] = test.Loop_index;
                    row_result["TestCycle"] = test.Cycle_index;
                    row_result["TestRunTime"] = test.Test_run_time;
                    ClientTestResult_table.Rows.Add(row_result);

                    // Only commands with Command_performed set and Loop_id equal to the test's
                    // Loop_index produce rows. Commands from other loops, or commands not run, are
                    // skipped entirely. FindAll returns an empty list when nothing matches.
                    foreach (TestCommand test_command in test.Test_commands.FindAll(comm => comm.Command_performed && comm.Loop_id == test.Loop_index))
                    {
                        // A BIT row is written only for commands that carry Bit_results. RobotType
                        // is copied from the parent test, not from the command.
                        if (test_command.Bit_results != null)
                        {
                            var row_bit = BITTestResult_table.NewRow();
                            row_bit["TestID"] = test_command.Test_id;
                            row_bit["CommandID"] = test_command.Command_id;
                            row_bit["RobotType"] = test.Robot_type.GetHashCode();
                            row_bit["BITID"] = test_command.Bit_results.Bit_id;
                            row_bit["Pass"] = test_command.Bit_results.Test_pass;
                            row_bit["ErrorNumber"] = test_command.Bit_results.Bit_error;
                            // When a serialized collection is null, JsonConvert writes the text
                            // "null" rather than leaving the cell empty.
                            row_bit["InputParameters"] = JsonConvert.SerializeObject(test_command.Bit_results.Actual_input_parameters, settings);
                            row_bit["OutputParameters"] = JsonConvert.SerializeObject(test_command.Bit_results.Output_parameters, settings);
                            row_bit["ErrorMessages"] = JsonConvert.SerializeObject(test_command.Bit_results.Bit_recived_errors, settings);

                            BITTestResult_table.Rows.Add(row_bit);
                        }
                        // Every parameter of a performed command gets a detail row, whether or not
                        // the command also produced a BIT row.
                        foreach (TestCommandParam param in test_command.Test_param_list)
                        {
                            DataRow row_detail = ClientTestResultDetails_table.NewRow();
                            row_detail["TestCommandParamsID"] = param.TestCommandParamID;
                            row_detail["TestID"] = param.Test_id;
                            row_detail["CommandID"] = param.Command_id;
                            // The result type is decided in this order. It starts as Object with
                            // an empty measured string. Non-null Result_values makes it String and
                            // stores its text. If the command has BIT results, Bit overrides
                            // everything. Otherwise, text that parses as Int32 makes it Numeric.
                            // Examples: "42" without BIT gives Numeric, "4.2" gives String, null
                            // without BIT gives Object, and any value with BIT gives Bit.
                            ResultType result_type = ResultType.Object;
                            String measured_result = "";
                            if (param.Result_values != null)
                            {
                                result_type = ResultType.String;
                                measured_result = param.Result_values.ToString();
                            }
                            if (test_command.Bit_results != null)
                                result_type = ResultType.Bit;
                            else
                            {
                                // Only whether parsing succeeds matters; out_result is never read.
                                // Decimals and values outside the Int32 range, such as
                                // "3000000000", fail to parse and stay String.
                                if (param.Result_values != null && Int32.TryParse(param.Result_values.ToString(), out out_result))
                                    result_type = ResultType.Numeric;
                            }
                            test_result_json = new TestMeasuredResultJSON()
                            {
                                Command_name = test_command.Command_name,
                                Param_name = param.Result_name,
                                Result_type = result_type,
                                Measured_result = measured_result
                            };
                            // Each detail row holds a single JSON object combining the command
                            // name, parameter name, result type and measured text.
                            row_detail["MeasuredResultJSON"] = JsonConvert.SerializeObject(test_result_json, settings);
                            
                            ClientTestResultDetails_table.Rows.Add(row_detail);
                        }
                    }
                }
                // Runs only after every test has been flattened, so a failure while building rows
                // means nothing is sent.
                Run_insert_client_test_result_stored_procedure(Client_type.GetHashCode(),
                                              ClientTestResult_table,
                                              ClientTestResultDetails_table,
                                              BITTestResult_table
                                              );
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sends the three prepared tables to dbo.usp_InsertClientTestResult. If neither flag is
        /// set, it returns without calling the database and without publishing an event. Any
        /// failure inside, including a failed cast or a missing output value, is published as a
        /// failed StoredProcedureEvent carrying the exception message instead of being thrown.
        /// </summary>
        public static void Run_insert_client_test_result_stored_procedure(Int32 client_id,
                                                                         DataTable client_test_result_table,
                                                                         DataTable client_test_result_details_table,
                                                                         DataTable bit_test_result_table
                                                                         )
        {
            if (Remote_sql_server_connection || IsWorkingWithSQLExpress)
            {
                try
                {
                    // For non-Express connections, the shared Database_api is switched to the
                    // SW_TESTING catalog, and later users of Database_api see that catalog too.
                    // Express connections keep whatever database is currently set.
                    if (!Database_api.Is_sql_express)
                    {
                        Database_api.Database_initial_catalog = "SW_TESTING";
                    }
                    SQLTestingTableType tables_to_insert = new SQLTestingTableType();

                    tables_to_insert.Proc_parameters.Add("@ClientID", client_id);
                    // Three output parameters are requested, but only @ClientTestResultID is read
                    // from the results.
                    tables_to_insert.Stored_proc_output_param = new List<string>() { "@ClientTestResultID", "@ClientTestResultDetailID","@BITTestResultID" };
                    tables_to_insert.TVP_client_test_result = client_test_result_table;
                    tables_to_insert.TVP_client_test_result_details = client_test_result_details_table;
                    tables_to_insert.TVP_bit_test_result = bit_test_result_table;

                    // The parameter names must match the procedure's parameters; the tables are
                    // passed as table-valued parameters.
                    tables_to_insert.Proc_parameters.Add("@TVP_ClientTestResult", tables_to_insert.TVP_client_test_result);
                    tables_to_insert.Proc_parameters.Add("@TVP_ClientTestResultDetails", tables_to_insert.TVP_client_test_result_details);
                    tables_to_insert.Proc_parameters.Add("@TVP_BITTestResult", tables_to_insert.TVP_bit_test_result);

                    // If Database_api is not a SqlAPI, the as-cast yields null, the call throws,
                    // and the catch below publishes the failure.
                    var insert_results = (Database_api as SqlAPI).Run_stored_procedure("dbo.usp_InsertClientTestResult",
                                                  tables_to_insert.Proc_parameters,
                                                  tables_to_insert.Stored_proc_output_param
                                                  );
                    // The result is cast to int before publishing, so a missing or DBNull output
                    // value throws and leads to the failure event instead of the success event.
                    Publish(new StoredProcedureEvent("dbo.usp_InsertClientTestResult", true, "")
                    {
                        Client_test_result_id = (int)insert_results["@ClientTestResultID"]
                    },
                    false);
                }
                catch (Exception e)
                {
                    Publish(new StoredProcedureEvent("dbo.usp_InsertClientTestResult", false, e.Message),
                            false);
                }
            }
        }
        /// <summary>
        /// Builds a fresh set of four tables (test, devices, commands, parameters) for each test
        /// and calls dbo.usp_BuildTest once per test, publishing a success event with the new
        /// TestID each time. The try block surrounds the whole loop. The first failure stops all
        /// remaining tests and publishes one failure event, while calls already made for earlier
        /// tests stay done.
        /// </summary>
        public static void Run_build_test_stored_procedure(List<Test> tests, Int32 client_id, Int32 project_id)
        {
            if (Remote_sql_server_connection || IsWorkingWithSQLExpress)
            {
                try
                {
                    if (!Database_api.Is_sql_express)
                    {
                        Database_api.Database_initial_catalog = "SW_TESTING";
                    }
                    DataRow row_test, row_device, row_command, row_param;
                    foreach (Test test in tests)
                    {
                        // A new instance per test keeps the tables and Proc_parameters empty, so
                        // each call carries only this test's rows and parameters.
                        SQLTestingTableType tables_to_insert = new SQLTestingTableType();
                        tables_to_insert.Stored_proc_output_param = new List<string>() { "@TestID" };

                        row_test = tables_to_insert.TVP_test.NewRow();
                        String test_robot_configuration = "";
                        // Joins the configuration entries with commas and drops the trailing one,
                        // e.g. ["A","B"] gives "A,B". A null or empty configuration gives "".
                        if (test.Robot_configuration!=null)
                        {
                            foreach (var configuration in test.Robot_configuration)
                            {
                                test_robot_configuration += configuration + ",";
                            }

                            if (test_robot_configuration.EndsWith(","))
                                test_robot_configuration = test_robot_configuration.Remove(test_robot_configuration.Length - 1);
                        }
                        row_test["TestName"] = test.Test_name;
                        // Enum values are stored as the integers returned by GetHashCode, here and
                        // in the device, command and parameter rows below.
                        row_test["RobotType"] = test.Robot_type.GetHashCode();
                        row_test["RobotConfiguration"] = test_robot_configuration;
                        row_test["RequiredLoops"] = test.Required_loops;
                        row_test["RequiredTime"] = test.Required_time;
                        row_test["ButtonText"] = test.Button_text;
                        row_test["ButtonImagePath"] = test.Button_image_path;
                        row_test["TestMessage"] = test.Test_message;
                        row_test["TestImagePath"] = test.Test_image_path;
                        row_test["IsTest"] = test.Show_in_tests;
                        row_test["IsCalibration"] = test.Show_in_calibrations;
                        row_test["IsBITTests"] = test.Show_in_bit_test;
                        row_test["IsBITCalibration"] = test.Show_in_calibrations;
                        row_test["IndicationID"] = test.Indication_id;
                        row_test["TestDescription"] = test.Test_description;
                        row_test["WhenToRun"] = test.When_to_run;
                        // The version columns are taken from Robot_info rather than from the test
                        // itself.
                        row_test["SoftwareReleaseID"] = test.Robot_info.Software_release_id;
                        row_test["SoftwareTestID"] = test.Robot_info.Software_test_id;
                        row_test["MainboardID"] = test.Robot_info.Mainboard_version;
                        row_test["APIVersionID"] = test.Robot_info.Api_version;

                        tables_to_insert.TVP_test.Rows.Add(row_test);

                        // Each device of the test becomes one row in the device table.
                        foreach (var device in test.Devices)
                        {
                            row_device = tables_to_insert.TVP_test_device.NewRow();
                            
                            row_device["TestDeviceID"] = device.Test_device_id;
                            row_device["DeviceType"] = device.Device_type.GetHashCode();
                            row_device["RobotType"] = device.Robot_type.GetHashCode();
                            row_device["DeviceName"] = device.Device_name;
                            row_device["DefaultCOM"] = device.Default_com;
                            row_device["ConnectionTypeID"] = device.Connection_type.GetHashCode();

                            tables_to_insert.TVP_test_device.Rows.Add(row_device);
                        }
                        foreach (var command in test.Test_commands)
                        {
                            row_command = tables_to_insert.TVP_test_command.NewRow();

                            row_command["CommandID"] = command.Command_id;
                            row_command["LoopID"] = command.Loop_id;
                            // TestDeviceID is assigned only when this test has at least one device
                            // row. Otherwise the column keeps its default value in the new row.
                            if (tables_to_insert.TVP_test_device.Rows.Count != 0)
                                row_command["TestDeviceID"] = command.Device_id;
                            row_command["CommandFunctionID"] = command.Command_function.GetHashCode();
                            row_command["CommandName"] = command.Command_name;
                            row_command["APIMessageID"] = command.Api_message_id;
                            row_command["APIMessageType"] = command.Api_message_type;
                            row_command["SubAPIMessageType"] = command.Sub_api_message_type;
                            row_command["WaitForResult"] = command.Wait_for_result;
                            row_command["CommandParameters"] = command.Parameters;
                            row_command["UserMessage"] = command.User_message;
                            row_command["ImagePath"] = command.Image_path;
                            row_command["PassNextCommand"] = command.Pass_next_command;
                            row_command["FailNextCommand"] = command.Fail_next_command;
                            row_command["PassUserMessage"] = command.Pass_user_message;
                            row_command["FailUserMessage"] = command.Fail_user_message;
                            row_command["PassImagePath"] = command.Pass_Image_Path;
                            row_command["FailImagePath"] = command.Fail_Image_Path;
                            row_command["OkButtonText"] = command.Ok_button_text;
                            row_command["CancelButtonText"] = command.Cancel_button_text;
                            row_command["InternalCommandID"] = command.Internal_command_id;
                            row_command["InternalTestID"] = command.Internal_test_id;
                            row_command["MaxCommunicationRetry"] = command.Max_communication_retry;
                            row_command["CommandDelay"] = command.Delay;
                            row_command["IsCancelButtonStopTest"] = command.Is_cancel_button_stop_test;
                            // InternalBitCommand is always sent as an empty string.
                            row_command["InternalBitCommand"] = "";
                            tables_to_insert.TVP_test_command.Rows.Add(row_command);

                            // Each parameter of every command becomes a row. Rows are linked to
                            // their command through CommandID and LoopID, not through a generated
                            // key.
                            foreach (var param in command.Test_param_list)
                            {
                                row_param = tables_to_insert.TVP_test_command_params.NewRow();

                                // Expected values are joined the same way as the configuration,
                                // e.g. [1,2,3] gives "1,2,3" and an empty list gives "". There is
                                // no null check here, unlike for Robot_configuration.
                                var expected_values = "";
                                foreach (var value in param.Expected_values)
                                {
                                    expected_values += value + ",";
                                }
                                if (expected_values.EndsWith(","))
                                    expected_values = expected_values.Remove(expected_values.Length - 1);
                                row_param["CommandID"] = param.Command_id;
                                row_param["LoopID"] = param.Loop_id;
                                row_param["ParamIndex"] = param.Result_index;
                                row_param["ParamName"] = param.Result_name;
                                row_param["MinExpectedValue"] = param.Min_expected_value;
                                row_param["MaxExpectedValue"] = param.Max_expected_value;
                                row_param["AnalizeFunction"] = param.Analize_function.GetHashCode();
                                row_param["SamplingTime"] = param.Sampling_time;
                                row_param["SamplingNumber"] = param.Sampling_number;
                                row_param["SamplingDelay"] = param.Sampling_delay;
                                row_param["SamplingTimeout"] = param.Sampling_timeout;
                                row_param["RequiredValueMin"] = param.Required_value_min;
                                row_param["RequiredValueMax"] = param.Required_value_max;
                                row_param["ExpectedValues"] = expected_values;
                                row_param["InputMask"] = param.Input_mask;
                                row_param["MaxRetry"] = param.Max_retry;

                                tables_to_insert.TVP_test_command_params.Rows.Add(row_param);
                            }

                        }

                        // Scalar parameters are added after all rows are filled. The table
                        // parameters refer to the filled DataTables themselves.
                        tables_to_insert.Proc_parameters.Add("@ClientID", client_id);
                        tables_to_insert.Proc_parameters.Add("@ProjectID", project_id);

                        tables_to_insert.Proc_parameters.Add("@TVP_Test", tables_to_insert.TVP_test);
                        tables_to_insert.Proc_parameters.Add("@TVP_TestDevice", tables_to_insert.TVP_test_device);
                        tables_to_insert.Proc_parameters.Add("@TVP_TestCommand", tables_to_insert.TVP_test_command);
                        tables_to_insert.Proc_parameters.Add("@TVP_TestCommandParams", tables_to_insert.TVP_test_command_params);

                        var insert_results = (Database_api as SqlAPI).Run_stored_procedure("dbo.usp_BuildTest", 
                                                      tables_to_insert.Proc_parameters, 
                                                      tables_to_insert.Stored_proc_output_param
                                                      );
                        // A success event is published per test, so a list of three tests gives up
                        // to three events, each with its own New_test_id.
                        Publish(new StoredProcedureEvent("dbo.usp_BuildTest", true, "")
                        {
                            New_test_id = (int)insert_results["@TestID"]
                        },
                        false);
                    }
                }
                catch (Exception e)
                {
                    Publish(new StoredProcedureEvent("dbo.usp_BuildTest", false, e.Message),
                                                    false);
                }
            }

         }
        /// <summary>
        /// Copies a database value into destination, converting it to T, or to the underlying type
        /// when T is Nullable. A null or DBNull source leaves destination unchanged, and so does a
        /// failed conversion, with no error. Callers should therefore put a fallback value in
        /// destination first. Example: T int? with a long source 5 converts to Int32 5 and is
        /// stored; the source "abc" fails to convert and leaves destination as it was.
        /// </summary>
        public static void Get_object_value<T>(ref T destination, object source)
        {
            if (source == null || source == DBNull.Value)
                return;

            Type target_type = typeof(T);
            // GetUnderlyingType returns null for non-nullable types, so the ?? keeps T itself.
            // Convert.ChangeType cannot target Nullable<> directly, which is why this step is
            // needed.
            target_type = Nullable.GetUnderlyingType(target_type) ?? target_type;

            try
            {
                destination = (T)Convert.ChangeType(source, target_type);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Rebuilds Remote_sql_server_tables_to_backup from Db_tables_to_backup. For each entry it
        /// points the handler at the database, reads the table sorted by the configured column,
        /// passes the data to the entry's Save_table_function, and records a backup entry with the
        /// data, last data update, last structure update and the Update flag. The list is cleared
        /// first, so it holds only this pass. A failing entry is reported and skipped, and the rest
        /// continue.
        /// </summary>
        private static void Sql_server_get_tables(DatabaseAPI db_handler)
        {
            Remote_sql_server_tables_to_backup.Clear();
            DataTable table;
            foreach (var db_table in Db_tables_to_backup)
            {
                table = new DataTable();
                try
                {
                    // Only when both the global mode and this handler are SQL Express is the
                    // database opened by file path, e.g. Db_name "X" becomes X.mdf under
                    // LOCAL_ROBOTOOLS_SQL_SERVER_PATH. In every other case the database is
                    // selected by catalog name.
                    if (IsWorkingWithSQLExpress && db_handler.Is_sql_express)
                    {
                        db_handler.Database_path = Path.Combine(LOCAL_ROBOTOOLS_SQL_SERVER_PATH, db_table.Db_name + ".mdf");
                    }
                    else
                    {
                        db_handler.Database_initial_catalog = db_table.Db_name;
                    }
                    table = db_handler.Get_table(db_table.Table_name, db_table.Column_name_for_sorting);
                    // The save callback runs before the backup entry is built. If the callback or
                    // either timestamp query throws, no entry is added for this table.
                    db_table.Save_table_function(table);

                    var new_backup = new LocalDatabaseBackupType(db_table.Db_name,
                                                                 db_table.Table_name,
                                                                 table,
                                                                 db_handler.Get_last_updated_date_time(db_table.Table_name, DataBaseItemType.TABLE),
                                                                 db_table.Update
                                                                )
                    {
                        Last_modify_structure = db_handler.Get_last_updated_structure_date_time(db_table.Table_name)

                    };
                    Remote_sql_server_tables_to_backup.Add(new_backup);

                }
                catch (Exception e)
                {
                    // Errors are reported with the method name and table name, and the loop moves
                    // on to the next entry.
                    Catch_exception(e,
                                    "Sql_server_get_tables",
                                   7096,
                                   db_table.Table_name);
                }
            }
        }
        /// <summary>
        /// Works like Sql_server_get_tables, but reads no data: each entry gets an empty DataTable
        /// and a modification time queried as a USER_DEFINED_TYPE, with no structure timestamp and
        /// no save callback.
        /// </summary>
        private static void Sql_server_get_user_defined_tables(DatabaseAPI db_handler)
        {
            Remote_sql_server_user_defined_tables_to_backup.Clear();
            DataTable table;
            foreach (var db_table in Db_user_defined_tables_to_backup)
            {
                table = new DataTable();
                try
                {
                    if (IsWorkingWithSQLExpress && db_handler.Is_sql_express)
                    {
                        db_handler.Database_path = Path.Combine(LOCAL_ROBOTOOLS_SQL_SERVER_PATH, db_table.Db_name + ".mdf");
                    }
                    else
                    {
                        db_handler.Database_initial_catalog = db_table.Db_name;
                    }

                    // Table_name is used as the name of the user-defined type whose last update
                    // time is looked up.
                    var new_backup = new LocalDatabaseBackupType(db_table.Db_name,
                                                                 db_table.Table_name,
                                                                 table,
                                                                 db_handler.Get_last_updated_date_time(db_table.Table_name, DataBaseItemType.USER_DEFINED_TYPE),
                                                                 db_table.Update
                                                                );
                    Remote_sql_server_user_defined_tables_to_backup.Add(new_backup);

                }
                catch (Exception e)
                {
                    Catch_exception(e,
                                    "Sql_server_get_user_defined_tables",
                                   7319,
                                   db_table.Table_name);
                }
            }
        }
        /// <summary>
        /// Follows the same pattern for stored procedures: an empty DataTable plus the last update
        /// time queried as a STORED_PROCEDURE, with Table_name holding the procedure name.
        /// </summary>
        private static void Sql_server_get_stored_procedures(DatabaseAPI db_handler)
        {
            Remote_sql_server_stored_procedures_to_backup.Clear();
            DataTable table;
            foreach (var db_table in Db_store_procedures_to_backup)
            {
                table = new DataTable();
                try
                {
                    if (IsWorkingWithSQLExpress && db_handler.Is_sql_express)
                    {
                        db_handler.Database_path = Path.Combine(LOCAL_ROBOTOOLS_SQL_SERVER_PATH, db_table.Db_name + ".mdf");
                    }
                    else
                    {
                        db_handler.Database_initial_catalog = db_table.Db_name;
                    }

                    // Only entries whose timestamp query succeeds are added, so the list can be
                    // shorter than Db_store_procedures_to_backup.
                    var new_backup = new LocalDatabaseBackupType(db_table.Db_name,
                                                                 db_table.Table_name,
                                                                 table,
                                                                 db_handler.Get_last_updated_date_time(db_table.Table_name, DataBaseItemType.STORED_PROCEDURE),
                                                                 db_table.Update
                                                                );
                    Remote_sql_server_stored_procedures_to_backup.Add(new_backup);

                }
                catch (Exception e)
                {
                    Catch_exception(e,
                                    "Sql_server_get_stored_procedures",
                                   7348,
                                   db_table.Table_name);
                }
            }
        }
        #endregion

    }

}
