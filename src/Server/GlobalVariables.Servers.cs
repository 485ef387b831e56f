/*
 * Collects the connection settings for the program's data sources: local database folders, SQL
 * Server host, instance and login strings, database, table, stored-procedure, parameter and column
 * names, and the hosts and folder segments of the HTTP and FTP file servers. Each remote service
 * is named three times, as a main host and two backups, and the pieces are written to be joined by
 * plain string concatenation. The column-name constants feed SQLTestingTableType in
 * GlobalVariables.cs, which builds its table-valued-parameter DataTables from many of them. The
 * part also declares shared in-memory tables, most of them null until assigned, and two folder
 * values computed at run time.
 */
using System.Collections.Generic;

namespace Server
{
    public static partial class GlobalVariables
    {
        #region Robotools RND Database Settings

        #region Local Database Settings

        /// <summary>
        /// This is static readonly, not const, because its value comes from DirectoryHelper at run
        /// time when the class is initialized. C# leaves the order of static field initializers
        /// across the parts of a partial class unspecified, so no initializer in one part should
        /// read a field set in another part.
        /// </summary>
        public static readonly string LOCAL_ROBOTOOLS_SQL_SERVER_PATH = DirectoryHelper.LocalDataBasePath;
        /// <summary>
        /// Each of these two folders equals the matching *_LOCAL_FOLDER constant in the Paths part
        /// followed by LOCAL_DB_FOLDER_NAME without its trailing backslash, so a change on one side
        /// has to be repeated on the other.
        /// </summary>
        public const string LOCAL_BRISALIAS_SQL_SERVER_PATH = @"C:\RenbeLio\Brisalias\Project\Files\Local DB";
        public const string LOCAL_RNDTOOLS_SQL_SERVER_PATH = @"C:\RenbeLio\RndTools\Project\Files\Local DB";

        #endregion Local Database Settings

        #region Sql Client Settings

        /// <summary>
        /// "(LocalDB)\name" is the SQL Server Express LocalDB syntax for a named instance on the
        /// local machine; IsWorkingWithSQLExpress below is the flag named for this mode and starts
        /// false.
        /// </summary>
        public const string SQL_SERVER_EXPRESS_INITIAL = @"(LocalDB)\MTDSQLLocalDB";

        /// <summary>
        /// The SQL, HTTP and FTP services each get one main host and two backups as separate
        /// constants rather than a list, so a fourth host would need a constant of its own.
        /// </summary>
        public const string SQL_SERVER_DNS_MAIN = "sql-main.example";
        public const string SQL_SERVER_DNS_BACKUP1 = "sql-backup1.example";
        public const string SQL_SERVER_DNS_BACKUP2 = "sql-backup2.example";

        /// <summary>
        /// In SqlClient's Data Source syntax a backslash introduces an instance name and a comma
        /// introduces a TCP port, so this string completes a data source only when it is placed
        /// directly after a host name, with no separator.
        /// </summary>
        public const string SQL_SERVER_PORT = @"\DMZ-SQL,1010";

        /// <summary>
        /// The same user name text appears for SQL, for HTTP and for the first FTP login, while the
        /// FTP section keeps a separate user name for each client project.
        /// </summary>
        public const string SQL_CLIENT_USERNAME = "RoboTools";
        public const string SQL_CLIENT_PASSWORD = "<SQL_PASSWORD>";

        #endregion Sql Client Settings

        #region Sql Database Settings

        /// <summary>
        /// These are database names for the catalog part of a connection string; SqlParamType in
        /// GlobalVariables.cs has a Default_db field for such a name.
        /// </summary>
        public const string SQL_SERVER_PRODUCT_LINE_DATABASE = "SW_PRODUCT_LINE";
        public const string SQL_SERVER_GENERAL = "SW_DATA_GENERAL";
        public const string SQL_SERVER_ROBOTOOLS = "SW_ROBOTOOLS";
        public const string SQL_SERVER_BRISALIAS = "SW_BRISALIAS";
        public const string SQL_SERVER_RNDTOOLS = "SW_RNDTOOLS";
        public const string SQL_SERVER_TESTING = "SW_TESTING";

