/*
 * Tests the Manager's database jobs with no SQL server reachable. Unreachable_sql_server returns
 * an SqlAPI whose connect has already failed; each test puts it in Manager.Database_api, calls a
 * job, then checks the published event, the thrown SqlException or the log. The background-thread
 * tests first let the thread go idle, then hold the Manager's network flags with a 20 ms timer
 * while waiting, because the thread's own passes keep resetting them. The loader tests build
 * DataTables with Table from "name:Type" column lists and check the Manager's static lists;
 * Log_text finds this run's log file by a marker line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Server;
using Server.API;
using Server.Events;
using Server.Tests;
using Xunit;
using static Server.GlobalVariables;

/// <summary>
/// The database jobs: with the file servers up and no SQL server, the jobs that need the server
/// reach its connection and take the code's failure path; the table loaders run on DataTables
/// shaped like the tables.
/// </summary>
[Collection("Manager")]
public class DatabaseTests
{
    /// <summary>
    /// Two minutes, for waits on the background thread and on network checks.
    /// </summary>
    const int SERVER_TIMEOUT_MS = 120000;

    public DatabaseTests(ConnectedRobot robot)
    {
        // Runs before every test, since xUnit creates the class once per test.
        FileServers.Start();
    }

    /// <summary>
    /// An SQL server at the code's first address, where nothing listens: its connection is
    /// refused; Connect's 1 s timeout is kept for the calls that follow.
    /// </summary>
    static SqlAPI Unreachable_sql_server()
    {
        // Database_path uses the SQL Server form host\instance,port.
        var api = new SqlAPI { Database_path = "sqlmain.example\\DMZ-SQL,1010", Database_username = "svc_user", Database_password = "<password>", Database_initial_catalog = "SW_ROBOTOOLS" };
        // The connect must throw SqlException; the API is returned so the job under test tries the
        // same server again.
        Assert.ThrowsAny<SqlException>(() => api.Connect("1", false));
        return api;
    }

    /// <summary>
    /// Columns are given as "name" or "name:Type" with a System type name; "TestID:Int32" makes an
    /// Int32 column, while "TestName" makes a string column.
    /// </summary>
    static DataTable Table(string columns, params object[][] rows)
    {
        var table = new DataTable();
        foreach (string column in columns.Split(','))
        {
            string[] name_type = column.Split(':');
            table.Columns.Add(name_type[0], name_type.Length > 1 ? Type.GetType("System." + name_type[1]) : typeof(string));
        }
        foreach (object[] row in rows)
            table.Rows.Add(row.Select(value => value ?? DBNull.Value).ToArray());
        return table;
    }

    /// <summary>
    /// The text of this run's log file: the one that holds the marker (other test runs may
    /// write to the same folder).
    /// </summary>
    static string Log_text(string marker)
    {
        string logs = Path.Combine(Manager.Application_local_folder_path.Replace('\\', '/'), "Logs");
        // Returns an empty string when no file holds the marker, so the Contains checks on it
        // simply fail.
        return new DirectoryInfo(logs).GetFiles("????.??.??_*.txt").Select(f => File.ReadAllText(f.FullName)).FirstOrDefault(text => text.Contains(marker)) ?? "";
    }

    /// <summary>
    /// Sets the Manager's flags again every 20 ms while the background thread is awaited: its
    /// offline loop sets Network_connection after each pass, and network checks reset the rest.
    /// </summary>
    static Timer Hold(Action set)
    {
        set();
        // The timer fires at once and then every 20 ms until disposed; callers dispose it with
        // using or in finally.
        return new Timer(_ => set(), null, 0, 20);
    }

    /// <summary>
    /// Ends the background thread's running wake-up after its current pass and waits until the
    /// thread has reset its pause event.
    /// </summary>
    static void Wait_for_idle_background_thread()
    {
        var pause = ConnectedRobot.Background_thread_pause_event;
        // After this, the test waits until the thread has reset its pause event.
        Manager.Renew_communication_retry = 12;
        // WaitOne(0) only reads the event's state; the wait ends when the event is no longer set.
        ConnectedRobot.Wait_until(() => !pause.WaitOne(0), "the background thread's rest", SERVER_TIMEOUT_MS);
    }

    [Fact]
    public void Network_check_finds_the_file_servers_and_no_sql_server()
    {
        Manager.Check_ftp_connection_timeout = 0;
        // Starts true, so the Assert.False below shows that the call itself returned false.
        bool connected = true;
        // The event of this call, published on this thread, not one of the background thread's checks.
        int caller = Thread.CurrentThread.ManagedThreadId;

        // Filtered on the calling thread and on a log that contains "Priority", so an event from
        // one of the background thread's own checks is not taken.
        var found = ConnectedRobot.Wait_for<ServerPropertiesEvent>(e => Thread.CurrentThread.ManagedThreadId == caller && e.Connection_log != null && e.Connection_log.Contains("Priority"),
            () => connected = Manager.Check_network_connection(), SERVER_TIMEOUT_MS);

        // HTTP and FTP pass against the started file servers while both SQL checks fail; the call
        // returns false without switching to offline work.
        Assert.False(connected);
        Assert.False(found.Work_offline);
        Assert.Contains("Remote server HTTP connection test success.", found.Connection_log);
        Assert.Contains("Remote server FTP connection test success.", found.Connection_log);
        Assert.Contains("SQL server connection test fail.", found.Connection_log);
        Assert.Contains("Local SQL connection test fail.", found.Connection_log);
        // The local database check left no object whose finalizer throws: that would end the run.
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    [Fact]
    public void A_queued_translation_key_wakes_the_background_network_renewal_and_waits_for_the_network()
    {
        Manager.Set_user_type(UserType.Dealer);
        var key = new TranslationRowType("Queued key", "Queued_button", 100);

        // A wake-up still running (the robot's connection starts one) sets Network_connection after
        // each pass, just before its renewal state looks at it: this wake-up must start afresh.
        Wait_for_idle_background_thread();
        // Reset after the idle wait, which had set the retry count to 12.
        Manager.Renew_communication_retry = 0;
        Manager.Check_ftp_connection_timeout = 0;
        SqlAPI server = Unreachable_sql_server();
        // The timer keeps the network off and the unreachable server in place while the wake-up
        // runs; using disposes it once the event arrives.
        using (Hold(() => { Manager.Network_connection = false; Manager.Work_offline = false; Manager.Database_api = server; }))
            ConnectedRobot.Wait_for<ServerPropertiesEvent>(e => e.Connection_log != null, () => Manager.Add_language_key(key), SERVER_TIMEOUT_MS);

        // The key stays queued because the network never came up; it is removed so that later
        // tests start without it.
        Assert.Contains(key, New_translation_keys);
        New_translation_keys.Remove(key);
    }

    [Fact]
    public void Translations_reach_the_sql_server_and_keep_the_dictionary_on_failure()
    {
        Manager.Database_api = Unreachable_sql_server();
        var known = new TranslationRowType("Known", "Known_button", 100);
        // The dictionary holds only "Known", so a new key and a known key with another number can
        // both be checked against it.
        Languages_dictionary = new Dictionary<TranslationRowType, string> { { known, "Bekannt" } };

        Manager.Insert_new_traslations(new TranslationRowType("New", "New_button", 100));
        Manager.Insert_new_traslations(new TranslationRowType("Known", "Known_button", 120));

        // With the server unreachable, the dictionary keeps exactly the one known key.
        Assert.Equal(new[] { known }, Languages_dictionary.Keys);
        Assert.Equal("SW_ROBOTOOLS", Manager.Database_api.Database_initial_catalog);

        // With Network_connection true, Get_selected_language also reaches for the server, and its
        // failure again leaves the dictionary as it was.
        Manager.Network_connection = true;
        Manager.Get_selected_language(LanguagesType.German);
        Assert.Equal(new[] { known }, Languages_dictionary.Keys);
    }

    [Fact]
    public void Admin_tables_reach_the_sql_server_and_throw_its_error()
    {
        var getters = new List<Action>
        {
            () => Manager.Get_language_table(), () => Manager.Get_stop_reasons_table(), () => Manager.Get_robot_messages_table(),
            () => Manager.Get_edge_near_wire_end_reasons_table(), () => Manager.Get_edge_end_reasons_table(),
            () => Manager.Get_departure_disable_reasons_table(), () => Manager.Get_operation_stop_states_table(),
            () => Manager.Get_operation_stop_event_types_table(), () => Manager.Get_software_version_table("*", "WHERE 1 = 1"),
            () => Manager.Get_robot_opreation_data_table("RS", "RS1"), () => Manager.Get_robot_opreation_data_per_robot_type_table("RS")
        };
        foreach (Action getter in getters)
        {
            // A fresh unreachable API for each getter, so no getter depends on state left by the
            // one before.
            Manager.Database_api = Unreachable_sql_server();
            Assert.ThrowsAny<SqlException>(getter);
        }
        Assert.False(Manager.Check_history_data_connection());
    }

    [Fact]
    public void Stored_procedures_reach_the_sql_server_and_publish_their_failure()
    {
        Manager.Remote_sql_server_connection = true;
        try
        {
            Manager.Database_api = Unreachable_sql_server();
            var test = new Test { Test_name = "Procedure test", Devices = new List<TestDeviceType>(), Test_commands = new List<TestCommand>() };
            // Insert_new_test runs dbo.usp_BuildTest and publishes its failure together with an
            // error text.
            var built = ConnectedRobot.Wait_for<StoredProcedureEvent>(e => e.Procedure == "dbo.usp_BuildTest",
                () => Manager.Insert_new_test(new List<Test> { test }, 1, 1));
            Assert.False(built.Success);
            Assert.NotEmpty(built.Error);
            // After the call the catalog reads SW_TESTING, so the job switches catalogs and leaves
            // the switch in place.
            Assert.Equal("SW_TESTING", Manager.Database_api.Database_initial_catalog);

            var tables = new SQLTestingTableType();
            var inserted = ConnectedRobot.Wait_for<StoredProcedureEvent>(e => e.Procedure == "dbo.usp_InsertClientTestResult",
                () => Manager.Run_insert_client_test_result_stored_procedure(1, tables.TVP_client_test_result, tables.TVP_client_test_result_details, tables.TVP_bit_test_result));
            Assert.False(inserted.Success);

            // The catalog is set back to SW_ROBOTOOLS by hand; the results query then returns null
            // and leaves the catalog unchanged.
            Manager.Database_api.Database_initial_catalog = "SW_ROBOTOOLS";
            Assert.Null(Manager.Run_get_test_results_stored_procedure(1, RobotType.RX_robot));
            Assert.Equal("SW_ROBOTOOLS", Manager.Database_api.Database_initial_catalog);
        }
        finally
        {
            Manager.Remote_sql_server_connection = false;
        }

        Manager.Check_ftp_connection_timeout = 1;
        // Outside the remote-connection block, and with the timeout set to 1, the identity query
        // returns -1.
        Assert.Equal(-1, Manager.Sql_get_current_identity("ClientTestResult"));
    }

    [Fact]
    public void Local_mirror_states_upload_results_and_back_up_tables_up_to_the_connection()
    {
        Directory.CreateDirectory(LOCAL_ROBOTOOLS_SQL_SERVER_PATH);
        // An empty .mdf file for every local database name, in the local SQL folder.
        foreach (string file in Manager.Local_Database_files_to_create)
            File.WriteAllText(Path.Combine(LOCAL_ROBOTOOLS_SQL_SERVER_PATH, file + ".mdf"), "");
        // Clone copies the client result table's columns without rows; ClientTestResultID is added
        // for the pending upload.
        DataTable results = new SQLTestingTableType().TVP_client_test_result.Clone();
        results.Columns.Add("ClientTestResultID");
        results.Rows.Add(results.NewRow());
        results.Rows[0]["ClientID"] = "1";
        results.Rows[0]["ClientTestResultID"] = "5";
        var models = new LocalDatabaseBackupType("SW_PRODUCT_LINE", "Model", new DataTable(), DateTime.Now, true);

        SqlAPI server = Unreachable_sql_server();
        // A unique marker line in the log lets Log_text find this run's file.
        string marker = "Local mirror test " + Guid.NewGuid();
        Manager.Add_line_to_log_file("Database tests", marker);
        Manager.Local_sql_server_tables_to_upload.Add(new LocalDatabaseBackupType("SW_TESTING", "ClientTestResult", results, DateTime.Now, true));
        Manager.Set_user_type(UserType.Dealer);
        Manager.Renew_communication_retry = 0;
        // A network check still running from an earlier wake-up reloads the backup list.
        var holding = Hold(() =>
        {
            Manager.Network_connection = true;
            Manager.Work_offline = false;
            Manager.Remote_sql_server_connection = true;
            Manager.Database_api = server;
            // The models entry is added again whenever a reload drops it, and the Contains check
            // keeps it from being added twice.
            if (!Manager.Remote_sql_server_tables_to_backup.Contains(models))
                Manager.Remote_sql_server_tables_to_backup.Add(models);
        });
        try
        {
            // The queued key wakes the background thread, whose upload of the pending client
            // result runs dbo.usp_InsertClientTestResult and fails.
            var uploaded = ConnectedRobot.Wait_for<StoredProcedureEvent>(e => e.Procedure == "dbo.usp_InsertClientTestResult",
                () => Manager.Add_language_key(new TranslationRowType("Mirror key", "Mirror_button", 100)), SERVER_TIMEOUT_MS);
            Assert.False(uploaded.Success);

            // The backup step's connection error appears under Background Update_loacl_db in the
            // marked log file.
            ConnectedRobot.Wait_until(() => Log_text(marker).Contains("method name - Background Update_loacl_db"), "the local backup's connection error", SERVER_TIMEOUT_MS);
        }
        finally
        {
            // Every flag and list the test touched is reset or emptied, the timer first so it
            // cannot set the flags again.
            holding.Dispose();
            Manager.Remote_sql_server_connection = false;
            Manager.Network_connection = false;
            Manager.Local_sql_server_tables_to_upload.Clear();
            Manager.Remote_sql_server_tables_to_backup.Clear();
            New_translation_keys.Clear();
        }
    }

    [Theory]
    [InlineData(RobotType.RS_robot)]
    [InlineData(RobotType.RC_robot)]
    [InlineData(RobotType.RK_robot)]
    public void Robot_history_reaches_the_sql_server_and_logs_its_error(RobotType robot_type)
    {
        Manager.Database_api = Unreachable_sql_server();
        bool published = false;
        // Records whether any RobotHistoryEvent was published during the call.
        EventHandler<BaseEventArgs> handler = (s, e) => published |= e is RobotHistoryEvent;
        Publisher.Instance.Raise_custom_event += handler;
        try
        {
            // The serial number "S" plus the type name gives each theory case its own line in the
            // log.
            Manager.Get_history_data("S" + robot_type, robot_type);
        }
        finally
        {
            Publisher.Instance.Raise_custom_event -= handler;
        }

        Assert.False(published);
        string log = Log_text("robot_serial_number = S" + robot_type);
        // No event is published for these types, and the method name Get_history_data follows this
        // case's serial number in the log.
        Assert.Contains("method name - Get_history_data", log.Substring(log.IndexOf("robot_serial_number = S" + robot_type)));
    }

    [Fact]
    public void Robot_history_of_a_type_without_history_is_published_empty()
    {
        // RT has no history here: the event is still published, with Success false and the serial
        // number that was asked for.
        var history = ConnectedRobot.Wait_for<RobotHistoryEvent>(e => true, () => Manager.Get_history_data("T1234", RobotType.RT_robot));

        Assert.False(history.Success);
        Assert.Equal("T1234", history.Data_history.Robot_serial_number);
    }

    [Fact]
    public void Test_loaders_build_the_client_tests_and_skip_orphan_rows()
    {
        // Client rows for projects 1 and 3 of this client, plus a test 20 belonging to another
        // client.
        Manager.Insert_client_test_type_table_to_list(Table("ClientID:Int32,ProjectID:Int32,TestID:Int32",
            new object[] { (int)Manager.Client_type, 1, 10 }, new object[] { (int)Manager.Client_type, 3, 10 }, new object[] { (int)ClientType.Brisalia, 1, 20 }));
        Manager.Insert_tests_type_table_to_list(Table("TestID:Int32,TestName,RobotType:Int32,RobotConfiguration,SoftwareTestID:Decimal",
            new object[] { 10, "Motors", 3, "1,2", 7m }, new object[] { 20, "Other client", 3, null, null }));
        // Device 101 belongs to test 99, which does not exist, so it must be skipped; "COM 3"
        // comes back as "COM3".
        Manager.Insert_test_devices_table_to_list(Table("TestDeviceID:Int32,TestID:Int32,ConnectionTypeID:Int32,DeviceType:Int32,RobotType:Int32,DeviceName,DefaultCOM",
            new object[] { 100, 10, 0, 0, 3, "Robot", "COM 3" }, new object[] { 101, 99, 0, 0, 3, "Orphan", null }));
        // Command 1 names device 555, which test 10 lacks, so it is skipped; command 3 belongs to
        // test 20.
        Manager.Insert_test_commands_table_to_list(Table("TestID:Int32,CommandID:Int32,LoopID:Int32,TestDeviceID:Int32,CommandName,SubAPIMessageType",
            new object[] { 10, 1, 0, 555, "No such device", "1" }, new object[] { 10, 2, 0, 100, "Drive", "300" }, new object[] { 20, 3, 0, 100, "Other test", "1" }));
        Manager.Insert_test_command_param_table_to_list(Table("TestCommandParamsID:Int32,TestID:Int32,CommandID:Int32,LoopID:Int32,ParamIndex:Int32,ParamName," +
            "MinExpectedValue:Int32,MaxExpectedValue:Int32,AnalizeFunction:Int32,SamplingTime:Int32,SamplingNumber:Int32,SamplingDelay:Int32,SamplingTimeout:Int32," +
            "RequiredValueMin:Int32,RequiredValueMax:Int32,ExpectedValues",
            new object[] { 1000, 10, 9, 0, 0, "No such command", 0, 1, 0, 0, 0, 0, 0, 0, 0, null },
            new object[] { 1001, 10, 2, 0, 0, "Speed", 1, 5, 0, 0, 0, 0, 0, 0, 0, "1,2,3" }));

        // Only test 10 reaches Test_list, while All_clients_test_list keeps both 10 and 20.
        Test test = Assert.Single(Test_list);
        Assert.Equal(new[] { 10, 20 }, All_clients_test_list.Select(t => t.Test_id));
        Assert.Equal(new List<int> { 1, 2 }, test.Robot_configuration);
        Assert.Equal(7, test.Robot_info.Software_test_id);
        Assert.True(test.Show_on_release_version && test.Show_on_dev_version && !test.Show_on_beta_version);
        Assert.Equal("COM3", Assert.Single(test.Devices).Default_com);
        TestCommand command = Assert.Single(test.Test_commands);
        Assert.Equal("Robot", command.Device_name);
        Assert.Equal(0, command.Sub_api_message_type);
        TestCommandParam param = Assert.Single(command.Test_param_list);
        Assert.Equal(new List<int> { 1, 2, 3 }, param.Expected_values);
        Assert.Equal(TestResultFunctions.Equal_to_value, param.Result_function);
        // The parameter row for missing command 9 still counts in Test_command_param_list, but
        // only "Speed" is attached to command 2.
        Assert.Equal(2, Test_command_param_list.Count);
    }

    [Fact]
    public void A_test_table_with_a_bad_value_keeps_the_rows_before_it_and_drops_the_network()
    {
        Manager.Insert_client_test_type_table_to_list(Table("ClientID:Int32,ProjectID:Int32,TestID:Int32",
            new object[] { (int)Manager.Client_type, 1, 10 }, new object[] { (int)Manager.Client_type, 1, 11 }));
        Manager.Network_connection = true;

        // "three" is a bad RequiredLoops value: row 10 with a null is kept, and row 11 stops the
        // load.
        Manager.Insert_tests_type_table_to_list(Table("TestID:Int32,RequiredLoops",
            new object[] { 10, null }, new object[] { 11, "three" }));

        Assert.Equal(10, Assert.Single(Test_list).Test_id);
        // A bad value in the table sets Network_connection to false.
        Assert.False(Manager.Network_connection);
    }

    [Fact]
    public void Bit_loader_reads_its_json_columns_and_needs_a_64_bit_test_id()
    {
        // {0} is filled with the TestID column type: the loader fills BIT_table for Int64 and
        // leaves it empty for Int32.
        const string columns = "TestID:{0},RobotType:Int32,RobotConfiguration,BITID:Int32,BITType:Int32,TestName,InputParameters,OutputParameters,ErrorMessages,UserMessages," +
            "SoftwareReleaseID:Int32,SoftwareTestID:Int32,MainboardID:Int32,APIVersionID:Int32";
        // InputParameters is a JSON array of name/value objects, and OutputParameters a JSON array
        // of names only.
        object[] row = { 5, 3, "1", 7, 0, "Bumper", "[{\"Name\":\"Time\",\"Value\":3}]", "[\"Left\",\"Right\"]", null, null, 1, 2, 3, 4 };

        Manager.Insert_bit_table_to_list(Table(string.Format(columns, "Int64"), row));
        BIT bit = Assert.Single(BIT_table);
        Assert.Equal(5, bit.Test_id);
        Assert.Equal(3, Assert.Single(bit.Input_parameters).Value);
        // Actual_input_parameters is the same list object as Input_parameters.
        Assert.Same(bit.Input_parameters, bit.Actual_input_parameters);
        Assert.Equal(new[] { "Left", "Right" }, bit.Output_parameters.Select(p => p.Name));
        // Output parameters are built from the names alone, each with the value 0.
        Assert.All(bit.Output_parameters, p => Assert.Equal(0, p.Value));

        Manager.Insert_bit_table_to_list(Table(string.Format(columns, "Int32"), row));
        Assert.Empty(BIT_table);
    }

    [Fact]
    public void Robotools_table_loaders_fill_their_lists()
    {
        Manager.Insert_model_table_to_list(Table("product family id:Int32,model id:Int32,model name,product line name", new object[] { 3, 31, "RX 500", "Lawn" }));
        Assert.Equal("RX 500", Assert.Single(Robot_models_table).model_name);

        // The software versions load publishes a ServerSettingEvent carrying the list.
        var software = ConnectedRobot.Wait_for<ServerSettingEvent>(e => e.Software_version_list != null, () =>
            Manager.Insert_software_versions_table_to_list(Table("Robot Type:Int32,Configuration:Int32,Mainboard Versions,Software Version Path,Software Version Release Id:Int32," +
                "Software Version Test Id:Int32,ESB,Comments,ROM CRC:Int32,Cpu Memory Size,Monitor Version:Int32,UI Version:Int32",
                new object[] { 3, 1, "4,5", "RX/1.rks", 12, 0, "a,b", null, 99, "M512KB", 2, 3 })));
        SoftwareVerions version = Assert.Single(software.Software_version_list);
        // "4,5" becomes the mainboard versions 4 and 5, and "M512KB" the M512KB memory size.
        Assert.Equal(new List<int> { 4, 5 }, version.Mainboard_versions);
        Assert.Equal(RobotCpuMemorySize.M512KB, version.cpu_memory_size);

        DataTable debug = Table("product family id:Int32,Debug Type:Int32,Debug Name,Row Prefix,Debug Row Number:Int32,Debug Row Param Count:Int32,Debug String,Debug Group Name," +
            string.Join(",", Enumerable.Range(1, 150).Select(i => "Param " + i)));
        // Family 3 with three parameters A, B, A: the third one repeats A and is marked
        // duplicated.
        debug.Rows.Add(new object[] { 3, 2, "Nav", "N", 1, 3, "", "Group", "A", "B", "A" }.Concat(Enumerable.Repeat<object>(DBNull.Value, 147)).ToArray());
        debug.Rows.Add(new object[] { 1, 2, "Nav", "N", 2, 1, "", "Group", "C" }.Concat(Enumerable.Repeat<object>(DBNull.Value, 149)).ToArray());
        Manager.Insert_debug_info_table_to_list(debug);
        Assert.Equal(new[] { false, false, true }, Debug_info_Table[0].Debug_data.Select(d => d.Is_duplicated));
        // Both debug entries report a row count of 2.
        Assert.All(Debug_info_Table, d => Assert.Equal(2, d.Debug_row_count));

        Manager.Insert_robot_user_messages_table_to_list(Table("Message Type:Int32,Robot Type:Int32,Message Id:Int32,Message", new object[] { 0, 3, 8, "Lift" }));
        Assert.Equal("Lift", Assert.Single(Robot_user_messages).Message);
        Manager.Insert_robot_edge_end_reasons_table_to_list(Table("edge end reason id:Int32,edge end reason description", new object[] { 4, "Wire" }));
        Assert.Equal("Wire", Manager.Get_Robot_edge_end_reasons(4));

        Manager.Get_mail_configurations(Table("Application Type,Feedback Type:Int32,Port:Int32,Mail Adresses", new object[] { "Robotools", 0, 25, "a@x.example,b@x.example" }));
        Assert.Equal(new List<string> { "a@x.example", "b@x.example" }, Assert.Single(Manager.Mails_configuration).Mail_adresses);

        var users = ConnectedRobot.Wait_for<LanguageTableEvent>(e => e.Translate_users != null,
            () => Manager.Get_robotools_translate_users(Table("User Name,Active:Boolean,German:Boolean", new object[] { "anna", true, false })));
        Assert.True(Assert.Single(users.Translate_users).Active);
    }

    [Fact]
    public void Order_datatable_capitalises_the_words_from_column_8_and_leaves_an_empty_value_empty()
    {
        // Ten columns c0 to c9; column 8 holds "MOW_AREA-1.x" and column 9 an empty string.
        DataTable table = Table(string.Join(",", Enumerable.Range(0, 10).Select(i => "c" + i)),
            new object[] { "a_b", null, null, null, null, null, null, null, "MOW_AREA-1.x", "" });

        Manager.Order_datatable(ref table);

        // "MOW_AREA-1.x" becomes "Mow Area 1 X", with underscores, dashes and dots splitting the
        // words and each word capitalised; column 0 is left as it was and the empty value stays
        // empty.
        Assert.Equal(new object[] { "a_b", "Mow Area 1 X", "" }, new[] { table.Rows[0][0], table.Rows[0][8], table.Rows[0][9] });
    }

    [Theory]
    [InlineData("Model")]
    [InlineData("Software")]
    [InlineData("Debug")]
    [InlineData("Messages")]
    [InlineData("Edge")]
    public void A_robotools_table_with_a_bad_value_drops_the_network(string loader)
    {
        Manager.Network_connection = true;
        // "x" in every column is a bad value for each of the loaders.
        var bad = Table("product family id,model id,model name,product line name,Robot Type,Configuration,Debug Type,Message Type,edge end reason id",
            new object[] { "x", "x", "x", "x", "x", "x", "x", "x", "x" });
        switch (loader)
        {
            case "Model": Manager.Insert_model_table_to_list(bad); Assert.Empty(Robot_models_table); break;
            case "Software": Manager.Insert_software_versions_table_to_list(bad); Assert.Empty(Software_version_table); break;
            case "Debug": Manager.Insert_debug_info_table_to_list(bad); Assert.Empty(Debug_info_Table); break;
            case "Messages": Manager.Insert_robot_user_messages_table_to_list(bad); Assert.Empty(Robot_user_messages); break;
            case "Edge": Manager.Insert_robot_edge_end_reasons_table_to_list(bad); Assert.Empty(Robot_edge_end_reasons); break;
        }
        // Each loader leaves its list empty and drops Network_connection.
        Assert.False(Manager.Network_connection);
    }
}
