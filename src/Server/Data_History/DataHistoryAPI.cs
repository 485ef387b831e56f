/*
 * Reads, for one robot, the rows of several general lookup tables that match its product family,
 * and its rows of operation data, all through Manager.Database_api.Send_query. The virtual
 * Robot_type drives both reads: its numeric value filters the lookup tables and its name completes
 * the operations table name, so a subclass changes what is read by overriding it. The constructor
 * only allocates empty lists, and nothing is fetched until a Get_ method is called. Each such call
 * replaces its list with a new one. Missing columns and database nulls become 0 or an empty string
 * through Int_value and Text_value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static Server.GlobalVariables;

namespace Server.Data_History
{
    /// <summary>
    /// Operation history of one robot and the reason tables it is read with, from the SQL server
    /// (Manager.Database_api): the reason tables of SW_DATA_GENERAL filtered by the robot type,
    /// and the robot's rows of SW_ROBOT_OPERATION_DATA. A robot type with no history uses this
    /// class as is.
    /// </summary>
    public class DataHistoryAPI
    {
        public string Robot_serial_number;
        public List<HistoryDataDepartureDisableReasonsType> Departure_disable_reasons;
        public List<HistoryDataNearWireEndReasonsType> Near_wire_end_reasons;
        public List<ZonesAreaType> Zones_area;
        /// <summary>
        /// One entry per robot operation: column name to value.
        /// </summary>
        public List<Dictionary<string, object>> History_parameters;

        public DataHistoryAPI(string robot_serial_number)
        {
            Robot_serial_number = robot_serial_number;
            Departure_disable_reasons = new List<HistoryDataDepartureDisableReasonsType>();
            Near_wire_end_reasons = new List<HistoryDataNearWireEndReasonsType>();
            Zones_area = new List<ZonesAreaType>();
            History_parameters = new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// The robot type whose rows are read.
        /// </summary>
        public virtual RobotType Robot_type
        {
            // With this base value, Reasons filters on (int)RobotType.None and the operations
            // query targets the table whose name ends in None.
            get { return RobotType.None; }
        }

        public virtual void Get_departure_disable_reasons()
        {
            // A new list rather than Clear, so a repeat call does not append duplicates; code
            // still holding the old list keeps its old contents.
            Departure_disable_reasons = new List<HistoryDataDepartureDisableReasonsType>();
            foreach (DataRow row in Reasons("Departure Disable Reasons").Rows)
            {
                Departure_disable_reasons.Add(new HistoryDataDepartureDisableReasonsType
                {
                    Robot_type = Robot_type,
                    Disable_reason_id = Int_value(row, "disable reason id"),
                    Disable_reason_description = Text_value(row, "disable reason description"),
                    Disable_reason_short_description = Text_value(row, "disable reason short description")
                });
            }
        }

        public virtual void Get_near_wire_end_reasons()
        {
            Near_wire_end_reasons = new List<HistoryDataNearWireEndReasonsType>();
            foreach (DataRow row in Reasons("Edge Near Wire End Reasons").Rows)
            {
                Near_wire_end_reasons.Add(new HistoryDataNearWireEndReasonsType
                {
                    Robot_type = Robot_type,
                    End_reason_id = Int_value(row, "end reason id"),
                    Description_binary = Text_value(row, "description binary"),
                    Description = Text_value(row, "description")
                });
            }
        }

        /// <summary>
        /// Fills GlobalVariables.Stop_reasons.
        /// </summary>
        public virtual void Get_stop_reasons()
        {
            var stop_reasons = new List<RobotStopReasonsType>();
            foreach (DataRow row in Reasons("Stop Reasons").Rows)
            {
                stop_reasons.Add(new RobotStopReasonsType
                {
                    Robot_type = Robot_type,
                    Stop_reason_id = Int_value(row, "stop reason id"),
                    Stop_reason_descripition = Text_value(row, "stop reason description"),
                    Operation_status_id = Int_value(row, "operation status id"),
                    User_message = Text_value(row, "user message"),
                    Stop_alert = Int_value(row, "stop alert")
                });
            }
            // Filled in a local list and assigned in one step, so readers of the global
            // Stop_reasons see either the old list or the whole new one, not a partly filled one.
            Stop_reasons = stop_reasons;
        }

        public virtual void Get_zones_area()
        {
            Zones_area = new List<ZonesAreaType>();
            foreach (DataRow row in Reasons("Zones Area").Rows)
            {
                // Unlike the other reason entries, zones carry no Robot_type, though Reasons still
                // filters their rows by it.
                Zones_area.Add(new ZonesAreaType
                {
                    Zones_id = Int_value(row, "zones id"),
                    Area_square_meter = Text_value(row, "area square meter"),
                    Area_square_feet = Text_value(row, "area square feet"),
                    Min_area_square_meter = Int_value(row, "min area square meter"),
                    Min_area_square_feet = Int_value(row, "min area square feet"),
                    Max_area_square_meter = Int_value(row, "max area square meter"),
                    Max_area_square_feet = Int_value(row, "max area square feet")
                });
            }
        }

        /// <summary>
        /// The robot's operations, oldest first, from [OperationData_&lt;robot type&gt;].
        /// </summary>
        public virtual void Get_robot_operations()
        {
            History_parameters = new List<Dictionary<string, object>>();
            // Concatenating the enum gives its member name, not its number. The table name is
            // built into the text because SQL cannot take a table name as a parameter, while the
            // serial number goes in as @serial.
            DataTable operations = Manager.Database_api.Send_query(
                "SELECT * FROM [SW_ROBOT_OPERATION_DATA].[dbo].[OperationData_" + Robot_type + "] WHERE [Robot Serial Number] = @serial",
                new Dictionary<string, object> { { "@serial", Robot_serial_number } });
            foreach (DataRow row in operations.Rows)
            {
                var operation = new Dictionary<string, object>();
                // Every column is copied under its own name, and database nulls stay as
                // DBNull.Value here, unlike the conversions used for the reason tables.
                foreach (DataColumn column in operations.Columns)
                    operation.Add(column.ColumnName, row[column]);
                History_parameters.Add(operation);
            }
        }

        /// <summary>
        /// The rows of a SW_DATA_GENERAL table that belong to this robot type.
        /// </summary>
        private DataTable Reasons(string table_name)
        {
            // The table name is joined into the query text and the robot type goes in as its
            // integer value; every caller here passes a fixed table name.
            return Manager.Database_api.Send_query(
                "SELECT * FROM [SW_DATA_GENERAL].[dbo].[" + table_name + "] WHERE [product family id] = @robot_type",
                new Dictionary<string, object> { { "@robot_type", (int)Robot_type } });
        }

        private static int Int_value(DataRow row, string column)
        {
            // An absent column and a null cell both give 0, so neither can be told apart from a
            // stored 0. Other values go through Convert.ToInt32, which throws on text that is not
            // a number.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToInt32(row[column]) : 0;
        }

        private static string Text_value(DataRow row, string column)
        {
            // Same rule as Int_value but with an empty string; any other value is turned into text
            // with ToString.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? row[column].ToString() : string.Empty;
        }
    }
}