        /// <summary>
        /// Names that contain spaces are wrapped in T-SQL square brackets so they can be placed
        /// into query text as written; the unbracketed names further down contain no spaces and
        /// need no quoting.
        /// </summary>
        public const string SQL_SERVER_TABLE_NAME_MODEL = "Model";
        public const string SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS = "[Software Versions]";
        public const string SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS_BETA = "[Software Versions Beta]";
        public const string SQL_SERVER_TABLE_NAME_DEBUG_PARAMETERS = "[Debug Parameters]";
        public const string SQL_SERVER_TABLE_NAME_ROBOT_MESSAGES = "[Robot Messages]";
        public const string SQL_SERVER_TABLE_NAME_MAIL_CONFIGURATION = "[Mail Configuration]";
        public const string SQL_SERVER_TABLE_NAME_ROBOTOOLS_TRANSLATE_USERS = "[Robotools Translate Users]";
        public const string SQL_SERVER_TABLE_NAME_EDGE_END_REASONS = "[Edge End Reasons]";

        public const string SQL_SERVER_TABLE_NAME_CLIENT_TEST = "ClientTest";
        public const string SQL_SERVER_TABLE_NAME_CLIENT_PROJECT = "ClientProject";
        public const string SQL_SERVER_TABLE_NAME_CLIENT_TEST_RESULTS = "ClientTestResult";
        public const string SQL_SERVER_TABLE_NAME_CLIENT_TEST_RESULTS_DETAILS = "ClientTestResultDetails";
        public const string SQL_SERVER_TABLE_NAME_CONNECTION_TYPE = "ConnectionType";
        public const string SQL_SERVER_TABLE_NAME_CLIENT = "Client";
        public const string SQL_SERVER_TABLE_NAME_TEST = "Test";
        public const string SQL_SERVER_TABLE_NAME_TEST_COMMAND = "TestCommand";
        public const string SQL_SERVER_TABLE_NAME_TEST_COMMAND_PARAMS = "TestCommandParams";
        public const string SQL_SERVER_TABLE_NAME_TEST_DEVICE = "TestDevice";
        public const string SQL_SERVER_TABLE_NAME_BIT = "BIT";
        public const string SQL_SERVER_TABLE_NAME_BIT_INPUT_PARAM = "BITInputParam";
        public const string SQL_SERVER_TABLE_NAME_BIT_TEST_RESULT = "BITTestResult";

        /// <summary>
        /// Procedure names carry the dbo schema prefix, so SQL Server resolves them the same way
        /// whatever the caller's default schema is.
        /// </summary>
        public const string SQL_SERVER_STORED_PROCEDURES_BUILD_TEST = "dbo.usp_BuildTest";
        public const string SQL_SERVER_STORED_PROCEDURES_INSERT_CLIENT_TEST_RESULT = "dbo.usp_InsertClientTestResult";
        public const string SQL_SERVER_STORED_PROCEDURES_GET_TEST_RESULTS = "dbo.usp_GetTestResults";
        public const string SQL_SERVER_STORED_PROCEDURES_DELETE_TEST = "dbo.usp_DeleteTest";
        public const string SQL_SERVER_STORED_PROCEDURES_DUPLICATE_TEST = "dbo.usp_DuplicateTest";

        /// <summary>
        /// Parameter names keep their leading @, as T-SQL parameters and SqlParameter names do, so
        /// they can be used as given without adding the sign.
        /// </summary>
        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_CLIENT_ID = "@ClientID";
        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_PROJECT_ID = "@ProjectID";
        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_TEST_ID = "@TestID";
        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_ROBOT_TYPE = "@RobotType";
        public const string SQL_SERVER_STORED_PROCEDURES_INPUT_PARAM_CLIENT_TEST_RESULT_ID = "@ClientTestResultID";

        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_TEST_ID = "@TestID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_TEST_DEVICE_ID = "@TestDeviceID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_TEST_COMMAND_ID = "@TestCommandID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_CLIENT_TEST_RESULT_ID = "@ClientTestResultID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_CLIENT_TEST_RESULT_DETAILS_ID = "@ClientTestResultDetailID";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_PARAM_BIT_TEST_RESULT_ID = "@BITTestResultID";

