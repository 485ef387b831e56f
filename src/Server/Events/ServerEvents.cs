/*
 * Event argument types that Manager sends out through Publish and the event aggregator. Each one
 * only stores its constructor arguments in settable properties. Optional parameters default to
 * null so a publisher names just the values it has. Nullable flags let a listener tell a value
 * that was not reported from a false one.
 */
using System.Collections.Generic;
using System.Data;
using static Server.GlobalVariables;

namespace Server.Events
{
    /// <summary>
    /// Carries the one table that was asked for; the others are null.
    /// </summary>
    public class LanguageTableEvent : BaseEventArgs
    {
        public DataTable Translations_table { get; set; }
        public DataTable Translate_users_table { get; set; }
        public List<RobotoolsTranslateUserType> Translate_users { get; set; }
        public DataTable Stop_reasons_table { get; set; }
        public DataTable Departure_disable_reasons_table { get; set; }
        public DataTable Robot_messages_table { get; set; }
        public DataTable Edge_end_reasons_table { get; set; }
        public DataTable Edge_near_wire_end_reasons_table { get; set; }
        public DataTable Operation_stop_states_table { get; set; }
        public DataTable Operation_stop_event_types_table { get; set; }

        /// <summary>
        /// Every argument is optional and defaults to null, so a publisher passes its one table by
        /// name and listeners find the rest null.
        /// </summary>
        public LanguageTableEvent(DataTable translations_table = null, DataTable translate_users_table = null, List<RobotoolsTranslateUserType> translate_users = null, DataTable stop_reasons_table = null, DataTable departure_disable_reasons_table = null, DataTable robot_messages_table = null, DataTable edge_end_reasons_table = null, DataTable edge_near_wire_end_reasons_table = null, DataTable operation_stop_states_table = null, DataTable operation_stop_event_types_table = null)
        {
            Translations_table = translations_table;
            Translate_users_table = translate_users_table;
            Translate_users = translate_users;
            Stop_reasons_table = stop_reasons_table;
            Departure_disable_reasons_table = departure_disable_reasons_table;
            Robot_messages_table = robot_messages_table;
            Edge_end_reasons_table = edge_end_reasons_table;
            Edge_near_wire_end_reasons_table = edge_near_wire_end_reasons_table;
            Operation_stop_states_table = operation_stop_states_table;
            Operation_stop_event_types_table = operation_stop_event_types_table;
        }
    }

    /// <summary>
    /// Carries the language that has just been selected, as a LanguagesType value.
    /// </summary>
    public class SelectedLanguageChangedEvent : BaseEventArgs
    {
        public LanguagesType Language { get; set; }

        public SelectedLanguageChangedEvent(LanguagesType language)
        {
            Language = language;
        }
    }

    /// <summary>
    /// Result of loading a user settings file into the robot.
    /// </summary>
    public class LoadSettingsResultEvent : BaseEventArgs
    {
        public bool Success { get; set; }

        public LoadSettingsResultEvent(bool success)
        {
            Success = success;
        }
    }

    /// <summary>
    /// Success and Message always arrive together; the constructor stores the message as given,
    /// null included.
    /// </summary>
    public class SendFeedbackResponseEvent : BaseEventArgs
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        public SendFeedbackResponseEvent(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }

    /// <summary>
    /// Server state: the tests and software versions loaded, the connection result and its
    /// log, and the progress of the local database work in the background (Local_db_updating,
    /// Tables_to_backup, Background_update_active).
    /// </summary>
    public class ServerPropertiesEvent : BaseEventArgs
    {
        public List<Test> Test_list { get; set; }
        public List<SoftwareVerions> Software_version_table { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Null when the publisher does not report the connection: the local table backup passes
        /// null, while the download check passes the current Network_connection.
        /// </summary>
        public bool? Network_connection { get; set; }
        public bool Work_offline { get; set; }
        /// <summary>
        /// The download check publishes false here and in Background_update_active when no file is
        /// queued. The table backup publishes true for both, with the queue length in
        /// Tables_to_backup.
        /// </summary>
        public bool? Local_db_updating { get; set; }
        /// <summary>
        /// Counted before the table being copied is removed from the queue, so the count includes
        /// that table.
        /// </summary>
        public int? Tables_to_backup { get; set; }
        public string Connection_log { get; set; }
        public bool? Background_update_active { get; set; }

        /// <summary>
        /// Only the first five values are required; the background fields default to null for
        /// publishers that report none of them.
        /// </summary>
        public ServerPropertiesEvent(List<Test> test_list, List<SoftwareVerions> software_version_table, string message, bool? network_connection, bool work_offline, bool? local_db_updating = null, int? tables_to_backup = null, string connection_log = null, bool? background_update_active = null)
        {
            Test_list = test_list;
            Software_version_table = software_version_table;
            Message = message;
            Network_connection = network_connection;
            Work_offline = work_offline;
            Local_db_updating = local_db_updating;
            Tables_to_backup = tables_to_backup;
            Connection_log = connection_log;
            Background_update_active = background_update_active;
        }
    }

    /// <summary>
    /// Server settings tables, or, with All_ports set, the ports found and how each connects.
    /// </summary>
    public class ServerSettingEvent : BaseEventArgs
    {
        public DataTable Software_versions_table { get; set; }
        public List<SoftwareVerions> Software_version_list { get; set; }
        public DataTable Robot_operation_data_table { get; set; }
        public DataTable Robot_operation_data_per_robot_type_table { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null unless a publisher assigns it after
        /// construction.
        /// </summary>
        public Dictionary<string, ConnectionType> All_ports { get; set; }

        public ServerSettingEvent(DataTable software_versions_table = null, List<SoftwareVerions> software_version_list = null, DataTable robot_operation_data_table = null, DataTable robot_operation_data_per_robot_type_table = null)
        {
            Software_versions_table = software_versions_table;
            Software_version_list = software_version_list;
            Robot_operation_data_table = robot_operation_data_table;
            Robot_operation_data_per_robot_type_table = robot_operation_data_per_robot_type_table;
        }
    }

    /// <summary>
    /// Result of the robot software update lookup; Lookup_failed is true when no answer could be
    /// found, Version_path the update file when one is available.
    /// </summary>
    public class SoftwareUpdatesEvent : BaseEventArgs
    {
        public bool Lookup_failed { get; set; }
        public bool Have_update { get; set; }
        public string Error { get; set; }
        public string Version_path { get; set; }

        /// <summary>
        /// All four values are required, even those a given result leaves empty.
        /// </summary>
        public SoftwareUpdatesEvent(bool lookup_failed, bool have_update, string error, string version_path)
        {
            Lookup_failed = lookup_failed;
            Have_update = have_update;
            Error = error;
            Version_path = version_path;
        }
    }

    /// <summary>
    /// Result of a stored procedure run, with the id it returned (Client_test_result_id from
    /// dbo.usp_InsertClientTestResult, New_test_id from dbo.usp_BuildTest).
    /// </summary>
    public class StoredProcedureEvent : BaseEventArgs
    {
        public string Procedure { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays 0 unless the publisher assigns it after
        /// construction.
        /// </summary>
        public int Client_test_result_id { get; set; }
        /// <summary>
        /// Likewise assigned after construction, and 0 by default.
        /// </summary>
        public int New_test_id { get; set; }

        public StoredProcedureEvent(string procedure, bool success, string error)
        {
            Procedure = procedure;
            Success = success;
            Error = error;
        }
    }
}
