/*
 * Turns DataTables read from SQL into the static in-memory lists that Manager shares:
 * client-to-test mappings, tests, their devices, commands and command parameters, BITs, robot
 * models, software versions and debug info. It also queues local SQL Express tables for upload.
 * The loaders depend on their call order. The client test table must be loaded before tests,
 * because tests are filtered on it. Tests must be loaded before devices and commands, and commands
 * before parameters, because each later loader attaches its rows to objects already in Test_list.
 * On an exception, each loader reports it, sets Network_connection to false and passes it to
 * Catch_exception, leaving whatever rows were already read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using static Server.GlobalVariables;
using Server.Events;
namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// take all local tables that can be uploaded to server
        /// </summary>
        /// <param name="db_handler"></param>
        static void Get_local_tables_to_upload(DatabaseAPI db_handler)
        {
            // Reassigned for every table in the loop, so nothing from one table carries over to
            // the next.
            DataTable table;

            // Each entry names a database and a table; the database is opened as a separate .mdf
            // file under the local SQL Server path.
            foreach (DbTablesType db_table in Db_local_db_tables_to_upload)
            {
                table = new DataTable();

                try
                {
                    // Both the global flag and the handler's own flag must be set; otherwise no
                    // table is read and nothing is queued.
                    if (GlobalVariables.IsWorkingWithSQLExpress && db_handler.Is_sql_express)
                    {
                        // Changes the handler's shared Database_path, so after the loop the
                        // handler points at the last database visited. For example, Db_name "X"
                        // gives LOCAL_ROBOTOOLS_SQL_SERVER_PATH\X.mdf.
                        db_handler.Database_path = Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, (db_table.Db_name + ".mdf"));

                        if (db_handler.IsTableExists(db_table.Table_name))
                        {
                            table = db_handler.Get_table(db_table.Table_name);
                            // Empty tables are never queued. A table that was queued before and is
                            // now empty keeps its earlier entry, because the RemoveAll below only
                            // runs for non-empty tables.
                            if (table.Rows.Count > 0)
                            {
                                var item = new LocalDatabaseBackupType(db_table.Db_name, db_table.Table_name, table,
                                db_handler.Get_last_updated_date_time(db_table.Table_name, DataBaseItemType.TABLE),
                                db_table.Update);

                                // A table queued by an earlier check is replaced, not queued twice.
                                Local_sql_server_tables_to_upload.RemoveAll(x => x.Table_name == item.Table_name);
                                // Entries are matched by table name alone, so two databases
                                // holding a table of the same name leave only the later one
                                // queued.
                                Local_sql_server_tables_to_upload.Add(item);
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // The catch is inside the loop, so a failure on one table is logged and the
                    // remaining tables are still checked.
                    Catch_exception(e, "Get_local_tables_to_upload");
                }
            }
        }

        /// <summary>
        /// copy the table test type and start to save it to our list
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_tests_type_table_to_list(DataTable data_table)
        {
            // Both lists are replaced before reading. A failure partway leaves them holding only
            // the rows processed so far, and devices and commands loaded afterwards attach only to
            // these new Test objects.
            Test_list = new List<Test>();
            All_clients_test_list = new List<Test>();

            try
            {
                // Every column here is optional: a missing column or a DBNull leaves the Test
                // default for that field. The direct casts are unboxing, so a column whose stored
                // type differs (for example a bigint read as int) throws and aborts the whole
                // load.
                foreach (DataRow row in data_table.Rows)
                {
                    var test_type = new Test();
                    #region insert table data to test type lists
                    /* row for each column in sql */
                    if (data_table.Columns.Contains("TestID") && !(row["TestID"] == DBNull.Value)) test_type.Test_id = (int)row["TestID"];
                    if (data_table.Columns.Contains("TestName") && !(row["TestName"] == DBNull.Value)) test_type.Test_name = row["TestName"].ToString();
                    // Unboxes to int first and then converts to the enum, so the column must hold
                    // a 32-bit integer.
                    if (data_table.Columns.Contains("RobotType") && !(row["RobotType"] == DBNull.Value)) test_type.Robot_type = (RobotType)(int)row["RobotType"];
                    if (data_table.Columns.Contains("RobotConfiguration") && !(row["RobotConfiguration"] == DBNull.Value)) test_type.Robot_configuration = GlobalFunctions.Convert_db_string_format_to_List_int(row["RobotConfiguration"].ToString());
                    if (data_table.Columns.Contains("RequiredLoops") && !(row["RequiredLoops"] == DBNull.Value)) test_type.Required_loops = (int)row["RequiredLoops"];
                    if (data_table.Columns.Contains("RequiredTime") && !(row["RequiredTime"] == DBNull.Value)) test_type.Required_time = (TimeSpan)row["RequiredTime"];
                    if (data_table.Columns.Contains("ButtonText") && !(row["ButtonText"] == DBNull.Value)) test_type.Button_text = row["ButtonText"].ToString();
                    if (data_table.Columns.Contains("ButtonImagePath") && !(row["ButtonImagePath"] == DBNull.Value)) test_type.Button_image_path = row["ButtonImagePath"].ToString();
                    if (data_table.Columns.Contains("TestMessage") && !(row["TestMessage"] == DBNull.Value)) test_type.Test_message = row["TestMessage"].ToString();
                    if (data_table.Columns.Contains("TestImagePath") && !(row["TestImagePath"] == DBNull.Value)) test_type.Test_image_path = row["TestImagePath"].ToString();
                    if (data_table.Columns.Contains("IsTest") && !(row["IsTest"] == DBNull.Value)) test_type.Show_in_tests = (bool)row["IsTest"];
                    if (data_table.Columns.Contains("IsCalibration") && !(row["IsCalibration"] == DBNull.Value)) test_type.Show_in_calibrations = (bool)row["IsCalibration"];
                    if (data_table.Columns.Contains("IsBITTests") && !(row["IsBITTests"] == DBNull.Value)) test_type.Show_in_bit_test = (bool)row["IsBITTests"];
                    if (data_table.Columns.Contains("IsBITCalibration") && !(row["IsBITCalibration"] == DBNull.Value)) test_type.Show_in_bit_calibration = (bool)row["IsBITCalibration"];
                    if (data_table.Columns.Contains("IndicationID") && !(row["IndicationID"] == DBNull.Value)) test_type.Indication_id = (int)row["IndicationID"];
                    if (data_table.Columns.Contains("TestDescription") && !(row["TestDescription"] == DBNull.Value)) test_type.Test_description = row["TestDescription"].ToString();
                    if (data_table.Columns.Contains("WhenToRun") && !(row["WhenToRun"] == DBNull.Value)) test_type.When_to_run = row["WhenToRun"].ToString();
                    if (data_table.Columns.Contains("SoftwareReleaseID") && !(row["SoftwareReleaseID"] == DBNull.Value)) test_type.Robot_info.Software_release_id = (int)row["SoftwareReleaseID"];
                    // Unlike the other ids, this one is parsed from text, so it accepts any
                    // numeric column type; non-numeric text throws FormatException.
                    if (data_table.Columns.Contains("SoftwareTestID") && !(row["SoftwareTestID"] == DBNull.Value)) test_type.Robot_info.Software_test_id = int.Parse(row["SoftwareTestID"].ToString());
                    if (data_table.Columns.Contains("MainboardID") && !(row["MainboardID"] == DBNull.Value)) test_type.Robot_info.Mainboard_version = (int)row["MainboardID"];
                    if (data_table.Columns.Contains("APIVersionID") && !(row["APIVersionID"] == DBNull.Value)) test_type.Robot_info.Api_version = (int)row["APIVersionID"];

                    // Needs Client_test_type_table loaded first. It keeps only mappings for the
                    // running client type and this test's id.
                    List<ClientTestType> client_in_list = Client_test_type_table.FindAll((client => client.Client_id == Client_type && test_type.Test_id == client.Test_id));
                    #endregion

                    //add to new list that have also app not was in use so when we will get from the UI message of InActive app, we could pass on all the list to get back our app
                    All_clients_test_list.Add(test_type);

                    // A test with no mapping for the running client stays only in
                    // All_clients_test_list and is not offered in Test_list.
                    if (client_in_list.Count > 0)
                    {

                        foreach (ClientTestType client in client_in_list)
                        {
                            #region making differences between clients
                            // client_in_list already matches Client_type, so this branch runs only
                            // when the running client is Robotools; other clients add the test
                            // with all four version flags left unset.
                            if (client.Client_id == GlobalVariables.ClientType.Robotools) //filter depends on client id
                            {
                                // One test can have several mappings, one per project id. For
                                // example, rows for project 1 and project 3 set both
                                // Show_on_release_version and Show_on_dev_version. Project ids
                                // outside 1–4 set no flag.
                                switch (client.Project_id)
                                {
                                    case 1:
                                        {
                                            test_type.Show_on_release_version = true;
                                        }
                                        break;
                                    case 2:
                                        {
                                            test_type.Show_on_beta_version = true;
                                        }
                                        break;
                                    case 3:
                                        {
                                            test_type.Show_on_dev_version = true;
                                        }
                                        break;
                                    case 4:
                                        {
                                            test_type.Show_on_debug_mode = true;
                                        }
                                        break;
                                }
                            }
                            #endregion
                        }

                        // Added once per test, after all of its mappings have set their flags,
                        // however many mappings there are.
                        Test_list.Add(test_type);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any bad row ends the loop here; the rows after it are not loaded.
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_tests_type_table_to_list", 7504, "Insert Test type table");

            }
        }

        /// <summary>
        /// put test devices (used for the test) into the test type  lists
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_test_devices_table_to_list(DataTable data_table)
        {
            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    var device = new TestDeviceType();
                    #region insert table data to test type list
                    /* row for each column in sql */
                    if (!(row["TestDeviceID"] == DBNull.Value)) device.Test_device_id = (int)row["TestDeviceID"];
                    if (!(row["TestID"] == DBNull.Value)) device.Test_id = (int)row["TestID"];
                    // Unboxes straight to the enum, which works only when the stored value has the
                    // enum's underlying integer type.
                    if (!(row["ConnectionTypeID"] == DBNull.Value)) device.Connection_type = (ConnectionType)row["ConnectionTypeID"];
                    if (!(row["DeviceType"]== DBNull.Value)) device.Device_type = (DeviceType)row["DeviceType"];
                    if (!(row["RobotType"] == DBNull.Value)) device.Robot_type = (RobotType)row["RobotType"];
                    if (!(row["DeviceName"] == DBNull.Value)) device.Device_name = row["DeviceName"].ToString();
                    // All spaces are removed from the port name, so "COM 3" becomes "COM3".
                    if (!(row["DefaultCOM"] == DBNull.Value)) device.Default_com = row["DefaultCOM"].ToString().Replace(" ", "");
                    #endregion

                    // Devices whose test was filtered out of Test_list, or which is unknown, are
                    // dropped silently.
                    Test found_test = Test_list.Find(test => test.Test_id == device.Test_id);

                    // Appends without clearing, so calling this twice for the same Test_list adds
                    // each device twice; a fresh tests load gives empty device lists.
                    found_test?.Devices.Add(device);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_test_devices_table_to_list", 7547, "Insert Test devices table");

            }
        }

        /// <summary>
        /// put test commands (that will use in the test) into the test type lists
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_test_commands_table_to_list(DataTable data_table)
        {
            try
            {
                // These settings are used only for the InternalBitCommand JSON below; the resolver
                // controls how dictionary-shaped JSON is mapped.
                JsonSerializerSettings json_setting = new JsonSerializerSettings();
                json_setting.Formatting = Formatting.None;
                json_setting.ContractResolver = new DictionaryAsArrayResolver();
       
                foreach (DataRow row in data_table.Rows)
                {
                    var command = new TestCommand();
                    #region insert table data to Command lists

                    // TestID is read first so that rows for tests not in Test_list are skipped
                    // before any other column is parsed.
                    if (data_table.Columns.Contains("TestID") && !(row["TestID"] == DBNull.Value))   command.Test_id = (int)row["TestID"];

                  
                    var found_test = Test_list.Find(test => test.Test_id == command.Test_id); //get the relevant test id
                    if (found_test == null)
                    {
                        continue;
                    }
                    if (data_table.Columns.Contains("CommandID") && !(row["CommandID"] == DBNull.Value))                    command.Command_id = (int)row["CommandID"];
                    if (data_table.Columns.Contains("LoopID") && !(row["LoopID"] == DBNull.Value))                          command.Loop_id = (int)row["LoopID"];
                    if (data_table.Columns.Contains("CommandFunctionID") && !(row["CommandFunctionID"] == DBNull.Value))    command.Command_function = (CommandFunctions)row["CommandFunctionID"];
                    if (data_table.Columns.Contains("CommandName") && !(row["CommandName"] == DBNull.Value))                command.Command_name = row["CommandName"].ToString();
                    if (data_table.Columns.Contains("APIMessageID") && !(row["APIMessageID"] == DBNull.Value))              command.Api_message_id = (int)row["APIMessageID"];
                    if (data_table.Columns.Contains("APIMessageType") && !(row["APIMessageType"] == DBNull.Value))          command.Api_message_type = (int)row["APIMessageType"];
                    // byte.TryParse writes 0 into the field when the text is not a number from 0
                    // to 255, so a value such as 300 is stored as 0.
                    if (data_table.Columns.Contains("SubAPIMessageType") && !(row["SubAPIMessageType"] == DBNull.Value))    byte.TryParse(row["SubAPIMessageType"].ToString(),out command.Sub_api_message_type);
                    if (data_table.Columns.Contains("WaitForResult") && !(row["WaitForResult"] == DBNull.Value))            command.Wait_for_result = (bool)row["WaitForResult"];
                    if (data_table.Columns.Contains("CommandParameters") && !(row["CommandParameters"] == DBNull.Value))    command.Parameters = row["CommandParameters"].ToString();
                    if (data_table.Columns.Contains("UserMessage") && !(row["UserMessage"] == DBNull.Value))                command.User_message = row["UserMessage"].ToString();
                    if (data_table.Columns.Contains("ImagePath") && !(row["ImagePath"] == DBNull.Value))                    command.Image_path = row["ImagePath"].ToString();
                    // The pass target is read as an int and the fail target as text, so the two
                    // columns are expected to have different SQL types.
                    if (data_table.Columns.Contains("PassNextCommand") && !(row["PassNextCommand"] == DBNull.Value))        command.Pass_next_command = (int)row["PassNextCommand"];
                    if (data_table.Columns.Contains("FailNextCommand") && !(row["FailNextCommand"] == DBNull.Value))        command.Fail_next_command = row["FailNextCommand"].ToString();
                    if (data_table.Columns.Contains("PassUserMessage") && !(row["PassUserMessage"] == DBNull.Value))        command.Pass_user_message = row["PassUserMessage"].ToString();
                    if (data_table.Columns.Contains("PassImagePath") && !(row["PassImagePath"] == DBNull.Value))            command.Pass_Image_Path = row["PassImagePath"].ToString();
                    if (data_table.Columns.Contains("FailUserMessage") && !(row["FailUserMessage"] == DBNull.Value))        command.Fail_user_message = row["FailUserMessage"].ToString();
                    if (data_table.Columns.Contains("FailImagePath") && !(row["FailImagePath"] == DBNull.Value))            command.Fail_Image_Path = row["FailImagePath"].ToString();
                    // Enum.TryParse accepts either a member name or numeric text. On failure it
                    // writes the enum's default value into the field, with no error reported.
                    if (data_table.Columns.Contains("OkButtonText") && !(row["OkButtonText"] == DBNull.Value))              Enum.TryParse(row["OkButtonText"].ToString(), out command.Ok_button_text);
                    if (data_table.Columns.Contains("CancelButtonText") && !(row["CancelButtonText"] == DBNull.Value))      Enum.TryParse(row["CancelButtonText"].ToString(), out command.Cancel_button_text);
                    if (data_table.Columns.Contains("InternalCommandID") && !(row["InternalCommandID"] == DBNull.Value))    command.Internal_command_id = (int)row["InternalCommandID"];
                    if (data_table.Columns.Contains("InternalTestID") && !(row["InternalTestID"] == DBNull.Value))          command.Internal_test_id = (int)row["InternalTestID"];
                    if (data_table.Columns.Contains("MaxCommunicationRetry") && !(row["MaxCommunicationRetry"] == DBNull.Value)) command.Max_communication_retry = (int)row["MaxCommunicationRetry"];
                    if (data_table.Columns.Contains("CommandDelay") && !(row["CommandDelay"] == DBNull.Value))              command.Delay = (int)row["CommandDelay"];
                    if (data_table.Columns.Contains("IsCancelButtonStopTest") && !(row["IsCancelButtonStopTest"] == DBNull.Value))  command.Is_cancel_button_stop_test = (bool)row["IsCancelButtonStopTest"];
                    // A JSON list of BIT user messages, deserialized with the dictionary-as-array
                    // settings made above; malformed JSON throws and stops the whole load.
                    if (data_table.Columns.Contains("InternalBitCommand") && !(row["InternalBitCommand"] == DBNull.Value))
                        command.internal_bit_command = JsonConvert.DeserializeObject<List<BITUserMessage>>(row["InternalBitCommand"].ToString(), json_setting);
                    
                    if (data_table.Columns.Contains("TestDeviceID") && !(row["TestDeviceID"] == DBNull.Value)) //show the device name instead of the id in the user messages 
                    {
                        command.Device_id = (int)row["TestDeviceID"];
                        // Devices must be loaded before commands. The TestDeviceID must match a
                        // device of the same test; a command whose device is not found is skipped.
                        command.Device_type = Test_list.Find(test => test.Test_id == command.Test_id).Devices.Find(device => device.Test_device_id == command.Device_id);
                        // The command is not added to the test at all. Any parameters for it will
                        // then find no command to attach to.
                        if (command.Device_type == null)
                            continue;
                        command.Device_name = command.Device_type.Device_name;
                    }

                    #endregion
                    // Commands are appended in row order, so Test_commands keeps the order in
                    // which the table returned them.
                    found_test.Test_commands.Add(command);
                }

            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_test_commands_table_to_list", 7667, "Insert Test commands table");
            }
        }

        /// <summary>
        /// Insert to test type with 2,3 row in TestCommandParams table, the result list with result function, command id, loop id, and test id
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_test_command_param_table_to_list(DataTable data_table)
        {
            try
            {
                // This flat list is rebuilt on each call, while the per-command Test_param_list
                // collections are only appended to.
                Test_command_param_list = new List<TestCommandParam>();
                foreach (DataRow row in data_table.Rows)
                {
                    var test_command_param = new TestCommandParam();

                    #region insert table data to result list
                    // As in the devices loader, these columns are required; only InputMask and
                    // MaxRetry below are checked for existence.
                    if (!(row["TestCommandParamsID"] == DBNull.Value)) test_command_param.TestCommandParamID = (int)row["TestCommandParamsID"];
                    if (!(row["TestID"] == DBNull.Value)) test_command_param.Test_id = (int)row["TestID"];
                    if (!(row["CommandID"] == DBNull.Value)) test_command_param.Command_id = (int)row["CommandID"];

                    var found_test = Test_list.Find(test => test.Test_id == test_command_param.Test_id); //get the relevant test id

                    // Added before the test check, so the flat list holds every row, but rows for
                    // unknown tests carry only the three id fields.
                    Test_command_param_list.Add(test_command_param);

                    if (found_test == null)
                    {
                        continue;
                    }

                    if (!(row["LoopID"] == DBNull.Value)) test_command_param.Loop_id = (int)row["LoopID"];
                    if (!(row["ParamIndex"] == DBNull.Value)) test_command_param.Result_index = (int)row["ParamIndex"];
                    if (!(row["ParamName"] == DBNull.Value)) test_command_param.Result_name = row["ParamName"].ToString();
                    // Bounds are unboxed as int, so a decimal or float column throws instead of
                    // being rounded.
                    if (!(row["MinExpectedValue"] == DBNull.Value)) test_command_param.Min_expected_value = (int)row["MinExpectedValue"];
                    if (!(row["MaxExpectedValue"] == DBNull.Value)) test_command_param.Max_expected_value = (int)row["MaxExpectedValue"];
                    if (!(row["AnalizeFunction"] == DBNull.Value)) test_command_param.Analize_function = (ResultAnalizeFunction)row["AnalizeFunction"];
                    if (!(row["SamplingTime"] == DBNull.Value)) test_command_param.Sampling_time= (int)row["SamplingTime"];
                    if (!(row["SamplingNumber"] == DBNull.Value)) test_command_param.Sampling_number= (int)row["SamplingNumber"];
                    if (!(row["SamplingDelay"] == DBNull.Value)) test_command_param.Sampling_delay = (int)row["SamplingDelay"];
                    if (!(row["SamplingTimeout"] == DBNull.Value)) test_command_param.Sampling_timeout = (int)row["SamplingTimeout"];
                    if (!(row["RequiredValueMin"] == DBNull.Value)) test_command_param.Required_value_min = (int)row["RequiredValueMin"];
                    if (!(row["RequiredValueMax"] == DBNull.Value)) test_command_param.Required_value_max = (int)row["RequiredValueMax"];
                    // When expected values are present, the parsed list is stored and the result
                    // function is forced to Equal_to_value, so the row is judged by matching
                    // listed values.
                    if (!(row["ExpectedValues"] == DBNull.Value) && !(row["ExpectedValues"] == (object)string.Empty))
                    {
                        test_command_param.Expected_values = GlobalFunctions.Convert_db_string_format_to_List_int(row["ExpectedValues"].ToString());
                        test_command_param.Result_function = TestResultFunctions.Equal_to_value;
                    }
                    // Optional columns, so older tables without them still load and leave the
                    // defaults.
                    if (data_table.Columns.Contains("InputMask") && !(row["InputMask"] == DBNull.Value)) test_command_param.Input_mask = row["InputMask"].ToString();
                    if (data_table.Columns.Contains("MaxRetry") && !(row["MaxRetry"] == DBNull.Value)) test_command_param.Max_retry = (int)row["MaxRetry"];

                    // Commands must be loaded first. The param attaches to the command with the
                    // same Command_id and Loop_id; a param with no such command is not attached.
                    Test_list.Find(test => test.Test_id == test_command_param.Test_id)?.Test_commands.Find(command => command.Command_id == test_command_param.Command_id && command.Loop_id == test_command_param.Loop_id)?.Test_param_list.Add(test_command_param);

                    #endregion

                }

            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                // The label passed here says "results table", but the table being loaded is
                // TestCommandParams.
                Catch_exception(ex, "Insert_test_command_param_table_to_list", 7757, "Insert Test results table");
            }

        }

        /// <summary>
        /// put bit table into the bit type lists
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_bit_table_to_list(DataTable data_table)
        {
            try
            {
                // Replaced up front, so a failure leaves only the BITs read before it.
                BIT_table = new List<BIT>();
                //json parser setting to turn the input parameters and the output paraeters into lists with arrays in them
                JsonSerializerSettings json_setting = new JsonSerializerSettings();
                json_setting.Formatting = Formatting.None;
                json_setting.ContractResolver = new DictionaryAsArrayResolver();
                foreach (DataRow row in data_table.Rows)
                {
                    var bit = new BIT();
                    #region insert table data to bit type list
                    // TestID here is stored as a 64-bit value and must be unboxed as long before
                    // narrowing; an int column would throw InvalidCastException.
                    if (!(row["TestID"] == DBNull.Value)) bit.Test_id = (int)(long)row["TestID"];
                    if (!(row["RobotType"] == DBNull.Value)) bit.Robot_type = (RobotType)row["RobotType"];
                    if (!(row["RobotConfiguration"] == DBNull.Value)) bit.Robot_configuration = GlobalFunctions.Convert_db_string_format_to_List_int(row["RobotConfiguration"].ToString());
                    if (!(row["BITID"] == DBNull.Value)) bit.Bit_id = (int)row["BITID"];
                    if (!(row["BITType"] == DBNull.Value)) bit.Bit_type = (BITType)row["BITType"];
                    if (!(row["TestName"] == DBNull.Value)) bit.Bit_name = row["TestName"].ToString(); 
                    if (!(row["InputParameters"] == DBNull.Value))
                    {
                        bit.Input_parameters = JsonConvert.DeserializeObject<List<NameValue>>
                            (row["InputParameters"].ToString(), json_setting);
                        // Assigns the same list object, so until one of them is replaced, changes
                        // made through Actual_input_parameters are also seen through
                        // Input_parameters.
                        bit.Actual_input_parameters = bit.Input_parameters;
                    }
                    if (!(row["OutputParameters"] == DBNull.Value))
                    {
                        List<string> output_names;
                        output_names = JsonConvert.DeserializeObject<List<string>>
                            (row["OutputParameters"].ToString(), json_setting);
                        // Only names are stored in the table; each output starts with value 0. For
                        // example, ["a","b"] becomes two NameValue entries, a=0 and b=0.
                        bit.Output_parameters = output_names.Select(name => new NameValue(name,0)).ToList();
                    }
                    // Messages are JSON too; any parse error stops the load of all remaining BITs.
                    if (!(row["ErrorMessages"] == DBNull.Value)) bit.Error_messages = JsonConvert.DeserializeObject<List<IDMessage>>(row["ErrorMessages"].ToString(), json_setting);
                    if (!(row["UserMessages"] == DBNull.Value)) bit.User_messages = JsonConvert.DeserializeObject<List<BITUserMessage>>(row["UserMessages"].ToString(), json_setting);
                    if (!(row["SoftwareReleaseID"] == DBNull.Value)) bit.Software_release_id = (int)row["SoftwareReleaseID"];
                    if (!(row["SoftwareTestID"] == DBNull.Value)) bit.Software_test_id = (int)row["SoftwareTestID"];
                    if (!(row["MainboardID"] == DBNull.Value)) bit.Mainboard_id = (int)row["MainboardID"];
                    if (!(row["APIVersionID"] == DBNull.Value)) bit.Api_version_id = (int)row["APIVersionID"];

                    #endregion

                    // BITs are not linked to Test_list here; they stay in their own list keyed by
                    // Test_id and Bit_id.
                    BIT_table.Add(bit);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_bit_table_to_list", 7833, "Insert Bit table");
            }

        }

        /// <summary>
        /// insert the client test id into the matching list
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_client_test_type_table_to_list(DataTable data_table)
        {
            Client_test_type_table = new List<ClientTestType>();

            // Errors here are notified and drop Network_connection, as in the other loaders. The
            // list keeps the rows read before the failure. This table must be loaded before the
            // tests table, which filters on it.
            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    var client_test = new ClientTestType();
                    #region insert table data to status client list
                    // The stored integer is unboxed straight to ClientType, so the column must
                    // hold the enum's underlying type.
                    if (data_table.Columns.Contains("ClientID") && !(row["ClientID"] == DBNull.Value)) client_test.Client_id = (GlobalVariables.ClientType)row["ClientID"];
                    if (data_table.Columns.Contains("ProjectID") && !(row["ProjectID"] == DBNull.Value)) client_test.Project_id = (int)row["ProjectID"];
                    if (data_table.Columns.Contains("TestID") && !(row["TestID"] == DBNull.Value)) client_test.Test_id = (int)row["TestID"];
                    #endregion

                    // Duplicates are kept. In the tests loader, each duplicate mapping only sets
                    // the same flag again.
                    Client_test_type_table.Add(client_test);
                }

            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                // Only the description is passed, with no method name or code, unlike the other
                // loaders.
                Catch_exception(ex, error_description: "Insert client test type table");
            }
        }

        /// <summary>
        /// insert model table into the matching list
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_model_table_to_list(DataTable data_table)
        {
            // Replaced up front, so a failure leaves only the models read before it.
            Robot_models_table = new List<RobotModel>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    var robot_models = new RobotModel();

                    #region insert table data to model list
                    // The column names contain spaces and must match exactly. "product family id"
                    // is stored as the model's robot_type.
                    if (!(row["product family id"] == DBNull.Value)) robot_models.robot_type = (int)row["product family id"];
                    if (!(row["model id"] == DBNull.Value)) robot_models.model_id = (int)row["model id"];
                    if (!(row["model name"] == DBNull.Value)) robot_models.model_name = row["model name"].ToString();
                    if (!(row["product line name"] == DBNull.Value)) robot_models.product_line_name = row["product line name"].ToString();
                    #endregion

                    Robot_models_table.Add(robot_models);
                }
            }

            catch (Exception ex)
            {
                // Unlike the other loaders, this one shows a titled user message instead of
                // sending a notification.
                Show_user_message("SQL DATA", "There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_model_table_to_list", 7895, "Insert model table");
            }
        }

        /// <summary>
        /// insert software table into the matching list
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_software_versions_table_to_list(DataTable data_table)
        {
            // Replaced up front; the event below is published only if every row loads.
            Software_version_table = new List<SoftwareVerions>();
            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    var software_type = new SoftwareVerions();
                    #region insert table data to software list
                    if (!(row["Robot Type"] == DBNull.Value)) software_type.Robot_type = (int)row["Robot Type"];
                    if (!(row["Configuration"] == DBNull.Value)) software_type.Configuration = (int)row["Configuration"];
                    // Parsed into a list of ints, while ESB below uses the plain list conversion
                    // instead of the int one.
                    if (!(row["Mainboard Versions"] == DBNull.Value)) software_type.Mainboard_versions = GlobalFunctions.Convert_db_string_format_to_List_int(row["Mainboard Versions"].ToString());
                    if (!(row["Software Version Path"] == DBNull.Value)) software_type.Software_version_path = row["Software Version Path"].ToString();
                    if (!(row["Software Version Release Id"] == DBNull.Value)) software_type.software_version_release_id = (int)row["Software Version Release Id"];
                    if (!(row["Software Version Test Id"] == DBNull.Value)) software_type.software_version_test_id = (int)row["Software Version Test Id"];
                    if (!(row["ESB"] == DBNull.Value)) software_type.esb = GlobalFunctions.Convert_db_string_format_to_List(row["ESB"].ToString());
                    if (!(row["Comments"] == DBNull.Value)) software_type.comments = row["Comments"].ToString();
                    if (!(row["ROM CRC"] == DBNull.Value)) software_type.Rom_crc = (int)row["ROM CRC"];
                    // Enum.Parse accepts a member name or numeric text and throws on anything
                    // else, which aborts the load before the event is published.
                    if (!(row["Cpu Memory Size"] == DBNull.Value)) software_type.cpu_memory_size = (RobotCpuMemorySize)Enum.Parse(typeof(RobotCpuMemorySize), row["Cpu Memory Size"].ToString());
                    if (!(row["Monitor Version"] == DBNull.Value)) software_type.monitor_version = (int)row["Monitor Version"];
                    if (!(row["UI Version"] == DBNull.Value)) software_type.ui_version = (int)row["UI Version"];
                    #endregion

                    Software_version_table.Add(software_type);
                }

                // Carries both the raw table and the parsed list, so listeners receive the same
                // data in both forms.
                Publish(new ServerSettingEvent(data_table, Software_version_table), false);
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_software_versions_table_to_list", 7955, "Insert software version");
            }
        }

        /// <summary>
        /// insert debug info table data into the matching list
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_debug_info_table_to_list(DataTable data_table)
        {
            // Replaced up front; row counts are computed only after all rows are in.
            Debug_info_Table = new List<DebugInfoType>();

            try
            {
                foreach (DataRow row in data_table.Rows)
                {
                    DebugInfoType debug_info = new DebugInfoType();
                    #region insert table data to debug info list
                    if (!(row["product family id"] == DBNull.Value)) debug_info.Robot_type = (RobotType)row["product family id"];
                    if (!(row["Debug Type"] == DBNull.Value)) debug_info.Debug_id = (int)row["Debug Type"];
                    if (!(row["Debug Name"] == DBNull.Value)) debug_info.Debug_name = row["Debug Name"].ToString();
                    if (!(row["Row Prefix"] == DBNull.Value)) debug_info.Row_prefix = row["Row Prefix"].ToString();
                    if (!(row["Debug Row Number"] == DBNull.Value)) debug_info.Debug_row_number = (int)row["Debug Row Number"];
                    if (!(row["Debug Row Param Count"] == DBNull.Value)) debug_info.Debug_row_param_count = (int)row["Debug Row Param Count"];
                    if (!(row["Debug String"] == DBNull.Value)) debug_info.Debug_string = row["Debug String"].ToString();
                    if (!(row["Debug Group Name"] == DBNull.Value)) debug_info.Debug_gruop_name = row["Debug Group Name"].ToString();
                    // Reads "Param 1", "Param 2" and so on up to 150, stopping at the first
                    // DBNull, so values after a gap are ignored. Each column up to the first empty
                    // one must exist, or the indexer throws.
                    for (int i = 1; i <= 150; i++)
                    {
                        bool is_duplicated_param;

                        if (!(row["Param " + i.ToString()] == DBNull.Value))
                        {
                            // Marks a name already seen earlier in the same row. For example,
                            // Param 1 "x", Param 2 "y", Param 3 "x" flags only the third entry as
                            // duplicated.
                            is_duplicated_param = debug_info.Debug_data.Find(name => name.Name == row["Param " + i.ToString()].ToString()) != null;

                            debug_info.Debug_data.Add(new DebugInfoType.DebugParametersType()
                            {
                                Name = row["Param " + i.ToString()].ToString(),
                                Is_duplicated = is_duplicated_param
                            });
                        }
                        else
                        {
                            break;
                        }
                    }
                    #endregion

                    Debug_info_Table.Add(debug_info);
                }

                // Runs after all rows are added, because each count needs the full table.
                for (int i = 0; i < Debug_info_Table.Count(); i++)
                {
                    // Counts every row with the same Debug_id across all robot types. For example,
                    // three rows with Debug_id 5 each get Debug_row_count 3. The scan is repeated
                    // for every row, so cost grows with the square of the row count.
                    Debug_info_Table[i].Debug_row_count = (Debug_info_Table.FindAll(same_debug_type => same_debug_type.Debug_id == Debug_info_Table[i].Debug_id).Count());
                }
            }

            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_debug_info_table_to_list", 8022, "Insert debug info");
            }
        }

    }
}