        /// <summary>
        /// These output table names repeat the strings of five table-name constants above, for
        /// example ClientTestResult and TestCommand, under separate constants, so renaming one of
        /// those tables means changing both places.
        /// </summary>
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_CLIENT_TEST_RESULT = "ClientTestResult";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_CLIENT_TEST_RESULT_DETAILS = "ClientTestResultDetails";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_TEST_COMMAND_PARAMS = "TestCommandParams";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_TEST_COMMAND = "TestCommand";
        public const string SQL_SERVER_STORED_PROCEDURES_OUTPUT_TABLE_TEST = "Test";

        /// <summary>
        /// The seven names line up with the seven DataTable fields of SQLTestingTableType in
        /// GlobalVariables.cs, from TVP_test to TVP_bit_test_result; the leading @ makes each value
        /// a procedure parameter name, not a table type name.
        /// </summary>
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST = "@TVP_Test";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_DEVICE = "@TVP_TestDevice";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_COMMAND = "@TVP_TestCommand";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_COMMAND_PARAMS = "@TVP_TestCommandParams";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_RESULT = "@TVP_ClientTestResult";
        public const string SQL_SERVER_USER_TABLE_TYPE_TEST_RESULT_DETAILS = "@TVP_ClientTestResultDetails";
        public const string SQL_SERVER_USER_TABLE_TYPE_BIT_TEST_RESULT = "@TVP_BITTestResult";

        public const string SQL_SERVER_CLIENT_PROJECT_TABLE_COLUMN_CLIENT_ID = "ClientID";
        public const string SQL_SERVER_CLIENT_PROJECT_TABLE_COLUMN_PROJECT_ID = "ProjectID";
        public const string SQL_SERVER_CLIENT_PROJECT_TABLE_COLUMN_PROJECT_NAME = "TestID";

        /// <summary>
        /// Column names such as TestID, RobotType and RobotConfiguration repeat across several
        /// tables; SQLTestingTableType writes some of them as string literals instead of using
        /// these constants, so renaming a constant here does not reach those columns.
        /// </summary>
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_NAME = "TestName";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_ROBOT_CONFIGURATION = "RobotConfiguration";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_LOOPS = "RequiredLoops";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_TIME = "RequiredTime";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_TEXT = "ButtonText";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_IMAGE_PATH = "ButtonImagePath";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_MESSAGE = "TestMessage";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_IMAGE_PATH = "TestImagePath";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_TEST = "IsTest";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_CALIBRATION = "IsCalibration";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_BIT_TESTS = "IsBITTests";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_IS_BIT_CALIBRATION = "IsBITCalibration";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_INDICATION_ID = "IndicationID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_DESCRIPTION = "TestDescription";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_WHEN_TO_RUN = "WhenToRun";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SOFTWARE_RELEASE_ID = "SoftwareReleaseID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SOFTWARE_TEST_ID = "SoftwareTestID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_MAINBOARD_ID = "MainboardID";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_API_VERSION_ID = "APIVersionID";

        /// <summary>
        /// Command rows carry TestID, CommandID and LoopID alongside their own TestCommandID; the
        /// command DataTable in SQLTestingTableType begins with CommandID, LoopID and TestDeviceID
        /// and has no TestID or TestCommandID column.
        /// </summary>
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_TEST_COMMAND_ID = "TestCommandID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_ID = "CommandID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_LOOP_ID = "LoopID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_TEST_DEVICE_ID = "TestDeviceID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_FUNCTION_ID = "CommandFunctionID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_NAME = "CommandName";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_ID = "APIMessageID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_TYPE = "APIMessageType";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_SUB_API_MESSAGE_TYPE = "SubAPIMessageType";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_WAIT_FOR_RESULT = "WaitForResult";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PARAMETERS = "CommandParameters";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_USER_MESSAGE = "UserMessage";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_IMAGE_PATH = "ImagePath";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_NEXT_COMMAND = "PassNextCommand";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_NEXT_COMMAND = "FailNextCommand";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_USER_MESSAGE = "PassUserMessage";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_USER_MESSAGE = "FailUserMessage";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_IMAGE_PATH = "PassImagePath";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_IMAGE_PATH = "FailImagePath";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_OK_BUTTON_TEXT = "OkButtonText";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_TEXT = "CancelButtonText";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_COMMAND_ID = "InternalCommandID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_TEST_ID = "InternalTestID";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_MAX_COMMUNICATION_RETRY = "MaxCommunicationRetry";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_DELAY = "CommandDelay";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_STOP_TEST = "IsCancelButtonStopTest";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_BIT_COMMAND = "InternalBitCommand";

