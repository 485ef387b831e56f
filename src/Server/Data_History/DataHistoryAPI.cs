using System;
using System.Collections.Generic;
using static Server.GlobalVariables;

namespace Server.Data_History
{
    /// <summary>
    /// Operation history of one robot and the reason tables it is read with. A robot type with
    /// no history uses this class as is.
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

        public virtual void Get_departure_disable_reasons()
        {
            throw new NotImplementedException();
        }

        public virtual void Get_near_wire_end_reasons()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fills GlobalVariables.Stop_reasons.
        /// </summary>
        public virtual void Get_stop_reasons()
        {
            throw new NotImplementedException();
        }

        public virtual void Get_zones_area()
        {
            throw new NotImplementedException();
        }

        public virtual void Get_robot_operations()
        {
            throw new NotImplementedException();
        }
    }
}