        /// <summary>
        /// RESULT_INDEX and RESULT_NAME hold the column names ParamIndex and ParamName; the
        /// command-parameter DataTable adds its columns under these values, so the values, not the
        /// constant names, are what must match the database.
        /// </summary>
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_TEST_COMMAND_PARAM_ID = "TestCommandParamsID";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_COMMAND_ID = "CommandID";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_LOOP_ID = "LoopID";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_RESULT_INDEX = "ParamIndex";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_RESULT_NAME = "ParamName";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MIN_EXPECTED_VALUE = "MinExpectedValue";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MAX_EXPECTED_VALUE = "MaxExpectedValue";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_ANALIZE_FUNCTION = "AnalizeFunction";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_TIME = "SamplingTime";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_NUMBER = "SamplingNumber";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_DELAY = "SamplingDelay";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_SAMPLING_TIMEOUT = "SamplingTimeout";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_REQUIRED_VALUE_MIN = "RequiredValueMin";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_REQUIRED_VALUE_MAX = "RequiredValueMax";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_EXPECTED_VALUES = "ExpectedValues";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_INPUT_MASK = "InputMask";
        public const string SQL_SERVER_TEST_COMMANDS_PARAMS_TABLE_COLUMN_MAX_RETRY = "MaxRetry";

        /// <summary>
        /// The test-device DataTable in SQLTestingTableType adds six of these seven columns,
        /// leaving out TestID.
        /// </summary>
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_TEST_DEVICE_ID = "TestDeviceID";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEVICE_TYPE = "DeviceType";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_CONNECTION_TYPE_ID = "ConnectionTypeID";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEVICE_NAME = "DeviceName";
        public const string SQL_SERVER_TEST_DEVICE_TABLE_COLUMN_DEFAULT_COM = "DefaultCOM";

        /// <summary>
        /// The client-result DataTable in SQLTestingTableType adds its columns in the same order
        /// these constants are listed, from ClientID through TestRunTime.
        /// </summary>
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_CLIENT_ID = "ClientID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_RESULT_DATE = "ResultDate";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_RESULT = "Result";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_CLIENT_VERSION = "ClientVersion";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_STATION_NAME = "StationName";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_CONNECTION_TYPE = "ConnectionType";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_AMBIENT_TEMPERATURE = "AmbientTemperature";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_BATTERY_VOLTAGE = "BatteryVoltage";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_MODEL_ID = "RobotModelID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_BRAND_ID = "RobotBrandID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_CONFIGURATION = "RobotConfiguration";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_ROBOT_SERIAL_NUMBER = "RobotSerialNumber";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MAINBOARD_SERIAL = "MainboardSerial";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_SOFTWARE_VERSION_RELEASE = "SoftwareVersionRelease";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_SOFTWARE_VERSION_TEST = "SoftwareVersionTest";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MONITOR_SOFTWARE_VERSION_RELEASE = "MonitorSoftwareVersionRelease";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_MONITOR_SOFTWARE_VERSION_TEST = "MonitorSoftwareVersionTest";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_UI_SOFTWARE_VERSION = "UISoftwareVersion";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_BLE_SOFTWARE_VERSION = "BLESoftwareVersion";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_LOOP = "TestLoop";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_CYCLE = "TestCycle";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_RUN_TIME = "TestRunTime";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_TABLE_COLUMN_TEST_UTC_TIME = "TestUTCTime";

        /// <summary>
        /// The details DataTable adds ClientTestResultID, TestID, CommandID, TestCommandParamsID
        /// and MeasuredResultJSON, and leaves out ClientTestResultDetailsID.
        /// </summary>
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_CLIENT_TEST_RESULT_ID = "ClientTestResultID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_CLIENT_TEST_RESULT_DETAILS_ID = "ClientTestResultDetailsID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_COMMAND_ID = "CommandID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_TEST_COMMAND_PARAMS_ID = "TestCommandParamsID";
        public const string SQL_SERVER_CLIENT_TEST_RESULT_DETAILS_TABLE_COLUMN_MEASURED_RESULT_JSON = "MeasuredResultJSON";

        /// <summary>
        /// These share TestID, RobotType, BITID, InputParameters, OutputParameters and
        /// ErrorMessages with the BIT definition columns below, and add CommandID, Pass and
        /// ErrorNumber.
        /// </summary>
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_BIT_TEST_RESULT_ID = "BITTestResultID";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_COMMAND_ID = "CommandID";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_BIT_ID = "BITID";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_PASS = "Pass";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_ERROR_NUMBER = "ErrorNumber";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_INPUT_PARAMETERS = "InputParameters";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_OUTPUT_PARAMETERS = "OutputParameters";
        public const string SQL_SERVER_BIT_TEST_RESULT_TABLE_COLUMN_ERROR_MESSAGES = "ErrorMessages";

        /// <summary>
        /// The fourteen BIT definition columns follow the fourteen fields of the BIT class in
        /// GlobalVariables.cs in the same order, from Test_id to Api_version_id, with TestName
        /// standing for Bit_name.
        /// </summary>
        public const string SQL_SERVER_BIT_TABLE_COLUMN_TEST_ID = "TestID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_ROBOT_TYPE = "RobotType";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_ROBOT_CONFIGURATION = "RobotConfiguration";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_BIT_ID = "BITID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_BIT_TYPE = "BITType";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_TEST_NAME = "TestName";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_INPUT_PARAMETERS = "InputParameters";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_OUTPUT_PARAMETERS = "OutputParameters";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_ERROR_MESSAGES = "ErrorMessages";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_USER_MESSAGES = "UserMessages";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_SOFTWARE_RELEASE_ID = "SoftwareReleaseID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_SOFTWARE_TEST_ID = "SoftwareTestID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_MAINBOARD_ID = "MainboardID";
        public const string SQL_SERVER_BIT_TABLE_COLUMN_API_VERSION_ID = "APIVersionID";

        #endregion Sql Database Settings

        #endregion Robotools RND Database Settings

        #region Files server

        /// <summary>
        /// The HTTP hosts carry the scheme and no trailing slash, while each HTTP_SERVER_PORT_*
        /// value starts and ends with a slash and each HTTP folder name ends with one. Host,
        /// segment, folder and file name therefore concatenate with single slashes. Despite PORT in
        /// their names, those values hold path segments.
        /// </summary>
        public const string HTTP_SERVER_DNS_MAIN = "http://files-main.example";
        public const string HTTP_SERVER_DNS_BACKUP1 = "http://files-backup1.example";
        public const string HTTP_SERVER_DNS_BACKUP2 = "http://files-backup2.example";

        public const string HTTP_CLIENT_PASSWORD = "<HTTP_PASSWORD>";
        public const string HTTP_CLIENT_USERNAME = "RoboTools";

        public const string HTTP_SERVER_PORT_ROBOTOOLS = "/rt/CommonData/";
        public const string HTTP_SERVER_PORT_BRISALIAS = "/rtst/Files/";
        public const string HTTP_SERVER_PORT_RNDTOOLS = "/rndt/Files/";

        /// <summary>
        /// These repeat the local folder names from the Paths part with a forward slash, because
        /// URL paths use forward slashes where Windows paths use backslashes.
        /// </summary>
        public const string HTTP_BUTTONS_ICON_FOLDER_NAME = "Button Icons/";
        public const string HTTP_TESTS_IMAGES_FOLDER_NAME = "Test Images/";
        public const string HTTP_LOCAL_DB_FOLDER_NAME = "Local DB/";
        public const string HTTP_SOFTWARE_VERSIONS_FOLDER_NAME = "Software Versions/";
        /// <summary>
        /// Bare zip file names with no folder part, so they have to be joined to one of the folder
        /// strings before use.
        /// </summary>
        public const string LOCAL_ZIP_FILE_NAME_ROBOTOOLS_BLE = "Robotools Ble V2.zip";
        public const string LOCAL_ZIP_FILE_NAME_STM_PROGRAMER = "STM Software Programmer.zip";

        #region FTP Server

        /// <summary>
        /// The FTP host strings already contain the scheme, the port and a path ending in a slash,
        /// so the FTP folder names below append directly. FTP_SERVER_PORT repeats that port as a
        /// number, and changing one does not change the other.
        /// </summary>
        public const string FTP_SERVER_DNS_MAIN = "ftp://files-main.example:2120/CommonData/";
        public const string FTP_SERVER_DNS_BACKUP1 = "ftp://files-backup1.example:2120/CommonData/";
        public const string FTP_SERVER_DNS_BACKUP2 = "ftp://files-backup2.example:2120/CommonData/";

        /// <summary>
        /// The FTP logins differ per client project, unlike the SQL and HTTP sections, which have
        /// one user name each.
        /// </summary>
        public const string FTP_ROBOTOOLS_CLIENT_USERNAME = "RoboTools";
        public const string FTP_BRISALIAS_CLIENT_USERNAME = "BrisaLias";
        public const string FTP_RNDTOOLS_CLIENT_USERNAME = "RndTools";
        public const string FTP_ROBOTOOLS_CLIENT_PASSWORD = "<FTP_PASSWORD>";
        public const string FTP_BRISALIAS_CLIENT_PASSWORD = "<FTP_PASSWORD>";
        public const string FTP_RNDTOOLS_CLIENT_PASSWORD = "<FTP_PASSWORD>";

        public const int FTP_SERVER_PORT = 2120;

        public const string FTP_TESTS_IMAGES_FOLDER_NAME = "Test Images/";
        public const string FTP_BUTTONS_ICON_FOLDER_NAME = "Button Icons/";
        public const string FTP_LOCAL_DB_FOLDER_NAME = "Local DB/";
        public const string FTP_SOFTWARE_VERSIONS_FOLDER_NAME = "Software Versions/";

        #endregion FTP Server

        #endregion Files server

        #region BIT

        /// <summary>
        /// Upper counts named for the input and output parameters of a smart test; BIT in
        /// GlobalVariables.cs has an Is_smart_test flag, which its constructor sets to true.
        /// </summary>
        public const int SMART_TEST_MAX_INPUT_PARAM = 50;
        public const int SMART_TEST_MAX_OUTPUT_PARAM = 100;

        /// <summary>
        /// The tables in this region are declared without initializers, so each one stays null
        /// until some code assigns it.
        /// </summary>
        public static List<BIT> BIT_table;
        public static List<int> Bit_test_errors_bit;
        public static List<string> Bit_errors_messages;

        public static List<RobotModel> Robot_models_table;

        public static List<SoftwareVerions> Software_version_table;

        public static List<Test> Test_list;
        public static List<TestCommandParam> Test_command_param_list;
        public static List<Test> All_clients_test_list; //test_list + individual clients tests
        public static List<ClientTestType> Client_test_type_table;

        public static List<GlobalVariables.SdFileType> Sd_files;

        #endregion

        #region Variables

        public static bool IsWorkingWithSQLExpress = false;
        /// <summary>
        /// Six names indexed from 0 ("None") to 5; indexing with 6 or more throws
        /// IndexOutOfRangeException. readonly fixes only the array reference, so its elements can
        /// still be overwritten.
        /// </summary>
        public static readonly string[] Operation_stop_reason_type_name =
        {
            "None",
            "No Start",
            "Operation Stop",
            "Operation Halt",
            "Go To DS",
            "Charge Problem",
        };

        /// <summary>
        /// Every entry ends with "\r\n", and the index comments pin each string to a position, so
        /// reading them by index depends on this order; as a public List it can be added to or
        /// reordered at run time.
        /// </summary>
        public static List<string> DebugStringsMessages = new List<string>
        {
            "debug wire:\r\n", //index 0
            "battery cell volt fix\r\n", //index 1
            "debug battery & charge:\r\n" //index 2
        };

        /// <summary>
        /// The added backslash lets the Paths folder names, which also end in one, be appended
        /// directly. Unlike LOCAL_ROBOTOOLS_SQL_SERVER_PATH this field is not readonly, so any code
        /// can replace it.
        /// </summary>
        public static string ROBOTOOLS_LOCAL_FOLDER = DirectoryHelper.ProgramDataPath + @"\";

        #endregion Variables
    }
}
